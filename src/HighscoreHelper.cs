/*
 * Wraps the backend's score and ranking calls with two kinds of caching. A score post updates a
 * locally stored best time. If the post fails, the score can be queued as a JSON string under the
 * "postScoreCache" key in CloudPlayerPrefs, and ProcessCache later replays the queue one item at a
 * time from the front. Leaderboard, friend-score and ranking fetches share the in-memory
 * HighscoreCache dictionary, keyed by the request arguments. A response younger than 60 seconds is
 * reused unless force is set, and only successful responses are stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJson;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

public static class HighscoreHelper
{
    /// <summary>
    /// Maps a key built from each fetch's arguments to the last successful response for it. Entries
    /// are replaced rather than removed.
    /// </summary>
    private static Dictionary<string, CachedJsonResponse> HighscoreCache = new Dictionary<string, CachedJsonResponse>();

    /// <summary>
    /// One queued score post, turned into JSON so it can be stored as a string in the post-score
    /// cache.
    /// </summary>
    public class PostScoreCacheItem
    {
        public string LevelName;
        public float Time;
        public JsonObject Metadata;
        public string Filter;

        /// <summary>
        /// Fields are read in order. If a key is absent or a cast or parse fails, the exception is
        /// swallowed and the fields not yet reached keep their defaults, so the result can be a
        /// partial item.
        /// </summary>
        public PostScoreCacheItem(JsonObject obj)
        {
            try
            {
                LevelName = obj["name"].ToString();
                Time = float.Parse(obj["time"].ToString());
                Metadata = (JsonObject)obj["meta"];
                Filter = obj["filter"].ToString();
            }
            catch (Exception) {
                return;
            }
        }
        public PostScoreCacheItem(string levelname, float time, JsonObject metadata, string filter)
        {
            LevelName = levelname;
            Time = time;
            Metadata = metadata;
            Filter = filter;
        }
        public string Serialize()
        {
            var obj = new JsonObject();
            obj["name"] = LevelName;
            obj["time"] = Time;
            obj["meta"] = Metadata;
            obj["filter"] = Filter;
            return obj.ToString();
        }
    }
    /// <summary>
    /// Raised by PostScore only after a successful direct post, and after the caller's callback has
    /// run. Scores replayed by ProcessCache do not raise it.
    /// </summary>
    public static event Action<PostScoreCacheItem> OnPostScoreSuccess;

    /// <summary>
    /// A backend response stamped with the realtime clock when it was created, used to decide
    /// whether a fetch may be served from memory.
    /// </summary>
    public class CachedJsonResponse
    {
        public Backend.JsonResponse response;
        public float time;
        public object userData;
        /// <summary>
        /// Leaves response null, so IsOk is false and the caller goes to the backend.
        /// </summary>
        public CachedJsonResponse() { }
        public CachedJsonResponse(Backend.JsonResponse response)
        {
            this.response = response;
            this.time = Time.realtimeSinceStartup;
        }
        /// <summary>
        /// Fresh means a response exists and is less than timeout seconds old. With the default of
        /// 60, an entry stored at 100 s is reused until 160 s.
        /// </summary>
        public bool IsOk(float timeout = 60)
        {
            return this.response != null && this.Age() < timeout;
        }
        public float Age()
        {
            return Time.realtimeSinceStartup - this.time;
        }
    }

    /// <summary>
    /// A miss returns a new empty entry, which is not added to the dictionary.
    /// </summary>
    private static CachedJsonResponse GetCachedJsonResponse(string key)
    {
        if (HighscoreCache.ContainsKey(key))
        {
            return HighscoreCache[key];
        }
        return new CachedJsonResponse();
    }

    /// <summary>
    /// Only the first queued item is sent per call. On success it is removed from the stored list,
    /// and the method calls itself again while items remain, so posts go out strictly in queue
    /// order. A failed post leaves the queue unchanged and ends the chain.
    /// </summary>
    public static void ProcessCache()
    {
        var cache = GetPostScoreCache();
        Debug.Log("Processing cache with " + cache.Count + " items");
        if (cache.Count > 0)
        {
            var item = cache[0];
            Backend.Instance.PostHighScore(item.LevelName, item.Time, item.Metadata, item.Filter, json =>
            {
                Debug.Log("Post score from cache:" + json.success);
                // if success delete first item
                if(json.success)
                {
                    // The stored list is read again here rather than reusing the parsed items, and
                    // its front entry is the one dropped.
                    var cachetmp = CloudPlayerPrefs.Instance.GetStringList("postScoreCache");
                    cachetmp.RemoveAt(0);
                    CloudPlayerPrefs.Instance.SetStringList("postScoreCache", cachetmp);
                    if (cachetmp.Count > 0)
                    {
                        ProcessCache();
                    }
                }

            });
        }
    }

    public static void PrintScoreCacheCount(object obj = null)
    {
        List<ObscuredString> cache = CloudPlayerPrefs.Instance.GetStringList("postScoreCache");
        U2.Debugger.LogFormatColor("#FF00FF", "PrintScoreCacheCount cache.Count = {0}", cache.Count);
        if (obj != null)
        {
            U2.Debugger.LogFormatColor("#FF00FF", "PrintScoreCacheCount-------------{0}", obj.ToString());
        }
    }
    
    /// <summary>
    /// Returns 0 when the stored list is null.
    /// </summary>
    public static int GetPostScoreCacheCount()
    {
        var cache = CloudPlayerPrefs.Instance.GetStringList("postScoreCache");
        return (cache != null ) ? cache.Count : 0;
    }
    
    /// <summary>
    /// Entries that fail to deserialize are logged and skipped, so the result can be shorter than
    /// the stored list.
    /// </summary>
    public static List<PostScoreCacheItem> GetPostScoreCache()
    {

        var cache = CloudPlayerPrefs.Instance.GetStringList("postScoreCache");
        var results = new List<PostScoreCacheItem>();
        foreach (var str in cache)
        {
            try
            {
                var obj = new PostScoreCacheItem(SimpleJson.SimpleJson.DeserializeObject<JsonObject>(str));
                results.Add(obj);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        return results;
    }
    public static void AddToCache(PostScoreCacheItem score)
    {
        var cache = CloudPlayerPrefs.Instance.GetStringList("postScoreCache");

        // Appends at the end, so ProcessCache sends the oldest failed post first; Save then
        // persists the list.
        cache.Add(score.Serialize());        
        U2.Debugger.LogFormatColor("yellow", "AddToCache cache.Count = {0}", cache.Count);
        CloudPlayerPrefs.Instance.SetStringList("postScoreCache", cache);
        CloudPlayerPrefs.Instance.Save();
    }

    public static float GetBestTime(string levelname)
    {
        // With no stored time the default is positive infinity, so any finite first time counts as
        // a best.
        return CloudPlayerPrefs.Instance.GetFloat("bestScore" + levelname, float.PositiveInfinity);
    }
    public static void UpdateBestTime(string levelname, float time)
    {
        // Lower is better: a time replaces the stored one only when it is strictly smaller.
        if(time < GetBestTime(levelname))
        {
            CloudPlayerPrefs.Instance.SetFloat("bestScore"+levelname, time);
        }
    }

    /// <summary>
    /// The backend response goes to callback, if it is non-null, whether or not the post succeeded.
    /// Nothing is queued and no event is raised.
    /// </summary>
    public static void PostRaceScore(PostScoreCacheItem score, bool useCache, Action<Backend.JsonResponse> callback)
    {
        Backend.Instance.PostRaceScore(score.LevelName, score.Time, score.Metadata, score.Filter, json =>
        {
            if (!json.success)
            {
                if (callback != null)
                {
                    callback(json);
                }
            }
            else
            {
                if (callback != null)
                {
                    callback(json);
                }
            }
        });
    }
    
    /// <summary>
    /// The best time is updated before the request is sent, so it changes even if the post fails.
    /// callback is invoked without a null check, so callers must supply one.
    /// </summary>
    public static void PostScore(PostScoreCacheItem score, bool useCache, Action<Backend.JsonResponse> callback)
    {

        // Local cache
        UpdateBestTime(score.LevelName, score.Time);

        // Remote call
        Backend.Instance.PostHighScore(score.LevelName, score.Time, score.Metadata, score.Filter, json =>
        {
            if (!json.success)
            {
                // With useCache set, the failed score is queued for ProcessCache before the
                // callback runs.
                if (useCache)
                {
                    AddToCache(score);
                    Debug.LogError("Highscore post failed but was added to cache.");
                }                
                callback(json);
            }
            else
            {
                // Call callback
                callback(json);
                if (OnPostScoreSuccess != null)
                {
                    OnPostScoreSuccess(score);
                }
            }
        });
    }

    /// <summary>
    /// Serves results from HighscoreCache when an entry for the same arguments is under 60 seconds
    /// old and force is false. Otherwise it asks the backend, and only a successful response is
    /// cached. On failure the callback gets an empty list and any older entry stays in place.
    /// </summary>
    public static void FetchHighscores(string leaderboardName, string countryName, int rangeStart, int scoreCount, string filterData, Action<List<Highscore>> callback, bool force = false)
    {
        // The parts are set apart, so rangeStart 1 with scoreCount 10 and rangeStart 11 with
        // scoreCount 0 give different keys.
        string key = leaderboardName + "|" + rangeStart + "|" + scoreCount + "|" + countryName + "|" + filterData;
        var cache = GetCachedJsonResponse(key);
        if (force || !cache.IsOk())
        {            
            Backend.Instance.GetHighscores(leaderboardName, countryName, rangeStart, scoreCount, filterData, (json) =>
            {                
                var results = new List<Highscore>();
                if (json.success)
                {
                    results = ParseHighscores(json.json, rangeStart);
                    HighscoreCache[key] = new CachedJsonResponse(json);
                    // rangeStart is kept with the response so that a cache hit numbers ranks from
                    // the same start.
                    HighscoreCache[key].userData = rangeStart;
                }
                else
                {
                    Debug.LogError(json.json);
                }
                callback(results);
            });
        }
        else
        {
            Debug.Log(String.Format("Fetch scores from cache because last request was {0} secs ago", cache.Age()));
            var results = ParseHighscores(cache.response.json, (int)cache.userData);
            callback(results);
        }
    }
    public static void FetchFriendScores(string leaderboardName, Action<List<Highscore>> callback, bool force = false)
    {
        string key = leaderboardName + "friendscores";
        var cache = GetCachedJsonResponse(key);
        if (force || !cache.IsOk())
        {
            Backend.Instance.GetFriendScores(leaderboardName, (json) =>
            {
                
                var results = new List<Highscore>();
                if (json.success)
                {
                    // Friend scores are always ranked from 1.
                    results = ParseHighscores(json.json, 1);
                    HighscoreCache[key] = new CachedJsonResponse(json);
                }
                else
                {
                    Debug.LogError(json.json);
                }
                callback(results);
            });
        }
        else
        {
            Debug.Log(String.Format("Fetch scores from cache because last request was {0} secs ago", cache.Age()));
            var results = ParseHighscores(cache.response.json, 1);
            callback(results);
        }
    }
    /// <summary>
    /// Ranks are assigned in response order starting at startRank: with startRank 11 and three
    /// scores, they get 11, 12 and 13. If "scores" is missing or an element fails to parse, the
    /// error and the JSON are logged and the scores read so far are returned.
    /// </summary>
    private static List<Highscore> ParseHighscores(JsonObject json, int startRank)
    {
        var results = new List<Highscore>();
        try
        {
            var scores = (JsonArray)json["scores"];
            foreach (JsonObject jscore in scores)
            {
                var score = new Highscore(jscore, startRank++);
                results.Add(score);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            Debug.LogError(json.ToString());
        }
        return results;
    }

    
    public static void FetchRanks(string range, string country, bool useLegendaryTrophies, Action<JsonArray> callback, bool force=false)
    {
        // The bool is appended in its string form, so the same range and country get separate
        // entries for True and False.
        string key = range + country + "ranks" + useLegendaryTrophies;
        var cache = GetCachedJsonResponse(key);
        if (force || !cache.IsOk())
        {
            Backend.Instance.GetRankings(range, country, useLegendaryTrophies, (json) =>
            {
                if (json.success)
                {

                    try
                    {
                   
                        // The response is cached only after "ranks" casts correctly. On failure
                        // the callback gets an empty list, as FetchHighscores gives.
                        var results = (JsonArray)json.json["ranks"];
                        HighscoreCache[key] = new CachedJsonResponse(json);
                        callback(results);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex.Message);
                        callback(new JsonArray());
                    }
                }
                else
                {
                    Debug.LogError(json.json);
                    callback(new JsonArray());
                }
            });
        }
        else
        {
            Debug.Log(String.Format("Fetch ranks from cache because last request was {0} secs ago", cache.Age()));

            // The cached response already passed the "ranks" cast when it was stored.
            callback((JsonArray)cache.response.json["ranks"]);
        }        
    }

    public static void FetchFriendRanks(Action<JsonArray> callback, bool force = false, bool sortByLegendaryTrophies = false)
    {
        // One cache entry is kept per sort order.
        string key = "friendranks" + sortByLegendaryTrophies;
        var cache = GetCachedJsonResponse(key);
        if (force || !cache.IsOk())
        {
            Backend.Instance.GetFriends( sortByLegendaryTrophies, (json) =>
            {
                if (json.success)
                {

                    try
                    {
                        // As in FetchRanks, the response is cached only once its "friends" array
                        // casts correctly, and any failure passes an empty array to the callback.
                        var results = (JsonArray)json.json["friends"];
                        HighscoreCache[key] = new CachedJsonResponse(json);
                        callback(results);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError(ex.Message);
                        callback(new JsonArray());
                    }
                }
                else
                {
                    Debug.LogError(json.json);
                    callback(new JsonArray());
                }
            });
        }
        else
        {
            Debug.Log(String.Format("Fetch ranks from cache because last request was {0} secs ago", cache.Age()));

            callback((JsonArray)cache.response.json["friends"]);
        }
    }

}
