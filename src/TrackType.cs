/// <summary>
/// Surface types of the track. A RESET surface sends the car back to the track.
/// </summary>
public enum TrackType
{
    ASPHALT,
    GRAVEL,
    RESET
}
