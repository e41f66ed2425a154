// Stand-in for Unity's UI system: UnityEngine.UI (Graphic, Image, Text, Button, Toggle, Slider,
// InputField, ScrollRect, layout groups), UnityEngine.EventSystems (no pointer is ever over the UI),
// UnityEngine.Events (UnityAction / UnityEvent), and a placeholder in UnityEngine.iOS. Components
// hold their values; the start program presses buttons with onClick.Invoke().
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal List<UnityAction> calls = new List<UnityAction>();
        public void RemoveAllListeners() => calls.Clear();

        // A copy for Instantiate: a fresh event holding the same listeners.
        internal UnityEventBase Copy()
        {
            UnityEventBase copy = (UnityEventBase)MemberwiseClone();
            copy.calls = new List<UnityAction>(calls);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray())
                try { call(); } catch (Exception e) { Debug.LogException(e); }
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public TextAnchor alignment { get; set; }
    }

    public abstract class Selectable : UIBehaviour { }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }

    public class Slider : Selectable
    {
        public float value { get; set; }
    }

    public class InputField : Selectable
    {
        string value = "";
        // The scene's On Value Changed listeners: run when the text changes.
        public UnityEvent onValueChanged { get; } = new UnityEvent();
        public string text { get => value; set { bool changed = this.value != value; this.value = value; if (changed) onValueChanged.Invoke(); } }
    }

    public class ScrollRect : UIBehaviour
    {
        public bool vertical { get; set; } = true;
        public float verticalNormalizedPosition { get; set; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : UnityEngine.UI.UIBehaviour
    {
        public static EventSystem current { get; set; }
        public bool IsPointerOverGameObject(int pointerId) => false;
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}

namespace UnityEngine.iOS
{
    // Placeholder: src imports this namespace but uses nothing from it.
    public static class NotificationServices { }
}
