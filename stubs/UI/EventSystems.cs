// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, EventSystem (selection), event data and handler
// interfaces, ExecuteEvents (package not shipped). Headless: no raycasting or input module; events are sent by callers.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        public GameObject selectedObject
        {
            get { return m_EventSystem == null ? null : m_EventSystem.currentSelectedGameObject; }
            set
            {
                if (m_EventSystem != null)
                {
                    m_EventSystem.SetSelectedGameObject(value, this);
                }
            }
        }
    }

    /// <summary>
    /// Only the button is carried. Unity's PointerEventData also holds position, delta, click
    /// count, press and raycast data, and none of these exist here.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
    }

    /// <summary>Holds the selected object; Unity keeps one per scene, here one is made when none exists.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public static EventSystem current
        {
            get
            {
                s_systems.RemoveAll(s => s == null);
                if (s_systems.Count == 0)
                {
                    EventSystem made = new GameObject("EventSystem").AddComponent<EventSystem>();
                    if (s_systems.Count == 0)
                    {
                        s_systems.Add(made);
                    }
                }
                return s_systems.Count > 0 ? s_systems[0] : null;
            }
            set
            {
                if (value != null)
                {
                    s_systems.Remove(value);
                    s_systems.Insert(0, value);
                }
            }
        }

        protected virtual void OnEnable()
        {
            if (!s_systems.Contains(this))
            {
                s_systems.Add(this);
            }
        }

        protected virtual void OnDisable()
        {
            s_systems.Remove(this);
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>OnDeselect goes to the old selection, then OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute<IDeselectHandler>(m_CurrentSelected, pointer, (h, d) => h.OnDeselect(d));
                m_CurrentSelected = selected;
                ExecuteEvents.Execute<ISelectHandler>(m_CurrentSelected, pointer, (h, d) => h.OnSelect(d));
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>Calls the function on each active component of the object that implements T; true if any did.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
            bool any = false;
            foreach (T handler in target.GetComponents<T>())
            {
                Behaviour b = handler as Behaviour;
                if (b != null && !b.isActiveAndEnabled)
                {
                    continue;
                }
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                any = true;
            }
            return any;
        }
    }
}
