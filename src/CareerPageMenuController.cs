/*
 * Shows the detail page for the selected career track: its button, up to three crown ghost times,
 * and reward progress from stars plus crowns. On enable it falls back to the first-slot track when
 * none is selected, and it may open the garage tutorial for a new player. For the first-slot track
 * it reduces the reward row to a single final item. The race button starts a grand prix on the
 * selected track behind a scene transition.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.SocialPlatforms.Impl;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;
using System.Linq;

#pragma warning disable

public class CareerPageMenuController : BaseMenuController
{
    private bool init = false;
    public CareerButton careerButton;
    public List<TextMeshProUGUI> ghostTimes = new List<TextMeshProUGUI>();
    public List<TextMeshProUGUI> rewardTexts = new List<TextMeshProUGUI>();
    public List<CareerRewardItem> rewardItems = new List<CareerRewardItem>();

    public List<Image> guidStars = new List<Image>();

    void OnEnable()
    {
        if (CareerMenuController.careerTrack != null)
        {
            careerButton.SetInfo(CareerMenuController.careerTrack, 0);
        }
        else
        {
            // The fallback picks the first track whose showPosition is 0, which is the track
            // CareerMenuController places in the first slot; showPosition must be at least as long
            // as tracks.
            int selectedIndex = 0;
            for (int i = 0; i < LevelManager.Instance.careerCup.tracks.Count; ++i)
            {
                if (LevelManager.Instance.careerCup.showPosition[i] == 0)
                {
                    selectedIndex = i;
                    break;
                }
            }
            CareerMenuController.careerTrack = LevelManager.Instance.careerCup.tracks[selectedIndex];
            careerButton.SetInfo(CareerMenuController.careerTrack, 0);
            Debug.LogError("career track null, fallback to first level");
        }

        ParseGhostData();
        // UpdateRewards runs before the visibility pass below, which keeps its completed flags but
        // may hide or show items.
        UpdateRewards();

        // The garage tutorial needs all of these: no skip_tutorial flag, the starting car selected
        // with no upgrades, TUTORIAL_CONFIRM still 0, and at least one star on the first-slot
        // track.
        bool skipTutorial = (PlayerPrefs.GetInt("skip_tutorial", 0) > 0);
        if (!skipTutorial)
        {
            int startTotalCarUpgradeCount =  CarManager.Instance.GetTotalUpgradeCount(CarManager.Instance.GetSelectedCar().prefabName);
            if (CarManager.Instance.GetSelectedCar().prefabName == CarManager.startingCar && startTotalCarUpgradeCount == 0 &&  CloudPlayerPrefs.Instance.GetInt("TUTORIAL_CONFIRM", 0) == 0)
            {
                int selectedIndex = 0;
                for (int i = 0; i < LevelManager.Instance.careerCup.tracks.Count; ++i)
                {
                    if (LevelManager.Instance.careerCup.showPosition[i] == 0)
                    {
                        selectedIndex = i;
                    }
                }

                if (LevelManager.Instance.GetTrackStars(LevelManager.Instance.careerCup.tracks[selectedIndex].GetTrackID()) > 0)
                {
                    MenuTutorialController.Instance.ShowTutorial("TUTORIAL_GARAGE", 0.35f);
                }
            }
        }

        for (int i = 0; i < rewardItems.Count; ++i)
        {
            rewardItems[i].gameObject.SetActive(true);
            if (i == rewardItems.Count-1)
            {
                rewardItems[i].gameObject.SetActive(false);
            }
        }
        // For the first-slot track only the last item is shown, and it is marked completed once
        // stars plus crowns reach six; for example, 4 stars and 2 crowns give 6.
        for (int i = 0; i < LevelManager.Instance.careerCup.tracks.Count; ++i)
        {
            if (CareerMenuController.careerTrack.GetTrackID() == LevelManager.Instance.careerCup.tracks[i].GetTrackID()&&LevelManager.Instance.careerCup.showPosition[i]==0)
            {
                for (int j= 0; j < rewardItems.Count; j++)
                {
                    rewardItems[j].gameObject.SetActive(false);
                }
                rewardItems[rewardItems.Count-1].gameObject.SetActive(true);
                int stars = LevelManager.Instance.GetTrackStars(CareerMenuController.careerTrack.GetTrackID());
                int crowns = LevelManager.Instance.GetTrackCrowns(CareerMenuController.careerTrack.GetTrackID());
                int all = stars + crowns;
                if (all >= 6)
                {
                    rewardItems[rewardItems.Count - 1].SetCompleted(true);
                }
                break;
            }

        }

    }

    public void ParseGhostData()
    {
        
        var ghostList = CareerMenuController.careerTrack.crownGhosts;

        // All three labels start as a red missing marker and are overwritten only for ghosts that
        // exist, so ghostTimes needs at least three entries.
        for (int i = 0; i < 3; ++i) ghostTimes[i].text = "<color=red>ghost missing</color>";
        var ghosts = new List<Highscore>();

        for (int i = 0; i < ghostList.Count; ++i)
        {
            ghosts.Add(GhostViewer.GetGhostFromText(ghostList[i]));
        }

        // The comparer returns 1 when a has the smaller time, so the list runs largest time first
        // and the first three shown are the longest times.
        ghosts.Sort(new FuncComparer<Highscore>((a, b) =>
        {
            if (a.time < b.time) return 1;
            if (a.time > b.time) return -1;
            return 0;
        }));

        for (int i = 0; i < Mathf.Min(ghosts.Count, 3); ++i)
        {
            ghostTimes[i].text = Utils.HumanTime(ghosts[i].time, true, false);
        }
    }

    public void UpdateRewards()
    {
        var rewardList = CloudPlayerPrefs.SharedInstance.GetStringList("careerSpecialChestsNew01");

        // Nothing is updated when the list is missing or empty, so labels and completion states
        // stay as they were.
        if (rewardList == null || rewardList.Count == 0)
        {
            return;
        }

        // Each stored string is a JSON object whose coins and diamonds are summed for the matching
        // label, so the list needs at least as many entries as rewardTexts.
        for (int i = 0; i < rewardTexts.Count; ++i)
        {
            var json = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>((string)rewardList[i]);
            int reward = json.GetInt("coins", 0) + json.GetInt("diamonds", 0);
            rewardTexts[i].text = reward.ToString();
        }

        int stars = LevelManager.Instance.GetTrackStars(CareerMenuController.careerTrack.GetTrackID());
        int crowns = LevelManager.Instance.GetTrackCrowns(CareerMenuController.careerTrack.GetTrackID());
        int all = stars + crowns;
        for (int i = 0; i < rewardItems.Count; ++i)
        {
            // Item i is completed when stars plus crowns exceed i; 2 stars and 1 crown complete
            // items 0, 1 and 2.
            rewardItems[i].SetCompleted(all > i);
        }
    }

    public void OnRaceButton()
    {
        SceneTransitionController.Instance.SceneTransitionIn(()=>
        {
            GameManager.GrandPrix(CareerMenuController.careerTrack);
        });

        MenuStateController.Instance.CloseCurrent(()=>
        {
        });

        // A native interstitial is requested only when the SDK utility asks for one before races
        // and none is already loaded.
        bool bIsRequestInterstitalBeforeRace = PriviFenSDKUtils.Instance.isRequestInterstitalBeforeRace();
        Debug.Log("dev : 云端下发 是否在进游戏的时候拉插屏 " + bIsRequestInterstitalBeforeRace);
        if (bIsRequestInterstitalBeforeRace && !MyAdManager.Instance.nativeInterstitialIsLoaded())
        {
            MyAdManager.Instance.RequestNativeInterstitial();
        }
    }

    public void OnGarageButton()
    {
        MenuStateController.Instance.OpenMenu(MenuState.GARAGE);
    }
}
