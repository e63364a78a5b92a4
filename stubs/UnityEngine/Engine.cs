// Stand-in for Unity's player loop: the scene roots, the frame loop a host drives (one Frame()
// call runs one frame of Time.deltaTime), the lifecycle calls, coroutines and their yield
// instructions, Destroy at frame end, and a queue for work handed back to the main thread.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// deltaTime is a fixed step, 1/30 s unless the engine sets it. Frame advances time by it
        /// however much real time has passed, whereas Unity measures each frame's real duration.
        /// </summary>
        public static float deltaTime { get; internal set; } = 1f / 30f;
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; internal set; }
        /// <summary>Game time since the process started; unlike time, Engine.Reset does not set it back.</summary>
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Frame never reads timeScale, so setting it does not slow, pause or speed up time,
        /// deltaTime, unscaledDeltaTime or WaitForSeconds in this stub. In Unity, time and
        /// deltaTime are scaled by it.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
    }

    public static class Engine
    {
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> DestroyQueue = new List<Object>();
        static readonly List<(float at, Action act)> Timed = new List<(float, Action)>();
        static readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs once a frame after Update and the coroutines (tweens hook in here).</summary>
        public static event Action Tick;
        /// <summary>Raised by Reset so that other stand-ins can clear their state.</summary>
        public static event Action Resetting;

        /// <summary>Hands work to the main thread; it runs at the start of the next frame.</summary>
        public static void Post(Action act) => Posted.Enqueue(act);
        /// <summary>Runs an action after the given game time.</summary>
        public static void Schedule(float seconds, Action act) => Timed.Add((Time.time + seconds, act));
        public static IEnumerable<GameObject> SceneRoots => Roots.Where(r => !r._destroyed && !r._isAsset).ToList();

        /// <summary>
        /// Frame calls Start, Update and LateUpdate but never FixedUpdate or any physics step, both
        /// of which Unity's player loop runs.
        /// </summary>
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += Time.deltaTime;
            Time.frameCount++;
            while (Posted.TryDequeue(out var act)) Safe(act);
            foreach (var t in Timed.Where(t => t.at <= Time.time + 1e-5f).ToList()) { Timed.Remove(t); Safe(t.act); }
            // Behaviours added during this frame's calls start on the next frame.
            var live = Behaviours.ToArray();
            foreach (var mb in live)
                if (!mb._started && mb.isActiveAndEnabled) { mb._started = true; Call(mb, "Start"); }
            foreach (var mb in live) if (mb.isActiveAndEnabled) Call(mb, "Update");
            foreach (var mb in live)
                foreach (var co in mb._coroutines.ToArray()) if (!co._endOfFrame) co.Step();
            foreach (var mb in live) if (mb.isActiveAndEnabled) Call(mb, "LateUpdate");
            Safe(() => Tick?.Invoke());
            foreach (var mb in Behaviours.ToArray())
                foreach (var co in mb._coroutines.ToArray()) if (co._endOfFrame) co.Step();
            FlushDestroy();
        }

        /// <summary>Sends a message to every live behaviour (OnApplicationFocus, OnApplicationPause…).</summary>
        public static void Broadcast(string method, object arg)
        {
            foreach (var mb in Behaviours.ToArray())
                if (mb.isActiveAndEnabled && FindMethod(mb.GetType(), method) != null) Call(mb, method, arg);
        }

        /// <summary>Clears the scene and all timers (tests start from an empty world).</summary>
        public static void Reset()
        {
            foreach (var r in Roots.ToArray()) if (!r._isAsset) DestroyNow(r);
            Roots.RemoveAll(r => !r._isAsset);
            Behaviours.Clear(); DestroyQueue.Clear(); Timed.Clear();
            while (Posted.TryDequeue(out _)) { }
            Time.time = 0; Time.frameCount = 0;
            Resetting?.Invoke();
        }

        static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (Methods)
            {
                if (Methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                         .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                return Methods[(type, name)] = m;
            }
        }

        internal static void Call(MonoBehaviour mb, string name, object arg = null)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && mb.isActiveAndEnabled) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Brings every behaviour under go in line with its active state (Awake, OnEnable, OnDisable).</summary>
        internal static void RefreshLifecycle(GameObject go)
        {
            bool live = go.Live;
            foreach (var c in go._components.ToArray()) RefreshComponent(c, live);
            foreach (var ch in go.transform._children.ToArray()) RefreshLifecycle(ch.gameObject);
        }

        internal static void RefreshComponent(Component c, bool goLive)
        {
            if (!(c is Behaviour b) || b._destroyed) return;
            goLive = goLive && c.gameObject.Live;
            var mb = b as MonoBehaviour;
            if (goLive && !b._awoken)
            {
                b._awoken = true;
                if (mb != null) { Behaviours.Add(mb); Call(mb, "Awake"); }
            }
            bool shouldEnable = goLive && b.enabled && !b._destroyed;
            if (shouldEnable && !b._onEnabled)
            {
                b._onEnabled = true;
                if (mb != null) Call(mb, "OnEnable");
                (b as IEngineCallbacks)?.OnEngineEnable();
            }
            else if (!shouldEnable && b._onEnabled)
            {
                b._onEnabled = false;
                if (mb != null) Call(mb, "OnDisable");
                (b as IEngineCallbacks)?.OnEngineDisable();
            }
            if (!goLive && mb != null) mb.StopAllCoroutines();
        }

        internal static void QueueDestroy(Object obj) { if (!DestroyQueue.Contains(obj)) DestroyQueue.Add(obj); }

        static void FlushDestroy()
        {
            while (DestroyQueue.Count > 0)
            {
                var obj = DestroyQueue[0];
                DestroyQueue.RemoveAt(0);
                if (!obj._destroyed) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                DestroyTree(go);
                var t = go.transform;
                if (t._parent != null) t._parent._children.Remove(t);
                Roots.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c.gameObject?._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var ch in go.transform._children.ToArray()) DestroyTree(ch.gameObject);
            foreach (var c in go._components.ToArray()) DestroyComponent(c);
            go._destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is Behaviour b)
            {
                if (b._onEnabled)
                {
                    b._onEnabled = false;
                    if (b is MonoBehaviour m0) Call(m0, "OnDisable");
                    (b as IEngineCallbacks)?.OnEngineDisable();
                }
                if (b is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (b._awoken) Call(mb, "OnDestroy");
                    Behaviours.Remove(mb);
                }
            }
            c._destroyed = true;
        }
    }

    /// <summary>Engine-side enable/disable hooks for built-in components (Graphic registration and the like).</summary>
    public interface IEngineCallbacks
    {
        void OnEngineEnable();
        void OnEngineDisable();
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>An engine operation that finishes later (web requests, asset loads).</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone is modelled here; Unity's AsyncOperation also has progress, priority,
        /// allowSceneActivation and a completed event, which this stub lacks.
        /// </summary>
        public virtual bool isDone { get; protected set; }
        protected void Finish() { isDone = true; }
    }

    /// <summary>A running coroutine: a stack of enumerators and the instruction it waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal string _methodName;
        internal bool _endOfFrame;
        object _waiting;
        float _waitUntil;
        public bool IsDone { get; private set; }

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            _owner = owner; _methodName = method;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            IsDone = true;
            _owner._coroutines.Remove(this);
        }

        bool Waiting()
        {
            switch (_waiting)
            {
                case null: return false;
                case WaitForSeconds _: return Time.time < _waitUntil - 1e-5f;
                case Coroutine c: return !c.IsDone;
                case AsyncOperation op: return !op.isDone;
                default: return false;
            }
        }

        int _stepFrame = -1;
        internal void Step()
        {
            if (IsDone || _stepFrame == Time.frameCount && !_endOfFrame || Waiting()) return;
            _stepFrame = Time.frameCount;
            _waiting = null; _endOfFrame = false;
            while (_stack.Count > 0 && !IsDone)
            {
                var top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!more) { _stack.Pop(); continue; }
                var y = top.Current;
                switch (y)
                {
                    case WaitForSeconds w: _waiting = w; _waitUntil = Time.time + w._seconds; return;
                    case WaitForEndOfFrame _: _endOfFrame = true; return;
                    case Coroutine c: if (c.IsDone) continue; _waiting = c; return;
                    case IEnumerator nested: _stack.Push(nested); continue;
                    case AsyncOperation op: if (op.isDone) continue; _waiting = op; return;
                    default: return; // null or anything else: next frame
                }
            }
            if (_stack.Count == 0) Stop();
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only the one-type form exists in this stub; Unity's RequireComponent also has
        /// constructors taking two or three types, stored in m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
