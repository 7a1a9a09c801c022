// Stand-in for the engine's player loop: the host's part. Frame() runs one frame as the engine
// does (scene loads, answered web requests, Start, Update, coroutines and Invoke timers,
// LateUpdate, end-of-frame coroutines, destroys); the host and tests call it, build scenes and set
// the data folders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs frames and keeps the live objects, behaviours, coroutines and timers.
    /// </summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<InvokeTimer> invokes = new List<InvokeTimer>();
        static readonly List<(Object target, float time)> destroyQueue = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly DateTime startTime = DateTime.UtcNow;
        static float fixedTimeLeft;

        /// <summary>
        /// What each scene holds: built when the scene is loaded, in place of the engine's scene files.
        /// </summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();

        /// <summary>
        /// The build's scenes in order, as the build settings list them; the host fills it.
        /// </summary>
        public static readonly List<string> BuildScenes = new List<string>();

        /// <summary>
        /// The prefabs under Resources that the host builds in place of the game's art, by path:
        /// Resources.Load builds one and takes it out of the scenes, as an asset.
        /// </summary>
        public static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();

        /// <summary>
        /// The folder that Resources.Load reads, by default the Resources folder beside the game.
        /// </summary>
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static bool QuitRequested { get; internal set; }

        internal static float RealTime => (float)(DateTime.UtcNow - startTime).TotalSeconds;

        internal class InvokeTimer
        {
            public MonoBehaviour owner;
            public string methodName;
            public float due;
            public float repeat;
        }

        /// <summary>
        /// Runs one frame of deltaTime seconds.
        /// </summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += deltaTime;

            SceneManager.ProcessPending();
            Networking.UnityWebRequest.FinishAnswered();

            foreach (MonoBehaviour b in Live())
            {
                if (!b.started && b.enabledNow)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine)
                    {
                        StartCoroutine(b, routine);
                    }
                }
            }

            fixedTimeLeft += Time.deltaTime;
            // Unity clamps each frame's deltaTime to Time.maximumDeltaTime, but no cap is applied
            // here. Frame(1f) therefore runs every fixed step that fits in the second, about 50
            // FixedUpdate calls at a fixedDeltaTime of 0.02.
            while (fixedTimeLeft >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedTimeLeft -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                Send("FixedUpdate");
            }

            Send("Update");
            RunInvokes();
            StepCoroutines(false);
            Send("LateUpdate");
            StepCoroutines(true);
            RunDestroys();
        }

        /// <summary>
        /// Destroys every object and clears the scenes, time and timers, as a fresh start.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            Networking.UnityWebRequest.Forget();
            destroyQueue.Clear();
            SceneBuilders.Clear();
            Prefabs.Clear();
            SceneManager.ResetScenes();
            PlayerPrefs.Unload();
            Time.time = Time.unscaledTime = Time.fixedTime = Time.deltaTime = Time.unscaledDeltaTime = 0;
            Time.timeScale = 1;
            Time.frameCount = 0;
            fixedTimeLeft = 0;
            QuitRequested = false;
        }

        /// <summary>
        /// Sends OnApplicationQuit to every behaviour and marks the run as ended.
        /// </summary>
        internal static void Quit()
        {
            Send("OnApplicationQuit");
            QuitRequested = true;
        }

        /// <summary>
        /// Sends a message with one argument, such as OnApplicationPause(true), to every behaviour on
        /// an active object.
        /// </summary>
        public static void SendToAll(string message, object value)
        {
            foreach (MonoBehaviour b in Live())
            {
                if (!b.destroyed && b.gameObject.activeInHierarchy)
                {
                    Call(b, message, value);
                }
            }
        }

        static IEnumerable<MonoBehaviour> Live() => behaviours.ToArray().Where(b => !b.destroyed && b.awoken);

        static void Send(string message)
        {
            foreach (MonoBehaviour b in Live())
            {
                if (b.enabledNow && b.started && !b.destroyed)
                {
                    Call(b, message);
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (methodCache.TryGetValue((type, name, argCount), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
            }
            methodCache[(type, name, argCount)] = found;
            return found;
        }

        /// <summary>
        /// Calls the message method of this name if the behaviour has one; an exception is logged,
        /// as the engine does, and the frame goes on.
        /// </summary>
        internal static object Call(MonoBehaviour b, string name, params object[] args)
        {
            MethodInfo method = FindMethod(b.GetType(), name, args.Length);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(b, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Register(MonoBehaviour b) => behaviours.Add(b);

        /// <summary>
        /// The object became active in the hierarchy: Awake and OnEnable on its behaviours, then on
        /// its active children.
        /// </summary>
        internal static void Activate(GameObject go)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray())
            {
                Activate(b);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void Activate(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            var mb = b as MonoBehaviour;
            if (!b.awoken)
            {
                b.awoken = true;
                if (mb != null)
                {
                    Register(mb);
                    Call(mb, "Awake");
                }
            }
            if (b.enabledSelf && !b.enabledNow && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enabledNow = true;
                if (mb != null)
                {
                    Call(mb, "OnEnable");
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray())
            {
                Disable(b);
                if (b is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (b.enabledNow)
            {
                b.enabledNow = false;
                if (b is MonoBehaviour mb)
                {
                    Call(mb, "OnDisable");
                }
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (!ReferenceEquals(obj, null) && !obj.destroyed && !obj.destroyQueued)
            {
                obj.destroyQueued = delay <= 0;
                destroyQueue.Add((obj, Time.time + delay));
            }
        }

        static void RunDestroys()
        {
            foreach (var entry in destroyQueue.ToArray())
            {
                if (entry.time <= Time.time)
                {
                    destroyQueue.Remove(entry);
                    DestroyNow(entry.target);
                }
            }
        }

        /// <summary>
        /// Destroys an object at once: OnDisable and OnDestroy on its behaviours, its children
        /// first; it then compares equal to null.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToArray())
                {
                    DestroyComponent(c);
                }
                go.transform.Detach();
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component component && !(component is Transform))
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                // A Transform lands here and is only flagged as destroyed, with no message. Unity
                // instead refuses to destroy a Transform and logs an error.
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Disable(b);
                if (b is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    invokes.RemoveAll(i => i.owner == mb);
                    if (mb.awoken)
                    {
                        Call(mb, "OnDestroy");
                    }
                    behaviours.Remove(mb);
                }
            }
            c.destroyed = true;
        }

        /// <summary>
        /// Copies an object with its children and components, pointing references inside the copied
        /// hierarchy at the copies; the copy wakes as a new object once its fields are set. A
        /// ScriptableObject is copied field by field; a null original throws, as in the engine.
        /// </summary>
        internal static Object Clone(Object original, Transform parent)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject)
            {
                Object asset = original.Copy();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var actives = new List<(GameObject copy, bool active)>();
            GameObject root = CopyTree(source, map, actives);
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            if (parent != null)
            {
                root.transform.SetParent(parent, false);
            }
            // Children take their flags while the root is still inactive; the root wakes them all.
            for (int i = actives.Count - 1; i >= 0; i--)
            {
                actives[i].copy.SetActive(actives[i].active);
            }
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<(GameObject, bool)> actives)
        {
            var copy = new GameObject(source.name);
            copy.SetActive(false);
            actives.Add((copy, source.activeSelf));
            map[source] = copy;
            copy.tag = source.tag;
            copy.layer = source.layer;
            foreach (Component c in source.components)
            {
                Component made = c is Transform && !(c is RectTransform) ? copy.transform : copy.AddComponent(c.GetType());
                map[c] = made;
                if (made is Behaviour b)
                {
                    b.enabledSelf = ((Behaviour)c).enabledSelf;
                }
            }
            Transform t = copy.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            if (source.transform is RectTransform from && t is RectTransform to)
            {
                // Of the RectTransform's own values, only sizeDelta and pivot carry over. Unity's
                // Instantiate copies all of them, including the anchors and anchored position.
                to.sizeDelta = from.sizeDelta;
                to.pivot = from.pivot;
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, map, actives).transform.SetParent(t, false);
            }
            return copy;
        }

        /// <summary>
        /// Copies the component's serialized fields, as the engine does: public or SerializeField
        /// fields of serializable types (an engine component's own state is copied whole). Lists,
        /// arrays and serializable classes are copied deeply; engine objects inside the copied
        /// hierarchy are mapped to their copies.
        /// </summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engineType || IsSerialized(f))
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                    }
                }
            }
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && ((f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType);

        static bool IsSerializable(Type type)
        {
            // Nesting is followed to any depth, so fields such as int[][], int[,] or
            // List<List<int>> count as serialized and are copied. Unity's serializer skips those
            // types and does not copy them.
            if (type.IsArray)
            {
                return IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            // Any type marked [Serializable] passes, and .NET's Dictionary carries that mark. A
            // Dictionary field therefore becomes a new, empty dictionary in the copy. Unity never
            // serializes a Dictionary, so it leaves that field as the new component's own
            // initializer set it.
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsValueType && type.Assembly == typeof(Object).Assembly) || type.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null array, list or serializable-class field stays null in the copy. Unity's
                // serializer does not keep these null: its copy holds an empty array or list, or a
                // default instance.
                case null:
                case string _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case Events.UnityEvent unityEvent:
                    // The engine points a copied listener on an object of the copied hierarchy at
                    // that object's copy.
                    var eventCopy = (Events.UnityEvent)Activator.CreateInstance(value.GetType());
                    foreach (Events.UnityAction call in unityEvent.listeners)
                    {
                        eventCopy.listeners.Add(call.Target is Object target && map.TryGetValue(target, out Object targetCopy)
                            ? (Events.UnityAction)Delegate.CreateDelegate(typeof(Events.UnityAction), targetCopy, call.Method) : call);
                    }
                    return eventCopy;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(arrayCopy.GetValue(i), map, depth), i);
                    }
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, map, depth));
                    }
                    return listCopy;
            }
            Type type = value.GetType();
            // Past seven levels down, the instance is shared with the original rather than copied.
            // Unity's serializer goes ten levels deep and never shares a plain class instance
            // between the original and its copy.
            if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && depth < 7)
            {
                // The copy takes the value's runtime type, so a subclass instance held in a
                // base-class field stays a subclass. Unity, without SerializeReference, serializes
                // it as the declared field type and drops the subclass's extra data.
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type, true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner).ToArray())
            {
                c.Stop();
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>
        /// Runs the routine to its next yield and records what it waits on.
        /// </summary>
        static void Advance(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || c.done)
            {
                c.done = true;
                return;
            }
            object current = c.routine.Current;
            c.waitingOn = current;
            c.waitFrame = Time.frameCount;
            c.child = null;
            if (current is WaitForSeconds wait)
            {
                c.waitUntil = Time.time + wait.seconds;
            }
            else if (current is IEnumerator nested)
            {
                c.child = StartCoroutine(c.owner, nested);
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.waitingOn)
            {
                case WaitForEndOfFrame _:
                    return endOfFrame;
                case WaitForSeconds _:
                    return !endOfFrame && Time.time >= c.waitUntil;
                case Coroutine other:
                    return other.done;
                case AsyncOperation op:
                    return op.isDone;
                case IEnumerator _:
                    return c.child == null || c.child.done;
                default:
                    return !endOfFrame && Time.frameCount > c.waitFrame;
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy))
                {
                    c.Stop();
                }
                if (!c.done && Ready(c, endOfFrame))
                {
                    Advance(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeat) =>
            invokes.Add(new InvokeTimer { owner = owner, methodName = methodName, due = Time.time + time, repeat = repeat });

        static void RunInvokes()
        {
            foreach (InvokeTimer timer in invokes.ToArray())
            {
                if (timer.due > Time.time || !invokes.Contains(timer))
                {
                    continue;
                }
                if (timer.repeat > 0)
                {
                    timer.due += timer.repeat;
                }
                else
                {
                    invokes.Remove(timer);
                }
                if (!timer.owner.destroyed && timer.owner.gameObject.activeInHierarchy)
                {
                    // Call returns null when the behaviour has no method of this name, so a
                    // missing method is skipped silently here. Unity logs an error that the
                    // invoked method couldn't be called.
                    Call(timer.owner, timer.methodName);
                }
            }
        }
    }
}
