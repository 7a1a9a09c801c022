using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SimpleJson;

/// <summary>
/// Extension helpers: JSON getters that fall back to a default, JSON text to and from objects,
/// and a string search for any of several parts.
/// </summary>
public static class MyExtensions
{
    /// <summary>
    /// The value of key when the object holds it; null for a null object or a missing key.
    /// </summary>
    static object Value(JsonObject json, string key)
    {
        return json != null && json.TryGetValue(key, out object value) ? value : null;
    }

    /// <summary>
    /// The value of key as a number, when it is one.
    /// </summary>
    static bool TryNumber(JsonObject json, string key, out double number)
    {
        object value = Value(json, key);
        bool isNumber = value is long || value is int || value is double || value is float;
        number = isNumber ? Convert.ToDouble(value) : 0d;
        return isNumber;
    }

    /// <summary>
    /// The string at key; the default when the key is missing, null or not a string.
    /// </summary>
    public static string GetString(this JsonObject json, string key, string defaultValue = null)
    {
        return Value(json, key) is string text ? text : defaultValue;
    }

    /// <summary>
    /// The number at key cut to an int; the default when the key is missing, null or not a number.
    /// </summary>
    public static int GetInt(this JsonObject json, string key, int defaultValue = 0)
    {
        return TryNumber(json, key, out double number) ? (int)number : defaultValue;
    }

    public static float GetFloat(this JsonObject json, string key, float defaultValue)
    {
        return TryNumber(json, key, out double number) ? (float)number : defaultValue;
    }

    public static double GetDouble(this JsonObject json, string key, double defaultValue)
    {
        return TryNumber(json, key, out double number) ? number : defaultValue;
    }

    /// <summary>
    /// The number at key as a long (whole numbers exactly); the default when it is not a number.
    /// </summary>
    public static long GetLong(this JsonObject json, string key, long defaultValue)
    {
        if (Value(json, key) is long whole)
        {
            return whole;
        }
        return TryNumber(json, key, out double number) ? (long)number : defaultValue;
    }

    public static bool GetBool(this JsonObject json, string key, bool defaultValue)
    {
        return Value(json, key) is bool flag ? flag : defaultValue;
    }

    /// <summary>
    /// The object at key; null when the key is missing or holds no object.
    /// </summary>
    public static JsonObject GetJson(this JsonObject json, string key)
    {
        return Value(json, key) as JsonObject;
    }

    /// <summary>
    /// The array at key; null when the key is missing or holds no array.
    /// </summary>
    public static JsonArray GetArray(this JsonObject json, string key)
    {
        return Value(json, key) as JsonArray;
    }

    /// <summary>
    /// The array at key as ints, each entry read as a number and cut to an int; null when there is
    /// no array.
    /// </summary>
    public static int[] GetIntArray(this JsonObject json, string key)
    {
        JsonArray array = GetArray(json, key);
        return array == null ? null : array.Select(item => (int)Convert.ToDouble(item)).ToArray();
    }

    /// <summary>
    /// True when the key is missing or holds null.
    /// </summary>
    public static bool IsNull(this JsonObject json, string key)
    {
        return Value(json, key) == null;
    }

    /// <summary>
    /// The text parsed as a JSON object; null when it is empty, not JSON or not an object.
    /// </summary>
    public static JsonObject ToJson(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return null;
        }
        try
        {
            return SimpleJson.SimpleJson.DeserializeObject(text) as JsonObject;
        }
        catch (SerializationException)
        {
            return null;
        }
    }

    /// <summary>
    /// The entries written as a JSON object.
    /// </summary>
    public static string ToJson(this Dictionary<string, string> values)
    {
        return SimpleJson.SimpleJson.SerializeObject(values);
    }

    /// <summary>
    /// True when the text holds any of the parts.
    /// </summary>
    public static bool Contains(this string text, string[] parts)
    {
        return parts.Any(part => text.Contains(part));
    }
}
