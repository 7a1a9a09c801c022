// Stand-in for the SimpleJson library: JsonArray, the JSON array type.
using System.Collections.Generic;

namespace SimpleJson
{
    /// <summary>
    /// A JSON array: a list of values of the same kinds a JsonObject holds.
    /// </summary>
    public class JsonArray : List<object>
    {
        /// <summary>
        /// The array written as compact JSON.
        /// </summary>
        public override string ToString()
        {
            return SimpleJson.SerializeObject(this);
        }
    }
}
