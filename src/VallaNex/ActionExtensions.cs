using System;
using UnityEngine;
using UnityEngine.UI;

namespace VallaNex
{
    /// <summary>
    /// The actions to queue on an ActionHandler or on a chain: each returns the chain, so calls
    /// can follow one another. An action whose object is gone does nothing.
    /// </summary>
    public static class ActionExtensions
    {
        /// <summary>
        /// Waits seconds.
        /// </summary>
        public static ActionHandler.Chain Delay(this ActionHandler.IQueue queue, float seconds)
        {
            return queue.Then(seconds, null, null);
        }

        /// <summary>
        /// Moves the object's local position from where it is when the action starts to to; by
        /// default in half a second, easing out.
        /// </summary>
        public static ActionHandler.Chain MoveTo(this ActionHandler.IQueue queue, GameObject target, Vector3 to,
            float seconds = 0.5f, Easing.EasingType easing = Easing.EasingType.SINE_OUT)
        {
            Vector3 from = Vector3.zero;
            return queue.Then(seconds, On(target, () => from = target.transform.localPosition),
                Eased(target, easing, p => target.transform.localPosition = Vector3.Lerp(from, to, p)));
        }

        /// <summary>
        /// Moves the object's local position from from to to.
        /// </summary>
        public static ActionHandler.Chain MoveTo(this ActionHandler.IQueue queue, GameObject target, Vector3 from, Vector3 to,
            float seconds, Easing.EasingType easing)
        {
            return queue.Then(seconds, null,
                Eased(target, easing, p => target.transform.localPosition = Vector3.Lerp(from, to, p)));
        }

        /// <summary>
        /// Scales the object in x and y from from to to; z is left as it is.
        /// </summary>
        public static ActionHandler.Chain ScaleTo(this ActionHandler.IQueue queue, GameObject target, Vector2 from, Vector2 to,
            float seconds, Easing.EasingType easing)
        {
            return queue.Then(seconds, null, Eased(target, easing, p =>
            {
                Vector2 scale = Vector2.Lerp(from, to, p);
                target.transform.localScale = new Vector3(scale.x, scale.y, target.transform.localScale.z);
            }));
        }

        /// <summary>
        /// Turns the object's local rotation from what it is when the action starts to to.
        /// </summary>
        public static ActionHandler.Chain RotateTo(this ActionHandler.IQueue queue, GameObject target, Quaternion to,
            float seconds, Easing.EasingType easing)
        {
            Quaternion from = Quaternion.identity;
            return queue.Then(seconds, On(target, () => from = target.transform.localRotation),
                Eased(target, easing, p => target.transform.localRotation = Quaternion.Slerp(from, to, p)));
        }

        /// <summary>
        /// Fades the object's alpha from from to to: its CanvasGroup's if it has one, else the
        /// colour alpha of the UI graphics on it and its children.
        /// </summary>
        public static ActionHandler.Chain FadeTo(this ActionHandler.IQueue queue, GameObject target, float from, float to,
            float seconds, Easing.EasingType easing)
        {
            return queue.Then(seconds, null, Eased(target, easing, p =>
            {
                float alpha = Mathf.Lerp(from, to, p);
                CanvasGroup group = target.GetComponent<CanvasGroup>();
                if (group != null)
                {
                    group.alpha = alpha;
                    return;
                }
                foreach (Graphic graphic in target.GetComponentsInChildren<Graphic>())
                {
                    Color color = graphic.color;
                    color.a = alpha;
                    graphic.color = color;
                }
            }));
        }

        /// <summary>
        /// Calls func with the object when the chain reaches it. userData is taken for the callers'
        /// form and not passed on.
        /// </summary>
        public static ActionHandler.Chain Func(this ActionHandler.IQueue queue, GameObject target, Action<GameObject> func,
            object userData = null)
        {
            return queue.Then(0, null, On<float>(target, p => func(target)));
        }

        static Action On(GameObject target, Action action)
        {
            return () =>
            {
                if (target != null)
                {
                    action();
                }
            };
        }

        static Action<T> On<T>(GameObject target, Action<T> action)
        {
            return value =>
            {
                if (target != null)
                {
                    action(value);
                }
            };
        }

        static Action<float> Eased(GameObject target, Easing.EasingType easing, Action<float> apply)
        {
            return On<float>(target, p => apply(Evaluate(easing, p)));
        }

        /// <summary>
        /// The curve's value at t: LINEAR as is, EASE_OUT slowing to the end (quadratic), SINE_IN
        /// speeding up from rest, SINE_OUT coming to rest, SINE_IN_OUT both.
        /// </summary>
        static float Evaluate(Easing.EasingType type, float t)
        {
            switch (type)
            {
                case Easing.EasingType.EASE_OUT:
                    return 1f - (1f - t) * (1f - t);
                case Easing.EasingType.SINE_IN:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Easing.EasingType.SINE_OUT:
                    return (float)Math.Sin(t * Math.PI / 2);
                case Easing.EasingType.SINE_IN_OUT:
                    return (1f - (float)Math.Cos(t * Math.PI)) / 2f;
                default:
                    return t;
            }
        }
    }
}
