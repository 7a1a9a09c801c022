using System;
using SimpleJson;

public partial class EconomyHelper
{
    /// <summary>
    /// A count the server refills by one every interval up to a maximum (chest boosts, free
    /// diamonds ...), read from its economy entry {value, max, interval, next[, infinite,
    /// infiniteLeft]} as it stood at the given time; next and infiniteLeft are seconds from then.
    /// An infinite count has no limit, until infiniteLeft runs out when it is timed.
    /// </summary>
    public class IntervalHelper
    {
        readonly int value;
        readonly int interval;
        readonly int next;
        readonly int timestamp;

        public int maxValue;
        public bool infiniteValue;
        public bool isInfiniteTimed;
        public DateTime infiniteEnds = DateTime.MaxValue;

        public IntervalHelper(JsonObject json, int timestamp)
        {
            this.timestamp = timestamp;
            value = json.GetInt("value", 0);
            maxValue = json.GetInt("max", 0);
            interval = json.GetInt("interval", 0);
            next = json.GetInt("next", 0);
            infiniteValue = json.GetBool("infinite", false);
            isInfiniteTimed = !json.IsNull("infiniteLeft");
            if (isInfiniteTimed)
            {
                infiniteEnds = DateTimeOffset.FromUnixTimeSeconds(timestamp + json.GetInt("infiniteLeft", 0)).LocalDateTime;
            }
        }

        /// <summary>
        /// The count now: one more when next has passed, and one more each interval after, up to
        /// the maximum.
        /// </summary>
        public int getValue()
        {
            int elapsed = Utils.TimestampInt() - timestamp;
            if (value >= maxValue || elapsed < next || interval <= 0)
            {
                return value;
            }
            return Math.Min(maxValue, value + 1 + (elapsed - next) / interval);
        }

        /// <summary>
        /// Seconds until the count next goes up; 0 at the maximum.
        /// </summary>
        public int getTimeLeft()
        {
            int elapsed = Utils.TimestampInt() - timestamp;
            if (getValue() >= maxValue || interval <= 0)
            {
                return 0;
            }
            return elapsed < next ? next - elapsed : interval - (elapsed - next) % interval;
        }
    }
}
