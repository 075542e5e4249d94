/*
 * Connects the chart-point editing panel to whoever listens to its events. Start looks up each
 * named element and makes a user edit raise the matching event with the new value. Initialize,
 * InitValue and SetPathField write values back without raising anything. Apart from the colour box
 * and the remove button label, the controller changes nothing itself, so every edit leaves only
 * through an event. Start must run before the fill methods, because it assigns the fields they
 * write to.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Edits the points (stands) of an InfoStand chart: the point and its sub-type, title, image,
/// value, colour, offset and font, plus moving it left or right, adding and removing points.
/// </summary>
public class ChartPointsController : FontEditingController<BelneTec.StandPoint>
{
    /// <summary>
    /// Both are set in the Inspector and reach the base class through the Document and
    /// WindowController overrides below.
    /// </summary>
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    /// <summary>
    /// The image path is only shown: no callback is registered on it, and it changes only through
    /// SetPathField.
    /// </summary>
    private TextField PathField;
    private Slider ValueSlider;
    private VisualElement DataColorPickerBox;
    private Button RemoveBtn;
    /// <summary>
    /// The remove button's authored text, read once in Start and used as the format string for
    /// every later label, so the layout's own text decides where the title goes.
    /// </summary>
    private string RemoveBtnTemplate;

    #region Events
    /// <summary>
    /// Each event is raised from a UI callback with the value the user picked; listeners apply it
    /// to the point.
    /// </summary>
    public event Action OnOpenFSBtn;
    public event Action OnAddPointBtn;
    public event Action<string> OnPointDrop;
    public event Action<string> OnClusterDrop;
    public event Action<Color> OnDataColorChanged;
    public event Action<float> OnValueSlider;
    public event Action OnResetBtn;
    public event Action OnApplyBtn;
    public event Action OnRemoveBtn;
    public event Action OnMoveLeftBtn;
    public event Action OnMoveRightBtn;
    public event Action<Vector3> OnPositionChanged;
    public event Action<bool> OnCoordinateButtonClicked;
    #endregion

    public override string Name => "ChartPoints";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    public TextField TitleField { get; private set; }
    public DropdownField ClusterDrop { get; private set; }
    public DropdownField SubTypesDrop { get; private set; }
    public DropdownField PointDrop { get; private set; }
    public VectorController positionVectorController { get; private set; }

    /// <summary>
    /// The base class asks this; here only the position vector's setting counts.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return positionVectorController.InfiniteSlider;
    }

    /// <summary>
    /// Clearing every event drops all subscribers before the base class disposes, so a later UI
    /// callback finds null and calls no one.
    /// </summary>
    public override void Dispose()
    {
        OnOpenFSBtn = null;
        OnAddPointBtn = null;
        OnPointDrop = null;
        OnClusterDrop = null;
        OnDataColorChanged = null;
        OnValueSlider = null;
        OnResetBtn = null;
        OnApplyBtn = null;
        OnRemoveBtn = null;
        OnMoveLeftBtn = null;
        OnMoveRightBtn = null;
        OnPositionChanged = null;
        OnCoordinateButtonClicked = null;
        base.Dispose();
    }

    private void Start()
    {
        VisualElement root = Document.rootVisualElement;

        PointDrop = root.Q<DropdownField>("point_drop");
        PointDrop.RegisterValueChangedCallback((evt) => OnPointDrop?.Invoke(evt.newValue));
        ClusterDrop = root.Q<DropdownField>("subtype-cluster_drop");
        ClusterDrop.RegisterValueChangedCallback((evt) => OnClusterDrop?.Invoke(evt.newValue));
        SubTypesDrop = root.Q<DropdownField>("subtype-point_drop");

        TitleField = root.Q<TextField>("title_field");
        PathField = root.Q<TextField>("image-path_field");
        root.Q<Button>("open-fs_btn").RegisterCallback<ClickEvent>((evt) => OnOpenFSBtn?.Invoke());
        root.Q<Button>("add-point_btn").RegisterCallback<ClickEvent>((evt) => OnAddPointBtn?.Invoke());
        root.Q<Button>("move-left_btn").RegisterCallback<ClickEvent>((evt) => OnMoveLeftBtn?.Invoke());
        root.Q<Button>("move-right_btn").RegisterCallback<ClickEvent>((evt) => OnMoveRightBtn?.Invoke());

        ValueSlider = root.Q<Slider>("value_slider");
        ValueSlider.RegisterValueChangedCallback((evt) => OnValueSlider?.Invoke(evt.newValue));

        // The picker opens with the box's colour, and the chosen colour goes back to the box.
        DataColorPickerBox = root.Q<VisualElement>("data-color_picker").Q<VisualElement>("ColorBox");
        // The callback is registered for the bubble phase, so it runs when the press reaches the
        // box itself rather than on the way down.
        DataColorPickerBox.RegisterCallback<MouseDownEvent>((evt) => UIManager.OnColorPickerBtn(DataColorPickerBox.style.backgroundColor.value, (Color color) =>
        {
            DataColorPickerBox.style.backgroundColor = color;
            OnDataColorChanged?.Invoke(color);
        }, this), TrickleDown.NoTrickleDown);

        positionVectorController = new VectorController(VectorController.VectorType.Vector3, root.Q<VisualElement>("position_v3"),
            useCoordinateButton: true, useReset: false, clampMinAndMaxToByPass: false, useDefaultContainer: false);
        positionVectorController.OnVectorChanged += (vector) => OnPositionChanged?.Invoke(vector);
        positionVectorController.OnCoordinateButtonClicked += (global) => OnCoordinateButtonClicked?.Invoke(global);

        // The font editor is built from the same root before base.Start runs, and Initialize later
        // relies on it.
        InitFontEditor(root);

        root.Q<Button>("reset_btn").RegisterCallback<ClickEvent>((evt) => OnResetBtn?.Invoke());
        root.Q<Button>("apply_btn").RegisterCallback<ClickEvent>((evt) => OnApplyBtn?.Invoke());
        RemoveBtn = root.Q<Button>("remove_btn");
        RemoveBtnTemplate = RemoveBtn.text;
        RemoveBtn.RegisterCallback<ClickEvent>((evt) => OnRemoveBtn?.Invoke());

        // Called last, once every element of this window has been found and wired.
        base.Start();
    }

    /// <summary>
    /// The value slider runs over the stand's range.
    /// </summary>
    public void InitValue(float min, float max)
    {
        ValueSlider.lowValue = min;
        ValueSlider.highValue = max;
    }

    /// <summary>
    /// Shows the point without raising events; the font only shows, its edits come back through
    /// the events.
    /// </summary>
    public override void Initialize(BelneTec.StandPoint point)
    {
        // The text, path and slider use SetValueWithoutNotify and the colour is only a style, so
        // these writes raise none of this class's events and the point is not echoed back to its
        // listeners.
        TitleField.SetValueWithoutNotify(point.Title);
        SetPathField(point.FromLink());
        ValueSlider.SetValueWithoutNotify(point.Score);
        DataColorPickerBox.style.backgroundColor = point.Color;
        positionVectorController.SetValue(point.Offset);
        fontEditor.Set(point.Font, false);
        // Runs after the title field is filled, so the label names this point and not the one
        // shown before.
        UpdateRemoveLabel();
    }

    public void SetPathField(string path)
    {
        PathField.SetValueWithoutNotify(path);
    }

    /// <summary>
    /// The remove button names the point in the title field.
    /// </summary>
    public void UpdateRemoveLabel()
    {
        // For example, an authored text of "Remove {0}" with the title "North" gives "Remove
        // North"; a template without {0} leaves the title out.
        RemoveBtn.text = string.Format(RemoveBtnTemplate, TitleField.text);
    }
}
