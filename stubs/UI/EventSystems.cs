// Stand-in of the Unity engine for this build (not Unity's code): EventSystem, event data and handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Base of the UI components; the life-cycle methods are virtual so UI subclasses can override them.
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public interface IEventSystemHandler { }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        protected readonly EventSystem eventSystem;
    }

    // Sent when the selection moves by keys or pad.
    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    // Holds the selected object; `current` is the most recently enabled system still enabled.
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current
        {
            get => systems.Count > 0 ? systems[systems.Count - 1] : null;
            set { systems.Remove(value); if (value != null) systems.Add(value); }
        }

        public GameObject currentSelectedGameObject { get; private set; }
        public bool alreadySelecting { get; private set; }

        protected override void OnEnable() { base.OnEnable(); current = this; }
        protected override void OnDisable() { systems.Remove(this); base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (alreadySelecting || selected == currentSelectedGameObject) return;
            alreadySelecting = true;
            try
            {
                var old = currentSelectedGameObject;
                if (old != null) foreach (var h in Handlers<IDeselectHandler>(old)) h.OnDeselect(pointer);
                currentSelectedGameObject = selected;
                if (selected != null) foreach (var h in Handlers<ISelectHandler>(selected)) h.OnSelect(pointer);
            }
            finally { alreadySelecting = false; }
        }

        // Handlers on enabled components of the object, as Unity's event execution sends them.
        internal static List<T> Handlers<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            foreach (var c in go.GetComponents<Component>())
                if (c is T h && (c is not Behaviour b || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }
    }
}
