/*
 * Shows the end-of-race results list with its report, friend, restart, continue and ad controls.
 * Show resets state, configures the entries and ads, calls Init to destroy old rows and pick the
 * header, and slides the panel in. In a daily challenge the first Update continues once. Otherwise
 * Update sets the continue button by whether a ranked result has arrived and, when resultsDirty is
 * set, rebuilds the rows through UpdateContent, which merges ghost entries and creates or reuses
 * ResultsItem rows. The report and friend toggles exclude each other when switched on, and both
 * reach every row through two static events.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using I2.Loc;
using VallaNex;
using UnityEngine.UI;

using System;

public class ResultsScreen : MonoBehaviour
{
	public GameObject ResultsItemPrefab,ResultsItemTimePrefab;
	public Transform Root;
	public Color OddBackground = new Color(0, 0, 0, 0.2f);
	public Color EvenBackground = new Color(0, 0, 0, 0.5f);
	public Color positiveColor = Color.green, negativeColor = Color.red;
	/// <summary>
	/// Maps each result entry to its row, so UpdateContent updates existing rows in place; Init
	/// destroys the rows and empties the map.
	/// </summary>
	private Dictionary<ResultsHelper.Item, ResultsItem> items = new Dictionary<ResultsHelper.Item, ResultsItem>();
    public GameObject normalHeader, starHeader;
	public Button ContinueButton;
	public GameObject restartButton;
	public GameObject adContainer;
    public Transform buttonRoot;
	private TextMeshProUGUI continueText;

	/// <summary>
	/// One-shot flag: in a daily challenge the first Update continues straight past this screen.
	/// </summary>
	bool dailyPurkka = true;
	/// <summary>
	/// Starts true and is set again by metadata changes, so Update rebuilds the rows on the next
	/// frame.
	/// </summary>
	bool resultsDirty = true;

	void Awake()
	{
		continueText = ContinueButton.GetComponentInChildren<TextMeshProUGUI>();
        MyPlayer.OnMetadataChanged += OnMetadataChanged;
        InappHelper.OnPurchase += OnPurchase;
		RankSystem.OnRankUpdate += OnRankReceived;
    }

	void OnDestroy()
	{
		MyPlayer.OnMetadataChanged -= OnMetadataChanged;
        InappHelper.OnPurchase -= OnPurchase;
        RankSystem.OnRankUpdate -= OnRankReceived;
    }

	void Update()
	{
        if (DailyChallengeHelper.Instance.IsDailyChallenge && dailyPurkka)
        {
            dailyPurkka = false;
            UI.Instance.OnContinueButton();
        }
        else
        {
            if (RankSystem.Instance.IsRankedGame)
            {
                ContinueButton.interactable = RankSystem.Instance.RankReceived;
                continueText.text = RankSystem.Instance.RankReceived ? ScriptLocalization.Get("CONTINUE") : ScriptLocalization.Get("LOADING");
            }
            else
            {
                ContinueButton.interactable = true;
                continueText.text = ScriptLocalization.Get("CONTINUE");
            }

		    if (resultsDirty)
		    {
			    UpdateContent();
		    }
        }
        // The backgrounds follow the toggle flags every frame, on both branches above.
        friendBg.SetActive(friendBtnShow);
        reportBg.SetActive(reportBtnShow);
    }


    /// <summary>
    /// 5 gives +5, 0 gives 0 and -3 gives -3.
    /// </summary>
    string Signed(int number)
    {
        return number > 0 ? "+" + number : number.ToString();
    }

	public void OnMetadataChanged(MyPlayer player, string key)
	{
		resultsDirty = true;
	}

    bool initGhosts = false;

    /// <summary>
    /// Builds ghost entries once for this component. A Ghosts array takes precedence over the
    /// single Ghost, and each entry becomes a bot player with ID 100 plus its index. initGhosts is
    /// never reset, so the same list is reused.
    /// </summary>
    public void InitGhosts()
    {
        if (!initGhosts)
        {
            Highscore ghost = GameManager.GlobalSettings.Ghost;
            Highscore[] ghosts = GameManager.GlobalSettings.Ghosts;
            
            if (ghosts != null)
            {
                for (int i = 0; i < ghosts.Length; i++)
                {
                    ResultsHelper.Item ghostItem = new ResultsHelper.Item(new MyPlayer(MyPlayer.Type.BOT) { ID = 100 + i, Username = ScriptLocalization.Get("CROWN_CHALLENGE") });
                    ghostItem.TotalTime = ghosts[i].time;
                    ghostItem.isGhost = true;

                    ghostItems.Add(ghostItem);
                }
            }
            else if (ghost != null)
            {
                ResultsHelper.Item ghostItem = new ResultsHelper.Item(new MyPlayer(MyPlayer.Type.BOT) { ID = 100, Username = ScriptLocalization.Get("GHOST") + ": " + ghost.player });
                ghostItem.TotalTime = ghost.time;
                ghostItem.isGhost = true;

                ghostItems.Add(ghostItem);
            }
           
            initGhosts = true;
        }
    }

    List<ResultsHelper.Item> ghostItems = new List<ResultsHelper.Item>();

    void UpdateContent()
	{
		int pos = 1;

		resultsDirty = false;
		List<ResultsHelper.Item> results = new List<ResultsHelper.Item>();
		results.AddRange(ResultsHelper.Instance.GetSortedList());
        InitGhosts();
        // Ghosts join the list only when the local player's Placement is 0 and their time is at
        // most 3 seconds above the first ghost's. With a ghost at 60.0, a player at 62.5 qualifies
        // and one at 63.5 does not. Sort uses the entries' own ordering.
        if (ghostItems.Count > 0 && MyPlayer.Me.Placement == 0 && MyPlayer.Me.TotalTime <= ghostItems[0].TotalTime + 3)
        {
            results.AddRange(ghostItems);
            results.Sort();
        }

        for (int i = 0; i < results.Count; i++)
		{
			ResultsHelper.Item item = results[i];
            ResultsItem ui = null;

            if(items.ContainsKey(item))
            {
                ui = items[item];
            }
            else
            {
                    if (item.isGhost)
                    {
                        ui = GameObject.Instantiate(ResultsItemTimePrefab).GetComponent<ResultsItem>();
                    }
                    else
                    {
                        ui = GameObject.Instantiate(ResultsItemPrefab).GetComponent<ResultsItem>();
                    }

                    ui.transform.SetParent(Root, false);
                items[item] = ui;
            }
            ui.hightLight.SetActive(item.IsMe);
			// Sibling order follows the sorted list, so the on-screen order matches even for
			// reused rows.
			ui.transform.SetSiblingIndex(i);

            // pos advances for every non-ghost row, including those left blank for a non-positive
            // time; ghosts neither show a number nor use one up.
            if (item.TotalTime > 0 && !item.isGhost)
            {
                ui.Placement.text = (pos) + "<size=25>" + pos.PositionSuffix() + "</size>";
            }
            else
            {
                ui.Placement.text = string.Empty;
            }

            string name;

            // In single player the local row shows the profile name with clan tag instead of the
            // entry's username.
            if (!GameManager.Instance.Settings.IsMultiplayer && item.IsMe)
            {
                name = ProfileData.GetShowName(PlayerHelper.Name, PlayerHelper.ClanTag);
            }
            else
            {
                name = item.Username;
            }

			ui.Username.text = name;
            ui.UserID = item.ID;

            // The car icon is shown only for players whose metadata holds a car name, which is
            // looked up through CarManager.
            if (ui.carIcon != null && item.player.Metadata.ContainsKey("car"))
			{
                var carName = item.player.Metadata.GetString("car");
				StoredCar car = CarManager.Instance.FindCar(carName);
				ui.carIcon.sprite = car.icon;
                ui.carIcon.gameObject.SetActive(true);
            }

			if (RankSystem.Instance.IsRankedGame)
			{
				ui.rankRoot.SetActive(true);
                // Rank is clamped to at least 0. A DeltaRank of 0 takes negativeColor, since only
                // positive values count as gains.
                ui.Rank.text = Math.Max(0, item.Rank).ToString();
                ui.RankAdd.text = Signed(item.DeltaRank);
                ui.RankAdd.color = item.DeltaRank > 0 ? positiveColor : negativeColor;
            }
			else
			{
				ui.rankRoot.SetActive(false);
			}

            // A nonzero isCheat overrides the time. Otherwise a positive time is formatted, a
            // negative one means disconnected, and zero means did not finish.
            if (item.isCheat == 0)
            {
                if (item.TotalTime > 0)
                {
                    ui.Time.text = item.TotalTime.HumanTime(true, false);
                }
                else if (item.TotalTime < 0)
                {
                    ui.Time.text = ScriptLocalization.Get("DISCONNECTED");
                }
                else
                {
                    ui.Time.text = ScriptLocalization.Get("DNF");
                }
            }
            else
            {
                ui.Time.text = ScriptLocalization.Get("CHEATER");
            }

            foreach(var g in ui.bg)
            {
                // Row 0 gets EvenBackground and row 1 OddBackground, alternating by list index
                // with ghosts included.
                g.color = i % 2 == 0 ? EvenBackground : OddBackground;
            }

            if (item.Icon != null)
            {
                ui.Icon.sprite = item.Icon;
            }

            if (!item.isGhost)
            {
                pos++;
            }
		}
	}
    public void InitBannerAds()
	{
        // The banner shows only outside custom races, when free diamonds are above 0 and banners
        // are enabled. The video button found by child path is then tagged as launched from the
        // results screen.
        var showBanner = EconomyHelper.GetFreeDiamonds().getValue() > 0 && MyAdManager.Instance.IsBannersEnabled();
		adContainer.SetActive(!CustomRaceHelper.Instance.IsCustomRace && showBanner);

		if (!CustomRaceHelper.Instance.IsCustomRace && showBanner)
		{
			adContainer.transform.Find("AdRoot/Ad(Free diamonds)").gameObject.GetComponent<VideoButton>().SetVedioFrom(vedioFromWhere.VEDIO_FROM_RESULT);
		}
	}

	public void Show()
	{
		// Clearing reported makes the first report toggle after each Show log its analytics event
		// again.
		reported = false;

		gameObject.SetActive(true);
        if (friendEntry != null)
        {
            friendBtnShow = GameManager.GlobalSettings.IsMultiplayer;
            friendEntry.SetActive(friendBtnShow);
        }
        // The report entry is always available in custom races. Otherwise it waits for the rank,
        // and OnRankReceived reveals it when the rank arrives.
        if (GameManager.Instance.Settings.raceType == GameManager.RaceType.CUSTOMRACE)
        {
            reportEntry.gameObject.SetActive(true);
        }
        else
        {
            reportEntry.gameObject.SetActive(RankSystem.Instance.RankReceived);
        }
        if (RankSystem.Instance.RankReceived && !reportEntry.gameObject.activeSelf)
        {
            InfocManager.Instance.InfocUpLoad(InfocType.Report,1,1,0);
        }
        reportText.text = ScriptLocalization.Get("REPORT");
		InitBannerAds();
        bool flag = PriviFenSDKUtils.Instance.isRequestInterstialInResult();
        Debug.Log("mira : 云端下发 是否在结算的时候拉插屏 " + flag);
        if (flag && !MyAdManager.Instance.nativeInterstitialIsLoaded())
        {
            MyAdManager.Instance.RequestNativeInterstitial();
        }
        
		Init();
        ActionHandler actionHandler = GetComponent<ActionHandler>();
		// Slide-in: the panel is moved 1300 units right and handed to ActionHandler to move back
		// to its stored local position. Then the button row is dropped 200 units and moved back
		// after a delay of 1.
		Vector3 shownPosition = transform.localPosition;
		transform.position += Vector3.right * 1300f;
        actionHandler.MoveTo(gameObject, shownPosition);
		Vector3 originalPosition = buttonRoot.GetComponent<RectTransform>().anchoredPosition3D;
        buttonRoot.position -= Vector3.up * 200f;
        actionHandler.Delay(1).MoveTo(buttonRoot.gameObject, originalPosition);
	}

	public void Hide()
	{
		if (gameObject != null) gameObject.SetActive(false);
	}

	public void HideBanner()
	{
		adContainer.SetActive(false);
	}

	void OnPurchase(UnityEngine.Purchasing.Product product, bool success)
	{
		if (success)
		{
			// Only a successful purchase with product ID removeads hides the banner.
			if (product.definition.id == "removeads")
			{
				HideBanner();
			}
		}
	}

	public void Init()
    {
		// Rows are gathered first and destroyed afterwards. Destroy takes effect at the end of the
		// frame, and clearing items makes the next UpdateContent instantiate fresh rows.
		var rows = new List<GameObject>();
		foreach(KeyValuePair<ResultsHelper.Item, ResultsItem> kvp in items)
        {
            if (kvp.Value != null)
            {
                rows.Add(kvp.Value.gameObject);
            }
        }
		for (int i = 0; i < rows.Count; i++) Destroy(rows[i]);
		items.Clear();

		// A cup track selects the star header and anything else the normal one; restart is offered
		// only outside multiplayer.
		if (GameManager.currentCupTrack != null)
		{
			starHeader.SetActive(true);
			normalHeader.SetActive(false);
		}
		else
		{
			starHeader.SetActive(false);
			normalHeader.SetActive(true);
		}
        restartButton.SetActive(!GameManager.GlobalSettings.IsMultiplayer);
	}
    public Report report;
    public GameObject reportEntry;
    public GameObject reportBg;
    public Text reportText;
    public bool reported = false;
    public static  event Action<bool> OnShowReportRoot;
    public static  event Action<bool> OnShowFriendRoot;

    bool reportBtnShow = false;
    //结算举报按钮
    public void ShowReportBtn()
    {
        // Flips the report controls on every row through OnShowReportRoot. Turning them on also
        // forces the friend controls off, while turning them off leaves the friend state alone.
        // The first press after Show logs analytics.
        if (!reported)
        {
            reported = true;
            InfocManager.Instance.InfocUpLoad(InfocType.Report, 1, 2, 0);
        }
        reportBtnShow = !reportBtnShow;
        if (OnShowReportRoot != null)
        {
            OnShowReportRoot(reportBtnShow);
        }
        if (reportBtnShow)
        {
            friendBtnShow = !reportBtnShow;
            if (OnShowFriendRoot != null)
            {
                OnShowFriendRoot(!reportBtnShow);
            }
        }
    }


    public GameObject friendEntry;
    public GameObject friendBg;
    bool friendBtnShow = false;
    /// <summary>
    /// Mirror of ShowReportBtn for the friend controls, without analytics.
    /// </summary>
    public void ShowFriendBtn()
    {
        friendBtnShow = !friendBtnShow;
        if (OnShowFriendRoot != null)
        {
            OnShowFriendRoot(friendBtnShow);
        }
        if (friendBtnShow)
        {
            reportBtnShow = !friendBtnShow;
            if (OnShowReportRoot != null)
            {
                OnShowReportRoot(!friendBtnShow);
            }
        }
    }
    /// <summary>
    /// Called on a rank update; reveals the report entry once and logs the same analytics event
    /// that marks it shown.
    /// </summary>
    void OnRankReceived(int delta)
    {
        if (!reportEntry.gameObject.activeSelf)
        {
            reportEntry.gameObject.SetActive(true);
            InfocManager.Instance.InfocUpLoad(InfocType.Report, 1, 1, 0);
        }
    }
		
}
