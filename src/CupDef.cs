using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A cup: its tracks, and for each track the position it is shown at in the career menu.
/// </summary>
public class CupDef : ScriptableObject
{
    public List<TrackDef> tracks = new List<TrackDef>();
    public List<int> showPosition = new List<int>();

    /// <summary>
    /// A cup with its own lists over the same tracks, so removing entries leaves this cup whole.
    /// </summary>
    public CupDef Copy()
    {
        CupDef copy = CreateInstance<CupDef>();
        copy.tracks = new List<TrackDef>(tracks);
        copy.showPosition = new List<int>(showPosition);
        return copy;
    }
}
