// Stands in for the game's HTTP backend: its accounts, login, cloud saves, profiles, friends,
// clans, complaints and account binding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Servers
{
    public static partial class BackendServer
    {
        const int StartCoins = 1000;
        const int StartDiamonds = 20;

        /// <summary>
        /// Distinct players reporting someone before that player is banned.
        /// </summary>
        const int BanReports = 3;

        /// <summary>
        /// Keys of /profile/update that the server keeps for itself.
        /// </summary>
        static readonly string[] ServerKeys = { "id", "rank", "level", "xp", "clan", "device", "facebook", "social", "economy", "token" };

        /// <summary>
        /// A player: identities, session token, standing, wallet, save and social links.
        /// </summary>
        sealed class Account
        {
            public int Id;
            public string Device, Facebook, Social, Token, Username, Country = string.Empty, Clan;
            public int Rank, Xp, Coins = StartCoins, Diamonds = StartDiamonds;
            public byte[] Save;
            public int SaveVersion;
            public List<int> Career = new List<int>();
            public bool CareerOnline, Cheater;
            public JsonObject Profile = new JsonObject();
            public HashSet<int> Friends = new HashSet<int>(), Invites = new HashSet<int>(), Reporters = new HashSet<int>();
            public List<int> Recent = new List<int>();
            public HashSet<string> Owned = new HashSet<string>();
            public JsonArray Messages = new JsonArray();
            public Refill ChestBoost = new Refill(3, 4 * 3600), FreeDiamonds = new Refill(1, 3600), FreeDisconnects = new Refill(3, 24 * 3600);
            public long ChallengeDone = -1, SignInDay = -1, OfferDay = -1;
            public int SignIns;

            public bool Banned => Reporters.Count >= BanReports;
            public int Level => 1 + Xp / 1000;
        }

        static Dictionary<int, Account> accounts;
        static int nextAccount;
        static byte[] sharedSave;
        static string newestVersion;

        static void Reset(string[] cars, string[] tracks)
        {
            accounts = new Dictionary<int, Account>();
            nextAccount = 1000;
            sharedSave = null;
            notice = null;
            Maintenance = false;
            newestVersion = null;
            catalogueCars = cars;
            catalogueTracks = tracks;
            challengeTargets = new Dictionary<long, double>();
            scores = new List<Score>();
            nextScore = 1;
            rooms = new Dictionary<string, Room>();
            nextRoom = 1000;
            queue = new Dictionary<int, (Seat, string, long)>();
            matches = new Dictionary<string, Match>();
        }

        /// <summary>
        /// The account of the login header's identity: facebook, else social, else device.
        /// </summary>
        static Account FindAccount(JsonObject login)
        {
            string facebook = Str(login, "facebook"), social = Str(login, "social"), device = Str(login, "device");
            return accounts.Values.FirstOrDefault(a => facebook != null ? a.Facebook == facebook : social != null ? a.Social == social : device != null && a.Device == device);
        }

        /// <summary>
        /// Finds or makes the account and gives it a new token: the session key the client sent
        /// ("scene"), "~~", and a random part. Any older token stops working.
        /// </summary>
        static object Login(Call call)
        {
            Account a = call.Player;
            if (a == null)
            {
                a = new Account { Id = nextAccount++, Facebook = Str(call.Login, "facebook"), Social = Str(call.Login, "social") };
                a.Device = a.Facebook == null && a.Social == null ? Str(call.Login, "device") : null;
                a.Username = "Player" + a.Id;
                a.Messages.Add(new JsonObject { ["id"] = "welcome" + a.Id, ["type"] = "coins", ["amount"] = StartCoins, ["source"] = "welcome", ["message"] = "WELCOME" });
                accounts[a.Id] = a;
            }
            a.Token = Str(call.Login, "scene") + "~~" + RandomNumberGenerator.GetHexString(16, true);
            string version = Str(call.Login, "version");
            if (Newer(version, newestVersion))
            {
                newestVersion = version;
            }
            JsonObject player = PlayerJson(a);
            player["serverTime"] = Now;
            player["isOldVersion"] = Newer(newestVersion, version);
            player["forceUpdate"] = false;
            player["economy"] = Economy(a);
            return Ok(new JsonObject { ["token"] = a.Token, ["player"] = player });
        }

        static bool Newer(string version, string than)
        {
            return Version.TryParse(version, out Version a) && (!Version.TryParse(than, out Version b) || a > b);
        }

        static object CheckVersion(Call call)
        {
            return Ok(new JsonObject { ["update"] = Newer(newestVersion, Str(call.Login, "version")) ? newestVersion : string.Empty });
        }

        /// <summary>
        /// The player's own profile: the kept profile fields and the server's.
        /// </summary>
        static JsonObject PlayerJson(Account a)
        {
            var player = (JsonObject)a.Profile.DeepClone();
            player["id"] = a.Id;
            player["username"] = a.Username;
            player["rank"] = a.Rank;
            player["country"] = a.Country;
            player["level"] = a.Level;
            player["xp"] = a.Xp;
            player["clan"] = a.Clan;
            player["device"] = a.Device;
            player["facebook"] = a.Facebook;
            player["social"] = a.Social;
            return player;
        }

        /// <summary>
        /// What others see of a player.
        /// </summary>
        static JsonObject Summary(Account a)
        {
            return new JsonObject { ["id"] = a.Id, ["username"] = a.Username, ["rank"] = a.Rank, ["country"] = a.Country, ["level"] = a.Level, ["clan"] = a.Clan };
        }

        static JsonArray Summaries(IEnumerable<Account> players)
        {
            return new JsonArray(players.Select(p => (JsonNode)Summary(p)).ToArray());
        }

        /// <summary>
        /// One page of players by the query's offset and limit (20 by default).
        /// </summary>
        static JsonObject Page(Call call, string key, IEnumerable<Account> players)
        {
            var all = players.ToList();
            var page = all.Skip(Int(call.Query["offset"])).Take(Int(call.Query["limit"], 20));
            return Ok(new JsonObject { [key] = Summaries(page), ["total"] = all.Count });
        }

        static IEnumerable<Account> Others(Account a) => accounts.Values.Where(p => p != a);

        static object SaveGame(Call call)
        {
            if (!call.Files.TryGetValue("save", out byte[] save))
            {
                return Error("NO_SAVE");
            }
            call.Player.Save = save;
            call.Player.SaveVersion = Int(call.Json, "version");
            return Ok();
        }

        static object SaveShared(Call call)
        {
            if (!call.Files.TryGetValue("save", out byte[] save))
            {
                return Error("NO_SAVE");
            }
            sharedSave = save;
            return Ok();
        }

        /// <summary>
        /// Tells the save's version; the bytes come from /load/binary.
        /// </summary>
        static object LoadGame(Call call)
        {
            return call.Player.Save == null ? Ok() : Ok(new JsonObject { ["save"] = new JsonObject { ["version"] = call.Player.SaveVersion } });
        }

        static object UpdateProfile(Call call)
        {
            Account a = call.Player;
            foreach (var field in call.Json.Where(f => !ServerKeys.Contains(f.Key)).ToList())
            {
                if (field.Key == "username")
                {
                    a.Username = Str(call.Json, "username") ?? a.Username;
                }
                else if (field.Key == "country")
                {
                    a.Country = Str(call.Json, "country") ?? string.Empty;
                }
                else
                {
                    a.Profile[field.Key] = field.Value?.DeepClone();
                }
            }
            return Ok(new JsonObject { ["player"] = PlayerJson(a) });
        }

        /// <summary>
        /// A player by device id or by player id.
        /// </summary>
        static object GetProfile(string[] args)
        {
            string key = args.FirstOrDefault();
            Account a = accounts.Values.FirstOrDefault(p => p.Device == key || p.Id.ToString() == key);
            return a == null ? Error("NOT_FOUND") : Ok(new JsonObject { ["player"] = Summary(a) });
        }

        /// <summary>
        /// Adds as friends the players named anywhere in "friends" (by facebook, social or device
        /// id, or player id); each of them gets an invite unless they already count this player.
        /// </summary>
        static object UpdateFriends(Call call)
        {
            Account a = call.Player;
            var names = new HashSet<string>();
            void Collect(JsonNode node)
            {
                if (node is JsonObject o)
                {
                    foreach (var field in o)
                    {
                        Collect(field.Value);
                    }
                }
                else if (node is JsonArray list)
                {
                    foreach (JsonNode item in list)
                    {
                        Collect(item);
                    }
                }
                else if (node != null)
                {
                    names.Add(node.GetValueKind() == System.Text.Json.JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString());
                }
            }
            Collect(call.Json["friends"]);
            foreach (Account f in Others(a).Where(p => names.Contains(p.Facebook ?? "\0") || names.Contains(p.Social ?? "\0") || names.Contains(p.Device ?? "\0") || names.Contains(p.Id.ToString())))
            {
                a.Friends.Add(f.Id);
                if (!f.Friends.Contains(a.Id))
                {
                    f.Invites.Add(a.Id);
                }
            }
            return Ok(new JsonObject { ["count"] = a.Friends.Count });
        }

        static IEnumerable<Account> FriendsOf(Account a) => a.Friends.Select(id => accounts[id]);

        /// <summary>
        /// The player and friends by rank, highest first.
        /// </summary>
        static object Friends(Call call)
        {
            return Ok(new JsonObject { ["friends"] = Summaries(FriendsOf(call.Player).Append(call.Player).OrderByDescending(p => p.Rank)) });
        }

        static object FriendList(Call call)
        {
            return Page(call, "friends", FriendsOf(call.Player).OrderByDescending(p => p.Rank));
        }

        /// <summary>
        /// Players who are not friends yet, nearest to the given rank first, from the same country
        /// when sameloacation is set.
        /// </summary>
        static object SearchFriends(Call call)
        {
            Account a = call.Player;
            int rank = Int(call.Query["rank"], a.Rank);
            bool sameCountry = string.Equals(call.Query["sameloacation"], "true", StringComparison.OrdinalIgnoreCase);
            return Page(call, "players", Others(a).Where(p => !a.Friends.Contains(p.Id) && (!sameCountry || p.Country == a.Country)).OrderBy(p => Math.Abs(p.Rank - rank)));
        }

        static object SearchByName(Call call)
        {
            string name = Str(call.Json, "username") ?? string.Empty;
            return Page(call, "players", Others(call.Player).Where(p => p.Username.Contains(name, StringComparison.OrdinalIgnoreCase)));
        }

        static object Recommended(Call call)
        {
            Account a = call.Player;
            return Page(call, "players", Others(a).Where(p => !a.Friends.Contains(p.Id)).OrderBy(p => Math.Abs(p.Rank - a.Rank)));
        }

        /// <summary>
        /// Players who added this one as a friend, not yet added back.
        /// </summary>
        static object Invites(Call call)
        {
            Account a = call.Player;
            return Page(call, "players", a.Invites.Where(id => !a.Friends.Contains(id)).Select(id => accounts[id]));
        }

        static object ClearInvites(Call call)
        {
            call.Player.Invites.Clear();
            return Ok();
        }

        static object UserInfo(string[] args)
        {
            var ids = args.FirstOrDefault()?.Split(',') ?? new string[0];
            return Ok(new JsonObject { ["players"] = Summaries(accounts.Values.Where(p => ids.Contains(p.Id.ToString()))) });
        }

        /// <summary>
        /// Players met in matches and rooms, latest first.
        /// </summary>
        static object RecentPlayers(Call call)
        {
            return Page(call, "players", Enumerable.Reverse(call.Player.Recent).Distinct().Select(id => accounts[id]));
        }

        static object ClanList(Call call)
        {
            Account a = call.Player;
            return Page(call, "players", a.Clan == null ? new Account[0] : accounts.Values.Where(p => p.Clan == a.Clan).OrderByDescending(p => p.Rank));
        }

        /// <summary>
        /// action "create" (a free name), "join" (an existing clan) or "leave"; the answer holds
        /// the player's clan and its members.
        /// </summary>
        static object Clan(Call call)
        {
            Account a = call.Player;
            string name = Str(call.Json, "name");
            bool exists = accounts.Values.Any(p => p.Clan == name);
            switch (Str(call.Json, "action"))
            {
                case "create" when string.IsNullOrEmpty(name) || exists:
                    return Error("CLAN_EXISTS");
                case "join" when !exists:
                    return Error("NO_SUCH_CLAN");
                case "create":
                case "join":
                    a.Clan = name;
                    break;
                case "leave":
                    a.Clan = null;
                    break;
            }
            var clan = a.Clan == null ? null : new JsonObject { ["name"] = a.Clan, ["members"] = Summaries(accounts.Values.Where(p => p.Clan == a.Clan)) };
            return Ok(new JsonObject { ["clan"] = clan });
        }

        /// <summary>
        /// The players who have reported the player (for a test to see that a report came in).
        /// </summary>
        public static int[] ReportersOf(int player)
        {
            lock (gate)
            {
                return accounts.TryGetValue(player, out Account target) ? target.Reporters.ToArray() : new int[0];
            }
        }

        /// <summary>
        /// Each reported player gains the reporter; enough distinct reporters ban a player.
        /// </summary>
        static object Complain(Call call)
        {
            var players = call.Json["content"]?["players"] as JsonArray ?? new JsonArray();
            foreach (JsonObject reported in players.OfType<JsonObject>())
            {
                if (accounts.TryGetValue(Int(reported, "id"), out Account target) && target != call.Player)
                {
                    target.Reporters.Add(call.Player.Id);
                }
            }
            return Ok();
        }

        /// <summary>
        /// Links a facebook or social id to the device's account, unless another account has it.
        /// </summary>
        static object Bind(Call call)
        {
            Account a = call.Player;
            if (a == null)
            {
                return Error("NOT_LOGGED_IN");
            }
            string facebook = Str(call.Json, "facebook"), social = Str(call.Json, "social");
            if (accounts.Values.Any(p => p != a && (facebook != null && p.Facebook == facebook || social != null && p.Social == social)))
            {
                return Error("ALREADY_BOUND");
            }
            a.Facebook = facebook ?? a.Facebook;
            a.Social = social ?? a.Social;
            return Ok(new JsonObject { ["player"] = PlayerJson(a) });
        }

        /// <summary>
        /// The accounts of the given facebook and social ids and of the device.
        /// </summary>
        static object Accounts(Call call)
        {
            string facebook = Str(call.Json, "facebook"), social = Str(call.Json, "social");
            var found = accounts.Values.Where(p => p == call.Player || facebook != null && p.Facebook == facebook || social != null && p.Social == social);
            return Ok(new JsonObject { ["accounts"] = Summaries(found) });
        }

        /// <summary>
        /// The client reports itself; its race results no longer count.
        /// </summary>
        static object Cheater(Call call)
        {
            call.Player.Cheater = true;
            return Ok();
        }

        static object ClearMessages(Call call)
        {
            call.Player.Messages.Clear();
            return Ok();
        }
    }
}
