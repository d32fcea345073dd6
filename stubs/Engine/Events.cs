// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent and the generic forms) (engine not rebuilt).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Runtime listeners only: no persistent calls are wired without scene assets.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        internal List<Delegate> m_listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            Listeners.Clear();
        }

        internal List<Delegate> Listeners
        {
            get { return m_listeners ?? (m_listeners = new List<Delegate>()); }
        }

        protected void AddDelegate(Delegate d)
        {
            if (d != null)
                Listeners.Add(d);
        }

        protected void RemoveDelegate(Delegate d)
        {
            var list = Listeners;
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (Equals(list[i], d))
                {
                    list.RemoveAt(i);
                    return;
                }
            }
        }

        protected void InvokeAll(Action<Delegate> call)
        {
            // As in Unity, a listener's exception goes to the caller of Invoke.
            foreach (var d in Listeners.ToArray())
                call(d);
        }

        public override string ToString()
        {
            return base.ToString() + " " + GetType().FullName;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddDelegate(call); }
        public void RemoveListener(UnityAction call) { RemoveDelegate(call); }
        public void Invoke() { InvokeAll(d => ((UnityAction)d)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddDelegate(call); }
        public void Invoke(T0 arg0) { InvokeAll(d => ((UnityAction<T0>)d)(arg0)); }
    }
}
