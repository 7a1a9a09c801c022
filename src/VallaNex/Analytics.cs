/*
 * Queues analytics events in a JSON array persisted in CloudPlayerPrefs and uploads them in signed
 * batches to ServerUrl. Event records only on the iPhone player. Update accumulates time while no
 * upload is in flight, and once it passes UploadInterval it calls Upload, but only in the main
 * menu scene. A successful response removes the sent events from the front of the cache and
 * updates a server clock offset. The cache is saved after every response and whenever a scene
 * other than the main menu loads.
 */
using System;
using VallaNex;
using UnityEngine;
using UnityEngine.SceneManagement;
using SimpleJson;
using System.Text;

namespace VallaNex {
    public class Analytics : SingletonMono<Analytics> {

        public string ServerUrl = "http://analytics.example/event";
        public int MaxPacketBytes = 4096;
        public float UploadInterval = 5;

        public enum EventType {
            BUSINESS,
            DESIGN,
            PROGRESSION,
            RESOURCE,
            ERROR,
        }

        /// <summary>
        /// Server time minus local time in milliseconds, taken from the last successful upload and
        /// added to each event's timestamp.
        /// </summary>
        private int timestampDiff = 0;

        private bool updating = false;
        private float updateTimer = 0;

        private JsonArray _cache;
        public JsonArray cache {
            get {
                // The cache loads lazily on first use; any deserialisation exception gives a fresh
                // empty array instead.
                if (_cache == null) {
                    try {
                        _cache = SimpleJson.SimpleJson.DeserializeObject<JsonArray>(CloudPlayerPrefs.Instance.GetString("analytics_cache", string.Empty));
                    } catch(Exception) {
                        _cache = new JsonArray();
                    }
                }
                return _cache;
            }
            private set {
                _cache = value;
            }
        }

        private void SaveCache() {
            if (CloudPlayerPrefs.Instance != null) {
                CloudPlayerPrefs.Instance.SetString("analytics_cache", cache.ToString());
                CloudPlayerPrefs.Instance.Save();
            }
        }

        void Awake() {
            // The configured URL is replaced at Awake with the result of Backend.GetIPFromDns.
            ServerUrl = Backend.GetIPFromDns(ServerUrl);
        	SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void OnDestroy() {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
            if (scene.name != Singleton.mainmenuScene) {
                SaveCache();
            }
        }

        public void Event(EventType type, string event_data, JsonObject metadata = null) {
            if (Application.platform != RuntimePlatform.IPhonePlayer) {
                return;
            }
            long ts = (long)Utils.TimestampSpan().TotalMilliseconds;
            JsonObject data = new JsonObject();
            data["event_type"] = type.ToString();
            data["event_data"] = event_data;
            data["metadata"] = metadata;
            // Events recorded before any successful upload carry an offset of 0.
            data["timestamp"] = ts + timestampDiff;
            data["version"] = Application.version;
            cache.Add(data);
        }

        public static event Action<float> OnResponse;

        private void Upload() {
            // The in-flight flag prevents a second request while one is pending.
            if (updating || cache.Count == 0) {
                return;
            }
            updating = true;
            string key = "YOUR_ANALYTICS_HASH_KEY";
            JsonArray items = new JsonArray();
            int bytes = 0;
            // Events are added while the running total is under MaxPacketBytes, so the last one
            // can overshoot. With 1500-character events, three fit (0, 1500 and 3000 are all under
            // 4096), for a total of 4500. The sent items are always a prefix of the cache, and the
            // total counts string characters, not UTF-8 bytes.
            for (int i = 0; i < cache.Count; i++) {
                if (bytes < MaxPacketBytes) {
                    items.Add(cache[i]);
                    bytes += ((JsonObject)cache[i]).ToString().Length;
                }
            }

            JsonObject request_data = new JsonObject();
            request_data["device_id"] = MyPlayer.Me.DeviceID;
            request_data["platform"] = (int)Application.platform;
            request_data["rank"] = Profile.GetProfile().root.GetInt("rank", 0);
            request_data["events"] = items;
            // The hash covers the request JSON before the hash field is added, with the key
            // appended.
            request_data["hash"] = Utils.MD5(request_data.ToString() + key);

            float startTime = Time.realtimeSinceStartup;
            byte[] bytesUploaded = System.Text.Encoding.UTF8.GetBytes(request_data.ToString());
            Debug.Log("Uploading analytics: " + bytesUploaded.Length + " bytes");
            HttpHelper.Instance.Request(ServerUrl, bytesUploaded, null, (response) =>
            {
                // Cleared on every response, so a failed upload keeps all events and a later
                // interval retries them.
                updating = false;
                if (response != null && response.ResponseText.ToJson().GetString("status", string.Empty) == "success") {
                    long ts = (long)Utils.TimestampSpan().TotalMilliseconds;
                    // The offset is cast to int.
                    timestampDiff = (int)(response.ResponseText.ToJson().GetLong("server_ts", 0) - ts);
                    Debug.Log("Analytics sent ok");
                    // The events sent are the cache's first ones; those not sent and those added
                    // while the request was in flight stay.
                    cache.RemoveRange(0, items.Count);
                }
                SaveCache();
                // Listeners get the round-trip time in seconds, whether or not the upload
                // succeeded.
                if (OnResponse != null) {
                    OnResponse(Time.realtimeSinceStartup - startTime);
                }
            });
        }

        private void Update() {
            if (!updating) {
                updateTimer += Time.deltaTime;
                if (updateTimer > UploadInterval) {
                    if (SceneManager.GetActiveScene().name == Singleton.mainmenuScene) {
                        Upload();
                    }
                }
            } else {
                // While a request is in flight the timer is held at zero, so the next upload waits
                // a full interval after the response.
                updateTimer = 0;
            }
        }
    }
}
