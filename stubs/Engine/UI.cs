// Stand-in for the engine's UI and TextMeshPro components: they hold state only (colours, texts,
// slider values, scroll positions) and invoke their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase copy(Func<object, object> remap);

        /// <summary>A listener on an object of a copied tree is pointed at the copy.</summary>
        internal static List<TDelegate> copyListeners<TDelegate>(List<TDelegate> listeners, Func<object, object> remap) where TDelegate : Delegate
        {
            return listeners.Select(l => l.Target is Object && !ReferenceEquals(remap(l.Target), l.Target)
                ? (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), remap(l.Target), l.Method) : l).ToList();
        }
    }

    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
        internal override UnityEventBase copy(Func<object, object> remap)
        {
            var copy = (UnityEvent)Activator.CreateInstance(GetType());
            copy.listeners = copyListeners(listeners, remap);
            return copy;
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg) { foreach (var l in listeners.ToList()) l(arg); }
        internal override UnityEventBase copy(Func<object, object> remap)
        {
            var copy = (UnityEvent<T0>)Activator.CreateInstance(GetType());
            copy.listeners = copyListeners(listeners, remap);
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Button : Behaviour
    {
        public bool interactable { get; set; } = true;
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public class ButtonClickedEvent : UnityEvent { }
    }

    /// <summary>Setting value clamps it to 0..maxValue and invokes onValueChanged when it changes.</summary>
    public class Slider : Behaviour
    {
        float current;
        /// <summary>
        /// Unity's Slider re-clamps its value when maxValue changes. Here maxValue is a plain
        /// property, so a value set before a lower maxValue stays above it.
        /// </summary>
        public float maxValue { get; set; } = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get { return current; }
            set
            {
                // Unity's Slider also has minValue and wholeNumbers. This stub always clamps from
                // 0 and never rounds.
                var clamped = Mathf.Clamp(value, 0, maxValue);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(current);
            }
        }

        public class SliderEvent : UnityEvent<float> { }
    }

    public class ScrollRect : Behaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1;
        public Vector2 velocity { get; set; }
    }
}

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
        public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
        public float fontSize { get; set; } = 36;
        public FontStyles fontStyle { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
