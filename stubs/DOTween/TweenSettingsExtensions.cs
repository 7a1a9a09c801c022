// Stand-in for DOTween's chained tween settings (DG.Tweening.TweenSettingsExtensions): each sets
// a tween's option and returns the tween.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static Tweener SetEase(this Tweener t, Ease ease)
        {
            t.ease = ease;
            return t;
        }

        /// <summary>
        /// Holds the tween for delay seconds; it reads its start value when the delay is over.
        /// </summary>
        public static Tweener SetDelay(this Tweener t, float delay)
        {
            t.delay = delay;
            return t;
        }

        /// <summary>
        /// Sets the method called when the tween ends.
        /// </summary>
        public static Tweener OnComplete(this Tweener t, TweenCallback action)
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>
        /// Sets the method called at the end of each loop; a tween here runs one loop, so at its end.
        /// </summary>
        public static Tweener OnStepComplete(this Tweener t, TweenCallback action)
        {
            t.onStepComplete = action;
            return t;
        }
    }
}
