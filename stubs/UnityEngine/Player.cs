// Stand-in for Unity's player loop: its own frame driver (not Unity's API): steps frames the way Unity's player loop does; host/ and tests call it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    public static class Player
    {
        public const float FrameTime = 1f / 60f;

        static readonly List<(UnityEngine.Object obj, float at)> s_destroyQueue = new List<(UnityEngine.Object, float)>();
        static readonly Dictionary<string, Action<Scene>> s_sceneBuilders = new Dictionary<string, Action<Scene>>();

        // What a scene holds, since scenes are not written: the host registers, per scene name, the code
        // that adds that scene's root objects. A scene with no builder loads empty.
        public static void RegisterScene(string sceneName, Action<Scene> build) => s_sceneBuilders[sceneName] = build;

        internal static void BuildScene(string sceneName, Scene scene)
        {
            if (s_sceneBuilders.TryGetValue(sceneName, out var build)) build(scene);
            else Debug.LogWarning($"[Player] scene '{sceneName}' has no contents registered");
        }

        // A scene's object as Unity's scene loader makes it: the component's serialized fields are set from
        // JSON ({"asset":"Assets/..."} names an asset file) before the object wakes.
        public static Component CreateSceneObject(string name, Type component, string fieldsJson = null)
            => CreateSceneObject(name, (component, fieldsJson));

        // The same with several components on the object, in order; returns the last.
        public static Component CreateSceneObject(string name, params (Type component, string fieldsJson)[] components)
        {
            RunLoadHooks(beforeScene: true);
            var go = new GameObject(name);
            go.SetActive(false);
            Component c = null;
            foreach (var (component, fieldsJson) in components)
            {
                c = go.AddComponent(component);
                if (!string.IsNullOrEmpty(fieldsJson))
                {
                    using var doc = System.Text.Json.JsonDocument.Parse(fieldsJson);
                    FieldJson.Fill(doc.RootElement, c, AssetFiles.ObjectRef(go));
                }
                FieldJson.FillNulls(c);
            }
            go.SetActive(true);
            return c;
        }

        // A device's frames run in real time: when set (the host), a frame waits until the wall clock has caught up
        // with the frame clock, so realtime waits and the server's clock agree with the game's time.
        public static bool RealTime;
        static readonly System.Diagnostics.Stopwatch s_wall = new System.Diagnostics.Stopwatch();

        public static void Step()
        {
            if (!s_wall.IsRunning) s_wall.Start();
            if (RealTime)
            {
                double ahead = Time.unscaledTime + FrameTime - s_wall.Elapsed.TotalSeconds;
                if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
            RunLoadHooks(beforeScene: false);
            Time.Advance(FrameTime, s_wall.Elapsed.TotalSeconds);
            MainThread.Drain();
            Lifecycle.RunStarts();
            Lifecycle.Broadcast("FixedUpdate");
            Lifecycle.Broadcast("Update");
            Coroutine.Tick(false);
            SceneManager.ProcessPending();
            Lifecycle.Broadcast("LateUpdate");
            Coroutine.Tick(true);
            ProcessDestroys();
        }

        // Unity's load-time hooks: static methods marked [RuntimeInitializeOnLoadMethod], found once in the loaded
        // assemblies. At a start the ones before the scene run at the first scene object or first frame, whichever
        // comes first, and AfterSceneLoad at the first frame, after the scene's objects woke.
        static List<(RuntimeInitializeLoadType type, MethodInfo method)> s_loadHooks;
        static int s_loadHooksRun; // 0 none, 1 those before the scene, 2 all

        static readonly RuntimeInitializeLoadType[] BeforeSceneOrder =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad,
        };

        static List<(RuntimeInitializeLoadType, MethodInfo)> FindLoadHooks()
        {
            var hooks = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            var engine = typeof(RuntimeInitializeOnLoadMethodAttribute).Assembly;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || (asm != engine && !asm.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name))) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a != null && m.GetParameters().Length == 0 && !m.ContainsGenericParameters) hooks.Add((a.loadType, m));
                }
            }
            return hooks;
        }

        static void RunLoadHooks(bool beforeScene)
        {
            if (s_loadHooksRun == 2 || (beforeScene && s_loadHooksRun == 1)) return;
            s_loadHooks ??= FindLoadHooks();
            if (s_loadHooksRun == 0)
            {
                s_loadHooksRun = 1;
                foreach (var type in BeforeSceneOrder) InvokeHooks(type);
            }
            if (beforeScene) return;
            s_loadHooksRun = 2;
            InvokeHooks(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void InvokeHooks(RuntimeInitializeLoadType type)
        {
            foreach (var (t, m) in s_loadHooks)
            {
                if (t != type) continue;
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        // The app sent to the background (true) or brought back (false): OnApplicationPause on every active script, as on a device.
        public static void Pause(bool paused) => Lifecycle.BroadcastAll("OnApplicationPause", paused);

        public static int RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
            return frames;
        }

        // Steps until the condition holds; returns whether it did within maxFrames.
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
                if (Application.m_quitRequested) return condition();
                if (HasWaitingWork()) System.Threading.Thread.Sleep(1);
            }
            return condition();
        }

        // Real background work (HTTP) is in flight: give it wall-clock time instead of spinning frames.
        public static Func<bool> HasWaitingWork = () => UnityEngine.Networking.UnityWebRequest.InFlight > 0;

        internal static void QueueDestroy(UnityEngine.Object obj, float delay)
        {
            s_destroyQueue.Add((obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            foreach (var item in s_destroyQueue.ToArray())
            {
                if (item.at > Time.time) continue;
                s_destroyQueue.Remove(item);
                if (item.obj) item.obj.DestroyNow();
            }
        }

        // Drops every object, scene, coroutine and clock value, as a fresh start of the player.
        public static void Reset()
        {
            foreach (var go in GameObject.AllLoaded().Where(g => g.transform.parent == null).ToArray()) go.DestroyNow();
            s_destroyQueue.Clear();
            Coroutine.Reset();
            Lifecycle.Reset();
            SceneManager.Reset();
            Time.Reset();
            s_wall.Reset();
            Application.m_quitRequested = false;
            s_loadHooksRun = 0;
        }
    }
}
