using DG.Tweening;
using UnityEngine;

/// <summary>
/// The matchmaking menu. It holds the timings of the map roulette its map cards (CareerShow)
/// play: the selected map scales in with a light flash, the others float up, fade in, show and
/// shrink away.
/// </summary>
public class MatchMakingController : BaseMenuController
{
    public float mapNormalMoveUpDistance;
    public float mapNormalMoveUpTime;
    public Ease mapNormalAppearEase;
    public float mapNormalAppearTime;
    public float mapNormalShowTime;
    public float mapNormalDisappearTime;
    public Vector3 mapNormalDisappearScale;

    public Vector3 mapSelectedScaleStart;
    public Vector3 mapSelectedScaleEnd;
    public float mapSelectedAnimationTime;
    public float mapSelectedLightTime;

    /// <summary>
    /// Opening the menu starts the search for a match.
    /// </summary>
    public override void Init(System.Action<bool> callBack, params object[] args)
    {
        MatchmakingHelper.Instance.Search();
    }
}
