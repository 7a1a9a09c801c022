// Stand-in for the engine's rendering, UI canvas, animation, effects and audio parts and its Android bridge:
// plain holders of what is set; nothing is drawn, played or called on a device.
using System;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
        }
    }

    /// <summary>
    /// Image decoding for textures.
    /// </summary>
    public static class ImageConversion
    {
        /// <summary>
        /// Loads PNG or JPEG bytes into the texture; false for bytes that are neither.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            bool png = data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpeg = data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            return png || jpeg;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public void Release()
        {
        }
    }

    /// <summary>
    /// A picture cut from a texture: its texture and the rectangle of it, in pixels.
    /// </summary>
    public class Sprite : Object
    {
        public Texture texture { get; set; }
        public Rect textureRect { get; set; }
    }

    /// <summary>
    /// A shader, found by name; it draws nothing.
    /// </summary>
    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;

        public Material(Shader shader)
        {
            name = shader.name;
        }

        public Material(Material source)
        {
            mainTexture = source.mainTexture;
            color = source.color;
        }
    }

    /// <summary>
    /// Draws an object with a material. Reading material gives the renderer its own copy of the
    /// shared material, as the engine does.
    /// </summary>
    public class Renderer : Component
    {
        Material instance;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        public Material material
        {
            get
            {
                if (instance == null)
                {
                    instance = new Material(sharedMaterial);
                    sharedMaterial = instance;
                }
                return instance;
            }
            set
            {
                instance = value;
                sharedMaterial = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// A curve set in the inspector.
    /// </summary>
    public class AnimationCurve
    {
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// Plays clips; here it keeps the clip, volume and loop set and whether Play was called, and
    /// one-shot clips are heard by no one.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public class AudioListener : Behaviour
    {
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float fieldOfView { get; set; } = 60f;
        public float farClipPlane { get; set; } = 1000f;

        /// <summary>
        /// The first enabled camera whose object is tagged "MainCamera".
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
    }

    /// <summary>
    /// The alpha of a UI subtree, and whether it takes input.
    /// </summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }

        /// <summary>
        /// Lays out the canvases; the stand-in has no layout to run.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    /// <summary>
    /// Screen points of UI corners. The stand-in's cameras draw nothing and have no projection, so
    /// a world point's screen point is its x and y.
    /// </summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        public string currentState { get; private set; }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentState = stateName;
        }
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }

    /// <summary>
    /// A line through positions; it keeps its points and draws nothing.
    /// </summary>
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int numPositions
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }
    }

    public class ParticleSystem : Component
    {
        public int particleCount { get; private set; }

        public void Emit(int count)
        {
            particleCount += count;
        }
    }

    /// <summary>
    /// The engine's bridge to Java classes on Android. The only Java side here is the cloud config
    /// library, which holds no remote values, so each of its getters answers the default it is
    /// given; other calls do nothing and return the type's default.
    /// </summary>
    public class AndroidJavaObject : IDisposable
    {
        const string CloudConfig = "com.privifen.internalpush.CloudHeplerProxy";

        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        /// <summary>
        /// The cloud config's get...Value(funcType, section, key, defValue) gives defValue.
        /// </summary>
        public T CallStatic<T>(string methodName, params object[] args) =>
            className == CloudConfig && args.Length == 4 && args[3] is IConvertible value
                ? (T)Convert.ChangeType(value, typeof(T))
                : default;

        public T GetStatic<T>(string fieldName) => default;

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
