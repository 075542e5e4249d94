// Stand-in for the UnityEngine.UIElements controls the program uses: TextElement, Label, Button,
// the value fields (BaseField<T>: TextField, FloatField, Toggle, Slider, SliderInt,
// MinMaxSlider, DropdownField, RadioButtonGroup), Foldout, ScrollView, ProgressBar, GroupBox, Image and
// TemplateContainer. Values, change events, clicks; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";

        public Vector2 MeasureTextSize(string textToMeasure, float width, MeasureMode widthMode, float height, MeasureMode heightMode)
        {
            var fontSize = resolvedStyle.fontSize;
            return new Vector2((textToMeasure ?? "").Length * fontSize * 0.6f, fontSize * 1.25f);
        }

        internal override Vector2 TextSize() => MeasureTextSize(text, 0, MeasureMode.Undefined, 0, MeasureMode.Undefined);
    }

    public class Label : TextElement
    {
        public Label() { }
        public Label(string text) { this.text = text ?? ""; }
    }

    /// <summary>A click runs <see cref="clicked"/>.</summary>
    public class Button : TextElement
    {
        public event Action clicked;

        internal override void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is ClickEvent && enabledInHierarchy) clicked?.Invoke();
        }
    }

    /// <summary>A control holding a value of type T, with an optional label; a change of value sends ChangeEvent&lt;T&gt;.</summary>
    public abstract partial class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        protected TValueType rawValue;

        protected BaseField(string label)
        {
            labelElement = new Label(label) { isInternal = true };
            hierarchy.Add(labelElement);
            if (string.IsNullOrEmpty(label)) labelElement.style.display = DisplayStyle.None;
        }

        internal Label labelElement { get; }

        public string label
        {
            get => labelElement.text;
            set
            {
                labelElement.text = value ?? "";
                labelElement.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.None : DisplayStyle.Flex;
            }
        }

        public virtual TValueType value
        {
            get => rawValue;
            set
            {
                var newValue = Coerce(value);
                if (EqualityComparer<TValueType>.Default.Equals(rawValue, newValue)) return;
                var previous = rawValue;
                SetValueWithoutNotify(newValue);
                using (var evt = ChangeEvent<TValueType>.GetPooled(previous, rawValue))
                    SendEvent(evt);
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) { rawValue = Coerce(newValue); }

        /// <summary>The value kept when <paramref name="v"/> is set (a slider clamps it to its range).</summary>
        internal virtual TValueType Coerce(TValueType v) => v;

        /// <summary>The value as the dump shows it.</summary>
        internal virtual string ValueText => Convert.ToString(rawValue, CultureInfo.InvariantCulture);

        /// <summary>Sets the value from a command's text (false when the text is no value of this field).</summary>
        internal virtual bool SetFromText(string text)
        {
            object parsed;
            try
            {
                parsed = typeof(TValueType) == typeof(string) ? text : Convert.ChangeType(text, typeof(TValueType), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
            value = (TValueType)parsed;
            return true;
        }
    }

    /// <summary>A text field: its value is also its text, shown by an inner text element.</summary>
    public abstract class TextInputBaseField<TValueType> : BaseField<TValueType>
    {
        readonly TextElement textElement = new TextElement();

        protected TextInputBaseField(string label) : base(label)
        {
            var input = new VisualElement { name = "unity-text-input", isInternal = true };
            hierarchy.Add(input);
            input.Add(textElement);
        }

        public bool isReadOnly { get; set; }

        public string text => textElement.text;

        public override void SetValueWithoutNotify(TValueType newValue)
        {
            base.SetValueWithoutNotify(newValue);
            textElement.text = ValueText;
        }

        internal override bool SetFromText(string text) => !isReadOnly && base.SetFromText(text);
    }

    public class TextField : TextInputBaseField<string>
    {
        public TextField() : this(null) { }
        public TextField(string label) : base(label) { rawValue = ""; }

        internal override string Coerce(string v) => v ?? "";
    }

    public class FloatField : TextInputBaseField<float>
    {
        public FloatField() : this(null) { }
        public FloatField(string label) : base(label) { SetValueWithoutNotify(0); }

        public string formatString { get; set; }

        internal override string ValueText => rawValue.ToString(string.IsNullOrEmpty(formatString) ? "R" : formatString, CultureInfo.InvariantCulture);
    }

    public class Toggle : BaseField<bool>
    {
        public Toggle() : this(null) { }
        public Toggle(string label) : base(label)
        {
            // The box beside the label, which the program restyles as the toggle's third element.
            hierarchy.Add(new VisualElement { name = "unity-toggle__input", isInternal = true });
        }

        public string text { get; set; } = "";

        internal override void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is ClickEvent && enabledInHierarchy) value = !value;
        }
    }

    /// <summary>A value between lowValue and highValue.</summary>
    public abstract class BaseSlider<TValueType> : BaseField<TValueType> where TValueType : IComparable<TValueType>
    {
        TValueType low, high;

        protected BaseSlider(string label, TValueType start, TValueType end) : base(label)
        {
            low = start;
            high = end;
            // The track the thumb is dragged along, where the program listens for the mouse.
            hierarchy.Add(new VisualElement { name = "unity-drag-container", isInternal = true });
        }

        public TValueType lowValue
        {
            get => low;
            set
            {
                low = value;
                this.value = rawValue;
            }
        }

        public TValueType highValue
        {
            get => high;
            set
            {
                high = value;
                this.value = rawValue;
            }
        }

        /// <summary>The value clamped to the range; a change of range clamps the value again, with its change event.</summary>
        internal override TValueType Coerce(TValueType v)
        {
            TValueType min = low.CompareTo(high) <= 0 ? low : high, max = low.CompareTo(high) <= 0 ? high : low;
            return v.CompareTo(min) < 0 ? min : v.CompareTo(max) > 0 ? max : v;
        }
    }

    public class Slider : BaseSlider<float>
    {
        public Slider() : this(null) { }
        public Slider(string label, float start = 0, float end = 10) : base(label, start, end) { }
    }

    public class SliderInt : BaseSlider<int>
    {
        public SliderInt() : this(null) { }
        public SliderInt(string label, int start = 0, int end = 10) : base(label, start, end) { }
    }

    /// <summary>A range (x = min, y = max) between lowLimit and highLimit.</summary>
    public class MinMaxSlider : BaseField<Vector2>
    {
        public MinMaxSlider() : this(null) { }

        public MinMaxSlider(string label, float minValue = 0, float maxValue = 10, float minLimit = float.MinValue, float maxLimit = float.MaxValue) : base(label)
        {
            lowLimit = minLimit;
            highLimit = maxLimit;
            SetValueWithoutNotify(new Vector2(minValue, maxValue));
        }

        public float lowLimit { get; set; }
        public float highLimit { get; set; }

        public float minValue
        {
            get => rawValue.x;
            set => this.value = new Vector2(value, rawValue.y);
        }

        public float maxValue
        {
            get => rawValue.y;
            set => this.value = new Vector2(rawValue.x, value);
        }

        internal override Vector2 Coerce(Vector2 v)
        {
            float x = Mathf.Clamp(v.x, lowLimit, highLimit), y = Mathf.Clamp(v.y, lowLimit, highLimit);
            return new Vector2(Math.Min(x, y), y);
        }

        internal override string ValueText => rawValue.x.ToString(CultureInfo.InvariantCulture) + "," + rawValue.y.ToString(CultureInfo.InvariantCulture);

        internal override bool SetFromText(string text)
        {
            var parts = text.Split(',', ' ').Where(p => p.Length > 0).ToArray();
            if (parts.Length != 2
                || !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y)) return false;
            value = new Vector2(x, y);
            return true;
        }
    }

    /// <summary>A choice among texts; index is the place of value in choices (-1 when none).</summary>
    public class DropdownField : BaseField<string>
    {
        List<string> choiceList = new List<string>();

        public DropdownField() : this(null) { }
        public DropdownField(string label) : base(label) { }

        public List<string> choices
        {
            get => choiceList;
            set => choiceList = value ?? new List<string>();
        }

        public int index
        {
            get => rawValue == null ? -1 : choiceList.IndexOf(rawValue);
            set => this.value = value >= 0 && value < choiceList.Count ? choiceList[value] : null;
        }

        internal override bool SetFromText(string text)
        {
            if (!choiceList.Contains(text)) return false;
            value = text;
            return true;
        }
    }

    /// <summary>A group of radio buttons: its value is the index of the chosen one.</summary>
    public class RadioButtonGroup : BaseField<int>
    {
        public RadioButtonGroup() : this(null) { }

        public RadioButtonGroup(string label, List<string> radioButtonChoices = null) : base(label)
        {
            rawValue = -1;
            choices = radioButtonChoices ?? new List<string>();
        }

        public IEnumerable<string> choices { get; set; }

        internal override bool SetFromText(string text)
        {
            var list = choices.ToList();
            int i = list.IndexOf(text);
            if (i < 0 && !(int.TryParse(text, out i) && i >= 0 && i < list.Count)) return false;
            value = i;
            return true;
        }
    }

    /// <summary>A title toggle that shows or hides its content.</summary>
    public class Foldout : BaseField<bool>
    {
        readonly VisualElement content = new VisualElement { name = "unity-content", isContentContainer = true };

        public Foldout() : base(null)
        {
            rawValue = true;
            // The arrow of the foldout's toggle, which the program hides on rows without children.
            hierarchy.Add(new VisualElement { name = "unity-checkmark" });
            hierarchy.Add(content);
        }

        public string text
        {
            get => label;
            set => label = value;
        }

        public override VisualElement contentContainer => content;

        public override void SetValueWithoutNotify(bool newValue)
        {
            base.SetValueWithoutNotify(newValue);
            content.style.display = newValue ? DisplayStyle.Flex : DisplayStyle.None;
        }

        internal override void ExecuteDefaultAction(EventBase evt)
        {
            if (evt is ClickEvent click && enabledInHierarchy && click.target == this) value = !value;
        }
    }

    public class ScrollView : VisualElement
    {
        readonly VisualElement content = new VisualElement { name = "unity-content-container", isContentContainer = true };

        public ScrollView() { hierarchy.Add(content); }

        public override VisualElement contentContainer => content;

        /// <summary>How far the content is scrolled (held only: nothing is laid out).</summary>
        public Vector2 scrollOffset { get; set; }
    }

    public class ProgressBar : VisualElement
    {
        public float value { get; set; }
        public string title { get; set; } = "";
    }

    public class GroupBox : VisualElement
    {
        public string text { get; set; } = "";
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
    }

    /// <summary>The root of an instantiated UXML file or template.</summary>
    public class TemplateContainer : VisualElement
    {
    }
}
