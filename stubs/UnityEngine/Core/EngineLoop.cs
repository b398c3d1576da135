// Stand-in for the Unity player loop: the world of live objects, the message calls (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, delayed Destroy, scene loading and
// the frame loop. Tests step frames with Step(deltaTime); the host runs them in real time with Run().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal interface IEngineTick
    {
        void EngineTick(float deltaTime);
    }

    public static class EngineLoop
    {
        static readonly List<GameObject> world = new List<GameObject>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Component> enabledCalled = new HashSet<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly Dictionary<Tuple<Type, string, int>, MethodInfo> methodCache = new Dictionary<Tuple<Type, string, int>, MethodInfo>();
        static int buildDepth;
        static bool inFrame;
        static string pendingScene;
        static AsyncOperation pendingAsync;

        internal static bool BuildingAsset;

        /// <summary>Exceptions thrown by scripts: logged as Unity does, and kept here for tests.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static string ActiveSceneName { get; private set; } = "";

        public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }
        public static void RegisterResource(string path, Object asset) { resources[path] = asset; }

        /// <summary>Runs a builder with Awake/OnEnable held back until every object it makes is set up.</summary>
        public static void Build(Action builder)
        {
            buildDepth++;
            try { builder(); }
            finally { buildDepth--; }
            if (buildDepth == 0)
                foreach (var go in world.ToArray()) if (go.transform.parentInternal == null) Refresh(go);
        }

        /// <summary>Makes a prefab: an asset object that gets no messages until it is instantiated.</summary>
        public static GameObject Prefab(string name, Action<GameObject> builder)
        {
            bool was = BuildingAsset;
            BuildingAsset = true;
            try
            {
                var go = new GameObject(name);
                buildDepth++;
                try { builder(go); }
                finally { buildDepth--; }
                MarkAsset(go);
                return go;
            }
            finally { BuildingAsset = was; }
        }

        internal static void MarkAsset(GameObject go)
        {
            go.isAsset = true;
            world.Remove(go);
            foreach (Transform c in go.transform) MarkAsset(c.gameObject);
        }

        internal static void Register(GameObject go) { if (!go.isAsset) world.Add(go); }

        internal static IEnumerable<GameObject> LiveObjects() { return world.Where(g => !g.destroyed).ToArray(); }

        static bool Held(GameObject go) { return go.isAsset || buildDepth > 0; }

        internal static void ComponentAdded(Component c)
        {
            if (!Held(c.gameObject) && c.gameObject.activeInHierarchy) Refresh(c.gameObject);
        }

        internal static void ActivationChanged(GameObject go)
        {
            if (!Held(go)) Refresh(go);
        }

        /// <summary>Brings a hierarchy's messages in line with its activation: Awake, OnEnable, OnDisable.</summary>
        static void Refresh(GameObject go)
        {
            if (go.destroyed || go.isAsset) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.components.ToArray())
            {
                if (c.destroyed) continue;
                if (active && awoken.Add(c)) CallMessage(c, "Awake");
                bool shouldEnable = active && awoken.Contains(c) && (!(c is Behaviour) || ((Behaviour)c).enabled);
                if (shouldEnable && enabledCalled.Add(c)) CallMessage(c, "OnEnable");
                else if (!shouldEnable && enabledCalled.Remove(c)) CallMessage(c, "OnDisable");
                if (!active) foreach (var co in coroutines) if (co.owner == c) co.stopped = true;
            }
            foreach (var child in go.transform.children.ToArray()) Refresh(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.destroyed = true;
                world.Remove(go);
                if (go.transform.parentInternal != null) go.transform.parentInternal.children.Remove(go.transform);
                return;
            }
            var comp = obj as Component;
            // A Transform, or an object that is not a component, such as a ScriptableObject, is
            // only flagged as destroyed here. Unity refuses to destroy a Transform and logs an
            // error, and it sends OnDisable and OnDestroy to a destroyed ScriptableObject.
            if (comp == null || comp is Transform) { obj.destroyed = true; return; }
            DestroyComponent(comp);
            comp.gameObject.components.Remove(comp);
        }

        static void DestroyComponent(Component c)
        {
            if (enabledCalled.Remove(c)) CallMessage(c, "OnDisable");
            if (awoken.Remove(c)) CallMessage(c, "OnDestroy");
            started.Remove(c);
            c.destroyed = true;
            foreach (var co in coroutines) if (co.owner == c) co.stopped = true;
        }

        // ---- messages ----

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = Tuple.Create(type, name, argCount);
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && t != typeof(Component) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition);
            methodCache[key] = m;
            return m;
        }

        internal static void CallMessage(Component c, string name, params object[] args)
        {
            var m = FindMethod(c.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                var result = m.Invoke(c, args);
                // Any message whose method returns an enumerator starts as a coroutine here, Awake
                // and Update included, while Unity runs only some messages, such as Start, as
                // coroutines.
                if (result is IEnumerator routine && c is MonoBehaviour mb && !c.destroyed) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        internal static void SendMessage(GameObject go, string name, params object[] args)
        {
            foreach (var c in go.components.ToArray()) if (!c.destroyed) CallMessage(c, name, args);
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---- coroutines ----

        internal static void StartCoroutine(Coroutine co)
        {
            coroutines.Add(co);
            Advance(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines)
                if (co.owner == owner && (routine == null || co.routine == routine)) co.stopped = true;
        }

        static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            co.yieldedFrame = Time.frameCount;
            while (co.stack.Count > 0)
            {
                if (co.stopped || co.owner.destroyed) break;
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); co.stopped = true; break; }
                if (!more) { co.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { co.stack.Push(nested); continue; }
                co.waitingOn = y is WaitForSeconds w ? (object)(Time.time + w.seconds) : y ?? co;
                return;
            }
            co.finished = true;
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            var w = co.waitingOn;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || co.yieldedFrame == Time.frameCount) return false;
            if (w is float until) return Time.time >= until;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (w is Coroutine other && other != co) return other.finished || other.stopped;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.finished || co.stopped || co.owner.destroyed) continue;
                if (!co.owner.gameObject.activeInHierarchy) { co.stopped = true; continue; }
                if (Ready(co, endOfFrame)) Advance(co);
            }
            coroutines.RemoveAll(c => c.finished || c.stopped || c.owner.destroyed);
        }

        // ---- the frame ----

        static IEnumerable<Component> LiveComponents()
        {
            foreach (var go in world.ToArray())
                if (!go.destroyed && go.activeInHierarchy)
                    foreach (var c in go.components.ToArray()) yield return c;
        }

        static bool Running(Component c)
        {
            return !c.destroyed && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled) && awoken.Contains(c);
        }

        /// <summary>Steps one frame of deltaTime seconds.</summary>
        public static void Step(float deltaTime)
        {
            inFrame = true;
            Time.Advance(deltaTime);
            Networking.NetworkClient.UpdateClients();
            PhysicsWorld.Step();
            // This loop sends no FixedUpdate message, unlike Unity, which calls it on a fixed
            // timestep.
            var comps = LiveComponents().ToList();
            foreach (var c in comps)
                if (c is MonoBehaviour && Running(c) && started.Add(c)) CallMessage(c, "Start");
            foreach (var c in comps)
                if (Running(c) && started.Contains(c)) CallMessage(c, "Update");
            foreach (var c in comps)
                if (c is IEngineTick tick && Running(c)) tick.EngineTick(deltaTime);
            RunCoroutines(false);
            foreach (var c in comps)
                if (Running(c) && started.Contains(c)) CallMessage(c, "LateUpdate");
            RunCoroutines(true);
            foreach (var d in destroyQueue.ToArray())
                if (d.Value <= Time.time) { destroyQueue.Remove(d); DestroyNow(d.Key); }
            inFrame = false;
            // An asynchronous load takes a few frames, its progress rising by a quarter each.
            if (pendingAsync != null)
            {
                // The pace is fixed: three frames raise progress to 0.75 and the fourth loads the
                // scene, whatever it holds. In Unity, progress follows the actual loading work.
                if (pendingAsync.progress < 0.75f) pendingAsync.progress += 0.25f;
                else { var op = pendingAsync; pendingAsync = null; LoadNow(pendingScene); op.progress = 1f; op.isDone = true; pendingScene = null; }
            }
            else if (pendingScene != null) { var name = pendingScene; pendingScene = null; LoadNow(name); }
        }

        /// <summary>Runs frames in real time at Application.targetFrameRate until Application.Quit.</summary>
        public static void Run()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            double last = 0;
            while (!Application.quitting)
            {
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double now = clock.Elapsed.TotalSeconds;
                Step((float)Math.Max(now - last, 1.0 / fps));
                last = now;
                double sleep = 1.0 / fps - (clock.Elapsed.TotalSeconds - now);
                if (sleep > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(sleep));
            }
        }

        /// <summary>Clears the world between tests: every object destroyed, time and network reset.</summary>
        public static void Reset()
        {
            foreach (var go in world.ToArray()) if (go.transform.parentInternal == null) DestroyNow(go);
            world.Clear(); awoken.Clear(); enabledCalled.Clear(); started.Clear(); coroutines.Clear(); destroyQueue.Clear();
            Networking.NetworkClient.ShutdownAll();
            Networking.NetworkServerSimple.StopAll();
            PhysicsWorld.Reset();
            pendingScene = null; pendingAsync = null; ActiveSceneName = "";
            Exceptions.Clear();
            Time.Reset();
            Application.quitting = false;
            Input.Reset();
        }

        // ---- scenes ----

        internal static void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered by the host");
            // Outside a frame the scene loads at once in this stub, while Unity's LoadScene
            // completes in the next frame.
            if (inFrame) pendingScene = name;
            else LoadNow(name);
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            if (!scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered by the host");
            pendingScene = name;
            pendingAsync = new AsyncOperation();
            return pendingAsync;
        }

        static void LoadNow(string name)
        {
            foreach (var go in world.ToArray())
                if (!go.destroyed && go.transform.parentInternal == null && !go.dontDestroyOnLoad) DestroyNow(go);
            ActiveSceneName = name;
            Build(scenes[name]);
        }
    }
}
