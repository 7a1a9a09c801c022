using System.Collections;
using System.Globalization;
using System.Text.Json;

/// <summary>
/// Decodes JSON text for the data tables.
/// </summary>
public static class JsonUtils
{
    /// <summary>
    /// Decodes JSON text: objects become JsonHashtable, arrays ArrayList, numbers written whole
    /// int (long past the int range) and other numbers float; strings, bools and null stay as
    /// they are. Text that is not JSON gives null.
    /// </summary>
    public static object jsonDecode(string json)
    {
        try
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return Decode(document.RootElement);
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    static object Decode(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                var table = new JsonHashtable();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    table[property.Name] = Decode(property.Value);
                }
                return table;
            case JsonValueKind.Array:
                var list = new ArrayList();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    list.Add(Decode(item));
                }
                return list;
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                string raw = element.GetRawText();
                if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
                {
                    if (element.TryGetInt32(out int whole))
                    {
                        return whole;
                    }
                    if (element.TryGetInt64(out long big))
                    {
                        return big;
                    }
                }
                return float.Parse(raw, NumberStyles.Float, CultureInfo.InvariantCulture);
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }
}
