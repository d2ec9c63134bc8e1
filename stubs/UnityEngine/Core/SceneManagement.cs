// Stand-in for UnityEngine.SceneManagement: scenes built by code from a table the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handleValue;
        internal string nameValue;
        internal int buildIndexValue;
        public string name => nameValue;
        public int buildIndex => buildIndexValue;
        public int handle => handleValue;
        public bool isLoaded => handleValue != 0;
        public bool IsValid() => handleValue != 0;
        public string path => nameValue == null ? "" : "Assets/Scenes/" + nameValue + ".unity";
        public int rootCount => GetRootGameObjects().Length;
        public GameObject[] GetRootGameObjects()
        {
            var h = handleValue;
            return GameObject.live.FindAll(g => !g.destroyed && g.transform.parent == null && g.scene.handleValue == h).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) => a.handleValue == b.handleValue;
        public static bool operator !=(Scene a, Scene b) => a.handleValue != b.handleValue;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handleValue;
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> table = new List<(string, Action)>();
        static Scene active;
        static int nextHandle = 1;
        static (string name, AsyncOperation op)? pending;
        internal static readonly Scene dontDestroyScene = new Scene { handleValue = -1, nameValue = "DontDestroyOnLoad", buildIndexValue = -1 };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        // Host side: the build index is the order of registration.
        public static void RegisterScene(string name, Action build)
        {
            int i = table.FindIndex(e => e.name == name);
            if (i >= 0) table[i] = (name, build); else table.Add((name, build));
        }
        public static bool IsLoading => pending != null;

        /// <summary>
        /// At most one scene is counted, since only one scene is ever loaded here, while Unity
        /// counts every loaded scene.
        /// </summary>
        public static int sceneCount => active.isLoaded ? 1 : 0;
        public static int sceneCountInBuildSettings => table.Count;
        public static Scene GetActiveScene() => active;
        /// <summary>
        /// The active scene is never changed: this gives true only when the scene is already
        /// active, whereas Unity makes any loaded scene active.
        /// </summary>
        public static bool SetActiveScene(Scene scene) => scene == active;
        /// <summary>
        /// The index is not checked and the one active scene is returned, where Unity throws for an
        /// index out of range.
        /// </summary>
        public static Scene GetSceneAt(int index) => active;
        public static Scene GetSceneByName(string name) => active.name == name ? active : default;
        public static Scene GetSceneByBuildIndex(int buildIndex) => active.buildIndex == buildIndex ? active : default;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored, so an Additive load replaces the scene just as Single does, unlike
        /// Unity, which adds it beside the loaded ones.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(sceneName, null);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            // The mode is ignored here as well, so an async load always replaces the scene.
            op.onActivate = () => Load(sceneName);
            PlayerLoopRunner.Track(op);
            return op;
        }
        static string NameOf(int index) => index >= 0 && index < table.Count ? table[index].name : throw new ArgumentException("Scene index " + index + " is not in the build");
        static void Request(string name, AsyncOperation op)
        {
            if (table.FindIndex(e => e.name == name) < 0) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            pending = (name, op);
        }

        // LoadScene takes effect between frames (the frame loop calls this at its start and end).
        internal static void ProcessPending()
        {
            if (pending is var (name, _)) { pending = null; Load(name); }
        }

        // Destroys every root object not kept by DontDestroyOnLoad, then builds the scene; Awake/OnEnable run after the
        // whole scene is built and its serialized fields are filled (SerializedFill), as when Unity loads a scene file.
        static void Load(string name)
        {
            int index = table.FindIndex(e => e.name == name);
            if (index < 0) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            var old = active;
            foreach (var go in GameObject.live.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) go.DestroyNow();
            PlayerLoopRunner.EndOfFrame();
            if (old.isLoaded) sceneUnloaded?.Invoke(old);
            active = new Scene { handleValue = nextHandle++, nameValue = name, buildIndexValue = index };
            activeSceneChanged?.Invoke(old, active);
            Time.levelLoadTime = Time.time;
            int firstNew = GameObject.live.Count;
            GameObject.suspendMessages++;
            try
            {
                table[index].build?.Invoke();
                var created = GameObject.live.GetRange(firstNew, GameObject.live.Count - firstNew);
                foreach (var go in created) foreach (var c in go.components.ToArray()) if (!(c is Transform)) SerializedFill.Fill(c, null);
            }
            finally { GameObject.suspendMessages--; }
            foreach (var go in GameObject.live.ToArray()) if (!go.destroyed && go.transform.parent == null && go.scene == active) go.RefreshHierarchy();
            // sceneLoaded always reports Single, since no additive loading happens here.
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
