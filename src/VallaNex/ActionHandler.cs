using System;
using System.Collections.Generic;
using UnityEngine;

namespace VallaNex
{
    /// <summary>
    /// Runs chains of timed actions over frames. Each call on the handler (MoveTo, Delay ...) starts
    /// a new chain, and calls on the chain it returns add to that chain: one chain runs its actions
    /// in order, each starting when the one before ends, while separate chains run side by side.
    /// </summary>
    public class ActionHandler : MonoBehaviour, ActionHandler.IQueue
    {
        /// <summary>
        /// Where actions are queued: the handler, which starts a new chain, or a chain, which adds
        /// to its end.
        /// </summary>
        public interface IQueue
        {
            /// <summary>
            /// Queues an action lasting seconds: begin runs when it starts, then step gets the share
            /// of its time gone (0 to 1) each frame, 1 last.
            /// </summary>
            Chain Then(float seconds, Action begin, Action<float> step);
        }

        /// <summary>
        /// Actions run one after another.
        /// </summary>
        public class Chain : IQueue
        {
            class TimedAction
            {
                public float seconds;
                public Action begin;
                public Action<float> step;
            }

            readonly Queue<TimedAction> actions = new Queue<TimedAction>();
            TimedAction current;
            float elapsed;

            public Chain Then(float seconds, Action begin, Action<float> step)
            {
                actions.Enqueue(new TimedAction { seconds = seconds, begin = begin, step = step });
                return this;
            }

            /// <summary>
            /// Drops the actions left.
            /// </summary>
            internal void Stop()
            {
                actions.Clear();
                current = null;
            }

            /// <summary>
            /// Runs the chain on by deltaTime; time left over when an action ends goes to the next.
            /// True once every action has ended.
            /// </summary>
            internal bool Advance(float deltaTime)
            {
                while (true)
                {
                    if (current == null)
                    {
                        if (actions.Count == 0)
                        {
                            return true;
                        }
                        current = actions.Dequeue();
                        elapsed = 0;
                        current.begin?.Invoke();
                    }
                    TimedAction action = current;
                    elapsed += deltaTime;
                    if (elapsed < action.seconds)
                    {
                        action.step?.Invoke(elapsed / action.seconds);
                        return false;
                    }
                    deltaTime = elapsed - action.seconds;
                    action.step?.Invoke(1f);
                    if (current == action)
                    {
                        current = null;
                    }
                }
            }
        }

        readonly List<Chain> chains = new List<Chain>();

        /// <summary>
        /// Starts a new chain with this action.
        /// </summary>
        public Chain Then(float seconds, Action begin, Action<float> step)
        {
            var chain = new Chain();
            chains.Add(chain);
            return chain.Then(seconds, begin, step);
        }

        /// <summary>
        /// Stops every chain; actions are left where they are.
        /// </summary>
        public void ClearActions()
        {
            foreach (Chain chain in chains)
            {
                chain.Stop();
            }
            chains.Clear();
        }

        /// <summary>
        /// Runs each chain on by the frame's time; chains started during this run begin next frame.
        /// </summary>
        void Update()
        {
            foreach (Chain chain in chains.ToArray())
            {
                if (chains.Contains(chain) && chain.Advance(Time.deltaTime))
                {
                    chains.Remove(chain);
                }
            }
        }
    }
}
