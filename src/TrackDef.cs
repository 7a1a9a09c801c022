/*
 * A track asset holding the name used to look up its level, lap count, AI opponents, ghost
 * recordings and tutorial kind. The track ID, index ID and ShowPos are set at runtime and are not
 * saved with the asset, because Unity does not serialize private fields or auto-properties.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackDef : ScriptableObject {
    private int trackID;

    public string trackName;

    public int ShowPos {
        get;
        set;
    }

    private int _indexId;

    public int lapCount = 3;

    public List<AIDef> opponents = new List<AIDef>();

    public List<TextAsset> crownGhosts = new List<TextAsset>();

    public enum TrackTutorial {
        NO_TUTORIAL = -1,
        TURNING = 0,
        BOOSTING = 2
    }

    public TrackDef.TrackTutorial tutorial = TrackDef.TrackTutorial.NO_TUTORIAL;

    public void SetTrackID(int id) {
        trackID = id;
    }

    public int GetTrackID() {
        return trackID;
    }

    public void SetIndexID(int id) {
        _indexId = id;
    }

    public int GetIndexID() {
        return _indexId;
    }
}
