// Stand-in for UnityEngine.UI and UnityEngine.Events: graphics keep their text, colour and
// sprite; a button keeps its listeners and the host clicks it by invoking onClick.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> _listeners = new List<UnityAction>();
        private readonly List<(Object target, UnityEventCallState state)> _persistent = new List<(Object, UnityEventCallState)>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.RemoveAll(l => l.Equals(call));
        public void RemoveAllListeners() => _listeners.Clear();
        /// <summary>
        /// Only listeners added in code run here; Unity's Invoke also calls the persistent
        /// listeners set in the Inspector, which this stub never calls.
        /// </summary>
        public void Invoke() { foreach (UnityAction listener in _listeners.ToArray()) listener(); }
        /// <summary>
        /// Always 0 in this stub, which has no way to add persistent listeners, so any index into
        /// them is out of range.
        /// </summary>
        public int GetPersistentEventCount() => _persistent.Count;
        public Object GetPersistentTarget(int index) => _persistent[index].target;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => _persistent[index] = (_persistent[index].target, state);
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }
    public class MaskableGraphic : Graphic { }

    public sealed class Image : MaskableGraphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public sealed class Text : MaskableGraphic
    {
        public string text = string.Empty;
        public Font font;
        public int fontSize = 14;
        public TextAnchor alignment;
        public bool supportRichText = true;
        public HorizontalWrapMode horizontalOverflow;
        /// <summary>Line count times the line height: enough for the layout code that reads it.</summary>
        public float preferredHeight => (text.Split('\n').Length) * fontSize * 1.2f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public sealed class Button : Selectable
    {
        public sealed class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public sealed class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
        public RectTransform viewport, content;
    }

    public sealed class RectMask2D : UIBehaviour { }
    public sealed class GraphicRaycaster : UIBehaviour { }
}
