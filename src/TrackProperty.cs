using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives a collider's object its surface type, for tire rays that hit colliders rather than the
/// precalculated ground. All finds the mark by object.
/// </summary>
public class TrackProperty : MonoBehaviour
{
    public static readonly Dictionary<GameObject, TrackProperty> All = new Dictionary<GameObject, TrackProperty>();

    public TrackType type;

    void Awake()
    {
        All[gameObject] = this;
    }

    void OnDestroy()
    {
        All.Remove(gameObject);
    }
}
