// Stand-in for UnityEngine.EventSystems: the EventSystem component (current, pointer over UI) and the pointer
// event data that the program's handlers take.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem m_current;

        public static EventSystem current
        {
            get => m_current != null ? m_current : m_current = FindObjectOfType<EventSystem>();
            set => m_current = value;
        }

        protected override void OnEnable()
        {
            if (m_current == null) m_current = this;
        }

        protected override void OnDisable()
        {
            if (m_current == this) m_current = null;
        }

        /// <summary>Is the pointer over UI? Over a shown UI Toolkit element that takes the pointer, as the panels'
        /// raycasters answer; uGUI objects are not laid out on screen here, so they never count.</summary>
        public bool IsPointerOverGameObject() => UIElements.UIDocument.PointerOver(Input.mousePosition);
    }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Reset() => m_Used = false;
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        public EventSystem eventSystem { get; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public bool dragging { get; set; }
        public InputButton button { get; set; }
    }
}
