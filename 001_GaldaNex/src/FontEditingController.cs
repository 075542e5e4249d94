/*
 * A base for windows that host the chart font editor. InitFontEditor builds a FontEditorController
 * on the view's "FontEditor" element and adds a forwarding handler to each of its events, so
 * listeners subscribe to the window instead of to the editor. SetGradient works the other way: it
 * paints the four corner swatches of the gradient pickers from a VertexGradient. A subclass must
 * call InitFontEditor itself, because fontEditor stays null until then.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// A window with the chart font editor (the "FontEditor" element of its view): the editor's events
/// are raised again as the window's own, which the chart edit and chart points actions listen to.
/// </summary>
public abstract class FontEditingController<T> : UIBaseController<T>
{
    /// <summary>
    /// Only InitFontEditor assigns this field, so it is null before that call.
    /// </summary>
    protected FontEditorController fontEditor;

    #region Events
    /// <summary>
    /// Each event in this region mirrors the FontEditorController event of the same name and
    /// carries the same arguments.
    /// </summary>
    public event Action<int> OnFontSizeSliderChanged;
    public event Action<int> OnChartSpacingSliderChanged;
    public event Action<int> OnWorldSpacingSliderChanged;
    /// <summary>
    /// The style buttons pass a FontStyles value together with a bool, exactly as the editor
    /// reports them.
    /// </summary>
    public event Action<FontStyles, bool> OnFontStyleBBtn;
    public event Action<FontStyles, bool> OnFontStyleIBtn;
    public event Action<FontStyles, bool> OnFontStyleUBtn;
    public event Action<FontStyles, bool> OnFontStyleSCBtn;
    public event Action<FontStyles, bool> OnFontStyleABBtn;
    public event Action<FontStyles, bool> OnFontStyleABLowerBtn;
    public event Action<Color> OnFontPickerChanged;
    public event Action<bool> OnGradientToggleValueChanged;
    /// <summary>
    /// The four gradient corner events share one declaration and each carries one corner's colour.
    /// </summary>
    public event Action<Color> OnTopLeftGradientPickerChanged, OnTopRightGradientPickerChanged, OnBottonLeftGradientPickerChanged, OnBottonRightGradientPickerChanged;
    public event Action<bool> OnOutlineToggleValueChanged;
    public event Action<Color> OnOutlinePickerChanged;
    public event Action<float> OnOutlineThicknessSliderChanged;
    public event Action<bool> OnUnderlayToggleValueChanged;
    public event Action<Color> OnUnderlayPickerChanged;
    public event Action<float> OnUnderlaySoftnessSliderChanged;
    #endregion

    /// <summary>Makes the font editor of the view under <paramref name="root"/> and raises its events as this window's.</summary>
    protected void InitFontEditor(VisualElement root)
    {
        // The view must contain an element named "FontEditor" for this lookup to find it. This
        // window is passed to the editor as its owner.
        fontEditor = new FontEditorController(root.Q<VisualElement>("FontEditor"), this);
        // Each handler reads the window's event when the editor raises its own, so subscribers
        // added after InitFontEditor still receive values. With no subscribers, the ?. call drops
        // the value.
        fontEditor.OnFontSizeSliderChanged += (value) => OnFontSizeSliderChanged?.Invoke(value);
        fontEditor.OnChartSpacingSliderChanged += (value) => OnChartSpacingSliderChanged?.Invoke(value);
        fontEditor.OnWorldSpacingSliderChanged += (value) => OnWorldSpacingSliderChanged?.Invoke(value);
        fontEditor.OnFontStyleBBtn += (style, value) => OnFontStyleBBtn?.Invoke(style, value);
        fontEditor.OnFontStyleIBtn += (style, value) => OnFontStyleIBtn?.Invoke(style, value);
        fontEditor.OnFontStyleUBtn += (style, value) => OnFontStyleUBtn?.Invoke(style, value);
        fontEditor.OnFontStyleSCBtn += (style, value) => OnFontStyleSCBtn?.Invoke(style, value);
        fontEditor.OnFontStyleABBtn += (style, value) => OnFontStyleABBtn?.Invoke(style, value);
        fontEditor.OnFontStyleABLowerBtn += (style, value) => OnFontStyleABLowerBtn?.Invoke(style, value);
        fontEditor.OnFontPickerChanged += (value) => OnFontPickerChanged?.Invoke(value);
        fontEditor.OnGradientToggleValueChanged += (value) => OnGradientToggleValueChanged?.Invoke(value);
        fontEditor.OnTopLeftGradientPickerChanged += (value) => OnTopLeftGradientPickerChanged?.Invoke(value);
        fontEditor.OnTopRightGradientPickerChanged += (value) => OnTopRightGradientPickerChanged?.Invoke(value);
        fontEditor.OnBottonLeftGradientPickerChanged += (value) => OnBottonLeftGradientPickerChanged?.Invoke(value);
        fontEditor.OnBottonRightGradientPickerChanged += (value) => OnBottonRightGradientPickerChanged?.Invoke(value);
        fontEditor.OnOutlineToggleValueChanged += (value) => OnOutlineToggleValueChanged?.Invoke(value);
        fontEditor.OnOutlinePickerChanged += (value) => OnOutlinePickerChanged?.Invoke(value);
        fontEditor.OnOutlineThicknessSliderChanged += (value) => OnOutlineThicknessSliderChanged?.Invoke(value);
        fontEditor.OnUnderlayToggleValueChanged += (value) => OnUnderlayToggleValueChanged?.Invoke(value);
        fontEditor.OnUnderlayPickerChanged += (value) => OnUnderlayPickerChanged?.Invoke(value);
        fontEditor.OnUnderlaySoftnessSliderChanged += (value) => OnUnderlaySoftnessSliderChanged?.Invoke(value);
    }

    /// <summary>Shows the four corner colours of the gradient in its pickers.</summary>
    public void SetGradient(VertexGradient gradient)
    {
        // The root is read again on every call, and each picker must contain a child named
        // "ColorBox" to be found.
        VisualElement root = Document.rootVisualElement;
        // Only the swatch's background colour changes. This class raises none of its events here,
        // so showing a gradient is not reported back as a user edit.
        root.Q<VisualElement>("topleft_picker").Q<VisualElement>("ColorBox").style.backgroundColor = gradient.topLeft;
        root.Q<VisualElement>("topright_picker").Q<VisualElement>("ColorBox").style.backgroundColor = gradient.topRight;
        root.Q<VisualElement>("bottomleft_picker").Q<VisualElement>("ColorBox").style.backgroundColor = gradient.bottomLeft;
        root.Q<VisualElement>("bottomright_picker").Q<VisualElement>("ColorBox").style.backgroundColor = gradient.bottomRight;
    }
}
