// Stand-in for Unity's SceneManagement: scenes hold root objects; a load clears the old scene and asks the driver for the new one's contents.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }
    public enum LocalPhysicsMode { None }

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

        public string name { get => m_data?.name; set { if (m_data != null) m_data.name = value; } }
        /// <summary>
        /// The path is always built from a fixed folder and the scene's name, where Unity gives the
        /// scene asset's real path.
        /// </summary>
        public string path => m_data == null ? null : "Assets/Scenes/" + m_data.name + ".unity";
        public int handle => m_data?.handle ?? 0;

        public bool Equals(Scene other) => m_data == other.m_data;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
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
                    // The first scene here is always named SampleScene with build index 0, where
                    // Unity starts in the first scene of the build.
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

        public static Scene GetActiveScene() => new Scene(ActiveSceneData);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_pending.Add((sceneName, mode, op));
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
                // The build index comes from parsing the name as a number, else -1, where Unity
                // takes it from the build settings' scene list.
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
