// Stand-in for the Unity engine's UI and events: the state that the scripts read and write, and
// the events raised when it changes. Nothing is drawn; a host prints the state.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent {
        readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { _calls.Add(call); }
        public void RemoveListener(UnityAction call) { _calls.Remove(call); }
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
    }

    public class UnityEvent<T0> {
        readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { _calls.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { _calls.Remove(call); }
        public void Invoke(T0 arg0) { foreach (var c in _calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.UI {
    /// <summary>
    /// Empty here; Unity's UIVertex carries position, colour, normal and texture coordinates.
    /// </summary>
    public struct UIVertex {
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour {
        public Color color = Color.white;
        protected virtual void OnFillVBO(List<UIVertex> vbo) {}
    }

    public class Text : Graphic {
        public string text = string.Empty;
    }

    public class Image : Graphic {
        public Sprite sprite;
        public float fillAmount = 1f;
        /// <summary>
        /// Uses the sprite's rect size as it is; Unity also divides by the sprite's pixels per
        /// unit, scaled by the canvas.
        /// </summary>
        public void SetNativeSize() { if (!(sprite is null)) ((RectTransform)transform).sizeDelta = sprite.rect.size; }
    }

    public class RawImage : Graphic {
        public Texture2D texture;
        public void SetNativeSize() { if (!(texture is null)) ((RectTransform)transform).sizeDelta = new Vector2(texture.width, texture.height); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour {
        public bool interactable = true;
    }

    public class Button : Selectable {
        public class ButtonClickedEvent : UnityEvent {}
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable {
        public class ToggleEvent : UnityEvent<bool> {}
        public ToggleEvent onValueChanged = new ToggleEvent();
        bool _isOn;

        public bool isOn {
            get { return _isOn; }
            set {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable {
        public class OnChangeEvent : UnityEvent<string> {}
        public OnChangeEvent onValueChange = new OnChangeEvent();
        string _text = string.Empty;

        public string text {
            get { return _text; }
            set {
                value = value ?? string.Empty;
                if (_text == value) return;
                _text = value;
                onValueChange.Invoke(value);
            }
        }
    }
}
