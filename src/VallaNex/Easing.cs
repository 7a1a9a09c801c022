namespace VallaNex.Easing
{
    /// <summary>
    /// The easing curves that timed actions follow: each maps the share of the action's time gone
    /// (0 to 1) to the share of the change made, starting at 0 and ending at 1.
    /// </summary>
    public enum EasingType
    {
        LINEAR,
        EASE_OUT,
        SINE_IN,
        SINE_OUT,
        SINE_IN_OUT
    }
}
