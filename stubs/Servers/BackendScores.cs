// Stands in for the game's HTTP backend: leaderboards of race times, player rankings and the race
// log.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Servers
{
    public static partial class BackendServer
    {
        /// <summary>
        /// A player's best time on a leaderboard with one filter (the car).
        /// </summary>
        sealed class Score
        {
            public int Id, Player;
            public string Board, Filter;
            public double Time;
            public JsonNode Metadata;
        }

        static List<Score> scores;
        static int nextScore;

        /// <summary>
        /// Keeps the time when it beats the player's best for the board and filter; answers the
        /// score's id, its place on the board and whether it is a new best. A cheater's times do
        /// not count.
        /// </summary>
        static object PostScore(Call call, string[] args)
        {
            if (call.Player.Cheater)
            {
                return Error("you are cheat");
            }
            string board = args.FirstOrDefault();
            double time = Num(call.Json, "score");
            string filter = Str(call.Json, "filter") ?? string.Empty;
            if (board == null || time <= 0)
            {
                return Error("BAD_SCORE");
            }
            Score best = scores.Find(s => s.Board == board && s.Player == call.Player.Id && s.Filter == filter);
            bool better = best == null || time < best.Time;
            if (better)
            {
                scores.Remove(best);
                best = new Score { Id = nextScore++, Player = call.Player.Id, Board = board, Filter = filter, Time = time, Metadata = call.Json["metadata"]?.DeepClone() };
                scores.Add(best);
            }
            int place = 1 + scores.Count(s => s.Board == board && s.Time < best.Time);
            return Ok(new JsonObject { ["id"] = best.Id, ["rank"] = place, ["best"] = better });
        }

        static JsonObject ScoreJson(Score s)
        {
            return new JsonObject { ["id"] = s.Id, ["score"] = s.Time, ["filter"] = s.Filter, ["player"] = Summary(accounts[s.Player]) };
        }

        static JsonArray ScoreList(IEnumerable<Score> list)
        {
            return new JsonArray(list.OrderBy(s => s.Time).Select(s => (JsonNode)ScoreJson(s)).ToArray());
        }

        /// <summary>
        /// "from-to", 1-based and inclusive; the top hundred when it does not parse.
        /// </summary>
        static (int, int) Range(string range)
        {
            string[] ends = (range ?? string.Empty).Split('-');
            return ends.Length == 2 && int.TryParse(ends[0], out int from) && int.TryParse(ends[1], out int to) && from >= 1 && to >= from ? (from, to) : (1, 100);
        }

        /// <summary>
        /// args: board, "country-filter" (country ALL for every country, an empty filter for
        /// every car), range.
        /// </summary>
        static object ListScores(string[] args)
        {
            if (args.Length < 3)
            {
                return Error("BAD_REQUEST");
            }
            int dash = args[1].IndexOf('-');
            string country = dash < 0 ? args[1] : args[1].Substring(0, dash);
            string filter = dash < 0 ? string.Empty : args[1].Substring(dash + 1);
            var (from, to) = Range(args[2]);
            var list = scores.Where(s => s.Board == args[0] && (filter.Length == 0 || s.Filter == filter) && (country == "ALL" || accounts[s.Player].Country == country)).OrderBy(s => s.Time);
            return Ok(new JsonObject { ["scores"] = ScoreList(list.Skip(from - 1).Take(to - from + 1)) });
        }

        /// <summary>
        /// The best time of the player and each friend on the board.
        /// </summary>
        static object FriendScores(Call call, string[] args)
        {
            Account a = call.Player;
            var list = scores.Where(s => s.Board == args.FirstOrDefault() && (s.Player == a.Id || a.Friends.Contains(s.Player)))
                .GroupBy(s => s.Player).Select(g => g.OrderBy(s => s.Time).First());
            return Ok(new JsonObject { ["scores"] = ScoreList(list) });
        }

        static object ScoreMetadata(string[] args)
        {
            Score s = scores.Find(x => x.Id.ToString() == args.FirstOrDefault());
            return s == null ? Error("NOT_FOUND") : Ok(new JsonObject { ["metadata"] = s.Metadata?.DeepClone() });
        }

        /// <summary>
        /// The board's best time with the car, with its metadata (the ghost).
        /// </summary>
        static object Ghost(string[] args)
        {
            Score s = scores.Where(x => args.Length == 2 && x.Board == args[0] && x.Filter == args[1]).OrderBy(x => x.Time).FirstOrDefault();
            if (s == null)
            {
                return Error("NOT_FOUND");
            }
            JsonObject score = ScoreJson(s);
            score["metadata"] = s.Metadata?.DeepClone();
            return Ok(new JsonObject { ["score"] = score });
        }

        /// <summary>
        /// A player's best time on the board and its place.
        /// </summary>
        static object ShowScore(string[] args)
        {
            Score s = scores.Where(x => args.Length == 2 && x.Board == args[0] && x.Player.ToString() == args[1]).OrderBy(x => x.Time).FirstOrDefault();
            return s == null ? Error("NOT_FOUND") : Ok(new JsonObject { ["score"] = ScoreJson(s), ["rank"] = 1 + scores.Count(x => x.Board == s.Board && x.Time < s.Time) });
        }

        /// <summary>
        /// args: range, country (ALL for all) and an optional "true" (legendary trophies, the
        /// trophies past the top league's floor, which order players as their rank does). Players
        /// by rank, highest first, each with its place.
        /// </summary>
        static object RankList(Call call, string[] args)
        {
            var (from, to) = Range(args.FirstOrDefault());
            string country = args.Length > 1 ? args[1] : "ALL";
            var ranked = accounts.Values.Where(p => country == "ALL" || p.Country == country).OrderByDescending(p => p.Rank);
            var list = ranked.Skip(from - 1).Take(to - from + 1).Select((p, i) =>
            {
                JsonObject entry = Summary(p);
                entry["position"] = from + i;
                return (JsonNode)entry;
            });
            return Ok(new JsonObject { ["ranks"] = new JsonArray(list.ToArray()) });
        }
    }
}
