/*
 * At wake, takes the default spline point closest to this object as the spawn position, rotated to
 * face the spline direction. SceneReferences must exist by then.
 */
using UnityEngine;

public class Checkpoint : MonoBehaviour
{
    public Vector3 SpawnPosition { get; private set; }
    public Quaternion SpawnRotation { get; private set; }

    void Awake()
	{
        Spline spline = SceneReferences.Instance.DefaultSpline;

        //	find relevant spawn point
        int closestIndex = spline.GetClosestIndex(transform.position, 0, spline.RealPoints.Count);
        Spline.SplinePosition p = spline.GetPointWithIndex(closestIndex, false);

        this.SpawnPosition = p.pos;
        this.SpawnRotation = Quaternion.LookRotation(p.dir);
    }
}
