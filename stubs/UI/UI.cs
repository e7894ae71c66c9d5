// Stand-in for Unity's UI module (UnityEngine.UI, UnityEngine.EventSystems): data holders for what the game sets and reads.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public sealed class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public float fillAmount = 1f;
        public bool preserveAspect;
    }

    public sealed class RawImage : Graphic
    {
        public Texture texture;
    }

    public sealed class Text : Graphic
    {
        public string text = "";
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Image image => GetComponent<Image>();
        public void Select() { EventSystems.EventSystem.current?.SetSelectedGameObject(gameObject); }
    }

    public sealed class Button : Selectable
    {
        public sealed class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
    }

    public sealed class Slider : Selectable
    {
        public float minValue;
        public float maxValue = 1f;
        private float _value;
        /// <summary>
        /// This clamps as Unity's Slider does but raises no change event, and a later change to
        /// minValue or maxValue leaves the stored value unclamped.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp(value, minValue, maxValue); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }

    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4, Select = 9, Deselect = 10, Submit = 15, Cancel = 16 }

    public sealed class EventTrigger : Behaviour
    {
        public sealed class TriggerEvent : UnityEvent<BaseEventData> { }
        public sealed class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers = new List<Entry>();

        /// <summary>Stand-in: what the engine's event system does when the pointer or navigation hits this object.</summary>
        public void Fire(EventTriggerType id)
        {
            foreach (Entry e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(new BaseEventData());
        }
    }

    public sealed class EventSystem : Behaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public GameObject firstSelectedGameObject;

        private void OnEnable() { current = this; if (currentSelectedGameObject == null) currentSelectedGameObject = firstSelectedGameObject; }
        private void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (currentSelectedGameObject == selected) return;
            currentSelectedGameObject?.GetComponent<EventTrigger>()?.Fire(EventTriggerType.Deselect);
            currentSelectedGameObject = selected;
            selected?.GetComponent<EventTrigger>()?.Fire(EventTriggerType.Select);
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    /// <summary>
    /// Moves the EventSystem selection along each Selectable's navigation on Navigate, and clicks the selected button on Submit.
    /// As the real module does, it enables the actions it is given (when it is enabled or given an asset).
    /// </summary>
    public sealed class InputSystemUIInputModule : Behaviour
    {
        private InputActionAsset asset;

        public InputActionAsset actionsAsset { get => asset; set { asset = value; if (enabled) EnableActions(); } }

        private void OnEnable() => EnableActions();

        private void EnableActions()
        {
            asset?.FindAction("Navigate")?.Enable();
            asset?.FindAction("Submit")?.Enable();
        }

        private void Update()
        {
            EventSystem es = EventSystem.current;
            if (es == null || actionsAsset == null) return;
            InputAction navigate = actionsAsset.FindAction("Navigate"), submit = actionsAsset.FindAction("Submit");
            GameObject selected = es.currentSelectedGameObject;
            // Selection moves only on the frame the action is first pressed, so holding a
            // direction does not repeat the move as Unity's module does.
            if (navigate != null && navigate.enabled && navigate.WasPressedThisFrame() && selected != null && selected.TryGetComponent(out Selectable from))
            {
                Vector2 v = navigate.ReadValue<Vector2>();
                Navigation n = from.navigation;
                // The selectOn fields are read whatever the navigation mode, so Automatic finds no
                // neighbour here, unlike Unity, which searches by position.
                Selectable to = Mathf.Abs(v.x) >= Mathf.Abs(v.y) ? (v.x > 0f ? n.selectOnRight : n.selectOnLeft) : (v.y > 0f ? n.selectOnUp : n.selectOnDown);
                if (to != null && to.gameObject.activeInHierarchy) es.SetSelectedGameObject(to.gameObject);
            }
            if (submit != null && submit.enabled && submit.WasPressedThisFrame() && selected != null && selected.TryGetComponent(out Button button) && button.interactable)
                button.onClick.Invoke();
        }
    }
}
