using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace U2
{
    /// <summary>
    /// Object and list helpers of the U2 library.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Puts the object and all objects under it, inactive ones too, on the layer.
        /// </summary>
        public static void SetAllChildrenLayer(GameObject go, int layer)
        {
            go.layer = layer;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                SetAllChildrenLayer(go.transform.GetChild(i).gameObject, layer);
            }
        }

        /// <summary>
        /// True when both lists hold equal entries in the same order.
        /// </summary>
        public static bool ListEqules<T>(List<T> a, List<T> b)
        {
            return a == null || b == null ? a == b : a.SequenceEqual(b);
        }
    }
}
