/*
 * Sets up one career track button: background, name, lock state, a reward preview while locked,
 * and stars or crowns once open. SetInfo works out the lock from the stars of neighbouring display
 * positions in LevelManager's career cup. It then shows either the part reward preview or the
 * score row and chest. OnClick opens the career page only for unlocked tracks. OnClickChest asks
 * LevelSaveMgr to finish a saved race and routes the result.
 */
using UnityEngine;
using UnityEngine.UI;

public class CareerButton : MonoBehaviour
{
    public Image bgImage;
    public TMPro.TextMeshProUGUI levelName;

    /// <summary>
    /// Set by SetInfo; OnClick, ShowChest and trackSave all use it, so SetInfo must run first.
    /// </summary>
    TrackDef track;

    public Transform starRoot;
    public Transform topBar;
    public Transform lockedRoot;

    public Sprite starSprite;
    public Sprite crownSprite;

    public Transform dropRoot;
    public Image dropSprite;
    public TMPro.TextMeshProUGUI dropName;

    public TMPro.TextMeshProUGUI comingSoonText;
    public TMPro.TextMeshProUGUI comingSoonTextShadow;

    public Transform lockSprite;

    public GameObject chest;

    bool locked;

    private void OnEnable()
    {
        if (comingSoonText != null)
        {
            comingSoonText.SetText(I2.Loc.ScriptLocalization.Get("CAREER_COMING_SOON"));
        }
        if (comingSoonTextShadow != null)
        {
            comingSoonTextShadow.SetText(I2.Loc.ScriptLocalization.Get("CAREER_COMING_SOON"));
        }
    }

    // Use this for initialization
    public void SetInfo(TrackDef trackInfo, int index = 0)
    {
        if (trackInfo == null)
        {
            return;
        }
        track = trackInfo;
        // An index of 0 leaves the track's existing index untouched.
        if (index != 0)
        {
            track.SetIndexID(index);
        }

        Level level = LevelManager.Instance.GetLevel(track.trackName);
        // A track with no matching level returns early, leaving the button's visuals as they were.
        if (level == null)
        {
            return;
        }

        bgImage.sprite = level.Sprite;
        levelName.text = I2.Loc.ScriptLocalization.Get(level.levelID);


        locked = false;
        CupDef cup = LevelManager.Instance.careerCup;
        // Position 0 never enters the check below, so the first displayed track is always open.
        int show = trackInfo.ShowPos;
        // A track at display position p is locked when the track shown at p-1 has no stars, unless
        // a track at any later position already has stars. If no track sits at p-1, shownTrackID
        // stays 0 and the stars of track ID 0 are checked.
        if (show > 0)
        {
            // 检查前一关是否有星星
            int shownTrackID = 0;
            for (int i = 0; i < cup.tracks.Count; i++)
            {
                if (cup.showPosition[i] == show - 1)
                {
                    shownTrackID = cup.tracks[i].GetTrackID();
                    break;
                }
            }
            locked = LevelManager.Instance.GetTrackStars(shownTrackID) <= 0;

            // 检查后面的关卡是否有星星
            if (locked)
            {
                for (int j = show; j < cup.tracks.Count; j++)
                {
                    shownTrackID = 0;
                    for (int i = 0; i < cup.tracks.Count; i++)
                    {
                        if (cup.showPosition[i] == j)
                        {
                            shownTrackID = cup.tracks[i].GetTrackID();
                            break;
                        }
                    }
                    if (LevelManager.Instance.GetTrackStars(shownTrackID) > 0)
                    {
                        locked = false;
                        break;
                    }
                }
            }
        }

        // In development builds the unlock-all option can open every track, but it can never lock
        // one.
        if (GameConfig.DevelopOption)
        {
            var unlock = OptionsController.UnlockAllLevel;
            if (unlock)
            {
                locked = !unlock;
            }
        }


        int stars = LevelManager.Instance.GetTrackStars(track.GetTrackID());
        int crowns = LevelManager.Instance.GetTrackCrowns(track.GetTrackID());

        if (lockedRoot != null)
        {
            lockedRoot.gameObject.SetActive(locked);
        }

        if (locked)
        {
            // 解锁显示pat
            int trackShowPos = 0;
            // The track id is compared with the cup list index to find its display position.
            // Without a match the position stays 0.
            for (int i = 0; i < cup.tracks.Count; i++)
            {
                if (track.GetTrackID() == i)
                {
                    trackShowPos = cup.showPosition[i];
                }
            }
            // A locked track previews the part it rewards; a BODY part uses the car reward text
            // instead.
            UnlockCarPart unlockPart = CareerPartRewardConfig.Instance.getUnlockPartByTrack(trackShowPos);
            if (unlockPart != null)
            {
                if (lockSprite != null)
                {
                    lockSprite.gameObject.SetActive(false);
                }

                dropSprite.sprite = unlockPart.sprite;

                string part = "CAREER_REWARDS_PART";
                if (unlockPart.part == CarManager.CarPart.BODY)
                {
                    // 是车身
                    part = "CAREER_REWARDS_CAR";
                }
                dropName.SetText(I2.Loc.ScriptLocalization.Get(part));
            }
            else if (dropRoot != null)
            {
                dropRoot.gameObject.SetActive(false);
            }
        }

        starRoot.gameObject.SetActive(!locked);
        topBar.gameObject.SetActive(!locked);


        if (!locked)
        {
            Sprite sprite = starSprite;
            // Crowns replace stars in both sprite and count. For example, 2 stars and no crowns
            // whiten the first two children; 1 crown whitens only the first, with the crown
            // sprite.
            if (crowns > 0)
            {
                sprite = crownSprite;
                stars = crowns;
            }

            Debug.Log("starroot children" + starRoot.childCount);
            for (int i = 0; i < starRoot.childCount; i++)
            {
                starRoot.GetChild(i).GetComponent<Image>().sprite = sprite;
                starRoot.GetChild(i).GetComponent<Image>().color = stars > i ? Color.white : Color.black;
            }

            ShowChest();
        }
        if (GetComponent<Button>() != null)
        {
            // A Button is assumed to come with a ButtonHelper, whose colours are refreshed to
            // match the lock.
            GetComponent<Button>().interactable = !locked;
            GetComponent<ButtonHelper>().UpdateColors();
        }

    }

    void Start()
    {
    }

    public void OnClick()
    {
        if (!locked)
        {
            // The chosen track is passed through a static field that the career page reads after
            // opening.
            CareerMenuController.careerTrack = track;
            MenuStateController.Instance.OpenMenu(MenuState.CAREER_PAGE);

        }
    }

    void ShowChest()
    {
        if (chest != null)
        {
            // The chest is shown only while LevelSaveMgr reports a new record for this track.
            bool isNew = LevelSaveMgr.Instance.IsNewRecord(track.GetTrackID());
            chest.SetActive(isNew);
        }
    }

    LevelTrackSave trackSave
    {
        get
        {
            return LevelSaveMgr.Instance.GetTrackSave(track.GetTrackID());
        }
    }

    public void OnClickChest()
    {
        // Without a network or a saved result for this track, the internet-required message is
        // shown.
        if (!U2NetStatus.IsNetAvailable || trackSave == null)
        {
            PopupController.Instance.ShowPlainText(I2.Loc.ScriptLocalization.Get("SERVER_FAILED"), I2.Loc.ScriptLocalization.Get("INTENET_REQUIRED"));
            return;
        }

        LevelSaveMgr.Instance.FinishCareerRaceRepair(trackSave.showPos, trackSave.stars, trackSave.trackID, (bool ok, int code) =>
        {
            Debug.Log("FinishCareerRaceRepair: " + ok + "    " + code);
            if (ok)
            {
                // The local save is removed on any success, so the chest hides. Code 0 opens the
                // race rewards; other codes show the already-claimed message.
                LevelSaveMgr.Instance.DeleteLevel(track.GetTrackID());
                ShowChest();
                if (code == 0)
                {
                    RaceRewardsMenuController.openState = RewardState.Race;
                    MenuStateController.Instance.OpenMenu(MenuState.REWARDS);
                }
                else
                {
                    PopupController.Instance.ShowPlainText(I2.Loc.ScriptLocalization.Get("FRIENDS_INFO"), I2.Loc.ScriptLocalization.Get("CHEST_DISCONNECT_CLAIMED"));
                }
            }
            else
            {
                PopupController.Instance.ShowPlainText(I2.Loc.ScriptLocalization.Get("FRIENDS_INFO"), I2.Loc.ScriptLocalization.Get("INTENET_REQUIRED"));
            }
        });
    }
}
