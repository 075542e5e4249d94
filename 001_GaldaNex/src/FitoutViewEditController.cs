/*
 * A window panel for editing views. Start finds the buttons, dropdowns, text field and camera
 * label of its UI document and turns each click or value change into one of its public events.
 * Initialize and ShowCamera work the other way: they fill the name field and camera label from a
 * view without raising OnNameChanged. Dispose removes every subscriber before the base class
 * disposes.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// View-management panel; it only forwards user actions as events and shows the values of the
/// view being edited.
/// </summary>
public class FitoutViewEditController : UIBaseController<GaldaNex.View>
{
    public override string Name => "FitoutViewEdit";

    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    private Label CameraLabel;

    public DropdownField SelectViewDrop { get; private set; }
    public TextField ViewNameField { get; private set; }
    public DropdownField CarouselDrop { get; private set; }
    public DropdownField PerformerDrop { get; private set; }

    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    void Start()
    {
        // Initialize and ShowCamera use the fields and label assigned here, so they need Start to
        // have run first.
        var root = Document.rootVisualElement;
        root.Q<Button>("add-view_btn").RegisterCallback<ClickEvent>(evt => OnAddViewBtn?.Invoke());
        root.Q<Button>("next-view_btn").RegisterCallback<ClickEvent>(evt => OnNextViewBtn?.Invoke());
        root.Q<Button>("camera_btn").RegisterCallback<ClickEvent>(evt => OnCameraBtn?.Invoke());
        root.Q<Button>("first-view_btn").RegisterCallback<ClickEvent>(evt => OnFirstViewBtn?.Invoke());
        root.Q<Button>("remove-view_btn").RegisterCallback<ClickEvent>(evt => OnRemoveViewBtn?.Invoke());
        root.Q<Button>("reset_btn").RegisterCallback<ClickEvent>(evt => OnResetBtn?.Invoke());
        root.Q<Button>("apply_btn").RegisterCallback<ClickEvent>(evt => OnApplyBtn?.Invoke());
        CameraLabel = root.Q<Label>("camera_label");

        SelectViewDrop = root.Q<DropdownField>("select-view_drop");
        // The view-selection and name events pass the new text itself.
        SelectViewDrop.RegisterValueChangedCallback(evt => OnViewChanged?.Invoke(evt.newValue));
        ViewNameField = root.Q<TextField>("view-name_field");
        ViewNameField.RegisterValueChangedCallback(evt => OnNameChanged?.Invoke(evt.newValue));
        CarouselDrop = root.Q<DropdownField>("carousel_drop");
        // The carousel and performer events pass the dropdown's index, not its text, so listeners
        // get a position in the list of choices.
        CarouselDrop.RegisterValueChangedCallback(evt => OnCarouselChanged?.Invoke(CarouselDrop.index));
        PerformerDrop = root.Q<DropdownField>("performer_drop");
        PerformerDrop.RegisterValueChangedCallback(evt => OnPerformerChanged?.Invoke(PerformerDrop.index));

        // When a Drag Operation is going to start, bring the UIDocument on top.
        windowController.DraggableController.OnBringOnTop += () => UIManager.BringOnTop(this);

        // The base Start is called last, after every element and handler is in place.
        base.Start();
    }

    public event Action OnAddViewBtn;
    public event Action<string> OnViewChanged;
    public event Action<string> OnNameChanged;
    public event Action OnNextViewBtn;
    public event Action OnCameraBtn;
    public event Action<int> OnCarouselChanged;
    public event Action<int> OnPerformerChanged;
    public event Action OnFirstViewBtn;
    public event Action OnRemoveViewBtn;
    public event Action OnApplyBtn;
    public event Action OnResetBtn;

    /// <summary>
    /// Setting each event to null drops all listeners, so the disposed panel keeps no references to
    /// them.
    /// </summary>
    public override void Dispose()
    {
        OnAddViewBtn = null;
        OnViewChanged = null;
        OnNameChanged = null;
        OnNextViewBtn = null;
        OnCameraBtn = null;
        OnCarouselChanged = null;
        OnPerformerChanged = null;
        OnFirstViewBtn = null;
        OnRemoveViewBtn = null;
        OnApplyBtn = null;
        OnResetBtn = null;

        base.Dispose();
    }

    /// <summary>
    /// Shows the name and the camera of the edited view; the dropdowns are set by the action.
    /// </summary>
    public override void Initialize(GaldaNex.View view)
    {
        // SetValueWithoutNotify keeps OnNameChanged from firing when a view is shown, so only the
        // user's typing reports a name change.
        ViewNameField.SetValueWithoutNotify(view.id);
        ShowCamera(view.camera);
    }

    public void ShowCamera(GaldaNex.ViewBase.ViewCamera camera)
    {
        // The "0.#" format shows at most one decimal for fov: 45 shows as "45" and 45.5 as "45.5".
        // Position and rotation use the vectors' default text.
        CameraLabel.text = $"pos {camera.pos} rot {camera.rot} fov {camera.fov:0.#}";
    }
}
