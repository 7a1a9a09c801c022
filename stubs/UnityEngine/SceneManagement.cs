// Stand-in for the engine's SceneManagement: scenes by name, loaded and unloaded at the start of
// the next frame. A scene's objects are made by the builder the host registers for its name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal int handle;

        public string name { get; internal set; }

        /// <summary>
        /// The scene's place in the build's scene list (EngineHost.BuildScenes), or -1.
        /// </summary>
        public int buildIndex => EngineHost.BuildScenes.IndexOf(name);

        public bool IsValid() => handle != 0;

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;

        public override bool Equals(object other) => other is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly List<Scene> loaded = new List<Scene>();
        static readonly List<(string name, LoadSceneMode mode, bool unload, AsyncOperation op)> pending =
            new List<(string, LoadSceneMode, bool, AsyncOperation)>();
        static Scene active;
        static Scene? building;
        static int nextHandle;

        internal static Scene DontDestroyScene = new Scene { handle = -1, name = "DontDestroyOnLoad" };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        static SceneManager() => ResetScenes();

        internal static void ResetScenes()
        {
            loaded.Clear();
            pending.Clear();
            nextHandle = 1;
            active = new Scene { handle = nextHandle++, name = string.Empty };
            loaded.Add(active);
            building = null;
        }

        /// <summary>
        /// The scene a new object goes into: the one being built, else the active one.
        /// </summary>
        internal static Scene CreationScene => building ?? active;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, mode, false, new AsyncOperation()));

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, false, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            // As in the engine, a scene that is not loaded gives no operation.
            if (!loaded.Any(s => s.name == sceneName))
            {
                return null;
            }
            var op = new AsyncOperation();
            pending.Add((sceneName, LoadSceneMode.Additive, true, op));
            return op;
        }

        /// <summary>
        /// Runs the loads and unloads asked for, in order; a load held by allowSceneActivation
        /// stops at 0.9 and holds back the ones after it.
        /// </summary>
        internal static void ProcessPending()
        {
            while (pending.Count > 0)
            {
                var next = pending[0];
                if (!next.op.allowSceneActivation)
                {
                    next.op.progress = 0.9f;
                    return;
                }
                pending.RemoveAt(0);
                if (next.unload)
                {
                    Unload(loaded.FirstOrDefault(s => s.name == next.name));
                }
                else
                {
                    Load(next.name, next.mode);
                }
                next.op.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var scene = new Scene { handle = nextHandle++, name = name };
            if (mode == LoadSceneMode.Single)
            {
                foreach (Scene old in loaded.ToArray())
                {
                    Unload(old);
                }
                active = scene;
            }
            loaded.Add(scene);
            building = scene;
            try
            {
                if (EngineHost.SceneBuilders.TryGetValue(name, out Action build))
                {
                    build();
                }
            }
            finally
            {
                building = null;
            }
            sceneLoaded?.Invoke(scene, mode);
            EngineHost.SendToAll("OnLevelWasLoaded", scene.buildIndex);
        }

        static void Unload(Scene scene)
        {
            if (!scene.IsValid())
            {
                return;
            }
            foreach (GameObject go in EngineHost.objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent == null && go.scene == scene)
                {
                    EngineHost.DestroyNow(go);
                }
            }
            loaded.Remove(scene);
            if (scene == active && loaded.Count > 0)
            {
                // The engine makes another loaded scene active when the active one is unloaded.
                active = loaded[0];
            }
            sceneUnloaded?.Invoke(scene);
        }
    }
}
