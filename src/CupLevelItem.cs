/*
 * Shows one track of a cup as a menu entry. SetLevel stores the track, switches between the open
 * and locked views, fills the name and the country label from the level registry, and shows the
 * prize as claimed when the cup menu reports the track completed. A click starts a grand prix on
 * the stored track and does nothing until SetLevel has run.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class CupLevelItem : MonoBehaviour
{

    public Image LevelImage;

    public Image PrizeClaimedIcon;
    public TextMeshProUGUI PriceClaimedText;

    public TextMeshProUGUI LevelName;
    public TextMeshProUGUI LevelDifficulty;

    public TextMeshProUGUI prizeText;
    public GameObject openRoot;
    public GameObject lockRoot;
    private TrackDef track;

    public CupLevelItem()
    {
    }

    public void OnClick()
    {
        if (track != null)
        {
            GameManager.GrandPrix(track);
        }
    }

    public void SetLevel(TrackDef track, bool locked = false)
    {
        this.track = track;
        openRoot.SetActive(!locked);
        lockRoot.SetActive(locked);
        var level = LevelManager.Instance.GetLevel(track.trackName);
        LevelName.text = level.FriendlyName;
        LevelDifficulty.text = level.Country.ToString();

        SetPriceClaimed(CupMenuController.IsTrackCompleted(track));
    }

    private void SetPriceClaimed(bool claimed)
    {
        PriceClaimedText.transform.parent.gameObject.SetActive(claimed);
        PrizeClaimedIcon.color = claimed ? Color.gray : Color.white;
        prizeText.gameObject.SetActive(!claimed);
    }
}
