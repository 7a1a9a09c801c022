using System.Collections.Generic;
using UnityEngine;

namespace RaycastPrecalc
{
    /// <summary>
    /// The track's ground triangles, kept for the tires' ground casts so they need no physics
    /// raycast; zones where other colliders lie (bridges, ramps) are marked for a physics raycast
    /// as well.
    /// </summary>
    public class RaycastPrecalculate : MonoBehaviour
    {
        public static RaycastPrecalculate Instance;

        public Vector3[] vertices = new Vector3[0];

        /// <summary>
        /// Three vertex indices per triangle.
        /// </summary>
        public int[] triangles = new int[0];

        /// <summary>
        /// Zones where a physics raycast is made besides the fast cast.
        /// </summary>
        public List<Bounds> raycastZones = new List<Bounds>();

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Casts from start to end against the ground triangles. The hint triangle (the last one
        /// hit, or -1) is tried first and taken when hit; otherwise the nearest hit is found.
        /// </summary>
        public bool RaycastFast(int hint, Vector3 start, Vector3 end, out HitInfo hit)
        {
            if (hint >= 0 && Intersect(hint, start, end, out hit))
            {
                return true;
            }
            bool found = false;
            hit = new HitInfo();
            for (int i = 0; i < triangles.Length / 3; i++)
            {
                if (Intersect(i, start, end, out HitInfo candidate) && (!found || candidate.distance < hit.distance))
                {
                    hit = candidate;
                    found = true;
                }
            }
            return found;
        }

        public bool HasProperty(Vector3 position)
        {
            return raycastZones.Exists(zone => zone.Contains(position));
        }

        /// <summary>
        /// Moller-Trumbore segment and triangle test; the normal faces back along the cast.
        /// </summary>
        bool Intersect(int triangle, Vector3 start, Vector3 end, out HitInfo hit)
        {
            hit = new HitInfo();
            Vector3 a = vertices[triangles[triangle * 3]];
            Vector3 edge1 = vertices[triangles[triangle * 3 + 1]] - a;
            Vector3 edge2 = vertices[triangles[triangle * 3 + 2]] - a;
            Vector3 ray = end - start;
            Vector3 p = Vector3.Cross(ray, edge2);
            float det = Vector3.Dot(edge1, p);
            if (Mathf.Abs(det) < 1e-8f)
            {
                return false;
            }
            Vector3 s = start - a;
            float u = Vector3.Dot(s, p) / det;
            Vector3 q = Vector3.Cross(s, edge1);
            float v = Vector3.Dot(ray, q) / det;
            float t = Vector3.Dot(edge2, q) / det;
            if (u < 0 || v < 0 || u + v > 1 || t < 0 || t > 1)
            {
                return false;
            }
            Vector3 normal = Vector3.Cross(edge1, edge2).normalized;
            hit.triangleID = triangle;
            hit.point = start + ray * t;
            hit.normal = Vector3.Dot(normal, ray) > 0 ? -normal : normal;
            hit.distance = t;
            return true;
        }
    }
}
