// Stand-in for DOTween's transform shortcuts (DG.Tweening.ShortcutExtensions): tweens of a
// transform's scale and local position.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// Tweens localScale from its value at the start to endValue.
        /// </summary>
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 from = target.localScale;
                return share => target.localScale = from + (endValue - from) * share;
            });
        }

        /// <summary>
        /// Tweens localPosition from its value at the start to endValue.
        /// </summary>
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 from = target.localPosition;
                return share => target.localPosition = from + (endValue - from) * share;
            });
        }

        /// <summary>
        /// Moves localPosition by byValue, adding each step's part of the offset to the position as
        /// it is then, so that several such tweens (and other moves) add up.
        /// </summary>
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 done = Vector3.zero;
                return share =>
                {
                    Vector3 now = byValue * share;
                    target.localPosition += now - done;
                    done = now;
                };
            });
        }
    }
}
