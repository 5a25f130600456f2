// Unity engine stand-in: the player loop. Runs the callbacks, coroutines, invokes, async continuations
// and deferred destroys of every frame, as Unity's main thread does; the host calls Frame().
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Runs one frame of the player loop per Frame() call, in this order: pending Starts, as many
    /// FixedUpdate steps as fit into Time.time, Update, posted async continuations, coroutines,
    /// invokes, LateUpdate, end-of-frame coroutines and due destroys. Behaviours join the tracked
    /// list once Awake has run. Coroutines and invokes sit in shared lists that are polled every
    /// frame, and all of it assumes the thread that last called Frame. With Paced set, each frame
    /// sleeps until Time.deltaTime of real time has passed.
    /// </summary>
    public static class Engine
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        private static readonly List<(Object obj, float time)> s_Destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static float s_FixedTime;
        private static int s_MainThread = Thread.CurrentThread.ManagedThreadId;

        /// <summary>The context async continuations and Task.Delay resume on; the loop pumps it each frame.</summary>
        public static readonly LoopSynchronizationContext SyncContext = new LoopSynchronizationContext();

        /// <summary>When set, each frame lasts at least Time.deltaTime of real time, so real-time waits line up with frames.</summary>
        public static bool Paced = true;

        /// <summary>False once Application.Quit is called.</summary>
        public static bool Running { get; internal set; } = true;

        /// <summary>Raised at the start of each frame, before any callback (the host applies its input here).</summary>
        public static event Action FrameStarted;

        /// <summary>Raised after the frame's callbacks (the host clears one-frame input here).</summary>
        public static event Action FrameEnded;

        internal static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == s_MainThread;

        internal static void Register(GameObject go) => s_GameObjects.Add(go);

        internal static void Unregister(GameObject go) => s_GameObjects.Remove(go);

        /// <summary>Every live scene object (prefab assets excluded).</summary>
        public static IEnumerable<GameObject> AllGameObjects() => s_GameObjects.Where(g => !g.m_Destroyed && !g.IsAssetTree).ToArray();

        /// <summary>Runs the [RuntimeInitializeOnLoadMethod] methods of the given assemblies.</summary>
        public static void RunInitializeOnLoadMethods(params Assembly[] assemblies)
        {
            foreach (var asm in assemblies)
            {
                foreach (var type in asm.GetTypes())
                {
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Every marked method runs at once, in assembly and type order; the
                        // RuntimeInitializeLoadType that Unity uses to time these calls is never
                        // read here.
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null) Invoke(null, m, null);
                    }
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue((type, name), out var found)) return found;
                MethodInfo m = null;
                for (var t = type; t != null && t != typeof(Object) && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition);
                }
                s_Methods[(type, name)] = m;
                return m;
            }
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        private static object Call(Behaviour b, string message)
        {
            var m = FindMethod(b.GetType(), message);
            if (m == null || m.GetParameters().Length != 0) return null;
            return Invoke(b, m, null);
        }

        internal static void AwakeAndEnable(Component c)
        {
            if (!(c is Behaviour b) || b.m_Destroyed) return;
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                s_Behaviours.Add(b);
                Call(b, "Awake");
            }
            if (b.m_Enabled && !b.m_EnableCalled && b.isActiveAndEnabled) CallEnable(b);
        }

        internal static void CallEnable(Behaviour b)
        {
            if (!b.m_Awoken)
            {
                AwakeAndEnable(b);
                return;
            }
            if (b.m_EnableCalled) return;
            b.m_EnableCalled = true;
            Call(b, "OnEnable");
        }

        internal static void CallDisable(Behaviour b)
        {
            if (!b.m_EnableCalled) return;
            b.m_EnableCalled = false;
            Call(b, "OnDisable");
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (active)
            {
                if (!go.activeInHierarchy) return;
                foreach (var c in go.m_Components.ToArray()) AwakeAndEnable(c);
                foreach (Transform child in go.transform)
                {
                    if (child.gameObject.m_ActiveSelf) HierarchyActiveChanged(child.gameObject, true);
                }
            }
            else
            {
                foreach (var c in go.m_Components.ToArray())
                {
                    if (c is Behaviour b) CallDisable(b);
                    if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
                }
                foreach (Transform child in go.transform)
                {
                    if (child.gameObject.m_ActiveSelf) HierarchyActiveChanged(child.gameObject, false);
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (obj.m_DestroyPending) return;
            obj.m_DestroyPending = true;
            s_Destroys.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) HierarchyActiveChanged(go, false);
                    DestroyTree(go);
                    go.transform.m_Parent?.m_Children.Remove(go.transform);
                    go.transform.m_Parent = null;
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    if (c is Behaviour b)
                    {
                        CallDisable(b);
                        if (b.m_Awoken) Call(b, "OnDestroy");
                    }
                    ForgetBehaviour(c);
                    c.OnObjectDestroyed();
                    break;
                default:
                    obj.OnObjectDestroyed();
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (c is Behaviour b && b.m_Awoken) Call(b, "OnDestroy");
            }
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            foreach (var c in go.m_Components.ToArray())
            {
                ForgetBehaviour(c);
                c.m_Destroyed = true;
            }
            go.OnObjectDestroyed();
        }

        private static void ForgetBehaviour(Component c)
        {
            if (c is Behaviour b) s_Behaviours.Remove(b);
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, x => true);
                CancelInvoke(mb, null);
            }
        }

        /// <summary>Destroys every scene object not kept by DontDestroyOnLoad (a scene change).</summary>
        public static void UnloadScene()
        {
            foreach (var go in AllGameObjects())
            {
                if (go.transform.parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
            }
        }

        internal static void StartCoroutine(Coroutine c)
        {
            s_Coroutines.Add(c);
            Step(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (ReferenceEquals(c.Owner, owner) && which(c)) c.Done = true;
            }
        }

        private static void Step(Coroutine c)
        {
            c.Waiting = null;
            while (!c.Done)
            {
                var top = c.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Done = true;
                    break;
                }
                if (!moved)
                {
                    c.Stack.Pop();
                    if (c.Stack.Count == 0) c.Done = true;
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.Stack.Push(nested);
                    continue;
                }
                c.Waiting = current;
                c.YieldFrame = Time.frameCount;
                if (current is WaitForSeconds w) c.WaitUntilTime = Time.time + w.Seconds;
                break;
            }
        }

        private static bool Ready(Coroutine c, Type phase)
        {
            switch (c.Waiting)
            {
                case WaitForFixedUpdate _: return phase == typeof(WaitForFixedUpdate);
                case WaitForEndOfFrame _: return phase == typeof(WaitForEndOfFrame);
                default:
                    if (phase != null) return false;
                    switch (c.Waiting)
                    {
                        case WaitForSeconds _: return Time.time >= c.WaitUntilTime;
                        case Coroutine other: return other.Done;
                        case AsyncOperation op: return op.isDone;
                        default: return Time.frameCount > c.YieldFrame;
                    }
            }
        }

        private static void RunCoroutines(Type phase)
        {
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.Done || !Ready(c, phase)) continue;
                if (!Object.IsAlive(c.Owner)) { c.Done = true; continue; }
                Step(c);
            }
            s_Coroutines.RemoveAll(c => c.Done);
        }

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
            public bool Cancelled;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
            => s_Invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = Time.time + time, Repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (var e in s_Invokes)
            {
                if (ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method)) e.Cancelled = true;
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => s_Invokes.Any(e => !e.Cancelled && ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));

        private static void RunInvokes()
        {
            foreach (var e in s_Invokes.ToArray())
            {
                if (e.Cancelled || Time.time < e.Time) continue;
                if (!Object.IsAlive(e.Owner)) { e.Cancelled = true; continue; }
                if (e.Repeat > 0) e.Time += e.Repeat; else e.Cancelled = true;
                var m = FindMethod(e.Owner.GetType(), e.Method);
                if (m != null) Invoke(e.Owner, m, null);
                else Debug.LogError($"Trying to Invoke method: {e.Owner.GetType().Name}.{e.Method} couldn't be called.");
            }
            s_Invokes.RemoveAll(e => e.Cancelled);
        }

        private static void RunMessage(string message)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Started && b.isActiveAndEnabled) Call(b, message);
            }
        }

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (var b in s_Behaviours.ToArray())
                {
                    if (b.m_Started || !b.isActiveAndEnabled) continue;
                    b.m_Started = true;
                    any = true;
                    var result = Call(b, "Start");
                    if (result is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
            }
        }

        private static void RunDestroys()
        {
            var due = s_Destroys.Where(d => d.time <= Time.time).ToList();
            s_Destroys.RemoveAll(d => d.time <= Time.time);
            foreach (var d in due) DestroyNow(d.obj);
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            s_MainThread = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(SyncContext);
            long start = s_Clock.ElapsedTicks;
            Time.BeginFrame();
            Input.BeginFrame();
            FrameStarted?.Invoke();
            RunStarts();
            while (s_FixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                s_FixedTime += Time.fixedDeltaTime;
                RunMessage("FixedUpdate");
                RunCoroutines(typeof(WaitForFixedUpdate));
            }
            RunMessage("Update");
            SyncContext.Pump();
            RunCoroutines(null);
            RunInvokes();
            RunMessage("LateUpdate");
            RunCoroutines(typeof(WaitForEndOfFrame));
            RunDestroys();
            FrameEnded?.Invoke();
            Input.EndFrame();
            if (Paced)
            {
                double left = Time.deltaTime - (s_Clock.ElapsedTicks - start) / (double)Stopwatch.Frequency;
                if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
            }
        }

        /// <summary>Runs frames while the application is running.</summary>
        public static void RunFrames(int count)
        {
            for (int i = 0; i < count && Running; i++) Frame();
        }
    }

    /// <summary>Queues posted continuations; the player loop runs them on the main thread.</summary>
    public sealed class LoopSynchronizationContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback cb, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Engine.IsMainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void Pump()
        {
            int n = m_Queue.Count;
            while (n-- > 0 && m_Queue.TryDequeue(out var item))
            {
                try
                {
                    item.cb(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
