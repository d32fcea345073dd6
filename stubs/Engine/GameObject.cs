// Stand-in for Unity's UnityEngine.GameObject: components, activity, tags, Find (engine not rebuilt).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver
    }

    public sealed class GameObject : Object
    {
        [ThreadStatic]
        internal static GameObject s_constructing;

        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        /// <summary>Active in the hierarchy of a loaded scene: the state the lifecycle messages were sent for.</summary>
        internal bool m_live;
        /// <summary>Being destroyed: its OnDisable/OnDestroy are under way.</summary>
        internal bool m_destroying;
        /// <summary>Stands for missing art (a placeholder, or an instance of one): asked components are added blank on demand.</summary>
        internal bool m_placeholder;
        /// <summary>The scene holding the object; null for assets (prefabs, placeholders, loaded resources).</summary>
        internal SceneData m_scene;
        private string _tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, null)
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name, EngineHost.SceneForNewObjects(), components)
        {
        }

        internal GameObject(string name, SceneData scene, Type[] components)
        {
            SetNameInternal(name);
            var rect = false;
            if (components != null)
            {
                foreach (var t in components)
                    rect |= t == typeof(RectTransform);
            }
            m_transform = (Transform)CreateComponentInstance(rect ? typeof(RectTransform) : typeof(Transform));
            m_components.Add(m_transform);
            m_scene = scene;
            if (scene != null)
                scene.roots.Add(this);
            EngineHost.RefreshActive(this);
            if (components != null)
            {
                foreach (var t in components)
                {
                    if (!typeof(Transform).IsAssignableFrom(t))
                        AddComponent(t);
                }
            }
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; t != null; t = t.m_parent)
                {
                    if (!t.m_gameObject.m_activeSelf)
                        return false;
                }
                return true;
            }
        }

        public bool isStatic { get; set; }

        public int layer { get; set; }

        public string tag
        {
            get { return _tag; }
            set { _tag = value ?? "Untagged"; }
        }

        public bool CompareTag(string tag)
        {
            return _tag == tag;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
                return;
            m_activeSelf = value;
            EngineHost.RefreshActive(this);
        }

        // ---- components ----

        internal Component CreateComponentInstance(Type type)
        {
            var previous = s_constructing;
            s_constructing = this;
            try
            {
                var c = (Component)Activator.CreateInstance(type, true);
                c.m_gameObject = this;
                return c;
            }
            finally
            {
                s_constructing = previous;
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent asking for invalid type");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_transform is RectTransform))
                    return EngineHost.ReplaceWithRectTransform(this);
                return componentType.IsInstanceOfType(m_transform) ? m_transform : null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && FindComponent(t) == null)
                        AddComponent(t);
                }
            }
            if (Attribute.IsDefined(componentType, typeof(DisallowMultipleComponent), true) && FindComponent(componentType) != null)
                return null;
            var c = CreateComponentInstance(componentType);
            m_components.Add(c);
            EngineHost.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return FindComponent(type) ?? ComponentOnDemand(type);
        }

        internal Component FindComponent(Type type)
        {
            foreach (var c in m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed)
                    return c;
            }
            return null;
        }

        /// <summary>Missing art: a placeholder object answers a blank component of the asked type (EngineHost.PlaceholderComponentsOnDemand).</summary>
        private Component ComponentOnDemand(Type type)
        {
            if (!m_placeholder || m_destroyed || m_destroying || !EngineHost.PlaceholderComponentsOnDemand || !typeof(Component).IsAssignableFrom(type))
                return null;
            var concrete = type.IsAbstract ? Cloner.ConcreteTypeFor(type) : type;
            if (concrete == null || typeof(Transform).IsAssignableFrom(concrete))
                return null;
            var c = AddComponent(concrete);
            if (c != null && !Cloner.IsEngineSide(concrete))
                Cloner.FillPlaceholders(c, EngineHost.PlaceholderDepth);
            return c;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_components)
            {
                if (c is T t && !c.m_destroyed)
                    results.Add(t);
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return null;
            return FindInChildren(this, type, includeInactive) ?? ComponentOnDemand(type);
        }

        private static Component FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.m_activeSelf)
                return null;
            var c = go.FindComponent(type);
            if (c != null)
                return c;
            foreach (var child in go.m_transform.m_children.ToArray())
            {
                c = FindInChildren(child.m_gameObject, type, includeInactive);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            if (!includeInactive && !activeInHierarchy)
                return;
            CollectInChildren(this, includeInactive, results);
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> results)
        {
            if (!includeInactive && !go.m_activeSelf)
                return;
            foreach (var c in go.m_components)
            {
                if (c is T t && !c.m_destroyed)
                    results.Add(t);
            }
            foreach (var child in go.m_transform.m_children.ToArray())
                CollectInChildren(child.m_gameObject, includeInactive, results);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInParent(typeof(T), includeInactive);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy)
                    continue;
                var c = t.m_gameObject.FindComponent(type);
                if (c != null)
                    return c;
            }
            return null;
        }

        // ---- messages ----

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            var received = false;
            foreach (var c in m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed)
                    received |= Messages.SendWithValue(mb, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find ----

        /// <summary>Finds an active object by name, or by a path "A/B/C" (a leading '/' means from a root).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (name.IndexOf('/') >= 0)
            {
                var rooted = name.StartsWith("/");
                var path = rooted ? name.Substring(1) : name;
                var first = path.Split('/')[0];
                var rest = path.Substring(first.Length).TrimStart('/');
                foreach (var go in EngineHost.EnumerateLiveGameObjects(false))
                {
                    if (go.name != first || (rooted && go.m_transform.m_parent != null))
                        continue;
                    var t = rest.Length == 0 ? go.m_transform : go.m_transform.Find(rest);
                    if (t != null && t.m_gameObject.activeInHierarchy)
                        return t.m_gameObject;
                }
                return null;
            }
            foreach (var go in EngineHost.EnumerateLiveGameObjects(false))
            {
                if (go.name == name)
                    return go;
            }
            return null;
        }
    }
}
