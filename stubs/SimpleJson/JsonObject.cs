// Stand-in for the SimpleJson library: JsonObject, the JSON object type.
using System.Collections.Generic;

namespace SimpleJson
{
    /// <summary>
    /// A JSON object: string keys to values (strings, long/double numbers, bools, null,
    /// nested JsonObject/JsonArray, or any value a caller stores). Keys keep insertion order
    /// while nothing is removed. Reading a missing key with the indexer throws.
    /// </summary>
    public class JsonObject : Dictionary<string, object>
    {
        /// <summary>
        /// The object written as compact JSON.
        /// </summary>
        public override string ToString()
        {
            return SimpleJson.SerializeObject(this);
        }
    }
}
