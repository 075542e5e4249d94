/*
 * Binds a UI Toolkit options view to public events. Start finds each named control, forwards its
 * change or click to an event, fills the effect and animation-mode dropdowns from enum names and
 * sets the chart animation defaults. Initialize(Option) writes the scene options into the controls
 * without notification. Initialize(bool) and ResetTab choose, from the current cluster of
 * IVE_MainChart.ChartData, which animation section is visible. Visibility of the sliding-distance
 * and label-time sliders follows the dropdown values and is refreshed both by the dropdown
 * callbacks and after loading. Start must run before the other methods, since they all use the
 * controls it looks up.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Edits the chart options of the scene: look-at-camera, slots, the 3D text and its placement,
/// the fade in and out effects, and the animations, with buttons to try them.
/// </summary>
public class ChartOptionsController : UIBaseController<BelneTec.Option>
{
    /// <summary>
    /// Set in the Inspector and handed to the base class through the Document and WindowController
    /// overrides.
    /// </summary>
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    /// <summary>
    /// The value of each private control leaves this class only through the events below.
    /// </summary>
    private Toggle LookAtCameraToggle;
    private SliderInt NumberSlider;
    private Slider ExtraSpaceSlider;
    private TextField Text3dField;
    private DropdownField EffectInDrop, EffectOutDrop;
    private Slider FadeInTimeSlider, FadeOutTimeSlider;
    private Slider EffectInSlidingSlider, EffectOutSlidingSlider;
    private Slider AnimationTimeInfostandSlider;
    private VisualElement InfostandAnimationContainer, ChartAnimationContainer;

    #region Events
    /// <summary>
    /// Each event carries the new control value; the dropdown events pass the selected name as a
    /// string, not the enum.
    /// </summary>
    public event Action<bool> OnLookAtCameraToggle;
    public event Action<int> OnNumberSlider;
    public event Action<float> OnExtraSpaceSlider;
    public event Action<string> OnText3dChanged;
    public event Action<Vector3> OnPositionChanged;
    public event Action<bool> OnCoordinateButtonClicked;
    public event Action<Vector3> OnRotationChanged;
    public event Action<Vector3> OnScaleChanged;
    public event Action<string> OnEffectInDrop;
    public event Action<string> OnEffectOutDrop;
    public event Action<float> OnFadeInTimeSlider;
    public event Action<float> OnFadeOutTimeSlider;
    public event Action<float> OnEffectInSlidingSlider;
    public event Action<float> OnEffectOutSlidingSlider;
    public event Action OnTryAnimationSwitchBtn;
    public event Action<float> OnAnimationTimeInfostandSlider;
    public event Action OnTryAnimationInfostandBtn;
    public event Action<string> OnBarModeDrop;
    public event Action<string> OnPieModeDrop;
    public event Action OnTryAnimationChartBtn;
    public event Action OnResetBtn;
    public event Action OnApplyBtn;
    #endregion

    public override string Name => "ChartOptions";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    public VectorController positionVectorController { get; private set; }
    public VectorController rotationVectorController { get; private set; }
    public VectorController scaleVectorController { get; private set; }
    /// <summary>
    /// The three time sliders get no change callback, so their values are read through these
    /// properties; the two mode dropdowns are public as well but also raise events.
    /// </summary>
    public Slider AnimationTimeChartSlider { get; private set; }
    public Slider LabelInTimeSlider { get; private set; }
    public Slider LabelOutTimeSlider { get; private set; }
    public DropdownField BarModeDrop { get; private set; }
    public DropdownField PieModeDrop { get; private set; }

    /// <summary>
    /// True if any of the three vector fields reports InfiniteSlider; the controllers exist only
    /// after Start.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return positionVectorController.InfiniteSlider || rotationVectorController.InfiniteSlider || scaleVectorController.InfiniteSlider;
    }

    /// <summary>
    /// All twenty-two events are cleared before the base class is disposed, so later UI callbacks
    /// reach no listener.
    /// </summary>
    public override void Dispose()
    {
        OnLookAtCameraToggle = null;
        OnNumberSlider = null;
        OnExtraSpaceSlider = null;
        OnText3dChanged = null;
        OnPositionChanged = null;
        OnCoordinateButtonClicked = null;
        OnRotationChanged = null;
        OnScaleChanged = null;
        OnEffectInDrop = null;
        OnEffectOutDrop = null;
        OnFadeInTimeSlider = null;
        OnFadeOutTimeSlider = null;
        OnEffectInSlidingSlider = null;
        OnEffectOutSlidingSlider = null;
        OnTryAnimationSwitchBtn = null;
        OnAnimationTimeInfostandSlider = null;
        OnTryAnimationInfostandBtn = null;
        OnBarModeDrop = null;
        OnPieModeDrop = null;
        OnTryAnimationChartBtn = null;
        OnResetBtn = null;
        OnApplyBtn = null;
        base.Dispose();
    }

    /// <summary>
    /// None of these lookups is null-checked, so every named element must exist in the view.
    /// </summary>
    private void Start()
    {
        VisualElement root = Document.rootVisualElement;

        LookAtCameraToggle = root.Q<Toggle>("look-at-camera_check");
        LookAtCameraToggle.RegisterValueChangedCallback((evt) => OnLookAtCameraToggle?.Invoke(evt.newValue));
        NumberSlider = root.Q<SliderInt>("slot-number_slider");
        NumberSlider.RegisterValueChangedCallback((evt) => OnNumberSlider?.Invoke(evt.newValue));
        ExtraSpaceSlider = root.Q<Slider>("slot-extra-space_slider");
        ExtraSpaceSlider.RegisterValueChangedCallback((evt) => OnExtraSpaceSlider?.Invoke(evt.newValue));

        Text3dField = root.Q<TextField>("text3d_field");
        Text3dField.RegisterValueChangedCallback((evt) => OnText3dChanged?.Invoke(evt.newValue));
        positionVectorController = new VectorController(VectorController.VectorType.Vector3, root.Q<VisualElement>("text3d-position_v3"),
            useCoordinateButton: true, useReset: false, clampMinAndMaxToByPass: false, useDefaultContainer: false);
        positionVectorController.OnVectorChanged += (vector) => OnPositionChanged?.Invoke(vector);
        positionVectorController.OnCoordinateButtonClicked += (global) => OnCoordinateButtonClicked?.Invoke(global);
        rotationVectorController = new VectorController(VectorController.VectorType.Vector3, root.Q<VisualElement>("text3d-rotation_v3"),
            useCoordinateButton: false, useReset: false, clampMinAndMaxToByPass: true, useDefaultContainer: false);
        rotationVectorController.OnVectorChanged += (vector) => OnRotationChanged?.Invoke(vector);
        // Scale uses the same options as position except the coordinate button; only rotation sets
        // the bypass clamp flag.
        scaleVectorController = new VectorController(VectorController.VectorType.Vector3, root.Q<VisualElement>("text3d-scale_v3"),
            useCoordinateButton: false, useReset: false, clampMinAndMaxToByPass: false, useDefaultContainer: false);
        scaleVectorController.OnVectorChanged += (vector) => OnScaleChanged?.Invoke(vector);

        // The effects are the FadeEffect names; sliding distances only for the sliding effects.
        var effects = Enum.GetNames(typeof(BelneTec.FadeEffect)).ToList();
        EffectInDrop = root.Q<DropdownField>("effect-in_drop");
        // The in dropdown takes the list itself and the out dropdown a copy made by ToList, so the
        // two never share one choices list.
        EffectInDrop.choices = effects;
        // ShowSlidingSliders runs before the event is raised, so the sliding sliders already match
        // the new effect when listeners are called.
        EffectInDrop.RegisterValueChangedCallback((evt) => { ShowSlidingSliders(); OnEffectInDrop?.Invoke(evt.newValue); });
        EffectOutDrop = root.Q<DropdownField>("effect-out_drop");
        EffectOutDrop.choices = effects.ToList();
        EffectOutDrop.RegisterValueChangedCallback((evt) => { ShowSlidingSliders(); OnEffectOutDrop?.Invoke(evt.newValue); });
        FadeInTimeSlider = root.Q<Slider>("fade-in-time_slider");
        FadeInTimeSlider.RegisterValueChangedCallback((evt) => OnFadeInTimeSlider?.Invoke(evt.newValue));
        FadeOutTimeSlider = root.Q<Slider>("fade-out-time_slider");
        FadeOutTimeSlider.RegisterValueChangedCallback((evt) => OnFadeOutTimeSlider?.Invoke(evt.newValue));
        EffectInSlidingSlider = root.Q<Slider>("effect-in-sliding_slider");
        EffectInSlidingSlider.RegisterValueChangedCallback((evt) => OnEffectInSlidingSlider?.Invoke(evt.newValue));
        EffectOutSlidingSlider = root.Q<Slider>("effect-out-sliding_slider");
        EffectOutSlidingSlider.RegisterValueChangedCallback((evt) => OnEffectOutSlidingSlider?.Invoke(evt.newValue));
        // The try buttons raise parameterless events; what they play is up to the listeners.
        root.Q<Button>("try-animation-switch_btn").RegisterCallback<ClickEvent>((evt) => OnTryAnimationSwitchBtn?.Invoke());

        // Each animation section has its own container; ResetTab shows one and hides the other.
        InfostandAnimationContainer = root.Q<VisualElement>("infostand-animation-container");
        AnimationTimeInfostandSlider = root.Q<Slider>("animation-time-infostand_slider");
        AnimationTimeInfostandSlider.RegisterValueChangedCallback((evt) => OnAnimationTimeInfostandSlider?.Invoke(evt.newValue));
        root.Q<Button>("try-animation-infostand_btn").RegisterCallback<ClickEvent>((evt) => OnTryAnimationInfostandBtn?.Invoke());

        ChartAnimationContainer = root.Q<VisualElement>("chart-animation-container");
        AnimationTimeChartSlider = root.Q<Slider>("animation-time-chart_slider");
        LabelInTimeSlider = root.Q<Slider>("label-in-time_slider");
        LabelOutTimeSlider = root.Q<Slider>("label-out-time_slider");
        BarModeDrop = root.Q<DropdownField>("bar-mode_drop");
        // The mode dropdowns list the AnimationMode names of the bar and pie managers;
        // ShowLabelTime compares their values with those names as strings.
        BarModeDrop.choices = Enum.GetNames(typeof(IVE_Bar_Manager.AnimationMode)).ToList();
        // The label-time sliders are updated for the new mode before listeners hear of the change.
        BarModeDrop.RegisterValueChangedCallback((evt) => { ShowLabelTime(); OnBarModeDrop?.Invoke(evt.newValue); });
        PieModeDrop = root.Q<DropdownField>("pie-mode_drop");
        PieModeDrop.choices = Enum.GetNames(typeof(IVE_Pie_Manager.AnimationMode)).ToList();
        PieModeDrop.RegisterValueChangedCallback((evt) => { ShowLabelTime(); OnPieModeDrop?.Invoke(evt.newValue); });
        root.Q<Button>("try-animation-chart_btn").RegisterCallback<ClickEvent>((evt) => OnTryAnimationChartBtn?.Invoke());

        // Chart animation defaults as in the timeline dialog: label times of 1, the first modes.
        AnimationTimeChartSlider.SetValueWithoutNotify(5);
        LabelInTimeSlider.SetValueWithoutNotify(1);
        LabelOutTimeSlider.SetValueWithoutNotify(1);
        // Index 0 selects the first name of each AnimationMode enum.
        BarModeDrop.index = 0;
        PieModeDrop.index = 0;

        root.Q<Button>("reset_btn").RegisterCallback<ClickEvent>((evt) => OnResetBtn?.Invoke());
        root.Q<Button>("apply_btn").RegisterCallback<ClickEvent>((evt) => OnApplyBtn?.Invoke());

        base.Start();
    }

    /// <summary>
    /// Shows the options without raising events.
    /// </summary>
    public override void Initialize(BelneTec.Option option)
    {
        // Every value is set without notification, so no option event fires while loading.
        LookAtCameraToggle.SetValueWithoutNotify(option.LookAtCamera);
        NumberSlider.SetValueWithoutNotify(option.SlotNumber);
        ExtraSpaceSlider.SetValueWithoutNotify(option.SlotExtraSpace);
        Text3dField.SetValueWithoutNotify(option.Text3d);
        // The coordinate state is reset before the 3D text position is shown.
        positionVectorController.ResetGlobalCoordinate();
        positionVectorController.SetValue(option.Text3dPlace.pos);
        rotationVectorController.SetValue(option.Text3dPlace.rot);
        scaleVectorController.SetValue(option.Text3dPlace.scale);
        // Effects are shown by their enum names, which match the choices filled in Start.
        EffectInDrop.SetValueWithoutNotify(option.FadeEffectIn.ToString());
        EffectOutDrop.SetValueWithoutNotify(option.FadeEffectOut.ToString());
        FadeInTimeSlider.SetValueWithoutNotify(option.FadeTimeIn);
        FadeOutTimeSlider.SetValueWithoutNotify(option.FadeTimeOut);
        EffectInSlidingSlider.SetValueWithoutNotify(option.EffectInSlidingSpace);
        EffectOutSlidingSlider.SetValueWithoutNotify(option.EffectOutSlidingSpace);
        AnimationTimeInfostandSlider.SetValueWithoutNotify(option.AnimationTime);
        // Needed because the no-notify setters above skip the dropdown callbacks that normally
        // refresh the sliding sliders.
        ShowSlidingSliders();
    }

    /// <summary>
    /// On opening: the animation section of the current chart and its label times.
    /// </summary>
    public void Initialize(bool opening)
    {
        // A call with false changes nothing; only opening resets the section and the label times.
        if (!opening) return;
        ResetTab();
        ShowLabelTime();
    }

    /// <summary>
    /// Shows the animation section that fits the current chart: the score animation for stands,
    /// the chart animation for graphs, bars and pies.
    /// </summary>
    public void ResetTab()
    {
        // ChartData may be null, and so may the current cluster; either way cluster ends up null.
        BelneTec.Cluster cluster = IVE_MainChart.ChartData?.GetCurrentCluster();
        // With no current cluster the infostand section is the one shown. Example: a Pie cluster
        // gives infostand false, so the chart animation container shows and the infostand one is
        // hidden.
        bool infostand = cluster == null || cluster.Type == BelneTec.DataSetType.InfoStand;
        InfostandAnimationContainer.style.display = infostand ? DisplayStyle.Flex : DisplayStyle.None;
        ChartAnimationContainer.style.display = infostand ? DisplayStyle.None : DisplayStyle.Flex;
    }

    public void ShowLabelTime()
    {
        BelneTec.Cluster cluster = IVE_MainChart.ChartData?.GetCurrentCluster();
        // No current cluster hides both label-time sliders; otherwise the cluster type and the
        // mode dropdowns decide.
        bool show = cluster != null && ShowLabelTime(cluster.Type);
        LabelInTimeSlider.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
        LabelOutTimeSlider.style.display = show ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Label times are not used by pie OverTime and bar Simple animations.
    /// </summary>
    public bool ShowLabelTime(BelneTec.DataSetType type)
    {
        // Example: Pie with mode OverTime gives false and Bar with Simple gives false. Bar with
        // any other mode, Pie with any other mode, or any type other than Pie and Bar gives true.
        // The pie mode is ignored for bars and the bar mode for pies.
        return !(type == BelneTec.DataSetType.Pie && PieModeDrop.value == nameof(IVE_Pie_Manager.AnimationMode.OverTime)) &&
            (type != BelneTec.DataSetType.Bar || BarModeDrop.value != nameof(IVE_Bar_Manager.AnimationMode.Simple));
    }

    private void ShowSlidingSliders()
    {
        // The sliding distance sliders hide only for SCALE; every other effect name shows them.
        EffectOutSlidingSlider.style.display = EffectOutDrop.value == nameof(BelneTec.FadeEffect.SCALE) ? DisplayStyle.None : DisplayStyle.Flex;
        EffectInSlidingSlider.style.display = EffectInDrop.value == nameof(BelneTec.FadeEffect.SCALE) ? DisplayStyle.None : DisplayStyle.Flex;
    }
}
