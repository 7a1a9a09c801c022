/// <summary>
/// What a surface type means for driving: whether it is off the track.
/// </summary>
[System.Serializable]
public class TrackData
{
    public bool offroad;
}
