/*
 * Wraps a game server's HTTP JSON API for a Unity client. One scene-resident instance resolves the
 * server host to an IPv4 address at startup, builds every request URL through BackendURL and sends
 * bodies through RequestJSON, which drops most calls until a login token exists. HandleResponse
 * checks each reply for ban, cheat and account-in-use errors before giving the caller a
 * JsonResponse. Login runs Refresh against /login, which stores the token, the server clock
 * offset, the profile and the economy state in static fields and helper classes, then merges
 * career stars with SyncCareerLevelInfo before raising OnLogin. GetLoginJson builds the signed
 * identity block that the binary save download sends as a header, and the remaining methods are
 * thin request builders for rooms, scores, friends, saves and events.
 */
using UnityEngine;
using System.Linq;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;

using System.Net;
using System.Security.Cryptography;
using UnityEngine.SceneManagement;
using U2;
using System.Text;
using CyvaVik;
using Facebook.Unity;
using I2.Loc;
using SimpleJson;


/// <summary>
/// Static login state can be read without an instance, while connection settings and every request
/// method live on the instance that Instance returns.
/// </summary>
public class Backend : MonoBehaviour
{
    // Singleton instance
    static Backend _instance;

    /// <summary>
    /// Finds the scene's Backend on first read, or again once the cached component is destroyed,
    /// since Unity's overloaded null check treats destroyed objects as null. Every such lookup also
    /// sets BFirstOpenGame to true. If no Backend exists, it returns null and searches again on the
    /// next read.
    /// </summary>
    public static Backend Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<Backend>();
                BFirstOpenGame = true;
            }

            return _instance;
        }
        private set
        {
            _instance = value;
        }
    }

    public DeviceType deviceType = global::Backend.DeviceType.NORMAL;

    public enum DeviceType
    {
        NORMAL, TEST_DEVICE
    }

    // State
    public static bool HasLoggedIn { get; set; }
    /// <summary>
    /// Both flags are set only from the /login player data in Refresh, so they stay false until a
    /// login succeeds.
    /// </summary>
    public static bool IsOldVersion { get; private set; }
    public static bool ForceUpdate { get; private set; }
    /// <summary>
    /// Login resets this to false at the start of each attempt.
    /// </summary>
    public static bool LoginFailed = false;

    /// <summary>
    /// Awake and Login reset this to Normal, and HandleResponse raises it to Banned or InUse from
    /// any reply, so it reflects the latest such error seen.
    /// </summary>
    public static AccountState AccountStates { get; set; }
    /// <summary>
    /// AccountId and AccountName are filled only by CheckBanned, from the id and name of a ban
    /// reply.
    /// </summary>
    public static int AccountId { get; set; }
    public static string AccountName { get; set; }
    /// <summary>
    /// HandleResponse sets this when a reply reports cheating, and only Login clears it again.
    /// </summary>
    public static bool YouAreCheat { get; set; }

    /// <summary>
    /// Milliseconds from the start of Login until the /login reply arrives, measured with
    /// DateTime.UtcNow and truncated to int.
    /// </summary>
    public static int LastLoginResponseTime { get; private set; }
    public static bool bIsNeedMergeCareerData { get; set; }

    // Events
    public static event Action<bool> OnLogin;

    // Latest message received
    public static string Message { get; private set; }

    // Debugging
    public string ServerUrl = "http://api.skidstorm.example";

    /// <summary>
    /// When non-empty, myDevice uses this in place of the stored device id, unless the testclient
    /// command-line argument is present.
    /// </summary>
    public string OverrideDeviceId = string.Empty;
    /// <summary>
    /// When non-empty, this replaces Application.version in MultiplayerVersion, which feeds the
    /// login hash, the login JSON and the matchmaking request.
    /// </summary>
    public string OverrideMultiplayerVersion = string.Empty;

    /// <summary>
    /// Created lazily by SessionTokenTmp, sent as "scene" during a real login, and copied into
    /// SessionToken once /login succeeds.
    /// </summary>
    string _sessionTokenTmp = null;

    /// <summary>
    /// OpenWebFacebookLogin appends the device id and its hash as a query string to this address.
    /// </summary>
    public string WebFacebookLoginURL = "https://backend.studio.example/skidstorm/fblogin/";

    // Never share this file, or when doing public app to our customers,
    // make sure this salt doesn't get reverse engineered out of the code...
    public string requestSalt = string.Empty;

    /// <summary>
    /// Appended to myDevice before hashing in OpenWebFacebookLogin.
    /// </summary>
    public string webFacebookSalt = string.Empty;
    /// <summary>
    /// Sent as "protocol" in every login JSON.
    /// </summary>
    public int Protocol = 2;

    /// <summary>
    /// Cached copy of the persisted session token. The SessionToken getter fills it from
    /// SystemSafety.
    /// </summary>
    string _sessionToken = string.Empty;

    /// <summary>
    /// Cached device id; once set, the myDevice getter never recomputes it for this instance.
    /// </summary>
    string _dev;

    /// <summary>
    /// Set only by Refresh from the /login reply. While it is null or empty, RequestJSON drops
    /// every request whose path is not on its list of exceptions.
    /// </summary>
    public string Token { get; private set; }

    /// <summary>
    /// Generates a 16-character random token on first read and keeps returning it for the rest of
    /// the instance's life.
    /// </summary>
    public string SessionTokenTmp
    {
        get
        {
            if (string.IsNullOrEmpty(_sessionTokenTmp)) _sessionTokenTmp = Utils.GetRandomString(16);

            return _sessionTokenTmp;
        }
    }

    /// <summary>
    /// Reloads from SystemSafety under "Key_sessionToken" whenever the cache is empty, so an empty
    /// stored value is read again on every access. The setter writes through to storage.
    /// </summary>
    public string SessionToken
    {
        get
        {
            if (string.IsNullOrEmpty(_sessionToken)) _sessionToken = SystemSafety.GetValue<string>("Key_sessionToken", null);

            return _sessionToken;
        }
        private set
        {
            _sessionToken = value;
            SystemSafety.SetValue<string>("Key_sessionToken", value);
        }
    }

    /// <summary>
    /// Clears only HasLoggedIn; Token and both session tokens keep their values, so RequestJSON
    /// still passes its token check afterwards.
    /// </summary>
    public void ResetTokens()
    {
        HasLoggedIn = false;
    }

    public string MultiplayerVersion
    {
        get
        {
            if (!string.IsNullOrEmpty(OverrideMultiplayerVersion)) return OverrideMultiplayerVersion;
            return Application.version;
        }
    }
    /// <summary>
    /// BackendURL compares ServerUrl against these addresses to decide where matchmaking requests
    /// go.
    /// </summary>
    string[] LocalServers = new string[] { "192.168.1.95", "10.0.75.1" };
    string[] InternalLocalServers = new string[] { "10.60.81.59:8081" };
    /// <summary>
    /// Picks the id in this order: with the testclient argument, a fresh id of a prefix, 10 random
    /// characters and a millisecond timestamp on every run; otherwise OverrideDeviceId; otherwise
    /// PlayerPrefs "backend_device", falling back to SystemInfo.deviceUniqueIdentifier. The
    /// fallback is not written back; only the setter persists a value.
    /// </summary>
    public string myDevice
    {
        get
        {
            if (string.IsNullOrEmpty(_dev))
            {
                var time = Utils.TimestampMillis();
                if (CommandLineHelper.HasCommandlineArgument("testclient"))
                {
                    Debug.Log("Using test device id!");
                    _dev = "client_test" + Utils.GetRandomString(10) + time;
                }
                else if (!string.IsNullOrEmpty(OverrideDeviceId))
                {
                    Debug.Log("Using overrided device id!");
                    _dev = OverrideDeviceId;
                }
                else
                    _dev = PlayerPrefs.GetString("backend_device", SystemInfo.deviceUniqueIdentifier);
            }

            return _dev;
        }
        // Updates the cache and PlayerPrefs together, so the next run reads the same id unless the
        // testclient argument or OverrideDeviceId takes precedence.
        set
        {
            _dev = value;
            PlayerPrefs.SetString("backend_device", value);
        }
    }

    /// <summary>
    /// Server clock minus local clock, in Utils.TimestampInt units, computed by Refresh; it stays
    /// zero until the first successful login.
    /// </summary>
    public int ServerTimeDifference { get; private set; }

    /// <summary>
    /// Example: if the local clock read 1000 when the server reported 1030, the difference is 30,
    /// and a later local reading of 1200 gives a ServerTimeStamp of 1230.
    /// </summary>
    public int ServerTimeStamp { get { return Utils.TimestampInt() + ServerTimeDifference; } }

    /// <summary>
    /// Only the component that Instance resolves to runs this setup, so a second Backend in the
    /// scene skips it.
    /// </summary>
    void Awake()
    {
        if (Instance == this)
        {
            HasLoggedIn = false;
            AccountStates = AccountState.Normal;

            // DNS resolution finishes asynchronously, so the URL logged next can still hold the
            // host name and not the resolved address.
            GetServerIP();
            Debug.Log("Using backend url: " + ServerUrl);
            Debug.Log("Real device: " + SystemInfo.deviceUniqueIdentifier + ", MyDevice: " + myDevice + ", Player.Me: " + MyPlayer.Me.DeviceID);
        }
    }
    /// <summary>
    /// With GameConfig.DevelopOption on, a non-empty "DIY_SERVER_IP" value decides which host is
    /// resolved; otherwise ServerUrl's own host is used. OnResolve always substitutes into
    /// ServerUrl's current host, so the override changes only the address placed there, not the
    /// scheme, port or path. The Uri constructor throws here on a malformed value.
    /// </summary>
    void GetServerIP()
    {
        string tempIp = ServerUrl;
        if (GameConfig.DevelopOption)
        {
            //在这里添加测试ip
            var diyIp = SystemSafety.GetValue<string>("DIY_SERVER_IP", null);
            if (!string.IsNullOrEmpty(diyIp))
            {
                tempIp = diyIp;
            }
        }
        string hostString = new Uri(tempIp).Host;
        // The callback runs off Unity's main thread, which is why OnResolve schedules its retry
        // through UnityThreadDispatcher.
        System.Net.Dns.BeginGetHostEntry(hostString, OnResolve, null);
    }
    void OnResolve(IAsyncResult ar)
    {
        try
        {
            IPHostEntry entry = System.Net.Dns.EndGetHostEntry(ar);
            bool hasIp = false;
            foreach (IPAddress a in entry.AddressList)
            {
                if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    string oldHostName = new Uri(ServerUrl).Host;
                    Debug.Log("Old host:" + oldHostName + ", new ip: " + a);
                    // string.Replace swaps every occurrence of the host text, including any that
                    // also appear in the path.
                    ServerUrl = ServerUrl.Replace(oldHostName, a.ToString());
                    Debug.Log("New server url with ip: " + ServerUrl);
                    hasIp = true;
                    break;
                }
            }

            if (!hasIp)
                throw new Exception("Ip not found");
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            // No connection, retry..
            UnityThreadDispatcher.RunOnMainThread(() =>
            {
                Invoke("GetServerIP", 1f);
            });
        }
    }

    /// <summary>
    /// Accepts a full URL or a bare host; when Uri parsing throws, as for "host.name" without a
    /// scheme, the whole string is parsed as the address. Returns true for both IPv4 and IPv6
    /// literals.
    /// </summary>
    public static bool IsIpAddress(string hostName)
    {
        string tempHost = "";
        try
        {
            tempHost = new Uri(hostName).Host;
        }
        catch
        {
            tempHost = hostName;
        }
        IPAddress ip;
        return IPAddress.TryParse(tempHost, out ip);
    }

    public static string GetIPFromDns(string hostName)
    {
        if (string.IsNullOrEmpty(hostName))
        {
            Debug.LogFormat("Error parsing host name IsNullOrEmpty");
            return hostName;
        }
        try
        {
            string tempHost = "";
            try
            {
                tempHost = new Uri(hostName).Host;
            }
            catch
            {
                tempHost = hostName;
            }

            IPAddress ip;
            if (IPAddress.TryParse(tempHost, out ip))
            {
                return hostName;
            }
            else
            {
                IPHostEntry ipHostEntry = Dns.GetHostEntry(tempHost);
                if (ipHostEntry != null && ipHostEntry.AddressList != null)
                {
                    foreach (IPAddress ipAddress in ipHostEntry.AddressList)
                    {
                        if (ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            return hostName.Replace(tempHost, ipAddress.ToString());
                        }
                    }
                }
            }
            Debug.LogFormat("Error parsing host name: {0}, use hostName", hostName);
            return hostName;
        }
        catch
        {
            Debug.LogFormat("Exception Error parsing host name: {0}, use hostName", hostName);
            return hostName;
        }

    }
    /// <summary>
    /// Serialises the object first so that request_hash covers the same text that gets sent.
    /// </summary>
    public SimpleJson.JsonObject GetLoginJson(SimpleJson.JsonObject parameters, bool forceUseDevice = false)
    {
        return GetLoginJson(parameters != null ? parameters.ToString() : null, forceUseDevice);
    }

    /// <summary>
    /// Builds the signed identity block. "pass" is the MD5 of the stored "backend_password" plus
    /// requestSalt; Login saves the profile id under that key after a successful login, so before
    /// that the hash covers requestSalt alone.
    /// </summary>
    public SimpleJson.JsonObject GetLoginJson(string parameters = null, bool forceUseDevice = false)
    {
        string pass = PlayerPrefs.GetString("backend_password", string.Empty);
        int platform = (int)Application.platform;
        long timestamp = Utils.Timestamp();

        string passHash = Utils.MD5(pass + requestSalt);
        string identifierId = string.Empty;

        SimpleJson.JsonObject json = new SimpleJson.JsonObject();
        Debug.Log("netdebug : forceUseDevice is " + forceUseDevice + " NewLoggedInType is " + AccountHelper.NewLoggedInType);
        // forceUseDevice makes the device id win even while a Facebook or social login is active.
        if (!forceUseDevice && AccountHelper.NewLoggedInType == AccountHelper.LoginType.FACEBOOK)
        {
            // During a real login, the id comes from the live SDK session; otherwise the cached
            // AccountHelper.CurLoggedID is used.
            var facebookId = AccountHelper.OnRealLogin ? global::Facebook.Unity.AccessToken.CurrentAccessToken.UserId : AccountHelper.CurLoggedID;
            json["facebook"] = facebookId;
            identifierId = facebookId;
        }
        else if (!forceUseDevice && AccountHelper.NewLoggedInType == AccountHelper.LoginType.SOCIAL)
        {
            var userId = AccountHelper.OnRealLogin ? Social.localUser.id : AccountHelper.CurLoggedID;
            json["social"] = userId;
            identifierId = userId;
        }
        else
        {
            json["device"] = myDevice;
            identifierId = myDevice;
        }

        // Hash input is the identifier, the platform number, the timestamp, the version and the
        // salt, joined with no separators. Example: device "abc", platform 8, timestamp 1234 and
        // version "1.2" hash "abc812341.2" followed by the salt.
        string hash = Utils.MD5(identifierId + platform.ToString() + timestamp.ToString() + MultiplayerVersion + requestSalt);
        json["realDevice"] = SystemInfo.deviceUniqueIdentifier;
        json["platform"] = platform;
        json["timestamp"] = timestamp;
        json["version"] = MultiplayerVersion;
        json["realversion"] = Application.version;
        json["hash"] = hash;
        json["pass"] = passHash;
        json["protocol"] = Protocol;
        // Null before the first successful Refresh.
        json["token"] = Token;
        // A real login sends the fresh temporary token; every other call sends the stored
        // SessionToken, which Refresh later replaces with the temporary one.
        json["scene"] = AccountHelper.OnRealLogin ? SessionTokenTmp : SessionToken;

        // Added only when there is a body to sign, so calls with no parameters carry no
        // request_hash.
        if (!string.IsNullOrEmpty(parameters))
        {
            json["request_hash"] = Utils.MD5(parameters + requestSalt);
        }

        return json;
    }

    /// <summary>
    /// Joins ServerUrl and the path, sends any path containing "matchmaking" to another server when
    /// ServerUrl matches one of the address lists, then normalises slashes.
    /// </summary>
    string BackendURL(string path)
    {
        string url = ServerUrl + path;

        // A substring test, so "/matchmaking/state" and "/matchmaking/cancel" are redirected as
        // well.
        if (path.Contains("matchmaking"))
        {
            // If we have a localhost / LAN ip, use the external api for matchmaking
            if (ServerUrl.Contains(LocalServers))
            {
                url = "http://api.skidstorm.example" + path;
                Debug.Log("Using custom ServerUrl for " + path + " = " + url);
            }
            else if (ServerUrl.Contains(InternalLocalServers))
            {
                url = "http://10.60.81.59:8080" + path;
                Debug.Log("Using custom ServerUrl for " + path + " = " + url);
            }
        }

        // Clean up url
        url = url.Replace("//", "/");
        url = url.Replace(":/", "://");

        // Removes only one trailing slash.
        if (url.EndsWith("/")) url = url.Substring(0, url.Length - 1);

        return url;
    }

    string ParseServerUrl(SimpleJson.JsonObject json)
    {
        string host = json.GetString("host", string.Empty);
        int port = json.GetInt("port", 0);

        string newUrl = "" + host + ":" + port;

        // No https for CDN
        if (!newUrl.StartsWith("http")) newUrl = "https://" + newUrl;

        return newUrl;
    }
    /// <summary>
    /// Requires an exact match on both the status and the message text.
    /// </summary>
    public static bool CheckAccountInUse(SimpleJson.JsonObject response)
    {
        return response != null && response.GetString("status", string.Empty) == "error" && response.GetString("message", string.Empty) == "ACCOUNT_IN_USE";
    }
    /// <summary>
    /// Matches the ban text as a case-sensitive substring, and records the reply's id and name as a
    /// side effect before returning true.
    /// </summary>
    public static bool CheckBanned(SimpleJson.JsonObject response)
    {
        if (response != null)
        {
            var str = response.GetString("status", string.Empty);
            var msg = response.GetString("message", string.Empty);
            if (str == "error" && msg != null)
            {
                if (msg.IndexOf("You are banned") != -1)
                {
                    AccountId = response.GetInt("id", 0);
                    AccountName = response.GetString("name", string.Empty);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Matches the cheat text as a case-sensitive substring; unlike CheckBanned, it stores nothing.
    /// </summary>
    public static bool CheckCheat(SimpleJson.JsonObject cheatResponse)
    {
        if (cheatResponse != null)
        {
            var str = cheatResponse.GetString("status", string.Empty);
            var msg = cheatResponse.GetString("message", string.Empty);
            if (str == "error" && msg != null)
            {
                if ((msg.IndexOf("you are cheat") != -1))
                {
                    return true;
                }
            }
        }

        return false;
    }
    /// <summary>
    /// Parses the body and runs the ban, cheat and in-use checks in order, each independently, then
    /// always invokes the callback. A body that fails to parse reaches JsonResponse as null and is
    /// flagged as a connection error there.
    /// </summary>
    void HandleResponse(WebRequest req, Action<JsonResponse> callback)
    {

        JsonObject json = req.ResponseText.ToJson();

        if (CheckBanned(json))
        {
            AccountStates = AccountState.Banned;

            // LogException only reports the error; nothing is thrown, and the caller still
            // receives the reply.
            Debug.LogException(new Exception("You are banned for " + Utils.GetUrlPath(req.Url) + " in " + SceneManager.GetActiveScene().name));
        }

        if (CheckCheat(json))
        {
            YouAreCheat = true;
            // The main menu load is requested, but the callback below still runs for this reply.
            SceneManager.LoadScene(Singleton.mainmenuScene);
        }

        // The request token has the form session token, "~~", then more text. The account is
        // marked in use only when that prefix equals the current SessionToken, so replies to
        // requests made under an older session leave the state alone.
        if (CheckAccountInUse(json))
        {
            int index = 0;
            index = req.Token.IndexOf("~~");
            if (index != -1)
            {
                string token = req.Token.Substring(0, index);
                if (token == this.SessionToken)
                {
                    AccountStates = AccountState.InUse;


                    Debug.LogException(new Exception("Account in use for " + Utils.GetUrlPath(req.Url) + " in " + SceneManager.GetActiveScene().name));
                }
            }

        }
        if (callback != null)
            callback(new JsonResponse(json, req.Url, req.HttpStatus));
    }

    /// <summary>
    /// Drops unauthenticated calls, builds the final URL, and sends either multipart form data or a
    /// raw JSON body, with both routes ending in HandleResponse.
    /// </summary>
    public void RequestJSON(string url, SimpleJson.JsonObject parameters, Action<JsonResponse> callback, WWWForm form = null)
    {
        // These are substring tests, so "/login" already covers "/newlogin", and
        // "/highscores/list/friends/..." also passes. A dropped request never invokes its
        // callback.
        if (string.IsNullOrEmpty(this.Token) && !url.Contains("/newlogin")
            && !url.Contains("/login")
            && !url.Contains("/region")
            && !url.Contains("/news")
            && !url.Contains("/get/accounts")
            && !url.Contains("/bind")
            && !url.Contains("/status")
            && !url.Contains("/load/shared")
            && !url.Contains("/highscores/list"))
        {

            Debug.LogError("Skip request to " + url + " because no token exists");

            return;

        }
        // EscapeURL turns "/" into "%2f", which is restored so path separators survive. The final
        // UrlDecode reverses the rest, so characters such as ?, & and = in paths like
        // "/friend/list?offset=0" reach the server in their original form.
        url = WWW.EscapeURL(url).Replace("%2f", "/");
        url = BackendURL(url);
        url = System.Web.HttpUtility.UrlDecode(url);

        Dictionary<string, string> headers = new Dictionary<string, string>();

        // The JSON goes in a "json" form field. The content type is copied from the form so that
        // its multipart boundary matches the body.
        if (form != null)
        {
            if (parameters != null) form.AddField("json", parameters.ToString());
            headers["content-type"] = form.headers["Content-Type"];

            HttpHelper.Instance.Request(url, form.data, headers, (req) =>
            {
                HandleResponse(req, callback);
            });
        }
        else
        {
            // With null parameters, the request is sent with a null body.
            byte[] formData = parameters != null ? Encoding.UTF8.GetBytes(parameters.ToString()) : null;

            HttpHelper.Instance.Request(url, formData, headers, (req) =>
            {
                HandleResponse(req, callback);
            });
        }
    }
    /// <summary>
    /// Set by Refresh and RefreshManual when a /login request starts, and cleared when its reply
    /// arrives.
    /// </summary>
    bool refreshing = false;
    float refreshStart = 0;

    /// <summary>
    /// Reports true only while a refresh is pending and less than 10 seconds of real time have
    /// passed, so a reply that never arrives stops blocking after that.
    /// </summary>
    public bool Refreshing()
    {
        if (!refreshing || Time.realtimeSinceStartup - refreshStart > 10f)
        {
            return false;
        }

        return refreshing;
    }
    /// <summary>
    /// Sends nothing and reports success synchronously.
    /// </summary>
    public void SyncAccountData(Action<bool> callback)
    {
        if (callback != null)
        {
            callback(true);
        }
    }

    /// <summary>
    /// Sends /login with no body and applies the reply to shared state: token, clock offset,
    /// profile root, player id, the economy and player snapshots, the login flag, the session token
    /// and the version flags.
    /// </summary>
    public void Refresh(Action<JsonResponse> callback)
    {
        Debug.Log("Refresh player data");
        refreshing = true;
        refreshStart = Time.realtimeSinceStartup;
        string url = "/login";
        U2.Debugger.LogFormatColor("orange", "netdebug : trace------------url = {0}", url);
        RequestJSON(url, null, json =>
        {
            refreshing = false;

            // A maintenance reply is turned into a failure, so after the popup it falls into the
            // else branch below and its message is stored.
            if (json.json.ContainsKey("inactive"))
            {
                json.success = false;

                Debug.LogError("Server is under maintenance!");
                PopupController.Instance.ShowPlainText(
                    ScriptLocalization.Get("MAINTENANCE_BREAK"),
                    ScriptLocalization.Get("MAINTENANCE_CONTENT"),
                    null, false, false);
            }

            if (json.success)
            {
                // OnNewLogin fires before Token and HasLoggedIn are updated, so handlers still see
                // the values from before this login.
                if (OnNewLogin != null)
                {
                    OnNewLogin(true);
                }
                Debug.Log("/login response received");
                Token = json.json.GetString("token", string.Empty);

                var player = json.json.GetJson("player");

                // Calculate time difference
                int currentTime = Utils.TimestampInt();
                // Example: serverTime 1030 against a local 1000 gives 30. A missing serverTime
                // falls back to the local time and gives 0.
                ServerTimeDifference = player.GetInt("serverTime", currentTime) - currentTime;

                Profile.GetProfile().SetRoot(player);
                MyPlayer.Me.ID = player.GetInt("id", 0);

                // Separate economy state and store it, UserBank can pick it up when ready
                var economy = player.GetJson("economy");
                // Economy is stripped from the player object before PlayerHelper receives it, and
                // is stamped with the local time it arrived.
                player.Remove("economy");
                economy["timestamp"] = Utils.TimestampInt();
                EconomyHelper.LatestResponse = economy;

                PlayerHelper.LatestResponse = player;

                HasLoggedIn = true;
                if (AccountHelper.OnRealLogin)
                {
                    // Only a real login promotes the temporary token, and the setter persists it.
                    SessionToken = SessionTokenTmp;
                }

                IsOldVersion = player.GetBool("isOldVersion", false);
                ForceUpdate = player.GetBool("forceUpdate", false);
                ProfileHelper.Upload(null, null);
            }
            else
            {
                Message = json.message;
            }

            if (callback != null)
            {
                callback(json);
            }
        });
    }

    /// <summary>
    /// Sends the same /login request, but only manages the refreshing flag and passes the reply
    /// through; Token, the profile and the economy are left untouched.
    /// </summary>
    public void RefreshManual(Action<JsonResponse> callback, int maxTries = 3)
    {
        Debug.Log("Refresh player data");
        refreshing = true;
        refreshStart = Time.realtimeSinceStartup;
        RequestJSON("/login", null, json =>
        {
            refreshing = false;
            if (callback != null)
            {
                callback(json);
            }
        });
    }

    /// <summary>
    /// Sends the race time, car, leaderboard name, metadata and this player's multiplayer index to
    /// /data/raceLog.
    /// </summary>
    public void PostRaceScore(string leaderboardName, float score, SimpleJson.JsonObject metadata, string carName, Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject json = new SimpleJson.JsonObject();
        json["time"] = score;
        json["car"] = carName;
        json["name"] = leaderboardName;
        json["meta"] = metadata;
        json["index"] = GameManager.Instance.nMyMulPlayIndex;

        RequestJSON("/data/raceLog", json, callback);
    }

    /// <summary>
    /// The room calls below are thin wrappers; like every RequestJSON call, they are dropped
    /// without a callback while Token is empty.
    /// </summary>
    public void GetRegionList(Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject data = new SimpleJson.JsonObject();
        RequestJSON("/room/getregion", data, callback);
    }
    public void GetRoomList(string version, string region, Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject data = new SimpleJson.JsonObject();
        data["version"] = version;
        data["region"] = region;
        RequestJSON("/room/list", data, callback);
    }

    public void CreateRoom(SimpleJson.JsonObject obj, Action<JsonResponse> callback)
    {
        RequestJSON("/room/create", obj, callback);
    }

    public void JoinRoom(SimpleJson.JsonObject obj, Action<JsonResponse> callback)
    {
        RequestJSON("/room/join", obj, callback);
    }

    public void ExitRoom(string room, Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject data = new SimpleJson.JsonObject();
        data["roomId"] = room;

        RequestJSON("/room/leave", data, callback);
    }

    public void StartRoomRace(string room, Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject data = new SimpleJson.JsonObject();
        data["roomId"] = room;

        RequestJSON("/room/start", data, callback);
    }

    //准备状态调用
    public void ChangeReadyState(string room, bool state, Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject data = new SimpleJson.JsonObject();
        data["roomId"] = room;
        // The server receives the ready flag as 1 or 0, not as a JSON boolean.
        if (state)
            data["state"] = 1;
        else
            data["state"] = 0;

        RequestJSON("/room/prepare", data, callback);
    }

    public void ChangeRoomState(SimpleJson.JsonObject obj, Action<JsonResponse> callback)
    {

        RequestJSON("/room/change", obj, callback);
    }

    public void RefreshRoomState(string room, Action<JsonResponse> callback)
    {

        SimpleJson.JsonObject data = new SimpleJson.JsonObject();
        data["roomId"] = room;
        RequestJSON("/room/state", data, callback);
    }

    public void QuickEnterRoom(SimpleJson.JsonObject obj, Action<JsonResponse> callback)
    {
        RequestJSON("/room/rand", obj, callback);

    }

    /// <summary>
    /// Sends the room id and the id of the player to remove to /room/kick.
    /// </summary>
    public void RoomKickPlayer(string roomid, int playid, Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject data = new SimpleJson.JsonObject();
        data["roomId"] = roomid;
        data["playerId"] = playid;

        RequestJSON("/room/kick", data, callback);
    }

    /// <summary>
    /// Resets the account flags, runs Refresh, then on success waits for SyncCareerLevelInfo.
    /// OnLogin and the callback report the sync result, not the /login result.
    /// </summary>
    public void Login(Action<bool> callback)
    {
        AccountStates = AccountState.Normal;
        LoginFailed = false;
        Backend.HasLoggedIn = false;
        YouAreCheat = false;
        var start = DateTime.UtcNow;
        this.Refresh((JsonResponse result) =>
        {
            // Timed from before Refresh, so the value includes the request's queueing and network
            // time.
            Backend.LastLoginResponseTime = (int)(DateTime.UtcNow - start).TotalMilliseconds;
            if (result.success)
            {
                SyncCareerLevelInfo((bool suc) =>
                {
                    if (suc)
                    {
                        var profileRoot = Profile.GetProfile().root;
                        // Saved as the password that GetLoginJson hashes on the next login.
                        PlayerPrefs.SetString("backend_password", profileRoot.GetString("id", string.Empty));
                        Debug.Log(profileRoot);
                    }

                    if (Backend.OnLogin != null)
                    {
                        Backend.OnLogin(suc);
                    }

                    if (callback != null)
                    {
                        callback(suc);
                    }
                    // Loading level saves, reconnecting the social client and notifying the
                    // whitelist happen after OnLogin and the callback have run, and only when the
                    // sync succeeded.
                    if (suc)
                    {
                        Singleton<LevelSaveMgr>.Instance.Load(MyPlayer.Me.ID);
                        SingletonMono<CyvaVik.SocialClient>.Instance.DisConnect();
                        SingletonMono<CyvaVik.SocialClient>.Instance.Connect();
                        Singleton<WhiteList>.Instance.OnLogin(true);
                    }
                });
            }
            else
            {
                if (Backend.OnLogin != null)
                {
                    Backend.OnLogin(result.success);
                }

                if (callback != null)
                {
                    callback(result.success);
                }
            }
        });
    }

    /// <summary>
    /// The leaderboard name becomes a path segment, and the car name is sent as the score's
    /// "filter".
    /// </summary>
    public void PostHighScore(string leaderboardName, float score, SimpleJson.JsonObject metadata, string carName, Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject json = new SimpleJson.JsonObject();
        json["score"] = score;
        json["filter"] = carName;
        json["metadata"] = metadata;

        RequestJSON("/highscores/post/" + leaderboardName, json, callback);
    }

    public static event Action<SimpleJson.JsonObject> OnProfileUpdated;

    /// <summary>
    /// Removes "social" and "facebook" from the caller's own object before sending. The callback
    /// runs before OnProfileUpdated, and the event receives that stripped object.
    /// </summary>
    public void UpdateProfile(SimpleJson.JsonObject profile, Action<bool, JsonResponse> callback)
    {
        profile.Remove("social");
        profile.Remove("facebook");
        RequestJSON("/profile/update/", profile, json =>
        {
            if (callback != null)
            {
                callback(json.success, json);
            }

            if (json.success)
            {
                if(OnProfileUpdated != null)
                OnProfileUpdated(profile);
            }
        });
    }

    /// <summary>
    /// Wraps the friends object under a "friends" key and reports only the success flag.
    /// </summary>
    public void UpdateFriends(SimpleJson.JsonObject friends, Action<bool> callback)
    {
        SimpleJson.JsonObject jsonObj = new SimpleJson.JsonObject();
        jsonObj["friends"] = friends;
        Debug.LogFormat("friends = {0}", friends.ToString());
        RequestJSON("/friends/update/", jsonObj, json =>
        {
            if (callback != null)
            {
                callback(json.success);
            }
        });
    }

    /// <summary>
    /// Turns a start and a count into an inclusive range: start 0 with count 10 gives "0-9", and
    /// count 0 gives "0--1". An empty country becomes "ALL", so a call with board "b" and filter
    /// "f" requests "/highscores/list/b/ALL-f/0-9".
    /// </summary>
    public void GetHighscores(string leaderboardName, string country, int rangeStart, int scoreCount, string filterData, Action<JsonResponse> callback)
    {
        if (string.IsNullOrEmpty(country)) country = "ALL";

        string range = "" + rangeStart + "-" + (rangeStart + scoreCount - 1) + "";

        RequestJSON("/highscores/list/" + leaderboardName + "/" + country + "-" + filterData + "/" + range, null, callback);
    }

    public void GetFriendScores(string leaderboardName, Action<JsonResponse> callback)
    {
        RequestJSON("/highscores/list/friends/" + leaderboardName, null, callback);
    }

    public void GetMetadata(int highscoreID, Action<JsonResponse> callback)
    {
        RequestJSON("/highscores/metadata/" + highscoreID, null, callback);
    }

    public void GetGhostScore(string leaderboardName, string carName, Action<JsonResponse> callback)
    {
        RequestJSON("/highscores/ghost/" + leaderboardName + "/" + carName, null, callback);
    }

    public void GetPlayerHighscore(string leaderboardName, string playerID, Action<JsonResponse> callback)
    {
        RequestJSON("/highscores/show/" + leaderboardName + "/" + playerID, null, callback);
    }

    /// <summary>
    /// Returns without invoking the callback when the list is null or empty. Otherwise it sends
    /// each reported player's id, car and reason, plus an optional room id, under "content".
    /// </summary>
    public void PostComplaint(int type, string roomId, List<Complaint> list, Action<JsonResponse> callback = null)
    {
        if (Utils.ListIsNullOrEmpty(list)) return;

        SimpleJson.JsonObject input = new SimpleJson.JsonObject();
        input["type"] = type;
        input["submitPlayerId"] = MyPlayer.Me.ID;

        SimpleJson.JsonObject content = new SimpleJson.JsonObject();
        if (!string.IsNullOrEmpty(roomId))
        {
            content["roomId"] = roomId;
        }

        SimpleJson.JsonArray jArray = new SimpleJson.JsonArray();
        for (int i = 0; i < list.Count; i++)
        {
            var items = new SimpleJson.JsonObject();
            items["id"] = list[i].id;
            items["car"] = list[i].CarName;
            items["reason"] = list[i].reason;
            jArray.Add(items);
        }

        content["players"] = jArray;
        input["content"] = content;
        Debugger.LogFormatColor("orange", "上传举报信息 request = {0}", input.ToString());
        RequestJSON("/complaints", input, callback);
    }

    /// <summary>
    /// Paging values travel in the query string, which survives RequestJSON's escape and decode
    /// round trip.
    /// </summary>
    public void Social_GetFriends(int offset, int limit, Action<JsonResponse> callback)
    {
        string path = string.Format("/friend/list?offset={0}&limit={1}", offset, limit);
        RequestJSON(path, null, callback);
    }
    public void Social_GetFriendsFilter(int offset, int limit, string rank, bool sameloacation, Action<JsonResponse> callback)
    {
        // The bool is formatted by string.Format as "True" or "False".
        string path = string.Format("/friend/search?rank={0}&sameloacation={1}&offset={2}&limit={3}", rank, sameloacation, offset, limit);
        RequestJSON(path, null, callback);
    }
    /// <summary>
    /// Paging values go in the query string and the name goes in the JSON body.
    /// </summary>
    public void Social_FindFriend(int offset, int limit, string name, Action<JsonResponse> callback)
    {
        string path = string.Format("/friend/searchByName?offset={0}&limit={1}", offset, limit);
        SimpleJson.JsonObject jsonObject = new SimpleJson.JsonObject();
        jsonObject["username"] = name;
        RequestJSON(path, jsonObject, callback);
    }

    public void Social_GetRecommended(int offset, int limit, Action<JsonResponse> callback)
    {
        string path = string.Format("/friend/recommended?offset={0}&limit={1}", offset, limit);
        RequestJSON(path, null, callback);
    }

    public void Social_GetInvite(int offset, int limit, Action<JsonResponse> callback)
    {
        string path = string.Format("/friend/inviteList?offset={0}&limit={1}", offset, limit);
        RequestJSON(path, null, callback);
    }

    public void Social_RoomCurPlayers(int offset, int limit, Action<JsonResponse> callback)
    {
        string path = string.Format("/room/recentlyPlayer/list/?offset={0}&limit={1}", offset, limit);
        RequestJSON(path, null, callback);
    }

    public void Social_RoomClanPlayers(int offset, int limit, Action<JsonResponse> callback)
    {
        string path = string.Format("/room/clan/list?offset={0}&limit={1}", offset, limit);
        RequestJSON(path, null, callback);
    }

    /// <summary>
    /// Joins the ids with commas into one path segment. Example: ids 4 and 9 give
    /// "/friend/userInfo/4,9"; an empty array leaves a trailing slash that BackendURL trims.
    /// </summary>
    public void Social_GetPlayersInfo(Array array, Action<JsonResponse> callback)
    {
        List<string> valuesList = new List<string>();
        for (int i = 0; i < array.Length; i++)
        {
            valuesList.Add(array.GetValue(i).ToString());
        }
        string s = string.Join(",", valuesList.ToArray());
        string path = "/friend/userInfo/" + s;
        RequestJSON(path, null, callback);
    }

    public void Social_IgnoreInvite(Action<JsonResponse> callback)
    {
        string path = "/friend/inviteClear";
        RequestJSON(path, null, callback);
    }

    /// <summary>
    /// Returns without invoking the callback unless a login succeeded. The data is CLZF2-compressed
    /// into a "save" form field, with the version in the JSON field.
    /// </summary>
    public void Save(byte[] data, int version, Action<JsonResponse> callback)
    {
        if (!HasLoggedIn)
        {
            Debug.LogError("ignore save, not logged in");
            return;
        }

        SimpleJson.JsonObject json = new SimpleJson.JsonObject();
        json["version"] = version;

        WWWForm form = new WWWForm();
        form.AddBinaryData("save", CLZF2.Compress(data));

        RequestJSON("/save", json, callback, form);
    }

    /// <summary>
    /// Has no login check and sends no JSON field; only the compressed bytes are posted.
    /// </summary>
    public void SaveShared(byte[] data, Action<JsonResponse> callback)
    {
        WWWForm form = new WWWForm();
        form.AddBinaryData("save", CLZF2.Compress(data));

        RequestJSON("/save/shared", null, callback, form);
    }

    /// <summary>
    /// Calls HttpHelper directly, so there is no token check, no ban or cheat handling and no URL
    /// escaping. Success is set only when a non-empty body decompresses, and the callback always
    /// runs, even on failure.
    /// </summary>
    public void LoadShared(Action<LoadResult> callback)
    {
        HttpHelper.Instance.Request(BackendURL("/load/shared"), null, null, (req) =>
        {
            var result = new LoadResult();

            byte[] data = req.ResponseBytes;

            if (data != null && data.Length > 0)
            {
                try
                {
                    data = CLZF2.Decompress(data);
                    result.data = data;
                    result.success = true;
                }
                catch (Exception e)
                {
                    Debug.LogError("CLZF2 decompression failed, bytes: " + req.ResponseBytes.Length);
                    Debug.LogError(req.ErrorMessage);
                    Debug.LogException(e);
                }
            }
            else
            {
                Debug.LogError("LoadShared: bytes null");
            }

            callback(result);
        });
    }

    /// <summary>
    /// Asks /load for the cloud save version and compares it with minVersion. Example with
    /// minVersion 5: a cloud version of 5 or lower reports success with null data, while version 7
    /// downloads and decompresses the binary.
    /// </summary>
    public void Load(int minVersion, Action<LoadResult> callback)
    {
        var result = new LoadResult();
        RequestJSON("/load", null, (json) =>
        {
            if (!json.success)
            {
                callback(result);
            }
            else if (json.json.ContainsKey("save"))
            {
                var save = (SimpleJson.JsonObject)json.json["save"];
                result.version = int.Parse(save["version"].ToString());

                if (result.version <= minVersion) // Same version as guest, copy from current data
                {
                    result.success = true;
                    callback(result);
                }
                else // Newer or older version def
                {
                    // The binary download authenticates with the login JSON sent as a header.
                    Dictionary<string, string> headers = new Dictionary<string, string>();
                    headers["login"] = GetLoginJson().ToString();
                    headers["content-type"] = "application/json";

                    // Skip RequestJSON(), has to use special headers for login from within
                    HttpHelper.Instance.Request(BackendURL("/load/binary"), null, headers, (req) =>
                    {
                        byte[] data = req.ResponseBytes;

                        try
                        {
                            data = CLZF2.Decompress(data);
                            result.data = data;
                            result.success = true;

                            callback(result);
                        }
                        catch (Exception)
                        {
                            Debug.LogError("CLZF2 decompression failed");
                            callback(result);
                        }
                    });
                }
            }
            else
            {
                // Success with an empty array marks a player with no cloud save, unlike the
                // version match above, which leaves data null.
                Debug.Log("No cloud save found");
                result.success = true;
                result.data = new byte[0];
                callback(result);
            }
        }
        );
    }

    /// <summary>
    /// Appends "/true" to ask for the list sorted by legendary trophies.
    /// </summary>
    public void GetFriends(bool sortByLegendaryTrophies, Action<JsonResponse> callback)
    {
        string url = "/friends";
        if (sortByLegendaryTrophies)
        {
            url += "/true";
        }
        RequestJSON(url, null, callback);
    }

    /// <summary>
    /// Sends the score, the bot times, the player car's upgrade levels and the nitro usage for a
    /// ranked game. GameManager.Instance.PlayerCar and Race.Instance have to exist when this is
    /// called.
    /// </summary>
    public void EndRankedGame(string game_id, float score, Action<JsonResponse> callback, SimpleJson.JsonObject botScores = null)
    {

        SimpleJson.JsonObject json = new SimpleJson.JsonObject();

        // Do not send score if Cancel-race is clicked (Race.State == RUNNiNG instead of Finished)
        if (Race.Instance.RaceState != Race.State.FINISHED && (score <= 0))
        {
            // A race that did not finish with no positive score is sent as -1, while a finished
            // race sends its score even when it is 0.
            score = -1;
        }

        json["score"] = score;
        json["game_id"] = game_id;
        json["bot_times"] = botScores;

        var jo = new SimpleJson.JsonObject();
        jo.Add("acceleration", GameManager.Instance.PlayerCar.upgradeLevels.acceleration);
        jo.Add("normalMaxSpeed", GameManager.Instance.PlayerCar.upgradeLevels.normalMaxSpeed);
        jo.Add("boostMaxSpeed", GameManager.Instance.PlayerCar.upgradeLevels.boostMaxSpeed);
        jo.Add("turnSpeed", GameManager.Instance.PlayerCar.upgradeLevels.turnSpeed);
        jo.Add("normalfriction", GameManager.Instance.PlayerCar.upgradeLevels.normalfriction);
        jo.Add("boostPerSecond", GameManager.Instance.PlayerCar.upgradeLevels.boostPerSecond);
        jo.Add("offroad", GameManager.Instance.PlayerCar.upgradeLevels.offroad);
        jo.Add("carname", GameManager.Instance.Settings.CarName);
        jo.Add("scenename", GameManager.sceneName);
        json["carvalues"] = jo;
        json["nitrousage"] = Race.Instance.NitroUsage;

        RequestJSON("/game/end", json, callback);
    }

    /// <summary>
    /// The range and country are used as path segments exactly as given.
    /// </summary>
    public void GetRankings(string range, string country, Action<JsonResponse> callback)
    {
        RequestJSON(string.Format("/rank/list/{0}/{1}", range, country), null, callback);
    }

    public void GetRankings(string range, string country, bool useLegendaryTrophies, Action<JsonResponse> callback)
    {
        string url = string.Format("/rank/list/{0}/{1}", range, country);
        if (useLegendaryTrophies)
        {
            url += "/true";
        }
        RequestJSON(url, null, callback);
    }

    public void GetPlayerProfile(string device, Action<JsonResponse> callback)
    {
        RequestJSON("/profile/" + device, null, callback);
    }

    public void GetDailyChallenge(Action<JsonResponse> callback)
    {
        RequestJSON("/challenge/daily", null, callback);
    }

    /// <summary>
    /// Opens the system browser with the device id, left unencoded, and the MD5 of the device id
    /// plus webFacebookSalt.
    /// </summary>
    public void OpenWebFacebookLogin()
    {
        string url = WebFacebookLoginURL + "?device=" + myDevice + "&hash=" + Utils.MD5(myDevice + webFacebookSalt);

        Debug.Log(url);
        Application.OpenURL(url);
    }

    /// <summary>
    /// Sends both ids to /get/accounts, a path RequestJSON allows before login.
    /// </summary>
    public void ChangeAccount(string facebook, string social, Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject request = new SimpleJson.JsonObject();
        request["facebook"] = facebook;
        request["social"] = social;

        RequestJSON("/get/accounts", request, callback);
    }

    public void GetNews(Action<JsonResponse> callback, int iType = 0)
    {
        SimpleJson.JsonObject request = new SimpleJson.JsonObject();
        string lang = LocalizationManager.CurrentLanguageCode;
        // 如果没有获取到本地语言，暂时设置为英文
        if (!string.IsNullOrEmpty(lang))
        {
            request["language"] = lang;
        }
        else
        {
            request["language"] = "en";
        }
        // iType defaults to 0 and is sent as the "type" field.
        request["type"] = iType;
        RequestJSON("/news", request, callback);
    }

    /// <summary>
    /// The callback has to be non-null; it receives the "update" string, or an empty string when
    /// the key is missing.
    /// </summary>
    public void CheckVersion(Action<bool, string> callback)
    {
        RequestJSON("/checkVersion", null, result =>
        {
            callback(result.success, result.json.GetString("update", string.Empty));
        });
    }

    /// <summary>
    /// Reports true only for a successful reply whose server_status is at least 1, with a missing
    /// value counting as 0.
    /// </summary>
    public void StatusCheck(Action<bool> callback)
    {
        RequestJSON("/status/check", null, result =>
        {
            callback(result.success && result.json.GetInt("server_status", 0) >= 1);
        });
    }

    public void BackendPurchase(SimpleJson.JsonObject input, Action<JsonResponse> callback)
    {
        RequestJSON("/economy/purchaseNew", input, callback);
    }

    //----------------------------------
    //添加匹配系统
    //----------------------------------
    public static event Action<bool, int, string> OnMatchmakingRequest;
    /// <summary>
    /// Sends the version, the selected car, its skin, its base64-encoded upgrades and the last
    /// joined room. The timing and server address go to OnMatchmakingRequest before the callback,
    /// which has to be non-null.
    /// </summary>
    public void Matchmaking(Action<JsonResponse> callback)
    {
        var json = new SimpleJson.JsonObject();

        var start = DateTime.UtcNow;

        json["version"] = MultiplayerVersion;

        var carInfo = new SimpleJson.JsonObject();
        var car = CarManager.Instance.GetSelectedCar();
        carInfo["car"] = car.prefabName;
        carInfo["skin"] = car.GetSelectedSkin().uniqueID;
        carInfo["upgrades"] = Convert.ToBase64String(CarManager.Instance.GetUpgrades(car.prefabName).Serialize());
        json["playerInfo"] = carInfo;

        json["last_game"] = MatchmakingHelper.Instance.LastJoinedRoom;

        RequestJSON("/matchmaking", json, response =>
        {
            int loadTimeMs = (int)(DateTime.UtcNow - start).TotalMilliseconds;
            var match = response.json.GetJson("match");

            var server = match.GetString("server", string.Empty);

            if (OnMatchmakingRequest != null) OnMatchmakingRequest(response.success, loadTimeMs, server);

            callback(response);

        });
    }



    /// <summary>
    /// The reply is ignored.
    /// </summary>
    public void reportMatchCurrentStage(string gameID, int iState)
    {
        var json = new SimpleJson.JsonObject();

        json["game_id"] = gameID;
        json["state"] = iState;

        RequestJSON("/matchmaking/state", json, (response) =>
        {

        });
    }

    public void CancelMatchmaking(Action<JsonResponse> callback)
    {
        RequestJSON("/matchmaking/cancel", null, callback);
    }

    public void ClanRequest(SimpleJson.JsonObject input, Action<JsonResponse> callback)
    {
        RequestJSON("/clan", input, callback);
    }

    public void ClearMessages(Action<JsonResponse> callback)
    {
        RequestJSON("/messages/clear", null, callback);
    }

    //微服务使用的接口,玩家登录后，将本地完成状态上传到服务器。
    public void SyncCareerLevelInfo(Action<bool> callback)
    {
        if (EconomyHelper.LatestResponse.GetBool("isOnline", false))
        {
            if (callback != null) callback(true);
            return;
        }
        List<int> serverLevelInfo = Singleton<NetCacheDataManager>.Instance.getEconomy().careerLevelInfo;
        // Cached server data is ignored when it belongs to another player id, so stars from a
        // different account are never merged in.
        if (serverLevelInfo == null || Singleton<NetCacheDataManager>.Instance.playerInfo._id != MyPlayer.Me.ID)
        {
            serverLevelInfo = new List<int>();
        }
        List<TrackDef> tracks = LevelManager.Instance.OriCareerCup.tracks;
        List<int> mergedLevelInfo = new List<int>();
        for (int i = 0; i < tracks.Count; ++i)
        {
            mergedLevelInfo.Add(0);
        }
        List<int> localSaveInfo = LevelManager.Instance.GetCareerLevelInfoList();
        // Pads the local list with zeros up to the track count so that indexing by track id stays
        // in range.
        int offset = tracks.Count - localSaveInfo.Count;
        if (offset < 0) offset = 0;
        for (int i = 0; i < offset; i++)
        {
            localSaveInfo.Add(0);
        }
        for (int i = 0; i < tracks.Count; ++i)
        {
            int trackId = tracks[i].GetTrackID();
            int localStar = localSaveInfo[trackId];
            int serverStar = trackId < serverLevelInfo.Count ? serverLevelInfo[trackId] : 0;
            int tmpStar = serverStar > localStar ? serverStar : localStar;
            mergedLevelInfo[trackId] = tmpStar;
        }

        TrackDef guideTrack = LevelManager.Instance.GetTrackByName("newGuider");

        // The guide track is forced to 6 whenever either side has any career record.
        if (LevelManager.Instance.GetCareerLevelInfo().Count > 0 || serverLevelInfo.Count > 0)
        {
            mergedLevelInfo[guideTrack.GetTrackID()] = 6;
        }

        SimpleJson.JsonArray careerLevelInfoJson = LevelManager.Instance.GetCareerLevelInfoJson(mergedLevelInfo);
        SimpleJson.JsonObject json = new SimpleJson.JsonObject();
        json["careerLevelInfo"] = careerLevelInfoJson;
        RequestJSON("/data/syncCareerLevelInfo", json, response =>
        {
            // A successful sync replaces the economy snapshot that later calls read.
            if (response.success) EconomyHelper.LatestResponse = response.json.GetJson("economy");
            if (callback != null) callback(response.success);
        });


    }
    /// <summary>
    /// Builds text such as "[1,2,]", keeping the trailing comma, and logs it at error level.
    /// </summary>
    public void TestCareerLevelInfoLog(SimpleJson.JsonArray jArray, string head = "")
    {
        var text = "[";
        foreach (var value in jArray)
        {
            text += value + ",";
        }
        text += "]";
        Debug.LogErrorFormat(head + " TestCareerLevelInfoLog = {0}", text);
    }
    //常规模式，完成比赛后调用
    //track-比赛的ID,stars-比赛获得的奖牌
    public void FinishCareerRace(int track, int stars, int realTrackID, Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject json = new SimpleJson.JsonObject();
        json["track"] = track;
        json["stars"] = stars;
        json["nRealTrackID"] = realTrackID;

        RequestJSON("/career/finishNew", json, callback);
    }

    public void CheatingDetected(Action<JsonResponse> callback)
    {
        RequestJSON("/cheater", null, callback);
    }

    /// <summary>
    /// Uses CurrentLoginType, whereas GetLoginJson uses NewLoggedInType. Without a Facebook or
    /// social login, it invokes the callback synchronously with a failed response and sends
    /// nothing.
    /// </summary>
    public void BindAccount(Action<JsonResponse> callback)
    {
        SimpleJson.JsonObject request = new SimpleJson.JsonObject();
        if (AccountHelper.CurrentLoginType == AccountHelper.LoginType.FACEBOOK)
        {
            request["facebook"] = global::Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
        }
        else if (AccountHelper.CurrentLoginType == AccountHelper.LoginType.SOCIAL)
        {
            request["social"] = GetSocialLocalUserId();
        }
        else
        {
            Debug.LogError("Cannot bind account because not logged in");
            callback(new JsonResponse("not logged in to social/facebook"));
            return;
        }

        RequestJSON("/bind", request, callback);
    }

    public static event Action<bool> OnNewLogin;
    public static event Action<SimpleJson.JsonObject> OnGetDomainList;
    /// <summary>
    /// Set to true by every fresh lookup in Instance.
    /// </summary>
    public static bool BFirstOpenGame { get; set; }

    public void GetActivityDatas(int activityId, Action<JsonResponse> callback)
    {
        U2.Debugger.LogFormatColor("yellow", "发送请求活动协议，活动ID为{0}", activityId);
        SimpleJson.JsonObject request = new SimpleJson.JsonObject();
        request["aid"] = activityId;
        RequestJSON("/data/activities", request, callback);
    }

    /// <summary>
    /// The current timestamp is sent as "eid" along with the activity id.
    /// </summary>
    public void GetActivityReward(int activityId, Action<JsonResponse> callback)
    {
        U2.Debugger.LogFormatColor("yellow", "发送领取活动奖励协议，活动ID为{0} 时间戳为{1}", activityId, TimeUtils.GetTimeStamp());
        SimpleJson.JsonObject request = new SimpleJson.JsonObject();
        request["aid"] = activityId;
        request["eid"] = TimeUtils.GetTimeStamp();
        RequestJSON("/data/receive", request, callback);
    }

    /// <summary>
    /// This overload just forwards to EconomyHelper.
    /// </summary>
    public void GetActivityReward(object[] parameters, Action<Backend.JsonResponse> callback)
    {
        EconomyHelper.GetActivityReward(parameters, callback);
    }
    /// <summary>
    /// HandleResponse always builds a response, so OnGetDomainList fires even for failures, with an
    /// empty object when the reply did not parse.
    /// </summary>
    public void GetDomainParse()
    {
        RequestJSON("/dns/"+(int)DomainName.LOCAL, null, jsonResponse =>
         {
             if (jsonResponse != null && OnGetDomainList != null)
                 OnGetDomainList(jsonResponse.json);
         });
    }


    /// <summary>
    /// Result passed to request callbacks: success only when "status" equals "ok", with an empty
    /// json object in place of null.
    /// </summary>
    public class JsonResponse
    {
        public bool success = false;
        public bool connectionError = false;
        public int httpstatus = 0;
        public int errorCode = 0;
        public SimpleJson.JsonObject json = new SimpleJson.JsonObject();
        public string message = string.Empty;

        /// <summary>
        /// For failures created locally: success and connectionError stay false and httpstatus
        /// stays 0.
        /// </summary>
        public JsonResponse(string errorMessage)
        {
            this.message = errorMessage;
        }

        /// <summary>
        /// A missing "status" key throws inside the try and leaves success false, while any message
        /// already read is kept.
        /// </summary>
        public JsonResponse(SimpleJson.JsonObject response, string url, int status = 200)
        {
            this.httpstatus = status;

            if (response != null)
            {
                this.json = response;

                try
                {
                    if (response.ContainsKey("message"))
                    {
                        this.message = response["message"].ToString();
                    }
                    this.success = response["status"].ToString() == "ok";

                    if (!this.success && response.ContainsKey("code"))
                    {
                        // A non-numeric code throws, which is caught and leaves success false.
                        this.errorCode = int.Parse(response["code"].ToString());
                    }
                }
                catch (Exception)
                {
                    this.success = false;
                }
            }
            else
            {
                // A null body means there was no parsable reply, so it is recorded as a connection
                // error.
                this.json = new SimpleJson.JsonObject();
                this.success = false;
                this.connectionError = true;
            }
        }

        public override string ToString()
        {
            return json != null ? json.ToString() : "null";
        }
    }

    /// <summary>
    /// version is set only by Load when a cloud save exists; data stays null whenever the caller
    /// should keep its current data.
    /// </summary>
    public class LoadResult
    {
        public bool success;
        public int version;
        public byte[] data;
    }

    /// <summary>
    /// An explicit id takes precedence over Social.localUser.id.
    /// </summary>
    public static string GetSocialLocalUserId(string id = null)
    {
        return id != null ? id : Social.localUser.id;
    }
}
