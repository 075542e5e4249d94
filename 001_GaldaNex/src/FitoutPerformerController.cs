/*
 * Runs a performer-editing window. It collects user edits to a performer's name, selection,
 * position, rotation and scale and raises them as events. Start finds the elements, builds a
 * TabController over two tab/container pairs, three VectorControllers and a PerformerWindow, and
 * hooks the window's show and hide to video playback. Initialize must come after Start, because it
 * uses the fields Start assigns. It loads a PerformerSettings into the widgets and then switches
 * between the editing view and the "add performer" view based on the settings' index.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class FitoutPerformerController : UIBaseController<GaldaNex.PerformerSettings>
{
    public override string Name => "FitoutPerformer";

    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    private TabController TabController;

    private Button PerformerTabBtn;
    private Button PlaceOptionsTabBtn;

    private VisualElement TabContainer;
    private VisualElement WPerformerContainer;

    private VisualElement NoPerformerContainer;
    private Button AddExistingPerformerBtn;
    private Button AddNewPerformerBtn;

    public VectorController positionV3Controller;
    public VectorController rotationV3Controller;
    public VectorController scaleV3Controller;

    public PerformerWindow PerformerWindow = new();

    private VisualElement PositionV3;
    private VisualElement RotationV3;
    private VisualElement ScaleV3;

    public TextField PerformerNameField { get; private set; }
    public DropdownField SelectPerformerDrop { get; private set; }

    private Button ApplyChangesBtn;
    private Button RemovePerformerBtn;
    private Button ResetBtn;

    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    public event Action<string> OnSelectPerformerDrop;
    public event Action OnAddExistingPerformerBtn;
    public event Action OnAddNewPerformerBtn;
    public event Action<Vector3> OnPositionChanged;
    public event Action<bool> OnCoordinateButtonClicked;
    public event Action<Vector3> OnRotationChanged;
    public event Action<Vector3> OnScaleChanged;
    public event Action OnApplyChangesBtn;
    public event Action OnRemovePerformerBtn;
    public event Action OnResetBtn;
    public event Action<string> OnPerformerName;

    void Start()
    {
        TabContainer = Document.rootVisualElement.Q<VisualElement>("tab-container");
        PerformerTabBtn = document.rootVisualElement.Q<Button>("performer_tab");
        PerformerTabBtn.RegisterCallback<ClickEvent>(evt =>
        {
        });

        PlaceOptionsTabBtn = document.rootVisualElement.Q<Button>("place-options_tab");
        PlaceOptionsTabBtn.RegisterCallback<ClickEvent>(evt =>
        {
        });

        VisualElement PerformerContainer = document.rootVisualElement.Q<VisualElement>("performer-container");
        VisualElement PlaceOptionsContainer = document.rootVisualElement.Q<VisualElement>("place-options-container");

        // Pairs each tab button with the container it governs, so ShowAddPerformer can hide or
        // show both containers in one call through TabController.
        TabController = new TabController(
            (PerformerTabBtn, PerformerContainer),
            (PlaceOptionsTabBtn, PlaceOptionsContainer)
        );

        AddExistingPerformerBtn = document.rootVisualElement.Q<Button>("add-existing-performer-btn");
        AddExistingPerformerBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddExistingPerformerBtn?.Invoke();
        });

        AddNewPerformerBtn = document.rootVisualElement.Q<Button>("add-new-performer-btn");
        AddNewPerformerBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddNewPerformerBtn?.Invoke();
        });

        WPerformerContainer = document.rootVisualElement.Q<VisualElement>("w-performer-container");

        NoPerformerContainer = document.rootVisualElement.Q<VisualElement>("no-performer-container");

        // The name field and the dropdown are searched under WPerformerContainer, not the root, so
        // they must sit inside that element in the layout.
        PerformerNameField = WPerformerContainer.Q<TextField>("performer-name-field");
        PerformerNameField.RegisterValueChangedCallback(evt =>
        {
            OnPerformerName?.Invoke(evt.newValue);
        });

        SelectPerformerDrop = WPerformerContainer.Q<DropdownField>("select-performer-drop");
        SelectPerformerDrop.RegisterValueChangedCallback(evt =>
        {
            OnSelectPerformerDrop?.Invoke(evt.newValue);
        });

        // PerformerWindow is constructed with the class and gets its container here; Initialize
        // later fills it through Set(data).
        PerformerWindow.Init(WPerformerContainer);

        PositionV3 = document.rootVisualElement.Q<VisualElement>("positionV3");
        // Only the position vector enables the coordinate button, and its click is forwarded
        // through OnCoordinateButtonClicked.
        positionV3Controller = new VectorController(VectorController.VectorType.Vector3, PositionV3, useCoordinateButton: true, useDefaultContainer: false);
        positionV3Controller.OnVectorChanged += (Vector3 vector) =>
        {
            OnPositionChanged?.Invoke(vector);
        };
        positionV3Controller.OnCoordinateButtonClicked += (bool cond) =>
        {
            OnCoordinateButtonClicked?.Invoke(cond);
        };

        RotationV3 = document.rootVisualElement.Q<VisualElement>("rotationV3");
        rotationV3Controller = new VectorController(VectorController.VectorType.Vector3, RotationV3);
        rotationV3Controller.OnVectorChanged += (Vector3 vector) =>
        {
            OnRotationChanged?.Invoke(vector);
        };
        // The rotation controller is still built and subscribed, but its element is hidden.
        // Initialize never loads a rotation into it.
        RotationV3.style.display = DisplayStyle.None; //temporary disable this

        ScaleV3 = document.rootVisualElement.Q<VisualElement>("scaleV3");
        // The four bools are passed by position, so their meaning is fixed by the order of
        // VectorController's constructor parameters.
        scaleV3Controller = new VectorController(VectorController.VectorType.Vector3, ScaleV3, false, true, false, false);
        scaleV3Controller.OnVectorChanged += (Vector3 vector) =>
        {
            OnScaleChanged?.Invoke(vector);
        };

        ApplyChangesBtn = document.rootVisualElement.Q<Button>("apply_btn");
        ApplyChangesBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnApplyChangesBtn?.Invoke();
        });

        RemovePerformerBtn = document.rootVisualElement.Q<Button>("remove-performer_btn");
        RemovePerformerBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnRemovePerformerBtn?.Invoke();
        });

        ResetBtn = document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnResetBtn?.Invoke();
        });

        // Showing the window starts looping video playback. Hiding it stops playback and also
        // hides the chroma-key window.
        WindowController.CloseWindowController.OnShowWindow += () =>
        {
            Performer.Play.VideoLoopAndPlay(true);
        };

        WindowController.CloseWindowController.OnHideWindow += () =>
        {
            UIManager.HideWindow<FitoutChromaKeyController>();
            Performer.Play.VideoLoopAndPlay(false);
        };

        base.Start();
    }

    /// <summary>
    /// True when any of the three vector controllers reports an infinite slider. Evaluation stops
    /// at the first one that does.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return
            positionV3Controller.InfiniteSlider ||
            rotationV3Controller.InfiniteSlider ||
            scaleV3Controller.InfiniteSlider;
    }

    public override void Initialize(GaldaNex.PerformerSettings data)
    {
        // SetValueWithoutNotify lets the name and dropdown be filled from data without raising
        // OnPerformerName or OnSelectPerformerDrop back to listeners.
        PerformerNameField.SetValueWithoutNotify(data.name);
        SelectPerformerDrop.SetValueWithoutNotify(data.name);

        PerformerWindow.Set(data);

        positionV3Controller.SetValue(data.place.pos);
        positionV3Controller.ResetGlobalCoordinate();
        scaleV3Controller.SetValue(data.place.scale);

        // For a performer named "Singer" the button reads "Remove Singer".
        RemovePerformerBtn.text = $"Remove {data.name}";

        // A negative index switches to add mode: index -1 shows the add-performer view, while
        // index 0 or above shows the editing view.
        ShowAddPerformer(data.index < 0);
    }

    /// <summary>
    /// True hides the tab bar, both tab containers and the apply, remove and reset buttons, then
    /// shows NoPerformerContainer. False reverses every one of those changes. WPerformerContainer
    /// itself is not toggled here.
    /// </summary>
    public void ShowAddPerformer(bool mode)
    {
        if (mode)
        {
            TabContainer.style.display = DisplayStyle.None;
            TabController.HideTabContainers();

            ApplyChangesBtn.style.display = DisplayStyle.None;
            RemovePerformerBtn.style.display = DisplayStyle.None;
            ResetBtn.style.display = DisplayStyle.None;

            NoPerformerContainer.style.display = DisplayStyle.Flex;
        }
        else
        {
            TabContainer.style.display = DisplayStyle.Flex;
            TabController.ShowTabContainers();


            ApplyChangesBtn.style.display = DisplayStyle.Flex;
            RemovePerformerBtn.style.display = DisplayStyle.Flex;
            ResetBtn.style.display = DisplayStyle.Flex;

            NoPerformerContainer.style.display = DisplayStyle.None;
        }
    }
}
