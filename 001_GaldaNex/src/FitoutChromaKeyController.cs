/*
 * Binds a UI Toolkit panel for editing one chroma-key preset to a ChromaKey value and reports user
 * actions through C# events. Start looks up every control by name, hooks each one to forward
 * changes, and then runs the base start; it must run before Initialize, Get or EnableType, because
 * those use the control fields it fills. Initialize pushes a ChromaKey into the controls without
 * raising change events, and Get builds a new ChromaKey back from the current control state. The
 * type dropdown decides which of two panels is visible and which group of settings Initialize
 * writes and Get reads. The name list is rebuilt from the presets held by
 * IVE_Main.manager.ChromaKeys.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using GaldaNex;

/// <summary>
/// Editor controller for the ChromaKey data type; listeners learn of edits through the events below
/// and then call Get to read the whole state, since the change events carry no values.
/// </summary>
public class FitoutChromaKeyController : UIBaseController<ChromaKey>
{
    /// <summary>
    /// Scene-assigned references; the Document and WindowController overrides below return these
    /// two fields.
    /// </summary>
    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private WindowController windowController;
    /// <summary>
    /// The type dropdown holds the ChromaKeyType names as strings, and the name dropdown holds the
    /// preset names that exist for the selected type.
    /// </summary>
    private DropdownField ChromaKeyTypeDrop;
    private DropdownField ChromaKeyNameDrop;
    /// <summary>
    /// ChromaKeyContainer holds the two dropdowns. BaseContainer holds the BASE-type sliders and
    /// AdvancedContainer holds those for every other type; only one of the two is shown at a time.
    /// </summary>
    private VisualElement ChromaKeyContainer;
    private VisualElement BaseContainer;
    private VisualElement AdvancedContainer;
    /// <summary>
    /// Looked up only so Start can hide it; colours are picked by clicking the colour boxes
    /// instead.
    /// </summary>
    private Button ColorPickerButton;
    private Slider TopSlider;
    private Slider BottomSlider;
    private Slider LeftSlider;
    private Slider RightSlider;
    private Slider DChromaSider;
    private Slider DChromaTSlider;
    private Slider DLumaSlider;
    private Slider DLumaTSlider;
    private Slider BlurXSlider;
    private Slider BlurYSlider;
    private SliderInt BlurIteractionsSlider;
    private Slider AlphaEdgeSlider;
    private Slider AlphaPowSlider;
    private SliderInt HueSlider;
    private Slider SaturationSlider;
    private Slider BrightnessSlider;
    private Slider ContrastSlider;
    /// <summary>
    /// Each *_Box element stores its colour in its inline backgroundColor style. The picker
    /// callback writes it there, Initialize sets it there and Get reads it back from there, so no
    /// separate colour field exists.
    /// </summary>
    private VisualElement KeyColor;
    private VisualElement KeyColor_Box;
    private VisualElement BaseColor;
    private VisualElement BaseColor_Box;
    private VisualElement EmissiveColor;
    private VisualElement EmissiveColor_Box;
    private Slider PreCorrectGamma;
    private Slider MaskPower;
    private Slider DespillChroma;
    private Slider DespillLuma;
    private Slider CompositeDespill;
    private Slider CompositeLumaDespill;
    private Slider GreenCastRemove;
    private Slider BorderDefocus;
    private Slider CleanupMask;
    private Slider CleanupRange;
    private Slider Gamma;
    private Slider WhiteBalance;
    private Slider Tint;
    private Slider TransitionPosition;
    private Slider TransitionFalloff;
    private Slider MidPoint;
    private Slider Contrast;
    private Slider Saturation;
    private Slider Shadows;
    private Slider Highlights;
    private Slider LuminanceBased;
    private Slider ColorInfluence;
    private Slider NormalScale;
    private Slider EmissiveColorIntensity;
    private Slider Smoothness;
    private Slider Metallic;
    private SliderInt Iterations;
    /// <summary>
    /// Min/max range controls built in Start from a container element; each exposes its own
    /// OnValueChanged event and a Slider whose value Get reads.
    /// </summary>
    private CustomMinMaxSlider Threshold;
    private CustomMinMaxSlider ThresholdL;
    private CustomMinMaxSlider SoftTransition;
    private Button ResetBtn;
    private Button ApplyBtn;
    private Button RemoveBtn;
    public override string Name => "FitoutChromaKey";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;
    /// <summary>
    /// Editable name for the current preset; Get takes the name from here and not from the name
    /// dropdown, so an edit here becomes the name in the returned ChromaKey.
    /// </summary>
    public TextField RenameChroma { get; protected set; }
    /// <summary>
    /// Type and name selection events pass the id built by GetCurrentId, which can be null when the
    /// type text does not parse.
    /// </summary>
    public event Action<ChromaKeyId> OnTypeSelected;
    public event Action<ChromaKeyId> OnNameSelected;
    /// <summary>
    /// Raised with no arguments on any slider, range or colour edit; listeners call Get to learn
    /// the new values.
    /// </summary>
    public event Action OnValueChanged;
    public event Action OnResetBtn;
    public event Action OnApplyBtn;
    public event Action OnRemoveBtn;

    #region Life Cycle
    /// <summary>
    /// Drops every subscriber before the base disposal runs, so no listener is invoked or kept
    /// alive by this controller afterwards.
    /// </summary>
    public override void Dispose()
    {
        OnNameSelected = null;
        OnTypeSelected = null;
        OnValueChanged = null;
        OnResetBtn = null;
        OnApplyBtn = null;
        OnRemoveBtn = null;
        base.Dispose();
    }
    #endregion

    #region UIBase
    /// <summary>
    /// Builds the element references and wires their callbacks. Every query is by element name, so
    /// renaming an element in the UXML leaves the matching field null and the next line that uses
    /// it throws.
    /// </summary>
    private void Start()
    {
        #region  Create instances for Element
        // chromakey container
        ChromaKeyContainer = Document.rootVisualElement.Q<VisualElement>("chromakey-container");
        // The dropdown choices are the enum member names, so the selected string can be parsed
        // back with Enum.TryParse in Get, GetCurrentId and UpdateChromaKeyType.
        ChromaKeyTypeDrop = ChromaKeyContainer.Q<DropdownField>("chromakey-type-drop");

        // add types to dropdown
        ChromaKeyTypeDrop.choices.Clear();
        foreach (var item in Enum.GetValues(typeof(ChromaKeyType)))
        {
            ChromaKeyTypeDrop.choices.Add(item.ToString());
        }
        // select types to dropdown
        ChromaKeyTypeDrop.RegisterValueChangedCallback(evt =>
        {
            // Order matters: the panels switch first, then the name list is rebuilt for the new
            // type and its first entry is selected, and only then is the rename field synced and
            // the id raised, so listeners receive the new type paired with a name that belongs to
            // it. When the new type has no presets, the name dropdown keeps its previous value.
            UpdateChromaKeyType();
            UpdateChromaKeyName();
            // The name dropdown was set without notification inside UpdateChromaKeyName, so its
            // own callback below did not run; the rename field has to be synced here by hand.
            RenameChroma.SetValueWithoutNotify(ChromaKeyNameDrop.value);
            OnTypeSelected?.Invoke(GetCurrentId());
        });
        ChromaKeyNameDrop = ChromaKeyContainer.Q<DropdownField>("chromakey-name-drop");
        // select names to dropdown
        ChromaKeyNameDrop.RegisterValueChangedCallback(evt =>
        {
            // Keeps the rename field equal to the chosen name, which makes Renamed false until the
            // user edits the field.
            RenameChroma.SetValueWithoutNotify(evt.newValue);
            OnNameSelected?.Invoke(GetCurrentId());
        });
        // Assigned after the two dropdown callbacks that use it; those callbacks only run later,
        // on user changes, by which time this field is already set.
        RenameChroma = Document.rootVisualElement.Q<TextField>("chromakey-rename");

        // set up the handling for sliders
        TopSlider = Document.rootVisualElement.Q<Slider>("top_slider");
        // Each slider forwards its change as a bare OnValueChanged. Changes made through
        // SetValueWithoutNotify, as Initialize does, do not reach this callback.
        TopSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        BottomSlider = Document.rootVisualElement.Q<Slider>("bottom_slider");
        BottomSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        LeftSlider = Document.rootVisualElement.Q<Slider>("left_slider");
        LeftSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        RightSlider = Document.rootVisualElement.Q<Slider>("right_slider");
        RightSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});

        // Base Container
        BaseContainer = Document.rootVisualElement.Q<VisualElement>("base-container");

        // These thirteen controls belong to the BASE type only and map one-to-one onto the
        // BaseSettings fields in Initialize and Get.
        DChromaSider = BaseContainer.Q<Slider>("d-chroma_slider");
        DChromaSider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        DChromaTSlider = BaseContainer.Q<Slider>("d-chroma-t_slider");
        DChromaTSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        DLumaSlider = BaseContainer.Q<Slider>("d-luma_slider");
        DLumaSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        DLumaTSlider = BaseContainer.Q<Slider>("d-luma-t_slider");
        DLumaTSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        BlurXSlider = BaseContainer.Q<Slider>("blur-x_slider");
        BlurXSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        BlurYSlider = BaseContainer.Q<Slider>("blur-y_slider");
        BlurYSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        BlurIteractionsSlider = BaseContainer.Q<SliderInt>("blur-iterations_slider");
        BlurIteractionsSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        AlphaEdgeSlider = BaseContainer.Q<Slider>("alpha-edge_slider");
        AlphaEdgeSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        AlphaPowSlider = BaseContainer.Q<Slider>("alpha-pow_slider");
        AlphaPowSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        HueSlider = BaseContainer.Q<SliderInt>("hue_slider");
        HueSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        SaturationSlider = BaseContainer.Q<Slider>("saturation_slider");
        SaturationSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        BrightnessSlider = BaseContainer.Q<Slider>("brightness_slider");
        BrightnessSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        ContrastSlider = BaseContainer.Q<Slider>("contrast_slider");
        ContrastSlider.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});

        // Advanced Container
        AdvancedContainer = Document.rootVisualElement.Q<VisualElement>("advanced-container");

        // KeyColor
        KeyColor = AdvancedContainer.Q<VisualElement>("KeyColor");
        // The three colour boxes share one pattern: a mouse press opens the shared picker seeded
        // with the box's current colour, and the picker's callback stores the chosen colour on the
        // box and raises OnValueChanged. The box itself is the only place the colour is kept.
        KeyColor_Box = KeyColor.Q<VisualElement>("ColorBox");
        KeyColor_Box.RegisterCallback<MouseDownEvent>((evt) => {
            UIManager.OnColorPickerBtn(KeyColor_Box.style.backgroundColor.value, (color) => {
                KeyColor_Box.style.backgroundColor = color;
                OnValueChanged?.Invoke();
            });
        });
        ColorPickerButton = AdvancedContainer.Q<Button>("ColorPickerButton");
        // Hidden at start-up; nothing else in this class shows it again.
        ColorPickerButton.style.display = DisplayStyle.None;
        // PreCorrectGamma
        PreCorrectGamma = AdvancedContainer.Q<Slider>("PreCorrectGamma");
        PreCorrectGamma.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Threshold
        Threshold = new(AdvancedContainer.Q<VisualElement>("Threshold-Container"), 6);
        Threshold.OnValueChanged += (_) =>{OnValueChanged?.Invoke();};
        ThresholdL = new(AdvancedContainer.Q<VisualElement>("ThresholdL-Container"), 6);
        ThresholdL.OnValueChanged += (_) =>{OnValueChanged?.Invoke();};
        SoftTransition = new(AdvancedContainer.Q<VisualElement>("SoftTransition-Container"), 6);
        SoftTransition.OnValueChanged += (_) =>{OnValueChanged?.Invoke();};
        // MaskPower
        MaskPower = AdvancedContainer.Q<Slider>("MaskPower");
        MaskPower.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // DespillChroma
        DespillChroma = AdvancedContainer.Q<Slider>("DespillChroma");
        DespillChroma.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // DespillLuma
        DespillLuma = AdvancedContainer.Q<Slider>("DespillLuma");
        DespillLuma.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // CompositeDespill
        CompositeDespill = AdvancedContainer.Q<Slider>("CompositeDespill");
        CompositeDespill.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // CompositeLumaDespill
        CompositeLumaDespill = AdvancedContainer.Q<Slider>("CompositeLumaDespill");
        CompositeLumaDespill.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // GreenCastRemove
        GreenCastRemove = AdvancedContainer.Q<Slider>("GreenCastRemove");
        GreenCastRemove.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // BorderDefocus
        BorderDefocus = AdvancedContainer.Q<Slider>("BorderDefocus");
        BorderDefocus.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // CleanupMask
        CleanupMask = AdvancedContainer.Q<Slider>("CleanupMask");
        CleanupMask.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // CleanupRange
        CleanupRange = AdvancedContainer.Q<Slider>("CleanupRange");
        CleanupRange.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Gamma
        Gamma = AdvancedContainer.Q<Slider>("Gamma");
        Gamma.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // WhiteBalance
        WhiteBalance = AdvancedContainer.Q<Slider>("WhiteBalance");
        WhiteBalance.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Tint
        Tint = AdvancedContainer.Q<Slider>("Tint");
        Tint.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Transition
        TransitionPosition = AdvancedContainer.Q<Slider>("TransitionPosition");
        TransitionPosition.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        TransitionFalloff = AdvancedContainer.Q<Slider>("TransitionFalloff");
        TransitionFalloff.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // MidPoint
        MidPoint = AdvancedContainer.Q<Slider>("MidPoint");
        MidPoint.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Contrast
        Contrast = AdvancedContainer.Q<Slider>("Contrast");
        Contrast.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Saturation
        Saturation = AdvancedContainer.Q<Slider>("Saturation");
        Saturation.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Shadows
        Shadows = AdvancedContainer.Q<Slider>("Shadows");
        Shadows.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Highlights
        Highlights = AdvancedContainer.Q<Slider>("Highlights");
        Highlights.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // LuminanceBased
        LuminanceBased = AdvancedContainer.Q<Slider>("LuminanceBased");
        LuminanceBased.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Iterations
        Iterations = AdvancedContainer.Q<SliderInt>("Iterations");
        Iterations.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // ColorInfluence
        ColorInfluence = AdvancedContainer.Q<Slider>("ColorInfluence");
        ColorInfluence.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // NormalScale
        NormalScale = AdvancedContainer.Q<Slider>("NormalScale");
        NormalScale.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // BaseColor
        BaseColor = AdvancedContainer.Q<VisualElement>("BaseColor");
        BaseColor_Box = BaseColor.Q<VisualElement>("ColorBox");
        BaseColor_Box.RegisterCallback<MouseDownEvent>((evt) => {
            UIManager.OnColorPickerBtn(BaseColor_Box.style.backgroundColor.value, (color) => {
                BaseColor_Box.style.backgroundColor = color;
                OnValueChanged?.Invoke();
            });
        });
        // Base and emissive colours start out opaque white so that Get has a defined colour to
        // read before any Initialize; the key colour box gets no such default here.
        BaseColor_Box.style.backgroundColor = new StyleColor(new Color(1, 1, 1, 1));
        // EmissiveColor
        EmissiveColor = AdvancedContainer.Q<VisualElement>("EmissiveColor");
        EmissiveColor_Box = EmissiveColor.Q<VisualElement>("ColorBox");
        EmissiveColor_Box.RegisterCallback<MouseDownEvent>((evt) => {
            UIManager.OnColorPickerBtn(EmissiveColor_Box.style.backgroundColor.value, (color) => {
                EmissiveColor_Box.style.backgroundColor = color;
                OnValueChanged?.Invoke();
            });
        });
        EmissiveColor_Box.style.backgroundColor = new StyleColor(new Color(1, 1, 1, 1));
        // EmissiveColorIntensity
        EmissiveColorIntensity = AdvancedContainer.Q<Slider>("EmissiveColorIntensity");
        EmissiveColorIntensity.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Smoothness
        Smoothness = AdvancedContainer.Q<Slider>("Smoothness");
        Smoothness.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // Metallic
        Metallic = AdvancedContainer.Q<Slider>("Metallic");
        Metallic.RegisterValueChangedCallback(_ =>{OnValueChanged?.Invoke();});
        // action buttons
        ResetBtn = Document.rootVisualElement.Q<Button>("reset_btn");
        // The action buttons raise their events on click and pass no data; listeners read the
        // state through Get or Renamed.
        ResetBtn.RegisterCallback<ClickEvent>((evt) => { OnResetBtn?.Invoke(); });
        ApplyBtn = Document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>((evt) => { OnApplyBtn?.Invoke(); });
        RemoveBtn = Document.rootVisualElement.Q<Button>("remove_btn");
        RemoveBtn.RegisterCallback<ClickEvent>((evt) => { OnRemoveBtn?.Invoke(); });
        #endregion


        // The base start runs only after every field above has been assigned.
        base.Start();
    }
    /// <summary>
    /// Loads a preset into the controls. Every write is silent, either through
    /// SetValueWithoutNotify or a style assignment, so loading raises no OnValueChanged,
    /// OnTypeSelected or OnNameSelected.
    /// </summary>
    public override void Initialize(ChromaKey data)
    {
        // The type is set first because UpdateChromaKeyName filters the preset list by the type
        // dropdown's current text. It then selects the first matching name, and the next line
        // overrides that with this preset's own name.
        ChromaKeyTypeDrop.SetValueWithoutNotify(data.Id.Type.ToString());
        UpdateChromaKeyName();
        ChromaKeyNameDrop.SetValueWithoutNotify(data.Id.Name);
        RenameChroma.SetValueWithoutNotify(data.Id.Name);
        // Default presets can't be renamed, so the field is disabled for them.
        RenameChroma.SetEnabled(!data.Id.IsDefault);
        TopSlider.SetValueWithoutNotify(data.Crop.Top);
        BottomSlider.SetValueWithoutNotify(data.Crop.Bottom);
        LeftSlider.SetValueWithoutNotify(data.Crop.Left);
        RightSlider.SetValueWithoutNotify(data.Crop.Right);

        // Setting the type without notification skipped the dropdown callback, so the panel
        // visibility has to be updated here.
        UpdateChromaKeyType();
        // Only the group that matches the type is written. The hidden group keeps whatever values
        // it had before, which may belong to an earlier preset.
        if (data.Id.Type == ChromaKeyType.BASE)
        {
            DChromaSider.SetValueWithoutNotify(data.BaseSettings.dChroma);
            DChromaTSlider.SetValueWithoutNotify(data.BaseSettings.dChromaT);
            DLumaSlider.SetValueWithoutNotify(data.BaseSettings.dLuma);
            DLumaTSlider.SetValueWithoutNotify(data.BaseSettings.dLumaT);
            BlurXSlider.SetValueWithoutNotify(data.BaseSettings.blurX);
            BlurYSlider.SetValueWithoutNotify(data.BaseSettings.blurY);
            BlurIteractionsSlider.SetValueWithoutNotify(data.BaseSettings.blurIterations);
            AlphaEdgeSlider.SetValueWithoutNotify(data.BaseSettings.alphaEdge);
            AlphaPowSlider.SetValueWithoutNotify(data.BaseSettings.alphaPow);
            HueSlider.SetValueWithoutNotify(data.BaseSettings.hue);
            SaturationSlider.SetValueWithoutNotify(data.BaseSettings.saturation);
            BrightnessSlider.SetValueWithoutNotify(data.BaseSettings.brightness);
            ContrastSlider.SetValueWithoutNotify(data.BaseSettings.contrast);
        }
        else
        {
            // Colours go straight onto the box styles, which is also where Get reads them back.
            KeyColor_Box.style.backgroundColor = data.AdvancedSettings.KeyColor;
            PreCorrectGamma.SetValueWithoutNotify(data.AdvancedSettings.PreCorrectGamma);
            // The three range controls take their values through their own SetValueWithoutNotify,
            // keeping the load silent.
            Threshold.SetValueWithoutNotify(data.AdvancedSettings.Threshold);
            ThresholdL.SetValueWithoutNotify(data.AdvancedSettings.ThresholdL);
            SoftTransition.SetValueWithoutNotify(data.AdvancedSettings.SoftTransition);
            MaskPower.SetValueWithoutNotify(data.AdvancedSettings.MaskPower);
            DespillChroma.SetValueWithoutNotify(data.AdvancedSettings.DespillChroma);
            DespillLuma.SetValueWithoutNotify(data.AdvancedSettings.DespillLuma);
            CompositeDespill.SetValueWithoutNotify(data.AdvancedSettings.CompositeDespill);
            CompositeLumaDespill.SetValueWithoutNotify(data.AdvancedSettings.CompositeLumaDespill);
            GreenCastRemove.SetValueWithoutNotify(data.AdvancedSettings.GreenCastRemove);
            BorderDefocus.SetValueWithoutNotify(data.AdvancedSettings.BorderDefocus);
            CleanupMask.SetValueWithoutNotify(data.AdvancedSettings.CleanupMask);
            CleanupRange.SetValueWithoutNotify(data.AdvancedSettings.CleanupRange);
            Gamma.SetValueWithoutNotify(data.AdvancedSettings.Gamma);
            WhiteBalance.SetValueWithoutNotify(data.AdvancedSettings.WhiteBalance);
            Tint.SetValueWithoutNotify(data.AdvancedSettings.Tint);
            TransitionPosition.SetValueWithoutNotify(data.AdvancedSettings.TransitionPosition);
            TransitionFalloff.SetValueWithoutNotify(data.AdvancedSettings.TransitionFalloff);
            MidPoint.SetValueWithoutNotify(data.AdvancedSettings.MidPoint);
            Contrast.SetValueWithoutNotify(data.AdvancedSettings.Contrast);
            Saturation.SetValueWithoutNotify(data.AdvancedSettings.Saturation);
            Shadows.SetValueWithoutNotify(data.AdvancedSettings.Shadows);
            Highlights.SetValueWithoutNotify(data.AdvancedSettings.Highlights);
            LuminanceBased.SetValueWithoutNotify(data.AdvancedSettings.LuminanceBased);
            Iterations.SetValueWithoutNotify(data.AdvancedSettings.Iterations);
            ColorInfluence.SetValueWithoutNotify(data.AdvancedSettings.ColorInfluence);
            NormalScale.SetValueWithoutNotify(data.AdvancedSettings.NormalScale);
            BaseColor_Box.style.backgroundColor = data.AdvancedSettings.BaseColor;
            EmissiveColor_Box.style.backgroundColor = data.AdvancedSettings.EmissiveColor;
            EmissiveColorIntensity.SetValueWithoutNotify(data.AdvancedSettings.EmissiveColorIntensity);
            Smoothness.SetValueWithoutNotify(data.AdvancedSettings.Smoothness);
            Metallic.SetValueWithoutNotify(data.AdvancedSettings.Metallic);
        }
    }
    /// <summary>
    /// Builds a new ChromaKey from the visible state. Type and crop are always filled, but only the
    /// settings group that matches the type is copied in, so the other group is left as the
    /// ChromaKey constructor makes it.
    /// </summary>
    public ChromaKey Get()
    {
        var value = new ChromaKey();

        // If the dropdown text doesn't parse, TryParse leaves the enum's default value in Id.Type
        // and the branch below runs on that default.
        Enum.TryParse(ChromaKeyTypeDrop.value, out value.Id.Type);
        // The name comes from the rename field, so the result holds the edited name. Callers check
        // Renamed to tell it apart from the stored preset name.
        value.Id.Name = RenameChroma.value;
        value.Crop.Top = TopSlider.value;
        value.Crop.Bottom = BottomSlider.value;
        value.Crop.Left = LeftSlider.value;
        value.Crop.Right = RightSlider.value;

        // Same split as in Initialize: for example, with type BASE the AdvancedSettings fields are
        // never read from the hidden panel.
        if (value.Id.Type == ChromaKeyType.BASE)
        {
            value.BaseSettings.dChroma = DChromaSider.value;
            value.BaseSettings.dChromaT = DChromaTSlider.value;
            value.BaseSettings.dLuma = DLumaSlider.value;
            value.BaseSettings.dLumaT = DLumaTSlider.value;
            value.BaseSettings.blurX = BlurXSlider.value;
            value.BaseSettings.blurY = BlurYSlider.value;
            value.BaseSettings.blurIterations = BlurIteractionsSlider.value;
            value.BaseSettings.alphaEdge = AlphaEdgeSlider.value;
            value.BaseSettings.alphaPow = AlphaPowSlider.value;
            value.BaseSettings.hue = HueSlider.value;
            value.BaseSettings.saturation = SaturationSlider.value;
            value.BaseSettings.brightness = BrightnessSlider.value;
            value.BaseSettings.contrast = ContrastSlider.value;
        }
        else
        {
            // Reads the colour from the box's inline style, the value last set by Initialize, by
            // the start-up default or by the picker callback.
            value.AdvancedSettings.KeyColor = KeyColor_Box.style.backgroundColor.value;
            value.AdvancedSettings.PreCorrectGamma = PreCorrectGamma.value;
            // Only the Slider.value of each range control is copied, so each setting gets whatever
            // value type that slider exposes.
            value.AdvancedSettings.Threshold = Threshold.Slider.value;
            value.AdvancedSettings.ThresholdL = ThresholdL.Slider.value;
            value.AdvancedSettings.SoftTransition = SoftTransition.Slider.value;
            value.AdvancedSettings.MaskPower = MaskPower.value;
            value.AdvancedSettings.DespillChroma = DespillChroma.value;
            value.AdvancedSettings.DespillLuma = DespillLuma.value;
            value.AdvancedSettings.CompositeDespill = CompositeDespill.value;
            value.AdvancedSettings.CompositeLumaDespill = CompositeLumaDespill.value;
            value.AdvancedSettings.GreenCastRemove = GreenCastRemove.value;
            value.AdvancedSettings.BorderDefocus = BorderDefocus.value;
            value.AdvancedSettings.CleanupMask = CleanupMask.value;
            value.AdvancedSettings.CleanupRange = CleanupRange.value;
            value.AdvancedSettings.Gamma = Gamma.value;
            value.AdvancedSettings.WhiteBalance = WhiteBalance.value;
            value.AdvancedSettings.Tint = Tint.value;
            value.AdvancedSettings.TransitionPosition = TransitionPosition.value;
            value.AdvancedSettings.TransitionFalloff = TransitionFalloff.value;
            value.AdvancedSettings.MidPoint = MidPoint.value;
            value.AdvancedSettings.Contrast = Contrast.value;
            value.AdvancedSettings.Saturation = Saturation.value;
            value.AdvancedSettings.Shadows = Shadows.value;
            value.AdvancedSettings.Highlights = Highlights.value;
            value.AdvancedSettings.LuminanceBased = LuminanceBased.value;
            value.AdvancedSettings.Iterations = Iterations.value;
            value.AdvancedSettings.ColorInfluence = ColorInfluence.value;
            value.AdvancedSettings.NormalScale = NormalScale.value;
            value.AdvancedSettings.BaseColor = BaseColor_Box.style.backgroundColor.value;
            value.AdvancedSettings.EmissiveColor = EmissiveColor_Box.style.backgroundColor.value;
            value.AdvancedSettings.EmissiveColorIntensity = EmissiveColorIntensity.value;
            value.AdvancedSettings.Smoothness = Smoothness.value;
            value.AdvancedSettings.Metallic = Metallic.value;
        }

        return value;
    }
    /// <summary>
    /// True when the rename field differs from the selected preset name. Selecting a type or a name
    /// resets the field, so only a user edit or a load with a name the dropdown doesn't show makes
    /// this true.
    /// </summary>
    public bool Renamed => ChromaKeyNameDrop.value != RenameChroma.value;
    /// <summary>
    /// Locks or unlocks the choice of preset. With mode false both dropdowns are disabled, and the
    /// rename field and remove button are hidden, not just disabled.
    /// </summary>
    public void EnableType(bool mode)
    {
        ChromaKeyTypeDrop.SetEnabled(mode);
        ChromaKeyNameDrop.SetEnabled(mode);
        // The chained assignment gives the rename field and the remove button the same display
        // style.
        RenameChroma.style.display = RemoveBtn.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }
    /// <summary>
    /// Shows the BASE panel for the BASE type and the advanced panel for any other type. If the
    /// dropdown text doesn't parse, both panels keep their current visibility.
    /// </summary>
    private void UpdateChromaKeyType()
    {
        if (Enum.TryParse(ChromaKeyTypeDrop.value, out ChromaKeyType typeval))
        {
            if (typeval == ChromaKeyType.BASE)
            {
                BaseContainer.style.display = DisplayStyle.Flex;
                AdvancedContainer.style.display = DisplayStyle.None;
            }
            else
            {
                BaseContainer.style.display = DisplayStyle.None;
                AdvancedContainer.style.display = DisplayStyle.Flex;
            }
        }
    }
    /// <summary>
    /// Rebuilds the name list from the manager's presets by comparing each preset's type name with
    /// the dropdown's string. The manager must already exist, since the list is read on every call.
    /// </summary>
    private void UpdateChromaKeyName()
    {
        ChromaKeyNameDrop.choices.Clear();
        // Preset order is kept as-is, so the first entry selected below is the first matching
        // preset in the manager's list. If two presets of one type share a name, both appear in
        // the list.
        foreach (var item in IVE_Main.manager.ChromaKeys)
        {
            if (item.Id.Type.ToString() == ChromaKeyTypeDrop.value)
            {
                ChromaKeyNameDrop.choices.Add(item.Id.Name);
            }
        }
        // select names to dropdown
        if (ChromaKeyNameDrop.choices.Count > 0)
        {
            // Selects silently so OnNameSelected is not raised; the type-change callback raises
            // OnTypeSelected itself. With zero matches no value is set and the old name stays
            // selected.
            ChromaKeyNameDrop.SetValueWithoutNotify(ChromaKeyNameDrop.choices[0]);
        }
    }
    /// <summary>
    /// Pairs the parsed type with the name dropdown's value, not the rename field's value, so the
    /// id names the selected stored preset even after an edit.
    /// </summary>
    private ChromaKeyId GetCurrentId()
    {
        if (Enum.TryParse(ChromaKeyTypeDrop.value, out ChromaKeyType typeval))
        {
            return new(typeval, ChromaKeyNameDrop.value);
        }
        // Returned when the type text isn't an enum name; listeners of OnTypeSelected and
        // OnNameSelected then receive null.
        return null;
    }
    #endregion
}
