using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A path through world points: the race line, and the camera's intro paths. It is walked
/// straight from point to point; a closed spline runs on from its last point back to its first.
/// </summary>
public class Spline : MonoBehaviour
{
    /// <summary>
    /// A place on the spline and the direction the spline runs there.
    /// </summary>
    public struct SplinePosition
    {
        public Vector3 pos;
        public Vector3 dir;
    }

    /// <summary>
    /// The spline's points in world space, in order.
    /// </summary>
    public List<Vector3> RealPoints = new List<Vector3>();

    /// <summary>
    /// The index from first up to (not including) last of the point nearest to position.
    /// </summary>
    public int GetClosestIndex(Vector3 position, int first, int last)
    {
        int closest = first;
        float closestDistance = float.MaxValue;
        for (int i = first; i < last; i++)
        {
            float distance = (RealPoints[i] - position).sqrMagnitude;
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = i;
            }
        }
        return closest;
    }

    /// <summary>
    /// The point at t, from 0 at the first point to 1 at the end: the last point, or back at the
    /// first for a closed spline.
    /// </summary>
    public SplinePosition GetPoint(float t, bool closed)
    {
        int segments = closed ? RealPoints.Count : RealPoints.Count - 1;
        float along = Mathf.Clamp01(t) * segments;
        int index = Mathf.Min((int)along, segments - 1);
        Vector3 from = RealPoints[index];
        Vector3 to = RealPoints[(index + 1) % RealPoints.Count];
        return new SplinePosition { pos = Vector3.Lerp(from, to, along - index), dir = (to - from).normalized };
    }

    /// <summary>
    /// The point at this index, facing the next one; an open spline's last point faces on from
    /// the one before it.
    /// </summary>
    public SplinePosition GetPointWithIndex(int index, bool closed)
    {
        Vector3 dir;
        if (closed || index < RealPoints.Count - 1)
        {
            dir = RealPoints[(index + 1) % RealPoints.Count] - RealPoints[index];
        }
        else
        {
            dir = RealPoints[index] - RealPoints[index - 1];
        }
        return new SplinePosition { pos = RealPoints[index], dir = dir.normalized };
    }
}
