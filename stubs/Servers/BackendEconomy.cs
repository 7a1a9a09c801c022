// Stands in for the game's HTTP backend: the economy (wallet, refilling counts, price book,
// purchases), career stars, the daily challenge and the sign-in and special offer activities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Servers
{
    public static partial class BackendServer
    {
        const int StarCoins = 100;
        const int ChallengeCoins = 500;
        const int FreeDiamondsGift = 5;
        const int ChallengeLaps = 3;

        /// <summary>
        /// The sign-in and special offer activities' ids, their ActivityType values; other
        /// activities are closed.
        /// </summary>
        const int SignInActivity = 2;
        const int OfferActivity = 3;

        /// <summary>
        /// The special offer's pack and its store product, on offer once a day; the pack gives
        /// part 0 of each catalogue car, or OfferPartCoins for a part owned already.
        /// </summary>
        const int OfferPack = 1;
        const string OfferProduct = "special_offer_1";
        const int OfferPartCoins = 100;

        static string[] catalogueCars;
        static string[] catalogueTracks;

        /// <summary>
        /// Each day's challenge target time, fixed on the day's first request.
        /// </summary>
        static Dictionary<long, double> challengeTargets;

        /// <summary>
        /// A count that gains one every interval seconds up to its maximum, sent as
        /// {value, max, interval, next}, next being the seconds to the next gain.
        /// </summary>
        sealed class Refill
        {
            int value;
            long since;
            readonly int max;
            readonly int interval;

            public Refill(int max, int interval)
            {
                value = this.max = max;
                this.interval = interval;
            }

            void Settle(long now)
            {
                if (value >= max)
                {
                    since = now;
                    return;
                }
                int gained = (int)Math.Min(max - value, (now - since) / interval);
                value += gained;
                since = value >= max ? now : since + gained * interval;
            }

            public JsonObject Json(long now)
            {
                Settle(now);
                return new JsonObject { ["value"] = value, ["max"] = max, ["interval"] = interval, ["next"] = value >= max ? 0 : since + interval - now };
            }

            public bool Take(long now)
            {
                Settle(now);
                if (value <= 0)
                {
                    return false;
                }
                value--;
                return true;
            }
        }

        /// <summary>
        /// The wallet and everything the client reads from "economy"; per car, its prices and the
        /// player's parts (all five of the catalogue's first car, every player's from the start)
        /// and skins.
        /// </summary>
        static JsonObject Economy(Account a)
        {
            var cars = new JsonObject();
            for (int i = 0; i < catalogueCars.Length; i++)
            {
                // Dearer upgrades for cars further down the catalogue, one price per upgrade type.
                var prices = new JsonArray(Enumerable.Repeat(200 * (i + 1), 5).Select(p => (JsonNode)p).ToArray());
                var parts = Enumerable.Range(0, 5).Where(p => i == 0 || a.Owned.Contains("unlock:" + catalogueCars[i] + ":" + p));
                string skin = "skin:" + catalogueCars[i] + ":";
                var skins = a.Owned.Where(o => o.StartsWith(skin)).Select(o => (JsonNode)o.Substring(skin.Length));
                cars[catalogueCars[i]] = new JsonObject { ["upgradePrices"] = prices, ["skinPrices"] = new JsonObject(), ["parts"] = new JsonArray(parts.Select(p => (JsonNode)p).ToArray()), ["skins"] = new JsonArray(skins.ToArray()) };
            }
            return new JsonObject
            {
                ["coins"] = a.Coins,
                ["diamonds"] = a.Diamonds,
                ["level"] = a.Level,
                ["xp"] = a.Xp,
                ["chestBoost"] = a.ChestBoost.Json(Now),
                ["freeDiamonds"] = a.FreeDiamonds.Json(Now),
                ["freeDisconnects"] = a.FreeDisconnects.Json(Now),
                ["cars"] = cars,
                ["careerLevelInfo"] = new JsonArray(a.Career.Select(s => (JsonNode)s).ToArray()),
                ["isOnline"] = a.CareerOnline,
                ["messages"] = a.Messages.DeepClone(),
                ["chests"] = new JsonArray(),
            };
        }

        static JsonObject WithEconomy(Account a, JsonObject fields = null)
        {
            JsonObject reply = Ok(fields);
            reply["economy"] = Economy(a);
            return reply;
        }

        /// <summary>
        /// type "unlock" (car, part, xp), "skin" (car, skin) or "upgrade" (car, upgrade) takes "price"
        /// in "currency" (coins or diamonds) when the wallet holds it, a part or skin once only;
        /// "dailyChallenge" (time) pays the day's reward for a time within the target, once;
        /// "freeDiamonds" turns one free-diamond count into diamonds.
        /// </summary>
        static object Purchase(Call call)
        {
            Account a = call.Player;
            if (Str(call.Json, "productId") != null)
            {
                return StorePurchase(a, Str(call.Json, "productId"), Str(call.Json, "receipt"));
            }
            string type = Str(call.Json, "type");
            switch (type)
            {
                case "unlock":
                case "skin":
                case "upgrade":
                    string item = type + ":" + Str(call.Json, "car") + ":" + Str(call.Json, type == "unlock" ? "part" : type);
                    int price = Int(call.Json, "price", -1);
                    bool diamonds = Str(call.Json, "currency") == "diamonds";
                    if (price < 0)
                    {
                        return Error("BAD_PRICE");
                    }
                    if (type != "upgrade" && a.Owned.Contains(item))
                    {
                        return Error("ALREADY_OWNED");
                    }
                    if ((diamonds ? a.Diamonds : a.Coins) < price)
                    {
                        return Error(diamonds ? "NOT_ENOUGH_DIAMONDS" : "NOT_ENOUGH_COINS");
                    }
                    a.Diamonds -= diamonds ? price : 0;
                    a.Coins -= diamonds ? 0 : price;
                    a.Owned.Add(item);
                    // A part gives the experience the request names.
                    a.Xp += type == "unlock" ? Int(call.Json, "xp") : 0;
                    return WithEconomy(a);
                case "dailyChallenge":
                    long day = Now / 86400;
                    if (a.ChallengeDone == day)
                    {
                        return Error("ALREADY_COMPLETED");
                    }
                    if (!challengeTargets.TryGetValue(day, out double target) || Num(call.Json, "time", double.MaxValue) > target)
                    {
                        return Error("NOT_COMPLETED");
                    }
                    a.ChallengeDone = day;
                    a.Coins += ChallengeCoins;
                    return WithEconomy(a, new JsonObject { ["coins"] = ChallengeCoins });
                case "freeDiamonds":
                    if (!a.FreeDiamonds.Take(Now))
                    {
                        return Error("NONE_LEFT");
                    }
                    a.Diamonds += FreeDiamondsGift;
                    return WithEconomy(a, new JsonObject { ["diamonds"] = FreeDiamondsGift });
            }
            return Error("UNKNOWN_TYPE");
        }

        /// <summary>
        /// A store product paid in the store, its receipt the proof: the product is the player's.
        /// The special offer's product pays its pack while on offer ("actdata" status 1 with the
        /// pack's parts as reward "box"), else status 0.
        /// </summary>
        static object StorePurchase(Account a, string product, string receipt)
        {
            if (string.IsNullOrEmpty(receipt))
            {
                return Error("INVALID_RECEIPT");
            }
            a.Owned.Add("product:" + product);
            // A car's own product (its name, or its name and an event's, such as "ae86_football")
            // gives the car whole: its five parts.
            string whole = catalogueCars.FirstOrDefault(car => product.Split('_')[0].Equals(car, StringComparison.OrdinalIgnoreCase));
            for (int part = 0; whole != null && part < 5; part++)
            {
                a.Owned.Add("unlock:" + whole + ":" + part);
            }
            if (product != OfferProduct)
            {
                return WithEconomy(a);
            }
            var actdata = new JsonObject { ["id"] = OfferActivity, ["status"] = 0, ["packId"] = OfferPack };
            if (a.OfferDay != Now / 86400)
            {
                a.OfferDay = Now / 86400;
                var box = new JsonArray();
                foreach (string car in catalogueCars)
                {
                    bool owned = !a.Owned.Add("unlock:" + car + ":0");
                    a.Coins += owned ? OfferPartCoins : 0;
                    box.Add(new JsonObject { ["name"] = car, ["part"] = 0, ["coin"] = owned ? OfferPartCoins : 0 });
                }
                actdata["status"] = 1;
                actdata["reward"] = new JsonObject { ["box"] = box };
            }
            return WithEconomy(a, new JsonObject { ["actdata"] = actdata });
        }

        /// <summary>
        /// Keeps the best stars (0-6, crowns above 3) of the track and pays for new ones, in a chest
        /// put in the economy's chests.
        /// </summary>
        static object FinishCareer(Call call)
        {
            Account a = call.Player;
            int track = Int(call.Json, "nRealTrackID", -1);
            int stars = Math.Clamp(Int(call.Json, "stars"), 0, 6);
            if (track < 0)
            {
                return Error("BAD_TRACK");
            }
            while (a.Career.Count <= track)
            {
                a.Career.Add(0);
            }
            int gained = Math.Max(0, stars - a.Career[track]);
            a.Career[track] += gained;
            a.Coins += gained * StarCoins;
            a.Xp += gained * 50;
            JsonObject reply = WithEconomy(a, new JsonObject { ["coins"] = gained * StarCoins });
            // The race's chest, placed by its stars (three for first place), holds the coins.
            reply["economy"]["chests"].AsArray().Add(new JsonObject { ["claimed"] = false, ["placement"] = 3 - Math.Min(stars, 3), ["coins"] = gained * StarCoins, ["diamonds"] = 0, ["source"] = "race", ["chests"] = new JsonArray() });
            return reply;
        }

        /// <summary>
        /// Merges the client's career stars, the best of each track kept; from then on the
        /// server holds the career ("isOnline").
        /// </summary>
        static object SyncCareer(Call call)
        {
            Account a = call.Player;
            var info = call.Json["careerLevelInfo"] as JsonArray ?? new JsonArray();
            for (int i = 0; i < info.Count; i++)
            {
                if (a.Career.Count <= i)
                {
                    a.Career.Add(0);
                }
                a.Career[i] = Math.Max(a.Career[i], Math.Clamp((int)info[i].GetValue<double>(), 0, 6));
            }
            a.CareerOnline = true;
            return WithEconomy(a);
        }

        /// <summary>
        /// The day's challenge: car and track taken in turn from the catalogue, the target time
        /// a tenth over the best time posted on the track before it (else a minute a lap).
        /// </summary>
        static object DailyChallenge(Call call)
        {
            long day = Now / 86400;
            if (catalogueCars.Length == 0 || catalogueTracks.Length == 0)
            {
                return Error("NO_CHALLENGE");
            }
            string track = catalogueTracks[day % catalogueTracks.Length];
            if (!challengeTargets.TryGetValue(day, out double target))
            {
                var best = scores.Where(s => s.Board == track).Select(s => s.Time).DefaultIfEmpty(ChallengeLaps * 60 / 1.1).Min();
                target = challengeTargets[day] = Math.Round(best * 1.1, 2);
            }
            return Ok(new JsonObject
            {
                ["challenge"] = new JsonObject
                {
                    ["id"] = day,
                    // The car's upgrades travel as the client's seven driving values (floats), base64: none bought.
                    ["car"] = new JsonObject { ["car"] = catalogueCars[day % catalogueCars.Length], ["upgrades"] = Convert.ToBase64String(new byte[7 * sizeof(float)]) },
                    ["track"] = track,
                    ["laps"] = ChallengeLaps,
                    ["timetarget"] = target,
                    ["isCompleted"] = call.Player.ChallengeDone == day,
                    ["timeleft"] = (day + 1) * 86400 - Now,
                },
            });
        }

        /// <summary>
        /// The sign-in calendar: seven days of rewards (ItemType 1 gold, 2 diamonds), the day to
        /// claim next and whether today's is still open. The special offer: its pack, open (0)
        /// or bought today (2), and the milliseconds left of the day. Other activities are
        /// closed.
        /// </summary>
        static JsonObject ActivityData(Account a, int id)
        {
            if (id == OfferActivity)
            {
                return new JsonObject
                {
                    ["id"] = id,
                    ["type"] = OfferActivity,
                    ["status"] = a.OfferDay == Now / 86400 ? 2 : 0,
                    ["packId"] = OfferPack,
                    ["packStatus"] = 0,
                    ["leftTime"] = ((Now / 86400 + 1) * 86400 - Now) * 1000,
                };
            }
            if (id != SignInActivity)
            {
                return new JsonObject { ["id"] = id, ["type"] = id, ["status"] = -1 };
            }
            bool open = a.SignInDay != Now / 86400;
            var rewards = Enumerable.Range(0, 7).Select(d => (JsonNode)(d % 3 == 2
                ? new JsonObject { ["itemType"] = 2, ["itemNum"] = 10 }
                : new JsonObject { ["itemType"] = 1, ["itemNum"] = 100 * (d + 1) }));
            return new JsonObject
            {
                ["id"] = id,
                ["type"] = SignInActivity,
                ["status"] = open ? 1 : 0,
                ["reward"] = new JsonArray(rewards.ToArray()),
                ["index"] = a.SignIns % 7,
                ["canReaward"] = open ? 1 : 0,
            };
        }

        /// <summary>
        /// The activity asked for, or with id 0 all that run, as "activities".
        /// </summary>
        static object Activity(Call call)
        {
            int id = Int(call.Json, "aid");
            int[] ids = id == 0 ? new[] { SignInActivity, OfferActivity } : new[] { id };
            return Ok(new JsonObject { ["activities"] = new JsonArray(ids.Select(i => (JsonNode)ActivityData(call.Player, i)).ToArray()) });
        }

        /// <summary>
        /// Claims today's sign-in reward: result 1 with the reward paid, else 0.
        /// </summary>
        static object ClaimActivity(Call call)
        {
            Account a = call.Player;
            int id = Int(call.Json, "aid");
            JsonObject data = ActivityData(a, id);
            if (Int(data, "canReaward") != 1)
            {
                return Ok(new JsonObject { ["result"] = 0, ["actdata"] = data });
            }
            var reward = (JsonObject)data["reward"][a.SignIns % 7];
            a.Coins += Int(reward, "itemType") == 1 ? Int(reward, "itemNum") : 0;
            a.Diamonds += Int(reward, "itemType") == 2 ? Int(reward, "itemNum") : 0;
            a.SignIns++;
            a.SignInDay = Now / 86400;
            return WithEconomy(a, new JsonObject { ["result"] = 1, ["actdata"] = ActivityData(a, id) });
        }
    }
}
