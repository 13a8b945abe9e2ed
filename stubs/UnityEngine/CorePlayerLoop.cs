// Stand-in for Unity's player loop and Time (Unity can't be had here). PlayerLoop.Frame() runs one frame:
//   Time advances by a fixed step (Time.FrameStep, 1/60 s, times timeScale for scaled time; unscaled time by the wall
//   clock when Paced); Start for components not yet started; FixedUpdate (steps of Time.fixedDeltaTime); Update;
//   coroutines; Invoke timers; LateUpdate; BeforeGui; the OnGUI pass (GUI.RunGuiPass); WaitForEndOfFrame coroutines;
//   objects destroyed this frame; Input.EndFrame() and InputSystem.InputState.EndFrame().
// Messages (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit) are
// found by reflection on any component type (any access modifier, cached per type); order is [DefaultExecutionOrder] then
// creation order. An exception in a message is logged with Debug.LogException and the loop goes on.
// Clock choice: time/unscaledTime/realtimeSinceStartup advance only in Frame(). Unpaced (tests), every clock is simulated
// by the fixed step, so runs are deterministic; set PlayerLoop.Paced for Run() to sleep so that frames keep to the real
// clock (a host or server), and then unscaledDeltaTime is the wall-clock time since the last frame, as in an engine (the
// frame rate that PerfHud measures is the one the machine reaches); scaled time keeps the fixed step.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        public static float FrameStep = 1f / 60f;
        static double t, ut;
        static float dt, udt;
        static int frames;
        static float scale = 1f;
        internal static bool inFixed;
        static readonly Stopwatch wall = Stopwatch.StartNew();
        static double lastWall = -1;

        /// <summary>
        /// Inside FixedUpdate this still gives the frame's time; Unity gives Time.fixedTime there.
        /// </summary>
        public static float time => (float)t;
        internal static double timeAsDouble => t;
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledTime => (float)ut;
        public static double unscaledTimeAsDouble => ut;
        public static float unscaledDeltaTime => udt;
        /// <summary>
        /// This is the same value as unscaledTime, so it stands still within a frame; Unity reads
        /// the real clock at each call.
        /// </summary>
        public static float realtimeSinceStartup => (float)ut;
        public static double realtimeSinceStartupAsDouble => ut;
        public static int frameCount => frames;
        public static float timeScale { get => scale; set => scale = Math.Max(0f, value); }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance()
        {
            frames++;
            udt = FrameStep;
            if (PlayerLoop.Paced)
            {
                double w = wall.Elapsed.TotalSeconds;
                if (lastWall >= 0) udt = (float)(w - lastWall);
                lastWall = w;
            }
            dt = FrameStep * scale;
            ut += udt;
            t += dt;
        }

        internal static void Reset()
        {
            t = ut = 0; dt = udt = 0f; frames = 0; scale = 1f; inFixed = false; lastWall = -1;
        }
    }

    public static class PlayerLoop
    {
        internal sealed class Messages
        {
            internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;
            internal int order;
            internal bool loop;
        }

        sealed class Invocation
        {
            internal MonoBehaviour owner;
            internal string name;
            internal MethodInfo method;
            internal double at;
            internal bool gone;
        }

        static readonly Dictionary<Type, Messages> msgCache = new Dictionary<Type, Messages>();
        static readonly HashSet<GameObject> gameObjects = new HashSet<GameObject>();
        static readonly List<Component> scripts = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly HashSet<Object> pendingSet = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly List<KeyValuePair<Object, double>> timedDestroy = new List<KeyValuePair<Object, double>>();
        static readonly List<Action> guiCalls = new List<Action>();
        static Component[] snap = new Component[64];
        static bool inFrame, quitting, scriptsDirty;
        static double fixedTime;

        public static bool QuitRequested { get; private set; }
        public static int ExitCode { get; private set; }
        // Run() dorme entre quadros para seguir o relógio real (cliente/servidor de verdade).
        public static bool Paced;
        // Ganchos do condutor (teste ou host): antes de cada quadro e logo antes do passo OnGUI.
        public static Action BeforeFrame, BeforeGui;

        // ---------------- frames ----------------
        public static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("PlayerLoop.Frame() called from inside a frame.");
            inFrame = true;
            try
            {
                Safe(BeforeFrame);
                Time.Advance();
                int n = scripts.Count;
                if (snap.Length < n) snap = new Component[Math.Max(n, snap.Length * 2)];
                scripts.CopyTo(snap);

                for (int i = 0; i < n; i++)
                {
                    var c = snap[i];
                    if (c.started || !Running(c)) continue;
                    c.started = true;
                    if (c.msgs.Start != null)
                    {
                        object r = Call(c, c.msgs.Start);
                        if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb && Running(c)) mb.StartCoroutine(e);
                    }
                }

                int steps = 0;
                while (fixedTime + Time.fixedDeltaTime <= Time.timeAsDouble)
                {
                    fixedTime += Time.fixedDeltaTime;
                    // After 8 fixed steps in one frame, the rest of the owed time is dropped by
                    // moving fixedTime up to the frame time; Unity bounds this catch-up with
                    // Time.maximumDeltaTime instead.
                    if (++steps > 8) { fixedTime = Time.timeAsDouble; break; }
                    Time.inFixed = true;
                    try
                    {
                        for (int i = 0; i < n; i++)
                        {
                            var c = snap[i];
                            if (c.fixedCall != null && c.started && Running(c)) Safe(c.fixedCall);
                        }
                    }
                    finally { Time.inFixed = false; }
                }

                for (int i = 0; i < n; i++)
                {
                    var c = snap[i];
                    if (c.updateCall != null && c.started && Running(c)) Safe(c.updateCall);
                }

                RunCoroutines(false);
                RunInvokes();

                for (int i = 0; i < n; i++)
                {
                    var c = snap[i];
                    if (c.lateCall != null && c.started && Running(c)) Safe(c.lateCall);
                }

                Safe(BeforeGui);
                guiCalls.Clear();
                for (int i = 0; i < n; i++)
                {
                    var c = snap[i];
                    if (c.guiCall != null && Running(c)) guiCalls.Add(c.guiCall);
                }
                try { GUI.RunGuiPass(guiCalls); }
                catch (Exception e) { Debug.LogException(Unwrap(e)); }
                guiCalls.Clear();

                RunCoroutines(true);
                ProcessDestroys();
                Array.Clear(snap, 0, n);
                Safe(Input.EndFrame);
                Safe(InputSystem.InputState.EndFrame);
            }
            finally { inFrame = false; }
        }

        public static void Run(int maxFrames = -1)
        {
            var clock = Stopwatch.StartNew();
            double due = 0;
            for (int n = 0; !QuitRequested && (maxFrames < 0 || n < maxFrames); n++)
            {
                Frame();
                if (Paced)
                {
                    due += Time.FrameStep;
                    double wait = due - clock.Elapsed.TotalSeconds;
                    if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                    else if (wait < -1) due = clock.Elapsed.TotalSeconds;
                }
            }
            if (QuitRequested) DestroyAll();
        }

        // Descarrega a cena: destrói tudo (OnDisable/OnDestroy) e zera o laço, o relógio e o pedido de saída.
        public static void Reset()
        {
            DestroyAll();
            gameObjects.Clear();
            scripts.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            pendingSet.Clear();
            timedDestroy.Clear();
            Time.Reset();
            fixedTime = 0;
            QuitRequested = quitting = false;
            ExitCode = 0;
        }

        static void DestroyAll()
        {
            foreach (var go in AllGameObjects())
                if (Object.Alive(go) && go.transform.parentT == null) go.DestroyNow();
        }

        // ---------------- quit ----------------
        internal static void RequestQuit(int exitCode)
        {
            if (quitting) return;
            foreach (Func<bool> h in Application.WantsToQuitHandlers())
            {
                try { if (!h()) return; }
                catch (Exception e) { Debug.LogException(e); }
            }
            quitting = true;
            ExitCode = exitCode;
            foreach (var go in AllGameObjects())
                foreach (var c in go.comps.ToArray())
                    if (Object.Alive(c) && c.msgs?.OnApplicationQuit != null) Call(c, c.msgs.OnApplicationQuit);
            Application.RaiseQuitting();
            try { PlayerPrefs.Save(); } catch (Exception e) { Debug.LogException(e); }
            QuitRequested = true;
        }

        // ---------------- [RuntimeInitializeOnLoadMethod] ----------------
        static readonly RuntimeInitializeLoadType[] PhaseOrder =
            { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad };

        public static void RunInitializeHooks(params Assembly[] assemblies)
        {
            foreach (var asm in assemblies) RunInitializeHooks(asm);
        }

        // Sem fases: todas, na ordem SubsystemRegistration, BeforeSceneLoad, AfterSceneLoad.
        public static void RunInitializeHooks(Assembly assembly, params RuntimeInitializeLoadType[] phases)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
            var hooks = new List<(int rank, string key, MethodInfo m)>();
            foreach (var t in types)
            {
                if (t.ContainsGenericParameters) continue;
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a == null || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                    if (phases != null && phases.Length > 0 && Array.IndexOf(phases, a.loadType) < 0) continue;
                    hooks.Add((Array.IndexOf(PhaseOrder, a.loadType), t.FullName + "." + m.Name, m));
                }
            }
            // Hooks of one phase run in ordinal order of type and method name; Unity gives no
            // order between them.
            foreach (var h in hooks.OrderBy(x => x.rank).ThenBy(x => x.key, StringComparer.Ordinal))
            {
                try { h.m.Invoke(null, null); }
                catch (Exception e) { Debug.LogException(Unwrap(e)); }
            }
        }

        // ---------------- objects ----------------
        internal static void AddGameObject(GameObject go) => gameObjects.Add(go);
        internal static void RemoveGameObject(GameObject go) => gameObjects.Remove(go);
        internal static List<GameObject> AllGameObjects()
        {
            var l = new List<GameObject>(gameObjects);
            l.Sort((a, b) => a.instanceId.CompareTo(b.instanceId));
            return l;
        }
        internal static GameObject[] SceneRoots() =>
            AllGameObjects().Where(g => g.transform.parentT == null && !g.dontDestroy).ToArray();

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) timedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + t));
            else if (pendingSet.Add(obj)) pendingDestroy.Add(obj);
        }

        static void ProcessDestroys()
        {
            for (int i = timedDestroy.Count - 1; i >= 0; i--)
                if (timedDestroy[i].Value <= Time.timeAsDouble)
                {
                    if (pendingSet.Add(timedDestroy[i].Key)) pendingDestroy.Add(timedDestroy[i].Key);
                    timedDestroy.RemoveAt(i);
                }
            for (int round = 0; round < 16 && pendingDestroy.Count > 0; round++)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                pendingSet.Clear();
                foreach (var o in list)
                {
                    try { if (Object.Alive(o)) o.DestroyNow(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            if (scriptsDirty)
            {
                scriptsDirty = false;
                scripts.RemoveAll(c => c.destroyed);
            }
            if (timedDestroy.Count > 0) timedDestroy.RemoveAll(p => !Object.Alive(p.Key));
        }

        // ---------------- components ----------------
        static bool Running(Component c) => c.enabledCalled && !c.destroyed;
        static bool IsEnabled(Component c) => !(c is Behaviour b) || b.enabledField;

        internal static Messages Info(Type t)
        {
            lock (msgCache)
            {
                if (msgCache.TryGetValue(t, out var m)) return m;
                m = new Messages
                {
                    Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"), Update = Find(t, "Update"),
                    LateUpdate = Find(t, "LateUpdate"), FixedUpdate = Find(t, "FixedUpdate"), OnGUI = Find(t, "OnGUI"),
                    OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy"), OnApplicationQuit = Find(t, "OnApplicationQuit"),
                };
                m.loop = m.Start != null || m.Update != null || m.LateUpdate != null || m.FixedUpdate != null || m.OnGUI != null;
                var order = t.GetCustomAttribute<DefaultExecutionOrder>(true);
                m.order = order != null ? order.order : 0;
                msgCache[t] = m;
                return m;
            }
        }

        static MethodInfo Find(Type t, string name)
        {
            for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component) && k != typeof(Object); k = k.BaseType)
            {
                var m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null && !m.ContainsGenericParameters) return m;
            }
            return null;
        }

        static Action MakeCall(Component c, MethodInfo m)
        {
            if (m == null) return null;
            if (m.ReturnType == typeof(void)) return (Action)Delegate.CreateDelegate(typeof(Action), c, m);
            return () => m.Invoke(c, null);
        }

        internal static void Register(Component c)
        {
            var m = c.msgs = Info(c.GetType());
            c.updateCall = MakeCall(c, m.Update);
            c.lateCall = MakeCall(c, m.LateUpdate);
            c.fixedCall = MakeCall(c, m.FixedUpdate);
            if (m.OnGUI != null)
            {
                var raw = MakeCall(c, m.OnGUI);
                var mb = c as MonoBehaviour;
                c.guiCall = () =>
                {
                    if (!Running(c)) return;
                    if (mb != null && !mb.useGUILayout && Event.current != null && Event.current.type == EventType.Layout) return;
                    try { raw(); }
                    catch (Exception e)
                    {
                        var x = Unwrap(e);
                        if (!(x is ExitGUIException)) Debug.LogException(x);
                    }
                };
            }
            if (!m.loop) return;
            int lo = 0, hi = scripts.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (scripts[mid].msgs.order <= m.order) lo = mid + 1; else hi = mid;
            }
            scripts.Insert(lo, c);
        }

        internal static void Unregister(Component c)
        {
            if (c.msgs != null && c.msgs.loop) scriptsDirty = true;
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); CancelInvokes(mb, null); }
        }

        // Awake (uma vez, com o objeto ativo) e depois OnEnable se habilitado.
        internal static void Wake(Component c)
        {
            if (c.awoken || !Object.Alive(c)) return;
            c.awoken = true;
            if (c.msgs.Awake != null) Call(c, c.msgs.Awake);
            RefreshEnabled(c);
        }

        internal static void RefreshEnabled(Component c)
        {
            bool on = Object.Alive(c) && c.awoken && IsEnabled(c) && c.go != null && c.go.activeInHierarchy;
            if (on && !c.enabledCalled)
            {
                c.enabledCalled = true;
                if (c.msgs.OnEnable != null) Call(c, c.msgs.OnEnable);
            }
            else if (!on && c.enabledCalled)
            {
                c.enabledCalled = false;
                if (c.msgs.OnDisable != null) Call(c, c.msgs.OnDisable);
            }
        }

        internal static void ActivationChanged(GameObject root)
        {
            var gos = new List<GameObject>();
            Collect(root.transform, gos);
            foreach (var g in gos)
            {
                if (g.destroyed) continue;
                bool active = g.activeInHierarchy;
                foreach (var c in g.comps.ToArray())
                {
                    if (!Object.Alive(c)) continue;
                    if (active) { if (!c.awoken) Wake(c); else RefreshEnabled(c); }
                    else
                    {
                        RefreshEnabled(c);
                        if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    }
                }
            }
        }
        static void Collect(Transform t, List<GameObject> l)
        {
            l.Add(t.go);
            foreach (var ch in t.children) Collect(ch, l);
        }

        internal static void Disable(Component c)
        {
            if (c.enabledCalled)
            {
                c.enabledCalled = false;
                if (c.msgs.OnDisable != null) Call(c, c.msgs.OnDisable);
            }
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); CancelInvokes(mb, null); }
        }

        internal static void SendDestroy(Component c)
        {
            if (c.awoken && c.msgs.OnDestroy != null) Call(c, c.msgs.OnDestroy);
        }

        static object Call(Component c, MethodInfo m)
        {
            try { return m.Invoke(c, null); }
            catch (Exception e) { Debug.LogException(Unwrap(e)); return null; }
        }

        static void Safe(Action a)
        {
            if (a == null) return;
            try { a(); }
            catch (Exception e) { Debug.LogException(Unwrap(e)); }
        }

        static Exception Unwrap(Exception e)
        {
            while (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            return e;
        }

        // ---------------- coroutines and Invoke ----------------
        internal static void AddCoroutine(Coroutine co) => coroutines.Add(co);

        static void RunCoroutines(bool endOfFrame)
        {
            int n = coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                var co = coroutines[i];
                if (co.Ready(endOfFrame)) co.Step();
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float delay)
        {
            MethodInfo m = null;
            for (var k = owner.GetType(); k != null && m == null && k != typeof(MonoBehaviour); k = k.BaseType)
                m = k.GetMethod(name ?? "", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            if (m == null) { Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called."); return; }
            invokes.Add(new Invocation { owner = owner, name = name, method = m, at = Time.timeAsDouble + delay });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string name)
        {
            foreach (var i in invokes)
                if (i.owner == owner && (name == null || i.name == name)) i.gone = true;
        }

        static void RunInvokes()
        {
            int n = invokes.Count;
            for (int k = 0; k < n; k++)
            {
                var i = invokes[k];
                if (i.gone) continue;
                if (!Object.Alive(i.owner)) { i.gone = true; continue; }
                if (Time.timeAsDouble < i.at) continue;
                i.gone = true;
                Call(i.owner, i.method);
            }
            invokes.RemoveAll(i => i.gone);
        }
    }
}
