using System;

/// <summary>
/// A career race result kept on the device until the server has taken it.
/// </summary>
[Serializable]
public class LevelTrackSave
{
    public int showPos;
    public int stars;
    public int trackID;
}
