// Stand-in for the game engine's UI events (UnityEngine.EventSystems, UnityEngine.Events):
// events and listeners really fire; selection and ExecuteEvents reach the handlers on an object.
// No pointer: nothing raycasts, so events only come from the code that sends them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Only runtime listeners are kept; Unity's UnityEvent also has persistent listeners set in
        /// the Inspector, which Invoke calls as well.
        /// </summary>
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        /// <summary>Calls the listeners in the order they were added.</summary>
        public void Invoke()
        {
            foreach (var l in _listeners.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => _listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var l in _listeners.ToArray()) l(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>The base of UI components; the engine's messages reach these virtuals.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnValidate() { }

        public virtual bool IsActive() => this.isActiveAndEnabled;
    }

    public class BaseEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
        public bool used { get; private set; }
        public void Use() => used = true;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        internal static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        internal static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        /// <summary>Calls the handler on every active, enabled component of the target that implements it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in target.GetComponents<Component>())
            {
                if (c is not T handler) continue;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                any = true;
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return any;
        }
    }

    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_current;
        private bool _selecting;

        /// <summary>The last enabled event system; one is made on demand when the scene has none.</summary>
        public static EventSystem current
        {
            get
            {
                // Unity returns null when no event system is enabled; this stub instead creates
                // one on first use.
                if (s_current == null)
                    s_current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_current;
            }
            set => s_current = value;
        }

        /// <summary>
        /// Unity drops a disabled event system from current, but there is no OnDisable override
        /// here, so a disabled one stays current.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            s_current = this;
        }

        /// <summary>The UI objects under the pointer, front-most first. The stand-in has no pointer
        /// (Input.mousePresent is false) and lays nothing out, so none is.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        private GameObject currentSelectedGameObject;
        internal bool alreadySelecting => _selecting;

        /// <summary>Deselects the old object and selects the new one, sending their handlers the events.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            var pointer = new BaseEventData(this);
            // A nested call made while selecting returns silently here, where Unity logs an error
            // about selecting while already selecting.
            if (_selecting || selected == currentSelectedGameObject) return;
            _selecting = true;
            try
            {
                ExecuteEvents.Execute(currentSelectedGameObject, pointer, ExecuteEvents.deselectHandler);
                currentSelectedGameObject = selected;
                ExecuteEvents.Execute(currentSelectedGameObject, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                _selecting = false;
            }
        }
    }
}
