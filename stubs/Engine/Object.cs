// Stand-in for Unity's UnityEngine.Object: names, fake null, deferred Destroy, Instantiate, Find (engine not rebuilt).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId;

        private int _instanceId = Interlocked.Increment(ref _nextInstanceId);
        private string _name;

        /// <summary>Set once the object is really destroyed (end of frame): it then compares == null.</summary>
        [NonSerialized]
        internal bool m_destroyed;

        public virtual string name
        {
            // Reading the name of a destroyed object gives its last name in this stub, unlike
            // Unity, which throws.
            get { return _name ?? string.Empty; }
            set { _name = value; }
        }

        public int GetInstanceID()
        {
            return _instanceId;
        }

        internal void RenewInstanceId()
        {
            _instanceId = Interlocked.Increment(ref _nextInstanceId);
        }

        internal void SetNameInternal(string value)
        {
            _name = value;
        }

        public override string ToString()
        {
            return m_destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            var obj = other as Object;
            if (obj == null && other != null && !(other is Object))
                return false;
            return this == obj;
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null) && !exists.m_destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            var xNull = ReferenceEquals(x, null);
            var yNull = ReferenceEquals(y, null);
            if (xNull && yNull)
                return true;
            if (yNull)
                return x.m_destroyed;
            if (xNull)
                return y.m_destroyed;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        // ---- destroy ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null))
                return;
            EngineHost.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            EngineHost.DontDestroyOnLoad(target);
        }

        // ---- instantiate ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        }

        // ---- find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var obj in EngineHost.EnumerateLiveObjects(type, false))
                return obj;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var obj in EngineHost.EnumerateLiveObjects(typeof(T), false))
                list.Add((T)obj);
            return list.ToArray();
        }
    }
}
