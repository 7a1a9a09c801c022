using System;
using UnityEngine;

namespace VallaNex
{
    /// <summary>
    /// The in and out animation of a menu's window: by default it fades the window's alpha in or
    /// out over duration seconds, then calls back. Subclasses animate the window another way.
    /// </summary>
    public class BaseTransition : MonoBehaviour
    {
        public float duration = 0.25f;

        public void AnimateIn(Action onComplete)
        {
            Play(true, onComplete);
        }

        public void AnimateOut(Action onComplete)
        {
            Play(false, onComplete);
        }

        /// <summary>
        /// Stops a transition still running and starts this one; onComplete, which may be null,
        /// runs when it ends.
        /// </summary>
        void Play(bool show, Action onComplete)
        {
            ActionHandler handler = GetComponent<ActionHandler>();
            if (handler == null)
            {
                handler = gameObject.AddComponent<ActionHandler>();
            }
            handler.ClearActions();
            Animate(handler, show).Func(gameObject, go =>
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            });
        }

        /// <summary>
        /// Queues the animation that shows (show true) or hides the window.
        /// </summary>
        protected virtual ActionHandler.Chain Animate(ActionHandler.IQueue queue, bool show)
        {
            return queue.FadeTo(gameObject, show ? 0f : 1f, show ? 1f : 0f, duration, Easing.EasingType.SINE_OUT);
        }
    }
}
