// Stand-in for Unity's UnityEngine.EventSystems (event system, pointer data, handler interfaces, ExecuteEvents), written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    /// <summary>Base of the UI components: the Unity messages as overridable methods.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        /// <summary>True when the component is enabled on an active object.</summary>
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() { used = true; }
        public void Reset() { used = false; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position;
        public Vector2 delta;
        public InputButton button;
        public int clickCount;
        public RaycastResult pointerCurrentRaycast;
        public Camera enterEventCamera { get { return pointerCurrentRaycast.module != null ? pointerCurrentRaycast.module.eventCamera : null; } }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
    }

    /// <summary>Finds what a pointer is over; nothing is rendered here, so it only names its camera.</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }
    }

    public class PhysicsRaycaster : BaseRaycaster
    {
        /// <summary>
        /// Without a Camera on this object this gives null; Unity's PhysicsRaycaster falls back to
        /// Camera.main.
        /// </summary>
        public override Camera eventCamera { get { return GetComponent<Camera>(); } }
    }

    /// <summary>Holds the current selection; the last enabled one is <see cref="current"/>.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[systems.Count - 1] : null; }
            set { if (value != null) { systems.Remove(value); systems.Add(value); } }
        }

        public int pixelDragThreshold = 10;
        public bool alreadySelecting { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// Enabling makes this system current; Unity appends a newly enabled system to its list but
        /// keeps the first enabled one current.
        /// </summary>
        protected override void OnEnable() { current = this; }
        protected override void OnDisable() { systems.Remove(this); }

        /// <summary>Deselects the previous object and selects the new one, sending their handlers.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call returns silently here; Unity logs an error when the selection is set
            // while already selecting.
            if (alreadySelecting || selected == currentSelectedGameObject) return;
            alreadySelecting = true;
            try
            {
                var data = pointer ?? new BaseEventData(this);
                ExecuteEvents.Execute(currentSelectedGameObject, data, ExecuteEvents.deselectHandler);
                currentSelectedGameObject = selected;
                ExecuteEvents.Execute(selected, data, ExecuteEvents.selectHandler);
            }
            finally { alreadySelecting = false; }
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, null); }
    }

    /// <summary>Sends an event to the enabled handlers on an object.</summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>
        /// A wrong event type throws InvalidCastException here, which Execute logs; Unity's
        /// functors throw an ArgumentException for it.
        /// </summary>
        public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static readonly EventFunction<ISelectHandler> selectHandler = (h, e) => h.OnSelect(e);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, e) => h.OnDeselect(e);

        private static List<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler
        {
            var result = new List<T>();
            if (go == null || !go.activeInHierarchy) return result;
            foreach (var c in go.GetComponents<Component>())
            {
                var h = c as T;
                var b = c as Behaviour;
                if (h != null && (b == null || b.isActiveAndEnabled)) result.Add(h);
            }
            return result;
        }

        /// <summary>Calls the functor on every enabled handler of type T on the object, logging what a handler throws, as Unity does; true if any was called.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : class, IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }
    }
}
