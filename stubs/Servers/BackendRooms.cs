// Stands in for the game's HTTP backend: custom race rooms, ranked matchmaking and race results.
// Started rooms and matches are handed to the race server (RaceServer) with their key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Servers
{
    public static partial class BackendServer
    {
        const string Region = "local";

        /// <summary>
        /// Seconds a lone player waits in matchmaking before racing bots.
        /// </summary>
        const int MatchWait = 5;
        const int MatchSize = 4;
        const int DisconnectPenalty = 30;

        static readonly int[] PlaceRanks = { 30, 20, 10, 0 };
        static readonly int[] PlaceCoins = { 500, 300, 200, 100 };

        /// <summary>
        /// A player's place in a room or match, with the car it races.
        /// </summary>
        sealed class Seat
        {
            public int Player;
            public string Car, Skin, Upgrades;
            public bool Ready;
        }

        sealed class Room
        {
            public string Id, Name, Password, Version, Map, Key;
            public int MaxPlayers, Laps, Master, State = 1;
            public List<Seat> Seats = new List<Seat>();
            public HashSet<int> Kicked = new HashSet<int>();
            public JsonArray Pos;
        }

        sealed class Match
        {
            public string Id, Key, Track;
            public List<Seat> Seats = new List<Seat>();
            public HashSet<int> Told = new HashSet<int>();
            public JsonArray Bots, Pos;
            public Dictionary<int, double> Results = new Dictionary<int, double>();
        }

        static Dictionary<string, Room> rooms;
        static int nextRoom;
        static Dictionary<int, (Seat seat, string version, long since)> queue;
        static Dictionary<string, Match> matches;

        static Seat SeatOf(Call call, JsonObject car)
        {
            return new Seat { Player = call.Player.Id, Car = Str(car, "car"), Skin = Str(car, "skin"), Upgrades = Str(car, "upgrades") };
        }

        /// <summary>
        /// The racers' player IDs in a random grid order.
        /// </summary>
        static JsonArray Shuffled(IEnumerable<int> ids)
        {
            int[] order = ids.ToArray();
            RandomNumberGenerator.Shuffle<int>(order);
            return new JsonArray(order.Select(i => (JsonNode)i).ToArray());
        }

        /// <summary>
        /// Everyone racing together now counts the others as recently met.
        /// </summary>
        static void Met(IEnumerable<Seat> seats)
        {
            foreach (Seat seat in seats)
            {
                accounts[seat.Player].Recent.AddRange(seats.Where(s => s != seat).Select(s => s.Player));
            }
        }

        static JsonObject RoomData(Room room)
        {
            var players = room.Seats.Select(s =>
            {
                JsonObject p = Summary(accounts[s.Player]);
                p["playerId"] = s.Player;
                p["car"] = s.Car;
                p["skin"] = s.Skin;
                p["upgrades"] = s.Upgrades;
                p["isMaster"] = s.Player == room.Master;
                p["isReady"] = s.Ready;
                return (JsonNode)p;
            });
            return new JsonObject
            {
                ["id"] = room.Id,
                ["roomName"] = room.Name,
                ["map"] = room.Map,
                ["laps"] = room.Laps,
                ["maxPlayer"] = room.MaxPlayers,
                ["locked"] = room.Password.Length > 0,
                ["state"] = room.State,
                ["master"] = room.Master,
                ["players"] = new JsonArray(players.ToArray()),
            };
        }

        /// <summary>
        /// successs 1 with the room; once started (state 3) also the race server, room id, key,
        /// starting places and UDP server.
        /// </summary>
        static JsonObject RoomReply(Room room)
        {
            JsonObject reply = Ok(new JsonObject { ["successs"] = 1, ["state"] = room.State, ["data"] = RoomData(room) });
            if (room.State == 3)
            {
                reply["server"] = RaceServer.Url;
                reply["roomid"] = room.Id;
                reply["key"] = room.Key;
                reply["pos"] = room.Pos.DeepClone();
                reply["udpServer"] = RaceServer.UdpAddress;
            }
            return reply;
        }

        /// <summary>
        /// successs 0 with the client's reason code: 1 kicked, 2 full, 3 started, 4 gone,
        /// 5 other version, 6 not allowed, 8 wrong password.
        /// </summary>
        static JsonObject RoomFail(int reason)
        {
            return Ok(new JsonObject { ["successs"] = 0, ["reason"] = reason });
        }

        static Room RoomOf(Call call) => rooms.GetValueOrDefault(Str(call.Json, "roomId") ?? string.Empty);

        static void LeaveRooms(Account a)
        {
            foreach (Room room in rooms.Values.Where(r => r.Seats.Any(s => s.Player == a.Id)).ToList())
            {
                room.Seats.RemoveAll(s => s.Player == a.Id);
                if (room.Seats.Count == 0)
                {
                    rooms.Remove(room.Id);
                }
                else if (room.Master == a.Id)
                {
                    room.Master = room.Seats[0].Player;
                }
            }
        }

        static object RoomList(Call call)
        {
            string region = Str(call.Json, "region");
            var list = rooms.Values.Where(r => r.State == 1 && r.Version == Str(call.Json, "version") && (string.IsNullOrEmpty(region) || region == Region))
                .Select(r => (JsonNode)new JsonObject { ["id"] = r.Id, ["roomName"] = r.Name, ["players"] = r.Seats.Count, ["maxPlayer"] = r.MaxPlayers, ["locked"] = r.Password.Length > 0, ["map"] = r.Map, ["laps"] = r.Laps });
            return Ok(new JsonObject { ["rooms"] = new JsonArray(list.ToArray()) });
        }

        /// <summary>
        /// A new room led by the caller, who leaves any other room.
        /// </summary>
        static object CreateRoom(Call call)
        {
            LeaveRooms(call.Player);
            var room = new Room
            {
                Id = (nextRoom++).ToString(),
                Name = Str(call.Json, "roomName") ?? call.Player.Username + "'s room",
                Password = Str(call.Json, "password") ?? string.Empty,
                Version = Str(call.Json, "version"),
                Map = Str(call.Json, "map") ?? string.Empty,
                MaxPlayers = Math.Clamp(Int(call.Json, "maxPlayer", 8), 2, 8),
                Laps = Math.Max(1, Int(call.Json, "turns", 3)),
                Master = call.Player.Id,
            };
            room.Seats.Add(SeatOf(call, call.Json));
            rooms[room.Id] = room;
            return RoomReply(room);
        }

        static object JoinRoom(Call call)
        {
            Room room = RoomOf(call);
            if (room == null)
            {
                return RoomFail(4);
            }
            if (room.Seats.Any(s => s.Player == call.Player.Id))
            {
                return RoomReply(room);
            }
            int reason = room.Version != Str(call.Json, "version") ? 5
                : room.Kicked.Contains(call.Player.Id) ? 1
                : room.State == 3 ? 3
                : room.Seats.Count >= room.MaxPlayers ? 2
                : room.Password != (Str(call.Json, "password") ?? string.Empty) ? 8
                : 0;
            if (reason != 0)
            {
                return RoomFail(reason);
            }
            LeaveRooms(call.Player);
            room.Seats.Add(SeatOf(call, call.Json));
            return RoomReply(room);
        }

        /// <summary>
        /// Joins the fullest open room of the version without a password, or makes one.
        /// </summary>
        static object RandomRoom(Call call)
        {
            Room room = rooms.Values.Where(r => r.State == 1 && r.Version == Str(call.Json, "version") && r.Password.Length == 0 && r.Seats.Count < r.MaxPlayers && !r.Kicked.Contains(call.Player.Id))
                .OrderByDescending(r => r.Seats.Count).FirstOrDefault();
            if (room == null)
            {
                return CreateRoom(call);
            }
            call.Json["roomId"] = room.Id;
            return JoinRoom(call);
        }

        static object LeaveRoom(Call call)
        {
            LeaveRooms(call.Player);
            return Ok(new JsonObject { ["successs"] = 1 });
        }

        static Seat SeatIn(Room room, Call call) => room?.Seats.Find(s => s.Player == call.Player.Id);

        static object Prepare(Call call)
        {
            Room room = RoomOf(call);
            Seat seat = SeatIn(room, call);
            if (seat == null)
            {
                return RoomFail(room == null ? 4 : 1);
            }
            seat.Ready = Int(call.Json, "state") == 1;
            return RoomReply(room);
        }

        /// <summary>
        /// Anyone changes their car; the leader also the map, size, laps and password.
        /// </summary>
        static object ChangeRoom(Call call)
        {
            Room room = RoomOf(call);
            Seat seat = SeatIn(room, call);
            if (seat == null)
            {
                return RoomFail(room == null ? 4 : 1);
            }
            Seat car = SeatOf(call, call.Json);
            (seat.Car, seat.Skin, seat.Upgrades) = (car.Car ?? seat.Car, car.Skin ?? seat.Skin, car.Upgrades ?? seat.Upgrades);
            if (room.Master == seat.Player && room.State == 1)
            {
                room.Map = Str(call.Json, "map") ?? room.Map;
                room.MaxPlayers = Math.Clamp(Int(call.Json, "maxPlayer", room.MaxPlayers), room.Seats.Count, 8);
                room.Laps = Math.Max(1, Int(call.Json, "turns", room.Laps));
                room.Password = Str(call.Json, "password") ?? room.Password;
            }
            return RoomReply(room);
        }

        /// <summary>
        /// The leader starts once every other player is ready: a key, starting places and a
        /// track for a random map, and the race server admits the room's players.
        /// </summary>
        static object StartRoom(Call call)
        {
            Room room = RoomOf(call);
            if (room == null)
            {
                return RoomFail(4);
            }
            if (room.State == 1)
            {
                if (room.Master != call.Player.Id || room.Seats.Any(s => s.Player != room.Master && !s.Ready))
                {
                    return RoomFail(6);
                }
                room.State = 3;
                room.Key = RandomNumberGenerator.GetHexString(16, true);
                room.Pos = Shuffled(room.Seats.Select(s => s.Player));
                if (room.Map.Length == 0 && catalogueTracks.Length > 0)
                {
                    room.Map = catalogueTracks[RandomNumberGenerator.GetInt32(catalogueTracks.Length)];
                }
                RaceServer.Admit(room.Id, room.Key, room.Seats.Select(s => s.Player));
                Met(room.Seats);
            }
            return RoomReply(room);
        }

        /// <summary>
        /// The room as it is; for a caller no longer in it, successs 0 with state 2 (kicked),
        /// 3 (started without them), 4 (gone) or 1.
        /// </summary>
        static object RoomState(Call call)
        {
            Room room = RoomOf(call);
            if (SeatIn(room, call) != null)
            {
                return RoomReply(room);
            }
            int state = room == null ? 4 : room.Kicked.Contains(call.Player.Id) ? 2 : room.State == 3 ? 3 : 1;
            return Ok(new JsonObject { ["successs"] = 0, ["state"] = state });
        }

        static object Kick(Call call)
        {
            Room room = RoomOf(call);
            int target = Int(call.Json, "playerId");
            if (room == null)
            {
                return RoomFail(4);
            }
            if (room.Master != call.Player.Id || target == call.Player.Id || room.State != 1)
            {
                return RoomFail(6);
            }
            room.Seats.RemoveAll(s => s.Player == target);
            room.Kicked.Add(target);
            return RoomReply(room);
        }

        static JsonObject MatchJson(Match m)
        {
            var players = m.Seats.Select(s =>
            {
                JsonObject p = Summary(accounts[s.Player]);
                p["car"] = s.Car;
                p["skin"] = s.Skin;
                p["upgrades"] = s.Upgrades;
                // The longest waiting player hosts the match: it drives the bots.
                p["isMaster"] = s == m.Seats[0];
                return (JsonNode)p;
            });
            return new JsonObject
            {
                ["state"] = "found",
                ["game_id"] = m.Id,
                ["server"] = RaceServer.Url,
                ["udpServer"] = RaceServer.UdpAddress,
                ["key"] = m.Key,
                ["track"] = m.Track,
                ["pos"] = m.Pos.DeepClone(),
                ["players"] = new JsonArray(players.ToArray()),
                ["bots"] = m.Bots.DeepClone(),
            };
        }

        /// <summary>
        /// Queues the caller (playerInfo: car, skin, upgrades) and answers match.state
        /// "searching" until a match is made: with the others waiting on the same version, or,
        /// after MatchWait seconds alone, with bots (id, username, rank, car, difficulty) filling
        /// it. Each player is told of its match once.
        /// </summary>
        static object Matchmaking(Call call)
        {
            Account a = call.Player;
            Match told = matches.Values.FirstOrDefault(m => m.Seats.Any(s => s.Player == a.Id) && !m.Told.Contains(a.Id));
            if (told == null)
            {
                string version = Str(call.Json, "version");
                long since = queue.TryGetValue(a.Id, out var waiting) && waiting.version == version ? waiting.since : Now;
                queue[a.Id] = (SeatOf(call, call.Json["playerInfo"] as JsonObject), version, since);
                var group = queue.Where(q => q.Value.version == version).OrderBy(q => q.Value.since).Take(MatchSize).ToList();
                if (group.Count < 2 && Now - since < MatchWait)
                {
                    return Ok(new JsonObject { ["match"] = new JsonObject { ["state"] = "searching" } });
                }
                told = new Match { Id = Guid.NewGuid().ToString("N"), Key = RandomNumberGenerator.GetHexString(16, true) };
                told.Track = catalogueTracks.Length > 0 ? catalogueTracks[RandomNumberGenerator.GetInt32(catalogueTracks.Length)] : string.Empty;
                told.Seats.AddRange(group.Select(q => q.Value.seat));
                var bots = Enumerable.Range(1, MatchSize - told.Seats.Count).Select(i => (JsonNode)new JsonObject
                {
                    ["id"] = -10 * i,
                    ["username"] = "Bot " + i,
                    ["rank"] = Math.Max(0, a.Rank + RandomNumberGenerator.GetInt32(-50, 51)),
                    ["car"] = catalogueCars.Length > 0 ? catalogueCars[RandomNumberGenerator.GetInt32(catalogueCars.Length)] : null,
                    ["difficulty"] = Math.Round(0.5 + RandomNumberGenerator.GetInt32(51) / 100.0, 2),
                });
                told.Bots = new JsonArray(bots.ToArray());
                told.Pos = Shuffled(told.Seats.Select(s => s.Player).Concat(told.Bots.Select(b => (int)b["id"])));
                group.ForEach(q => queue.Remove(q.Key));
                matches[told.Id] = told;
                RaceServer.Admit(told.Id, told.Key, told.Seats.Select(s => s.Player));
                Met(told.Seats);
            }
            told.Told.Add(a.Id);
            return Ok(new JsonObject { ["match"] = MatchJson(told) });
        }

        static object MatchState(Call call)
        {
            Match m = matches.GetValueOrDefault(Str(call.Json, "game_id") ?? string.Empty);
            if (m == null || m.Seats.All(s => s.Player != call.Player.Id))
            {
                return Error("NO_GAME");
            }
            return Ok();
        }

        static object CancelMatch(Call call)
        {
            queue.Remove(call.Player.Id);
            return Ok();
        }

        /// <summary>
        /// A finish time places the player among the times known for the match (players and
        /// the bots' bot_times) and pays rank and coins by place, doubled when a chest boost is
        /// left. No time (score -1, a race left) uses a free disconnect, else costs rank.
        /// </summary>
        static object EndGame(Call call)
        {
            Account a = call.Player;
            Match m = matches.GetValueOrDefault(Str(call.Json, "game_id") ?? string.Empty);
            if (a.Cheater)
            {
                return Error("you are cheat");
            }
            if (m == null || m.Seats.All(s => s.Player != a.Id) || m.Results.ContainsKey(a.Id))
            {
                return Error("NO_GAME");
            }
            double time = Num(call.Json, "score", -1);
            m.Results[a.Id] = time;
            if (time <= 0)
            {
                int lost = a.FreeDisconnects.Take(Now) ? 0 : Math.Min(a.Rank, DisconnectPenalty);
                a.Rank -= lost;
                return WithEconomy(a, new JsonObject { ["placement"] = 0, ["rankChange"] = -lost, ["coins"] = 0, ["rank"] = a.Rank });
            }
            var botTimes = (call.Json["bot_times"] as JsonObject ?? new JsonObject()).Select(b => Num((JsonObject)call.Json["bot_times"], b.Key, -1));
            int place = 1 + m.Results.Values.Concat(botTimes).Count(t => t > 0 && t < time);
            int rankChange = place <= PlaceRanks.Length ? PlaceRanks[place - 1] : -10;
            int coins = place <= PlaceCoins.Length ? PlaceCoins[place - 1] : 50;
            bool boosted = a.ChestBoost.Take(Now);
            coins *= boosted ? 2 : 1;
            a.Rank = Math.Max(0, a.Rank + rankChange);
            a.Coins += coins;
            a.Xp += 100;
            return WithEconomy(a, new JsonObject { ["placement"] = place, ["rankChange"] = rankChange, ["coins"] = coins, ["boosted"] = boosted, ["rank"] = a.Rank });
        }
    }
}
