// Stand-in for DOTween's Ease enum (DG.Tweening): the easing curves the game names, with DOTween's
// own values so that a value set in the inspector reads the same.
namespace DG.Tweening
{
    /// <summary>
    /// The curve a tween follows from its start value to its end value.
    /// </summary>
    public enum Ease
    {
        /// <summary>
        /// No ease chosen, as an inspector field holds by default; eased as OutQuad.
        /// </summary>
        Unset = 0,
        Linear = 1,

        /// <summary>
        /// DOTween's default ease: fast at first, slowing to the end.
        /// </summary>
        OutQuad = 6
    }
}
