// Заглушка Unity (не сам движок): сторона хоста — игровой цикл кадра (Engine.Frame), сброс мира
// (Engine.Reset), очередь уничтожения, корутины и клонирование для Instantiate.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static bool Building;

        /// <summary>
        /// Один кадр: загрузка сцены, время, Start, триггеры, Update, корутины, LateUpdate, звук,
        /// уничтожение отложенных.
        /// </summary>
        public static void Frame(float seconds)
        {
            SceneManager.LoadPending();

            Time.frameCount++;
            Time.unscaledDeltaTime = seconds;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;

            // Созданные за кадр ещё не прошли Start, поэтому им не нужны ни Update, ни LateUpdate этого кадра.
            var behaviours = Behaviours();
            foreach (var b in behaviours)
            {
                if (!b.IsLive || b._started) continue;
                b._started = true;
                b.Call("Start");
            }
            Physics.SendTriggerMessages();
            foreach (var b in behaviours)
                if (b.IsLive && b._started) b.Call("Update");
            RunCoroutines();
            foreach (var b in behaviours)
                if (b.IsLive && b._started) b.Call("LateUpdate");
            AudioSource.Advance(seconds);
            DestroyQueued();
        }

        /// <summary>Уничтожает всё (и DontDestroyOnLoad), забывает сцены, устройства и курсор.</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            Objects.Clear();
            DestroyQueue.Clear();
            Coroutines.Clear();
            Building = false;
            SceneManager.Forget();
            Physics.Forget();
            Keyboard.current = null;
            Mouse.current = null;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Time.deltaTime = Time.unscaledDeltaTime = Time.time = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
        }

        static List<Behaviour> Behaviours()
        {
            var list = new List<Behaviour>();
            foreach (var go in Objects)
                foreach (var c in go._components)
                    if (c is MonoBehaviour b) list.Add(b);
            return list;
        }

        static void RunCoroutines()
        {
            foreach (var c in Coroutines.ToArray())
            {
                if (c.startFrame == Time.frameCount || !Coroutines.Contains(c)) continue;
                if (!c.owner.gameObject.activeInHierarchy || c.owner._queued || !c.routine.MoveNext())
                    Coroutines.Remove(c);
            }
        }

        internal static void StopCoroutines(Behaviour owner) => Coroutines.RemoveAll(c => c.owner == (object)owner);

        /// <summary>Awake/OnEnable/OnDisable у поведений объекта и его детей по их активности.</summary>
        internal static void Refresh(GameObject go)
        {
            if (Building || go._queued || go._destroyed) return;
            SyncBehaviours(go);
            foreach (var child in go.transform._children.ToArray())
                Refresh(child.gameObject);
        }

        static void SyncBehaviours(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (var c in go._components.ToArray())
                if (c is Behaviour b) b.Sync(active);
        }

        internal static void MarkQueued(Object obj)
        {
            obj._queued = true;
            if (obj is GameObject go)
            {
                foreach (var c in go._components) c._queued = true;
                foreach (var child in go.transform._children) MarkQueued(child.gameObject);
            }
        }

        static void DestroyQueued()
        {
            var queued = DestroyQueue.ToArray();
            DestroyQueue.Clear();
            foreach (var obj in queued)
            {
                if (obj is GameObject go) DestroyNow(go);
                else if (obj is Component c) DestroyComponent(c);
            }
        }

        internal static void DestroyNow(GameObject go)
        {
            if (go._destroyed) return;
            MarkQueued(go);
            foreach (var c in go._components)
                if (c is Behaviour b && b._live)
                {
                    b._live = false;
                    b.Call("OnDisable");
                }
            foreach (var c in go._components)
                if (c is Behaviour b && b._awoken) b.Call("OnDestroy");
            foreach (var child in go.transform._children.ToArray())
                DestroyNow(child.gameObject);
            go.transform._parent?._children.Remove(go.transform);
            go._destroyed = true;
            foreach (var c in go._components)
            {
                c._destroyed = true;
                if (c is Behaviour b) StopCoroutines(b);
            }
            Objects.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is Behaviour b)
            {
                if (b._live) b.Call("OnDisable");
                if (b._awoken) b.Call("OnDestroy");
                StopCoroutines(b);
            }
            c.gameObject._components.Remove(c);
            c._destroyed = true;
        }

        /// <summary>Загрузка сцены: сначала построение без Awake/OnEnable, затем они по порядку создания.</summary>
        internal static void BuildScene(Action build)
        {
            int first = Objects.Count;
            Building = true;
            try { build(); }
            finally { Building = false; }
            // Awake and OnEnable run in the order the objects were created. Unity promises no such
            // order between objects of a loaded scene.
            foreach (var go in Objects.GetRange(first, Objects.Count - first))
                if (!go._queued) SyncBehaviours(go);
        }

        internal static void DestroyScene()
        {
            foreach (var go in Objects.ToArray())
                if (go.transform.parent == null && !go._dontDestroyOnLoad) DestroyNow(go);
        }

        /// <summary>Копия объекта с детьми и компонентами (поля копируются, ссылки внутри копии переназначаются).</summary>
        internal static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            GameObject clone = CloneTree(original, map, pairs);
            clone.name = original.name + "(Clone)";
            foreach (var (from, to) in pairs)
                for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Transform); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (t == typeof(Behaviour) && f.Name != "_enabled") continue;
                        object v = f.GetValue(from);
                        if (v is Object o && map.TryGetValue(o, out var mapped)) v = mapped;
                        // Every instance field is copied, private and non-serialized ones
                        // included. Arrays and lists are passed by reference, so the original and
                        // the copy share them. Unity's Instantiate copies only serialized fields
                        // and gives the copy its own collections.
                        f.SetValue(to, v);
                    }
            return clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            Type[] types = src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes;
            var go = new GameObject(src.name, types) { tag = src.tag, layer = src.layer, _activeSelf = src._activeSelf };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform._localPosition = src.transform._localPosition;
            go.transform._localRotation = src.transform._localRotation;
            pairs.Add((src.transform, go.transform));
            foreach (var c in src._components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go._components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform._children)
            {
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                cc.transform._parent = go.transform;
                go.transform._children.Add(cc.transform);
            }
            return go;
        }
    }
}
