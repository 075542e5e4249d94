/*
 * Binds a UI Toolkit text-styling panel to a font model. The constructor looks up each slider,
 * toggle, dropdown, style button and colour swatch by name under the given root. It turns their
 * changes into C# events and shows or hides dependent controls as toggles flip. Set copies a
 * BelneTec.Font into the controls without raising change callbacks and, by default, calls
 * RegisterCallback so that those events write straight back into that same font object.
 * SetForTextShadow switches slider ranges and labels between the normal text mode and a shadow
 * mode; the constructor applies the normal mode. Dispose clears the style, gradient, colour,
 * outline and underlay handlers.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Owns no font itself: it holds a font only through the lambdas that RegisterCallback stores in
/// its events, so one panel can be pointed at different fonts by calling Set again.
/// </summary>
public class FontEditorController : IDisposable
{
    protected SliderInt FontSizeSlider, CharSpacingSlider, WorldSpacingSlider;
    protected Button FontStyleBBtn, FontStyleIBtn, FontStyleUBtn, FontStyleSCBtn, FontStyleABBtn, FontStyleABLowerBtn;
    protected DropdownField TextAlign;
    protected Toggle GradientToggle;
    protected VisualElement GradientContainer;
    /// <summary>
    /// Each picker is a container; its child named "ColorBox" is the swatch that shows the current
    /// colour in its background and receives the mouse-down that opens the colour picker.
    /// </summary>
    protected VisualElement TopLeftGradientPicker, TopLeftGradientPickerBox;
    protected VisualElement TopRightGradientPicker, TopRightGradientPickerBox;
    protected VisualElement BottomLeftGradientPicker, BottomLeftGradientPickerBox;
    protected VisualElement BottomRightGradientPicker, BottomRightGradientPickerBox;
    protected VisualElement FontPicker, FontPickerBox;
    protected Toggle OutlineToggle;
    protected VisualElement OutlinePicker, OutlinePickerBox;
    protected Slider OutlineThicknessSlider;
    protected Toggle UnderlayToggle;
    protected VisualElement UnderlayPicker, UnderlayPickerBox;
    protected Slider UnderlaySoftnessSlider;

    /// <summary>
    /// One status controller per style button, each built with the "CustomButton" and
    /// "CustomButton--selected" class names; their IsSelected values decide what a click requests.
    /// </summary>
    protected ButtonWithStatusController fontStyleBBtnStatusController, fontStyleIBtnStatusController, fontStyleUBtnStatusController, fontStyleSCBtnStatusController, fontStyleABBtnStatusController, fontStyleABLowerBtnStatusController;

    /// <summary>
    /// Public so callers can read or bind the two-component shadow offset directly; nothing else in
    /// this class writes to it.
    /// </summary>
    public VectorController ShadowOffset;

    #region Events
    public event Action<int> OnFontSizeSliderChanged;
    public event Action<int> OnChartSpacingSliderChanged;
    public event Action<int> OnWorldSpacingSliderChanged;
    /// <summary>
    /// Style events carry the TMPro flag for the button and the requested new state: true to add
    /// the flag, false to remove it.
    /// </summary>
    public event Action<TMPro.FontStyles, bool> OnFontStyleBBtn;
    public event Action<TMPro.FontStyles, bool> OnFontStyleIBtn;
    public event Action<TMPro.FontStyles, bool> OnFontStyleUBtn;
    public event Action<TMPro.FontStyles, bool> OnFontStyleSCBtn;
    public event Action<TMPro.FontStyles, bool> OnFontStyleABBtn;
    public event Action<TMPro.FontStyles, bool> OnFontStyleABLowerBtn;

    public event Action<bool> OnGradientToggleValueChanged;
    public event Action<UnityEngine.Color> OnTopLeftGradientPickerChanged, OnTopRightGradientPickerChanged, OnBottonLeftGradientPickerChanged, OnBottonRightGradientPickerChanged;

    public event Action<UnityEngine.Color> OnFontPickerChanged;

    public event Action<bool> OnOutlineToggleValueChanged;
    public event Action<UnityEngine.Color> OnOutlinePickerChanged;
    public event Action<float> OnOutlineThicknessSliderChanged;

    public event Action<bool> OnUnderlayToggleValueChanged;
    public event Action<UnityEngine.Color> OnUnderlayPickerChanged;
    public event Action<float> OnUnderlaySoftnessSliderChanged;

    public event Action<string> OnTextAlignChanged;
    #endregion
    /// <summary>
    /// Every named element is expected to exist under root; mainController is passed unchanged to
    /// each colour picker call and may stay null.
    /// </summary>
    public FontEditorController(VisualElement root, IController mainController = null)
    {
        {
            FontSizeSlider = root.Q<SliderInt>("font-size_slider");
            FontSizeSlider.RegisterValueChangedCallback((ChangeEvent<int> evt) => OnFontSizeSliderChanged?.Invoke(evt.newValue));

            TextAlign = root.Q<DropdownField>("Align");
            TextAlign.RegisterValueChangedCallback((ChangeEvent<string> evt) => OnTextAlignChanged?.Invoke(evt.newValue));

            CharSpacingSlider = root.Q<SliderInt>("char-spacing_slider");
            CharSpacingSlider.RegisterValueChangedCallback((ChangeEvent<int> evt) => OnChartSpacingSliderChanged?.Invoke(evt.newValue));

            WorldSpacingSlider = root.Q<SliderInt>("word-spacing_slider");
            WorldSpacingSlider.RegisterValueChangedCallback((ChangeEvent<int> evt) => OnWorldSpacingSliderChanged?.Invoke(evt.newValue));

            FontStyleBBtn = root.Q<Button>("fontstyle-b_btn");
            // The click passes the inverse of the current selection: a button shown as selected
            // sends false, so a bound handler removes Bold.
            FontStyleBBtn.RegisterCallback<ClickEvent>((ClickEvent evt) => OnFontStyleBBtn?.Invoke(FontStyles.Bold, !fontStyleBBtnStatusController.IsSelected), TrickleDown.NoTrickleDown);
            // The click lambda reads this field only when a click happens, so it is enough that
            // the field is assigned here, after the callback is registered.
            fontStyleBBtnStatusController = new ButtonWithStatusController(FontStyleBBtn, "CustomButton", "CustomButton--selected");

            FontStyleIBtn = root.Q<Button>("fontstyle-i_btn");
            FontStyleIBtn.RegisterCallback<ClickEvent>((ClickEvent evt) => OnFontStyleIBtn?.Invoke(FontStyles.Italic, !fontStyleIBtnStatusController.IsSelected), TrickleDown.NoTrickleDown);
            fontStyleIBtnStatusController = new ButtonWithStatusController(FontStyleIBtn, "CustomButton", "CustomButton--selected");

            FontStyleUBtn = root.Q<Button>("fontstyle-u_btn");
            FontStyleUBtn.RegisterCallback<ClickEvent>((ClickEvent evt) => OnFontStyleUBtn?.Invoke(FontStyles.Underline, !fontStyleUBtnStatusController.IsSelected), TrickleDown.NoTrickleDown);
            fontStyleUBtnStatusController = new ButtonWithStatusController(FontStyleUBtn, "CustomButton", "CustomButton--selected");

            FontStyleSCBtn = root.Q<Button>("fontstyle-sc_btn");
            FontStyleSCBtn.RegisterCallback<ClickEvent>((ClickEvent evt) => OnFontStyleSCBtn?.Invoke(FontStyles.SmallCaps, !fontStyleSCBtnStatusController.IsSelected), TrickleDown.NoTrickleDown);
            fontStyleSCBtnStatusController = new ButtonWithStatusController(FontStyleSCBtn, "CustomButton", "CustomButton--selected");

            FontStyleABBtn = root.Q<Button>("fontstyle-ab_btn");
            FontStyleABBtn.RegisterCallback<ClickEvent>((ClickEvent evt) => OnFontStyleABBtn?.Invoke(FontStyles.UpperCase, !fontStyleABBtnStatusController.IsSelected), TrickleDown.NoTrickleDown);
            fontStyleABBtnStatusController = new ButtonWithStatusController(FontStyleABBtn, "CustomButton", "CustomButton--selected");

            FontStyleABLowerBtn = root.Q<Button>("fontstyle-ab-lower_btn");
            FontStyleABLowerBtn.RegisterCallback<ClickEvent>((ClickEvent evt) => OnFontStyleABLowerBtn?.Invoke(FontStyles.LowerCase, !fontStyleABLowerBtnStatusController.IsSelected), TrickleDown.NoTrickleDown);
            fontStyleABLowerBtnStatusController = new ButtonWithStatusController(FontStyleABLowerBtn, "CustomButton", "CustomButton--selected");

            GradientToggle = root.Q<Toggle>("gradient_check");
            // This closure uses GradientContainer and FontPickerBox, which are only assigned
            // further down; that works because the callback runs on user input after construction
            // has finished.
            GradientToggle.RegisterValueChangedCallback((ChangeEvent<bool> evt) =>
            {
                GradientContainer.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
                // While a gradient is on, the solid colour swatch is disabled, so only the four
                // corner swatches can be edited.
                FontPickerBox.SetEnabled(!evt.newValue);
                OnGradientToggleValueChanged?.Invoke(evt.newValue);
            });

            GradientContainer = root.Q<VisualElement>("font-gradient-container");

            TopLeftGradientPicker = root.Q<VisualElement>("topleft_picker");
            TopLeftGradientPickerBox = TopLeftGradientPicker.Q<VisualElement>("ColorBox");
            // Mouse-down opens the colour picker seeded with the swatch's current colour. The
            // result callback paints the swatch before raising the event, so listeners and the
            // swatch always show the same colour. The other swatches below follow the same
            // pattern.
            TopLeftGradientPickerBox.RegisterCallback<MouseDownEvent>((MouseDownEvent evt) => UIManager.OnColorPickerBtn(TopLeftGradientPickerBox.style.backgroundColor.value, (Color color) =>
            {
                TopLeftGradientPickerBox.style.backgroundColor = color;
                OnTopLeftGradientPickerChanged?.Invoke(color);
            }, mainController), TrickleDown.NoTrickleDown);

            TopRightGradientPicker = root.Q<VisualElement>("topright_picker");
            TopRightGradientPickerBox = TopRightGradientPicker.Q<VisualElement>("ColorBox");
            TopRightGradientPickerBox.RegisterCallback<MouseDownEvent>((MouseDownEvent evt) => UIManager.OnColorPickerBtn(TopRightGradientPickerBox.style.backgroundColor.value, (Color color) =>
            {
                TopRightGradientPickerBox.style.backgroundColor = color;
                OnTopRightGradientPickerChanged?.Invoke(color);
            }, mainController), TrickleDown.NoTrickleDown);

            BottomLeftGradientPicker = root.Q<VisualElement>("bottomleft_picker");
            BottomLeftGradientPickerBox = BottomLeftGradientPicker.Q<VisualElement>("ColorBox");
            BottomLeftGradientPickerBox.RegisterCallback<MouseDownEvent>((MouseDownEvent evt) => UIManager.OnColorPickerBtn(BottomLeftGradientPickerBox.style.backgroundColor.value, (Color color) =>
            {
                BottomLeftGradientPickerBox.style.backgroundColor = color;
                OnBottonLeftGradientPickerChanged?.Invoke(color);
            }, mainController), TrickleDown.NoTrickleDown);

            BottomRightGradientPicker = root.Q<VisualElement>("bottomright_picker");
            BottomRightGradientPickerBox = BottomRightGradientPicker.Q<VisualElement>("ColorBox");
            BottomRightGradientPickerBox.RegisterCallback<MouseDownEvent>((MouseDownEvent evt) => UIManager.OnColorPickerBtn(BottomRightGradientPickerBox.style.backgroundColor.value, (Color color) =>
            {
                BottomRightGradientPickerBox.style.backgroundColor = color;
                OnBottonRightGradientPickerChanged?.Invoke(color);
            }, mainController), TrickleDown.NoTrickleDown);


            FontPicker = root.Q<VisualElement>("font_picker");
            FontPickerBox = FontPicker.Q<VisualElement>("ColorBox");
            FontPickerBox.RegisterCallback<MouseDownEvent>((MouseDownEvent evt) => UIManager.OnColorPickerBtn(FontPickerBox.style.backgroundColor.value, (Color color) =>
            {
                FontPickerBox.style.backgroundColor = color;
                OnFontPickerChanged?.Invoke(color);
            }, mainController), TrickleDown.NoTrickleDown);

            OutlineToggle = root.Q<Toggle>("outline_check");
            OutlineToggle.RegisterValueChangedCallback((ChangeEvent<bool> evt) =>
            {
                // The chained assignment gives the colour picker and the thickness slider one
                // shared display value, so both appear or hide together with the toggle.
                OutlinePicker.style.display = OutlineThicknessSlider.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
                OnOutlineToggleValueChanged?.Invoke(evt.newValue);
            });

            OutlinePicker = root.Q<VisualElement>("outline_picker");
            OutlinePickerBox = OutlinePicker.Q<VisualElement>("ColorBox");
            OutlinePickerBox.RegisterCallback<MouseDownEvent>((MouseDownEvent evt) => UIManager.OnColorPickerBtn(OutlinePickerBox.style.backgroundColor.value, (Color color) =>
            {
                OutlinePickerBox.style.backgroundColor = color;
                OnOutlinePickerChanged?.Invoke(color);
            }, mainController), TrickleDown.NoTrickleDown);

            OutlineThicknessSlider = root.Q<Slider>("outline-thickness_slider");
            OutlineThicknessSlider.RegisterValueChangedCallback((ChangeEvent<float> evt) => OnOutlineThicknessSliderChanged?.Invoke(evt.newValue));

            // The shadow offset editor starts visible here and afterwards follows the underlay
            // toggle; Set does not change its display.
            VisualElement ShadowOffsetContainer = root.Q<VisualElement>("ShadowOffset");
            ShadowOffsetContainer.style.display = DisplayStyle.Flex;
            // A Vector2 editor over the container, with Accuracy set to 2.
            ShadowOffset = new VectorController(VectorController.VectorType.Vector2, ShadowOffsetContainer, false, false) { Accuracy = 2 };

            UnderlayToggle = root.Q<Toggle>("underlay_check");
            UnderlayToggle.RegisterValueChangedCallback((ChangeEvent<bool> evt) =>
            {
                UnderlayPicker.style.display = UnderlaySoftnessSlider.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
                // The underlay toggle also controls the shadow offset, because the same underlay
                // settings serve as the text shadow in shadow mode.
                ShadowOffsetContainer.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;

                OnUnderlayToggleValueChanged?.Invoke(evt.newValue);
            });

            UnderlayPicker = root.Q<VisualElement>("underlay_picker");
            UnderlayPickerBox = UnderlayPicker.Q<VisualElement>("ColorBox");
            UnderlayPickerBox.RegisterCallback<MouseDownEvent>((MouseDownEvent evt) => UIManager.OnColorPickerBtn(UnderlayPickerBox.style.backgroundColor.value, (Color color) =>
            {
                UnderlayPickerBox.style.backgroundColor = color;
                OnUnderlayPickerChanged?.Invoke(color);
            }, mainController), TrickleDown.NoTrickleDown);

            UnderlaySoftnessSlider = root.Q<Slider>("underlay-softness_slider");
            UnderlaySoftnessSlider.RegisterValueChangedCallback((ChangeEvent<float> evt) => OnUnderlaySoftnessSliderChanged?.Invoke(evt.newValue));
        }

        // Starts in normal text mode, so slider ranges and labels are valid before any font is
        // loaded.
        SetForTextShadow(false);
    }

    /// <summary>
    /// true selects shadow mode with wider ranges, shadow labels and fewer visible controls; false
    /// selects the normal ranges and underlay labels.
    /// </summary>
    public void SetForTextShadow(bool mode)
    {
        // The label named "Text" inside the underlay picker is its caption, renamed per mode
        // below.
        Label text = UnderlayPicker.Q<Label>("Text");

        if (mode)
        {
            // Shadow mode ranges: font size 20 to 160, character spacing -10 to 100, word spacing
            // -40 to 100, and outline thickness and blur 0 to 10.
            FontSizeSlider.lowValue = 20;
            FontSizeSlider.highValue = 160;

            CharSpacingSlider.lowValue = -10;
            CharSpacingSlider.highValue = 100;

            WorldSpacingSlider.lowValue = -40;
            WorldSpacingSlider.highValue = 100;

            OutlineThicknessSlider.lowValue = 0.0f;
            OutlineThicknessSlider.highValue = 10.0f;

            UnderlaySoftnessSlider.lowValue = 0.0f;
            UnderlaySoftnessSlider.highValue = 10.0f;

            GradientToggle.style.display = GradientContainer.style.display = DisplayStyle.None;
            // Only the bold and italic buttons stay visible in shadow mode.
            FontStyleUBtn.style.display = FontStyleSCBtn.style.display = FontStyleABBtn.style.display = FontStyleABLowerBtn.style.display = DisplayStyle.None;

            UnderlayToggle.label = "Shadow:";
            UnderlaySoftnessSlider.label = "Shadow Blur Radius:";
            text.text = "Shadow Color:";

            // Returns early so the normal-mode ranges and labels below do not overwrite the shadow
            // settings.
            return;
        }

        // Normal mode ranges: font size 10 to 60, both spacings -10 to 40, and outline thickness
        // and underlay softness 0 to 1. The false branch does not change any display styles.
        FontSizeSlider.lowValue = 10;
        FontSizeSlider.highValue = 60;

        CharSpacingSlider.lowValue = -10;
        CharSpacingSlider.highValue = 40;

        WorldSpacingSlider.lowValue = -10;
        WorldSpacingSlider.highValue = 40;

        OutlineThicknessSlider.lowValue = 0.0f;
        OutlineThicknessSlider.highValue = 1.0f;

        UnderlaySoftnessSlider.lowValue = 0.0f;
        UnderlaySoftnessSlider.highValue = 1.0f;

        UnderlayToggle.label = "Underlay:";
        UnderlaySoftnessSlider.label = "Underlay Softness:";
        text.text = "Underlay Color:";
    }

    /// <summary>
    /// Loads every value from font into the panel and, when registerCallback is true, rebinds all
    /// change events to that font.
    /// </summary>
    public void Set(BelneTec.Font font, bool registerCallback = true)
    {
        // SetValueWithoutNotify keeps change events from firing while loading, so the old bound
        // font is not overwritten with the new font's values.
        FontSizeSlider.SetValueWithoutNotify(font.Size);
        // The spacing sliders are integer sliders, so the stored spacing is cast to int for
        // display.
        CharSpacingSlider.SetValueWithoutNotify((int)font.CharacterSpacing);
        WorldSpacingSlider.SetValueWithoutNotify((int)font.WordSpacing);
        fontStyleBBtnStatusController.SetStatus((font.Styles & FontStyles.Bold) == FontStyles.Bold);
        fontStyleIBtnStatusController.SetStatus((font.Styles & FontStyles.Italic) == FontStyles.Italic);
        fontStyleUBtnStatusController.SetStatus((font.Styles & FontStyles.Underline) == FontStyles.Underline);
        fontStyleSCBtnStatusController.SetStatus((font.Styles & FontStyles.SmallCaps) == FontStyles.SmallCaps);
        fontStyleABBtnStatusController.SetStatus((font.Styles & FontStyles.UpperCase) == FontStyles.UpperCase);
        fontStyleABLowerBtnStatusController.SetStatus((font.Styles & FontStyles.LowerCase) == FontStyles.LowerCase);

        GradientToggle.SetValueWithoutNotify(font.GradientEnabled);
        // The toggle callback does not run while notifications are suppressed, so Set repeats its
        // display and enable logic here and again for the outline and underlay.
        GradientContainer.style.display = font.GradientEnabled ? DisplayStyle.Flex : DisplayStyle.None;
        SetGradient(font.VertexGradient);

        FontPickerBox.style.backgroundColor = font.Color;
        FontPickerBox.SetEnabled(!font.GradientEnabled);

        OutlineToggle.SetValueWithoutNotify(font.OutlineOn);
        OutlinePickerBox.style.backgroundColor = font.OutlineColor;
        OutlineThicknessSlider.SetValueWithoutNotify(font.OutlineThickness);
        OutlinePicker.style.display = OutlineThicknessSlider.style.display = font.OutlineOn ? DisplayStyle.Flex : DisplayStyle.None;

        UnderlayToggle.SetValueWithoutNotify(font.UnderlayOn);
        UnderlayPickerBox.style.backgroundColor = font.UnderlayColor;
        UnderlaySoftnessSlider.SetValueWithoutNotify(font.UnderlaySoftness);
        UnderlayPicker.style.display = UnderlaySoftnessSlider.style.display = font.UnderlayOn ? DisplayStyle.Flex : DisplayStyle.None;

        // Passing false loads values without touching the event handlers, so the panel stays bound
        // to whatever font it had before.
        if (registerCallback)
            RegisterCallback(font);
    }

    /// <summary>
    /// Only paints the four corner swatches; it raises no events.
    /// </summary>
    void SetGradient(VertexGradient g)
    {
        TopLeftGradientPickerBox.style.backgroundColor = g.topLeft;
        TopRightGradientPickerBox.style.backgroundColor = g.topRight;
        BottomLeftGradientPickerBox.style.backgroundColor = g.bottomLeft;
        BottomRightGradientPickerBox.style.backgroundColor = g.bottomRight;
    }

    /// <summary>
    /// Most events are set with =, which replaces any earlier subscribers and binds them to this
    /// font only. The gradient toggle event uses +=, which adds to what it already holds.
    /// </summary>
    private void RegisterCallback(BelneTec.Font font)
    {
        OnFontSizeSliderChanged = (value) => font.Size = value;
        OnChartSpacingSliderChanged = (value) => font.CharacterSpacing = value;
        OnWorldSpacingSliderChanged = (value) => font.WordSpacing = value;

        // If value is true, the flag is ORed in: Italic with Bold added gives Bold | Italic. If
        // value is false, the flag is XORed: Bold | Italic with Bold gives Italic. The XOR clears
        // the bit because a false value only comes from a button shown as selected.
        OnFontStyleBBtn = ((style, value) => font.Styles = value ? font.Styles |= style : font.Styles ^= style);
        OnFontStyleIBtn = ((style, value) => font.Styles = value ? font.Styles |= style : font.Styles ^= style);
        OnFontStyleUBtn = ((style, value) => font.Styles = value ? font.Styles |= style : font.Styles ^= style);
        OnFontStyleSCBtn = ((style, value) => font.Styles = value ? font.Styles |= style : font.Styles ^= style);
        OnFontStyleABBtn = ((style, value) => font.Styles = value ? font.Styles |= style : font.Styles ^= style);
        OnFontStyleABLowerBtn = ((style, value) => font.Styles = value ? font.Styles |= style : font.Styles ^= style);

        OnFontPickerChanged = ((value) => font.Color = value);

        // After EnableGradient, the swatches are repainted from font.VertexGradient so they show
        // the gradient the font holds after the call.
        OnGradientToggleValueChanged += (value) => { font.EnableGradient(value); SetGradient(font.VertexGradient); };
        // Each corner swatch writes only its own corner of the font's VertexGradient.
        OnTopLeftGradientPickerChanged = ((value) => font.VertexGradient.topLeft = value);
        OnTopRightGradientPickerChanged = ((value) => font.VertexGradient.topRight = value);
        OnBottonLeftGradientPickerChanged = ((value) => font.VertexGradient.bottomLeft = value);
        OnBottonRightGradientPickerChanged = ((value) => font.VertexGradient.bottomRight = value);

        OnOutlineToggleValueChanged = ((value) => font.OutlineOn = value);
        OnOutlinePickerChanged = ((value) => font.OutlineColor = value);
        OnOutlineThicknessSliderChanged = ((value) => font.OutlineThickness = value);

        OnUnderlayToggleValueChanged = ((value) => font.UnderlayOn = value);
        OnUnderlayPickerChanged = ((value) => font.UnderlayColor = value);
        OnUnderlaySoftnessSliderChanged = ((value) => font.UnderlaySoftness = value);
    }

    /// <summary>
    /// Clears the handlers that bind the style buttons, gradient, colours, outline and underlay to
    /// a font. The element callbacks from the constructor remain attached but only invoke these
    /// null-checked events, so later input on those controls reaches no handler.
    /// </summary>
    public void Dispose()
    {
        OnFontStyleBBtn = null;
        OnFontStyleIBtn = null;
        OnFontStyleUBtn = null;
        OnFontStyleSCBtn = null;
        OnFontStyleABBtn = null;
        OnFontStyleABLowerBtn = null;

        OnGradientToggleValueChanged = null;
        OnTopLeftGradientPickerChanged = null;
        OnTopRightGradientPickerChanged = null;
        OnBottonLeftGradientPickerChanged = null;
        OnBottonRightGradientPickerChanged = null;

        OnFontPickerChanged = null;

        OnOutlineToggleValueChanged = null;
        OnOutlinePickerChanged = null;
        OnOutlineThicknessSliderChanged = null;

        OnUnderlayToggleValueChanged = null;
        OnUnderlayPickerChanged = null;
        OnUnderlaySoftnessSliderChanged = null;
    }
}
