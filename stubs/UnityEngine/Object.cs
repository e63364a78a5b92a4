// Stand-in for UnityEngine's Object, GameObject, Component, Behaviour and MonoBehaviour:
// the hierarchy, the lifecycle (Awake, OnEnable, OnDisable, Start, Update, OnDestroy),
// null-on-destroy equality, Instantiate cloning and coroutines. Written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Objects compare equal to null once _destroyed is set, and every GameObject registers itself
    /// in Engine.Roots. SetActive, AddComponent and the enabled setter hand lifecycle work to
    /// Engine, the last two only while the object is Live, meaning in the scene under no asset root
    /// and active in the hierarchy. Coroutines are kept per MonoBehaviour and take their first step
    /// as soon as StartCoroutine is called.
    /// </summary>
    public class Object
    {
        static int _nextId;
        readonly int _id = ++_nextId;
        internal bool _destroyed;
        [SerializeField] string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public override string ToString() => $"{name} ({GetType().Name})";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => _id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t <= 0) Engine.QueueDestroy(obj);
            else Engine.Schedule(t, () => Engine.QueueDestroy(obj));
        }
        /// <summary>
        /// The body is empty here, while Unity moves the object to a scene that is kept across
        /// scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;
        readonly RectTransform _transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            _isAsset = asset;
            // Every GameObject here gets a RectTransform, while Unity gives a plain Transform to
            // objects that are not UI.
            _transform = new RectTransform();
            _transform._go = this;
            _components.Add(_transform);
            Engine.Roots.Add(this);
        }
        /// <summary>A root object outside the scene (a loaded prefab): it runs no lifecycle until cloned.</summary>
        public static GameObject CreateAsset(string name) => new GameObject(name, true);

        public Transform transform => _transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here, while Unity throws when a tag not defined in the project's
        /// tag list is set, and CompareTag here is a plain string comparison.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = _transform; t != null; t = (RectTransform)t._parent)
                    if (!t._go._activeSelf) return false;
                return true;
            }
        }
        /// <summary>True when the object lives in the scene (not under a prefab asset) and is not destroyed.</summary>
        internal bool InScene => !_destroyed && !_transform.root.gameObject._isAsset;
        internal bool Live => InScene && activeInHierarchy;
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.RefreshLifecycle(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return _transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            _components.Add(c);
            if (Live) Engine.RefreshComponent(c, true);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go._activeSelf) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var ch in go._transform._children.ToArray()) Collect(ch.gameObject, includeInactive, list);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (var c in _components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                var m = Engine.FindMethod(c.GetType(), methodName);
                if (m == null) continue;
                found = true;
                var ps = m.GetParameters();
                try { m.Invoke(c, ps.Length == 0 ? null : new[] { value }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver on {name}");
        }

        /// <summary>Finds an active object by name, or by path from a root ("/A/B" or "A/B").</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split('/');
                foreach (var root in Engine.Roots.ToArray())
                {
                    if (root._destroyed || root._isAsset || !root._activeSelf || root.transform.parent != null || root.name != parts[0]) continue;
                    var t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (var root in Engine.Roots.ToArray())
            {
                if (root._destroyed || root._isAsset || root.transform.parent != null) continue;
                var hit = FindByName(root, name);
                if (hit != null) return hit;
            }
            return null;
        }
        static GameObject FindByName(GameObject go, string name)
        {
            if (!go._activeSelf) return null;
            if (go.name == name) return go;
            foreach (var ch in go._transform._children.ToArray())
            {
                var hit = FindByName(ch.gameObject, name);
                if (hit != null) return hit;
            }
            return null;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        internal GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go?.transform;
        public override string name { get => _go?.name; set => _go.name = value; }
        public bool CompareTag(string t) => _go.CompareTag(t);
        public T GetComponent<T>() => _go.GetComponent<T>();
        public Component GetComponent(Type type) => _go.GetComponent(type);
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal bool _awoken, _onEnabled, _started;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (_go != null && _go.Live) Engine.RefreshComponent(this, false);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && _go != null && _go.Live;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> _coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (_go == null || !_go.Live)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, null);
            _coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            var co = StartCoroutine(routine);
            if (co != null) co._methodName = methodName;
            return co;
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var co in _coroutines.ToArray()) if (co._methodName == methodName) co.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var co in _coroutines.ToArray()) co.Stop();
        }
    }
}
