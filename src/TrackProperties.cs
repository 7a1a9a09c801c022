using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The track's surfaces: the type of each ground triangle and the data of each type, shared by
/// every tire of the race scene.
/// </summary>
public class TrackProperties : MonoBehaviour
{
    public static TrackProperties Shared;

    /// <summary>
    /// Data per surface type, indexed by the type's number.
    /// </summary>
    public List<TrackData> trackData = new List<TrackData>();

    /// <summary>
    /// Surface type of each ground triangle, by triangle index.
    /// </summary>
    public int[] triangleTypes = new int[0];

    public TrackType defaultTrackType = TrackType.ASPHALT;
    public TrackType defaultRoadType = TrackType.ASPHALT;

    void Awake()
    {
        Shared = this;
    }

    public int GetTrackType(int triangleID)
    {
        return triangleTypes[triangleID];
    }

    public TrackData GetTrackData(int type)
    {
        return trackData[type];
    }
}
