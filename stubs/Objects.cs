// Заглушка Unity (не сам движок): объектная модель — Object, GameObject, Component, Behaviour,
// MonoBehaviour с корутинами, Transform и RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool _queued;
        internal bool _destroyed;

        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = Engine.Clone(Root(original), map);
            clone.transform.SetParent(parent, false);
            Engine.Refresh(clone);
            return (T)map[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = Engine.Clone(Root(original), map);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            Engine.Refresh(clone);
            return (T)map[original];
        }

        static GameObject Root(Object o) => o as GameObject ?? ((Component)o).gameObject;

        /// <summary>Уничтожение в конце кадра.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj._queued) return;
            Engine.MarkQueued(obj);
            Engine.DestroyQueue.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Walks up from a child to its root and marks the root, unlike Unity, which applies
            // this only to root objects and warns otherwise.
            Transform t = Root(target).transform;
            while (t.parent != null) t = t.parent;
            t.gameObject._dontDestroyOnLoad = true;
        }

        public static T FindFirstObjectByType<T>() where T : Object => Active<T>().FirstOrDefault();

        /// <summary>
        /// sortMode is ignored, and results always come in creation order, unlike Unity, where
        /// FindObjectsSortMode.InstanceID sorts by instance ID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Active<T>().ToArray();

        /// <summary>Компоненты типа T на активных объектах, по порядку создания.</summary>
        static IEnumerable<T> Active<T>() where T : Object
        {
            foreach (var go in Engine.Objects)
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go._components)
                    if (c is T t) yield return t;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;

        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            _components.Add(transform);
            Engine.Objects.Add(this);
            foreach (var t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Only the first type named by each RequireComponent is added here; Unity also adds
            // the second and third types.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            _components.Add(c);
            if (c is Behaviour b && !Engine.Building) b.Sync(activeInHierarchy);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
                if (c is T t) return t;
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go._components)
                if (c is T t) list.Add(t);
            foreach (var child in go.transform._children)
                Collect(child.gameObject, list, includeInactive);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (var go in Engine.Objects)
                if (go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        /// <summary>Первый активный объект с таким именем.</summary>
        public static GameObject Find(string name)
        {
            // A name containing '/' is compared as a whole name, unlike Unity, which reads it as a
            // path through the hierarchy.
            foreach (var go in Engine.Objects)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool _awoken, _live, _started;
        Dictionary<string, Delegate> _calls;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!Engine.Building && !_queued) Sync(gameObject.activeInHierarchy);
            }
        }

        internal bool IsLive => _live && !_queued;

        /// <summary>Awake при первой активации объекта, затем OnEnable/OnDisable по смене состояния.</summary>
        internal void Sync(bool objectActive)
        {
            if (_queued) return;
            if (objectActive && !_awoken)
            {
                _awoken = true;
                Call("Awake");
                if (_queued) return;
            }
            bool live = objectActive && _enabled && _awoken;
            if (live == _live) return;
            _live = live;
            if (live) Call("OnEnable");
            else
            {
                Call("OnDisable");
                if (!objectActive) Engine.StopCoroutines(this);
            }
        }

        /// <summary>Метод жизненного цикла по имени, если скрипт его объявил (приватный тоже).</summary>
        internal void Call(string method)
        {
            if (Handler(method, null) is Action a) a();
        }

        internal void Call(string method, Collider other)
        {
            if (Handler(method, typeof(Collider)) is Action<Collider> a) a(other);
        }

        Delegate Handler(string method, Type arg)
        {
            _calls ??= new Dictionary<string, Delegate>();
            if (_calls.TryGetValue(method, out var d)) return d;
            Type[] args = arg == null ? Type.EmptyTypes : new[] { arg };
            for (Type t = GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (m == null || m.ReturnType != typeof(void)) continue;
                d = arg == null ? m.CreateDelegate<Action>(this) : m.CreateDelegate<Action<Collider>>(this);
                break;
            }
            _calls[method] = d;
            return d;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly int startFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            startFrame = Time.frameCount;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Выполняется до первого yield сразу; `yield return null` продолжает в следующем кадре.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Starts even when the object is inactive, unlike Unity, which refuses to start a
            // coroutine on an inactive GameObject.
            var c = new Coroutine(this, routine);
            if (routine.MoveNext()) Engine.Coroutines.Add(c);
            return c;
        }
    }

    public class Transform : Component
    {
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Transform parent => _parent;

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Transform Find(string name)
        {
            // Matches only direct children by exact name, unlike Unity, which also accepts a '/'
            // path through the hierarchy.
            foreach (var c in _children)
                if (c.gameObject.name == name) return c;
            return null;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            _parent?._children.Remove(this);
            _parent = newParent;
            _parent?._children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
            }
            Engine.Refresh(gameObject);
        }

        /// <summary>
        /// Applies no scale, because this stub has none; Unity's TransformPoint also multiplies by
        /// lossy scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 local) => position + rotation * local;
        public Vector3 InverseTransformPoint(Vector3 world) => Quaternion.Inverse(rotation) * (world - position);

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) _localRotation = _localRotation * q;
            else rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// Ignores the anchors and the parent's size, unlike Unity, where stretched anchors make
        /// the rect depend on the parent's rect.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }
}
