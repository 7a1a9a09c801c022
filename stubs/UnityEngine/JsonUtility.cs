// Stand-in for the engine's JsonUtility: reads JSON into the serialized fields of objects and
// writes objects' fields as JSON, with System.Text.Json doing the work.
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// A new T with the fields the JSON object names.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            object result = System.Activator.CreateInstance(typeof(T), true);
            FromJsonOverwrite(json, result);
            return (T)result;
        }

        /// <summary>
        /// The object's public fields as JSON.
        /// </summary>
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), Options);

        /// <summary>
        /// Overwrites the serialized fields (public, or marked SerializeField) that the JSON object
        /// names; the others keep their values, inside nested objects too.
        /// </summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                Overwrite(document.RootElement, objectToOverwrite);
            }
        }

        static void Overwrite(JsonElement json, object target)
        {
            foreach (JsonProperty property in json.EnumerateObject())
            {
                FieldInfo field = target.GetType().GetField(property.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null || !(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                {
                    continue;
                }
                object current = field.GetValue(target);
                if (property.Value.ValueKind == JsonValueKind.Object && current != null)
                {
                    // A struct is overwritten in its boxed copy, which is then stored back.
                    Overwrite(property.Value, current);
                    field.SetValue(target, current);
                }
                else
                {
                    field.SetValue(target, property.Value.Deserialize(field.FieldType, Options));
                }
            }
        }
    }
}
