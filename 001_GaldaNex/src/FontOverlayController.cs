/*
 * Edits the font styling of one overlay's label live, through a font-editor panel, and leaves it
 * to listeners whether the edits are kept. Start fills the font dropdown from
 * OverlayController.Instance.Fonts. It also routes the dropdown, the Reset and Apply buttons and
 * the window's hide event to the public OnFontAsset, OnResetButton and OnApplyButton actions.
 * Initialize stores a restore copy of the overlay, then InitFontController loads the label's
 * current style into the editor and subscribes handlers that write each control change straight to
 * overlay.Track.Label.style. InitFontController uses FontsDropdown and FontController, which only
 * Start assigns. Hiding the window without Apply fires OnResetButton.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class FontOverlayController : UIBaseController<GaldaNex.Overlay>
{
    [SerializeField]
    protected UIDocument document;
    [SerializeField]
    protected WindowController windowController;

    /// <summary>
    /// A separate Overlay object built from the one passed to Initialize, kept as the restore point
    /// that reset listeners copy back from.
    /// </summary>
    public GaldaNex.Overlay OriginalOverlayText { get; protected set; }
    public TextOverlayFontController FontController;

    public DropdownField FontsDropdown;

    public Action<UnityEngine.TextCore.Text.FontAsset> OnFontAsset;
    public Action OnResetButton;
    public Action OnApplyButton;

    /// <summary>
    /// Cleared by Initialize and set by Apply; the hide handler reads it to choose between keeping
    /// and reverting the edits.
    /// </summary>
    private bool applyButtonClicked;

    public override string Name => "Font Overlay Controller";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    protected void Start()
    {
        VisualElement fontEditor = document.rootVisualElement.Q<VisualElement>("FontEditor");
        FontController = new TextOverlayFontController(fontEditor);

        FontsDropdown = document.rootVisualElement.Q<DropdownField>("Fonts");
        FontsDropdown.choices.Clear();
        foreach (UnityEngine.TextCore.Text.FontAsset font in OverlayController.Instance.Fonts)
        {
            FontsDropdown.choices.Add(font.name);
        }
        // Turns the chosen name back into a FontAsset through OverlayController and hands it to
        // OnFontAsset listeners.
        FontsDropdown.RegisterValueChangedCallback(evt =>
        {
            UnityEngine.TextCore.Text.FontAsset font = OverlayController.Instance.GetFontByName(evt.newValue);
            if (font != null)
            {
                OnFontAsset?.Invoke(font);
            }
        });

        document.rootVisualElement.Q<Button>("Reset").clicked += () => OnResetButton?.Invoke();
        // The flag is set before HideWindow, so if hiding raises OnHideWindow the revert path is
        // skipped.
        document.rootVisualElement.Q<Button>("Apply").clicked += () =>
        {
            OnApplyButton?.Invoke();
            applyButtonClicked = true;
            UIManager.HideWindow(this);
        };

        // Any other way of closing the window counts as cancel and fires the reset listeners.
        WindowController.CloseWindowController.OnHideWindow += () =>
        {
            if (!applyButtonClicked)
            {
                OnResetButton?.Invoke();
            }
        };

        base.Start();
    }

    public override void Initialize(GaldaNex.Overlay overlayText = default)
    {
        // With no overlay, the window is hidden and the earlier snapshot and flag stay as they
        // were.
        if (overlayText == null)
        {
            UIManager.HideWindow(this);
            return;
        }

        // Each editing session starts as not applied.
        applyButtonClicked = false;
        OriginalOverlayText = new GaldaNex.Overlay(overlayText);
        InitFontController(overlayText);
    }

    private void InitFontController(GaldaNex.Overlay overlay)
    {
        // setting dropdown fonts
        FontsDropdown.SetValueWithoutNotify(overlay.FontAsset);

        // TextShadow is a struct, so this is a local copy. The shadow handlers below capture and
        // update this one variable, so colour, softness and offset edits accumulate, and the
        // toggle can re-apply the last combination.
        TextShadow TextShadow = overlay.Track.Label.style.textShadow.value;
        // Size truncates, e.g. 23.7 becomes 23. The outline shows as on only for a width above 0,
        // and the underlay only for a nonzero shadow offset, so a shadow with offset (0,0) loads
        // as switched off.
        BelneTec.Font font = new BelneTec.Font
        {
            Size = (int)overlay.FontSize, // Converts float to int
            CharacterSpacing = overlay.LetterSpacing,
            WordSpacing = overlay.WordSpacing,
            Color = overlay.Color,
            OutlineOn = overlay.OutlineWidth > 0,
            OutlineThickness = overlay.OutlineWidth,
            OutlineColor = overlay.OutlineColor,
            UnderlayColor = TextShadow.color,
            UnderlaySoftness = TextShadow.blurRadius,
            UnderlayOn = TextShadow.offset != Vector2.zero
        };

        switch (overlay.Track.Label.resolvedStyle.unityFontStyleAndWeight)
        {
            case UnityEngine.FontStyle.Normal:
                font.Styles = FontStyles.Normal;
                break;
            case UnityEngine.FontStyle.Bold:
                font.Styles = FontStyles.Bold;
                break;
            case UnityEngine.FontStyle.Italic:
                font.Styles = FontStyles.Italic;
                break;
            case UnityEngine.FontStyle.BoldAndItalic:
                font.Styles = FontStyles.Bold | FontStyles.Italic;
                break;
        }

        // setting the underlay ShadowOffset coordinates
        FontController.ShadowOffset.SetValue(TextShadow.offset);
        // The editor controls are loaded with the label's current values before the change
        // handlers are subscribed below.
        FontController.Set(font, false);

        // ReOrder events with specific controllers
        FontController.Dispose();

        // ADDING AND UPDATIG EVENTS
        FontController.OnFontSizeSliderChanged += (value) =>
        {
            // LabelTop re-applies the vertical offset after the size change.
            overlay.Track.Label.style.fontSize = value;
            OverlayController.Instance.LabelTop(overlay);
        };
        FontController.OnTextAlignChanged += (value) =>
        {
            // Compared case-insensitively; any other value leaves the alignment as it is.
            if (value.ToLower() == "left")
                overlay.Track.Label.style.unityTextAlign = TextAnchor.MiddleLeft;
            else if (value.ToLower() == "center")
                overlay.Track.Label.style.unityTextAlign = TextAnchor.MiddleCenter;
            else if (value.ToLower() == "right")
                overlay.Track.Label.style.unityTextAlign = TextAnchor.MiddleRight;
        };
        FontController.OnChartSpacingSliderChanged += (value) => overlay.Track.Label.style.letterSpacing = value;
        FontController.OnWorldSpacingSliderChanged += (value) => overlay.Track.Label.style.wordSpacing = value;
        FontController.OnFontPickerChanged += (value) => overlay.Track.Label.style.color = value;

        // Fonts Styles
        FontController.OnFontStyleBBtn += (fontStyle, value) =>
        {
            // When bold and italic are both set, pressing B leaves italic only. Otherwise the
            // button value adds Bold to any italic, or sets Normal.
            if (overlay.Track.Label.style.unityFontStyleAndWeight == UnityEngine.FontStyle.BoldAndItalic)
            {
                overlay.Track.Label.style.unityFontStyleAndWeight = UnityEngine.FontStyle.Italic;
            }
            else
            {
                // For example, Italic plus B pressed on gives BoldAndItalic, Normal plus B on
                // gives Bold, and B off gives Normal.
                overlay.Track.Label.style.unityFontStyleAndWeight = value
                    ? (overlay.Track.Label.resolvedStyle.unityFontStyleAndWeight == UnityEngine.FontStyle.Italic ? UnityEngine.FontStyle.BoldAndItalic : UnityEngine.FontStyle.Bold)
                    : UnityEngine.FontStyle.Normal;
            }
        };
        FontController.OnFontStyleIBtn += (fontStyle, value) =>
        {
            if (overlay.Track.Label.style.unityFontStyleAndWeight == UnityEngine.FontStyle.BoldAndItalic)
            {
                overlay.Track.Label.style.unityFontStyleAndWeight = UnityEngine.FontStyle.Bold;
            }
            else
            {
                overlay.Track.Label.style.unityFontStyleAndWeight = value
                    ? (overlay.Track.Label.resolvedStyle.unityFontStyleAndWeight == UnityEngine.FontStyle.Bold ? UnityEngine.FontStyle.BoldAndItalic : UnityEngine.FontStyle.Italic)
                    : UnityEngine.FontStyle.Normal;
            }
        };

        // trick to save the last updated width from the user.
        float lastOutlineWidth = overlay.Track.Label.resolvedStyle.unityTextOutlineWidth;

        // Outlines
        FontController.OnOutlinePickerChanged += (value) => overlay.Track.Label.style.unityTextOutlineColor = value;
        // The last slider value is kept so the toggle can restore it: slider 2, toggle off gives
        // 0, toggle on gives 2 again.
        FontController.OnOutlineThicknessSliderChanged += (value) => overlay.Track.Label.style.unityTextOutlineWidth = lastOutlineWidth = value;
        FontController.OnOutlineToggleValueChanged += (value) => overlay.Track.Label.style.unityTextOutlineWidth = value ? lastOutlineWidth : 0;

        //Shadow
        FontController.OnUnderlayPickerChanged += (value) =>
        {
            // Each shadow edit writes the captured TextShadow and re-applies the whole shadow to
            // the label.
            TextShadow.color = value;
            overlay.Track.Label.style.textShadow = new StyleTextShadow(TextShadow);
        };
        FontController.OnUnderlaySoftnessSliderChanged += (value) =>
        {
            TextShadow.blurRadius = value;
            overlay.Track.Label.style.textShadow = new StyleTextShadow(TextShadow);
        };
        FontController.ShadowOffset.OnVectorChanged += (value) =>
        {
            TextShadow.offset = value;
            overlay.Track.Label.style.textShadow = new StyleTextShadow(TextShadow);
        };
        FontController.OnUnderlayToggleValueChanged += (value) =>
        {
            if (value)
            {
                overlay.Track.Label.style.textShadow = new StyleTextShadow(TextShadow);
            }
            else
            {
                // Only the label's inline shadow is cleared; the captured TextShadow keeps its
                // values, so switching back on restores them.
                overlay.Track.Label.style.textShadow = default;
            }
        };
    }

    /// <summary>
    /// Binds the shared font-editor logic to the panel's FontEditor element and to this window's
    /// registered controller, with text-shadow mode turned on.
    /// </summary>
    public class TextOverlayFontController : FontEditorController
    {
        public TextOverlayFontController(VisualElement root) : base(root, UIManager.GetWindowController<FontOverlayController>())
        {
            SetForTextShadow(true);
        }
    }
}
