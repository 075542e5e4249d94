/*
 * Builds a tabbed settings panel from a UI document and wires each control in one of two ways:
 * straight into singletons and camera-movement fields, or out through the public Action fields
 * that other code subscribes to. Start finds every element by name, hooks its callback and then
 * calls base.Start. Initialize later pushes saved data into the controls without firing those
 * callbacks and passes the same data to the logo singleton. SetCarouselListElements rebuilds the
 * live-camera list each time it is called, replacing the previous ListView and tracking the
 * selected entry that the remove button reports.
 */
using System;
using System.Linq;
using UnityEngine;
using GaldaNex;
using UnityEngine.UIElements;

public class MiscellaneousController : UIBaseController<MiscellaneousAction.Data>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;
    public override string Name => "Miscellaneous";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    private FileBrowser_UI LogoFileBrowser;
    private Toggle LogoToggle;
    private Slider LogoAlpha;
    private Slider CameraZoom;
    private Slider CameraPan;
    private Slider CameraTilt;
    private VectorController LogoPositionController;
    private SliderInt LogoSize;
    private Toggle LiveFrameRateToggle;
    private Toggle VerticalSyncToggle;
    private Slider FixedTimestepSlider;

    private VisualElement CameraListContainer;
    private Label EmptyLabel;
    private ListView oldList;
    private Button AddCameraButton;
    private Button RemoveCameraButton;
    private string selectedListElement;

    private Toggle CloseResetToggle;

    public Action OnResetButton;
    public Action OnApplyButton;
    public Action OnAddCameraButton;
    public Action OnOriginalStateButton;

    public Action<string> OnRemoveCameraList;

    public Action<bool> OnCloseResetTimeline;
    public Action<bool> OnVerticalSync;
    public Action<float> OnFixedTimestep;

    /// <summary>
    /// LogoPositionController is assigned only in Start, so this has a value only once Start has
    /// run.
    /// </summary>
    protected override bool InfiniteSlider() => LogoPositionController.InfiniteSlider;

    private void Start()
    {
        Button logo_tab = Document.rootVisualElement.Q<Button>("logo_tab");
        Button mouse_tab = Document.rootVisualElement.Q<Button>("mouse_tab");
        Button live_camera_tab = Document.rootVisualElement.Q<Button>("live-camera_tab");
        Button others_tab = Document.rootVisualElement.Q<Button>("others_tab");

        VisualElement logo_container = Document.rootVisualElement.Q<VisualElement>("logo-container");
        VisualElement mouse_container = Document.rootVisualElement.Q<VisualElement>("mouse-container");
        VisualElement live_camera_container = Document.rootVisualElement.Q<VisualElement>("live-camera-container");
        VisualElement others_container = Document.rootVisualElement.Q<VisualElement>("others-container");

        // Add controllers
        TabController tabController = new TabController((logo_tab, logo_container), (mouse_tab, mouse_container), (live_camera_tab, live_camera_container), (others_tab, others_container));

        // Logo section
        VisualElement logoContainer = document.rootVisualElement.Q<VisualElement>("logo-container");

        LogoFileBrowser = new FileBrowser_UI(logoContainer, "Choose an image", "Image Files", Constants.ImageExt);
        LogoFileBrowser.OnOpenFile += (file) =>
        {
            LogoController.Instance.SetLogo(file);

            // LogoSize is assigned further down in Start, but this handler runs only when a file
            // is opened, so the field is set by then. The slider is updated without notify so its
            // own callback does not write Size back to LogoController.
            LogoSize.SetValueWithoutNotify(LogoController.Instance.OriginalSize);
        };
        LogoToggle = document.rootVisualElement.Q<Toggle>("show-logo_toggle");
        LogoToggle.RegisterValueChangedCallback(evt => LogoController.Instance.Visible = evt.newValue);

        LogoAlpha = document.rootVisualElement.Q<Slider>("alpha-logo_slider");
        LogoAlpha.RegisterValueChangedCallback(evt => LogoController.Instance.Transparency = evt.newValue);

        VisualElement logoPositionContainer = document.rootVisualElement.Q<VisualElement>("logo-position");
        // X is bounded to 0–1920 and Y to 0–1080 with no decimal places; the third value passed to
        // each bound is left at the float extremes.
        LogoPositionController = new VectorController(VectorController.VectorType.Vector2, logoPositionContainer, false, false, false, false);
        LogoPositionController.Accuracy = 0;
        LogoPositionController.SetMin(0f, 0f, float.MinValue);
        LogoPositionController.SetMax(1920f, 1080f, float.MaxValue);
        LogoPositionController.OnVectorChanged += (vector) => LogoController.Instance.Position = vector;

        document.rootVisualElement.Q<Button>("logo-position-top-left").RegisterCallback<ClickEvent>(evt =>
        {
            LogoController.Instance.SetPosition(LogoController.VertexPosition.TopLeft);
            // Reads back the position LogoController computed for the chosen corner, so the X/Y
            // fields match it.
            LogoPositionController.SetValue(LogoController.Instance.Position);
        });
        document.rootVisualElement.Q<Button>("logo-position-top-right").RegisterCallback<ClickEvent>(evt =>
        {
            LogoController.Instance.SetPosition(LogoController.VertexPosition.TopRight);
            LogoPositionController.SetValue(LogoController.Instance.Position);
        });
        document.rootVisualElement.Q<Button>("logo-position-bottom-left").RegisterCallback<ClickEvent>(evt =>
        {
            LogoController.Instance.SetPosition(LogoController.VertexPosition.BottomLeft);
            LogoPositionController.SetValue(LogoController.Instance.Position);
        });
        document.rootVisualElement.Q<Button>("logo-position-bottom-right").RegisterCallback<ClickEvent>(evt =>
        {
            LogoController.Instance.SetPosition(LogoController.VertexPosition.BottomRight);
            LogoPositionController.SetValue(LogoController.Instance.Position);
        });

        LogoSize = document.rootVisualElement.Q<SliderInt>("logo-size");
        LogoSize.RegisterValueChangedCallback(evt => LogoController.Instance.Size = evt.newValue);
        document.rootVisualElement.Q<Button>("logo-original-size_btn").RegisterCallback<ClickEvent>(evt =>
        {
            // Size is set directly and the slider is synced silently, so the slider callback does
            // not assign the same value a second time.
            LogoController.Instance.Size = LogoController.Instance.OriginalSize;
            LogoSize.SetValueWithoutNotify(LogoController.Instance.OriginalSize);
        });

        // Mouse section
        CameraZoom = document.rootVisualElement.Q<Slider>("mouse-sensitivity-zoom");
        CameraZoom.RegisterValueChangedCallback(evt => Engine.cameraMovement.ZoomSpeed = evt.newValue);

        CameraTilt = document.rootVisualElement.Q<Slider>("mouse-sensitivity-tilt");
        // One slider value drives both axes of RotateSpeed. Initialize reads only the x component
        // back, so a saved (3, 5) would show as 3.
        CameraTilt.RegisterValueChangedCallback(evt => Engine.cameraMovement.RotateSpeed = new Vector2(evt.newValue, evt.newValue));

        CameraPan = document.rootVisualElement.Q<Slider>("mouse-sensitivity-pan");
        CameraPan.RegisterValueChangedCallback(evt => Engine.cameraMovement.PanSpeed = new Vector2(evt.newValue, evt.newValue));

        // Live camera section
        CameraListContainer = document.rootVisualElement.Q<VisualElement>("list-container");
        EmptyLabel = document.rootVisualElement.Q<Label>("empty-list-label");
        AddCameraButton = document.rootVisualElement.Q<Button>("add-camera-button");
        AddCameraButton.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddCameraButton?.Invoke();
        });
        RemoveCameraButton = document.rootVisualElement.Q<Button>("remove-camera-button");
        RemoveCameraButton.RegisterCallback<ClickEvent>(evt =>
        {
            // Nothing is reported until a row has been selected in the current list. After a
            // rebuild the old selection string remains, but SetCarouselListElements disables this
            // button until a new row is picked.
            if (string.IsNullOrEmpty(selectedListElement)) { return; }

            OnRemoveCameraList?.Invoke(selectedListElement);
        });

        // Others section
        CloseResetToggle = document.rootVisualElement.Q<Toggle>("onCloseReset_toggle");
        // These handlers only forward the new value to subscribers; if no one has subscribed, the
        // change goes nowhere.
        CloseResetToggle.RegisterValueChangedCallback(evt => OnCloseResetTimeline?.Invoke(evt.newValue));

        LiveFrameRateToggle = document.rootVisualElement.Q<Toggle>("framerate_toggle");
        LiveFrameRateToggle.RegisterValueChangedCallback(evt => LiveFrameRateController.Instance.Enable(evt.newValue));

        VerticalSyncToggle = document.rootVisualElement.Q<Toggle>("vsync_toggle");
        VerticalSyncToggle.RegisterValueChangedCallback(evt => OnVerticalSync?.Invoke(evt.newValue));

        FixedTimestepSlider = document.rootVisualElement.Q<Slider>("fixedTimestepSlider");
        FixedTimestepSlider.RegisterValueChangedCallback(evt => OnFixedTimestep?.Invoke(evt.newValue));

        document.rootVisualElement.Q<Button>("reset-to-original_btn").RegisterCallback<ClickEvent>(evt => OnOriginalStateButton?.Invoke());

        // Footer section
        document.rootVisualElement.Q<Button>("reset-button").RegisterCallback<ClickEvent>(evt => OnResetButton?.Invoke());
        document.rootVisualElement.Q<Button>("apply-changes-button").RegisterCallback<ClickEvent>(evt => OnApplyButton?.Invoke());

        // base.Start runs only after every control has been queried and wired.
        base.Start();
    }

    public override void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Must be called after Start, because every control field is assigned there. Values are
    /// applied with SetValueWithoutNotify so that loading data does not fire the callbacks that
    /// write to LogoController or invoke the Actions. The frame-rate toggle is the exception: it
    /// reflects the current state of LiveFrameRateController instead of the data.
    /// </summary>
    public override void Initialize(MiscellaneousAction.Data data)
    {
        LogoFileBrowser.Initialize(data.LogoName);
        LogoToggle.SetValueWithoutNotify(data.ShowLogo);
        LogoAlpha.SetValueWithoutNotify(data.LogoTransparancy);
        LogoPositionController.SetValue(data.LogoPosition);
        LogoSize.SetValueWithoutNotify(data.LogoSize);

        CameraZoom.SetValueWithoutNotify(data.CameraZoomSpeed);
        CameraTilt.SetValueWithoutNotify(data.CameraRotateSpeed.x);
        CameraPan.SetValueWithoutNotify(data.CameraPanSpeed.x);

        CloseResetToggle.SetValueWithoutNotify(data.OnCloseResetTimeline);

        LiveFrameRateToggle.SetValueWithoutNotify(LiveFrameRateController.Instance.Enabled);
        VerticalSyncToggle.SetValueWithoutNotify(data.VerticalSync);
        FixedTimestepSlider.SetValueWithoutNotify(data.FixedTimestep);

        // LogoController receives the data directly, because the silent updates above did not pass
        // any of it along.
        LogoController.Instance.Initialize(data);
    }

    /// <summary>
    /// Each call starts the remove button disabled and unlabelled, then swaps the whole ListView.
    /// For example, ("1", "2") builds two 27-pixel rows; selecting "2" enables the button and
    /// labels it "Remove Camera 2".
    /// </summary>
    public void SetCarouselListElements(params string[] elements)
    {
        RemoveCameraButton.text = $"Remove Camera";
        RemoveCameraButton.SetEnabled(false);

        // Remove old list if it exists
        if (oldList != null) { CameraListContainer.Remove(oldList); }

        // Show empty label if there are no elements
        if (elements.Length == 0)
        {
            EmptyLabel.style.display = DisplayStyle.Flex;
            // Cleared so the next call does not try to remove a list that is no longer in the
            // container.
            oldList = null;
            return;
        }

        // 27 is the fixed row height. makeItem creates a styled Label, and bindItem fills it from
        // the elements array at the row index.
        var list = new ListView(elements, 27, () =>
        {
            VisualElement container = new Label();
            container.AddToClassList("CustomLabelListElement");

            return container;
        },
        (label, i) =>
        {
            (label as Label).text = elements[i];
        })
        {
            style =
            {
                flexGrow = 1.0f
            },
            selectionType = SelectionType.Single
        };
        // With single selection, only the first selected item matters. If the selection is
        // emptied, dropdown becomes null; the button stays enabled, but the remove click handler's
        // empty check then does nothing.
        list.selectionChanged += (obj) =>
        {
            string dropdown = obj.FirstOrDefault() as string;
            selectedListElement = dropdown;
            RemoveCameraButton.SetEnabled(true);
            RemoveCameraButton.text = $"Remove Camera {dropdown}";
        };
        CameraListContainer.Add(list);
        EmptyLabel.style.display = DisplayStyle.None;

        // Kept so the next call can detach this list before adding its replacement.
        oldList = list;
    }
}
