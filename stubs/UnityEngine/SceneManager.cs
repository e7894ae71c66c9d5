// Stand-in for the Unity engine's SceneManager: scenes by name, whose contents come from setups the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Imitates scene loading: each scene name maps to a registered setup action, a load runs that
    /// action while new objects are aimed at the loading scene, and queued loads advance once per
    /// engine early update.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        private SceneManager.SceneData Data => SceneManager.Get(handle);
        public string name => Data?.name;
        public bool isLoaded => Data != null && Data.loaded;
        public bool IsValid() => Data != null;
        public void GetRootGameObjects(System.Collections.Generic.List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        /// <summary>
        /// A scene that is not loaded or not valid gives an empty array here, whereas Unity throws
        /// an ArgumentException.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return Engine.allObjects.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene o) => handle == o.handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData { public string name; public int handle; public bool loaded; }

        private static readonly Dictionary<string, Action> setups = new Dictionary<string, Action>();
        private static readonly List<SceneData> scenes = new List<SceneData>();
        private static readonly List<(AsyncOperation op, string name, LoadSceneMode mode)> pending = new List<(AsyncOperation, string, LoadSceneMode)>();
        private static int nextHandle = 1;
        private static int activeHandle;
        private static int loadingHandle;
        internal const int DontDestroyOnLoadHandle = -1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            Engine.EarlyUpdate += UpdateAsyncLoads;
            Engine.Resetting += () => { setups.Clear(); scenes.Clear(); pending.Clear(); activeHandle = 0; loadingHandle = 0; sceneLoaded = null; };
        }

        /// <summary>Stand-in: what a scene file would hold. The host registers one setup per scene of the build, in build order, at each start.</summary>
        public static void RegisterSceneSetup(string sceneName, Action setup)
        {
            setups[sceneName] = setup;
        }

        internal static SceneData Get(int handle)
        {
            if (handle == DontDestroyOnLoadHandle) return new SceneData { name = "DontDestroyOnLoad", handle = handle, loaded = true };
            return scenes.FirstOrDefault(s => s.handle == handle);
        }

        /// <summary>The scene new objects go into: the one being loaded, else the active one.</summary>
        internal static int CurrentTargetHandle => loadingHandle != 0 ? loadingHandle : activeHandle;

        public static Scene GetActiveScene() => new Scene(activeHandle);
        public static Scene GetSceneByName(string name) => new Scene(scenes.FirstOrDefault(s => s.name == name)?.handle ?? 0);
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; activeHandle = scene.handle; return true; }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // As in Unity, the load happens at the start of the next frame.
            AsyncOperation op = LoadSceneAsync(sceneName, mode);
            if (op != null) op.progress = 0.9f;
        }

        /// <summary>Stand-in: loads a scene at once (the host's start and its `scene` command).</summary>
        public static void LoadSceneImmediately(string sceneName)
        {
            if (!setups.ContainsKey(sceneName)) { NotInBuild(sceneName); return; }
            LoadNow(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!setups.ContainsKey(sceneName)) { NotInBuild(sceneName); return null; }
            var op = new AsyncOperation();
            pending.Add((op, sceneName, mode));
            return op;
        }

        private static void NotInBuild(string sceneName) =>
            Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");

        /// <summary>Async loads advance 0.3 a frame up to 0.9; with activation allowed they load on the next frame.</summary>
        private static void UpdateAsyncLoads()
        {
            foreach (var entry in pending.ToList())
            {
                AsyncOperation op = entry.op;
                if (op.progress < 0.9f) { op.progress = Mathf.Min(0.9f, op.progress + 0.3f); continue; }
                if (!op.allowSceneActivation) continue;
                pending.Remove(entry);
                LoadNow(entry.name, entry.mode);
                op.Complete();
            }
        }

        /// <summary>
        /// Unloading raises no sceneUnloaded event in this stub, unlike Unity.
        /// </summary>
        private static void Unload(SceneData s)
        {
            foreach (GameObject root in new Scene(s.handle).GetRootGameObjects()) Engine.DestroyNow(root);
            scenes.Remove(s);
        }

        private static void LoadNow(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in scenes.ToList()) Unload(s);
            var data = new SceneData { name = sceneName, handle = nextHandle++ };
            scenes.Add(data);
            // The active scene changes here without any activeSceneChanged event, which Unity
            // would raise.
            if (mode == LoadSceneMode.Single || activeHandle == 0) activeHandle = data.handle;
            int previousLoading = loadingHandle;
            loadingHandle = data.handle;
            Engine.BeginSuspend();
            try { setups[sceneName](); }
            finally
            {
                loadingHandle = previousLoading;
                data.loaded = true;
                Engine.EndSuspend();
            }
            sceneLoaded?.Invoke(new Scene(data.handle), mode);
        }
    }
}
