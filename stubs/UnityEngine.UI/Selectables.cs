// Stand-in for Unity's UI controls (UnityEngine.UI Selectable, Button, Toggle, Slider), written for this project; not Unity's code. Events fire as in Unity; nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool m_IsOn;
        public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        private float m_Value;
        /// <summary>
        /// Setting value is not clamped here, unlike Unity's Slider, which clamps it to its range
        /// (0 to 1 by default).
        /// </summary>
        public virtual float value { get => m_Value; set { if (m_Value == value) return; m_Value = value; onValueChanged.Invoke(value); } }
        public void SetValueWithoutNotify(float input) => m_Value = input;
    }
}
