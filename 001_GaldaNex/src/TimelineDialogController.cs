/*
 * Drives a Unity UI Toolkit dialog that edits one timeline event, or one spline point, in place.
 * Start waits for ActionManager to report started, then looks up the named elements of the
 * UIDocument, forwards their input to the public C# events, and builds the sub-controllers.
 * Initialize hides every section, snapshots the event into OriginalEvent, bounds the start and
 * duration sliders by the gap between neighbouring events, then shows and fills only the section
 * for the given type. Slider callbacks write StartTime, Duration and EndTime back into
 * CurrentEvent and resize the play slider. Apply closes the dialog and raises OnApplyButton;
 * Cancel first restores the snapshot. Initialize and Dispose use the elements found in Start, so
 * they need Start to have finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Android;
using system = System.Threading.Tasks;
using UnityEngine.Video;
using UnityEngine.Rendering;

/// <summary>
/// The initialize argument pairs an event type with a payload: an Event for most types, or a
/// SplineAction.Point for a Spline point, which Initialize tells apart by its runtime type.
/// </summary>
public class TimelineDialogController : UIBaseController<(GaldaNex.EventType type, System.Object data)>
{
    ///////////////////////////////////////////////////////////////////////////////////////

    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;
    /// <summary>
    /// Template asset used only by the SlideController constructor at the end of Start.
    /// </summary>
    [SerializeField] VisualTreeAsset fileBrowser;

    // UIBaseController //////////////////////////////////////////////////////////////////

    public GaldaNex.EventType CurrentType { get; protected set; } = GaldaNex.EventType.Undefined;
    /// <summary>
    /// Read by Initialize, ShowEditInFormat, BookSlideFormat, PrepareMovie and VerifyApply: in
    /// format mode the start controls are hidden for several types, the play range covers the
    /// format group duration, and Book slide changes ask for confirmation; it must be set before
    /// Initialize runs.
    /// </summary>
    public bool IsFormat; //se true apre la timelinedialogwindow in modalita' format
    /// <summary>
    /// Initialized in Start with the performer container before BasePerformer.Init receives it, and
    /// passed to Init again in the Performer case of Initialize.
    /// </summary>
    public PerformerWindow PerformerWindow = new PerformerWindow();
    public BasePerformer BasePerformer { get; private set; } = new BasePerformer();
    /// <summary>
    /// One text field per stand of the chart cluster, rebuilt on every ChartAnimation Initialize;
    /// the list lets the old fields be removed from ScoreContainer before new ones are added.
    /// </summary>
    public List<TextField> Score { get; private set; } = new List<TextField>();

    /// <summary>
    /// Initialized over the root element in Start, filled from the event's stand parameters in the
    /// ChartAnimation case, and disposed with the controller.
    /// </summary>
    public ChartEditController.EditInfostand Infostand { get; private set; } = new ChartEditController.EditInfostand();



    /// <summary>
    /// Also handed to the ImageController and SlideController constructors.
    /// </summary>
    public override string Name => "TimelineDialog";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    /// <summary>
    /// True as soon as any one of the five vector editors, object move position, rotation, scale
    /// and spline point position, rotation, reports InfiniteSlider.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return ObjectMovePositionController.InfiniteSlider
            || ObjectMoveRotationController.InfiniteSlider
            || ObjectMoveScaleController.InfiniteSlider
            || PointPositionController.InfiniteSlider
            || PointRotationController.InfiniteSlider;
    }

    // TIMELINE DIALOG ///////////////////////////////////////////////////////////////////

    float PreviuosEventEndTime;
    /// <summary>
    /// Start time of the event just after the edited one, or float.MaxValue when there is none;
    /// start plus duration may not pass it.
    /// </summary>
    float NextEventStartTime;

    public Slider StartTimeSlider { get; private set; }
    VisualElement PlayContainer;
    public Button PlayButton { get; private set; }
    /// <summary>
    /// Its high value is set only through SetPlayerSliderHighValue; user moves reach OnPlaySlider
    /// through InvokeOnPlayerSlider.
    /// </summary>
    public Slider PlaySlider { get; private set; }
    /// <summary>
    /// Value and visibility come from ShowEditInFormat; no callback is registered here, so other
    /// code reads the toggle through this property.
    /// </summary>
    public Toggle EditInFormat { get; private set; }
    Button ApplyButton;
    Button ResetButton;

    VisualElement StartTimeButtonsContainer;
    public Slider DurationSlider { get; private set; }
    VisualElement DuractionSection;
    Button LeftSideButton;
    Button RightSideButton;
    Button EventShiftButton;

    public Button SetPerformerMovieLenght { get; private set; }
    public Slider PerformerFadeIn { get; private set; }
    public Slider PerformerFadeOut { get; private set; }
    public Toggle SetViewToggle { get; private set; }
    public DropdownField InterpolationMode { get; private set; }
    public DropdownField TransformationDrop { get; private set; }

    VisualElement DataSection;

    public VectorController ObjectMovePositionController { get; private set; }
    public VectorController ObjectMoveRotationController { get; private set; }
    public VectorController ObjectMoveScaleController { get; private set; }

    public Toggle CameraFrontToggle { get; private set; }

    readonly BelneTec.Cluster currentCluster;
    VisualElement PerformerContainer;
    /// <summary>
    /// Separate copy of the performer settings taken in the Performer case; Hide hands it to
    /// Performer.Play.SetPerformer, and Initialize clears it for every event before the type
    /// switch.
    /// </summary>
    GaldaNex.PerformerSettings CurrentPerformer;
    VisualElement CameraMoveContainer;
    VisualElement ObjectMoveContainer;
    Slider CameraFrontSlider;

    VisualElement CarouselSetContainer;
    VisualElement CarouselScrollContainer;
    VisualElement CarouselScrollToContainer;
    VisualElement CarouselDetachContainer;
    VisualElement CarouselAttachContainer;

    VisualElement SplineContainer;
    VisualElement PointContainer;
    VisualElement PointButtonsContainer;
    Label PointLabel;
    Button PointViewBtn;
    Button ObjToPointBtn;
    Button PointToCurrentViewBtn;
    Button ViewToCurrentPointBtn;
    Button SetSplineLength;
    VisualElement PointPosition;
    VisualElement PointRotation;

    public DropdownField CarouselSetItemDrop { get; private set; }
    public Toggle ScrollLeftToggle { get; private set; }
    public SliderInt StepToScrollSlider { get; private set; }
    public DropdownField ScrollToItemDrop { get; private set; }
    public VectorController PointPositionController { get; private set; }
    public VectorController PointRotationController { get; private set; }
    /// <summary>
    /// Point given to the last Initialize of a Spline point; its index is passed with every point
    /// button and vector event, so those callbacks assume a point has been set.
    /// </summary>
    SplineAction.Point currentPoint { get; set; }

    VisualElement AnimationPlayContainer;
    VisualElement AnimationPlayBackContainer;
    VisualElement AnimationResetContainer;

    VisualElement SceneSetContainer;
    VisualElement ViewSetContainer;

    VisualElement CustomFXContainer;
    VisualElement CustomFXIsMeshContainer;
    VisualElement CustomFXIsNotMeshContainer;
    public Toggle MeshRendererToggle { get; private set; }
    public DropdownField SelectEffectDrop { get; private set; }
    public TextField ComponentField { get; private set; }
    public TextField CustomFXField { get; private set; }
    public TextField ValueField { get; private set; }

    VisualElement AudioPlayContainer;
    public FileBrowser_UI AudioFileBrowser { get; private set; }
    Button SetAudioLenghtBtn;

    VisualElement MoviePlayContainer;
    public FileBrowser_UI MovieFileBrowser { get; private set; }
    public MovieController MovieController { get; private set; }
    public Button PlayOnBtn { get; private set; }
    public Button SetMovieLenghtBtn { get; private set; }
    public Slider MovieStartTime { get; private set; }
    /// <summary>
    /// Length in seconds of the movie now loaded, 0 when unknown; Initialize resets it,
    /// SetDurationSliderRange caps the duration with it only when it is above 0, and the start-time
    /// callbacks derive the remaining play time from it.
    /// </summary>
    public double CurrentMovieLenght = 0;

    VisualElement ChartSetContainer;

    VisualElement ChartSwitchContainer;
    public DropdownField EffectOutDrop { get; private set; }
    public DropdownField EffectInDrop { get; private set; }
    public Slider FadeInTimeSlider { get; private set; }
    public Slider FadeOutTimeSlider { get; private set; }
    public Slider EffectOutSlidingSlider { get; private set; }
    public Slider EffectInSlidingSlider { get; private set; }

    VisualElement ChartIndexContainer;
    public DropdownField UpdateVerticalAxisDrop { get; private set; }
    public SliderInt DateIndexSlider { get; protected set; }
    public TextField DateValueField { get; protected set; }

    VisualElement ChartAnimationContainer;
    VisualElement ChartAnimationContentContainer;
    VisualElement ChartAnimationInfostandContainer;
    VisualElement ScoreContainer;
    public DropdownField PieModeDrop { get; private set; }
    public DropdownField BarModeDrop { get; private set; }
    public Slider LabelInTimeSlider { get; private set; }
    public Slider LabelOutTimeSlider { get; private set; }

    VisualElement ChartShowLabelContainer;
    public Toggle ShowLabelToggle { get; private set; }


    /// <summary>
    /// The three sub-controllers are built in Start over template containers that Start forces
    /// visible; DisplayNone hides their content through their own DisplayNone or Hide calls.
    /// </summary>
    public TimelineDialogOverlayController Overlay { get; private set; }
    public ImageController ImageController { get; private set; }
    public SlideController SlideController { get; private set; }

    /// <summary>
    /// Edited directly by the slider callbacks, so changes reach the event before Apply; Cancel
    /// copies OriginalEvent back into this same object.
    /// </summary>
    GaldaNex.Event CurrentEvent;
    /// <summary>
    /// Fresh copy made on each Initialize of an event, used only as the restore source for the
    /// cancel button.
    /// </summary>
    GaldaNex.Event OriginalEvent;

    // EVENTS ////////////////////////////////////////////////////////////////////////////

    public event Action<GaldaNex.EventType> OnApplyButton;
    public event Action<GaldaNex.EventType> OnResetButton;
    public event Action<float> OnPlaySlider;
    public event Action OnLeftSideButton;
    public event Action OnRightSideButton;
    public event Action OnPlayOnBtn;
    /// <summary>
    /// Raised with the type, the current start slider value and the new duration from
    /// DurationCallback and from the silent path of NotifyDuration.
    /// </summary>
    public event Action<GaldaNex.EventType, float, float> OnEventShapeChanged;
    public event Action<float> OnPerformerFadeIn;
    public event Action<float> OnPerformerFadeOut;
    public event Action OnSetAudioLenght;
    public event Action OnSetSplineLength;
    public event Action<bool> OnCoordinateButtonClicked;
    public event Action<int> OnObjToPointBtn;
    public event Action<int> OnPointViewBtn;
    public event Action<int> OnPointToCurrentViewBtn;
    public event Action<int> OnViewToCurrentPointBtn;
    public event Action<Vector3, int> OnPointPositionValueChanged;
    public event Action<Vector3, int> OnPointRotationValueChanged;
    public event Action<string> OnUpdateVerticalAxis;
    public event Action<int> OnDateIndexSlider;
    public event Action<string> OnDateValueField;
    public event Action<string> OnTransformationDropValueChanged;
    public event Action<Vector3> OnObjectMovePositionChanged;
    public event Action<Vector3> OnObjectMoveRotationChanged;
    public event Action<Vector3> OnObjectMoveScaleChanged;
    public event Action<bool> OnObjectMoveCoordinateButtonClicked;
    public event Action<float> OnCameraFront;

    ///////////////////////////////////////////////////////////////////////////////

    public override void Dispose()
    {
        // DisplayNone uses elements found in Start, so Dispose relies on Start having completed.
        DisplayNone();

        // Dropping all subscribers means no listener is called after disposal and none is kept
        // reachable through these events.
        OnApplyButton = null;
        OnResetButton = null;
        OnPlaySlider = null;
        OnLeftSideButton = null;
        OnRightSideButton = null;
        OnPlayOnBtn = null;
        OnSetAudioLenght = null;
        OnSetSplineLength = null;
        OnCoordinateButtonClicked = null;
        OnObjToPointBtn = null;
        OnPointViewBtn = null;
        OnPointToCurrentViewBtn = null;
        OnViewToCurrentPointBtn = null;
        OnPointPositionValueChanged = null;
        OnPointRotationValueChanged = null;
        OnUpdateVerticalAxis = null;
        OnDateIndexSlider = null;
        OnDateValueField = null;
        OnTransformationDropValueChanged = null;
        OnObjectMovePositionChanged = null;
        OnObjectMoveRotationChanged = null;
        OnObjectMoveScaleChanged = null;
        OnObjectMoveCoordinateButtonClicked = null;
        OnCameraFront = null;       

        // The file browser callbacks are cleared directly because they are delegate fields on the
        // browsers, not events of this class.
        MovieFileBrowser.OnOpenFile = null;
        AudioFileBrowser.OnOpenFile = null;

        // Sub-controllers are disposed before base.Dispose so they are released while the window
        // controller still exists.
        Overlay.Dispose();
        ImageController.Dispose();
        SlideController.Dispose();
        Infostand.Dispose();

        base.Dispose();
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine; all public element properties stay null
    /// until it passes the wait.
    /// </summary>
    IEnumerator Start()
    {
        // Polls every frame until the ActionManager is started; everything after this runs in one
        // frame.
        yield return new WaitUntil(() => { return ActionManager.Instance.Started; });
        DuractionSection = Document.rootVisualElement.Q<VisualElement>(name: "duration-section");

        StartTimeSlider = Document.rootVisualElement.Q<Slider>(name: "start-time_slider");
        StartTimeSlider.RegisterValueChangedCallback(StartTimeCallback);

        DurationSlider = Document.rootVisualElement.Q<Slider>(name: "duration_slider");
        DurationSlider.RegisterValueChangedCallback(DurationCallback);

        ApplyButton = Document.rootVisualElement.Q<Button>(name: "apply_btn");
        // Apply goes through VerifyApply, which may ask for confirmation before closing.
        ApplyButton.RegisterCallback<ClickEvent>(evt => VerifyApply());

        ResetButton = Document.rootVisualElement.Q<Button>(name: "cancel_btn");
        // The event is restored before the window hides and before OnResetButton fires, so
        // listeners already see the original values.
        ResetButton.RegisterCallback<ClickEvent>(evt =>
        {
            CurrentEvent.CopyFrom(OriginalEvent);
            UIManager.HideWindow<TimelineDialogController>(this);
            OnResetButton?.Invoke(CurrentType);
        });

        PlayContainer = Document.rootVisualElement.Q<VisualElement>("play-container");
        PlayButton = PlayContainer.Q<Button>(name: "play_btn");
        // The play button is kept hidden; Initialize still sets its text.
        PlayButton.style.display = DisplayStyle.None;
        PlaySlider = PlayContainer.Q<Slider>(name: "play_slider");
        // Registered as a named method so SetPlayerSliderHighValue can detach and reattach this
        // exact callback.
        PlaySlider.RegisterValueChangedCallback(InvokeOnPlayerSlider);

        DataSection = Document.rootVisualElement.Q<VisualElement>("data-section");

        EditInFormat = Document.rootVisualElement.Q<Toggle>(name: "editInFormat-toggle");

        StartTimeButtonsContainer = Document.rootVisualElement.Q<VisualElement>(name: "start-time-buttons-container");

        LeftSideButton = StartTimeButtonsContainer.Q<Button>(name: "left-side_btn");
        LeftSideButton.RegisterCallback<ClickEvent>(evt => OnLeftSideButton?.Invoke());

        RightSideButton = StartTimeButtonsContainer.Q<Button>(name: "right-side_btn");
        RightSideButton.RegisterCallback<ClickEvent>(evt => OnRightSideButton?.Invoke());

        EventShiftButton = StartTimeButtonsContainer.Q<Button>(name: "eventShift");
        // Opens EventShiftController as a side window of this one, passing true as its initialize
        // value.
        EventShiftButton.RegisterCallback<ClickEvent>(evt => UIManager.ShowAndInitializeBySideWindow<EventShiftController, bool>(this, true, true));

        // PERFORMER -------------------------------------------------------------------
        PerformerContainer = Document.rootVisualElement.Q<VisualElement>("performer-container");

        PerformerWindow.Init(PerformerContainer);
        BasePerformer.Init(PerformerWindow);
        // The dropdown string is parsed case-insensitively; a string that names no performer type
        // is ignored. Movie types show the length button and redo the duration range with the
        // stored movie length; other types hide it and reapply the event's duration through
        // SetDuration.
        BasePerformer.Controller.OnPerformerTypeDrop += value =>
        {
            if (Enum.TryParse(value, true, out PerformerPlay.PerformerType result))
            {
                if (Performer.Play.TypeIsMovie(result))
                {
                    SetPerformerMovieLenght.style.display = DisplayStyle.Flex;
                    SetMovieLenght((float)CurrentMovieLenght);
                }
                else
                {
                    SetPerformerMovieLenght.style.display = DisplayStyle.None;
                    SetDuration(CurrentEvent.Duration); // aggiorna lo slider della durata in base al time
                }
            }
        };
        // Sets the play slider silently to one above its value and then back with notification;
        // the second write differs from the first, so a change event fires and OnPlaySlider
        // listeners refresh at the same position, e.g. 4 becomes 5 silently, then 4 is announced.
        BasePerformer.Controller.OnMovieStartTime += value =>
        {
            var old = PlaySlider.value;
            PlaySlider.SetValueWithoutNotify(old + 1);
            PlaySlider.value = old;
        };
        PerformerWindow.OnMoviePathSelectedClear();
        // A newly chosen movie file resets start time to 0 and volume to 1, turns looping off and
        // marks the movie unprepared, then SetBasePeformer loads it and takes its length.
        BasePerformer.Controller.MovieFileBrowser.OnOpenFile += value =>
        {
            BasePerformer.EditedPerformer.moviePath = value;
            BasePerformer.EditedPerformer.movieStartTime = 0;
            BasePerformer.EditedPerformer.movieVolume = 1;
            Performer.Play.videoPlayer.isLooping = false;
            BasePerformer.EditedPerformer.moviePrepared = false;

            StartCoroutine(SetBasePeformer());
        };

        PerformerFadeIn = PerformerContainer.Q<Slider>(name: "performer-fadein");
        PerformerFadeIn.RegisterValueChangedCallback(evt =>
        {
            OnPerformerFadeIn?.Invoke(evt.newValue);
        });
        PerformerFadeOut = PerformerContainer.Q<Slider>(name: "performer-fadeout");
        PerformerFadeOut.RegisterValueChangedCallback(evt =>
        {
            OnPerformerFadeOut?.Invoke(evt.newValue);
        });
        SetPerformerMovieLenght = PerformerContainer.Q<Button>(name: "performermovie-length_btn");
        // Sets the duration to the whole movie length, clamped with a message by
        // SetDurationSliderValue when it does not fit the gap, and puts the start time back to 0
        // without notification.
        SetPerformerMovieLenght.RegisterCallback<ClickEvent>(evt =>
        {
            SetDurationSliderValue((float)CurrentMovieLenght);
            PerformerWindow.MovieStartTime.SetValueWithoutNotify(0);
        });
        // Both movie start-time sliders, the performer one and the movie play one, share
        // MovieStartTimeCallback.
        PerformerWindow.MovieStartTime.RegisterValueChangedCallback(MovieStartTimeCallback);

        ////////////////////////////////////////////////////////////////////////////////

        CameraMoveContainer = Document.rootVisualElement.Q<VisualElement>(name: "camera-move-container");
        SetViewToggle = CameraMoveContainer.Q<Toggle>(name: "setView-toggle");
        InterpolationMode = CameraMoveContainer.Q<DropdownField>(name: "InterpolationMode");
        ////
        ObjectMoveContainer = Document.rootVisualElement.Q<VisualElement>(name: "object-move-container");
        TransformationDrop = ObjectMoveContainer.Q<DropdownField>(name: "operation-drop");
        TransformationDrop.RegisterValueChangedCallback(evt => { OnTransformationDropValueChanged?.Invoke(evt.newValue); });
        var ObjectMovePositionContainer = ObjectMoveContainer.Q<VisualElement>(name: "objectMove_position");
        // Only the position editor also forwards its coordinate button clicks; rotation and scale
        // editors are built with different flag values.
        ObjectMovePositionController = new VectorController(VectorController.VectorType.Vector3, ObjectMovePositionContainer);
        ObjectMovePositionController.OnVectorChanged += (x) => OnObjectMovePositionChanged?.Invoke(x);
        ObjectMovePositionController.OnCoordinateButtonClicked += (value) => OnObjectMoveCoordinateButtonClicked?.Invoke(value);
        var ObjectMoveRotationContainer = ObjectMoveContainer.Q<VisualElement>(name: "objectMove_rotation");
        ObjectMoveRotationController = new VectorController(VectorController.VectorType.Vector3, ObjectMoveRotationContainer, false, false, true);
        ObjectMoveRotationController.OnVectorChanged += (x) => OnObjectMoveRotationChanged?.Invoke(x);
        var ObjectMoveScaleContainer = ObjectMoveContainer.Q<VisualElement>(name: "objectMove_scale");
        ObjectMoveScaleController = new VectorController(VectorController.VectorType.Vector3, ObjectMoveScaleContainer, false, true);
        ObjectMoveScaleController.OnVectorChanged += (x) => OnObjectMoveScaleChanged?.Invoke(x);
        ////
        CameraFrontToggle = ObjectMoveContainer.Q<Toggle>(name: "camera-front");
        // Turning the toggle on shows the distance slider and sets it, with notification, to the
        // current distance from the event's object to the main camera, capped at the slider
        // maximum, e.g. 12 with a maximum of 10 gives 10; turning it off only hides the slider.
        CameraFrontToggle.RegisterValueChangedCallback(evt =>
        {
            if (evt.newValue)
            {
                var distance = Vector3.Distance(CurrentEvent.Object3d.transform.position, Camera.main.transform.position);
                CameraFrontSlider.style.display = DisplayStyle.Flex;
                CameraFrontSlider.value = Mathf.Min(distance, CameraFrontSlider.highValue);
            }
            else
            {
                CameraFrontSlider.style.display = DisplayStyle.None;
            }
        });
        // Found after the toggle callback is registered; the callback runs only on later clicks,
        // when this field is set.
        CameraFrontSlider = ObjectMoveContainer.Q<Slider>(name: "camera-distance");
        CameraFrontSlider.RegisterValueChangedCallback(evt =>
        {
            OnCameraFront?.Invoke(evt.newValue);
        });

        ////////////////////////////////////////////////////////////////////////////////

        CarouselSetContainer = Document.rootVisualElement.Q<VisualElement>(name: "carousel-set-container");

        // The carousel controls get no callbacks here; their values are read through the public
        // properties.
        CarouselSetItemDrop = Document.rootVisualElement.Q<DropdownField>(name: "carousel-set-item-drop");

        CarouselScrollContainer = Document.rootVisualElement.Q<VisualElement>(name: "carousel-scroll-container");
        ScrollLeftToggle = Document.rootVisualElement.Q<Toggle>(name: "scroll-left-toggle");
        StepToScrollSlider = Document.rootVisualElement.Q<SliderInt>(name: "step-to-scroll-sliderInt");

        CarouselScrollToContainer = Document.rootVisualElement.Q<VisualElement>(name: "carousel-scrollto-container");
        ScrollToItemDrop = Document.rootVisualElement.Q<DropdownField>(name: "scroll-to-item-drop");

        ////////////////////////////////////////////////////////////////////////////////

        // SPLINE -------------------------------------------------------------------

        SplineContainer = Document.rootVisualElement.Q<VisualElement>("spline-container");
        SetSplineLength = SplineContainer.Q<Button>(name: "spline-length_btn");
        SetSplineLength.RegisterCallback<ClickEvent>(evt => OnSetSplineLength?.Invoke());
        PointContainer = Document.rootVisualElement.Q<VisualElement>("point-container");
        PointButtonsContainer = PointContainer.Q<VisualElement>(name: "point-buttons-container");
        PointLabel = PointButtonsContainer.Q<Label>(name: "point-label");
        ObjToPointBtn = PointButtonsContainer.Q<Button>(name: "obj-to-point_btn");
        // Each point button forwards the index of the point last given to Initialize.
        ObjToPointBtn.RegisterCallback<ClickEvent>(evt => OnObjToPointBtn?.Invoke(currentPoint.index));
        PointViewBtn = PointButtonsContainer.Q<Button>(name: "point-view_btn");
        PointViewBtn.RegisterCallback<ClickEvent>(evt => OnPointViewBtn?.Invoke(currentPoint.index));
        PointToCurrentViewBtn = PointButtonsContainer.Q<Button>(name: "set-point-current-view_btn");
        PointToCurrentViewBtn.RegisterCallback<ClickEvent>(evt => OnPointToCurrentViewBtn?.Invoke(currentPoint.index));
        ViewToCurrentPointBtn = PointButtonsContainer.Q<Button>(name: "set-view-to-current-point_btn");
        ViewToCurrentPointBtn.RegisterCallback<ClickEvent>(evt => OnViewToCurrentPointBtn?.Invoke(currentPoint.index));

        PointPosition = PointContainer.Q<VisualElement>(name: "point-position");
        PointRotation = PointContainer.Q<VisualElement>(name: "point-rotation");
        PointPositionController = new VectorController(VectorController.VectorType.Vector3, PointPosition);
        PointPositionController.OnCoordinateButtonClicked += value => OnCoordinateButtonClicked?.Invoke(value);
        // Position and rotation edits are sent with the current point index so listeners can
        // update the right point.
        PointPositionController.OnVectorChanged += (x) => OnPointPositionValueChanged?.Invoke(x, currentPoint.index);
        PointRotationController = new VectorController(VectorController.VectorType.Vector3, PointRotation, false, false, true);
        PointRotationController.OnVectorChanged += (x) => OnPointRotationValueChanged?.Invoke(x, currentPoint.index);
        PointRotationController.Accuracy = 1;

        ////////////////////////////////////////////////////////////////////////////////

        CustomFXContainer = Document.rootVisualElement.Q<VisualElement>(name: "customfx-container");
        CustomFXIsMeshContainer = Document.rootVisualElement.Q<VisualElement>(name: "component-isMesh-container");
        CustomFXIsNotMeshContainer = Document.rootVisualElement.Q<VisualElement>(name: "component-isNotMesh-container");
        MeshRendererToggle = Document.rootVisualElement.Q<Toggle>(name: "mesh-renderer_toggle");
        MeshRendererToggle.RegisterValueChangedCallback(evt => ShowCustomFx());
        SelectEffectDrop = Document.rootVisualElement.Q<DropdownField>(name: "select-effect-drop");
        ComponentField = Document.rootVisualElement.Q<TextField>(name: "component-field");
        // Typing meshrenderer in any case ticks the toggle silently and calls ShowCustomFx, which
        // rewrites the component to MeshRenderer and the field to Material; typing other text
        // leaves the toggle as it is.
        ComponentField.RegisterValueChangedCallback(evt =>
        {
            if (evt.newValue.ToLower() == "meshrenderer")
            {
                MeshRendererToggle.SetValueWithoutNotify(true);
                ShowCustomFx();
            }
        });
        CustomFXField = Document.rootVisualElement.Q<TextField>(name: "field-field");
        ValueField = Document.rootVisualElement.Q<TextField>(name: "value-field");

        ////////////////////////////////////////////////////////////////////////////////

        AudioPlayContainer = Document.rootVisualElement.Q<VisualElement>(name: "audio-play-container");
        var AudioPathContainer = AudioPlayContainer.Q<VisualElement>(name: "audio-path-container");
        // The browser gets a dialog title, a filter name and the allowed audio extensions from
        // Constants.
        AudioFileBrowser = new FileBrowser_UI(AudioPathContainer, "Choose an audio", "Audio files", Constants.AudioExt);
        SetAudioLenghtBtn = AudioPlayContainer.Q<Button>(name: "audio-length_btn");
        SetAudioLenghtBtn.RegisterCallback<ClickEvent>(evt => OnSetAudioLenght?.Invoke());

        ////////////////////////////////////////////////////////////////////////////////

        MoviePlayContainer = Document.rootVisualElement.Q<VisualElement>(name: "movie-play-container");
        var MovieContainer = MoviePlayContainer.Q<VisualElement>(name: "movie-container");
        var MoviePathContainer = MovieContainer.Q<VisualElement>(name: "movie-path-container");
        MovieFileBrowser = new FileBrowser_UI(MoviePathContainer, "Choose a movie", "Movie files", Constants.VideoExt);
        MovieStartTime = MovieContainer.Q<Slider>(name: "movie-start-time");
        MovieStartTime.RegisterValueChangedCallback(MovieStartTimeCallback);

        PlayOnBtn = MoviePlayContainer.Q<Button>(name: "play-on_btn");
        PlayOnBtn.RegisterCallback<ClickEvent>(evt => OnPlayOnBtn?.Invoke());

        SetMovieLenghtBtn = MoviePlayContainer.Q<Button>(name: "movie-length_btn");
        // Same as the performer length button: the duration becomes the movie length and the start
        // time goes back to 0 silently.
        SetMovieLenghtBtn.RegisterCallback<ClickEvent>(evt =>
        {
            SetDurationSliderValue((float)CurrentMovieLenght);
            MovieStartTime.SetValueWithoutNotify(0);
        });

        var moviecontroller = Document.rootVisualElement.Q<TemplateContainer>("MovieDocument");
        MovieController = new MovieController(moviecontroller);

        ////////////////////////////////////////////////////////////////////////////////

        ChartSwitchContainer = Document.rootVisualElement.Q<VisualElement>(name: "chart-switch-container");
        EffectOutDrop = Document.rootVisualElement.Q<DropdownField>(name: "effect-out_drop");
        // Changing either effect refreshes which sliding sliders are visible.
        EffectOutDrop.RegisterValueChangedCallback(evt => ShowSlidingSliders());
        EffectInDrop = Document.rootVisualElement.Q<DropdownField>(name: "effect-in_drop");
        EffectInDrop.RegisterValueChangedCallback(evt => ShowSlidingSliders());
        FadeInTimeSlider = Document.rootVisualElement.Q<Slider>(name: "fade-in-time_slider");
        FadeOutTimeSlider = Document.rootVisualElement.Q<Slider>(name: "fade-out-time_slider");
        EffectOutSlidingSlider = Document.rootVisualElement.Q<Slider>(name: "effect-out-sliding_slider");
        // Both sliding sliders are limited to 30.
        EffectOutSlidingSlider.highValue = 30f;
        EffectInSlidingSlider = Document.rootVisualElement.Q<Slider>(name: "effect-in-sliding_slider");
        EffectInSlidingSlider.highValue = 30f;

        ChartIndexContainer = Document.rootVisualElement.Q<VisualElement>(name: "chart-Index-container");
        UpdateVerticalAxisDrop = ChartIndexContainer.Q<DropdownField>(name: "update-vertical-axis_drop");
        UpdateVerticalAxisDrop.RegisterValueChangedCallback(evt => OnUpdateVerticalAxis?.Invoke(evt.newValue));
        DateIndexSlider = ChartIndexContainer.Q<SliderInt>(name: "chart-index_slider");
        DateIndexSlider.RegisterValueChangedCallback(evt => OnDateIndexSlider?.Invoke(evt.newValue));
        DateValueField = ChartIndexContainer.Q<TextField>(name: "date-value_field");
        DateValueField.RegisterValueChangedCallback(evt => OnDateValueField?.Invoke(evt.newValue));

        ChartAnimationContainer = Document.rootVisualElement.Q<VisualElement>(name: "chart-animation-container");
        ChartAnimationContentContainer = Document.rootVisualElement.Q<VisualElement>(name: "chart-animation-content-container");

        ChartAnimationInfostandContainer = Document.rootVisualElement.Q<VisualElement>(name: "infostand-score-animation-container");
        ScoreContainer = ChartAnimationInfostandContainer.Q<VisualElement>(name: "score-container");
        PieModeDrop = Document.rootVisualElement.Q<DropdownField>(name: "pie-mode_drop");
        // Changing a mode refreshes the label-time sliders for the current event's cluster; with
        // no event the null cluster makes ShowLabelTime return at once.
        PieModeDrop.RegisterValueChangedCallback(evt => ShowLabelTime(CurrentEvent?.GetCluster()));
        BarModeDrop = Document.rootVisualElement.Q<DropdownField>(name: "bar-mode_drop");
        BarModeDrop.RegisterValueChangedCallback(evt => ShowLabelTime(CurrentEvent?.GetCluster()));
        LabelInTimeSlider = Document.rootVisualElement.Q<Slider>(name: "label-in-time_slider");
        LabelOutTimeSlider = Document.rootVisualElement.Q<Slider>(name: "label-out-time_slider");
        // The defaults below are written silently, so no mode callback runs during Start.
        Infostand.Init(Document.rootVisualElement);
        LabelInTimeSlider.SetValueWithoutNotify(1);
        LabelOutTimeSlider.SetValueWithoutNotify(1);
        PieModeDrop.SetValueWithoutNotify("AngleSpan");
        BarModeDrop.SetValueWithoutNotify(nameof(IVE_Bar_Manager.AnimationMode.Simple));

        ChartShowLabelContainer = Document.rootVisualElement.Q<VisualElement>(name: "chart-show-label-container");
        ShowLabelToggle = Document.rootVisualElement.Q<Toggle>(name: "show-label_check");

        var overlayController = Document.rootVisualElement.Q<TemplateContainer>("TimelineDialogOverlayDocument");
        // The three template containers are made visible once here; hiding their content is left
        // to each sub-controller.
        overlayController.style.display = DisplayStyle.Flex;
        Overlay = new TimelineDialogOverlayController(overlayController);

        var imageController = Document.rootVisualElement.Q<TemplateContainer>("ImageDocument");
        imageController.style.display = DisplayStyle.Flex;
        ImageController = new ImageController(imageController, Name);

        var slideController = Document.rootVisualElement.Q<TemplateContainer>("SlideDocument");
        slideController.style.display = DisplayStyle.Flex;
        SlideController = new SlideController(slideController, fileBrowser, Name);

        UIManager.OnUpdateSortLevel += UIManager_OnUpdateSortLevel;

        // While this window is shown the timeline window is disabled, and it is enabled again when
        // this window hides.
        WindowController.CloseWindowController.OnShowWindow += () => UIManager.GetWindowController<TimelineController>().SetEnabled(false);
        WindowController.CloseWindowController.OnHideWindow += () => UIManager.GetWindowController<TimelineController>().SetEnabled(true);

        // base.Start runs last, once every element and sub-controller exists.
        base.Start();
    }

    // L'INIZIALIZZATORE CREA I CAMPI CORRETTI PER L EVENTO ///////////////////////////////////////////////

    public override void Initialize((GaldaNex.EventType type, System.Object data) dialog)
    {
        // Everything is hidden first so that only the sections of the new type become visible.
        DisplayNone();
        // Cleared so a movie length from the previous dialog cannot cap the new event's duration.
        CurrentMovieLenght = 0;
        // Any payload that is not an Event gives null here.
        CurrentEvent = dialog.data as GaldaNex.Event;
        // A spline point is no event: only what reads the event is skipped for it.
        if (CurrentEvent == null && !(dialog.data is SplineAction.Point)) { return; }
        if (CurrentEvent != null)
        {
            // The snapshot is taken before any slider range code writes to the event, so Cancel
            // can restore the values it had on opening.
            OriginalEvent = new GaldaNex.Event();
            OriginalEvent.CopyFrom(CurrentEvent);

            // The neighbour gap must be stored before GetEventsTime, since both slider ranges read
            // these two fields.
            var space = GetEventSpace();
            PreviuosEventEndTime = space.previous;
            NextEventStartTime = space.next;
            GetEventsTime(setStartTimeSlider: true);

            PlayButton.text = "Play";
            CurrentEvent.Duration = CurrentEvent.EndTime - CurrentEvent.StartTime; // da ripristinare perche' potrebbe venire fatta una StartTimeShifr sulla durata e non trasferita all'EndTime

            CurrentPerformer = null; // riattiva i player disattivati
            PlaySlider.SetValueWithoutNotify(0); // resetta il movie alla partenza
            // In format mode the play range is the larger of the event duration and the format
            // group duration, e.g. 5 and 8 give 8.
            var highValue = IsFormat ? Mathf.Max(CurrentEvent.Duration, CurrentEvent.Format.GroupDuration()) : CurrentEvent.Duration;

            // With a zero duration the play slider is left untouched and its container stays
            // hidden from DisplayNone.
            if (highValue > 0)
            {
                // altrimenti genera un errore dovuto al annulla dell'apply e quindi della durata dell evento
                StartCoroutine(SetPlayerSliderHighValue(highValue));
            }
            ShowEditInFormat();
        }

        // The data section is shown by default and hidden again by the types that have no data
        // fields.
        DataSection.style.display = DisplayStyle.Flex;

        CurrentType = dialog.type;
        // Each case picks ShowStart, which resets the duration slider to 0 without notification,
        // or ShowStartDuration, which keeps it and shows it; then it shows its own container and
        // fills it from the event's Component, Field and Value strings.
        switch (dialog.type)
        {
            case GaldaNex.EventType.ObjectShow:
            case GaldaNex.EventType.ObjectHide:
            case GaldaNex.EventType.ObjectReset:
            case GaldaNex.EventType.ObjectResetState:
            case GaldaNex.EventType.AnimationStop:
            case GaldaNex.EventType.AnimationReset:
            case GaldaNex.EventType.SceneSet:
            case GaldaNex.EventType.ViewSet:
            case GaldaNex.EventType.ChartSet:
            case GaldaNex.EventType.SlideUnset:
                {
                    // These types only have a start time, so the duration slider is reset and the
                    // data section hidden.
                    ShowStart();
                    DataSection.style.display = DisplayStyle.None;
                    break;
                }
            case GaldaNex.EventType.CarouselDetach:
            case GaldaNex.EventType.CarouselAttach:
            case GaldaNex.EventType.AnimationPlay:
            case GaldaNex.EventType.AnimationPlayBack:
                {
                    ShowStartDuration();
                    DataSection.style.display = DisplayStyle.None;
                    break;
                }
            // In format mode the Overlay event shows no timing controls at all.
            case GaldaNex.EventType.Overlay:
                {
                    if (!IsFormat)
                    {
                        ShowStartDuration();
                    }
                    DataSection.style.display = DisplayStyle.None;
                    if (dialog.data is GaldaNex.Event OverlayEvent) { Overlay.Initialize(OverlayEvent, IsFormat); }
                    break;
                }
            case GaldaNex.EventType.ImageApply:
                {
                    ShowStartDuration();
                    if (dialog.data is GaldaNex.Event ImageEvent)
                    {
                        ImageController.Initialize(ImageEvent.Image);
                        // The path field is shown only when the image does not come from a 3D
                        // object.
                        ImageController.DisplayPath(!ImageEvent.Image.ImageFrom3dObject);
                    }
                    break;
                }
            case GaldaNex.EventType.SlideSet:
            case GaldaNex.EventType.GoToPage:
                {
                    ShowStart();
                    if (dialog.data is GaldaNex.Event SlideEvent)
                    {
                        SlideController.Initialize(SlideEvent, IsFormat);
                        BookSlideFormat();
                    }
                    break;
                }
            case GaldaNex.EventType.PlayPages:
                {
                    ShowStartDuration();
                    if (dialog.data is GaldaNex.Event ev)
                    {
                        SlideController.Initialize(ev, IsFormat);
                        BookSlideFormat();
                    }
                    break;
                }
            case GaldaNex.EventType.NextPage:
            case GaldaNex.EventType.PreviousPage:
                {
                    ShowStartDuration();
                    // The slide controller is loaded only in format mode on a Book track;
                    // BookSlideFormat then applies the format rules in any case.
                    if (IsFormat && CurrentEvent.Track.Type == GaldaNex.TrackType.Book)
                    {
                        SlideController.Initialize(CurrentEvent, IsFormat);
                    }
                    BookSlideFormat();
                    break;
                }
            case GaldaNex.EventType.Spline:
                {
                    SplineContainer.style.display = DisplayStyle.Flex;
                    // A point payload edits one spline point; an Event payload edits the whole
                    // spline and hides the point container.
                    if (dialog.data is SplineAction.Point point)
                    {
                        // Only the last point shows a start time, set to the spline length without
                        // resetting the duration; for other points the start slider is set to 0
                        // but stays hidden.
                        if (point.isLastPoint)
                        {
                            ShowStart(setDuration: false);
                            SetStartTime(point.splineLength);
                        }
                        else
                        {
                            SetStartTime(0);
                        }

                        currentPoint = point;
                        StartTimeButtonsContainer.style.display = DisplayStyle.None;
                        SetSplineLength.style.display = DisplayStyle.None;
                        // Point indexes are zero-based, so the label counts from 1.
                        PointLabel.text = $"Point n. {point.index + 1}";

                        // Circle paths hide the view buttons and both vector editors; other paths
                        // load the point's position and rotation, and the rotation editor is shown
                        // only when lookAtMode is 0.
                        if (point.pathType == GaldaNex.SplinePath.Circle)
                        {
                            PointToCurrentViewBtn.style.display = DisplayStyle.None;
                            ViewToCurrentPointBtn.style.display = DisplayStyle.None;
                            PointPosition.style.display = DisplayStyle.None;
                            PointRotation.style.display = DisplayStyle.None;
                        }
                        else
                        {
                            PointPositionController.SetValue(point.place.pos);
                            PointRotationController.SetValue(point.place.rot);
                            PointToCurrentViewBtn.style.display = DisplayStyle.Flex;
                            ViewToCurrentPointBtn.style.display = DisplayStyle.Flex;
                            PointPosition.style.display = DisplayStyle.Flex;
                            PointRotation.style.display = point.lookAtMode == 0 ? DisplayStyle.Flex : DisplayStyle.None;
                        }
                    }
                    else
                    {
                        ShowStartDuration();
                        PointContainer.style.display = DisplayStyle.None;
                    }

                    break;
                }
            case GaldaNex.EventType.CameraMove:
                {
                    ShowStartDuration();
                    CameraMoveContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event cameraEvent)
                    {
                        var interpolation = CameraMovement.MovementInterpolation.Linear;
                        // The interpolation name in Field is parsed case-insensitively and the
                        // parsed value is shown in the dropdown.
                        Enum.TryParse(cameraEvent.Field, true, out interpolation);
                        InterpolationMode.SetValueWithoutNotify(interpolation.ToString());

                        GaldaNex.View v = null;

                        // The event's view is looked up by id in the current scene; when the event
                        // has none or the scene lacks it, the toggle is forced off and disabled,
                        // otherwise it shows Value converted to bool.
                        if (cameraEvent.View != null)
                        {
                            v = IVE_Main.manager.GetCurrentScene().viewList.Find(x => x.id == cameraEvent.View.id);
                        }

                        if (v == null)
                        {
                            SetViewToggle.SetValueWithoutNotify(false);
                            SetViewToggle.SetEnabled(false);
                        }
                        else
                        {
                            SetViewToggle.SetEnabled(true);
                            SetViewToggle.SetValueWithoutNotify(SettingManager.ConvertToBool(cameraEvent.Value));
                        }
                    }
                    break;
                }
            case GaldaNex.EventType.MoviePlay:
                {
                    ShowStartDuration();
                    MoviePlayContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event moviePlay)
                    {
                        // Movie loading waits for the player to prepare, so the movie section is
                        // filled a few frames later by PrepareMovie.
                        StartCoroutine(PrepareMovie(moviePlay));
                    }
                    break;
                }
            case GaldaNex.EventType.Performer:
                {
                    ShowStartDuration();
                    PerformerContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event performerEvent)
                    {
                        // EditedPerformer and CurrentPerformer are two copies of the event's
                        // performer settings: the first is changed by the editor, the second is
                        // what Hide applies.
                        BasePerformer.EditedPerformer.CopyFrom(performerEvent.Performer);

                        CurrentPerformer = new GaldaNex.PerformerSettings();
                        CurrentPerformer.CopyFrom(performerEvent.Performer);

                        if (performerEvent.Performer.TypeIsLiveCamera)
                        {
                            Performer.Play.SetLiveCamera(performerEvent.Performer.camera, performerEvent.Performer.flip);
                        }

                        // BasePerformer is initialized again after EditedPerformer has been filled
                        // from the event.
                        BasePerformer.Init(PerformerWindow);

                        SetPerformer(performerEvent);

                        // In format mode the start time, start buttons, fades and performer fields
                        // are all hidden.
                        if (IsFormat)
                        {
                            StartTimeSlider.style.display = DisplayStyle.None;
                            StartTimeButtonsContainer.style.display = DisplayStyle.None;
                            PerformerFadeIn.style.display = DisplayStyle.None;
                            PerformerFadeOut.style.display = DisplayStyle.None;
                            PerformerWindow.ShowFields(DisplayStyle.None);
                        }
                        else
                        {
                            PerformerFadeIn.style.display = DisplayStyle.Flex;
                            PerformerFadeOut.style.display = DisplayStyle.Flex;
                            PerformerWindow.ShowFields(DisplayStyle.Flex);
                        }
                    }
                    break;
                }
            case GaldaNex.EventType.CarouselScroll:
                {
                    ShowStartDuration();
                    CarouselScrollContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event CarouselEvent)
                    {
                        // Field holds the direction, compared case-insensitively with left; Value
                        // holds the number of steps.
                        ScrollLeftToggle.SetValueWithoutNotify(CarouselEvent.Field.ToLower() == "left");
                        StepToScrollSlider.SetValueWithoutNotify(SettingManager.ConvertToInt(CarouselEvent.Value));
                    }
                    break;
                }
            case GaldaNex.EventType.CarouselScrollTo:
                {
                    ShowStartDuration();
                    CarouselScrollToContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event ScrollEvent)
                    {
                        // ScrollTo and Set share this container and dropdown; ScrollTo removes the
                        // None choice from the shared list and Set adds it back, so the list
                        // depends on the last type shown.
                        ScrollToItemDrop.label = "Scroll To Item";

                        var index = ScrollToItemDrop.choices.FindIndex(x => x == "None");
                        if (index >= 0) { ScrollToItemDrop.choices.RemoveAt(index); }

                        ScrollToItemDrop.SetValueWithoutNotify(ScrollEvent.Value);
                        // A stored value that is not among the choices gives index -1, so the
                        // first choice is selected instead.
                        if (ScrollToItemDrop.index < 0)
                        {
                            ScrollToItemDrop.index = 0;
                        }
                    }
                    break;
                }
            case GaldaNex.EventType.CarouselSet:
                {
                    ShowStart();
                    CarouselScrollToContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event SetEvent)
                    {
                        ScrollToItemDrop.label = "Set To Item";

                        if (ScrollToItemDrop.choices.FindIndex(x => x == "None") < 0) { ScrollToItemDrop.choices.Add("None"); }

                        // An empty Value selects None.
                        if (SetEvent.Value.Length > 0)
                        {
                            ScrollToItemDrop.SetValueWithoutNotify(SetEvent.Value);
                        }
                        else
                        {
                            ScrollToItemDrop.SetValueWithoutNotify("None");
                        }
                    }
                    break;
                }
            case GaldaNex.EventType.ChartAnimation:
                {
                    ShowStartDuration();
                    ChartAnimationContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event ChartEvent)
                    {
                        Infostand.SetValues(ChartEvent.StandParameters.Format);
                        // Component is fed to both mode dropdowns; each falls back to its first
                        // choice when the string is not one of its choices.
                        PieModeDrop.SetValueWithoutNotify(ChartEvent.Component);
                        if (PieModeDrop.index < 0)
                            PieModeDrop.index = 0;
                        BarModeDrop.SetValueWithoutNotify(ChartEvent.Component);
                        if (BarModeDrop.index < 0)
                            BarModeDrop.index = 0;
                        // Field is parsed as a float vector: element 0 is the label-in time and
                        // element 1, when present, the label-out time.
                        var data = (float[])Engine.setting.getValFromString("Vector", ChartEvent.Field);
                        LabelInTimeSlider.SetValueWithoutNotify(data[0]);
                        if (data.Length > 1)
                            LabelOutTimeSlider.SetValueWithoutNotify(data[1]);

                        // The previous stand fields are removed from the container before the list
                        // is cleared, so fields never pile up across openings.
                        foreach (var textField in Score)
                        {
                            ScoreContainer.Remove(textField);
                        }
                        Score.Clear();
                        var cluster = ChartEvent.GetCluster();
                        if (cluster != null)
                        {
                            ShowLabelTime(cluster);

                            // One field per stand, labelled with the stand name; it is prefilled
                            // only when a stored value exists at that index, e.g. 3 stands and 2
                            // values leave the third field empty.
                            for (int i = 0; i < cluster.Stands.Count; i++)
                            {
                                var textField = new TextField(cluster.Stands[i].name);
                                if (ChartEvent.StandParameters.Values.Count > i)
                                {
                                    textField.SetValueWithoutNotify(ChartEvent.StandParameters.Values[i].ToString());
                                }
                                ScoreContainer.Add(textField);
                                Score.Add(textField);
                            }
                        }
                    }
                    break;
                }
            case GaldaNex.EventType.ChartIndex:
                {
                    ShowStart();
                    ChartIndexContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event ChartIndexEvent)
                    {
                        UpdateVerticalAxisDrop.SetValueWithoutNotify(ChartIndexEvent.Field);
                        if (UpdateVerticalAxisDrop.index < 0)
                        {
                            UpdateVerticalAxisDrop.index = 0;
                        }

                        var chart = ChartIndexEvent.GetChartManager();
                        // The index slider goes up to the chart's last date index; the text field
                        // shows the chart's current date.
                        DateIndexSlider.highValue = chart.MaxDateIndex;
                        DateIndexSlider.SetValueWithoutNotify(SettingManager.ConvertToInt(ChartIndexEvent.Value));
                        DateValueField.SetValueWithoutNotify(chart.GetCurrentDate());
                    }
                    break;
                }
            case GaldaNex.EventType.ChartShowLabel:
                {
                    ShowStart();
                    ChartShowLabelContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event ChartShowLabelEvent)
                    {
                        ShowLabelToggle.SetValueWithoutNotify(SettingManager.ConvertToBool(ChartShowLabelEvent.Value));
                    }
                    break;
                }
            case GaldaNex.EventType.ChartSwitch:
                {
                    ShowStart();
                    ChartSwitchContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event ChartSwitchEvent)
                    {
                        // Component, Field and Value each hold two entries, in then out: effect
                        // names, fade times and sliding amounts; the out entry is applied only
                        // when present.
                        var strings = (string[])Engine.setting.getValFromString("VectorString", ChartSwitchEvent.Component);
                        var floats = (float[])Engine.setting.getValFromString("Vector", ChartSwitchEvent.Field);
                        var slidings = (float[])Engine.setting.getValFromString("Vector", ChartSwitchEvent.Value);
                        EffectInDrop.SetValueWithoutNotify(strings[0]);
                        if (EffectInDrop.index < 0)
                        {
                            EffectInDrop.index = 0;
                        }
                        if (strings.Length > 1)
                        {
                            EffectOutDrop.SetValueWithoutNotify(strings[1]);
                            if (EffectOutDrop.index < 0)
                            {
                                EffectOutDrop.index = 0;
                            }
                        }
                        FadeInTimeSlider.SetValueWithoutNotify(floats[0]);
                        if (floats.Length > 1)
                        {
                            FadeOutTimeSlider.SetValueWithoutNotify(floats[1]);
                        }
                        EffectInSlidingSlider.SetValueWithoutNotify(slidings[0]);
                        if (slidings.Length > 1)
                        {
                            EffectOutSlidingSlider.SetValueWithoutNotify(slidings[1]);
                        }
                        // Values were written silently, so the sliding slider visibility is
                        // refreshed by hand.
                        ShowSlidingSliders();
                    }
                    break;
                }

            case GaldaNex.EventType.CustomFX:
                {
                    ShowStartDuration();
                    CustomFXContainer.style.display = DisplayStyle.Flex;
                    if (dialog.data is GaldaNex.Event customEvent)
                    {
                        ComponentField.SetValueWithoutNotify(customEvent.Component);
                        CustomFXField.SetValueWithoutNotify(customEvent.Field);
                        ValueField.SetValueWithoutNotify(customEvent.Value);
                        // Value is written both to the free text field and to the effect dropdown,
                        // which falls back to its first choice when Value is not listed.
                        SelectEffectDrop.SetValueWithoutNotify(customEvent.Value);
                        if (SelectEffectDrop.index < 0)
                        {
                            SelectEffectDrop.index = 0;
                        }
                        bool isMesh = ComponentField.value.ToLower() == "meshrenderer";

                        // The toggle is set silently and ShowCustomFx is called directly, so the
                        // containers match the stored component.
                        MeshRendererToggle.SetValueWithoutNotify(isMesh);

                        ShowCustomFx();
                    }
                    break;
                }
            case GaldaNex.EventType.AudioPlay:
                {
                    ShowStartDuration();
                    if (dialog.data is GaldaNex.Event audioPlay)
                    {
                        // The file browser starts at the path of the track's audio item.
                        AudioFileBrowser.Initialize(IVE_Main.IVE_Loader.GetPath(audioPlay.Track.Item));
                        AudioPlayContainer.style.display = DisplayStyle.Flex;

                        if (IsFormat)
                        {
                            StartTimeSlider.style.display = DisplayStyle.None;
                            StartTimeButtonsContainer.style.display = DisplayStyle.None;
                        }
                    }
                    break;
                }
            case GaldaNex.EventType.ObjectMove:
                {
                    ShowStartDuration();
                    ObjectMoveContainer.style.display = DisplayStyle.Flex;
                    // Each opening starts with camera front off and a hidden distance slider at 3.
                    CameraFrontToggle.SetValueWithoutNotify(false);
                    CameraFrontSlider.SetValueWithoutNotify(3);
                    CameraFrontSlider.style.display = DisplayStyle.None;
                    if (dialog.data is GaldaNex.Event objectMoveEvent)
                    {
                        ObjectMovePositionController.ResetGlobalCoordinate();
                        // The transformation mode is set before SetObjectMove, which reads it to
                        // pick the default scale.
                        TransformationDrop.SetValueWithoutNotify(objectMoveEvent.Field);
                        if (TransformationDrop.index < 0) { TransformationDrop.index = 0; }
                        SetObjectMove(objectMoveEvent.Value);
                    }
                    break;
                }
        }

        var title = "";
        // A spline point has no event, so its title is built from the type alone; every other
        // branch reads CurrentEvent.
        if (CurrentType == GaldaNex.EventType.Spline)
        {
            title = $"{CurrentType} Point";
        }
        else if (CurrentType == GaldaNex.EventType.AudioPlay)
        {
            title = CurrentEvent.TrackItem;
        }
        else
        {
            // Image tracks show only the file name of their item; event indexes are shown counting
            // from 1.
            if (CurrentEvent.Track.Type == GaldaNex.TrackType.Image)
            {
                title = $"Track: {CurrentEvent.Track.Type} - {Path.GetFileName(CurrentEvent.Track.Item)}" +
                         $"{Environment.NewLine}Event: {CurrentEvent.Type} - {CurrentEvent.EventIndex + 1}";
            }
            else
            {
                title = $"Track: {CurrentEvent.Track.Type} - {CurrentEvent.Track.Item}" +
                    $"{Environment.NewLine}Event: {CurrentEvent.Type} - {CurrentEvent.EventIndex + 1}";
            }
        }
        WindowController.SetTitleWindow(title);
    }

    //// CALLBACK SLIDER RANGE ////////////////////////////////////////////////////////////////////////////

    void StartTimeCallback(ChangeEvent<float> evt) // StartTime slider
    {
        //controlla che l evento non si sovrapponga con quello successivo
        if (evt.newValue + DurationSlider.value > NextEventStartTime)
        {
            StartTimeSlider.SetValueWithoutNotify(NextEventStartTime - DurationSlider.value);
        }

        GetEventsTime(setStartTimeSlider: false);
        // The start is read back from the slider so the clamped value is stored, not the value in
        // the change event.
        CurrentEvent.StartTime = StartTimeSlider.value;
    }

    /// <summary>
    /// Runs only for notified duration changes; NotifyDuration's silent path repeats the first four
    /// steps without the movie and page rules below.
    /// </summary>
    void DurationCallback(ChangeEvent<float> evt) // Duration slider
    {
        OnEventShapeChanged?.Invoke(CurrentType, StartTimeSlider.value, evt.newValue);
        CurrentEvent.Duration = evt.newValue;
        CurrentEvent.EndTime = StartTimeSlider.value + evt.newValue;
        StartCoroutine(SetPlayerSliderHighValue(evt.newValue));
        if (CurrentEvent.Type == GaldaNex.EventType.MoviePlay)
        {
            // The movie start is pulled back so the movie does not run past its end, e.g. length
            // 30 and duration 20 turn a start of 15 into 10.
            if (evt.newValue + MovieStartTime.value > CurrentMovieLenght)
            {
                MovieStartTime.SetValueWithoutNotify((float)CurrentMovieLenght - evt.newValue);
            }
        }
        else if (CurrentEvent.Type == GaldaNex.EventType.Performer)
        {
            if (evt.newValue + PerformerWindow.MovieStartTime.value > CurrentMovieLenght)
            {
                PerformerWindow.MovieStartTime.SetValueWithoutNotify((float)CurrentMovieLenght - evt.newValue);
            }
        }
        else if (CurrentEvent.Type == GaldaNex.EventType.PlayPages)
        {
            // adatta le pagine al tempo o viceversa
            SlideController.SetTimeHighValue(DurationSlider.value);
        }
    }
    /// <summary>
    /// With mode true the value is set with notification and DurationCallback does all the work;
    /// otherwise the slider is set silently and the event, the shape listeners and the play range
    /// are updated here.
    /// </summary>
    void NotifyDuration(float value, bool mode = false)
    {
        if (mode)
        {
            DurationSlider.value = value;
            return;
        }
        else
        {
            DurationSlider.SetValueWithoutNotify(value);
        }

        OnEventShapeChanged?.Invoke(CurrentType, StartTimeSlider.value, value);
        CurrentEvent.Duration = value;
        CurrentEvent.EndTime = StartTimeSlider.value + value;
        StartCoroutine(SetPlayerSliderHighValue(value));
    }

    //// SET SLIDERS /////////////////////////////////////////////////////////////////////////////

    public void SetDuration(float value = 0) // richiamato da performercontroller
    {
        SetSlider(DurationSlider, value);
    }
    public void SetStartTime(float value)
    {
        // lowValue is reset so a range from SetStartTimeSliderRange cannot block the new value.
        StartTimeSlider.lowValue = 0;
        SetSlider(StartTimeSlider, value);
    }
    /// <summary>
    /// Negative values are ignored. 0 sets the value to 0 and the range to 60; otherwise the range
    /// becomes the next multiple of 60 at or above the value and the value is rounded to two
    /// decimals, e.g. 75.456 gives range 120 and value 75.46. The range is set before the value so
    /// a value above the old maximum fits.
    /// </summary>
    public void SetSlider(Slider slider, float value)
    {
        if (value < 0) { return; }
        if (value == 0) { slider.SetValueWithoutNotify(0); slider.highValue = 60; return; }

        slider.highValue = 60 * Mathf.Ceil(value / 60);
        slider.SetValueWithoutNotify(Mathf.Round(value * 100f) / 100f);
    }

    //// SET SLIDERS RANGE //////////////////////////////////////////////////////////////////////

    void GetEventsTime(bool setStartTimeSlider)
    {
        // The upper limit is MaxTime of the window controller UIManager returns for the timeline
        // or spline controller types.
        var highValue = UIManager.GetOpenWindowController<TimelineController, SplineController>().MaxTime;

        if (setStartTimeSlider)
        {
            SetStartTimeSliderRange(highValue);
        }
        SetDurationSliderRange(highValue);
    }
    (float previous, float next) GetEventSpace()
    {
        float PreviuosEventEndTime;
        float NextEventStartTime;

        var previous = CurrentEvent.Track.EventBefore(CurrentEvent);
        if (previous == null)
        {
            PreviuosEventEndTime = 0;
        }
        else
        {
            PreviuosEventEndTime = previous.EndTime;
        }

        var next = CurrentEvent.Track.EventAfter(CurrentEvent);
        if (next == null)
        {
            NextEventStartTime = float.MaxValue;
        }
        else
        {
            NextEventStartTime = next.StartTime;
        }

        return (PreviuosEventEndTime, NextEventStartTime);
    }
    /// <summary>
    /// The range is the smaller of the given limit and the room up to the next event, rounded to
    /// two decimals, and for movie types with a known length also the movie length; e.g. next at
    /// 50, start 42.5 and a 5 second movie give 5. With no later event the gap times 100 overflows
    /// to infinity, so the given limit wins.
    /// </summary>
    void SetDurationSliderRange(float highValue)
    {
        float value = DurationSlider.value;

        highValue = Mathf.Min(Mathf.Round((NextEventStartTime - StartTimeSlider.value) * 100f) / 100f, highValue);
        if (CurrentTypeIsMovie() && CurrentMovieLenght > 0)
        {
            highValue = Mathf.Min((float)CurrentMovieLenght, highValue);
        }
        DurationSlider.highValue = highValue;

        // The current duration is clamped into the new range and passed on, so the event's
        // Duration and EndTime follow any shrink.
        value = Mathf.Min(value, highValue);
        SetDurationSliderValue(value);
    }
    void SetStartTimeSliderRange(float highValue) // imposta il range del valore dello slider e non il menu
    {
        // The slider is zeroed before new bounds are set and the saved value is written back
        // after, so it lands inside the new range, e.g. previous end 10, next start 25 and limit
        // 60 give 10 to 25.
        float value = StartTimeSlider.value;

        StartTimeSlider.SetValueWithoutNotify(0);

        StartTimeSlider.lowValue = PreviuosEventEndTime;
        StartTimeSlider.highValue = Mathf.Min(NextEventStartTime, PreviuosEventEndTime + highValue);

        StartTimeSlider.SetValueWithoutNotify(value);
    }

    /// <summary>
    /// A value above the range shows a message window and is replaced by the maximum; the result
    /// then goes through the silent path of NotifyDuration.
    /// </summary>
    void SetDurationSliderValue(float value)
    {
        if (value > DurationSlider.highValue)
        {
            UIManager.ShowAndInitializeWindow<MessageController, MessageController.Data>(new MessageController.Data()
            {
                Text = $"La lunghezza del movie è {value} mentre lo spazio disponibile è {DurationSlider.highValue}." +
                       $"{Environment.NewLine}" +
                       $"Impostato il valore di durata dell'evento al massimo consentibile ({ DurationSlider.highValue})"
            }, false);

            value = DurationSlider.highValue;
        }

        NotifyDuration(value);
    }

    /// <summary>
    /// The duration is cut to what is left of the movie after the new start, but never raised, e.g.
    /// length 30, start 25 and duration 10 give 5.
    /// </summary>
    void MovieStartTimeCallback(ChangeEvent<float> evt)
    {
        var value = (float)CurrentMovieLenght - evt.newValue;
        NotifyDuration(Mathf.Min(value, DurationSlider.value));
    }

    /// <summary>
    /// Movie types are MoviePlay and a Performer event whose performer is of a movie type.
    /// </summary>
    bool CurrentTypeIsMovie()
    {
        if (CurrentType == GaldaNex.EventType.MoviePlay) { return true; }
        else if (CurrentType == GaldaNex.EventType.Performer && CurrentEvent.Performer.TypeIsMovie) { return true; }
        else { return false; }
    }

    /// <summary>
    /// Both start-time sliders go back to 0, the duration range is redone with the length as limit,
    /// and then both start sliders take the duration maximum as their own, e.g. length 40 and a gap
    /// of 25 give 25 for all three.
    /// </summary>
    public void SetMovieLenght(float value)
    {
        CurrentMovieLenght = value;
        MovieStartTime.SetValueWithoutNotify(0);
        PerformerWindow.MovieStartTime.SetValueWithoutNotify(0);

        SetDurationSliderRange(value);
        PerformerWindow.MovieStartTime.highValue = MovieStartTime.highValue = DurationSlider.highValue;
    }

    /// <summary>
    /// The movie player is prepared first when needed, since its length is read only after
    /// preparation.
    /// </summary>
    IEnumerator PrepareMovie(GaldaNex.Event moviePlay)
    {
        var player = moviePlay.Track.IVE_Movie.MoviePlayer;
        if (!player.isPrepared)
        {
            player.Prepare();
            yield return new WaitUntil(() => player.isPrepared);
        }
        MovieController.Initialize(moviePlay.Movie);
        MovieController.Show();
        MovieController.ToolbarController.SetMovie(moviePlay.Movie.Ive_Movie);
        MovieFileBrowser.Initialize(moviePlay.Track.IVE_Movie.MoviePlayer.url);

        if (IsFormat)
        {
            StartTimeSlider.style.display = DisplayStyle.None;
            StartTimeButtonsContainer.style.display = DisplayStyle.None;
            MovieController.Hide();
        }

        SetMovieLenght((float)player.length);
        // The stored start is written after SetMovieLenght, which zeroes the start slider.
        MovieStartTime.SetValueWithoutNotify((float)moviePlay.Movie.movieStartTime);
    }
    /// <summary>
    /// Waits until Performer.Play finishes setting the movie before reading the video player's
    /// length.
    /// </summary>
    IEnumerator SetBasePeformer()
    {
        Performer.Play.SetPerformer(BasePerformer.EditedPerformer, true, true);
        yield return new WaitWhile(() => Performer.Play.SettingMovie);
        SetMovieLenght((float)Performer.Play.videoPlayer.length);
    }
    void SetPerformer(GaldaNex.Event e)
    {
        PerformerFadeIn.SetValueWithoutNotify(e.PerformerFadeIn);
        PerformerFadeOut.SetValueWithoutNotify(e.PerformerFadeOut);

        if (e.Performer.TypeIsMovie)
        {
            CurrentMovieLenght = e.Performer.movieLenght;
            // A stored start that would run past the movie end is pulled back on the event's own
            // settings, e.g. length 30, duration 12 and start 25 give 18; Cancel restores it from
            // OriginalEvent.
            if (e.Performer.movieStartTime + e.Duration > CurrentMovieLenght)
            {
                e.Performer.movieStartTime = CurrentMovieLenght - e.Duration;
            }

            SetMovieLenght((float)CurrentMovieLenght);
            SetPerformerMovieLenght.style.display = DisplayStyle.Flex;
        }
        else
        {
            SetPerformerMovieLenght.style.display = DisplayStyle.None;
        }

        // The performer window is filled last, after SetMovieLenght has reset the start sliders
        // and their range.
        PerformerWindow.Set(e.Performer);
    }


    void VerifyApply()
    {
        // In format mode on a Book track with changed slide paths a confirmation box appears; only
        // a Yes saves and closes, any other answer leaves the dialog open and raises nothing.
        if (IsFormat && CurrentEvent.Track.Type == GaldaNex.TrackType.Book && !CurrentEvent.SlideSetEvent.EqualsFilePaths(SlideController.GetPaths()))
        {
            var dialogResult = WindowsMessageBox.Request($"Il presente Format sta per modificare le pagine del Book " + CurrentEvent.Track.Item +
                Environment.NewLine + "Questo modifichera' l'aspetto di tale book in ogni scena." + Environment.NewLine + "Vuoi continuare?", "Richiesta");
            if (dialogResult == System.Windows.Forms.DialogResult.Yes) { OnVerifyApply(); }
            return;
        }

        UIManager.HideWindow<TimelineDialogController>(this);
        OnApplyButton?.Invoke(CurrentType);
    }
    void OnVerifyApply()
    {
        // Book tracks save the new slide paths before the dialog closes and the apply listeners
        // run.
        if (CurrentEvent.Track.Type == GaldaNex.TrackType.Book)
        {
            ActionManager.Instance.BookAction.EditSaveAndClose(CurrentEvent, SlideController.GetPaths());
        }

        UIManager.HideWindow<TimelineDialogController>(this);
        OnApplyButton?.Invoke(CurrentType);
    }

    void DisplayNone()
    {
        // The play container stays hidden until SetPlayerSliderHighValue shows it again.
        PlayContainer.style.display = DisplayStyle.None;

        DuractionSection.style.display = DisplayStyle.None;
        StartTimeSlider.style.display = DisplayStyle.None;
        DurationSlider.style.display = DisplayStyle.None;
        StartTimeButtonsContainer.style.display = DisplayStyle.None;

        CameraMoveContainer.style.display = DisplayStyle.None;
        PerformerContainer.style.display = DisplayStyle.None;
        ObjectMoveContainer.style.display = DisplayStyle.None;

        CarouselSetContainer.style.display = DisplayStyle.None;
        CarouselScrollContainer.style.display = DisplayStyle.None;
        CarouselScrollToContainer.style.display = DisplayStyle.None;

        SplineContainer.style.display = DisplayStyle.None;

        CustomFXContainer.style.display = DisplayStyle.None;
        CustomFXIsMeshContainer.style.display = DisplayStyle.None;
        CustomFXIsNotMeshContainer.style.display = DisplayStyle.None;

        AudioPlayContainer.style.display = DisplayStyle.None;

        MovieController.Hide();
        MoviePlayContainer.style.display = DisplayStyle.None;

        ChartSwitchContainer.style.display = DisplayStyle.None;
        ChartIndexContainer.style.display = DisplayStyle.None;
        ChartAnimationContainer.style.display = DisplayStyle.None;
        ChartShowLabelContainer.style.display = DisplayStyle.None;

        Overlay.DisplayNone();
        ImageController.Hide();
        SlideController.Hide();
    }

    protected override void Hide()
    {
        // The kept performer settings are applied before the base hide, with the same flag values
        // used on each call.
        Performer.Play.SetPerformer(CurrentPerformer, false, true);
        base.Hide();
    }

    /// <summary>
    /// setDuration resets the duration slider silently, so CurrentEvent.Duration is not changed by
    /// it.
    /// </summary>
    void ShowStart(bool setDuration = true)
    {
        DuractionSection.style.display = DisplayStyle.Flex;
        StartTimeButtonsContainer.style.display = DisplayStyle.Flex;
        StartTimeSlider.style.display = DisplayStyle.Flex;

        if (setDuration)
            SetDuration();
    }
    void ShowStartDuration()
    {
        ShowStart(false);
        DurationSlider.style.display = DisplayStyle.Flex;
    }
    /// <summary>
    /// Called from outside to show or hide the cancel button.
    /// </summary>
    public void ShowCancelButton(bool mode)
    {
        ResetButton.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Plane clusters show the infostand panel in place of the animation content; the pie mode
    /// dropdown is shown only for Pie and the bar mode dropdown only for Bar clusters.
    /// </summary>
    void ShowLabelTime(BelneTec.Cluster cluster)
    {
        if (cluster == null) { return; }

        ChartAnimationContentContainer.style.display = cluster.Type == BelneTec.DataSetType.Plane ? DisplayStyle.None : DisplayStyle.Flex;
        ChartAnimationInfostandContainer.style.display = cluster.Type == BelneTec.DataSetType.Plane ? DisplayStyle.Flex : DisplayStyle.None;
        PieModeDrop.style.display = cluster.Type == BelneTec.DataSetType.Pie ? DisplayStyle.Flex : DisplayStyle.None;
        BarModeDrop.style.display = cluster.Type == BelneTec.DataSetType.Bar ? DisplayStyle.Flex : DisplayStyle.None;

        if (ShowLabelTime(cluster.Type))
        {
            LabelInTimeSlider.style.display = DisplayStyle.Flex;
            LabelOutTimeSlider.style.display = DisplayStyle.Flex;
        }
        else
        {
            LabelInTimeSlider.style.display = DisplayStyle.None;
            LabelOutTimeSlider.style.display = DisplayStyle.None;
        }
    }
    /// <summary>
    /// Label times are hidden for a Pie in OverTime mode and for a Bar in Simple mode; every other
    /// cluster type shows them.
    /// </summary>
    bool ShowLabelTime(BelneTec.DataSetType type)
    {
        return !(type == BelneTec.DataSetType.Pie && PieModeDrop.value == nameof(IVE_Pie_Manager.AnimationMode.OverTime)) &&
            (type != BelneTec.DataSetType.Bar || BarModeDrop.value != nameof(IVE_Bar_Manager.AnimationMode.Simple));
    }

    void ShowSlidingSliders()
    {
        // The SCALE effect has no sliding amount, so its slider is hidden.
        EffectOutSlidingSlider.style.display = EffectOutDrop.value == "SCALE" ? DisplayStyle.None : DisplayStyle.Flex;
        EffectInSlidingSlider.style.display = EffectInDrop.value == "SCALE" ? DisplayStyle.None : DisplayStyle.Flex;
    }

    /// <summary>
    /// When the toggle is on, the component and field texts are forced to MeshRenderer and
    /// Material, and only one of the two component containers is shown.
    /// </summary>
    void ShowCustomFx()
    {
        if (MeshRendererToggle.value)
        {
            ComponentField.SetValueWithoutNotify("MeshRenderer");
            CustomFXField.SetValueWithoutNotify("Material");
        }

        CustomFXIsMeshContainer.style.display = MeshRendererToggle.value ? DisplayStyle.Flex : DisplayStyle.None;
        CustomFXIsNotMeshContainer.style.display = MeshRendererToggle.value ? DisplayStyle.None : DisplayStyle.Flex;
    }

    void ShowEditInFormat()
    {
        // Only track and event type pairs that TimeLineAction accepts as editable show the toggle,
        // and only outside format mode; the others are forced to false and hidden.
        var isEditable = ActionManager.Instance.TimeLineAction.IsEditableFormat(CurrentEvent.Track.Type, CurrentEvent.Type);
        if (isEditable)
        {
            EditInFormat.SetValueWithoutNotify(CurrentEvent.Format.CanBeEdited);
            EditInFormat.style.display = IsFormat ? DisplayStyle.None : DisplayStyle.Flex;
        }
        else
        {
            EditInFormat.SetValueWithoutNotify(false);
            EditInFormat.style.display = DisplayStyle.None;
        }
    }

    // SET OBJECT MOVE 3D VECTOR //////////////////////////////////////

    public void SetObjectMove(string value)
    {
        ObjectMovePositionController.SetValue(Vector3.zero);
        ObjectMoveRotationController.SetValue(Vector3.zero);
        if (TransformationDrop.value == "Relative")
        {
            ObjectMoveScaleController.SetValue(Vector3.zero);
        }
        else
        {
            ObjectMoveScaleController.SetValue(Vector3.one);
        }

        // Value holds up to nine floats: position 0 to 2, rotation 3 to 5, scale 6 to 8. Shorter
        // data is padded to nine, and the scale slots from the stored length, but never below slot
        // 6, get 0 in Relative mode or 1 otherwise, e.g. six stored values in another mode give
        // scale 1, 1, 1.
        var vector9 = (float[])Engine.setting.getValFromString("Vector", value);
        var storedLength = vector9.Length;
        if (vector9.Length < 9) { Array.Resize(ref vector9, 9); }
        for (int i = Math.Max(storedLength, 6); i < 9; i++)
        {
            vector9[i] = TransformationDrop.value == "Relative" ? 0f : 1f;
        }

        ObjectMovePositionController.SetValue(new Vector3(vector9[0], vector9[1], vector9[2]));
        ObjectMoveRotationController.SetValue(new Vector3(vector9[3], vector9[4], vector9[5]));
        ObjectMoveScaleController.SetValue(new Vector3(vector9[6], vector9[7], vector9[8]));
    }
    /// <summary>
    /// Adds the transform's local position, Euler angles and scale, each multiplied by sign, to the
    /// current editor values; a negative sign subtracts them.
    /// </summary>
    public void SetObjectMove(Transform t, int sign)
    {
        ObjectMovePositionController.SetValue(ObjectMovePositionController.GetValue() + t.localPosition * sign);
        ObjectMoveRotationController.SetValue(ObjectMoveRotationController.GetValue() + t.localEulerAngles * sign);
        ObjectMoveScaleController.SetValue(ObjectMoveScaleController.GetValue() + t.localScale * sign);
    }

    /// <summary>
    /// Puts the chroma key window one level above the highest level while it is shown, e.g. 4 gives
    /// 5, and at 0 when it is hidden.
    /// </summary>
    private void UIManager_OnUpdateSortLevel(int maxLevel)
    {
        var controller = UIManager.GetWindowController<FitoutChromaKeyController>();
        controller.Document.sortingOrder = controller.IsWindowHide ? 0 : maxLevel + 1;
    }

    /// <summary>
    /// For editable format types in format mode, all timing controls and the slide fields are
    /// hidden.
    /// </summary>
    void BookSlideFormat()
    {
        var isEditable = ActionManager.Instance.TimeLineAction.IsEditableFormat(CurrentEvent.Track.Type, CurrentEvent.Type);
        if (!isEditable) { return; }

        if (IsFormat)
        {
            DuractionSection.style.display = DisplayStyle.None;
            DurationSlider.style.display = DisplayStyle.None;
            StartTimeSlider.style.display = DisplayStyle.None;
            StartTimeButtonsContainer.style.display = DisplayStyle.None;
            SlideController.ShowFields(DisplayStyle.None);
        }
    }

    void InvokeOnPlayerSlider(ChangeEvent<float> evt)
    {
        OnPlaySlider?.Invoke(evt.newValue);
    }
    /// <summary>
    /// The callback is detached while the range and value change, so these writes never reach
    /// OnPlaySlider; the position is clamped into the new range, e.g. 8 with a new maximum of 5
    /// becomes 5, and the callback is attached again one frame later.
    /// </summary>
    IEnumerator SetPlayerSliderHighValue(float highValue)
    {
        PlaySlider.UnregisterValueChangedCallback(InvokeOnPlayerSlider);
        var value = Mathf.Min(PlaySlider.value, highValue);
        yield return null;
        PlayContainer.style.display = DisplayStyle.Flex;
        PlaySlider.highValue = highValue;
        PlaySlider.SetValueWithoutNotify(value);
        yield return null;
        PlaySlider.RegisterValueChangedCallback(InvokeOnPlayerSlider);
    }
}
