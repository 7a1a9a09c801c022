/// <summary>
/// The cup menu, which lists a cup's tracks (CupLevelItem). A track counts as completed once the
/// player has a star on it.
/// </summary>
public class CupMenuController : BaseMenuController
{
    public static bool IsTrackCompleted(TrackDef track)
    {
        return LevelManager.Instance.GetTrackStars(track.GetTrackID()) > 0;
    }
}
