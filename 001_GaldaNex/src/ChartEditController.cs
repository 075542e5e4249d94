/*
 * Connects a UI Toolkit chart-editing view to outside listeners. Start looks up the named elements
 * in the document and hooks each one's change or click callback to a public event. It also hands
 * the stand format subtree to the nested EditInfostand and the font controls to InitFontEditor.
 * Initialize goes the other way, writing a cluster's values into the controls with the no-notify
 * setters so that loading a chart does not come back as edits. Start must have run before
 * Initialize or InfiniteSlider, since both use the elements and vector controllers it creates.
 * Dispose drops every subscriber, including those of the nested stand format controls.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Edits a chart (cluster): name, title, data link and row step, placement, the stand format of
/// InfoStand charts and the font; Apply, Reset and Remove.
/// </summary>
public class ChartEditController : FontEditingController<BelneTec.Cluster>
{
    /// <summary>
    /// The stand format controls (minimum, maximum, decimals, relative, percentage), also used by
    /// the chart animation of the timeline dialog. Their elements are looked up under the root
    /// given to Init; a view without them shows no stand format.
    /// </summary>
    public class EditInfostand : IDisposable
    {
        /// <summary>
        /// Any of these stays null when its element is missing under the root given to Init; every
        /// use goes through ?., so a missing control is simply skipped.
        /// </summary>
        private Slider MinValueSlider, MaxValueSlider;
        private SliderInt AccuracySlider;
        private Toggle RelativeToggle, PercentageToggle;

        public event Action<float> OnMinValueSliderChanged;
        public event Action<float> OnMaxValueSliderChanged;
        public event Action<int> OnAccuracySliderChanged;
        public event Action<bool> OnRelativeToggleValueChanged;
        public event Action<bool> OnPercentageToggleValueChanged;

        /// <summary>
        /// Each call registers another set of callbacks on the controls it finds. Each callback
        /// forwards the new value to the matching event, which does nothing while it has no
        /// subscriber.
        /// </summary>
        public void Init(VisualElement root)
        {
            MinValueSlider = root.Q<Slider>("min-value_slider");
            MinValueSlider?.RegisterValueChangedCallback((evt) => OnMinValueSliderChanged?.Invoke(evt.newValue));
            MaxValueSlider = root.Q<Slider>("max-value_slider");
            MaxValueSlider?.RegisterValueChangedCallback((evt) => OnMaxValueSliderChanged?.Invoke(evt.newValue));
            AccuracySlider = root.Q<SliderInt>("accuracy_slider");
            AccuracySlider?.RegisterValueChangedCallback((evt) => OnAccuracySliderChanged?.Invoke(evt.newValue));
            RelativeToggle = root.Q<Toggle>("relative_check");
            RelativeToggle?.RegisterValueChangedCallback((evt) => OnRelativeToggleValueChanged?.Invoke(evt.newValue));
            PercentageToggle = root.Q<Toggle>("percentage_check");
            PercentageToggle?.RegisterValueChangedCallback((evt) => OnPercentageToggleValueChanged?.Invoke(evt.newValue));
        }

        /// <summary>
        /// Shows the format without raising events.
        /// </summary>
        public void SetValues(BelneTec.StandFormat format)
        {
            MinValueSlider?.SetValueWithoutNotify(format.MinValue);
            MaxValueSlider?.SetValueWithoutNotify(format.MaxValue);
            AccuracySlider?.SetValueWithoutNotify(format.Accuracy);
            RelativeToggle?.SetValueWithoutNotify(format.Relative);
            PercentageToggle?.SetValueWithoutNotify(format.Percentage);
        }

        /// <summary>
        /// Only the subscriber lists are cleared; the UI callbacks stay registered and, through
        /// ?.Invoke, fire into no listener afterwards.
        /// </summary>
        public void Dispose()
        {
            OnMinValueSliderChanged = null;
            OnMaxValueSliderChanged = null;
            OnAccuracySliderChanged = null;
            OnRelativeToggleValueChanged = null;
            OnPercentageToggleValueChanged = null;
        }
    }

    /// <summary>
    /// Assigned in the Inspector; the Document and WindowController overrides below hand these to
    /// the base class.
    /// </summary>
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    private TextField TitleField, DataLinkField;
    private SliderInt RowStepSlider;
    private Slider ScaleSlider, StepSlider, EccentricitySlider;
    private VisualElement InfostandContainer;

    #region Events
    public event Action<string> OnNameFieldChanged;
    public event Action<string> OnTitleFieldChanged;
    public event Action<string> OnDataLinkFieldChanged;
    public event Action<int> OnRowStepSliderChanged;
    public event Action<Vector3> OnPositionV3ValueChanged;
    public event Action<bool> OnCoordinateButtonClicked;
    public event Action<Vector3> OnRotationV3ValueChanged;
    public event Action<float> OnScaleSliderChanged;
    public event Action<float> OnStepSliderChanged;
    public event Action<float> OnEccentricitySliderChanged;
    /// <summary>
    /// The Apply, Reset and Remove buttons each raise one of these parameterless events, so
    /// listeners get the edited values only from the change events above.
    /// </summary>
    public event Action OnApplytBtn;
    public event Action OnResetBtn;
    public event Action OnRemoveBtn;
    #endregion

    public override string Name => "ChartEdit";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    /// <summary>
    /// Created together with the controller, so Dispose and Initialize can reach it even when the
    /// view has none of the stand format controls.
    /// </summary>
    public EditInfostand Infostand { get; private set; } = new EditInfostand();
    public TextField NameField { get; private set; }
    public VectorController positionVectorController { get; private set; }
    public VectorController rotationVectorController { get; private set; }

    /// <summary>
    /// True when either vector field reports InfiniteSlider; relies on Start having created both
    /// controllers.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return positionVectorController.InfiniteSlider || rotationVectorController.InfiniteSlider;
    }

    /// <summary>
    /// Clearing all thirteen events releases every subscriber held here before the stand format
    /// events and the base class are disposed.
    /// </summary>
    public override void Dispose()
    {
        OnNameFieldChanged = null;
        OnTitleFieldChanged = null;
        OnDataLinkFieldChanged = null;
        OnRowStepSliderChanged = null;
        OnPositionV3ValueChanged = null;
        OnCoordinateButtonClicked = null;
        OnRotationV3ValueChanged = null;
        OnScaleSliderChanged = null;
        OnStepSliderChanged = null;
        OnEccentricitySliderChanged = null;
        OnApplytBtn = null;
        OnResetBtn = null;
        OnRemoveBtn = null;
        Infostand.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Unlike the stand format controls, these lookups are used without null checks, so the view
    /// must contain each named element.
    /// </summary>
    private void Start()
    {
        VisualElement root = Document.rootVisualElement;

        NameField = root.Q<TextField>("name_field");
        // NameField is a public property, unlike the other text fields, so code outside this class
        // can reach the control directly.
        NameField.RegisterValueChangedCallback((evt) => OnNameFieldChanged?.Invoke(evt.newValue));
        TitleField = root.Q<TextField>("title_field");
        TitleField.RegisterValueChangedCallback((evt) => OnTitleFieldChanged?.Invoke(evt.newValue));
        DataLinkField = root.Q<TextField>("data-link_field");
        DataLinkField.RegisterValueChangedCallback((evt) => OnDataLinkFieldChanged?.Invoke(evt.newValue));
        RowStepSlider = root.Q<SliderInt>("row-step_slider");
        RowStepSlider.RegisterValueChangedCallback((evt) => OnRowStepSliderChanged?.Invoke(evt.newValue));

        // Position and rotation differ in two options: only position has the coordinate button,
        // forwarded through OnCoordinateButtonClicked, and only rotation sets
        // clampMinAndMaxToByPass.
        positionVectorController = new VectorController(VectorController.VectorType.Vector3, root.Q<VisualElement>("position_v3"),
            useCoordinateButton: true, useReset: false, clampMinAndMaxToByPass: false, useDefaultContainer: false);
        positionVectorController.OnVectorChanged += (vector) => OnPositionV3ValueChanged?.Invoke(vector);
        positionVectorController.OnCoordinateButtonClicked += (global) => OnCoordinateButtonClicked?.Invoke(global);
        rotationVectorController = new VectorController(VectorController.VectorType.Vector3, root.Q<VisualElement>("rotation_v3"),
            useCoordinateButton: false, useReset: false, clampMinAndMaxToByPass: true, useDefaultContainer: false);
        rotationVectorController.OnVectorChanged += (vector) => OnRotationV3ValueChanged?.Invoke(vector);

        ScaleSlider = root.Q<Slider>("scale_slider");
        ScaleSlider.RegisterValueChangedCallback((evt) => OnScaleSliderChanged?.Invoke(evt.newValue));
        StepSlider = root.Q<Slider>("step_slider");
        StepSlider.RegisterValueChangedCallback((evt) => OnStepSliderChanged?.Invoke(evt.newValue));
        EccentricitySlider = root.Q<Slider>("eccentricity_slider");
        EccentricitySlider.RegisterValueChangedCallback((evt) => OnEccentricitySliderChanged?.Invoke(evt.newValue));

        InfostandContainer = root.Q<VisualElement>("infostand-container");
        // The stand format controls are searched only inside this container, which Initialize
        // hides for charts that are not InfoStand.
        Infostand.Init(InfostandContainer);

        InitFontEditor(root);

        root.Q<Button>("apply_btn").RegisterCallback<ClickEvent>((evt) => OnApplytBtn?.Invoke());
        root.Q<Button>("reset_btn").RegisterCallback<ClickEvent>((evt) => OnResetBtn?.Invoke());
        root.Q<Button>("remove_btn").RegisterCallback<ClickEvent>((evt) => OnRemoveBtn?.Invoke());

        // The base Start runs last, after every element and event hook above is in place.
        base.Start();
    }

    /// <summary>
    /// Shows the chart without raising events; the stand format only for InfoStand charts.
    /// </summary>
    public override void Initialize(BelneTec.Cluster cluster)
    {
        NameField.SetValueWithoutNotify(cluster.Name);
        TitleField.SetValueWithoutNotify(cluster.Title);
        DataLinkField.SetValueWithoutNotify(cluster.FromLink());
        RowStepSlider.SetValueWithoutNotify(cluster.RowStep);
        // The coordinate state of the position field is reset on each load, before the new
        // position is written.
        positionVectorController.ResetGlobalCoordinate();
        positionVectorController.SetValue(cluster.Position);
        rotationVectorController.SetValue(cluster.Rotation);
        ScaleSlider.SetValueWithoutNotify(cluster.Scale);
        // Step and eccentricity come from the stand format but, unlike the other format values,
        // stay visible for every chart type.
        StepSlider.SetValueWithoutNotify(cluster.StandFormat.Step);
        EccentricitySlider.SetValueWithoutNotify(cluster.StandFormat.Eccentricity);
        // For a Bar cluster, for example, the container gets DisplayStyle.None, yet SetValues on
        // the next line still writes the format into the hidden controls.
        InfostandContainer.style.display = cluster.Type == BelneTec.DataSetType.InfoStand ? DisplayStyle.Flex : DisplayStyle.None;
        Infostand.SetValues(cluster.StandFormat);
        fontEditor.Set(cluster.Font, false);
    }
}
