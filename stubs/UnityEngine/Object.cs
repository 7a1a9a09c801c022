// Stand-in for the engine's object model: Object, GameObject, Component and Behaviour. Objects keep
// their components and hierarchy; lifecycle messages are run by EngineHost as the engine runs them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Base of engine objects. A destroyed object compares equal to null, as in the engine.
    /// </summary>
    public class Object
    {
        string objectName = string.Empty;
        internal bool destroyed;
        internal bool destroyQueued;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => objectName;

        internal virtual void SetName(string value) => objectName = value;

        public HideFlags hideFlags { get; set; }

        internal Object Copy() => (Object)MemberwiseClone();

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name;

        /// <summary>
        /// Destroys the object at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) => EngineHost.QueueDestroy(obj, 0f);

        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);

        /// <summary>
        /// Moves the object's root to the scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // Also moves the root when given a child object; Unity acts only on root objects
                // or components on them, and warns for others.
                go.transform.root.gameObject.ownScene = SceneManager.DontDestroyScene;
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in EngineHost.objects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    // Only components are searched, so FindObjectsOfType<GameObject>() returns an
                    // empty array here, while Unity returns the active game objects.
                    found.AddRange(go.components.OfType<T>().Where(c => !c.destroyed));
                }
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)EngineHost.Clone(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)EngineHost.Clone(original, parent);
    }

    public enum HideFlags
    {
        None = 0,
        DontSave = 52
    }

    /// <summary>
    /// An object in a scene: a transform, a list of components and an active flag.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene ownScene;
        bool active = true;

        public Transform transform { get; internal set; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            ownScene = SceneManager.CreationScene;
            transform = new Transform();
            Attach(transform);
            EngineHost.objects.Add(this);
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public GameObject gameObject => this;

        public Scene scene => transform.root.gameObject.ownScene;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Runs Awake and OnEnable, or OnDisable, on the behaviours whose object changes state.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value || destroyed)
            {
                return;
            }
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            active = value;
            if (parentActive)
            {
                if (value)
                {
                    EngineHost.Activate(this);
                }
                else
                {
                    EngineHost.Deactivate(this);
                }
            }
        }

        void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds a component; on an active object its Awake and OnEnable run at once. A
        /// RectTransform takes the place of the plain Transform.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            if (component is Transform newTransform)
            {
                if (transform is RectTransform)
                {
                    return transform;
                }
                transform.ReplaceWith(newTransform);
                components.Remove(transform);
                transform.destroyed = true;
                transform = newTransform;
                component.owner = this;
                components.Insert(0, component);
                return component;
            }
            Attach(component);
            if (component is Behaviour behaviour && activeInHierarchy)
            {
                EngineHost.Activate(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>
        /// This object's components and those of its children, depth first; inactive objects only
        /// when asked.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            found.AddRange(go.components.Where(c => !c.destroyed).OfType<T>());
            foreach (Transform child in go.transform.children.ToArray())
            {
                Collect(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            // Parents are walked whether they are active or not; Unity's GetComponentInParent
            // without includeInactive returns components only from active objects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        /// <summary>
        /// The first active object with this name, or null.
        /// </summary>
        public static GameObject Find(string name) =>
            EngineHost.objects.FirstOrDefault(o => !o.destroyed && o.name == name && o.activeInHierarchy);
    }

    /// <summary>
    /// A part attached to a GameObject.
    /// </summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;

        public Transform transform => owner?.transform;

        internal override string GetName() => owner?.name ?? base.GetName();

        internal override void SetName(string value)
        {
            if (owner != null)
            {
                owner.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
    }

    /// <summary>
    /// A component that can be enabled and disabled; behaviours get OnEnable and OnDisable.
    /// </summary>
    public class Behaviour : Component
    {
        internal bool enabledSelf = true;
        internal bool awoken;
        internal bool enabledNow;

        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (enabledSelf == value)
                {
                    return;
                }
                enabledSelf = value;
                if (owner != null && owner.activeInHierarchy && !destroyed)
                {
                    if (value)
                    {
                        EngineHost.Activate(this);
                    }
                    else
                    {
                        EngineHost.Disable(this);
                    }
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type argument is dropped and AddComponent never reads this attribute, so required
        /// components are not added automatically as Unity adds them.
        /// </summary>
        public RequireComponent(Type type)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>
    /// Limits an inspector number to a range.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// min and max are dropped here; Unity's RangeAttribute keeps them as public fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }
}
