/*
 * Drives the multiplayer results panel, from the intro animation through the final standings.
 * AnimationFinish starts a chain of DOTween callbacks and coroutines: the title slides in, the
 * panel unfolds, and one row per room player slides into place. Race-result events schedule a
 * delayed flag through OnGetResult. Update waits until that flag and the finished row animation
 * are both set, then UpdateContent re-sorts the rows by the final list. After the rows settle,
 * UpdateContentSecond adds placements and rank changes and reveals the report, friend and ad
 * entries, while the continue button stays locked until the required conditions hold.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using UnityEngine.Purchasing;

public class ResultsScreenMulti : MonoBehaviour {

    #region 面板播放动画

    float _receiveResultTime = 0f;

    public GameObject animationRoot;
    public GameObject animationTitle;
    public GameObject animationTitleColorParent;
    public GameObject animationLineUp;
    public GameObject animationLineDown;
    public GameObject animationBg;

    public float titleMoveInTime;
    public float titleHoldTime;
    public float unfoldTime;

    public float playerMoveTime;
    public float playerChangeTime;

    public float textDoScaleTime;

    public GameObject positionRoot;
    public GameObject targetTitle;
    public GameObject targetLineUp;
    public GameObject targetLineDown;
    public GameObject targetBg;

    public Text raceId; // 比赛Message

    public Text rankText;  // 比赛排名
    public ParticleSystem confettiParticles;     // 胜利动画
    public PlacementController placementController;   // 段位PlacementController

    /// <summary>
    /// Counts row slide tweens: the target is the number of rows and the local count rises as each
    /// tween completes; animationIsReceived turns true when the two meet.
    /// </summary>
    int _targetMoveCount = 0;   // playerItem需要移动的总次数
    int _locMoveCount = 0;
    /// <summary>
    /// Set when the delayed result wait finishes; from then on OnGetResult returns at once, so the
    /// final results are only scheduled once.
    /// </summary>
    bool _hadGetResult = false;
    #endregion

    public GameObject ResultsItemPrefab;
    public Transform Root;                              // 结果列表项渲染根结点
    public Transform itemAnimationRoot;                 // 动画用的挂点
    public LayoutElement itemAnimationRootLayoutElement;  // 为了播放动画暂时替换的playerItem列表元素的layoutElement属性
    public Transform buttonRoot;         // 继续按钮和广告挂点
    public Button ContinueButton;       // 继续按钮
    TextMeshProUGUI continueText;
    public GameObject adContainer;

    // 报告
    public Report report;
    public GameObject reportEntry;
    public GameObject reportBg;
    public Text reportText;   // 马上报告 动态设置
    public bool reported = false;   // 已经打开报告界面

    // 加好友按钮
    public GameObject friendEntry;
    public GameObject friendBg;

    bool reportBtnShow = false;
    bool friendBtnShow = false;

    /// <summary>
    /// Maps each entry of the sorted results list to its on-screen row. It is emptied by Init and
    /// refilled lazily by UpdateContent and UpdateContentSecond, which first look for a row created
    /// in AnimationRefreshList with the same user ID.
    /// </summary>
    Dictionary<ResultsHelper.Item, ResultsItem> items = new Dictionary<ResultsHelper.Item, ResultsItem>();
    /// <summary>
    /// Every row currently under itemAnimationRoot, in creation order; index i here matches sorted
    /// player i from AnimationRefreshList, and later-created rows are appended.
    /// </summary>
    List<ResultsItem> itemList = new List<ResultsItem>();

    /// <summary>
    /// Update consumes this flag only after animationIsReceived is true, so results that arrive
    /// mid-animation wait for the rows to finish.
    /// </summary>
    bool resultsDirty = false;       // 最终结果是否已经收到
    bool hadGetResults = false;                           // 已经得到了最终结算数据

    Color OddBackground = new Color(0.196f, 0.196f, 0.212f, 0.98f);

    Color EvenBackground = new Color(0.149f, 0.149f, 0.149f, 0.98f);

    private Color positiveColor = Color.green;
    private Color negativeColor = Color.red;

    /// <summary>
    /// Every one of the four static event subscriptions made here is removed in OnDestroy, so a
    /// destroyed panel no longer receives callbacks.
    /// </summary>
    void Awake() {
        // Cached once; ShowContinueButton and the scale pops depend on the button having a
        // TextMeshPro child.
        continueText = ContinueButton.GetComponentInChildren<TextMeshProUGUI>();

        MyPlayer.OnMetadataChanged += OnMetadataChanged;
        InappHelper.OnPurchase += OnPurchase;
        RankSystem.OnRankUpdate += OnRankReceived;
        RankSystem.OnGetResult += OnGetResult;

        animationStep = 0;
    }

    void OnDestroy() {
        RankSystem.OnGetResult -= OnGetResult;
        MyPlayer.OnMetadataChanged -= OnMetadataChanged;
        InappHelper.OnPurchase -= OnPurchase;
        RankSystem.OnRankUpdate -= OnRankReceived;
    }

    /// <summary>
    /// True once every row slide tween has completed; it gates both Update and the continue button.
    /// </summary>
    bool animationIsReceived = false;

    float _receiveResultWaitShow = 5f;// 等待其他玩家收到结算界面的时间

    /// <summary>
    /// RacingStateFinal结束后开始显示布局 内的按钮
    /// </summary>
    public void AnimationFinish() {
        Debug.Log("[ResultsScreenMulti] AnimationFinish() animationStep = 1");
        // Resets the panel for a new showing: the metadata gate is reopened, old rows are
        // destroyed, and the secondary widgets are hidden until later steps reveal them.
        gameObject.SetActive(true);
        animationStep = 1;
        animationIsReceived = false;

        // Reopens OnMetadataChanged so live time updates fill the new rows again.
        hadGetResults = false;
        // Init destroys the rows referenced by the results map; the loop below then clears the
        // rows left in itemList.
        Init();
        for (int i = 0; i < itemList.Count; i++) {
            GameObject.Destroy(itemList[i].gameObject);
        }
        itemList.Clear();

        animationRoot.SetActive(true);
        animationTitle.gameObject.SetActive(true);
        animationLineUp.gameObject.SetActive(false);
        animationLineDown.gameObject.SetActive(false);
        animationBg.gameObject.SetActive(false);
        friendEntry.SetActive(false);
        reportEntry.SetActive(false);
        raceId.text = string.Empty;
        // The position area stays at zero scale until RefreshListAnimation has slid every row in.
        positionRoot.transform.localScale = Vector3.zero;
        buttonRoot.gameObject.SetActive(false);
        placementController.gameObject.SetActive(false);

        // animationIsReceived was just cleared, so the button is disabled here and shows the
        // checking text.
        ShowContinueButton();

        rankText.text = ScriptLocalization.Get("RACE_FINISHED");
        rankText.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        rankText.transform.DOScale(new Vector3(1, 1, 1), textDoScaleTime);

        // The title starts 1600 units right of its target and 140 units below it; the move by
        // -1600 lands it at target plus (0, -140), and AnimationUnfold later lifts it the
        // remaining 140.
        animationTitle.transform.localPosition = targetTitle.transform.localPosition + new Vector3(1600, -270 + 130, 0);
        animationTitle.transform.DOBlendableLocalMoveBy(new Vector3(-1600, 0, 0), titleMoveInTime);

        SetTitleColor(new Color(0.207f, 0.22f, 0.255f, 0.921f));
        InitBannerAds();

        // A zero-distance, zero-length tween delayed by titleMoveInTime + titleHoldTime serves
        // only as a timer that calls AnimationUnfold once the title has held.
        animationLineUp.transform
            .DOBlendableLocalMoveBy(Vector3.zero, 0)
            .SetDelay(titleMoveInTime + titleHoldTime)
            .OnStepComplete(AnimationUnfold);
    }
    /// <summary>
    /// Recolours every VertexImage under the title colour parent, used to switch the title from its
    /// dim intro tint to the unfolded tint.
    /// </summary>
    void SetTitleColor(Color color) {
        VertexImage[] items = animationTitleColorParent.GetComponentsInChildren<VertexImage>();
        for (int i = 0; i < items.Length; i++) {
            items[i].color = color;
        }
    }
    /// <summary>
    /// Second step: the lines spread apart from the title, the background grows vertically, and the
    /// end of the background tween starts AnimationRefreshList.
    /// </summary>
    void AnimationUnfold() {
        Debug.Log("[ResultsScreenMulti] AnimationUnfold() animationStep = 2");
        animationStep = 2;
        animationLineUp.gameObject.SetActive(true);
        animationLineDown.gameObject.SetActive(true);
        animationBg.gameObject.SetActive(true);

        SetTitleColor(new Color(0.255f, 0.62f, 0.286f, 1f));
        // Completes the title's rise: from 140 below its target it moves up 140 over unfoldTime.
        animationTitle.transform.localPosition = targetTitle.transform.localPosition + new Vector3(0, -270 + 130, 0);
        animationTitle.transform.DOBlendableLocalMoveBy(new Vector3(0, 270 - 130, 0), unfoldTime);

        // Each line starts 140 units toward the centre and moves 140 outward, so both lines open
        // away from the title at once.
        animationLineUp.transform.localPosition = targetLineUp.transform.localPosition + new Vector3(0, -140, 0);
        animationLineUp.transform.DOBlendableLocalMoveBy(new Vector3(0, 140, 0), unfoldTime);
        animationLineDown.transform.localPosition = targetLineDown.transform.localPosition + new Vector3(0, 140, 0);
        animationLineDown.transform.DOBlendableLocalMoveBy(new Vector3(0, -140, 0), unfoldTime);

        animationBg.transform.localPosition = targetBg.transform.localPosition;
        // The background starts flat (y scale 0) and grows to full height; its completion is the
        // only trigger for the next step.
        animationBg.transform.localScale = new Vector3(1, 0, 1);
        animationBg.transform
            .DOScale(new Vector3(1, 1, 1), unfoldTime)
            .OnStepComplete(AnimationRefreshList);

        // The race ID is shown only for racing league races; otherwise the text stays empty from
        // AnimationFinish.
        if (GameManager.Instance.Settings.raceType == GameManager.RaceType.RACINGLEAGUE) {
            raceId.text = "Race ID: " + GameRoom.CurrentRoom.ID;
        }
    }

    /// <summary>
    /// Third step: builds one row per room player in time order, with live or placeholder times,
    /// and then starts the staggered slide-in.
    /// </summary>
    void AnimationRefreshList() {
        Debug.Log("[ResultsScreenMulti] AnimationRefreshList() animationStep = 3");
        animationStep = 3;
        buttonRoot.gameObject.SetActive(true);
        continueText.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        continueText.transform.DOScale(new Vector3(1, 1, 1), textDoScaleTime);

        // Works on a copy of the room's player list, so sorting does not reorder
        // GameRoom.CurrentRoom.Players.
        _players.Clear();
        for (int i = 0; i < GameRoom.CurrentRoom.Players.Count; i++) {
            _players.Add(GameRoom.CurrentRoom.Players[i]);
        }
        SortPlayer();

        VerticalLayoutGroup group = itemAnimationRoot
            .GetComponent<VerticalLayoutGroup>();
        // The layout group is on while rows are added so it can position them;
        // RefreshListAnimation turns it off a frame later.
        group.enabled = true;

        for (int i = 0; i < _players.Count; i++) {
            ResultsItem tItem = Instantiate(ResultsItemPrefab)
                .GetComponent<ResultsItem>();
            tItem.gameObject.name = "Item_" + i.ToString("00");
            tItem.transform.SetParent(itemAnimationRoot, false);
            itemList.Add(tItem);

            // Rows sit 70 units apart from (640, -35): row 0 at y -35 and row 2 at y -175. Scale
            // zero hides each row until its slide begins.
            tItem.transform.localPosition = new Vector3(640, -35, 0) + new Vector3(0, i * -70, 0);
            tItem.gameObject.transform.localScale = Vector3.zero;

            tItem.UserID = _players[i].ID;
            tItem.friendRoot.gameObject.SetActive(false);
            tItem.reportRoot.gameObject.SetActive(false);

            ShowBaseItem(tItem, _players[i]);
            // A player without a positive total time has not been synced yet and shows a
            // placeholder; otherwise ShowRandomTime is called with a flag that is false only for
            // the local player.
            if (_players[i].TotalTime <= 0) {
                tItem.Time.text = ScriptLocalization.Get("RECULT_SYNCHRONIZE");
            } else {
                tItem.ShowRandomTime(_players[i].TotalTime, !_players[i].IsMe);
            }
            tItem.rankRoot.SetActive(false);
            tItem.Placement.text = string.Empty;
            tItem.hightLight.SetActive(_players[i].IsMe);
        }

        // Container height is 70 per row, for example 280 for four players.
        itemAnimationRoot.GetComponent<RectTransform>().sizeDelta = new Vector2(0, itemList.Count * 70);
        StartCoroutine(RefreshListAnimation());
    }

    IEnumerator RefreshListAnimation() {
        // Waits one frame so the layout group has placed the rows before it is disabled and their
        // positions are used as tween targets.
        yield return 0;
        VerticalLayoutGroup group = itemAnimationRoot
            .GetComponent<VerticalLayoutGroup>();
        // With the layout group off, the manual position tweens below are not overridden by layout
        // passes.
        group.enabled = false;

        // Every row starts one tween that calls AddMoveCount, so the target equals the row count.
        _targetMoveCount = itemList.Count;
        _locMoveCount = 0;
        for (int i = 0; i < itemList.Count; i++) {
            Vector3 targetV3 = itemList[i].transform.localPosition;
            // Each row drops 20 units and tweens back to its laid-out position, giving a rise-in
            // effect.
            itemList[i].transform.localPosition = itemList[i].transform.localPosition
                                        + new Vector3(0, -20, 0);
            itemList[i].transform.DOLocalMove(targetV3, playerMoveTime)
                              .OnComplete(AddMoveCount);

            itemList[i].gameObject.transform.localScale = Vector3.one;
            itemList[i].gameObject.SetActive(true);

            // Each next row waits playerMoveTime, but no wait follows the last row, so the
            // position area appears as the final tween starts.
            if (i != itemList.Count - 1)
                yield return new WaitForSeconds(playerMoveTime);

        }
        Debug.Log("[ResultsScreenMulti] RefreshListAnimation() over");
        // The position area is revealed only after every row has started its slide.
        positionRoot.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Called by each row's slide completion; when the count reaches the number of rows, the rows
    /// are ready for final results.
    /// </summary>
    void AddMoveCount() {
        Debug.Log("[ResultsScreenMulti] AddMoveCount()");
        _locMoveCount++;
        if (_locMoveCount >= _targetMoveCount) {
            animationIsReceived = true;
            Debug.Log("[ResultsScreenMulti] AddMoveCount() over.   animationIsReceived = true;");
        }
    }

    List<MyPlayer> _players = new List<MyPlayer>();

    #region 排序
    /// <summary>
    /// Pairwise swap sort: ascending by positive total time, with zero or negative times pushed to
    /// the end. Times [0, 50, 40] become [50, 0, 40], then [40, 0, 50], then [40, 50, 0]. Among
    /// non-positive entries the order is not preserved.
    /// </summary>
    void SortPlayer() {
        for (int i = 0; i < _players.Count; i++) {
            for (int j = i + 1; j < _players.Count; j++) {
                Debug.Log("[ResultsScreenMulti] SortPlayer()  _players[i] " + _players[i].Username + " TotalTime  " + _players[i].TotalTime + "     _players[j] " + _players[j].Username + " TotalTime  " + _players[j].TotalTime);
                // Swap when i is slower than a j that has a positive time, or whenever i has no
                // positive time, which keeps finished players ahead of unfinished ones.
                if (_players[i].TotalTime > _players[j].TotalTime && _players[j].TotalTime > 0
                    || _players[i].TotalTime <= 0) {
                    MyPlayer player = _players[i];
                    _players[i] = _players[j];
                    _players[j] = player;
                }
            }

        }
    }
    /// <summary>
    /// Only placements 1 to 4 with a recorded time get a trophy; other cases return before anything
    /// is shown.
    /// </summary>
    void ShowRankAndTrophy(int placement, bool hadTotalTime) {

        if (placement > 4 || !hadTotalTime)
            return;

        // The controller is parked far off-screen while ShowTrophy sets it up, then placed on the
        // next frame.
        placementController.transform.localPosition = new Vector3(10000, 0, 0);
        placementController.gameObject.SetActive(true);
        placementController.ShowTrophy(placement);

        StartCoroutine(WaitTimeShowRankAndTrophy(placement, hadTotalTime));
    }
    IEnumerator WaitTimeShowRankAndTrophy(int placement, bool hadTotalTime) {
        // One frame later it moves into place and pops from 0.2 to 0.9 scale over half of
        // textDoScaleTime, then settles at 0.6 over a full textDoScaleTime.
        yield return 0;
        placementController.transform.localPosition = new Vector3(-445, 29, 0);
        placementController.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        placementController.transform.DOScale(new Vector3(0.9f, 0.9f, 0.9f), textDoScaleTime / 2);
        placementController.transform.DOScale(new Vector3(0.6f, 0.6f, 0.6f), textDoScaleTime / 1).SetDelay(textDoScaleTime / 2);
        SoundManager.Instance.PlaySound("CHEST_OPEN");

        if (confettiParticles != null)
            confettiParticles.Emit(Random.Range(40, 60));

        // hadTotalTime is always true here because ShowRankAndTrophy returns early otherwise, so
        // the text uses the key CAREER_PLACE followed by the number, for example CAREER_PLACE2 for
        // second place.
        rankText.text = hadTotalTime ? ScriptLocalization.Get("CAREER_PLACE" + placement) : ScriptLocalization.Get("RACE_FINISHED");
        rankText.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        rankText.transform.DOScale(new Vector3(1, 1, 1), textDoScaleTime);

    }
    void AnimationPlayersChangePosition() {
        StartCoroutine(WaitAnimationPlayersChangePosition());
    }

    /// <summary>
    /// Moves each row to the slot given by its placementIndex, using the same 70-unit spacing as
    /// AnimationRefreshList; rows already in their slot are not tweened.
    /// </summary>
    IEnumerator WaitAnimationPlayersChangePosition() {
        yield return 0;
        for (int i = 0; i < itemList.Count; i++) {
            ResultsItem playerItem = itemList[i].GetComponent<ResultsItem>();
            // Placement 3 maps to y = -35 - 2 * 70 = -175.
            Vector3 targetV3 = new Vector3(640, -35, 0) + new Vector3(0, (playerItem.placementIndex - 1) * -70, 0);
            if (playerItem.transform.localPosition != targetV3) {
                Debug.Log("[ResultsScreenMulti] WaitAnimationPlayersChangePosition() placementIndex  " + playerItem.placementIndex + "  username " + playerItem.Username.text + "   target   " + targetV3 + "  locsPos  " + playerItem.transform.localPosition);
                playerItem.transform.DOLocalMove(targetV3, playerChangeTime);
            }
        }
        // Started right after the moves begin, not after they end; AnimationWaitTimeToOver does
        // its own waiting.
        StartCoroutine(AnimationWaitTimeToOver());
    }
    /// <summary>
    /// Waits for the position tweens plus 0.1 seconds, then pops each row's placement text and
    /// fills in the final details through UpdateContentSecond.
    /// </summary>
    IEnumerator AnimationWaitTimeToOver() {
        yield return new WaitForSeconds(playerChangeTime);
        yield return new WaitForSeconds(0.1f);
        for (int i = 0; i < itemList.Count; i++) {
            itemList[i].Placement.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            itemList[i].Placement.transform.DOScale(new Vector3(1, 1, 1), textDoScaleTime);
        }
        UpdateContentSecond();
        continueText.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        continueText.transform.DOScale(new Vector3(1, 1, 1), textDoScaleTime);
        // Refreshes the button state, which ranked games also tie to the rank server's reply.
        ShowContinueButton();
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Ranked games need both the rank reply and the finished row animation before the button
    /// unlocks; other games need only the animation. The label follows the same condition that
    /// gates interactability.
    /// </summary>
    void ShowContinueButton()
    {
        if (RankSystem.Instance.IsRankedGame) {
            ContinueButton.interactable = RankSystem.Instance.RankReceived && animationIsReceived;
            continueText.text = RankSystem.Instance.RankReceived ? ScriptLocalization.Get("CONTINUE") : ScriptLocalization.Get("RESULT_CHECKING");
        }
        else
        {
            ContinueButton.interactable = animationIsReceived;
            continueText.text = animationIsReceived ? ScriptLocalization.Get("CONTINUE") : ScriptLocalization.Get("RESULT_CHECKING");
        }
    }
    #endregion

    public int animationStep = 0;//0 没有播放动画 1标题移入移出 2标题展开 3刷新list 4等待小男孩变化位置

    /// <summary>
    /// Results are applied only when they are pending and the slide-in is finished; UpdateContent
    /// clears resultsDirty, so each pending result is applied once.
    /// </summary>
    void Update() {
        if (resultsDirty && animationIsReceived) {
            UpdateContent();
        }
    }

    /// <summary>
    /// Custom races mark results ready directly, without the delay that OnGetResult computes.
    /// </summary>
    public void OnCustomRaceEnd()
    {
        Debug.Log("[ResultsScreenMulti] OnCustomRaceEnd()");
        resultsDirty = true;
    }

    /// <summary>
    /// Before final results arrive, a metadata change refreshes the matching row's time. A player
    /// without a positive time gets the sync placeholder, and only the first row with that user ID
    /// is updated.
    /// </summary>
    public void OnMetadataChanged(MyPlayer player, string key) {

        Debug.Log("[ResultsScreenMulti] OnMetadataChanged()   ID  " + player.ID + "  Username  " +
                  player.Username + "  TotalTime  " + player.TotalTime);

        if (!hadGetResults)
        {
            Debug.Log("[ResultsScreenMulti] OnMetadataChanged()   还没有收到最终结算  可以进行更新 ");
            for (int i = 0; i < itemList.Count; i++)
            {
                if (itemList[i].UserID == player.ID)
                {
                    ResultsItem oldItem = itemList[i];
                    if (player.TotalTime <= 0)
                    {
                        oldItem.Time.text = ScriptLocalization.Get("RECULT_SYNCHRONIZE");
                    }
                    else
                    {
                        oldItem.ShowRandomTime(player.TotalTime, !player.IsMe);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Works out how long to wait before applying final results and restarts that wait. With fewer
    /// than 4 recorded times, the wait is bounded by the fastest time plus the finish limit. With 4
    /// or more, it covers the gap until the slowest time, at most 5 seconds.
    /// </summary>
    public void OnGetResult()
    {
        Debug.Log("[ResultsScreenMulti]  OnGetResult()    ");
        if (_hadGetResult)
            return;
        ArcadeCarController playerCar = GameManager.Instance.PlayerCar;
        float battletime = playerCar.lapCheck.TotalTime;
        float timeLeft = Race.Instance.FinishTimeLimit - Race.Instance.Timer;

        Debug.Log("Race.Instance.ProcessTimer   "+Race.Instance.ProcessTimer);
        Debug.Log("timeLeft   "+ timeLeft);
        Debug.Log("battletime   "+ battletime);
        Debug.Log("GameRoom.CurrentRoom.Players.Count   "+GameRoom.CurrentRoom.Players.Count);

        // Counts room players with a positive total time and looks up the local player's
        // placement.
        int hadResults = 0;             // 当前有成绩的人数
        int placement = 4;                  //当前玩家的排名
        for (int i = 0; i < GameRoom.CurrentRoom.Players.Count; i++)
        {
            Debug.Log("1name   " + GameRoom.CurrentRoom.Players[i].Username + "    time   "
                      + GameRoom.CurrentRoom.Players[i].TotalTime);
            if (GameRoom.CurrentRoom.Players[i].TotalTime > 0)
                hadResults++;
            if (GameRoom.CurrentRoom.Players[i].ID == MyPlayer.Me.ID)
                placement = GameRoom.CurrentRoom.Players[i].Placement;
        }
        float time = 0;     // 需要等待的时间

        Debug.Log("hadResults   "+hadResults);

        Debug.Log("Placement   "+hadResults);

        // While minTime is not yet positive, each item seeds both minTime and maxTime. After that,
        // only positive times can lower the minimum or raise the maximum.
        float minTime = 0;            // 第一名的时间
        float maxTime = 0;                  // 最后一名的时间
        for (int i = 0; i < ResultsHelper.Instance.GetSortedList().Count; i++)
        {
            ResultsHelper.Item item = ResultsHelper.Instance.GetSortedList()[i];

            Debug.Log("2name   " + item.Username + "    time   "
                      + item.TotalTime);

            if (minTime <= 0)
            {
                minTime = item.TotalTime;
                maxTime = item.TotalTime;
            }
            if (item.TotalTime < minTime && item.TotalTime > 0)
            {
                minTime = item.TotalTime;
                Debug.Log("第一名的时间是 " + item.Username + "    time   " + item.TotalTime + "   minTime   " + minTime);
            }
            if (item.TotalTime > maxTime && item.TotalTime > 0)
            {
                maxTime = item.TotalTime;

                Debug.Log("最后一名的时间是 " + item.Username + "    time   " + item.TotalTime + "   maxTime   " + maxTime);
            }
        }

        // Fewer than 4 finishers: wait for the finish window that the fastest time starts.
        if (hadResults < 4)
        {
            Debug.Log("当前时间是      " + Race.Instance.ProcessTimer);
            Debug.Log("最后的结算截止时间是      " + (minTime + Race.Instance.FinishTimeLimit));
            Debug.Log("battletime + 7       " + ( battletime + _resultsEarlyToWaitTime));

            // Example: fastest 60, limit 30, so the window closes at 90. At battletime 70, 77 < 90
            // and the wait is 7 s. At 85 the wait is 90 - 85 = 5 s. At 95 the window has passed
            // and the wait is 0.
            float maxWaitTime = minTime + Race.Instance.FinishTimeLimit;
            if (battletime + _resultsEarlyToWaitTime < maxWaitTime)
            {
                time = _resultsEarlyToWaitTime;
                Debug.Log("1time =   " + _resultsEarlyToWaitTime);
            }
            else if (battletime + _resultsEarlyToWaitTime >= maxWaitTime && battletime < maxWaitTime)
            {
                time = maxWaitTime - battletime;
                Debug.Log("2time = " + time);
            }
            else
            {
                time = 0;
                Debug.Log("3time = " + time);
            }
        }
        else
        {
            // At least 4 finishers: wait until the race timer reaches the slowest time, capped at
            // 5 s; a timer already past that gives a negative value, which is clamped to 0 below.
            time = maxTime - Race.Instance.ProcessTimer;
            Debug.Log("结算的时候已经有成绩了   只是需要等待机器人 time   " + time + "     maxTime  " + maxTime
                      + "   Race.Instance.ProcessTimer   " + Race.Instance.ProcessTimer);
            if (time > 5)
            {
                time = 5;
                Debug.Log("时间太长了   改成5s   ");
            }
        }
        if (time < 0)
            time = 0;
        // A later result event cancels the pending wait and starts a new one with the newly
        // computed delay.
        if (waitGetResult != null)
            StopCoroutine(waitGetResult);
        waitGetResult = WaitTimeGetResult2(time);
        StartCoroutine(waitGetResult);
    }

    /// <summary>
    /// Minimum reserve, in seconds, added to the local player's time when finishers are still
    /// missing.
    /// </summary>
    int _resultsEarlyToWaitTime = 7;    //至少等待预留时间    已提交成绩至少等到
    IEnumerator waitGetResult;    // the running wait, which a later result event replaces

    /// <summary>
    /// After the delay, sets the three flags that block further result scheduling, mark results
    /// pending for Update and freeze metadata-driven time updates.
    /// </summary>
    IEnumerator WaitTimeGetResult2(float time)
    {
        yield return new WaitForSeconds(time);

        _hadGetResult = true;
        resultsDirty = true;
        hadGetResults = true;
        Debug.Log("WaitTimeGetResult2     ");

    }

    IEnumerator WaitTimeShowResult() {
        yield return new WaitForSeconds(_receiveResultWaitShow);
    }

    /// <summary>
    /// Applies the sorted final results to the rows: each entry is matched to a row, gets its name
    /// and time text, and is given its placement index. The rows then move to their new slots.
    /// </summary>
    private void UpdateContent() {
        Debug.Log("[ResultsScreenMulti]  UpdateContent()    ");
        if (ResultsHelper.Instance == null)
            return;

        int locIndex = 1;
        // Cleared before the rebuild, so a later result flag can trigger another pass.
        resultsDirty = false;
        //播阵过程中 刷新所有信息  rankFanfare 播放过程中不刷新
        var list = new List<ResultsHelper.Item>();
        list.AddRange(ResultsHelper.Instance.GetSortedList());

        for (int i = 0; i < list.Count; i++) {
            ResultsHelper.Item item = list[i];

            //Items 如果没有当前 item  创建look 存储函数
            ResultsItem look = null;
            // A cached row is reused. Otherwise the row with the same user ID from the slide-in is
            // adopted, and a new row is only created for an entry that has no row at all.
            if (items.ContainsKey(item))
                look = items[item];
            else {
                //如果没有 player却发现找不到 就去itemAnimationRoot 寻找一次 ，个别player可能时间较久才有成绩，这个时候其他玩家已经刷新动画播放了
                //  而这些因为时间较久才有成绩的player只是重新更新了成绩排名，并没有播放过其到达终点时刷新UI的动画
                bool findItem = false;
                for (int j = 0; j < itemList.Count; j++) {
                    if (itemList[j].UserID == item.ID) {
                        look = itemList[j].GetComponent<ResultsItem>();
                        items[item] = look;
                        findItem = true;
                        break;
                    }
                }

                // New rows are anchored top-left and placed directly at their slot, since they
                // never took part in the slide-in.
                if (!findItem) {
                    look = Instantiate(ResultsItemPrefab).GetComponent<ResultsItem>();
                    look.transform.SetParent(itemAnimationRoot, false);
                    look.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
                    look.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
                    items[item] = look;

                    // 1v1 报告举报截图信息时，需要修改显示名称
                    itemList.Add(look);
                    Debug.Log("UpdateContent  " + item.Username);
                    look.transform.localPosition = new Vector3(640, -35, 0) + new Vector3(0, (locIndex - 1) * -70, 0);
                }

                // The local player's trophy is shown only when their result is first mapped to a
                // row, which happens once after each Init.
                if (item.ID == MyPlayer.Me.ID)
                    ShowRankAndTrophy(locIndex, item.TotalTime > 0);

            }

            // locIndex is 1-based and feeds WaitAnimationPlayersChangePosition, which turns it
            // into the row slot.
            look.placementIndex = locIndex;
            look.Placement.text = string.Empty;

            ShowBaseItem(look, item.player, true);
            // Stops the placeholder time animation before the real time text is written.
            look.StopRandomTime();
            if (item.isCheat == 0) {
                // DNF -1 10046179 10046179 被淘汰则直接置0   没有提交到服务器  服务器处于等待状态 告知断开  服务器会将数据设置为-1
                if (item.TotalTime == -1f && GameManager.Instance.Settings.raceType == GameManager.RaceType.CUSTOMRACE) {
                    // In custom races, a -1 time resets the matching room player's time to 0; the
                    // item itself keeps -1, so this row still shows the disconnected text.
                    foreach (MyPlayer roomPlayer in GameRoom.CurrentRoom.Players) {
                        if (roomPlayer == item.player) {
                            roomPlayer.TotalTime = 0;
                        }
                    }
                }

                // Positive times are formatted, negative times mean disconnected and zero means
                // did not finish; flagged cheaters override all three.
                if (item.TotalTime > 0) {
                    look.Time.text = Utils.HumanTime(item.TotalTime, true, false);
                } else if (item.TotalTime < 0) {
                    look.Time.text = ScriptLocalization.Get("DISCONNECTED");
                } else {
                    look.Time.text = ScriptLocalization.Get("DNF");
                }
            } else {
                look.Time.text = ScriptLocalization.Get("CHEATER");
            }
            Debug.Log("[ResultsScreenMulti]  UpdateContent()   set time   " + item.Username + "    " + item.TotalTime + "    item.Time.text =" + look.Time.text);

            // 图标
            if (item.Icon != null)
                look.Icon.sprite = item.Icon;

            // Ghost entries do not use up a placement: in the order A, ghost, B, A gets 1 while
            // the ghost and B both get 2.
            if (!item.isGhost)
                locIndex++;
        }

        // Row moves start only after every placementIndex has been set.
        AnimationPlayersChangePosition();
    }

    /// <summary>
    /// Second pass after the rows have moved: it writes placement labels and ranked deltas,
    /// re-snaps adopted rows to their slots, turns on friend buttons, and reveals the shared
    /// entries once.
    /// </summary>
    void UpdateContentSecond() {
        Debug.Log("[ResultsScreenMulti]  UpdateContentSecond()    ");
        int locIndex = 1;

        //播阵过程中 刷新所有信息  rankFanfare 播放过程中不刷新
        var list = new List<ResultsHelper.Item>();
        list.AddRange(ResultsHelper.Instance.GetSortedList());

        for (int i = 0; i < list.Count; i++) {
            ResultsHelper.Item item = list[i];

            //Items 如果没有当前 item  创建look 存储函数
            ResultsItem look = null;
            if (items.ContainsKey(item))
                look = items[item];
            else {
                //如果没有 player却发现找不到 就去itemAnimationRoot 寻找一次 ，个别player可能时间较久才有成绩，这个时候其他玩家已经刷新动画播放了
                //  而这些因为时间较久才有成绩的player只是重新更新了成绩排名，并没有播放过其到达终点时刷新UI的动画
                bool findItem = false;
                for (int j = 0; j < itemList.Count; j++) {
                    if (itemList[j].UserID == item.ID) {
                        look = itemList[j].GetComponent<ResultsItem>();
                        items[item] = look;
                        findItem = true;
                        // Rows adopted in this pass snap straight to their slot, as no move tween
                        // is run for them here.
                        look.transform.localPosition = new Vector3(640, -35, 0) + new Vector3(0, (locIndex - 1) * -70, 0);
                        break;
                    }
                }

                if (!findItem) {
                    look = Instantiate(ResultsItemPrefab).GetComponent<ResultsItem>();
                    look.transform.SetParent(itemAnimationRoot, false);
                    look.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
                    look.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);

                    items[item] = look;

                    // 1v1 报告举报截图信息时，需要修改显示名称
                    itemList.Add(look);
                    Debug.Log("UpdateContentSecond  " + item.Username);
                    look.transform.localPosition = new Vector3(640, -35, 0) + new Vector3(0, (locIndex - 1) * -70, 0);
                }
            }
            look.placementIndex = locIndex;

            // Only non-ghost entries with a positive time get a placement label; others are left
            // blank.
            if (item.TotalTime > 0 && !item.isGhost) {
                // 排名
                look.Placement.text = locIndex + "<size=25>" + Utils.PositionSuffix(locIndex) + "</size>";
                look.Placement.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                look.Placement.transform.DOScale(new Vector3(1, 1, 1), textDoScaleTime);

            } else {
                look.Placement.text = string.Empty;
            }

            ShowBaseItem(look, item.player, true);

            look.friendRoot.gameObject.SetActive(true);
            if (RankSystem.Instance.IsRankedGame) {
                look.rankRoot.SetActive(true);
                // Negative ranks display as 0. A delta of 5 shows "+5" in positiveColor, while
                // zero and negative deltas both use negativeColor.
                look.Rank.text = System.Math.Max(0, item.Rank).ToString();
                look.RankAdd.text = Signed(item.DeltaRank);
                look.RankAdd.color = item.DeltaRank > 0 ? positiveColor : negativeColor;
                Debug.Log("[ResultsScreenMulti]  UpdateContentSecond()    Username    " + item.Username + "    time    " + item.TotalTime + "    DeltaRank   " + item.DeltaRank);
            } else {
                look.rankRoot.SetActive(false);
            }

            // 图标
            if (item.Icon != null)
                look.Icon.sprite = item.Icon;

            if (!item.isGhost)
                locIndex++;
        }

        // Show runs only the first time this pass runs, as _hadShowAd stays set afterwards.
        if (!_hadShowAd) {
            Show();
            _hadShowAd = true;
        }
        // Height is recomputed because rows may have been added, 70 units per row.
        itemAnimationRoot.GetComponent<RectTransform>().sizeDelta = new Vector2(0, itemList.Count * 70);

    }
    bool _hadShowAd = false;

    /// <summary>
    /// Fills name, user ID and car icon. Custom races always show Username; other races show
    /// UsernameNormal when showNormal is true.
    /// </summary>
    void ShowBaseItem(ResultsItem item, MyPlayer player, bool showNormal = false) {

        if (GameManager.Instance.Settings.raceType == GameManager.RaceType.CUSTOMRACE) {
            item.Username.text = player.Username;
        } else {
            item.Username.text = showNormal ? player.UsernameNormal : player.Username;
        }

        item.UserID = player.ID;
        if (item.carIcon != null && player.Metadata.ContainsKey("car")) {
            string selectedCarId = MyExtensions
                .GetString(player.Metadata, "car", string.Empty);

            // A player with an empty car entry falls back to the local player's car, so the icon
            // still resolves.
            if (string.IsNullOrEmpty(selectedCarId))
                selectedCarId = MyExtensions
                    .GetString(MyPlayer.Me.Metadata, "car", string.Empty);

            // The icon is only set when the row has a car icon and the player's metadata has a car
            // key.
            StoredCar playerCar = CarManager.Instance.FindCar(selectedCarId);

            item.carIcon.sprite = playerCar.icon;
            item.carIcon.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Adds a plus sign to positive values only: 5 gives "+5", -3 gives "-3" and 0 gives "0".
    /// </summary>
    string Signed(int number) {
        if (number > 0)
            return "+" + number;
        return number.ToString();
    }

    #region 报告举报截图button

    /// <summary>
    /// Broadcast the visibility of the per-row report and friend buttons; rows listening to these
    /// toggle together.
    /// </summary>
    public static event System.Action<bool> OnShowReportRoot;
    public static event System.Action<bool> OnShowFriendRoot;

    /// <summary>
    /// Toggles the report buttons on every row. The first toggle after Show sends one upload, and
    /// opening report mode closes friend mode.
    /// </summary>
    public void ShowReportBtn() {
        if (!reported) {
            reported = true;
            Singleton<InfocManager>.Instance.InfocUpLoad(InfocType.Report, new object[] { 1, 2, 0 });
        }

        reportBtnShow = !reportBtnShow;
        OnShowReportRoot?.Invoke(reportBtnShow);

        // Report and friend modes exclude each other, so opening one broadcasts the other as
        // closed.
        if (reportBtnShow) {   // 展示  刷新当前变化 
            friendBtnShow = !reportBtnShow;
            OnShowFriendRoot?.Invoke(!reportBtnShow);
        }

        reportBg.SetActive(reportBtnShow);
        friendBg.SetActive(false);
    }

    /// <summary>
    /// Mirrors ShowReportBtn for friend buttons, without the upload; opening friend mode closes
    /// report mode and hides the report background.
    /// </summary>
    public void ShowFriendBtn() {
        friendBtnShow = !friendBtnShow;
        OnShowFriendRoot?.Invoke(friendBtnShow);

        if (friendBtnShow) {  // 展示  刷新当前变化   
            reportBtnShow = !friendBtnShow;
            OnShowReportRoot?.Invoke(!friendBtnShow);
        }

        reportBg.SetActive(false);
        friendBg.SetActive(friendBtnShow);
    }
    private void OnRankReceived(int delta) {
    }

    #endregion

    // Call from Animation
    public void Show() {
        // Called once by UpdateContentSecond. Resets the report upload flag, sets the friend and
        // report entries, and requests an interstitial ad ahead of time when remote settings ask
        // for one.
        Debug.Log("Show");
        reported = false;
        gameObject.SetActive(true);

        // 好友
        if (friendEntry != null) {
            // The friend entry is shown only in multiplayer.
            friendBtnShow = GameManager.GlobalSettings.IsMultiplayer;
            friendEntry.SetActive(friendBtnShow);
        }

        // 报告
        if (GameManager.Instance.Settings.raceType == GameManager.RaceType.CUSTOMRACE) {
            // Custom races always show the report entry; other races show it only once the rank
            // reply has been received.
            reportEntry.gameObject.SetActive(true);
        } else {
            reportEntry.gameObject.SetActive(RankSystem.Instance.RankReceived);
        }

        if (RankSystem.Instance.RankReceived && !reportEntry.gameObject.activeSelf) {
            reportEntry.gameObject.SetActive(true);
            //举报点击上传
            Singleton<InfocManager>.Instance.InfocUpLoad(InfocType.Report, new object[] { 1, 1, 0 });
        }

        reportText.text = ScriptLocalization.Get("REPORT");

        // 插屏广告预先获取
        bool haveResultInter = PriviFenSDKUtils.Instance.isRequestInterstialInResult();
        Debug.Log("devlog : 云端下发 是否在结算的时候拉插屏 " + haveResultInter);
        // The request is skipped when an interstitial is already loaded.
        if (haveResultInter && !MyAdManager.Instance.nativeInterstitialIsLoaded()) {
            MyAdManager.Instance.RequestNativeInterstitial();
        }
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys the rows referenced by the results map and clears it, so the next UpdateContent
    /// builds its mappings from scratch.
    /// </summary>
    public void Init() {
        List<GameObject> objs = new List<GameObject>();
        foreach (var item in items) {
            if (item.Value != null)
                objs.Add(item.Value.gameObject);
        }

        for (int i = 0; i < objs.Count; i++) {
            Destroy(objs[i]);
        }

        items.Clear();
    }


    #region Banner
    /// <summary>
    /// The free-diamond video banner is shown only outside custom races, when the free diamond
    /// amount is above zero and banners are enabled; its button is then tagged as opened from the
    /// results screen.
    /// </summary>
    public void InitBannerAds() {
        if (MyAdManager.Instance == null)
            return;

        bool showBanner = EconomyHelper.GetFreeDiamonds().getValue() > 0 
                          && MyAdManager.Instance.IsBannersEnabled();
        adContainer.SetActive(!CustomRaceHelper.Instance.IsCustomRace && showBanner);
        if (!CustomRaceHelper.Instance.IsCustomRace && showBanner) {
            adContainer.transform.Find("AdRoot/Ad(Free diamonds)").gameObject.GetComponent<VideoButton>().SetVedioFrom(vedioFromWhere.VEDIO_FROM_RESULT);
        }
    }

    public void HideBanner() {
        adContainer.SetActive(false);
    }

    /// <summary>
    /// Only a successful purchase of the removeads product hides the banner.
    /// </summary>
    void OnPurchase(Product product, bool success) {
        if (success && product.definition.id == "removeads")
            HideBanner();
    }

    #endregion
}
