// Stand-in for uGUI's Button, Toggle, Dropdown and InputField: their values and events as data; the
// `click` and `set` commands (UguiSurface) press and change them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool value;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => value;
            set
            {
                if (this.value == value) return;
                this.value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData() { }

            public OptionData(string text) { this.text = text; }

            public string text { get; set; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        int index;

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => index;
            set
            {
                var clamped = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (clamped == index) return;
                index = clamped;
                onValueChanged.Invoke(index);
            }
        }

        public void SetValueWithoutNotify(int value) => index = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));

        public void ClearOptions()
        {
            options.Clear();
            index = 0;
        }

        public void AddOptions(List<string> options) => options.ForEach(o => this.options.Add(new OptionData(o)));
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        string value = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public string text
        {
            get => value;
            set
            {
                // Text is kept as given apart from null; uGUI's InputField also cuts it to its
                // character limit and validates it by content type.
                var text = value ?? "";
                if (this.value == text) return;
                this.value = text;
                onValueChanged.Invoke(text);
            }
        }
    }
}
