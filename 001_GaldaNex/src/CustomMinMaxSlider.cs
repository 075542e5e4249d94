using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Keeps a min-max slider and its two number fields in step and reports every change as a (min,
/// max) vector.
/// </summary>
public class CustomMinMaxSlider
{
    public MinMaxSlider Slider;
    public FloatField Min, Max;
    public Action<Vector2> OnValueChanged;
    /// <summary>
    /// container is a visual element which contains the elements (slider and fields) for the custom min max slider.<br />
    /// In the UI inspector, this component should be named "CustomMinMaxSlider" with the following child components ( "Min", "Slider" and "Max").<br />
    /// When using this type of component, it is recommended to set the min max slider width to *100px* (the actual value is not important, this is only for humain understanding).
    /// </summary>
    /// <param name="accuracy">This is the number after the coma for the minimum and maximum float field. (3 means you will have 3 number after the coma)</param>
    public CustomMinMaxSlider(VisualElement container, int accuracy = 3)
    {
        // A null container leaves every field null, so later calls such as SetValueWithoutNotify
        // will throw.
        if (container == null)
            return;

        Slider = container.Q<MinMaxSlider>("Slider");
        Min = container.Q<FloatField>("Min");
        Max = container.Q<FloatField>("Max");

        // With accuracy 3 the format is "F3", so 0.5 shows as 0.500.
        Min.formatString = Max.formatString = $"F{accuracy}";
        // The fields are set without notify so their own callbacks don't fire and push the value
        // back into the slider.
        Slider.RegisterValueChangedCallback((evt) => { Min.SetValueWithoutNotify(evt.newValue.x); Max.SetValueWithoutNotify(evt.newValue.y); OnValueChanged?.Invoke(evt.newValue); });
        // A typed value outside the slider limits is clamped before use, e.g. 1.7 with limits 0 to
        // 1 becomes 1; the field itself still shows the typed text.
        Min.RegisterValueChangedCallback((evt) => { float min = Mathf.Clamp(evt.newValue, Slider.lowLimit, Slider.highLimit); Vector2 vector = new Vector2(min, Slider.maxValue); Slider.SetValueWithoutNotify(vector); OnValueChanged?.Invoke(vector); });
        Max.RegisterValueChangedCallback((evt) => { float max = Mathf.Clamp(evt.newValue, Slider.lowLimit, Slider.highLimit); Vector2 vector = new Vector2(Slider.minValue, max); Slider.SetValueWithoutNotify(vector); OnValueChanged?.Invoke(vector); });
    }

    /// <summary>
    /// Updates all three elements with no callbacks, so OnValueChanged does not fire.
    /// </summary>
    public void SetValueWithoutNotify(Vector2 vector)
    {
        Slider.SetValueWithoutNotify(vector);
        Min.SetValueWithoutNotify(vector.x);
        Max.SetValueWithoutNotify(vector.y);
    }
}
