// Stand-in for Unity's SceneManagement: scenes hold root objects; a load clears the old scene and asks the driver for the new one's contents.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }
    public enum LocalPhysicsMode { None, Physics2D, Physics3D }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
    }

    internal sealed class SceneData
    {
        static int s_next = 1;
        public readonly int handle = s_next++;
        public string name;
        public int buildIndex = -1;
        public bool loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData m_data;
        internal Scene(SceneData data) => m_data = data;
        internal SceneData Data => m_data;

        public string name { get => m_data?.name; set { if (m_data != null) m_data.name = value; } }
        public string path => m_data == null ? null : "Assets/Scenes/" + m_data.name + ".unity";
        public int buildIndex => m_data?.buildIndex ?? -1;
        public bool isLoaded => m_data != null && m_data.loaded;
        public bool isDirty => false;
        public int rootCount => m_data?.roots.Count ?? 0;
        public int handle => m_data?.handle ?? 0;
        public bool IsValid() => m_data != null;
        public GameObject[] GetRootGameObjects() => m_data?.roots.ToArray() ?? new GameObject[0];
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }

        public bool Equals(Scene other) => m_data == other.m_data;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.m_data == b.m_data;
        public static bool operator !=(Scene a, Scene b) => a.m_data != b.m_data;
    }

    public static class SceneManager
    {
        static readonly List<SceneData> s_scenes = new List<SceneData>();
        static SceneData s_active;
        static SceneData s_dontDestroy;
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static SceneData ActiveSceneData
        {
            get
            {
                if (s_active == null)
                {
                    s_active = new SceneData { name = "SampleScene", buildIndex = 0 };
                    s_scenes.Add(s_active);
                }
                return s_active;
            }
        }

        internal static SceneData DontDestroyScene => s_dontDestroy ??= new SceneData { name = "DontDestroyOnLoad" };

        internal static IEnumerable<SceneData> AllScenes()
        {
            foreach (var s in s_scenes.ToArray()) yield return s;
            if (s_dontDestroy != null) yield return s_dontDestroy;
        }

        internal static void Reset()
        {
            s_scenes.Clear();
            s_active = null;
            s_dontDestroy = null;
            s_pending.Clear();
        }

        public static int sceneCount => s_scenes.Count;
        public static int sceneCountInBuildSettings => s_scenes.Count;
        public static int loadedSceneCount => s_scenes.Count;

        public static Scene GetActiveScene() => new Scene(ActiveSceneData);
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Data == null || !s_scenes.Contains(scene.Data)) return false;
            var old = GetActiveScene();
            s_active = scene.Data;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_scenes[index]);
        public static Scene GetSceneByName(string name) => new Scene(s_scenes.FirstOrDefault(s => s.name == name));
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(s_scenes.FirstOrDefault(s => s.buildIndex == buildIndex));
        public static Scene CreateScene(string sceneName)
        {
            var data = new SceneData { name = sceneName };
            s_scenes.Add(data);
            return new Scene(data);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene) => go.MoveToScene(scene.Data);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex.ToString(), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex.ToString(), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex.ToString(), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(sceneBuildIndex.ToString(), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_pending.Add((sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            if (scene.Data != null) Unload(scene.Data);
            op.Complete();
            return op;
        }

        static void Unload(SceneData data)
        {
            foreach (var root in data.roots.ToArray()) root.DestroyNow();
            data.loaded = false;
            s_scenes.Remove(data);
            if (s_active == data) s_active = s_scenes.FirstOrDefault();
            sceneUnloaded?.Invoke(new Scene(data));
        }

        // Runs queued loads; with allowSceneActivation off, a load stops at 0.9 as Unity's does.
        internal static void ProcessPending()
        {
            foreach (var item in s_pending.ToArray())
            {
                if (!item.op.allowSceneActivation) { item.op.SetProgress(0.9f); continue; }
                s_pending.Remove(item);
                var old = GetActiveScene();
                if (item.mode == LoadSceneMode.Single)
                    foreach (var s in s_scenes.ToArray()) Unload(s);
                var data = new SceneData { name = item.name, buildIndex = int.TryParse(item.name, out var bi) ? bi : -1 };
                s_scenes.Add(data);
                if (item.mode == LoadSceneMode.Single || s_active == null) s_active = data;
                Time.LevelLoaded();
                Debug.Log($"[SceneManager] load scene '{item.name}' ({item.mode})");
                UnityStandIn.Player.BuildScene(item.name, new Scene(data));
                sceneLoaded?.Invoke(new Scene(data), item.mode);
                if (s_active == data) activeSceneChanged?.Invoke(old, new Scene(data));
                item.op.Complete();
            }
        }
    }
}
