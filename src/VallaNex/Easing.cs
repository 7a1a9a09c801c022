using System;

namespace VallaNex
{
    /// <summary>
    /// The easing curves that timed actions follow: each maps the share of the action's time gone
    /// (0 to 1) to the share of the change made, starting at 0 and ending at 1.
    /// </summary>
    public static class Easing
    {
        public enum EasingType
        {
            LINEAR,
            EASE_OUT,
            SINE_IN,
            SINE_OUT,
            SINE_IN_OUT
        }

        /// <summary>
        /// The curve's value at t: LINEAR as is, EASE_OUT slowing to the end (quadratic), SINE_IN
        /// speeding up from rest, SINE_OUT coming to rest, SINE_IN_OUT both.
        /// </summary>
        public static float Evaluate(EasingType type, float t)
        {
            switch (type)
            {
                case EasingType.EASE_OUT:
                    return 1f - (1f - t) * (1f - t);
                case EasingType.SINE_IN:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case EasingType.SINE_OUT:
                    return (float)Math.Sin(t * Math.PI / 2);
                case EasingType.SINE_IN_OUT:
                    return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
                default:
                    return t;
            }
        }
    }
}
