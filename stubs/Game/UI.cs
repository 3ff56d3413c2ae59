// Stand-in for the engine's events, UI, TextMeshPro and pointer events. Plain: the members that
// the plugin, the game stand-in and the launcher use; not the real libraries.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal List<Delegate> listeners = new List<Delegate>();

        // Instantiate copies an event with its listeners, as the engine copies those set up in a scene.
        internal UnityEventBase Copy()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            // Listeners added in code are copied too; Unity's Instantiate copies only persistent
            // listeners, not those added with AddListener.
            copy.listeners = listeners.ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() => listeners.ToList().ForEach(call => ((UnityAction)call)());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) => listeners.ToList().ForEach(call => ((UnityAction<T0>)call)(arg0));
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Button : MonoBehaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public class ButtonClickedEvent : UnityEvent { }
    }

    public class Toggle : MonoBehaviour
    {
        bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public class ToggleEvent : UnityEvent<bool> { }

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }
    }

    public class Slider : MonoBehaviour
    {
        float current, max = 1;
        /// <summary>
        /// Changing minValue does not re-clamp value here, as Unity's setter does.
        /// </summary>
        public float minValue;
        public SliderEvent onValueChanged = new SliderEvent();
        public class SliderEvent : UnityEvent<float> { }

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                this.value = current;
            }
        }

        public float value
        {
            get => current;
            set
            {
                float clamped = System.Math.Min(System.Math.Max(value, minValue), max);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { Center }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : MonoBehaviour
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize;
        public TextAlignmentOptions alignment;
        public Color color;
        public bool enableWordWrapping;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_Dropdown : MonoBehaviour
    {
        int current;
        public List<string> options = new List<string>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        public class DropdownEvent : UnityEvent<int> { }

        public int value
        {
            get => current;
            set
            {
                // No clamping: any index, -1 included, is stored and reported; TMP_Dropdown clamps
                // it to the option range.
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(current);
            }
        }
    }
}
