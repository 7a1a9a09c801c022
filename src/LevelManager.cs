/*
 * Keeps the level list and the career cup, and makes itself reachable through the static Instance
 * set in Awake. Awake keeps an unfiltered copy of the levels and removes disabled levels from
 * levels. It also removes their tracks from the career cup, closes the gaps in show positions and
 * builds a lowercase name lookup; later calls rely on this having run. The selected level, fixed
 * or random, is stored through CloudPlayerPrefs. Star and crown counts take the larger of the
 * server's career info and locally saved results. CompleteTrack scores a finished race and reports
 * it to the backend, saving it locally if the report fails.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJson;


public class LevelManager : MonoBehaviour {
    public static LevelManager Instance;
    public List<Level> levels = new List<Level>();
    /// <summary>
    /// Keyed by lowercase scene name and built after filtering, so disabled levels cannot be found
    /// by name.
    /// </summary>
    private Dictionary<string, Level> levelsDict = new Dictionary<string, Level>();
    /// <summary>
    /// Copy of levels taken in Awake before filtering, so it still includes disabled levels.
    /// </summary>
    public List<Level> OriLevels;

    /// <summary>
    /// OriCareerCup is taken from careerCup before track IDs are set and before any track is
    /// removed; careerCup is the working cup that loses disabled tracks.
    /// </summary>
    public CupDef OriCareerCup, careerCup;

    /// <summary>
    /// Raised with the chosen level, or with null when random selection is chosen.
    /// </summary>
    public static event System.Action<Level> OnLevelSelected;
    public bool IsSelectedLevelRandom { get; private set; }
    public Level LastPlayedLevel { get; private set; }

    public bool bIsFirstPassEarlyCareer = false;
    public bool bIsFirstPassEarlyBouns = false;
    public bool m_bShowRateFlag = false;

    void Awake() {
        Instance = this;
        OriLevels = new List<Level>(levels);

        //--------------add disable------
        OriCareerCup = careerCup.Copy();
        // Track IDs come from each track's place before any removal. A track's ID therefore keeps
        // indexing the server career info array even after earlier tracks are filtered out.
        for(int n = 0; n < careerCup.tracks.Count; n++) {
            careerCup.tracks[n].SetTrackID(n);
        }
        careerCup = careerCup.Copy();

        // Afterwards showPosition must still line up index for index with tracks, which the next
        // loop relies on.
        FilterDisable();

        // Each remaining track takes its compacted show position. For example, with positions
        // [0,1,2] and the track at 1 removed, the last track's position becomes 1.
        for(int n = 0; n < careerCup.tracks.Count; n++) {
            careerCup.tracks[n].ShowPos = careerCup.showPosition[n];
        }
        //-------------------------------        

        IsSelectedLevelRandom = CloudPlayerPrefs.Instance.GetInt("selected_level_is_random", 0) == 1;

        // If two levels share a lowercase name, the later one overwrites the earlier.
        foreach(var level in levels) {
            levelsDict[level.SceneName.ToLower()] = level;
        }
    }




    //顺便返回一下是否包含在不显示列表中
    public bool isDisableTrack(string trackName) {
        int _n = 0;

        // Scans the unfiltered list, since FilterDisable has already removed disabled levels from
        // levels.
        while(_n < OriLevels.Count) {
            string sceneName = OriLevels[_n].SceneName;

            // The comparison is case-sensitive, unlike the lowercase keys of levelsDict.
            if(sceneName == trackName && OriLevels[_n].Disable)
                return true;

            _n++;
        }


        return false;
    }
    /// <summary>
    /// Removes one track named mapName, together with its show position, and lowers every larger
    /// position by one to close the gap. It then recurses to remove the next match and stops when
    /// none is left. For example, positions [0,1,2,3] with the track at 1 removed become [0,1,2].
    /// </summary>
    void RefreshMapPos(string mapName) {
        for(int n = 0; n < careerCup.tracks.Count; n++) {
            if(careerCup.tracks[n].trackName == mapName) {
                careerCup.tracks.RemoveAt(n);
                int removedPos = careerCup.showPosition[n];
                careerCup.showPosition.RemoveAt(n);

                for(int k = 0; k < careerCup.showPosition.Count; k++) {
                    if(careerCup.showPosition[k] > removedPos)
                        careerCup.showPosition[k]--;
                }

                RefreshMapPos(mapName);

                break;
            }
        }
    }
    /// <summary>
    /// Removes one disabled level, after first dropping its career tracks by scene name. It then
    /// restarts the scan by recursion, so indices never point past a removed item.
    /// </summary>
    void FilterDisable() {
        for(int n = 0; n < levels.Count; n++) {
            if(levels[n].Disable) {
                RefreshMapPos(levels[n].SceneName);
                levels.RemoveAt(n);

                FilterDisable();

                break;
            }
        }
    }


    void OnEnable()
    {

    }

    void OnLevelWasLoaded(int level)
    {
        // LastPlayedLevel changes only when Utils.IsGameScene reports a game scene; other scene
        // loads keep the previous value.
        if (Utils.IsGameScene())
            LastPlayedLevel = GetLevel(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// An index outside levels gives null instead of throwing.
    /// </summary>
    public Level GetLevel(int idx) {
        if (0 <= idx && idx < levels.Count)
            return levels[idx];
        return null;
    }

    public Level GetLevel(string sceneName) {
        // The dictionary is indexed directly, so a name not in levelsDict, including a disabled
        // level, throws KeyNotFoundException rather than returning null.
        return levelsDict[sceneName.ToLower()];
    }

    public Level GetSelectedLevel() {
        if (IsSelectedLevelRandom) {
            // Random mode picks again on every call, so two calls can return different levels.
            return GetRandomLevel();
        }
        else {
            var savedIdx = (int)CloudPlayerPrefs.Instance.GetInt("selected_level", 0);

            // In join/create or the custom race lobby a stale, disabled or personal level is
            // replaced by the last valid selection.
            if (MenuStateController.Instance.PreviousMenuState == MenuState.JOIN_CREATE ||
                MenuStateController.Instance.CurrentMenuState == MenuState.CUSTOMRACE_LOBBY) {
                var lvl = GetLevel(savedIdx);
                if (lvl == null || lvl.Disable || lvl.PersonalLevel)
                    savedIdx = LocalDataManager.Instance.PreValidLevel;
            }

            // The clamp keeps a saved index valid after filtering; for example, a saved 12 with 10
            // levels gives the last level.
            var idx = Mathf.Clamp(savedIdx, 0, levels.Count - 1);
            return levels[idx];
        }
    }

    /// <summary>
    /// An unknown name is ignored: nothing is saved and no event is raised.
    /// </summary>
    public void SetSelectedLevel(string levelName) {
        Level _level = null;
        if (levelsDict.TryGetValue(levelName.ToLower(), out _level)) {
            SetSelectedLevel(_level);
        }

    }
    public void SetSelectedLevel(Level level) {
        IsSelectedLevelRandom = false;
        // A level not in levels gives -1, which the clamp turns into 0. PreValidLevel only ever
        // takes indices of enabled, non-personal levels, and GetSelectedLevel falls back to it.
        var idx = levels.IndexOf(level);
        idx = Mathf.Clamp(idx, 0, levels.Count - 1);
        CloudPlayerPrefs.Instance.SetInt("selected_level", idx);
        CloudPlayerPrefs.Instance.SetInt("selected_level_is_random", 0);
        //如果不是私人的就设置
        if (!level.Disable && !level.PersonalLevel)
            LocalDataManager.Instance.PreValidLevel = idx;

        if (OnLevelSelected != null) {
            OnLevelSelected(level);
        }
    }

    /// <summary>
    /// Only the random flag is saved. selected_level keeps its last value, and GetSelectedLevel
    /// uses it again once ClearRandom or SetSelectedLevel turns the flag off.
    /// </summary>
    public void SetRandomLevel() {
        IsSelectedLevelRandom = true;
        CloudPlayerPrefs.Instance.SetInt("selected_level_is_random", 1);

        if (OnLevelSelected != null) {
            OnLevelSelected(null);
        }
    }

    /// <summary>
    /// Draws uniformly from levels that are not disabled, hidden, locked or personal, and expects
    /// at least one such level. Random.Range with int bounds excludes its upper bound, so every
    /// index of randLevels can be drawn.
    /// </summary>
    public Level GetRandomLevel() {
        var randLevels = new List<Level>();
        foreach (var lvl in levels) {
            if (lvl.Disable || lvl.HiddenLevel || lvl.LockedLevel || lvl.PersonalLevel)
                continue;
            randLevels.Add(lvl);
        }

        return randLevels[Random.Range(0, randLevels.Count)];
    }

    public void ClearRandom() {
        CloudPlayerPrefs.Instance.SetInt("selected_level_is_random", 0);
        IsSelectedLevelRandom = false;
    }

    public List<string> GetLevelNames() {
        // The names come from OriLevels, so they include disabled levels; a null or empty
        // OriLevels is first rebuilt from levels.
        if (Utils.ListIsNullOrEmpty(OriLevels)) {
            OriLevels = new List<Level>(levels);
        }

        var ret = new List<string>();
        foreach (var level in OriLevels) {
            ret.Add(level.SceneName);
        }

        return ret;
    }

    public int GetCollectedCrowns() {
        int collected = 0;
        for (int i = 0; i < careerCup.tracks.Count; i++) {
            // Uses each remaining track's original ID. GetTotalCrowns allows 3 crowns per track.
            collected += GetTrackCrowns(careerCup.tracks[i].GetTrackID());
        }

        return collected;
    }
    public int GetTotalCrowns() {
        return careerCup.tracks.Count * 3;
    }

    public int GetCollectedCrowns(int index) {
        int collected = 0;

        // Each index covers six show positions: index 0 covers 0 to 5 and index 1 covers 6 to 11.
        // For each position, the inner loop finds the track placed there.
        for (int showPos = index * 6; showPos < (index + 1) * 6; showPos++) {
            //find actual track ID
            int trackID = -1;
            for (int k = 0; k < LevelManager.Instance.careerCup.tracks.Count; k++) {
                if (LevelManager.Instance.careerCup.showPosition[k] == showPos) {
                    // Maps a show position back to its track's ID; a position with no track counts
                    // nothing.
                    trackID = LevelManager.Instance.careerCup.tracks[k].GetTrackID();
                }
            }

            if (trackID >= 0)
                collected += GetTrackCrowns(trackID);
        }
        return collected;
    }

    /// <summary>
    /// Always 18 for any index: six positions at 3 each, even when fewer than six tracks fall in
    /// that group.
    /// </summary>
    public int GetTotalCrowns(int index) {
        int total = 0;
        for (int i = index * 6; i < ((index + 1) * 6); i++) {
            total += 3;
        }
        return total;
    }

    public int GetCollectedStars() {
        int collected = 0;
        for (int i = 0; i < careerCup.tracks.Count; i++) {
            collected += GetTrackStars(careerCup.tracks[i].GetTrackID());
        }

        return collected;
    }

    /// <summary>
    /// Uses the same six-position grouping as GetCollectedCrowns(int), summing stars instead of
    /// crowns.
    /// </summary>
    public int GetCollectedStars(int index) {
        int collected = 0;
        for (int showPos = index * 6; showPos < (index + 1) * 6; showPos++) {
            //find actual track ID
            int trackID = -1;
            for (int k = 0; k < LevelManager.Instance.careerCup.tracks.Count; k++) {
                if (LevelManager.Instance.careerCup.showPosition[k] == showPos) {
                    trackID = LevelManager.Instance.careerCup.tracks[k].GetTrackID();
                }
            }

            if (trackID >= 0)
                collected += GetTrackStars(trackID);
        }
        return collected;
    }

    /// <summary>
    /// Always 18 for any index, like GetTotalCrowns(int).
    /// </summary>
    public int GetTotalStars(int index) {
        int total = 0;
        for (int i = index * 6; i < ((index + 1) * 6); i++) {
            total += 3;
        }
        return total;
    }

    public int GetTotalStars() {
        return careerCup.tracks.Count * 3;
    }



    public SimpleJson.JsonArray GetLevelRatings() {

        // Both arrays are read from EconomyHelper.LatestResponse.
        return EconomyHelper.LatestResponse.GetArray("levelRatings");
    }

    public SimpleJson.JsonArray GetCareerLevelInfo() {
        return EconomyHelper.LatestResponse.GetArray("careerLevelInfo");
    }

    /// <summary>
    /// Each entry is parsed from its ToString text. A trackID at or past the end of the array gives
    /// 0.
    /// </summary>
    public int GetCareerLevelInfo(int trackID) {
        JsonArray array = GetCareerLevelInfo();
        int stars = 0;
        if (array.Count > trackID) {
            stars = int.Parse(array[trackID].ToString());
        }

        return stars;
    }

    public List<int> GetCareerLevelInfoList() {
        JsonArray array = GetCareerLevelInfo();
        List<int> list = new List<int>();
        foreach (object val in array) {
            list.Add(int.Parse(val.ToString()));
        }

        return list;
    }

    public TrackDef GetTrackByName(string mapName) {
        for (int i = 0; i < careerCup.tracks.Count; i++) {
            if (careerCup.tracks[i].trackName == mapName) {
                return careerCup.tracks[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The server value holds both scores on a 0 to 6 scale. GetTrackStars reads its first three
    /// points as stars and GetTrackCrowns reads the points above 3 as crowns; for example, 5 gives
    /// 3 stars and 2 crowns.
    /// </summary>
    public int GetTrackLevelStarServer(int trackID) {
        return Mathf.Clamp(GetCareerLevelInfo(trackID), 0, 6);
    }

    public JsonArray GetCareerLevelInfoJson(List<int> list) {
        JsonArray array = new JsonArray();
        // A null or empty list gives an empty array.
        if (!Utils.ListIsNullOrEmpty(list)) {
            foreach (int val in list) {
                array.Add(val);
            }
        }

        return array;
    }

    public int GetTrackStars(int trackID) {
        int serverStars = Mathf.Clamp(GetTrackLevelStarServer(trackID), 0, 3);
        int savedStars = Singleton<LevelSaveMgr>.Instance.GetTrackStars(trackID);
        // The higher of the server stars and LevelSaveMgr's saved stars wins, so a locally saved
        // result can raise the count above the server's.
        if (serverStars < savedStars) {
            serverStars = savedStars;
        }
        return serverStars;
    }

    public int GetTrackCrowns(int trackID) {
        // A server value of 4 gives Clamp(4 - 3, 0, 3) = 1 crown; values up to 3 give 0 crowns.
        int serverCrowns = Mathf.Clamp(GetTrackLevelStarServer(trackID) - 3, 0, 3);
        int savedCrowns = Singleton<LevelSaveMgr>.Instance.GetTrackCrowns(trackID);
        if (serverCrowns < savedCrowns) {
            serverCrowns = savedCrowns;
        }
        return serverCrowns;
    }

    //是否有比nID大的显示，且那张图有星
    public bool isHasShowedFormThisID(int nShowID) {
        // True when any remaining career track with a show position above nShowID already has at
        // least one star.
        CupDef career = LevelManager.Instance.careerCup;
        for (int i = 0; i < career.tracks.Count; i++) {
            int trackStar = GetTrackStars(career.tracks[i].GetTrackID());

            if (career.showPosition[i] > nShowID && trackStar > 0)
                return true;
        }

        return false;
    }

    public void CompleteTrack(TrackDef track, int position, int crownsWon) {
        int stars = 0;
        int trackID = track.GetTrackID();

        // Places 1, 2 and 3 give 3, 2 and 1 stars, and later places give 0; crownsWon is then
        // added. For example, second place with 2 crowns scores 2 + 2 = 4. A position of 0 or
        // below scores 0 even with crowns.
        if (position >= 1) {
            int starsFromPosition = Mathf.Clamp(4 - position, 0, 3);
            stars = starsFromPosition + crownsWon;
        }

        // Stores the race's own score before it is merged with older results.
        CloudPlayerPrefs.Instance.SetInt("latest_track_stars", stars);

        // serverStars starts as the merged stars from GetTrackStars. When the server array covers
        // trackID, it is replaced by the raw 0 to 6 value. Otherwise a lower new score is raised
        // to it.
        int serverStars = GetTrackStars(trackID);

        JsonArray array = GetCareerLevelInfo();
        if (array.Count > trackID) {
            serverStars = GetCareerLevelInfo(trackID);
        } else if (stars < serverStars) {
            stars = serverStars;
        }

        // The local key is written only when the new score beats LevelSaveMgr's track level;
        // otherwise stars takes that saved value.
        if (stars >= serverStars) {
            int savedStars = Singleton<LevelSaveMgr>.Instance.GetTrackLevel(trackID);
            if (stars > savedStars) {
                CloudPlayerPrefs.Instance.SetInt("career_track" + trackID + "_stars", stars);
            }
            else {
                stars = savedStars;
            }

            // A serverStars of 0 marks a first completion. The SDK indexes are show positions and
            // are mapped to track IDs first. An index that matches no show position is compared
            // with trackID unchanged.
            if (serverStars == 0) {
                //first time completing this track				
                int showIndex = PriviFenSDKUtils.Instance.getShowInterstialInCareerIndex();
                for (int n = 0; n < LevelManager.Instance.careerCup.tracks.Count; n++) {
                    if (LevelManager.Instance.careerCup.showPosition[n] == PriviFenSDKUtils.Instance.getShowInterstialInCareerIndex()) {
                        // The SDK index is a show position; it is translated to that track's ID
                        // before comparing with trackID.
                        showIndex = LevelManager.Instance.careerCup.tracks[n].GetTrackID();
                    }
                }

                bIsFirstPassEarlyCareer = (trackID == showIndex);

                showIndex = PriviFenSDKUtils.Instance.getShowBonusInCareerIndex();
                for (int n = 0; n < LevelManager.Instance.careerCup.tracks.Count; n++) {
                    if (LevelManager.Instance.careerCup.showPosition[n] == PriviFenSDKUtils.Instance.getShowBonusInCareerIndex()) {
                        showIndex = LevelManager.Instance.careerCup.tracks[n].GetTrackID();
                    }
                }

                bIsFirstPassEarlyBouns = (trackID == showIndex);
            }

        }

        Debug.Log("stars: " + stars);

        // Marks the tutorial as done for any finished career race, even one that scores 0.
        TutorialSceneController.IsTutorialCompleted = true;
        // Nothing is sent for 0 stars. If the backend report fails, the result is saved through
        // LevelSaveMgr. If it succeeds, the economy is refreshed, and the local save for the track
        // is deleted once that refresh succeeds.
        if (stars > 0) {
            Backend.Instance.FinishCareerRace(track.ShowPos, stars, trackID, (response) => {
                if (!response.success) {
                    Debug.LogError("Career rewards error");
                    Singleton<LevelSaveMgr>.Instance.SaveLevel(track.ShowPos, stars, trackID);
                }
                else {
                    Debug.Log("Single player rewards ok, refreshing economy");
                    Backend.Instance.Refresh((resp) => {
                        if (!resp.success) {
                            Debug.LogError("economy refresh error");
                        }
                        else {
                            Singleton<LevelSaveMgr>.Instance.DeleteLevel(trackID);
                        }
                    });
                }
            });
        }
    }

    /// <summary>
    /// Only car id 2 can raise the flag, and only while the show_rate pref is 0 or unset; nothing
    /// here clears it.
    /// </summary>
    public void checkShowRate(int iCarId) {
        if(iCarId == 2) {
            int _allowShowRate = PlayerPrefs.GetInt("show_rate", 0);
            if(_allowShowRate == 0) {
                m_bShowRateFlag = true;
            }
        }
    }
}
