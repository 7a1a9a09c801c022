// Stand-in for DOTween's tween (DG.Tweening.Tweener) and its callback delegate: a tween made by a
// shortcut such as DOScale, run frame by frame by DOTweenComponent.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A method a tween calls when it reaches a point, such as its end.
    /// </summary>
    public delegate void TweenCallback();

    /// <summary>
    /// One running tween: it waits out its delay, then takes its start value and moves its target
    /// to the end value over its duration along its ease; at the end it calls OnStepComplete, then
    /// OnComplete, and is dropped. A tween whose target is destroyed is dropped without callbacks.
    /// </summary>
    public sealed class Tweener
    {
        readonly UnityEngine.Object target;
        readonly float duration;
        readonly Func<Action<float>> startup;
        Action<float> apply;
        float elapsed;
        internal float delay;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onStepComplete;
        internal TweenCallback onComplete;

        /// <summary>
        /// Makes a tween on the target and hands it to the runner. Startup is called once the delay
        /// is over: it reads the start value and gives the setter of the eased share (0 to 1).
        /// </summary>
        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            DOTweenComponent.Add(this);
        }

        /// <summary>
        /// Advances the tween by deltaTime seconds; true when it is over (ended or target gone).
        /// </summary>
        internal bool Step(float deltaTime)
        {
            if (target == null)
            {
                return true;
            }
            if (delay > 0)
            {
                delay -= deltaTime;
                if (delay > 0)
                {
                    return false;
                }
                // The time left over after the delay goes to the tween itself.
                deltaTime = -delay;
                delay = 0;
            }
            if (apply == null)
            {
                apply = startup();
            }
            elapsed += deltaTime;
            float share = duration <= 0 ? 1f : Math.Min(elapsed / duration, 1f);
            apply(Evaluate(share));
            if (share < 1f)
            {
                return false;
            }
            Call(onStepComplete);
            Call(onComplete);
            return true;
        }

        /// <summary>
        /// The eased share of the way at this share of the time: Linear as is, else OutQuad.
        /// </summary>
        float Evaluate(float time)
        {
            return ease == Ease.Linear ? time : -time * (time - 2f);
        }

        /// <summary>
        /// Calls a callback; an error in it is logged and the tween still ends, as DOTween's safe
        /// mode does.
        /// </summary>
        static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
