// Stand-in for the SimpleJson library: the SimpleJson class that reads and writes JSON text,
// handing the work on to System.Text.Json.
using System;
using System.Buffers;
using System.Collections;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJson
{
    /// <summary>
    /// Reads JSON text into JsonObject, JsonArray, string, long (whole numbers), double (numbers
    /// with a fraction or exponent), bool and null, and writes such values back as compact JSON.
    /// Text that is not valid JSON throws a SerializationException.
    /// </summary>
    public static class SimpleJson
    {
        // Non-ASCII text is written as is rather than \u-escaped; quotes, backslashes and
        // control characters are still escaped.
        private static readonly JsonWriterOptions WriterOptions = new JsonWriterOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        // For values that are not JSON kinds: plain classes and structs, by public fields and
        // properties.
        private static readonly JsonSerializerOptions PocoOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>
        /// Writes a value as compact JSON: dictionaries as objects, other sequences as arrays,
        /// enums as numbers, NaN and infinities as null, and any other object by its public
        /// fields and properties.
        /// </summary>
        public static string SerializeObject(object json)
        {
            var buffer = new ArrayBufferWriter<byte>();
            using (var writer = new Utf8JsonWriter(buffer, WriterOptions))
            {
                WriteValue(writer, json);
            }
            return Encoding.UTF8.GetString(buffer.WrittenSpan);
        }

        /// <summary>
        /// Parses JSON text into JsonObject, JsonArray, string, long, double, bool or null.
        /// </summary>
        public static object DeserializeObject(string json)
        {
            if (json == null)
            {
                throw new SerializationException("Invalid JSON string: null");
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return ReadValue(document.RootElement);
                }
            }
            catch (JsonException e)
            {
                throw new SerializationException("Invalid JSON string", e);
            }
        }

        /// <summary>
        /// Parses JSON text as a T. For JsonObject, JsonArray and object the text is parsed as in
        /// DeserializeObject(string), and a text of another kind throws; JSON null gives null. Other
        /// types are filled by System.Text.Json from their public fields and properties.
        /// </summary>
        public static T DeserializeObject<T>(string json)
        {
            Type type = typeof(T);
            if (type == typeof(object) || type == typeof(JsonObject) || type == typeof(JsonArray))
            {
                object value = DeserializeObject(json);
                if (value == null || value is T)
                {
                    return (T)value;
                }
                throw new SerializationException("JSON text is not a " + type.Name);
            }
            if (json == null)
            {
                throw new SerializationException("Invalid JSON string: null");
            }
            try
            {
                return JsonSerializer.Deserialize<T>(json, PocoOptions);
            }
            catch (JsonException e)
            {
                throw new SerializationException("Invalid JSON for " + type.Name, e);
            }
        }

        // One parsed element as a SimpleJson value.
        private static object ReadValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        // A repeated key keeps its last value.
                        obj[property.Name] = ReadValue(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    var array = new JsonArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Add(ReadValue(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    return ReadNumber(element);
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        // Whole numbers become long; a fraction, an exponent or a whole number too large for long
        // gives double.
        private static object ReadNumber(JsonElement element)
        {
            string raw = element.GetRawText();
            if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && element.TryGetInt64(out long whole))
            {
                return whole;
            }
            return double.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static void WriteValue(Utf8JsonWriter writer, object value)
        {
            switch (value)
            {
                case null:
                    writer.WriteNullValue();
                    break;
                case string text:
                    writer.WriteStringValue(text);
                    break;
                case char character:
                    writer.WriteStringValue(character.ToString());
                    break;
                case bool flag:
                    writer.WriteBooleanValue(flag);
                    break;
                case Enum enumValue:
                    writer.WriteNumberValue(Convert.ToInt64(enumValue, CultureInfo.InvariantCulture));
                    break;
                case int or long or short or sbyte or byte or ushort or uint:
                    writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    break;
                case ulong bigWhole:
                    writer.WriteNumberValue(bigWhole);
                    break;
                case float single:
                    if (float.IsFinite(single))
                    {
                        writer.WriteNumberValue(single);
                    }
                    else
                    {
                        writer.WriteNullValue();
                    }
                    break;
                case double number:
                    if (double.IsFinite(number))
                    {
                        writer.WriteNumberValue(number);
                    }
                    else
                    {
                        writer.WriteNullValue();
                    }
                    break;
                case decimal money:
                    writer.WriteNumberValue(money);
                    break;
                case IDictionary dictionary:
                    writer.WriteStartObject();
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                        WriteValue(writer, entry.Value);
                    }
                    writer.WriteEndObject();
                    break;
                case IEnumerable sequence:
                    writer.WriteStartArray();
                    foreach (object item in sequence)
                    {
                        WriteValue(writer, item);
                    }
                    writer.WriteEndArray();
                    break;
                default:
                    JsonSerializer.Serialize(writer, value, value.GetType(), PocoOptions);
                    break;
            }
        }
    }
}
