// Stand-in for TextMeshPro's input field (TMPro.TMP_InputField), written for this project; not TextMeshPro's code. It holds its text and fires its events; nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum CharacterValidation { None, Name }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private Graphic m_Placeholder;
        private string m_Text = "";

        public Graphic placeholder { get => m_Placeholder; set => m_Placeholder = value; }
        public CharacterValidation characterValidation { get; set; }
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public string text { get => m_Text; set { if (m_Text == value) return; m_Text = value; onValueChanged.Invoke(value); } }
    }
}
