// Stand-in for DOTween's UI module (DG.Tweening.DOTweenModuleUI): the fade of a UI graphic.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        /// <summary>
        /// Tweens the graphic's colour alpha from its value at the start to endValue, keeping the
        /// colour's other channels as they are at each step.
        /// </summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float from = target.color.a;
                return share =>
                {
                    Color color = target.color;
                    color.a = from + (endValue - from) * share;
                    target.color = color;
                };
            });
        }
    }
}
