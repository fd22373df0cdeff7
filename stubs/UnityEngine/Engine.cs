// Stand-in for the engine's player loop (UnityEngine): the object registry, lifecycle messages by reflection,
// the frame (fixed steps with physics, Start, Update, coroutines, Invoke, LateUpdate, deferred destroys), Time,
// yield instructions and scene loading. The host registers scene builders and drives frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> pendingRefresh = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<(string name, LoadSceneMode mode)> pendingLoads = new List<(string, LoadSceneMode)>();
        private static int deferDepth;

        /// <summary>Length of one frame the host advances the clock by.</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>Registers a named scene builder; a load runs it with lifecycle messages held until it returns.</summary>
        public static void AddScene(string name, Action build) { scenes[name] = build; }

        public static IEnumerable<T> AllComponents<T>()
        {
            return Objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToArray()).OfType<T>()
                .Where(c => !((Object)(object)c).destroyed);
        }

        /// <summary>Destroys every object (with OnDisable/OnDestroy), clears time, scenes and the devices' input.</summary>
        public static void Reset()
        {
            foreach (GameObject g in Objects.Where(g => g.transform.parent == null).ToArray())
                DestroyNow(g);
            Objects.Clear();
            pendingRefresh.Clear();
            destroyQueue.Clear();
            routines.Clear();
            invokes.Clear();
            scenes.Clear();
            pendingLoads.Clear();
            deferDepth = 0;
            SceneManager.ResetState();
            Time.ResetState();
            foreach (Type t in typeof(Engine).Assembly.GetTypes())
                if (t != typeof(Engine) && t != typeof(SceneManager) && t != typeof(Time))
                    t.GetMethod("ResetState", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(null, null);
        }

        internal static void Register(GameObject g) { Objects.Add(g); }

        // ---- lifecycle ----

        internal static void BeginDefer() { deferDepth++; }

        internal static void EndDefer()
        {
            if (--deferDepth > 0)
                return;
            while (pendingRefresh.Count > 0)
            {
                MonoBehaviour mb = pendingRefresh[0];
                pendingRefresh.RemoveAt(0);
                Refresh(mb);
            }
        }

        internal static void RefreshTree(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
                if (c is MonoBehaviour mb)
                    Refresh(mb);
            foreach (Transform child in g.transform.Children)
                RefreshTree(child.gameObject);
        }

        /// <summary>Runs Awake when the object first becomes active, OnEnable/OnDisable when the behaviour's live state
        /// (enabled and active in hierarchy) changes.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            if (deferDepth > 0)
            {
                if (!pendingRefresh.Contains(mb))
                    pendingRefresh.Add(mb);
                return;
            }
            bool active = !mb.destroyed && mb.gameObject.activeInHierarchy;
            if (active && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                active = !mb.destroyed && mb.gameObject.activeInHierarchy;
            }
            bool live = active && mb.enabled && mb.awoken;
            if (live == mb.live)
                return;
            mb.live = live;
            if (!mb.gameObject.activeInHierarchy)
                StopCoroutines(mb, null);
            Call(mb, live ? "OnEnable" : "OnDisable");
        }

        private static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m))
                return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return methods[(type, name)] = m;
        }

        internal static bool Call(MonoBehaviour mb, string name, object arg = null)
        {
            MethodInfo m = Find(mb.GetType(), name);
            if (m == null)
                return false;
            try
            {
                object result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator e && mb.gameObject.activeInHierarchy)
                    StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogError(ex.InnerException.ToString());
            }
            return true;
        }

        /// <summary>Sends a message (e.g. OnTriggerEnter) to every behaviour of the object that declares it.</summary>
        public static void SendMessage(GameObject go, string method, object arg)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && go.activeInHierarchy)
                    Call(mb, method, arg);
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float time) { destroyQueue.Add((obj, time)); }

        /// <summary>
        /// Destroying a Transform here destroys its whole game object, whereas Unity refuses to
        /// destroy a Transform component and logs an error.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject g)
            {
                foreach (Transform child in g.transform.Children)
                    DestroyNow(child.gameObject);
                foreach (Component c in g.components.ToArray())
                    DestroyComponent(c);
                g.transform.DetachFromParent();
                g.destroyed = true;
                Objects.Remove(g);
            }
            else if (obj is Transform t)
                DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
                obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.live)
                {
                    mb.live = false;
                    Call(mb, "OnDisable");
                }
                StopCoroutines(mb, null);
                CancelInvoke(mb, null);
                if (mb.awoken)
                    Call(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        // ---- coroutines and Invoke ----

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator root;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object waiting;
            public float waitUntil;
            public bool done;
            public int frame = Time.frameCount; // a yield resumes on a later frame than the start
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e)
        {
            var r = new Routine { owner = owner, root = e };
            r.stack.Push(e);
            routines.Add(r);
            Advance(r);
            return new Coroutine();
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator e)
        {
            foreach (Routine r in routines.Where(r => r.owner == (object)owner && (e == null || r.root == e)).ToArray())
            {
                r.done = true;
                routines.Remove(r);
            }
        }

        private static bool Ready(Routine r)
        {
            switch (r.waiting)
            {
                case WaitForSeconds _: return Time.time >= r.waitUntil - 1e-5f;
                case WaitUntil u: return u.predicate();
                // Any other yielded value, including the empty Coroutine that StartCoroutine
                // returns or an AsyncOperation, is ready on the next frame. In Unity, yielding a
                // Coroutine waits until that coroutine finishes, and yielding an AsyncOperation
                // waits until the load is done.
                default: return true;
            }
        }

        /// <summary>Runs a coroutine up to its next yield; a yielded IEnumerator runs nested.</summary>
        private static void Advance(Routine r)
        {
            while (!r.done)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.ToString());
                    more = false;
                    r.stack.Clear();
                }
                if (!more)
                {
                    if (r.stack.Count > 0)
                        r.stack.Pop();
                    if (r.stack.Count == 0)
                    {
                        r.done = true;
                        routines.Remove(r);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    continue;
                }
                r.waiting = y;
                if (y is WaitForSeconds w)
                    r.waitUntil = Time.time + w.seconds;
                if (y is WaitUntil u && u.predicate())
                    r.waiting = null;
                return;
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay) { invokes.Add((owner, method, Time.time + delay)); }

        internal static void CancelInvoke(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method)); }


        // ---- the frame ----

        private static IEnumerable<MonoBehaviour> Live()
        {
            return Objects.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>().Where(m => m.live && !m.destroyed).ToArray();
        }

        /// <summary>Runs the engine for the given number of seconds of frames.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames; i++)
                Frame();
        }

        /// <summary>One frame: scene loads, fixed steps, Start, Update, coroutines, Invoke, LateUpdate, destroys.</summary>
        public static void Frame()
        {
            LoadPendingScenes();
            Time.Advance(FrameTime);
            float frameDelta = Time.deltaTime;
            // The fixed steps catch up with no maximumDeltaTime cap, unlike Unity, which limits
            // how many fixed steps one slow frame can run.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Live())
                    if (mb.live)
                        Call(mb, "FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;
            foreach (MonoBehaviour mb in Live())
                if (mb.live && !mb.started)
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            foreach (MonoBehaviour mb in Live())
                if (mb.live && mb.started)
                    Call(mb, "Update");
            foreach (Routine r in routines.ToArray())
                if (!r.done && r.frame != Time.frameCount && Ready(r))
                    Advance(r);
            foreach (var inv in invokes.Where(i => i.time <= Time.time + 1e-5f).ToArray())
            {
                invokes.Remove(inv);
                if (!inv.owner.destroyed)
                    Call(inv.owner, inv.method);
            }
            foreach (MonoBehaviour mb in Live())
                if (mb.live && mb.started)
                    Call(mb, "LateUpdate");
            foreach (var d in destroyQueue.Where(d => d.time <= Time.time + 1e-5f).ToArray())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void QueueLoad(string name, LoadSceneMode mode) { pendingLoads.Add((name, mode)); }

        private static void LoadPendingScenes()
        {
            var loads = pendingLoads.ToArray();
            pendingLoads.Clear();
            foreach (var (name, mode) in loads)
            {
                if (mode == LoadSceneMode.Single)
                    foreach (GameObject g in Objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToArray())
                        DestroyNow(g);
                Scene scene = SceneManager.Begin(name, mode);
                BeginDefer();
                try
                {
                    scenes[name]();
                }
                finally
                {
                    EndDefer();
                }
                SceneManager.RaiseLoaded(scene, mode);
            }
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>
        /// Every frame advances by the same given length, so deltaTime is always that length times
        /// timeScale and unscaledTime grows by exactly that length. Unity measures elapsed real
        /// time instead.
        /// </summary>
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void ResetState()
        {
            time = deltaTime = fixedTime = unscaledTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int handle { get; internal set; }
        /// <summary>
        /// This only checks that a handle was assigned, so a Scene replaced by a later Single load
        /// still reports loaded and SetActiveScene accepts it. In Unity, that scene no longer
        /// counts as loaded.
        /// </summary>
        public bool isLoaded { get { return handle != 0; } }
    }

    public class AsyncOperation : YieldInstruction { }

    public static class SceneManager
    {
        private static Scene active;
        private static int nextHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static void ResetState()
        {
            active = default(Scene);
            sceneLoaded = null;
        }

        /// <summary>
        /// Before any scene has loaded, this returns a default Scene whose isLoaded is false,
        /// whereas Unity always has an active scene.
        /// </summary>
        public static Scene GetActiveScene() { return active; }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                return false;
            active = scene;
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Queue(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return Queue(sceneName, mode) ? new AsyncOperation() : null;
        }

        private static bool Queue(string sceneName, LoadSceneMode mode)
        {
            if (sceneName == null || !Engine.scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return false;
            }
            Engine.QueueLoad(sceneName, mode);
            return true;
        }

        internal static Scene Begin(string name, LoadSceneMode mode)
        {
            var scene = new Scene { name = name, handle = ++nextHandle };
            if (mode == LoadSceneMode.Single || !active.isLoaded)
                active = scene;
            return scene;
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }
    }
}
