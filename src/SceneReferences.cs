using System.Collections.Generic;
using FastShadowReceiver;
using UnityEngine;

/// <summary>
/// The race scene's shared objects: the race line, the intro camera paths, the start grid, the
/// network zone, the light the car shadows fall from and the ground mesh they fall on.
/// </summary>
public class SceneReferences : MonoBehaviour
{
    public static SceneReferences Instance;

    public Spline DefaultSpline;

    /// <summary>
    /// Holders of the intro camera runs, each with a path spline and a look spline as children.
    /// </summary>
    public Transform CameraSplines;

    public Transform NetworkZone;
    public Transform CarShadowLight;
    public Transform MeshTransform;
    public MeshTreeBase MeshTree;

    /// <summary>
    /// The start grid, one place per car.
    /// </summary>
    public List<Transform> SpawnPoints = new List<Transform>();

    void Awake()
    {
        Instance = this;
    }

    public Vector3 GetSpawnPosition(int index)
    {
        return SpawnPoints[index].position;
    }
}
