using UnityEngine;

namespace RaycastPrecalc
{
    /// <summary>
    /// A ground triangle hit: the triangle's index, the point and the surface normal, and the
    /// distance as a fraction (0 to 1) of the cast from its start to its end.
    /// </summary>
    public struct HitInfo
    {
        public int triangleID;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }
}
