/*
 * Binds a UI Toolkit panel for editing a chart cluster to C# events, and fills that panel back
 * from the model. Start looks up each named element under the document root, registers a
 * value-changed or click callback that passes the new value on to a matching public event, and
 * then hands over to the base controller's Start. Data moves in two directions: user edits leave
 * through events, while Initialize and the three SetCategory overloads write model values back,
 * mostly with SetValueWithoutNotify, so filling the panel raises none of those events. A few
 * controls have no callback, and callers read them back through public properties or GetFilter.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Edits the categories of a Graph, Bar or Pie chart: the chart settings of its type, the legend,
/// the IVE labels, the item labels, the date shown and, for each data column, whether it is
/// shown, the abscissa or the overall total, its colour, legend text and filter, and where its
/// IVE label sits.
/// </summary>
public class ChartCategoriesController : UIBaseController<BelneTec.Cluster>
{
    /// <summary>
    /// Source of the root visual element that Start queries. Each element name looked up there must
    /// exist in this document's tree, because Q returns null when nothing matches and the callback
    /// registration that follows then throws, which stops Start part way.
    /// </summary>
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    /// <summary>
    /// Control references set once in Start and kept so that Initialize and SetCategory can write
    /// values into them without raising their events.
    /// </summary>
    private DropdownField ChartOptionsSettingDrop, ChartTypeDrop;
    /// <summary>
    /// Sections for the three chart kinds. SetCategory(IVE_AnyChart_Manager) shows or hides each
    /// one by setting its display to Flex or None.
    /// </summary>
    private VisualElement GraphContainer, BarContainer, PieContainer;
    private Slider LineThicknessSlider, PointSizeSlider, DepthSlider;
    private Toggle IsCurveToggle, ShowGroupToggle, ShowCategoryToggle;
    private Slider ChartHeightSlider, AxisBreadthSlider, AxisDepthSlider, BarBreadthSlider, BarDepthSlider;
    private Slider GroupBreadthSlider, GroupDepthSlider, BarSizeBreadthSlider, BarSizeDepthSlider;
    private Slider StartAngleSlider, RadiusSlider, TorusRadiusSlider, ExtrusionSlider, OuterSlider, InnerSlider;

    private DropdownField LegendSettingDrop;
    private TextField TitleField;
    private Toggle ShowLegendToggle, LegendShowValueToggle, LegendShowPercentageToggle, LegendWorldPositionToggle, LegendLookCameraToggle;
    private Slider FontDecreaseSlider, ScaleSlider, MainHorizontalSlider, HorizontalSlider, VerticalSlider;
    /// <summary>
    /// Legend position controls. Unlike the four category offset vectors, these pass their changes
    /// on as events.
    /// </summary>
    private VectorController screenPositionVectorController, offsetPositionVectorController;

    private DropdownField IveSettingDrop;
    private Toggle ShowIveLabelsToggle, IveShowValueToggle, IveShowPercentageToggle, IveShowDateToggle, IveWrapLabelToggle;
    private TextField IvePrefixField, IveInterfixField, IveSuffixField, IveValueFormatField, IveDateFormatField;
    private Slider IvePointSizeSlider, IveLineThicknessSlider;
    /// <summary>
    /// The five element toggles in a fixed order, so that Initialize can fill them from
    /// ive.ShowElement by index instead of by name.
    /// </summary>
    private Toggle[] IveElementToggles;

    private Toggle ShowItemLabelsToggle;
    private DropdownField ItemSettingDrop, ItemAlignmentDrop;
    private Slider ItemSeparationSlider, ItemBreadthSlider, ItemDepthSlider;
    private TextField ItemPrefixField, ItemSuffixField, ItemFormatField;

    private Toggle ColumnOverallToggle;
    private DropdownField FilterDrop;
    private TextField FilterField, LegendField;
    /// <summary>
    /// Colour swatch inside the category-data picker. Its inline background colour is the colour
    /// shown for the selected column, and it is also the starting colour handed to the picker.
    /// </summary>
    private VisualElement CategoryDataPickerBox;

    #region Events
    /// <summary>
    /// Each event is raised only from the callback that Start registers on its control, and it
    /// carries that control's new value. With no subscriber, the null-conditional call does
    /// nothing. Values written by Initialize or SetCategory go through SetValueWithoutNotify and do
    /// not raise these events.
    /// </summary>
    public event Action<string> OnChartOptionsSettingDrop, OnChartTypeDrop;
    public event Action<float> OnLineThicknessSlider, OnPointSizeSlider, OnDepthSlider;
    public event Action<bool> OnIsCurveToggle, OnShowGroupToggle, OnShowCategoryToggle;
    public event Action<float> OnChartHeightSlider, OnAxisBreadthSlider, OnAxisDepthSlider, OnBarBreadthSlider, OnBarDepthSlider;
    public event Action<float> OnGroupBreadthSlider, OnGroupDepthSlider, OnBarSizeBreadthSlider, OnBarSizeDepthSlider;
    public event Action<float> OnStartAngleSlider, OnRadiusSlider, OnTorusRadiusSlider, OnExtrusionSlider, OnOuterSlider, OnInnerSlider;

    public event Action<string> OnLegendSettingDrop, OnTitleField;
    public event Action<bool> OnShowLegendToggle, OnLegendShowValueToggle, OnLegendShowPercentageToggle, OnLegendWorldPositionToggle, OnLegendLookCameraToggle;
    public event Action<float> OnFontDecreaseSlider, OnScaleSlider, OnMainHorizontalSlider, OnHorizontalSlider, OnVerticalSlider;
    /// <summary>
    /// Raised with the x and y of the vector control's value; the z component is dropped.
    /// </summary>
    public event Action<Vector2> OnScreenPositionChanged;
    public event Action<Vector3> OnOffsetPositionChanged;

    public event Action<string> OnIveSettingDrop;
    public event Action<bool> OnShowIveLabelsToggle, OnIveShowValueToggle, OnIveShowPercentageToggle, OnIveShowDateToggle, OnIveWrapLabelToggle;
    public event Action<string> OnIvePrefixField, OnIveInterfixField, OnIveSuffixField, OnIveValueFormatField, OnIveDateFormatField;
    public event Action<float> OnIvePointSizeSlider, OnIveLineThicknessSlider;
    public event Action<bool> OnIvePoint1Toggle, OnIvePoint2Toggle, OnIvePoint3Toggle, OnIveLine1Toggle, OnIveLine2Toggle;
    /// <summary>
    /// Carries no value; it only reports a click on the default-ive-label button.
    /// </summary>
    public event Action OnDefaultIveLabel;

    public event Action<string> OnAbscissaFormatField;
    public event Action<bool> OnShowItemLabelsToggle;
    public event Action<string> OnItemSettingDrop, OnItemAlignmentDrop;
    public event Action<float> OnItemSeparationSlider, OnItemBreadthSlider, OnItemDepthSlider;
    public event Action<string> OnItemPrefixField, OnItemSuffixField, OnItemFormatField;

    public event Action<int> OnDateIndexSlider;
    public event Action<string> OnDateValueField, OnDataColumnDrop;
    public event Action<bool> OnColumnAbscissaToggle, OnColumnShowToggle, OnColumnOverallToggle;
    public event Action<string> OnFilterDrop, OnLegendField;
    /// <summary>
    /// Carries no value because the filter text field has no change callback. A subscriber has to
    /// read the text through GetFilter.
    /// </summary>
    public event Action OnApplyFilterBtn;
    /// <summary>
    /// Raised after the swatch has already been recoloured with the picked colour.
    /// </summary>
    public event Action<Color> OnCategoryDataPickerChanged;
    public event Action OnApplyBtn, OnResetBtn;
    #endregion

    public override string Name => "ChartCategories";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    /// <summary>
    /// Exposed with private setters so callers can read or set these controls directly. They are
    /// assigned in Start and stay null until it runs.
    /// </summary>
    public SliderInt DateIndexSlider { get; private set; }
    public TextField DateValueField { get; private set; }
    public TextField AbscissaFormatField { get; private set; }
    public DropdownField DataColumnDrop { get; private set; }
    public Toggle ColumnShowToggle { get; private set; }
    public Toggle ColumnAbscissaToggle { get; private set; }
    /// <summary>
    /// No callback is registered on these two sliders or on the four category offset vectors, so
    /// editing them raises nothing. Their values are read back through these properties.
    /// </summary>
    public Slider Line2Slider { get; private set; }
    public Slider Line3Slider { get; private set; }
    public VectorController categoryP1OffsetVectorController { get; private set; }
    public VectorController categoryP2OffsetVectorController { get; private set; }
    public VectorController categoryP3OffsetVectorController { get; private set; }
    public VectorController categoryOffsetVectorController { get; private set; }

    /// <summary>
    /// True when any one of the six vector controllers reports InfiniteSlider, checked left to
    /// right with short-circuit. Each controller is created in Start, so calling this before Start
    /// throws a NullReferenceException.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return categoryP1OffsetVectorController.InfiniteSlider || categoryP2OffsetVectorController.InfiniteSlider
            || categoryP3OffsetVectorController.InfiniteSlider || categoryOffsetVectorController.InfiniteSlider
            || screenPositionVectorController.InfiniteSlider || offsetPositionVectorController.InfiniteSlider;
    }

    #region Lookups
    /// <summary>
    /// Root of the document tree, set first in Start. Each helper in this region queries it, so the
    /// helpers work only after that assignment.
    /// </summary>
    private VisualElement root;

    /// <summary>
    /// The float and bool overloads share the name Bind and differ only in the delegate type. That
    /// is why Start writes (float v) or (bool v) in each lambda: an untyped lambda would fit both
    /// overloads and would not compile. Text fields and dropdowns both take Action&lt;string&gt;,
    /// so they get the separate names BindField and BindDrop.
    /// </summary>
    private Slider Bind(string name, Action<float> raise)
    {
        Slider slider = root.Q<Slider>(name);
        // Passes each change on as evt.newValue. The change event fires for user edits and for
        // plain assignments to value, but not for SetValueWithoutNotify.
        slider.RegisterValueChangedCallback((evt) => raise(evt.newValue));
        return slider;
    }

    private Toggle Bind(string name, Action<bool> raise)
    {
        Toggle toggle = root.Q<Toggle>(name);
        toggle.RegisterValueChangedCallback((evt) => raise(evt.newValue));
        return toggle;
    }

    private TextField BindField(string name, Action<string> raise)
    {
        TextField field = root.Q<TextField>(name);
        field.RegisterValueChangedCallback((evt) => raise(evt.newValue));
        return field;
    }

    private DropdownField BindDrop(string name, Action<string> raise)
    {
        DropdownField drop = root.Q<DropdownField>(name);
        drop.RegisterValueChangedCallback((evt) => raise(evt.newValue));
        return drop;
    }

    /// <summary>
    /// Registers on ClickEvent for the named Button and discards the event, so no data is passed
    /// on.
    /// </summary>
    private void Click(string name, Action raise)
    {
        root.Q<Button>(name).RegisterCallback<ClickEvent>((evt) => raise());
    }

    /// <summary>
    /// raise defaults to null for vectors whose values are read back instead of passed on. All four
    /// boolean flags are passed as false for every vector built here.
    /// </summary>
    private VectorController Vector(string name, VectorController.VectorType type, Action<Vector3> raise = null)
    {
        VectorController vector = new VectorController(type, root.Q<VisualElement>(name), false, false, false, false);
        vector.OnVectorChanged += raise;
        return vector;
    }
    #endregion

    private void Start()
    {
        // Must come first, because every Bind, BindField, BindDrop, Click and Vector call below
        // queries this root.
        root = Document.rootVisualElement;
        // Names of the SettingsMode members, used as the choices of all four setting dropdowns.
        // The chart dropdown gets this list itself, while the legend, IVE and item dropdowns each
        // get a copy from ToList, so none of them share a list.
        var modes = Enum.GetNames(typeof(BelneTec.SettingsMode)).ToList();

        // Chart settings of the chart's type
        ChartOptionsSettingDrop = BindDrop("chart-setting_drop", (v) => OnChartOptionsSettingDrop?.Invoke(v));
        ChartOptionsSettingDrop.choices = modes;
        // Its choices are set later, per chart kind, by SetCategory(IVE_AnyChart_Manager).
        ChartTypeDrop = BindDrop("chart-type_drop", (v) => OnChartTypeDrop?.Invoke(v));
        // Fetched without a callback because they are only shown or hidden.
        GraphContainer = root.Q<VisualElement>("graph-container");
        BarContainer = root.Q<VisualElement>("bar-container");
        PieContainer = root.Q<VisualElement>("pie-container");
        LineThicknessSlider = Bind("line-thickness_slider", (float v) => OnLineThicknessSlider?.Invoke(v));
        PointSizeSlider = Bind("point-size_slider", (float v) => OnPointSizeSlider?.Invoke(v));
        IsCurveToggle = Bind("is-curve_check", (bool v) => OnIsCurveToggle?.Invoke(v));
        DepthSlider = Bind("depth_slider", (float v) => OnDepthSlider?.Invoke(v));
        ShowGroupToggle = Bind("show-group_check", (bool v) => OnShowGroupToggle?.Invoke(v));
        ShowCategoryToggle = Bind("show-category_check", (bool v) => OnShowCategoryToggle?.Invoke(v));
        ChartHeightSlider = Bind("chart-height_slider", (float v) => OnChartHeightSlider?.Invoke(v));
        AxisBreadthSlider = Bind("axis-breadth_slider", (float v) => OnAxisBreadthSlider?.Invoke(v));
        AxisDepthSlider = Bind("axis-depth_slider", (float v) => OnAxisDepthSlider?.Invoke(v));
        BarBreadthSlider = Bind("bar-breadth_slider", (float v) => OnBarBreadthSlider?.Invoke(v));
        BarDepthSlider = Bind("bar-depth_slider", (float v) => OnBarDepthSlider?.Invoke(v));
        GroupBreadthSlider = Bind("group-breadth_slider", (float v) => OnGroupBreadthSlider?.Invoke(v));
        GroupDepthSlider = Bind("group-depth_slider", (float v) => OnGroupDepthSlider?.Invoke(v));
        BarSizeBreadthSlider = Bind("bar-size-breadth_slider", (float v) => OnBarSizeBreadthSlider?.Invoke(v));
        BarSizeDepthSlider = Bind("bar-size-depth_slider", (float v) => OnBarSizeDepthSlider?.Invoke(v));
        StartAngleSlider = Bind("start-angle_slider", (float v) => OnStartAngleSlider?.Invoke(v));
        RadiusSlider = Bind("radius_slider", (float v) => OnRadiusSlider?.Invoke(v));
        TorusRadiusSlider = Bind("torus-radius_slider", (float v) => OnTorusRadiusSlider?.Invoke(v));
        ExtrusionSlider = Bind("extrusion_slider", (float v) => OnExtrusionSlider?.Invoke(v));
        OuterSlider = Bind("outer-depth_slider", (float v) => OnOuterSlider?.Invoke(v));
        InnerSlider = Bind("inner-depth_slider", (float v) => OnInnerSlider?.Invoke(v));

        // Legend
        LegendSettingDrop = BindDrop("legend-setting_drop", (v) => OnLegendSettingDrop?.Invoke(v));
        LegendSettingDrop.choices = modes.ToList();
        TitleField = BindField("legend-title_field", (v) => OnTitleField?.Invoke(v));
        ShowLegendToggle = Bind("show-legend_check", (bool v) => OnShowLegendToggle?.Invoke(v));
        LegendShowValueToggle = Bind("legend-show-value_check", (bool v) => OnLegendShowValueToggle?.Invoke(v));
        LegendShowPercentageToggle = Bind("legend-show-percentage_check", (bool v) => OnLegendShowPercentageToggle?.Invoke(v));
        FontDecreaseSlider = Bind("font-decrease_slider", (float v) => OnFontDecreaseSlider?.Invoke(v));
        LegendWorldPositionToggle = Bind("legend-world-position_check", (bool v) => OnLegendWorldPositionToggle?.Invoke(v));
        LegendLookCameraToggle = Bind("legend-look-camera_check", (bool v) => OnLegendLookCameraToggle?.Invoke(v));
        ScaleSlider = Bind("legend-scale_slider", (float v) => OnScaleSlider?.Invoke(v));
        MainHorizontalSlider = Bind("main-horizontal_slider", (float v) => OnMainHorizontalSlider?.Invoke(v));
        HorizontalSlider = Bind("horizontal_slider", (float v) => OnHorizontalSlider?.Invoke(v));
        VerticalSlider = Bind("vertical_slider", (float v) => OnVerticalSlider?.Invoke(v));
        // The vector controller's handler takes a Vector3 even for the 2D screen position, so only
        // x and y are passed on. For example, (0.2, 0.8, 0) becomes (0.2, 0.8) in the event.
        screenPositionVectorController = Vector("screen-position_v2", VectorController.VectorType.Vector2, (v) => OnScreenPositionChanged?.Invoke(new Vector2(v.x, v.y)));
        offsetPositionVectorController = Vector("offset-position_v3", VectorController.VectorType.Vector3, (v) => OnOffsetPositionChanged?.Invoke(v));

        // IVE labels: points 1, 2, 3 and lines 1, 2 in the order of IveLabel.ShowElement
        IveSettingDrop = BindDrop("ive-setting_drop", (v) => OnIveSettingDrop?.Invoke(v));
        IveSettingDrop.choices = modes.ToList();
        ShowIveLabelsToggle = Bind("show-ive-labels_check", (bool v) => OnShowIveLabelsToggle?.Invoke(v));
        IveShowValueToggle = Bind("ive-show-value_check", (bool v) => OnIveShowValueToggle?.Invoke(v));
        IveShowPercentageToggle = Bind("ive-show-percentage_check", (bool v) => OnIveShowPercentageToggle?.Invoke(v));
        IveShowDateToggle = Bind("ive-show-date_check", (bool v) => OnIveShowDateToggle?.Invoke(v));
        IveWrapLabelToggle = Bind("ive-wrap-label_check", (bool v) => OnIveWrapLabelToggle?.Invoke(v));
        IvePrefixField = BindField("ive-prefix_field", (v) => OnIvePrefixField?.Invoke(v));
        IveInterfixField = BindField("ive-interfix_field", (v) => OnIveInterfixField?.Invoke(v));
        IveSuffixField = BindField("ive-suffix_field", (v) => OnIveSuffixField?.Invoke(v));
        IveValueFormatField = BindField("ive-value-format_field", (v) => OnIveValueFormatField?.Invoke(v));
        IveDateFormatField = BindField("ive-date-format_field", (v) => OnIveDateFormatField?.Invoke(v));
        IvePointSizeSlider = Bind("ive-point-size_slider", (float v) => OnIvePointSizeSlider?.Invoke(v));
        IveLineThicknessSlider = Bind("ive-line-thickness_slider", (float v) => OnIveLineThicknessSlider?.Invoke(v));
        // Initialize walks this array by index, so adding or reordering a toggle here changes
        // which ShowElement flag each checkbox shows. For example, index 3 is ive-line1_check and
        // gets ShowElement[3].
        IveElementToggles = new[]
        {
            Bind("ive-point1_check", (bool v) => OnIvePoint1Toggle?.Invoke(v)),
            Bind("ive-point2_check", (bool v) => OnIvePoint2Toggle?.Invoke(v)),
            Bind("ive-point3_check", (bool v) => OnIvePoint3Toggle?.Invoke(v)),
            Bind("ive-line1_check", (bool v) => OnIveLine1Toggle?.Invoke(v)),
            Bind("ive-line2_check", (bool v) => OnIveLine2Toggle?.Invoke(v)),
        };
        Click("default-ive-label_btn", () => OnDefaultIveLabel?.Invoke());

        // Item labels
        AbscissaFormatField = BindField("abscissa-format_field", (v) => OnAbscissaFormatField?.Invoke(v));
        ShowItemLabelsToggle = Bind("show-item-labels_check", (bool v) => OnShowItemLabelsToggle?.Invoke(v));
        ItemSettingDrop = BindDrop("item-setting_drop", (v) => OnItemSettingDrop?.Invoke(v));
        ItemSettingDrop.choices = modes.ToList();
        ItemAlignmentDrop = BindDrop("item-alignment_drop", (v) => OnItemAlignmentDrop?.Invoke(v));
        // The choices are the ChartLabelAlignment names. For any named member, the value
        // Initialize writes with Alignment.ToString() therefore matches one of them.
        ItemAlignmentDrop.choices = Enum.GetNames(typeof(ChartAndGraph.ChartLabelAlignment)).ToList();
        ItemSeparationSlider = Bind("item-separation_slider", (float v) => OnItemSeparationSlider?.Invoke(v));
        ItemBreadthSlider = Bind("item-breadth_slider", (float v) => OnItemBreadthSlider?.Invoke(v));
        ItemDepthSlider = Bind("item-depth_slider", (float v) => OnItemDepthSlider?.Invoke(v));
        ItemPrefixField = BindField("item-prefix_field", (v) => OnItemPrefixField?.Invoke(v));
        ItemSuffixField = BindField("item-suffix_field", (v) => OnItemSuffixField?.Invoke(v));
        ItemFormatField = BindField("item-format_field", (v) => OnItemFormatField?.Invoke(v));

        // Date shown
        DateIndexSlider = root.Q<SliderInt>("date-index_slider");
        DateIndexSlider.RegisterValueChangedCallback((evt) => OnDateIndexSlider?.Invoke(evt.newValue));
        DateValueField = BindField("date-value_field", (v) => OnDateValueField?.Invoke(v));

        // Data column
        DataColumnDrop = BindDrop("data-column_drop", (v) => OnDataColumnDrop?.Invoke(v));
        ColumnShowToggle = Bind("column-show_check", (bool v) => OnColumnShowToggle?.Invoke(v));
        ColumnAbscissaToggle = Bind("column-abscissa_check", (bool v) => OnColumnAbscissaToggle?.Invoke(v));
        ColumnOverallToggle = Bind("column-overall_check", (bool v) => OnColumnOverallToggle?.Invoke(v));
        FilterDrop = BindDrop("filter_drop", (v) => OnFilterDrop?.Invoke(v));
        // The choices are the FilterOperator names. SetCategory(Category) selects one with
        // filterOperator.ToString(), so the two match as long as the operator is a named member.
        FilterDrop.choices = Enum.GetNames(typeof(BelneTec.FilterOperator)).ToList();
        // No change callback is registered here; the text is read on demand through GetFilter.
        FilterField = root.Q<TextField>("filter_field");
        Click("apply-filter_btn", () => OnApplyFilterBtn?.Invoke());
        LegendField = BindField("legend_field", (v) => OnLegendField?.Invoke(v));
        // The picker opens with the box's colour, and the chosen colour goes back to the box.
        CategoryDataPickerBox = root.Q<VisualElement>("category-data_picker").Q<VisualElement>("ColorBox");
        // On mouse down, the picker is opened with the swatch's current inline colour, a callback
        // for the chosen colour, and this controller. The lambda reads the colour at each press,
        // not at registration. NoTrickleDown registers the handler for the target and bubble
        // phases instead of the trickle-down phase.
        CategoryDataPickerBox.RegisterCallback<MouseDownEvent>((evt) => UIManager.OnColorPickerBtn(CategoryDataPickerBox.style.backgroundColor.value, (Color color) =>
        {
            // The swatch is recoloured before the event is raised, so the next picker opens with
            // the new colour even when nothing is subscribed.
            CategoryDataPickerBox.style.backgroundColor = color;
            OnCategoryDataPickerChanged?.Invoke(color);
        }, this), TrickleDown.NoTrickleDown);

        // IVE label of the column; the offsets are read back by the action
        categoryP1OffsetVectorController = Vector("category-p1-offset_v3", VectorController.VectorType.Vector3);
        categoryP2OffsetVectorController = Vector("category-p2-offset_v3", VectorController.VectorType.Vector3);
        categoryP3OffsetVectorController = Vector("category-p3-offset_v3", VectorController.VectorType.Vector3);
        categoryOffsetVectorController = Vector("category-text-offset_v3", VectorController.VectorType.Vector3);
        // Plain lookups with no callback. SetCategory(IveLabelCategory) fills them, and callers
        // read them through the public properties.
        Line2Slider = root.Q<Slider>("line2_slider");
        Line3Slider = root.Q<Slider>("line3_slider");

        // Both buttons raise events with no payload.
        Click("apply_btn", () => OnApplyBtn?.Invoke());
        Click("reset_btn", () => OnResetBtn?.Invoke());

        // Called last, so whatever the base Start does runs with every control and vector
        // controller already set up.
        base.Start();
    }

    /// <summary>
    /// The filter value as written: one value, or two joined by "&amp;&amp;" for BETWEEN.
    /// </summary>
    public string GetFilter()
    {
        // Returns the raw text as typed. Nothing checks that it fits the selected operator, so
        // splitting and parsing are left to the caller.
        return FilterField.value;
    }

    /// <summary>
    /// The settings of the chart's type: its shapes, and the graph, bar or pie section.
    /// </summary>
    public void SetCategory(IVE_AnyChart_Manager manager)
    {
        // Chooses the enum by manager kind: a graph manager gets the GraphCategoryType names, a
        // bar manager the BarCategoryType names, and any other manager falls through to
        // PieCategoryType. For an IVE_Bar_Manager, the dropdown lists the bar shapes,
        // bar-container is set to Flex, and the graph and pie containers are set to None.
        Type shapes = manager is IVE_Graph_Manager ? typeof(BelneTec.GraphCategoryType)
            : manager is IVE_Bar_Manager ? typeof(BelneTec.BarCategoryType) : typeof(BelneTec.PieCategoryType);
        ChartTypeDrop.choices = Enum.GetNames(shapes).ToList();
        // Each container is tested on its own, so a section is visible only when the manager is of
        // that section's type.
        GraphContainer.style.display = manager is IVE_Graph_Manager ? DisplayStyle.Flex : DisplayStyle.None;
        BarContainer.style.display = manager is IVE_Bar_Manager ? DisplayStyle.Flex : DisplayStyle.None;
        PieContainer.style.display = manager is IVE_Pie_Manager ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// The selected data column.
    /// </summary>
    public void SetCategory(BelneTec.Category category)
    {
        // Every value goes in without notify, so selecting a column raises none of the column
        // events.
        ColumnShowToggle.SetValueWithoutNotify(category.show);
        ColumnAbscissaToggle.SetValueWithoutNotify(category.abscissa);
        ColumnOverallToggle.SetValueWithoutNotify(category.overall);
        FilterDrop.SetValueWithoutNotify(category.filterOperator.ToString());
        FilterField.SetValueWithoutNotify(category.filterValue);
        LegendField.SetValueWithoutNotify(category.Label);
        // Setting the style raises no event, so OnCategoryDataPickerChanged fires only after a
        // pick in the picker.
        CategoryDataPickerBox.style.backgroundColor = category.GetColor();
    }

    /// <summary>
    /// The IVE label of the selected data column.
    /// </summary>
    public void SetCategory(BelneTec.IveLabelCategory category)
    {
        // These vectors were created without a forwarding handler, so filling them raises none of
        // this controller's events.
        categoryP1OffsetVectorController.SetValue(category.Point1Offset);
        categoryP2OffsetVectorController.SetValue(category.Point2Offset);
        categoryP3OffsetVectorController.SetValue(category.Point3Offset);
        categoryOffsetVectorController.SetValue(category.TextOffset);
        // Written without notify; callers read them back through Line2Slider and Line3Slider.
        Line2Slider.SetValueWithoutNotify(category.LineLenght2);
        Line3Slider.SetValueWithoutNotify(category.LineLenght3);
    }

    /// <summary>
    /// Shows the chart's settings without raising events.
    /// </summary>
    public override void Initialize(BelneTec.Cluster cluster)
    {
        // Only the mode and shape dropdowns depend on the chart kind. A Type other than Graph, Bar
        // or Pie leaves both dropdowns as they were.
        switch (cluster.Type)
        {
            case BelneTec.DataSetType.Graph:
                ChartOptionsSettingDrop.SetValueWithoutNotify(cluster.GraphSetting.Mode.ToString());
                ChartTypeDrop.SetValueWithoutNotify(cluster.GraphSetting.Type.ToString());
                break;
            case BelneTec.DataSetType.Bar:
                ChartOptionsSettingDrop.SetValueWithoutNotify(cluster.BarSetting.Mode.ToString());
                ChartTypeDrop.SetValueWithoutNotify(cluster.BarSetting.Type.ToString());
                break;
            case BelneTec.DataSetType.Pie:
                ChartOptionsSettingDrop.SetValueWithoutNotify(cluster.PieSetting.Mode.ToString());
                ChartTypeDrop.SetValueWithoutNotify(cluster.PieSetting.Type.ToString());
                break;
        }
        // All three sections are filled whatever the chart kind, so GraphSetting, BarSetting and
        // PieSetting are all dereferenced here, and hidden sections still hold the cluster's
        // values. LineThickness and PointSize are cast to float, the type the slider holds.
        LineThicknessSlider.SetValueWithoutNotify((float)cluster.GraphSetting.LineThickness);
        PointSizeSlider.SetValueWithoutNotify((float)cluster.GraphSetting.PointSize);
        IsCurveToggle.SetValueWithoutNotify(cluster.GraphSetting.IsCurve);
        DepthSlider.SetValueWithoutNotify(cluster.GraphSetting.Depth);
        ShowGroupToggle.SetValueWithoutNotify(cluster.BarSetting.ShowGroupLabels);
        ShowCategoryToggle.SetValueWithoutNotify(cluster.BarSetting.ShowCategoryLabels);
        ChartHeightSlider.SetValueWithoutNotify(cluster.BarSetting.Height);
        AxisBreadthSlider.SetValueWithoutNotify(cluster.BarSetting.AxisSeperation.Breadth);
        AxisDepthSlider.SetValueWithoutNotify(cluster.BarSetting.AxisSeperation.Depth);
        BarBreadthSlider.SetValueWithoutNotify(cluster.BarSetting.BarSeperation.Breadth);
        BarDepthSlider.SetValueWithoutNotify(cluster.BarSetting.BarSeperation.Depth);
        GroupBreadthSlider.SetValueWithoutNotify(cluster.BarSetting.GroupSeperation.Breadth);
        GroupDepthSlider.SetValueWithoutNotify(cluster.BarSetting.GroupSeperation.Depth);
        BarSizeBreadthSlider.SetValueWithoutNotify(cluster.BarSetting.BarSize.Breadth);
        BarSizeDepthSlider.SetValueWithoutNotify(cluster.BarSetting.BarSize.Depth);
        StartAngleSlider.SetValueWithoutNotify(cluster.PieSetting.StartAngle);
        RadiusSlider.SetValueWithoutNotify(cluster.PieSetting.Radius);
        TorusRadiusSlider.SetValueWithoutNotify(cluster.PieSetting.TorusRadius);
        ExtrusionSlider.SetValueWithoutNotify(cluster.PieSetting.Extrusion);
        OuterSlider.SetValueWithoutNotify(cluster.PieSetting.OuterDepth);
        InnerSlider.SetValueWithoutNotify(cluster.PieSetting.InnerDepth);

        BelneTec.Legend legend = cluster.Legend;
        LegendSettingDrop.SetValueWithoutNotify(legend.Mode.ToString());
        TitleField.SetValueWithoutNotify(legend.Title);
        ShowLegendToggle.SetValueWithoutNotify(legend.Show);
        LegendShowValueToggle.SetValueWithoutNotify(legend.ShowValue);
        LegendShowPercentageToggle.SetValueWithoutNotify(legend.ShowPercentage);
        FontDecreaseSlider.SetValueWithoutNotify(legend.FontDecrease);
        LegendWorldPositionToggle.SetValueWithoutNotify(legend.WorldPos);
        LegendLookCameraToggle.SetValueWithoutNotify(legend.LookAtCamera);
        ScaleSlider.SetValueWithoutNotify(legend.Scale);
        MainHorizontalSlider.SetValueWithoutNotify(legend.MainHorizontalSpacing);
        HorizontalSlider.SetValueWithoutNotify(legend.LegendHorizontalSpacing);
        VerticalSlider.SetValueWithoutNotify(legend.LegendVerticalSpacing);
        screenPositionVectorController.SetValue(legend.ScreenPosition);
        offsetPositionVectorController.SetValue(legend.OffsetPosition);
        // The abscissa format is stored on the legend, even though its field sits among the
        // item-label controls.
        AbscissaFormatField.SetValueWithoutNotify(legend.AbscissaFormat);

        BelneTec.IveLabel ive = cluster.IveLabel;
        IveSettingDrop.SetValueWithoutNotify(ive.Mode.ToString());
        ShowIveLabelsToggle.SetValueWithoutNotify(ive.Show);
        IveShowValueToggle.SetValueWithoutNotify(ive.AddValue);
        IveShowPercentageToggle.SetValueWithoutNotify(ive.AddPercentage);
        IveShowDateToggle.SetValueWithoutNotify(ive.AddDate);
        IveWrapLabelToggle.SetValueWithoutNotify(ive.WrapLabel);
        IvePrefixField.SetValueWithoutNotify(ive.Prefix);
        IveInterfixField.SetValueWithoutNotify(ive.Interfix);
        IveSuffixField.SetValueWithoutNotify(ive.Suffix);
        IveValueFormatField.SetValueWithoutNotify(ive.ValueFormat);
        IveDateFormatField.SetValueWithoutNotify(ive.DateFormat);
        IvePointSizeSlider.SetValueWithoutNotify(ive.PointSize);
        IveLineThicknessSlider.SetValueWithoutNotify(ive.LineThickness);
        // The loop runs over the five toggles, not over ShowElement, so ShowElement needs at least
        // five entries or the indexing throws. With exactly five entries, i runs from 0 to 4, and
        // entry 2 lands on ive-point3_check.
        for (int i = 0; i < IveElementToggles.Length; i++)
            IveElementToggles[i].SetValueWithoutNotify(ive.ShowElement[i]);

        // Item label values are written without notify, like the legend and IVE sections above.
        BelneTec.ItemLabel item = cluster.ItemLabel;
        ShowItemLabelsToggle.SetValueWithoutNotify(item.Show);
        ItemSettingDrop.SetValueWithoutNotify(item.Mode.ToString());
        ItemAlignmentDrop.SetValueWithoutNotify(item.Alignment.ToString());
        ItemSeparationSlider.SetValueWithoutNotify(item.Seperation);
        ItemBreadthSlider.SetValueWithoutNotify(item.Breadth);
        ItemDepthSlider.SetValueWithoutNotify(item.Depth);
        ItemPrefixField.SetValueWithoutNotify(item.Prefix);
        ItemSuffixField.SetValueWithoutNotify(item.Suffix);
        ItemFormatField.SetValueWithoutNotify(item.Format);
    }
}
