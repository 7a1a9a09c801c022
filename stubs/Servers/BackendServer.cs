// Stands in for the game's HTTP backend (the API server behind Backend.ServerUrl, and the analytics
// endpoint VallaNex.Analytics posts to): its transport, request signing and routing. The answers
// come from state kept in memory (BackendPlayers, BackendEconomy, BackendScores, BackendRooms).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Servers
{
    /// <summary>
    /// The game's backend on 127.0.0.1. Every request carries the client's "login" header; its
    /// hash and, with a body, its request_hash are checked, and apart from the paths the client
    /// calls before it holds a token, the token must be the one the account's latest /login gave
    /// (else ACCOUNT_IN_USE). Bodies may be gzipped; multipart forms carry a "json" field and files.
    /// Answers are JSON {status:"ok"|"error", message, ...} except the save blobs.
    /// </summary>
    public static partial class BackendServer
    {
        /// <summary>
        /// The salt both sides add to the hashes: the client's requestSalt, empty in this build.
        /// </summary>
        const string Salt = "";

        /// <summary>
        /// The key the analytics uploader adds to its hash.
        /// </summary>
        const string AnalyticsKey = "YOUR_ANALYTICS_HASH_KEY";

        /// <summary>
        /// Paths answered without a token, as the client sends them before login.
        /// </summary>
        static readonly string[] OpenPaths = { "/login", "/news", "/get/accounts", "/bind", "/status/check", "/load/shared", "/highscores/list", "/room/getregion" };

        static readonly object gate = new object();
        static HttpListener listener;
        static string baseUrl;
        static JsonObject notice;
        static int notices;

        /// <summary>
        /// While set, the server is down for maintenance: /login answers "inactive" and
        /// /status/check a server_status of 0.
        /// </summary>
        public static bool Maintenance { get; set; }

        /// <summary>
        /// Puts up a notice, the announcement /news hands out; each one gets a new id.
        /// </summary>
        public static void Announce(string content)
        {
            lock (gate)
            {
                notice = new JsonObject { ["id"] = "notice" + ++notices, ["content"] = content };
            }
        }

        /// <summary>
        /// The request as the routes see it.
        /// </summary>
        sealed class Call
        {
            public string Path;
            public NameValueCollection Query;
            public JsonObject Json = new JsonObject();
            public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            public JsonObject Login;
            public Account Player;
        }

        /// <summary>
        /// Starts the server with a fresh state on a free port and returns its base URL, the value
        /// for Backend.ServerUrl (and, with "/event", for Analytics.ServerUrl). The cars and tracks
        /// are the game's content names the server prices and picks daily challenges from; shared
        /// is the game's shared settings as the editor uploads them to /save/shared, held from the
        /// start.
        /// </summary>
        public static string Start(string[] cars = null, string[] tracks = null, byte[] shared = null)
        {
            Stop();
            lock (gate)
            {
                Reset(cars ?? new string[0], tracks ?? new string[0]);
                sharedSave = shared;
            }
            int port = Loopback.FreePort();
            baseUrl = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            _ = Connections.AcceptAll(listener.GetContextAsync, context => Task.Run(() => Answer(context)));
            return baseUrl;
        }

        public static void Stop()
        {
            listener?.Close();
            listener = null;
        }

        static void Answer(HttpListenerContext context)
        {
            object reply;
            try
            {
                Call call = Read(context.Request, out byte[] body);
                lock (gate)
                {
                    reply = Route(call, context.Request.Headers["login"], body);
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is System.Text.Json.JsonException || e is InvalidDataException)
            {
                reply = Error("BAD_REQUEST");
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                reply = Error("SERVER_ERROR " + e.GetType().Name);
            }
            byte[] bytes = reply as byte[] ?? Encoding.UTF8.GetBytes(reply.ToString());
            context.Response.ContentType = reply is byte[] ? "application/octet-stream" : "application/json";
            try
            {
                context.Response.OutputStream.Write(bytes);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                // The client went away.
            }
        }

        /// <summary>
        /// Reads path, query and body (gunzipped), and the body's JSON or multipart fields.
        /// </summary>
        static Call Read(HttpListenerRequest request, out byte[] body)
        {
            var call = new Call { Path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimEnd('/'), Query = request.QueryString };
            var buffer = new MemoryStream();
            request.InputStream.CopyTo(buffer);
            body = buffer.ToArray();
            if (request.Headers["Content-Encoding"] == "gzip")
            {
                using (var gzip = new GZipStream(new MemoryStream(body), CompressionMode.Decompress))
                {
                    buffer = new MemoryStream();
                    gzip.CopyTo(buffer);
                    body = buffer.ToArray();
                }
            }
            string type = request.ContentType ?? string.Empty;
            if (type.StartsWith("multipart/form-data"))
            {
                string boundary = type.Substring(type.IndexOf("boundary=") + 9).Trim('"');
                foreach (var (name, isFile, value) in Multipart(body, boundary))
                {
                    if (isFile)
                    {
                        call.Files[name] = value;
                    }
                    else if (name == "json")
                    {
                        call.Json = JsonNode.Parse(value) as JsonObject ?? call.Json;
                    }
                }
            }
            else if (body.Length > 0)
            {
                call.Json = JsonNode.Parse(body) as JsonObject ?? call.Json;
            }
            return call;
        }

        /// <summary>
        /// The parts of a multipart body: name, whether it is a file, and its bytes.
        /// </summary>
        static IEnumerable<(string, bool, byte[])> Multipart(byte[] body, string boundary)
        {
            byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
            int at = body.AsSpan().IndexOf(marker);
            while (at >= 0)
            {
                int start = at + marker.Length;
                int next = body.AsSpan(start).IndexOf(marker);
                if (next < 0)
                {
                    yield break;
                }
                byte[] part = body.AsSpan(start + 2, next - 4).ToArray();
                int split = part.AsSpan().IndexOf("\r\n\r\n"u8);
                string head = Encoding.UTF8.GetString(part, 0, split);
                string name = head.Split("name=\"")[1].Split('"')[0];
                yield return (name, head.Contains("filename="), part.AsSpan(split + 4).ToArray());
                at = start + next;
            }
        }

        static object Route(Call call, string loginHeader, byte[] body)
        {
            if (call.Path == "/event")
            {
                return AnalyticsEvent(call);
            }
            call.Login = loginHeader == null ? null : JsonNode.Parse(loginHeader) as JsonObject;
            if (call.Login == null)
            {
                return Error("NO_LOGIN");
            }
            string identity = Str(call.Login, "facebook") ?? Str(call.Login, "social") ?? Str(call.Login, "device");
            string hash = Md5(identity + Str(call.Login, "platform") + Str(call.Login, "timestamp") + Str(call.Login, "version") + Salt);
            if (hash != Str(call.Login, "hash"))
            {
                return Error("INVALID_HASH");
            }
            if (body.Length > 0 && Md5(Encoding.UTF8.GetString(body) + Salt) != Str(call.Login, "request_hash"))
            {
                return Error("INVALID_REQUEST_HASH");
            }
            call.Player = FindAccount(call.Login);
            if (call.Path == "/login")
            {
                return Maintenance ? new JsonObject { ["status"] = "error", ["message"] = "MAINTENANCE", ["inactive"] = true } : Login(call);
            }
            if (!OpenPaths.Any(p => call.Path.StartsWith(p)))
            {
                if (call.Player == null || call.Player.Token == null)
                {
                    return Error("NOT_LOGGED_IN");
                }
                if (call.Player.Token != Str(call.Login, "token"))
                {
                    return Error("ACCOUNT_IN_USE");
                }
                if (call.Player.Banned)
                {
                    return new JsonObject { ["status"] = "error", ["message"] = "You are banned", ["id"] = call.Player.Id, ["name"] = call.Player.Username };
                }
            }
            foreach (var (prefix, route) in Routes)
            {
                if (call.Path == prefix || call.Path.StartsWith(prefix + "/"))
                {
                    return route(call, call.Path.Length > prefix.Length ? call.Path.Substring(prefix.Length + 1).Split('/') : new string[0]);
                }
            }
            return Error("UNKNOWN_PATH");
        }

        /// <summary>
        /// Every path, longest first where one starts another; a route gets the path's segments
        /// after its own.
        /// </summary>
        static readonly (string, Func<Call, string[], object>)[] Routes =
        {
            ("/save/shared", (c, a) => SaveShared(c)),
            ("/save", (c, a) => SaveGame(c)),
            ("/load/shared", (c, a) => sharedSave ?? new byte[0]),
            ("/load/binary", (c, a) => c.Player.Save ?? new byte[0]),
            ("/load", (c, a) => LoadGame(c)),
            ("/profile/update", (c, a) => UpdateProfile(c)),
            ("/profile", (c, a) => GetProfile(a)),
            ("/friends/update", (c, a) => UpdateFriends(c)),
            ("/friends", (c, a) => Friends(c)),
            ("/friend/list", (c, a) => FriendList(c)),
            ("/friend/searchByName", (c, a) => SearchByName(c)),
            ("/friend/search", (c, a) => SearchFriends(c)),
            ("/friend/recommended", (c, a) => Recommended(c)),
            ("/friend/inviteList", (c, a) => Invites(c)),
            ("/friend/inviteClear", (c, a) => ClearInvites(c)),
            ("/friend/userInfo", (c, a) => UserInfo(a)),
            ("/room/recentlyPlayer/list", (c, a) => RecentPlayers(c)),
            ("/room/clan/list", (c, a) => ClanList(c)),
            ("/clan", (c, a) => Clan(c)),
            ("/complaints", (c, a) => Complain(c)),
            ("/bind", (c, a) => Bind(c)),
            ("/get/accounts", (c, a) => Accounts(c)),
            ("/cheater", (c, a) => Cheater(c)),
            ("/news", (c, a) => Ok(new JsonObject { ["notice"] = notice?.DeepClone() })),
            ("/checkVersion", (c, a) => CheckVersion(c)),
            ("/status/check", (c, a) => Ok(new JsonObject { ["server_status"] = Maintenance ? 0 : 1 })),
            ("/dns", (c, a) => Domains()),
            ("/messages/clear", (c, a) => ClearMessages(c)),
            ("/economy/purchaseNew", (c, a) => Purchase(c)),
            ("/career/finishNew", (c, a) => FinishCareer(c)),
            ("/data/syncCareerLevelInfo", (c, a) => SyncCareer(c)),
            ("/data/activities", (c, a) => Activity(c)),
            ("/data/receive", (c, a) => ClaimActivity(c)),
            ("/data/raceLog", (c, a) => Ok()),
            ("/challenge/daily", (c, a) => DailyChallenge(c)),
            ("/game/end", (c, a) => EndGame(c)),
            ("/highscores/post", (c, a) => PostScore(c, a)),
            ("/highscores/list/friends", (c, a) => FriendScores(c, a)),
            ("/highscores/list", (c, a) => ListScores(a)),
            ("/highscores/metadata", (c, a) => ScoreMetadata(a)),
            ("/highscores/ghost", (c, a) => Ghost(a)),
            ("/highscores/show", (c, a) => ShowScore(a)),
            ("/rank/list", (c, a) => RankList(c, a)),
            ("/matchmaking/state", (c, a) => MatchState(c)),
            ("/matchmaking/cancel", (c, a) => CancelMatch(c)),
            ("/matchmaking", (c, a) => Matchmaking(c)),
            ("/room/getregion", (c, a) => Ok(new JsonObject { ["regions"] = new JsonArray(Region) })),
            ("/room/list", (c, a) => RoomList(c)),
            ("/room/create", (c, a) => CreateRoom(c)),
            ("/room/join", (c, a) => JoinRoom(c)),
            ("/room/rand", (c, a) => RandomRoom(c)),
            ("/room/leave", (c, a) => LeaveRoom(c)),
            ("/room/prepare", (c, a) => Prepare(c)),
            ("/room/change", (c, a) => ChangeRoom(c)),
            ("/room/start", (c, a) => StartRoom(c)),
            ("/room/state", (c, a) => RoomState(c)),
            ("/room/kick", (c, a) => Kick(c)),
        };

        /// <summary>
        /// The analytics upload: its hash covers the request without the hash, then the key.
        /// </summary>
        static object AnalyticsEvent(Call call)
        {
            string hash = Str(call.Json, "hash");
            call.Json.Remove("hash");
            if (hash != Md5(call.Json.ToJsonString() + AnalyticsKey) || !(call.Json["events"] is JsonArray))
            {
                return new JsonObject { ["status"] = "error", ["message"] = "INVALID_HASH" };
            }
            return new JsonObject { ["status"] = "success", ["server_ts"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        }

        /// <summary>
        /// The server's addresses by name.
        /// </summary>
        static object Domains()
        {
            return Ok(new JsonObject { ["domains"] = new JsonObject { ["api"] = baseUrl, ["race"] = RaceServer.Url, ["udp"] = RaceServer.UdpAddress } });
        }

        static JsonObject Ok(JsonObject fields = null)
        {
            var reply = new JsonObject { ["status"] = "ok" };
            foreach (var field in fields ?? new JsonObject())
            {
                reply[field.Key] = field.Value?.DeepClone();
            }
            return reply;
        }

        static JsonObject Error(string message)
        {
            return new JsonObject { ["status"] = "error", ["message"] = message };
        }

        static string Md5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// The value at key as text (numbers as written); null when missing or null.
        /// </summary>
        static string Str(JsonObject json, string key)
        {
            JsonNode node = json?[key];
            if (node == null)
            {
                return null;
            }
            return node.GetValueKind() == System.Text.Json.JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        static double Num(JsonObject json, string key, double fallback = 0)
        {
            string text = Str(json, key);
            return text != null && double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) ? value : fallback;
        }

        static int Int(JsonObject json, string key, int fallback = 0)
        {
            return (int)Num(json, key, fallback);
        }

        static int Int(string text, int fallback = 0)
        {
            return int.TryParse(text, out int value) ? value : fallback;
        }

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    /// <summary>
    /// Loopback ports for the servers.
    /// </summary>
    internal static class Loopback
    {
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
