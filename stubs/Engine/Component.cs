// Stand-in for Unity's UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject (engine not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized]
        internal GameObject m_gameObject;

        public Component()
        {
            m_gameObject = GameObject.s_constructing;
        }

        public GameObject gameObject
        {
            get { return m_gameObject; }
        }

        public Transform transform
        {
            get { return m_gameObject == null ? null : m_gameObject.m_transform; }
        }

        public override string name
        {
            get { return m_gameObject == null ? base.name : m_gameObject.name; }
            set
            {
                if (m_gameObject == null)
                    base.name = value;
                else
                    m_gameObject.name = value;
            }
        }

        public string tag
        {
            get { return m_gameObject.tag; }
            set { m_gameObject.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return m_gameObject.CompareTag(tag);
        }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_gameObject.GetComponentsInChildren(includeInactive, results); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(false); }
    }

    public class Behaviour : Component
    {
        [NonSerialized]
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                EngineHost.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_enabled && m_gameObject != null && m_gameObject.m_live; }
        }
    }

    /// <summary>
    /// Unlike Unity's MonoBehaviour, this stub has no StopAllCoroutines, StopCoroutine(string),
    /// InvokeRepeating, CancelInvoke or IsInvoking; only the coroutine and Invoke members below
    /// exist.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized]
        internal bool m_awoken;
        [NonSerialized]
        internal bool m_onEnableCalled;
        [NonSerialized]
        internal bool m_started;
        [NonSerialized]
        internal bool m_startQueued;

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = Messages.InvokeForEnumerator(this, methodName, value);
            if (routine == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutines.Stop(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Coroutines.Stop(this, routine);
        }

        // ---- invoke ----

        public void Invoke(string methodName, float time)
        {
            Invokes.Add(this, methodName, time);
        }
    }

    /// <summary>
    /// Only CreateInstance(Type) exists here; Unity also offers CreateInstance&lt;T&gt;() and
    /// CreateInstance(string), which this stub lacks.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
