using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Colour selector built from code: a preview box, one slider per channel (red, green, blue,
/// alpha, from 0 to 1) and the accept and cancel buttons. Moving a slider raises ChangeColorEvent
/// with the new colour; accept raises AcceptColorEvent with it; cancel raises CancelColorEvent with
/// the start colour, so the caller can put it back.
/// </summary>
public class UI_ColorSelector : VisualElement
{
    VisualElement ColorPreview;
    Slider RedSlider;
    Slider GreenSlider;
    Slider BlueSlider;
    Slider AlphaSlider;
    Button AcceptButton;
    Button CancelButton;

    Color startColor = Color.white;

    #region Events
    public event Action<Color> ChangeColorEvent;
    public event Action<Color> AcceptColorEvent;
    public event Action<Color> CancelColorEvent;
    #endregion

    Color CurrentColor => new Color(RedSlider.value, GreenSlider.value, BlueSlider.value, AlphaSlider.value);

    public UI_ColorSelector()
    {
        name = "UI_ColorSelector";
        AddToClassList("UI_ColorSelector");

        ColorPreview = new VisualElement { name = "ColorPreview" };
        ColorPreview.AddToClassList("ColorPreview");
        hierarchy.Add(ColorPreview);

        RedSlider = AddChannel("red_slider");
        GreenSlider = AddChannel("green_slider");
        BlueSlider = AddChannel("blue_slider");
        AlphaSlider = AddChannel("alpha_slider");

        VisualElement buttons = new VisualElement { name = "ColorButtons" };
        buttons.AddToClassList("ColorButtons");
        hierarchy.Add(buttons);

        AcceptButton = new Button { name = "accept-color_btn", text = "OK" };
        AcceptButton.RegisterCallback<ClickEvent>(evt => AcceptColorEvent?.Invoke(CurrentColor));
        buttons.Add(AcceptButton);

        CancelButton = new Button { name = "cancel-color_btn", text = "Cancel" };
        CancelButton.RegisterCallback<ClickEvent>(evt =>
        {
            SetStartColor(startColor);
            CancelColorEvent?.Invoke(startColor);
        });
        buttons.Add(CancelButton);

        SetStartColor(startColor);
    }

    private Slider AddChannel(string sliderName)
    {
        Slider slider = new Slider { name = sliderName, lowValue = 0f, highValue = 1f };
        slider.RegisterValueChangedCallback(evt =>
        {
            ColorPreview.style.backgroundColor = CurrentColor;
            ChangeColorEvent?.Invoke(CurrentColor);
        });
        hierarchy.Add(slider);
        return slider;
    }

    /// <summary>
    /// Shows the colour without raising ChangeColorEvent; cancel goes back to it.
    /// </summary>
    public void SetStartColor(Color color)
    {
        startColor = color;
        RedSlider.SetValueWithoutNotify(color.r);
        GreenSlider.SetValueWithoutNotify(color.g);
        BlueSlider.SetValueWithoutNotify(color.b);
        AlphaSlider.SetValueWithoutNotify(color.a);
        ColorPreview.style.backgroundColor = color;
    }

    [UnityEngine.Scripting.Preserve]
    public new class UxmlFactory : UxmlFactory<UI_ColorSelector, UxmlTraits> { }

    [UnityEngine.Scripting.Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits
    { }
}
