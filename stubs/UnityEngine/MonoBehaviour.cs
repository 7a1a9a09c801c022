// Stand-in for the engine's MonoBehaviour and its coroutine and Invoke timers, run by EngineHost's
// frame as the engine runs them.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base of game scripts. Message methods (Awake, Start, Update ...) are found by name, private
    /// ones too.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        /// <summary>
        /// Starts the coroutine method of this name, with the value as its one argument if given.
        /// </summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = EngineHost.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            var routine = (IEnumerator)method.Invoke(this, value == null ? null : new[] { value });
            return StartCoroutine(routine);
        }

        public void StopCoroutine(IEnumerator routine) =>
            EngineHost.coroutines.Where(c => c.owner == this && c.routine == routine).ToList().ForEach(c => c.Stop());

        /// <summary>
        /// Calls the named method after time seconds of game time.
        /// </summary>
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineHost.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke(string methodName) => EngineHost.invokes.RemoveAll(i => i.owner == this && i.methodName == methodName);
    }

    public class YieldInstruction
    {
    }

    /// <summary>
    /// A running coroutine: the routine, what it waits on, and whether it has ended.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingOn;
        internal int waitFrame;
        internal float waitUntil;
        internal Coroutine child;
        internal bool done;

        internal void Stop()
        {
            done = true;
            child?.Stop();
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// An operation that completes over frames; a coroutine yielding it waits until isDone.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
