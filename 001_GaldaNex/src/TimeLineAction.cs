/*
 * Drives the timeline editor window. It keeps an edited copy and an original copy of one scene
 * timeline, turns callbacks from the timeline, dialog, selection and event-shift controllers into
 * changes on the edited copy, and previews them by calling IVE_Timeline.Timeline at the
 * controller's playhead. OpenCoroutine subscribes the handlers, and SetEdited with InitValues
 * loads a timeline. A new event goes through OnAddElement, an optional type selection,
 * AddEventToTimeline, OnEventSettings and DialogController_OnApplyButton. Saving writes edited
 * into the scene XML and copies it into original, and Changes compares the two copies to report
 * unsaved edits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using BelneTec;
using static IVE_Main;
using System;
using Environment = System.Environment;

/// <summary>
/// Overrides Open, ApplyChanges, Reset, Changes and GlobalCoordinate of BaseAction, and reads and
/// sets the base flags Resetting and Saving, which SavingOrReset waits on before callers continue.
/// </summary>
public class TimeLineAction : BaseAction
{
    /// <summary>
    /// Records which edit is in progress, so shared callbacks can tell cases apart. A selection
    /// click can mean adding a track or picking a movie target, and a dialog apply can be for a new
    /// event or for an existing one. Handlers set it back to None when their operation completes or
    /// is cancelled.
    /// </summary>
    public enum TimelineOperation
    {
        None,
        AddTrack,
        AddEvent,
        EditTrack,
        EditEvent,
        RemoveTrack,
        RemoveEvent
    }

    /// <summary>
    /// Timeline window controller; its CurrentTime is the playhead that every preview call in this
    /// class reads.
    /// </summary>
    private TimelineController controller;
    private GaldaNex.Scene currentScene;
    private IveSelectionWindowController selectionController;
    private TimelineDialogController dialogController;
    private EventShiftController eventShiftController;
    /// <summary>
    /// Result of the event-shift dialog. It is replaced by a fresh Data each time the settings
    /// dialog opens, so other events are shifted only when the user confirmed a shift during this
    /// edit.
    /// </summary>
    private EventShiftController.Data eventShiftData;

    /// <summary>
    /// Track type chosen in the add-track drop, kept until the user picks an item in the selection
    /// window and AddTrackToTimeline reads it.
    /// </summary>
    private GaldaNex.TrackType newTrackType;
    public GaldaNex.Track currentTrack;
    public GaldaNex.Event currentEvent;
    /// <summary>
    /// Snapshot of currentEvent taken by SetCurrentEvent. OnFixOverlap and a rejected apply copy it
    /// back, and its start and end times are the reference points from which other events are
    /// shifted.
    /// </summary>
    private GaldaNex.Event currentEventBeforeChanges;

    /// <summary>
    /// edited receives every change while original mirrors what was last loaded or saved; Changes
    /// compares the two. Both are replaced by empty timelines when the window hides.
    /// </summary>
    public GaldaNex.Timeline edited = new GaldaNex.Timeline();
    public GaldaNex.Timeline original = new GaldaNex.Timeline();
    /// <summary>
    /// Name typed in the window's name field. It differs from edited.id until a save performs the
    /// rename, and that difference alone already counts as an unsaved change.
    /// </summary>
    private string editedNewName = "";

    public TimelineOperation timelineOperation = TimelineOperation.None;

    /// <summary>
    /// When true the window edits a Format: the dialog and controller switch to format mode,
    /// preview times start from the event's group start, and applied edits propagate through
    /// UpdateFormat instead of EventShift.
    /// </summary>
    public bool IsFormat = false;
    /// <summary>
    /// Set only by the Save button. It makes ApplyChangesCoroutine stop playback with a reset and
    /// refresh the list and name fields after saving; the coroutine clears it on every exit that
    /// runs to the save or movie check.
    /// </summary>
    private bool SavingByControllerButton = false;

    /// <summary>
    /// Settings panel found under the EventSystem when the window opens; its PanelRaycaster is kept
    /// so OnHideWindow can enable it again.
    /// </summary>
    private Transform uiPanelSettings;

    private PanelRaycaster panelRay;

    /// <summary>
    /// True between the begin and end of a bar drag on the timeline; UpdateEdited skips its preview
    /// while it is set.
    /// </summary>
    private bool ElementDragging = false;

    /// <summary>
    /// Clip produced by LoadAudio; it is null after a failed load, which both audio coroutines
    /// check before going on.
    /// </summary>
    private AudioClip CurrentAudioClip;
    /// <summary>
    /// Audio track item before and after a file replacement. The reset handler swaps the two and
    /// runs ModifyAudioTrack again to undo the replacement.
    /// </summary>
    private string OriginalTrackItem;
    private string EditedTrackItem;

    /// <summary>
    /// Object position when camera-relative editing starts; absolute camera-relative values are
    /// offsets added to it.
    /// </summary>
    private Vector3 cameraCoordinateStartPos;
    /// <summary>
    /// Relative offset shown in the dialog when switching to camera mode;
    /// DialogController_OnObjectMovePosRotScale adds it again after each restore of the previous
    /// place.
    /// </summary>
    private Vector3 lastMovePosition;
    /// <summary>
    /// Dialog position and rotation recorded when a gizmo drag begins; relative drags and
    /// self-rotation are measured from these values.
    /// </summary>
    private GaldaNex.Place previousLocalPlace = new GaldaNex.Place();

    /// <summary>
    /// Filled by ObjetSet through its out parameter; tells whether the previous place is expressed
    /// in local rather than world coordinates.
    /// </summary>
    private bool localPosition;
    /// <summary>
    /// Toggled by Right Ctrl + Return; while true the UI panel targets display 1 until playback
    /// ends.
    /// </summary>
    private bool PlayingFullScreen;

    /// <summary>
    /// Constant true, so gizmo handlers subscribe and unsubscribe OnSelfRotate and the OnRotate
    /// branches are never taken.
    /// </summary>
    public bool UsingSelfRotate => true;

    /// <summary>
    /// Fetches the window controllers once and replaces the base hide handler with the OnHideWindow
    /// coroutine, so hiding can wait for playback to stop before asking to save. Toolbar callbacks
    /// are wired later by InitPlayToolbar.
    /// </summary>
    private void Start()
    {
        base.Start();

        // Get controllers
        controller = UIManager.GetWindowController<TimelineController>();
        InitWindowController(controller);
        selectionController = UIManager.GetWindowController<IveSelectionWindowController>();
        dialogController = UIManager.GetWindowController<TimelineDialogController>();
        eventShiftController = UIManager.GetWindowController<EventShiftController>();

        windowController.CloseWindowController.OnHideWindow -= OnHide;
        windowController.CloseWindowController.OnHideWindow += () => StartCoroutine(OnHideWindow());

        StartCoroutine(InitPlayToolbar());
    }

    /// <summary>
    /// Subscribes the callbacks of the timeline, dialog and event-shift controllers. It runs from
    /// OpenCoroutine on each opening, and OnHiding disposes those controllers when the window
    /// closes. Most dialog lambdas write straight into currentEvent, so they rely on
    /// OnEventSettings having selected an event before the dialog is shown.
    /// </summary>
    private void InitAction()
    {
        // Set controller callbacks
        controller.OnNewBtn += () => StartCoroutine(OnNewTimeline());
        controller.OnOpenDrop += (string timeline) => StartCoroutine(OnOpenTimeline(timeline));
        // The Save button marks the save as started by the user, so ApplyChangesCoroutine resets
        // playback and refreshes the lists afterwards.
        controller.OnSaveBtn += () => { SavingByControllerButton = true; ApplyChanges(); };
        controller.OnResetBtn += Reset;
        controller.OnClearBtn += Remove;
        controller.OnAddTrack += OnAddTrack;
        controller.OnTrackRemove += OnTrackRemove;

        controller.OnAddElement += OnAddElement;
        controller.OnAddElementOverlap += OnAddElementOverlap;
        controller.OnElementRemove += OnElementRemove;
        controller.OnEventSettings += OnEventSettings;
        controller.OnElementChanged += OnElementChanged;
        controller.OnElementBeginDrag += OnElementBeginDrag;
        controller.OnElementEndDrag += OnElementEndDrag;

        controller.OnFixOverlap += OnFixOverlap;

        controller.OnTrackerMoving += (_) => OnTrackerMoving();
        controller.OnTimelineContainerClicked += (_) => OnTrackerMoving();
        // The typed name is only stored here; the rename itself happens at save time in
        // ApplyChangesCoroutine.
        controller.OnTimelineNameChanged += (string name) => editedNewName = name;

        selectionController.WindowController.CloseWindowController.OnCloseButton += SelectionController_OnCloseButton;

        dialogController.OnApplyButton += DialogController_OnApplyButton;
        dialogController.OnResetButton += DialogController_OnResetButton;
        // The dialog slider time is relative to the event. In Format mode it counts from the
        // earlier of the event start and its group start: a start of 5, a group start of 3 and a
        // slider value of 1 give 4. The scene is previewed there, and an ObjectMove event pushes
        // the resulting position into the dialog fields and gizmos.
        dialogController.OnPlaySlider += (time) =>
        {
            float playTime = (IsFormat ? Mathf.Min(currentEvent.StartTime, currentEvent.Format.GroupStart()) : currentEvent.StartTime) + time;
            IVE_Timeline.Instance.Timeline(edited, playTime, true);
            controller.SetCurrentTime(playTime, true);
            if (currentEvent.Type == GaldaNex.EventType.ObjectMove)
            {
                TransformGizmos_OnDrag(currentEvent.Object3d.transform.position);
                if (ActionManager.Instance.AxesActive)
                    ActionManager.Instance.TransformGizmos.UpdateGizmosPos();
            }
        };

        dialogController.OnEventShapeChanged += DialogController_OnEventShapeChanged;
        dialogController.OnSetSplineLength += () =>
        {
            // Sets the dialog duration to the full duration of the event's spline.
            dialogController.SetDuration(currentEvent.Spline.duration);
        };
        dialogController.OnLeftSideButton += DialogController_OnLeftSideButton;
        dialogController.OnRightSideButton += DialogController_OnRightSideButton;

        #region Performer

        // Performer fade values are written straight into the event as the dialog changes them.
        dialogController.OnPerformerFadeIn += (value) => currentEvent.PerformerFadeIn = value;
        dialogController.OnPerformerFadeOut += (value) => currentEvent.PerformerFadeOut = value;
        // A newly chosen performer movie clears the prepared flag, so the movie is prepared again
        // before it is used.
        dialogController.BasePerformer.Controller.MovieFileBrowser.OnOpenFile += (value) =>
        {
            currentEvent.Performer.moviePrepared = false;
            IVE_Main.PerformerTools.PreparePerformerMovie(currentEvent.Performer, "");
        };
        dialogController.AudioFileBrowser.OnOpenFile += (value) => StartCoroutine(LoadAudioAndModifyTrack(value));
        // Sets the dialog duration to the full length of the current track's audio clip.
        dialogController.OnSetAudioLenght += () =>
        {
            dialogController.SetDuration((float)currentTrack.AudioClip.length);
        };
        #endregion

        #region Movie

        // Choosing a movie file asks for confirmation in OnMoviePathSelected, because the change
        // affects every timeline that uses the movie item.
        dialogController.MovieFileBrowser.OnOpenFile += (path) => OnMoviePathSelected();
        dialogController.OnPlayOnBtn += OpenSelectionOptions;
        // Switching between playing on the object and not resets the movie so the new target takes
        // effect.
        dialogController.MovieController.OnPlayObjectToggle += (on) =>
        {
            currentEvent.Movie.applyOnObject = on;
            currentEvent.Movie.Reset();
        };
        dialogController.MovieController.OnRemoveApplyOnEventEnd += (value) => currentEvent.Movie.RemoveApplyOnEventEnd = value;

        // Each material control of the movie dialog forwards its value to the event's movie, which
        // updates the target material at once.
        dialogController.MovieController.ApplyOnController.OnMaterialIndexChanged += (value) => currentEvent.Movie.UpdateMaterialIndex(value);
        dialogController.MovieController.ApplyOnController.OnShaderChanged += (value) => currentEvent.Movie.UpdateMaterial(value);
        dialogController.MovieController.ApplyOnController.OnFlipHorizontalValueChanged += (value) => currentEvent.Movie.UpdateHorizontalFlip(value);
        dialogController.MovieController.ApplyOnController.OnFlipVerticalValueChanged += (value) => currentEvent.Movie.UpdateVerticalFlip(value);
        dialogController.MovieController.ApplyOnController.OnTileChanged += (value) => currentEvent.Movie.UpdateTile(value);
        dialogController.MovieController.ApplyOnController.OnOffsetChanged += (value) => currentEvent.Movie.UpdateOffset(value);
        dialogController.MovieController.ApplyOnController.OnMaterialColorChanged += (value) => currentEvent.Movie.UpdateMaterialColor(value);
        #endregion

        #region Image

        // Same forwarding for the event's image material settings.
        dialogController.ImageController.ApplyOnController.OnMaterialIndexChanged += (value) => currentEvent.Image.UpdateMaterialIndex(value);
        dialogController.ImageController.ApplyOnController.OnShaderChanged += (value) => currentEvent.Image.UpdateMaterial(value);
        dialogController.ImageController.ApplyOnController.OnFlipHorizontalValueChanged += (value) => currentEvent.Image.UpdateHorizontalFlip(value);
        dialogController.ImageController.ApplyOnController.OnFlipVerticalValueChanged += (value) => currentEvent.Image.UpdateVerticalFlip(value);
        dialogController.ImageController.ApplyOnController.OnTileChanged += (value) => currentEvent.Image.UpdateTile(value);
        dialogController.ImageController.ApplyOnController.OnOffsetChanged += (value) => currentEvent.Image.UpdateOffset(value);
        dialogController.ImageController.ApplyOnController.OnMaterialColorChanged += (value) => currentEvent.Image.UpdateMaterialColor(value);
        #endregion

        #region SlideSetEvent

        // Slide sets expose only material index, shader and color; flip, tile and offset are not
        // wired for them.
        dialogController.SlideController.ApplyOnController.OnMaterialIndexChanged += (value) => currentEvent.SlideSetEvent.Image.UpdateMaterialIndex(value);
        dialogController.SlideController.ApplyOnController.OnShaderChanged += (value) => currentEvent.SlideSetEvent.Image.UpdateMaterial(value);
        dialogController.SlideController.ApplyOnController.OnMaterialColorChanged += (value) => currentEvent.SlideSetEvent.Image.UpdateMaterialColor(value);
        #endregion

        #region Overlay

        // Overlay ordering acts on the overlay track within edited.
        dialogController.Overlay.OnBringToFront += () => OverlayController.Instance.BringToFront(edited, currentEvent.Overlay.Track);
        dialogController.Overlay.OnSendToBack += () => OverlayController.Instance.SendToBack(edited, currentEvent.Overlay.Track);
        // Redraws the preview at the unchanged playhead after an overlay edit.
        dialogController.Overlay.OnUpdateTimeline += () =>
        {
            IVE_Timeline.Instance.Timeline(edited, controller.CurrentTime, true);
            controller.SetCurrentTime(controller.CurrentTime, true);
        };
        // Copies the end rectangle and end rotation of the previous overlay event into this
        // event's start, so consecutive overlay events follow on from each other. Nothing changes
        // for the first event of the track. The Rect constructor makes a separate copy of the
        // previous rectangle.
        dialogController.Overlay.OnSetStartAsEndOfPrevious += () =>
        {
            GaldaNex.Event previous = currentEvent.Track.EventBefore(currentEvent);
            if (previous != null)
            {
                currentEvent.Overlay.Background.StartDimension = new Rect(previous.Overlay.Background.EndDimension);
                currentEvent.Overlay.Background.StartRotation = previous.Overlay.Background.EndRotation;
                dialogController.Overlay.BackgroundInit(currentEvent.Overlay.Background);
                currentEvent.Overlay.ResetPosition();
            }
        };
        #endregion

        #region Object

        // Object move controls: the transformation drop converts values between absolute and
        // relative, the coordinate button switches between world and camera axes, and any field
        // change reapplies all three transform parts.
        dialogController.OnTransformationDropValueChanged += DialogController_OnTransformationDropValueChanged;
        dialogController.OnObjectMoveCoordinateButtonClicked += DialogController_OnObjectMoveCoordinateButtonClicked;
        dialogController.OnObjectMovePositionChanged += (_) => DialogController_OnObjectMovePosRotScale();
        dialogController.OnObjectMoveRotationChanged += (_) => DialogController_OnObjectMovePosRotScale();
        dialogController.OnObjectMoveScaleChanged += (_) => DialogController_OnObjectMovePosRotScale();
        dialogController.OnCameraFront += DialogController_OnCameraFront;
        #endregion

        #region Chart

        dialogController.OnUpdateVerticalAxis += DialogController_OnUpdateVerticalAxis;
        dialogController.OnDateIndexSlider += DialogController_OnDateIndexSlider;
        dialogController.OnDateValueField += DialogController_OnDateValueField;

        #region Infostand

        // Each infostand setting is written both to the event's stand format and to the cluster's
        // format, then the stand is refreshed. When the event has no cluster the value is dropped.
        dialogController.Infostand.OnMinValueSliderChanged += (value) =>
        {
            var cluster = currentEvent.GetCluster();
            if (cluster != null)
            {
                currentEvent.StandParameters.Format.MinValue = value;
                cluster.StandFormat.MinValue = value;
                currentEvent.UpdateInfoStand();
            }
        };

        dialogController.Infostand.OnMaxValueSliderChanged += (value) =>
        {
            var cluster = currentEvent.GetCluster();
            if (cluster != null)
            {
                currentEvent.StandParameters.Format.MaxValue = value;
                cluster.StandFormat.MaxValue = value;
                currentEvent.UpdateInfoStand();
            }
        };

        dialogController.Infostand.OnAccuracySliderChanged += (value) =>
        {
            var cluster = currentEvent.GetCluster();
            if (cluster != null)
            {
                currentEvent.StandParameters.Format.Accuracy = value;
                cluster.StandFormat.Accuracy = value;
                currentEvent.UpdateInfoStand();
            }
        };

        dialogController.Infostand.OnRelativeToggleValueChanged += (value) =>
        {
            var cluster = currentEvent.GetCluster();
            if (cluster != null)
            {
                currentEvent.StandParameters.Format.Relative = value;
                cluster.StandFormat.Relative = value;
                currentEvent.UpdateInfoStand();
            }
        };

        dialogController.Infostand.OnPercentageToggleValueChanged += (value) =>
        {
            var cluster = currentEvent.GetCluster();
            if (cluster != null)
            {
                currentEvent.StandParameters.Format.Percentage = value;
                cluster.StandFormat.Percentage = value;
                currentEvent.UpdateInfoStand();
            }
        };
        #endregion

        #endregion

        #region EventShift

        // Both buttons store the returned data; whether a shift actually happens is decided by its
        // Confirmed flag in DialogController_OnApplyButton.
        eventShiftController.OnApplyButton += (value) => eventShiftData = value;
        eventShiftController.OnCancelButton += (value) => eventShiftData = value;
        #endregion
    }

    public void Open(string id)
    {
        StartCoroutine(OpenCoroutine(id));
    }

    public override void Open()
    {
        StartCoroutine(OpenCoroutine(null));
    }

    /// <summary>
    /// Waits while a hide is still running, since OnHideWindow is tearing down the same
    /// controllers. Then it enables the component, subscribes the callbacks and fills the timeline
    /// list. The add drop and toolbar stay disabled until a timeline is loaded. When an id is
    /// given, that timeline is opened after the chart objects are faded.
    /// </summary>
    private IEnumerator OpenCoroutine(string id)
    {
        yield return new WaitWhile(() => Hiding);

        enabled = true;
        uiPanelSettings = EventSystem.transform.Find("UiPanelSettings");
        panelRay = uiPanelSettings.GetComponent<PanelRaycaster>();
        // Stops the menu bar's cluster display while the timeline editor is open.
        ActionManager.Instance.MenuBarAction.StopShowCluster();

        InitAction();
        Init();

        dialogController.IsFormat = IsFormat;
        controller.SetAsFormat(IsFormat);
        controller.AddDrop.SetEnabled(false);
        controller.ToolbarController.SetEnabled(false);

        // Shows the timeline window at the position given by the two numbers.
        UIManager.ShowWindow<TimelineController>(5, 65, false);

        yield return StartCoroutine(FadeObjects());
        if (!string.IsNullOrEmpty(id))
        {
            yield return StartCoroutine(OnOpenTimeline(id));
            controller.OpenDrop.SetValueWithoutNotify(id);
        }
    }

    /// <summary>
    /// Rebuilds the open list from the current scene's timeline ids; called on open, after a save
    /// started by the button and after a timeline is deleted.
    /// </summary>
    private void Init()
    {
        currentScene = manager.GetCurrentScene();
        List<string> idList = new List<string>();
        foreach (var t in currentScene.Timelines)
            idList.Add(t.id);
        controller.UpdateOpenList(idList);
    }

    /// <summary>
    /// Without chart data nothing is faded. Each scene carousel named in the chart options is
    /// faded, with a frame yielded after each, and then the current chart content.
    /// </summary>
    private IEnumerator FadeObjects()
    {
        ChartData cd = IVE_MainChart.ChartDataManager.GetChartData();
        if (cd == null)
            yield break;
        string currentChart = cd.CurrentContent.Label;
        foreach(var item in currentScene.carouselList)
        {
            if(cd.Option.Carousels.Contains(item.id))
            {
                IVE_MainChart.ChartDataManager.FadeObjectsImmediate(item.id);
                yield return null;
            }
        }
        IVE_MainChart.ChartDataManager.FadeObjectsImmediate(currentChart);
    }

    public bool Hiding { get; protected set; }
    /// <summary>
    /// Tears down in a fixed order: playback stops and the scene resets before ResetApplyOn and the
    /// score reset, the dialogs close and overlays reset, and only then is a save or discard
    /// offered, so the question sees the final edited state. Hiding stays true throughout, which
    /// makes OpenCoroutine wait.
    /// </summary>
    private IEnumerator OnHideWindow()
    {
        Hiding = true;
        panelRay.enabled = true;
        // Unmutes the movie tracks of original, which SetEdited muted when the timeline was
        // loaded.
        MuteMoviesAudio(false);
        yield return StartCoroutine(StopAndReset());
        IVE_Timeline.Instance.ResetApplyOn(edited, true, true);
        ChartData chartData = IVE_MainChart.ChartData;
        if(chartData != null)
            chartData.ResetScore();
        DialogController_Close();
        UIManager.HideWindow<ColorPickerController>();
        UIManager.HideWindow<TimelineDialogController>();
        ResetOverlay();
        if (Changes())
            yield return StartCoroutine(SavingOrReset(false));
        // Gives the performer back to the current view once the timeline no longer drives it.
        Performer.Play.SetCurrentViewPerformer();
        OnHiding();
        Hiding = false;
        enabled = false;
    }

    /// <summary>
    /// Replaces both timelines with empty ones and clears the name, so Changes reports nothing
    /// until another timeline is loaded; camera movement is enabled again.
    /// </summary>
    private void OnHiding()
    {
        dialogController.Dispose();
        selectionController.Dispose();
        controller.Clear();
        controller.Dispose();
        edited = new GaldaNex.Timeline();
        original = new GaldaNex.Timeline();
        editedNewName = "";
        Engine.cameraMovement.enabled = true;
    }

    /// <summary>
    /// An empty id does nothing. Otherwise pending edits are offered for save or discard first,
    /// then the chosen timeline replaces edited and the scroller goes back to its start.
    /// </summary>
    private IEnumerator OnOpenTimeline(string timeline)
    {
        if (string.IsNullOrEmpty(timeline))
            yield break;
        yield return StartCoroutine(SavingOrReset(true));
        if (string.IsNullOrEmpty(timeline))
        {
            yield return StartCoroutine(StopAndReset());
            yield break;
        }
        yield return StartCoroutine(SetEdited(timeline));

        controller.ResetScroller();
    }

    /// <summary>
    /// After pending edits are settled and playback stops, a timeline named Timeline_ plus the
    /// current time in yy_MM_dd_H_mm_ss form is created. edited starts as a copy of it and takes
    /// the current chart label as its first chart.
    /// </summary>
    private IEnumerator OnNewTimeline()
    {
        yield return StartCoroutine(SavingOrReset(true));
        yield return StartCoroutine(StopAndReset());
        // create New Timeline
        original = new GaldaNex.Timeline("Timeline_" + System.DateTime.Now.ToString("yy_MM_dd_H_mm_ss"));
        edited = new GaldaNex.Timeline();
        edited.CopyFrom(original);

        var cd = IVE_MainChart.ChartDataManager.GetChartData();
        if (cd != null)
            edited.firstChartName = cd.CurrentContent.Label;

        yield return StartCoroutine(InitValues());
        // Copying back after InitValues makes original match the initialised edited, so the new
        // timeline starts with no unsaved changes.
        original.CopyFrom(edited);
    }

    /// <summary>
    /// Loads a timeline into edited. The previous one is stopped first, the current track and event
    /// are cleared, and original is taken from the scene list; an id not found there yields an
    /// empty timeline carrying edited's id. edited becomes a copy of original and, after
    /// InitValues, original is copied back so both match. The coroutine also ends a reset by
    /// clearing Resetting, and it closes the wait box.
    /// </summary>
    private IEnumerator SetEdited(string timeline)
    {
        WindowsMessageBox.Wait("Operazione in corso ... Attendere prego!", "Caricamento Timeline");

        // Movie audio of the old original is unmuted before the switch and that of the new
        // original muted after it, except during a reset.
        if (!Resetting)
            MuteMoviesAudio(false);
        yield return StartCoroutine(StopAndReset());
        timelineOperation = TimelineOperation.None;
        currentTrack = null;
        currentEvent = null;
        original = currentScene.Timelines.Find(x => x.id == timeline);
        if (original == null)
        {
            original = new GaldaNex.Timeline(edited.id);
            editedNewName = edited.id;
        }

        if (!Resetting)
            MuteMoviesAudio(true);

        edited = new GaldaNex.Timeline();
        edited.CopyFrom(original);

        var cd = IVE_MainChart.ChartDataManager.GetChartData();
        // The first chart name is empty when the scene has no chart data.
        edited.firstChartName = cd == null ? "" : cd.CurrentContent.Label;


        yield return StartCoroutine(InitValues());
        original.CopyFrom(edited);
        // Overlay UI names and order are set only after original and edited match.
        InitOverlay();
        yield return StartCoroutine(IVE_Timeline.Instance.PrepareForPlaying(edited));
        Resetting = false;
        WindowsMessageBox.Close();
    }

    /// <summary>
    /// A timeline with zero duration has nothing playing, so no stop is issued. Otherwise playback
    /// stops and, if the settings ask for it on close, the scene returns to its original state.
    /// </summary>
    private IEnumerator StopAndReset()
    {
        if (edited.Duration > 0f)
        {
            yield return StartCoroutine(IVE_Timeline.Instance.StopPlay(edited, true, Hiding));
            if (IVE_Main.MiscellaneousData.OnCloseResetTimeline)
                ActionManager.Instance.ResetToOriginalState(currentScene);
        }
    }

    /// <summary>
    /// Prepares the scene and the window for edited. Chart clusters and chart carousels are
    /// deactivated and the chart content faded, edited is initialised against the scene and
    /// performer movies are prepared. The preview goes to time 0, or back to the previous playhead
    /// during a reset so the user keeps their position. Finally the name fields, add drop, buttons
    /// and toolbar are enabled.
    /// </summary>
    private IEnumerator InitValues()
    {
        string what = IsFormat ? "del Format" : "della Timeline";
        // The save question text, naming the format or the timeline and its id, is stored in adc.
        adc = "Vuoi salvare le modifiche " + what + " " + edited.id + "?";
        float previousCurrentTime = controller.CurrentTime;

        IVE_MainChart.ChartDataManager.disableOnScaleZero = true;
        ChartData cd = IVE_MainChart.ChartDataManager.GetChartData();
        if (cd != null)
        {
            foreach(var cluster in cd.Cluster)
                cluster.Go.SetActive(false);
            foreach(string carouselId in cd.Option.Carousels)
            {
                var go = manager.GetCarouselById(currentScene.id, carouselId)?.go;
                if (go)
                    go.SetActive(false);
            }
            IVE_MainChart.ChartDataManager.FadeObjectsImmediate(cd.CurrentContent.Label);
        }

        // Initialising edited resolves its tracks and events against the current scene; the name
        // field value follows the id it ends with.
        edited.Init(currentScene);
        editedNewName = edited.id;
        yield return StartCoroutine(IVE_Main.PerformerTools.PreparePerformerMovieCoroutine(edited));

        if (Resetting)
        {
            IVE_Timeline.Instance.Timeline(edited, previousCurrentTime, true);
            controller.SetCurrentTime(previousCurrentTime, true);
        }
        else
            IVE_Timeline.Instance.Timeline(edited, 0f, true);
        controller.TimelineName.SetValueWithoutNotify(edited.id);
        controller.OpenDrop.SetValueWithoutNotify(edited.id);
        controller.AddDrop.SetEnabled(true);
        controller.Initialize(edited);
        controller.EnableButtons(true);
        controller.ToolbarController.SetEnabled(true);
    }

    private void InitOverlay()
    {
        if (edited.Tracks.Find(x => x.Type == GaldaNex.TrackType.Overlay) != null)
        {
            OverlayController.Instance.RenameUI(edited);
            OverlayController.Instance.Sort(edited);
        }
    }

    /// <summary>
    /// Sets the direct audio mute of audio track 0 on the player of each Movie track in original.
    /// </summary>
    private void MuteMoviesAudio(bool mute)
    {
        foreach (GaldaNex.Track t in original.Tracks)
            if (t.Type == GaldaNex.TrackType.Movie)
                t.IVE_Movie.MoviePlayer.SetDirectAudioMute(0, mute);
    }

    #region ToolbarCallbacks

    /// <summary>
    /// Waits until the controller has started, since its toolbar controller is not ready before
    /// that.
    /// </summary>
    private IEnumerator InitPlayToolbar()
    {
        yield return new WaitUntil(() => controller.Started);
        controller.ToolbarController.OnRecordButton += ToolbarController_OnRecord;
        controller.ToolbarController.OnPreviousFrameButton += ToolbarController_OnPreviousFrame;
        controller.ToolbarController.OnNextFrameButton += ToolbarController_OnNextFrame;
        controller.ToolbarController.OnRewindButton += ToolbarController_OnRewind;
        controller.ToolbarController.OnPlayButton += ToolbarController_OnPlay;
        controller.ToolbarController.OnPauseButton += ToolbarController_OnPause;
        controller.ToolbarController.OnStopButton += ToolbarController_OnStop;
        controller.ToolbarController.OnAudioButton += ToolbarController_OnAudioMeter;
    }

    private void ToolbarController_OnAudioMeter(ClickEvent evt)
    {
        UIManager.ShowAndInitializeWindow<AudioMeterController, bool>(false);
    }

    private void ToolbarController_OnRecord(ClickEvent evt)
    {
        // Input axes are reset so the click's input state does not carry over into the recording.
        Input.ResetInputAxes();
        StartCoroutine(Recording());
    }

    /// <summary>
    /// Steps one frame back, clamped at 0, and previews there; ignored while playing. Example: at
    /// 0.01 with a frame time of 0.02 the playhead goes to 0.
    /// </summary>
    private void ToolbarController_OnPreviousFrame(ClickEvent evt)
    {
        if (edited.playing)
            return;
        float ctime = controller.CurrentTime - IVE_Main.Stats.FrameTime;
        if (ctime < 0f)
            ctime = 0f;
        controller.SetCurrentTime(ctime, true);
        OnTrackerMoving();
    }

    /// <summary>
    /// Steps one frame forward, clamped at the timeline duration, and previews there; ignored while
    /// playing.
    /// </summary>
    private void ToolbarController_OnNextFrame(ClickEvent evt)
    {
        if (edited.playing)
            return;

        float ctime = controller.CurrentTime + IVE_Main.Stats.FrameTime;
        if (ctime > edited.Duration)
            ctime = edited.Duration;
        controller.SetCurrentTime(ctime, true);
        OnTrackerMoving();
    }

    private void ToolbarController_OnRewind(ClickEvent evt)
    {
        if (edited.playing)
            return;

        controller.SetCurrentTime(0f);
        OnTrackerMoving();
    }

    public void Stop() => ToolbarController_OnStop(null);

    /// <summary>
    /// Overlays are stopped and hidden even when nothing is playing; the rest runs only during
    /// playback.
    /// </summary>
    private void ToolbarController_OnStop(ClickEvent evt)
    {
        OverlayController.Instance.StopAndHide(edited);

        if (!edited.playing)
            return;

        controller.OnEndPlay();
        StopCoroutine(MoveTrackerOnPlay());
        StartCoroutine(OnAfterStop());
    }

    /// <summary>
    /// Works as a toggle: it stops when playing and otherwise resumes from the playhead instead of
    /// from 0.
    /// </summary>
    private void ToolbarController_OnPause(ClickEvent evt)
    {
        if (edited.playing)
            ToolbarController_OnStop(evt);
        else
            Play(controller.CurrentTime);
    }

    /// <summary>
    /// After the stop completes, labels are reset and the scene is previewed at the playhead where
    /// playback stopped.
    /// </summary>
    private IEnumerator OnAfterStop()
    {
        yield return StartCoroutine(IVE_Timeline.Instance.StopPlay(edited, false, false));

        IVE_Timeline.Instance.ResetIveLabels(edited);
        OnTrackerMoving();
    }

    private void ToolbarController_OnPlay(ClickEvent evt)
    {
        if (edited.playing)
            return;

        Play();
    }

    /// <summary>
    /// Starts playback of edited at time; prepared is passed on to IVE_Timeline, and Recording
    /// passes true after preparing the timeline. Play mode and playhead following start only when
    /// edited has at least one event.
    /// </summary>
    private void Play(float time = 0f, bool prepared = false)
    {
        IVE_Timeline.Instance.Play(edited, prepared, time);
        if (edited.OrderedEvents.Count == 0) // refused by IVE_Timeline.Play: the window stays out of play mode
            return;
        controller.OnStartPlay();
        StartCoroutine(MoveTrackerOnPlay());
    }

    /// <summary>
    /// Waits for playback to begin, then copies IVE_Timeline's time to the controller every fixed
    /// update while edited plays, and ends play mode in the controller afterwards.
    /// </summary>
    private IEnumerator MoveTrackerOnPlay()
    {
        yield return new WaitUntil(() => edited.playing);
        while (edited.playing)
        {
            controller.SetCurrentTime(IVE_Timeline.Instance.CurrentTime, true);
            controller.UpdateTimeTrackerVisibility();
            yield return new WaitForFixedUpdate();
        }
        controller.OnEndPlay();
    }

    /// <summary>
    /// Previews edited at the playhead; scrubbing, container clicks and frame steps all go through
    /// here.
    /// </summary>
    private void OnTrackerMoving()
    {
        IVE_Timeline.Instance.Timeline(edited, controller.CurrentTime, true);
    }
    #endregion

    #region AddTrack

    /// <summary>
    /// Builds the list of scene objects that can back a new track of trackType and shows the
    /// selection window; AddTrackToTimeline finishes when the user clicks one. Audio, Slide,
    /// Performer and Overlay skip the selection: Audio opens a file dialog, Performer adds its
    /// track directly, and Slide and Overlay create a numbered track. When no candidate exists a
    /// message is shown instead.
    /// </summary>
    private void OnAddTrack(GaldaNex.TrackType trackType)
    {
        newTrackType = trackType;
        GaldaNex.Scene scene = manager.GetCurrentScene();
        List<GenericSelectionWindowController.Element> objects = new List<GenericSelectionWindowController.Element>();

        switch (trackType)
        {
            case GaldaNex.TrackType.Object:
            case GaldaNex.TrackType.CustomFX:
                // Movie items applied on another object are left out of the Object and CustomFX
                // lists.
                foreach (GaldaNex.Item item in scene.object3dList)
                    if (item.type != GaldaNex.ItemType.MOVIE || !item.movie.applyOnObject)
                        objects.Add(new GenericSelectionWindowController.Element(item.go, true, false));
                foreach (GaldaNex.Carousel car in scene.carouselList)
                {
                    objects.Add(new GenericSelectionWindowController.Element(car.go, true, false));
                    // A carousel whose scroll item is detached offers that item as a separate
                    // choice.
                    if (car.WheelCarousel.Scroll.Detached)
                        objects.Add(new GenericSelectionWindowController.Element(car.WheelCarousel.Scroll.DetachedItem.gameObject, true, false));
                }
                List<Cluster> clusters = IVE_MainChart.ChartDataManager.GetChartCluster();
                if (clusters != null)
                    foreach (Cluster cluster in clusters)
                        objects.Add(new GenericSelectionWindowController.Element(cluster.Go, false, false));
                // The performer object is always offered for Object and CustomFX tracks.
                objects.Add(new GenericSelectionWindowController.Element(Performer.Go, false, false));
                break;
            case GaldaNex.TrackType.Book:
                foreach (GaldaNex.Item item in scene.object3dList)
                    if (item.type == GaldaNex.ItemType.BOOK)
                        objects.Add(new GenericSelectionWindowController.Element(item.go, false, true));
                foreach (GaldaNex.Carousel car in scene.carouselList)
                    foreach (GaldaNex.Item item in car.itemList)
                        if (item.type == GaldaNex.ItemType.BOOK)
                            objects.Add(new GenericSelectionWindowController.Element(item.go, false, true, $"{car.id}: "));
                break;
            case GaldaNex.TrackType.Scene:
                foreach (GaldaNex.Scene sc in manager.Scenes)
                {
                    objects.Add(new GenericSelectionWindowController.Element(sc.Go, false, false));
                }
                break;
            case GaldaNex.TrackType.View:
            case GaldaNex.TrackType.Camera:
                foreach (GaldaNex.View v in scene.viewList)
                {
                    objects.Add(new GenericSelectionWindowController.Element(v.Go, false, false));
                }
                // Camera splines are offered through the object found at Spline/id, with a First
                // Point of prefix.
                foreach(var spline in scene.Splines)
                {
                    if(spline.IsCamera)
                    {
                        GameObject firstPoint = scene.Find($"Spline/{spline.id}", out _, out _);
                        if (firstPoint)
                            objects.Add(new GenericSelectionWindowController.Element(firstPoint, false, false, "First Point of "));
                    }
                }
                break;
            case GaldaNex.TrackType.Spline:
                // Only non-virtual splines that have an object at Spline/id are offered.
                foreach (GaldaNex.Spline spline in scene.Splines)
                {
                    if(!spline.IsVirtual)
                    {
                        GameObject splineGo = scene.Find($"Spline/{spline.id}", out _, out _);
                        if (splineGo)
                            objects.Add(new GenericSelectionWindowController.Element(splineGo, false, false));
                    }
                }
                break;
            case GaldaNex.TrackType.Animation:
                foreach (IVE_AnimatorManager ivea in scene.animationList)
                    objects.Add(new GenericSelectionWindowController.Element(ivea.gameObject, false, false));
                break;
            case GaldaNex.TrackType.Carousel:
                foreach (GaldaNex.Carousel car in scene.carouselList)
                    objects.Add(new GenericSelectionWindowController.Element(car.go, false, false));
                break;
            case GaldaNex.TrackType.Audio:
                SFB.ExtensionFilter[] exts = new[] {
                    new SFB.ExtensionFilter("Sound Files", Constants.AudioExt),
                };
                string[] files = SFB.StandaloneFileBrowser.OpenFilePanel("Select an Audio File", null, exts, false);
                // The Audio track is created asynchronously once the clip loads, and the method
                // returns before the selection window code.
                if (files.Length > 0)
                    StartCoroutine(LoadAudioAndAddEvent(files[0]));
                return;
            case GaldaNex.TrackType.Movie:
                foreach (GaldaNex.Item item in scene.object3dList)
                {
                    if (item.type == GaldaNex.ItemType.MOVIE)
                    {
                        objects.Add(new GenericSelectionWindowController.Element(item.go, false, false));
                    }
                }
                break;
            case GaldaNex.TrackType.Slide:
                // Slide tracks are named by number: the next one is one above the highest numeric
                // item among existing Slide tracks, starting at 1. Example: Slide items 1 and 3
                // give 4; a non-numeric item is ignored.
                int index = 1;
                foreach (GaldaNex.Track track in edited.Tracks)
                    if (track.Type == GaldaNex.TrackType.Slide && int.TryParse(track.Item, out int value) && value >= index)
                        index = value + 1;
                controller.AddTrack(GaldaNex.TrackType.Slide, index.ToString(), -1);
                GaldaNex.Track track1 = new GaldaNex.Track()
                {
                    Type = GaldaNex.TrackType.Slide,
                    Item = index.ToString(),
                };
                edited.Tracks.Add(track1);
                timelineOperation = TimelineOperation.None;
                return;
            case GaldaNex.TrackType.Image:
                // A placeholder object named New Image heads the list; picking it opens a file
                // dialog in AddTrackToTimeline. The placeholder gets a suffix when an image item
                // already uses its current name: an item called New Image renames it New Image_1,
                // and a later item called New Image_1 makes it New Image_2.
                GameObject newImageGo = new GameObject("New Image");
                int nextIndex = 0;
                foreach (GaldaNex.Item item in scene.object3dList)
                {
                    if (item.type == GaldaNex.ItemType.IMAGE)
                    {
                        if (item.go.name == newImageGo.name)
                        {
                            nextIndex++;
                            newImageGo.name = string.Format("{0}_{1}", newImageGo.name.Split("_")[0], nextIndex);
                        }
                        objects.Add(new GenericSelectionWindowController.Element(item.go, false, false));
                    }
                }
                objects.Insert(0, new GenericSelectionWindowController.Element(newImageGo, false, false));
                break;
            case GaldaNex.TrackType.Chart:
                if (IVE_MainChart.ChartDataManager.GetChartData() == null) // the scene has no chart
                    break;
                foreach (var cl in IVE_MainChart.ChartDataManager.GetChartCluster())
                {
                    objects.Add(new GenericSelectionWindowController.Element(cl.Go, false, false));
                }
                foreach (var carouselId in IVE_MainChart.ChartDataManager.GetChartData().Option.Carousels)
                {
                    var carousel = scene.carouselList.Find(x => x.id == carouselId);
                    if (carousel != null)
                    {
                        objects.Add(new GenericSelectionWindowController.Element(carousel.go, false, false));
                    }
                }
                // A null entry is appended as one more choice, but only when other choices exist.
                if (objects.Count > 0)
                    objects.Add(new GenericSelectionWindowController.Element(null, false, false));
                break;
            case GaldaNex.TrackType.Performer:
                // The operation is set first because AddTrackToTimeline returns without adding
                // anything in any other state.
                timelineOperation = TimelineOperation.AddTrack;
                AddTrackToTimeline(Performer.Go, "");
                return; // Exit from function
            case GaldaNex.TrackType.Overlay:
                // Overlay tracks are numbered the same way as Slide tracks; the new overlay track
                // gets its UI names and is created before it joins edited.
                index = 1;
                foreach (GaldaNex.Track track in edited.Tracks)
                    if (track.Type == GaldaNex.TrackType.Overlay && int.TryParse(track.Item, out int index1) && index1 >= index)
                        index = index1 + 1;
                controller.AddTrack(GaldaNex.TrackType.Overlay, index.ToString(), -1);
                GaldaNex.Track track2 = new GaldaNex.Track()
                {
                    Type = GaldaNex.TrackType.Overlay,
                    Item = index.ToString(),
                    TrackOverlay = new GaldaNex.OverlayTrack(),
                };
                track2.TrackOverlay.RenameUI(edited.id, track2.Item);
                track2.TrackOverlay.OnCreateTrack();
                edited.Tracks.Add(track2);
                timelineOperation = TimelineOperation.None;
                return;
        }
        if (objects.Count == 0)
        {
            Engine.Message($"Non sono presenti item di tipo {trackType} all'interno della scena {scene.id}");
            return;
        }

        // The AddTrack state lets SelectionController_OnGameObjectClicked route the click to
        // AddTrackToTimeline.
        timelineOperation = TimelineOperation.AddTrack;
        selectionController.AssignCallback(SelectionController_OnGameObjectClicked);
        // CustomFX tracks list the scene's renderers instead of the prepared object list.
        if (trackType == GaldaNex.TrackType.CustomFX)
            selectionController.InitializeRenderers(scene, null, true);
        else
            selectionController.Initialize(objects);
        selectionController.WindowController.SetTitleWindow("Select an Item");
        UIManager.ShowWindow<IveSelectionWindowController>(true);
    }

    /// <summary>
    /// Shared click handler: during a track addition it creates the track; otherwise, on a Movie
    /// track, it sets the object the movie plays on.
    /// </summary>
    private void SelectionController_OnGameObjectClicked(GameObject go, string path)
    {
        if (timelineOperation == TimelineOperation.AddTrack)
            AddTrackToTimeline(go, path);
        else if (currentTrack.Type == GaldaNex.TrackType.Movie)
            SetObjectToPlay(go, path);
    }

    /// <summary>
    /// Derives the track item string for newTrackType from the picked object and path, rejects a
    /// track of the same type and item, and adds the new track to both the controller and edited.
    /// When nothing is added, timelineOperation stays AddTrack.
    /// </summary>
    private void AddTrackToTimeline(GameObject go, string path)
    {
        if (timelineOperation != TimelineOperation.AddTrack)
        {
            Debug.LogError($"currentOperation = {timelineOperation} diverso da AddTrack{Environment.NewLine}" +
                "Questo non dovrebbe succedere nella AddTrackToTimeline");
            return;
        }
        GaldaNex.Scene scene = manager.GetCurrentScene();
        string item = "";
        switch (newTrackType)
        {
            case GaldaNex.TrackType.Object:
            case GaldaNex.TrackType.CustomFX:
                // Carousel items are stored under Carousels/<carousel id>/ unless the path already
                // starts with Carousels; for example carousel C1 with path Item/Arm gives
                // Carousels/C1/Item/Arm.
                if (scene.IsCarouselItem(go, out var carouselId, out _))
                {
                    if (path.StartsWith("Carousels"))
                        item = path;
                    else
                        item = "Carousels/" + carouselId + "/" + path;
                }
                else
                    item = path;
                break;
            case GaldaNex.TrackType.Scene:
                item = manager.Scenes.Find(x => x.Go == go).id;
                break;
            case GaldaNex.TrackType.Book:
                item = path;
                break;
            case GaldaNex.TrackType.Image:
                // The placeholder is destroyed and the chosen image file path becomes the item;
                // cancelling the dialog adds no track.
                if (go.name == "New Image")
                {
                    Destroy(go);
                    SFB.ExtensionFilter[] exts = new[] {
                        new SFB.ExtensionFilter("Image Files", Constants.ImageExt),
                    };
                    string[] selectedFile = SFB.StandaloneFileBrowser.OpenFilePanel("Choose an image", "", exts, false);
                    if (selectedFile.Length > 0)
                        item = selectedFile[0];
                    else // user has canceled the communication
                        return;
                }
                else
                    item = path;
                break;
            case GaldaNex.TrackType.View:
            case GaldaNex.TrackType.Camera:
                GaldaNex.View view = scene.viewList.Find(v => v.Go == go);
                if (view != null) // this is a view
                    item = view.id;
                else // this is a camera
                    item = go.name;
                break;
            case GaldaNex.TrackType.Spline:
                item = go.name;
                break;
            case GaldaNex.TrackType.Animation:
                item = scene.animationList.Find(x => x.gameObject == go).name;
                break;
            case GaldaNex.TrackType.Carousel:
                // Carousel track items are the carousel id under the Carousels/ prefix.
                item = "Carousels/" + scene.carouselList.Find(x => x.go == go).id;
                break;
            case GaldaNex.TrackType.Audio:
                return;
            case GaldaNex.TrackType.Movie:
                item = "Object3D/" + scene.object3dList.Find(x => x.go == go).id;
                break;
            case GaldaNex.TrackType.Chart:
                // A path of None gives the item Chart/None; otherwise a cluster name or a chart
                // carousel id follows the Chart/ prefix, and anything else is reported and nothing
                // is added.
                if (path == "None")
                {
                    item = "Chart/" + path;
                    break;
                }
                var cluster = IVE_MainChart.ChartDataManager.GetChartCluster().Find(x => x.Go == go);
                if (cluster != null)
                    item = "Chart/" + cluster.Name;
                else if (scene.carouselList.Find(x => x.go == go) is var carousel && carousel != null)
                    item = "Chart/" + carousel.id;
                else
                {
                    Engine.Message("Non trovo l'item " + path);
                    return;
                }
                break;
            case GaldaNex.TrackType.Performer:
                // Performer items are the fixed string Track, so the duplicate check below allows
                // a single performer track per timeline.
                item = "Track";
                break;
            case GaldaNex.TrackType.Overlay:
                item = "Overlay";
                break;
        }
        // A track is identified by type and item together; the same item may back tracks of
        // different types.
        if (edited.Tracks.Find(x => x.Type == newTrackType && x.Item == item) != null)
        {

            Engine.Message($"Esiste gia' una traccia del tipo {newTrackType} - {item}");
            return;
        }
        controller.AddTrack(newTrackType, item, -1);
        edited.Tracks.Add(new GaldaNex.Track()
        {
            Type = newTrackType,
            Item = item,
        });
        timelineOperation = TimelineOperation.None;
    }
    #endregion

    #region RemoveTrack
    /// <summary>
    /// The preview is reset before the track leaves edited, and an Overlay track also deletes its
    /// overlay UI. The remaining Overlay tracks are then renumbered 1, 2, 3 in list order, both in
    /// the controller and in their items. Example: removing overlay 2 of 1, 2 and 3 turns 3 into 2.
    /// </summary>
    private void OnTrackRemove(GaldaNex.TrackType type, string item)
    {
        GaldaNex.Track track = edited.Tracks.Find(x => x.Type == type && x.Item == item);
        if (track == null)
            return;

        IVE_Timeline.Instance.ResetTimeline(edited);
        if (track.Type == GaldaNex.TrackType.Overlay)
            track.TrackOverlay.Delete(false);

        edited.Tracks.Remove(track);
        int index = 1;
        foreach (GaldaNex.Track t in edited.Tracks)
        {
            if (t.Type == GaldaNex.TrackType.Overlay)
            {
                controller.RenameItem(GaldaNex.TrackType.Overlay, t.Item, index.ToString());
                t.Item = index.ToString();
                index++;
            }
        }
        timelineOperation = TimelineOperation.RemoveTrack;
        UpdateEdited();
        // The current track is cleared because it may be the removed one.
        currentTrack = null;
    }
    #endregion

    #region AddEvent
    /// <summary>
    /// Selects the track and event addressed by type, item and event index; the track must exist in
    /// edited. If the track holds no event with that index, edited.GetEvent supplies one and the
    /// index is assigned to it. A copy is kept in currentEventBeforeChanges for later restoring.
    /// </summary>
    private void SetCurrentEvent(GaldaNex.TrackType trackType, string item, int eventIndex)
    {
        currentTrack = edited.Tracks.Find(x => x.Type == trackType && x.Item == item);
        currentEvent = currentTrack.Events.Find(x => x.EventIndex == eventIndex);
        if (currentEvent == null)
        {
            currentEvent = edited.GetEvent(trackType, item, eventIndex);
            currentEvent.EventIndex = eventIndex;
        }
        currentEventBeforeChanges = new GaldaNex.Event();
        currentEventBeforeChanges.CopyFrom(currentEvent);
    }

    /// <summary>
    /// A drag selects and snapshots its event first, so OnFixOverlap can restore it if the drop
    /// overlaps.
    /// </summary>
    private void OnElementBeginDrag(GaldaNex.TrackType trackType, string item, int eventIndex)
    {
        ElementDragging = true;
        SetCurrentEvent(trackType, item, eventIndex);

    }

    /// <summary>
    /// Ending the drag refreshes edited and, with ElementDragging cleared, redraws the preview.
    /// </summary>
    private void OnElementEndDrag(GaldaNex.TrackType trackType, string item, int eventIndex)
    {
        ElementDragging = false;
        UpdateEdited();
    }

    /// <summary>
    /// Called when the controller reports an overlap; the event returns to the snapshot taken at
    /// drag start or when its dialog opened.
    /// </summary>
    private void OnFixOverlap()
    {
        currentEvent.CopyFrom(currentEventBeforeChanges);
        UpdateEdited();
    }

    /// <summary>
    /// Applies a move or resize made on the timeline bar. Movie-based events are capped at the
    /// movie length, so a MoviePlay dragged to 10 s on an 8 s movie keeps 8 s. ChartSwitch events
    /// ignore the dragged duration: their length is fade-in plus fade-out read from Field, and the
    /// controller bar is redrawn to that length.
    /// </summary>
    private void OnElementChanged(GaldaNex.TrackType trackType, string item, GaldaNex.EventType eventType, int idElement, float startTime, float duration)
    {
        GaldaNex.Track track = edited.Tracks.Find(x => x.Type == trackType && x.Item == item);
        if (track == null)
            return;
        GaldaNex.Event evt = track.Events.Find(x => x.EventIndex == idElement);
        if (evt == null)
            return;

        if (evt.Type == GaldaNex.EventType.Performer && evt.Performer.TypeIsMovie)
        {
            if (duration > evt.Performer.movieLenght)
                duration = (float)evt.Performer.movieLenght;
        }
        else if (evt.Type == GaldaNex.EventType.MoviePlay && duration > evt.Track.IVE_Movie.Length)
            duration = (float)evt.Track.IVE_Movie.Length;

        evt.StartTime = startTime;
        if (evt.Type == GaldaNex.EventType.ChartSwitch)
        {
            // The apply handler writes Field as (fadeIn,fadeOut). Example: start 10 with Field
            // (1.5,2) gives an end of 13.5 and a duration of 3.5.
            float[] values = (float[])Engine.setting.getValFromString("Vector", evt.Field);
            evt.EndTime = evt.StartTime + values[0] + values[1];
            evt.Duration = evt.EndTime - evt.StartTime;
            controller.EditTrackElement(track.Type, track.Item, eventType, evt.EventIndex, evt.StartTime, evt.Duration);
        }
        else
        {
            evt.EndTime = startTime + duration;
            evt.Duration = duration;
        }
        timelineOperation = TimelineOperation.EditEvent;
        UpdateEdited();
    }

    /// <summary>
    /// Removes an event from edited after the controller deleted its bar. A SlideSet event cannot
    /// be removed, because every Slide track opens with it: the bar is drawn again and a message
    /// shown. Overlay events are hidden first, and the preview is reset before the removal.
    /// </summary>
    private void OnElementRemove(GaldaNex.TrackType type, string item, GaldaNex.EventType eventType, int eventIndex)
    {
        GaldaNex.Track track = edited.Tracks.Find(x => x.Type == type && x.Item == item);
        if (track != null)
        {
            int id = track.Events.FindIndex(x => x.EventIndex == eventIndex);
            if (id >= 0)
            {
                if(eventType == GaldaNex.EventType.SlideSet)
                {
                    Engine.Message($"Non e' possibile rimuovere l'evento {eventType} da una traccia Slide");
                    controller.AddElementToTrack(track.Events[id]);
                    return;
                }
                
                if(track.Type == GaldaNex.TrackType.Overlay)
                    track.Events[id].Overlay.Hide();
                IVE_Timeline.Instance.ResetTimeline(edited);
                timelineOperation = TimelineOperation.RemoveEvent;
                track.Events.RemoveAt(id);
                UpdateEdited();
            }
        }
    }

    /// <summary>
    /// Opens the settings dialog for one event. The cancel button is hidden for a new event, and
    /// any other call turns the operation into EditEvent. The playhead moves to the event start, or
    /// in Format mode to the earlier of it and the group start, so the dialog sees the scene as the
    /// event begins. In Format mode only editable track types get a dialog and nothing else is
    /// prepared.
    /// </summary>
    private void OnEventSettings(GaldaNex.TrackType trackType, string item, GaldaNex.EventType eventType, int eventIndex)
    {
        dialogController.ShowCancelButton(true);
        SetCurrentEvent(trackType, item, eventIndex);
        if (timelineOperation == TimelineOperation.AddEvent)
        {
            dialogController.ShowCancelButton(false);
        }
        else
        {
            timelineOperation = TimelineOperation.EditEvent;
        }
        dialogController.SetStartTime(currentEvent.StartTime);
        dialogController.SetDuration(currentEvent.EndTime - currentEvent.StartTime);
        dialogController.TransformationDrop.SetEnabled(true);

        // A fresh shift result, so a shift confirmed for an earlier event is not applied to this
        // one.
        eventShiftData = new EventShiftController.Data();

        float playTime = IsFormat ? Mathf.Min(currentEvent.StartTime, currentEvent.Format.GroupStart()) : currentEvent.StartTime;
        controller.SetCurrentTime(playTime, true);
        IVE_Timeline.Instance.Timeline(edited, playTime, true);

        if (IsFormat)
        {
            if (IsEditableFormat(trackType, eventType))
            {
                UIManager.ShowAndInitializeWindow<TimelineDialogController, (GaldaNex.EventType, object)>((currentEvent.Type, currentEvent));
            }
            return;
        }


        switch (trackType)
        {
            case GaldaNex.TrackType.Object:
                // ObjectMove events on a real object put the object in place and attach gizmo
                // handlers that DialogController_Close removes later.
                if (eventType == GaldaNex.EventType.ObjectMove && (bool)currentEvent.Object3d)
                {
                    // Raycastable Area
                    if (!currentScene.IsCarouselItem(currentEvent.Object3d, out string carouselId, out string carouselItem))
                    {
                        // Set the object in his InitialPlace (which is the first event Object Place)
                        IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, true, true, out GaldaNex.Place prevPlace, out bool localPosition);
                    }
                    else
                    {
                        var anim = IVE_Timeline.Instance.GetFromCarousel(carouselId, carouselItem);

                        // For a carousel item whose carousel animation belongs to another object,
                        // the transformation drop is fixed to the event's Field.
                        if (anim != null && anim.gameObject != currentEvent.Object3d)
                        {
                            dialogController.TransformationDrop.SetValueWithoutNotify(currentEvent.Field);
                            dialogController.TransformationDrop.SetEnabled(false);
                        }
                    }
                    // The preview then jumps to the event end, so the object shows its target
                    // place while being edited.
                    controller.SetCurrentTime(currentEvent.EndTime, true);
                    IVE_Timeline.Instance.Timeline(edited, currentEvent.EndTime, true);
                    ActionManager.Instance.SetObjectToDrag(currentEvent.Object3d, true, true, true);
                    ActionManager.Instance.TransformGizmos.UpdateObjectToDrag = false;
                    ActionManager.Instance.TransformGizmos.OnBegin += TransformGizmos_OnBegin;
                    ActionManager.Instance.TransformGizmos.OnDrag += TransformGizmos_OnDrag;
                    if (UsingSelfRotate)
                        ActionManager.Instance.TransformGizmos.OnSelfRotate += TransformGizmos_OnSelfRotate;
                    else
                        ActionManager.Instance.TransformGizmos.OnRotate += TransformGizmos_OnRotate;
                    ActionManager.Instance.TransformGizmos.OnScale += TransformGizmos_OnScale;
                }
                break;
            case GaldaNex.TrackType.Carousel:
                if (eventType == GaldaNex.EventType.CarouselScrollTo || eventType == GaldaNex.EventType.CarouselSet)
                {
                    // The item drop is refilled from the track's carousel and set to its first
                    // item.
                    dialogController.ScrollToItemDrop.choices.Clear();
                    GaldaNex.Carousel carousel = currentScene.carouselList.Find(x => x.id == currentTrack.SimpleItemName());
                    foreach (GaldaNex.Item carouselItem in carousel.itemList)
                    {
                        dialogController.ScrollToItemDrop.choices.Add(carouselItem.id);
                    }
                    if (dialogController.ScrollToItemDrop.choices.Count > 0)
                    {
                        dialogController.ScrollToItemDrop.SetValueWithoutNotify(carousel.itemList[0].id);
                    }
                }
                break;
        }
        UIManager.ShowAndInitializeWindow<TimelineDialogController, (GaldaNex.EventType, object)>((currentEvent.Type, currentEvent));
    }

    /// <summary>
    /// Snaps the event so it ends where the nearest later event starts. Among other events starting
    /// after the slider value the smallest start wins, and the new start is that start minus the
    /// duration. Example: others at 4 and 9, slider 2 and duration 1.5 give 2.5. With no later
    /// event the slider stays; the value is set without notification.
    /// </summary>
    private void DialogController_OnRightSideButton()
    {
        float min = float.MaxValue;
        int minIndex = -1;
        for (int i = 0; i < currentTrack.Events.Count; i++)
        {
            if (currentTrack.Events[i].EventIndex != currentEvent.EventIndex &&
                currentTrack.Events[i].StartTime > dialogController.StartTimeSlider.value)
            {
                if (currentTrack.Events[i].StartTime < min)
                {
                    min = currentTrack.Events[i].StartTime;
                    minIndex = i;
                }
            }
        }
        if (minIndex >= 0)
            dialogController.StartTimeSlider.SetValueWithoutNotify(currentTrack.Events[minIndex].StartTime - dialogController.DurationSlider.value);
    }

    /// <summary>
    /// Snaps the event start to the end of the latest earlier event, a tie on start going to the
    /// longer event; with none the start goes to 0. Example: others at 1 lasting 2 and at 3 lasting
    /// 1, with the slider at 5, give 4. Unlike the right side, this sets the slider with
    /// notification.
    /// </summary>
    private void DialogController_OnLeftSideButton()
    {
        float max = -1f, maxDuration = -1f;
        int maxIndex = -1;
        for (int i = 0; i < currentTrack.Events.Count; i++)
        {
            if (currentTrack.Events[i].EventIndex != currentEvent.EventIndex &&
                currentTrack.Events[i].StartTime < dialogController.StartTimeSlider.value)
            {
                if (currentTrack.Events[i].StartTime > max ||
                    (currentTrack.Events[i].StartTime == max && currentTrack.Events[i].Duration > maxDuration))
                {
                    max = currentTrack.Events[i].StartTime;
                    maxDuration = currentTrack.Events[i].Duration;
                    maxIndex = i;
                }
            }
        }
        if (maxIndex >= 0)
            dialogController.StartTimeSlider.value = currentTrack.Events[maxIndex].StartTime +
                currentTrack.Events[maxIndex].Duration;
        else
            dialogController.StartTimeSlider.value = 0f;
    }

    /// <summary>
    /// Commits the dialog to currentEvent. After checking that type and operation match, a new
    /// non-movie event is bound to its scene objects by OnAddEventInit; movie events were bound in
    /// OnAddElement. Start and end come from the sliders, then each type reads its own fields. The
    /// edit then propagates: Format mode updates the group, a confirmed shift moves other events,
    /// otherwise the bar is resized and an overlap restores the snapshot.
    /// </summary>
    private void DialogController_OnApplyButton(GaldaNex.EventType eventType)
    {
        if (currentEvent.Type != eventType)
        {
            Debug.LogError($"currentEvent.Type = {currentEvent.Type} diverso da eventType = {eventType}{Environment.NewLine}" +
                "Questo non dovrebbe succedere nella DialogController_OnApplyButton");
            return;
        }
        if (timelineOperation != TimelineOperation.AddEvent && timelineOperation != TimelineOperation.EditEvent)
        {
            Debug.LogError($"currentOperation = {timelineOperation} diverso da AddEvent e EditEvent{Environment.NewLine}" +
                "Questo non dovrebbe succedere nella DialogController_OnApplyButton");
            return;
        }
        if (timelineOperation == TimelineOperation.AddEvent && currentEvent.Type != GaldaNex.EventType.MoviePlay)
        {
            OnAddEventInit(eventType);
        }

        // The snapshot's times are read before the event changes, since shifting is measured from
        // where the event used to be.
        float previousStart = currentEventBeforeChanges.StartTime;
        float previousEnd = currentEventBeforeChanges.EndTime;

        currentEvent.StartTime = dialogController.StartTimeSlider.value;
        currentEvent.EndTime = currentEvent.StartTime + dialogController.DurationSlider.value;
        currentEvent.Format.CanBeEdited = dialogController.EditInFormat.value;

        switch (eventType)
        {
            // These types act at one instant, so their end equals their start.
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
                currentEvent.EndTime = currentEvent.StartTime;
                break;

            case GaldaNex.EventType.SlideSet:
                // A failed check reopens the dialog with the event as it is and leaves edited
                // untouched.
                if (dialogController.SlideController.PathsNumber() < 2)
                {
                    Engine.Message($"Bisogna specificare almeno 2 immagini per eseguire un'operazione di Sliding");
                    UIManager.ShowAndInitializeWindow<TimelineDialogController, (GaldaNex.EventType, object)>((currentEvent.Type, currentEvent));
                    return;
                }
                if (currentEvent.SlideSetEvent.Image.CurrentObjectMaterial == null)
                {
                    Engine.Message($"Bisogna specificare il materiale su cui applicare l'operazione di Sliding");
                    UIManager.ShowAndInitializeWindow<TimelineDialogController, (GaldaNex.EventType, object)>((currentEvent.Type, currentEvent));
                    return;
                }

                currentEvent.EndTime = currentEvent.StartTime;
                currentEvent.SlideSetEvent.FilePaths = new List<string>(dialogController.SlideController.GetPaths());
                // The slide set is built only when the layout text names a value of the layout
                // enum.
                if (Enum.TryParse(dialogController.SlideController.Layout.value, out currentEvent.SlideSetEvent.Layout))
                    currentEvent.SlideSetEvent.Create();

                break;

            case GaldaNex.EventType.GoToPage:
                currentEvent.EndTime = currentEvent.StartTime;
                dialogController.SlideController.GetGoTo(currentEvent.SlideEvent);
                OnFormatBook();
                break;

            case GaldaNex.EventType.NextPage:
            case GaldaNex.EventType.PreviousPage:
                OnFormatBook();
                break;

            case GaldaNex.EventType.PlayPages:
                dialogController.SlideController.GetPlay(currentEvent.SlideEvent);
                OnFormatBook();
                break;
            case GaldaNex.EventType.Overlay:
                // Once applied, the overlay's end rectangle and dynamic path handles are hidden.
                currentEvent.Overlay.Track.EndRect.style.display = currentEvent.Overlay.Track.DynamicPath.style.display = DisplayStyle.None;
                break;

            case GaldaNex.EventType.Performer:
                // The performer type decides which dialog fields are stored: an image index, movie
                // settings or live camera settings.
                Enum.TryParse(dialogController.PerformerWindow.PerformerTypeDrop.value, out currentEvent.Performer.type);
                switch (currentEvent.Performer.type)
                {
                    case PerformerPlay.PerformerType.IMAGE:
                        currentEvent.Performer.imageIndex = dialogController.PerformerWindow.SelectImageDrop.index;
                        break;
                    case PerformerPlay.PerformerType.MOVIE:
                    case PerformerPlay.PerformerType.DCK_MOVIE:
                        currentEvent.Performer.moviePath = dialogController.PerformerWindow.MovieFileBrowser.Text;
                        currentEvent.Performer.movieStartTime = dialogController.PerformerWindow.MovieStartTime.value;
                        currentEvent.Performer.movieVolume = dialogController.PerformerWindow.MovieVolume.value;
                        currentEvent.Performer.hideOnEnd = dialogController.PerformerWindow.HideOnEnd.value;
                        break;
                    case PerformerPlay.PerformerType.LIVECAMERA:
                    case PerformerPlay.PerformerType.DCK_LIVECAMERA:
                        currentEvent.Performer.camera.LiveCameraName = dialogController.PerformerWindow.SelectLiveCameraDrop.value;
                        currentEvent.Performer.camera.LiveCameraIndex = dialogController.PerformerWindow.SelectLiveCameraDrop.index;
                        currentEvent.Performer.camera.Deinterlace = dialogController.PerformerWindow.DeinterlaceToggle.value;
                        break;
                }
                currentEvent.Performer.flip = dialogController.PerformerWindow.FlipHorizontalToggle.value;

                // A chroma key is stored only when the type drop holds a valid type name.
                if (Enum.TryParse(dialogController.PerformerWindow.ChromaKeyTypeDrop.value, out GaldaNex.ChromaKeyType ckType))
                    currentEvent.Performer.chromaKeyId = new GaldaNex.ChromaKeyId(ckType, dialogController.PerformerWindow.ChromaKeyNameDrop.value);
                
                Performer.Play.SetPerformer(currentEvent.Performer, true, true);

                if (currentEvent.Performer.TypeIsMovie)
                    Performer.Play.videoPlayer.time = currentEvent.Performer.movieStartTime + IVE_Timeline.Instance.CurrentTime * currentEvent.Duration;
                break;

            case GaldaNex.EventType.CameraMove:
                // Stored as text: 1 or 0 for the set-view toggle, and the interpolation mode name
                // in Field.
                currentEvent.Value = dialogController.SetViewToggle.value ? "1" : "0";
                currentEvent.Field = dialogController.InterpolationMode.value;
                break;

            case GaldaNex.EventType.CarouselScroll:
                // The scroll direction is stored as Left or Right and the step count as text.
                currentEvent.Field = dialogController.ScrollLeftToggle.value ? "Left" : "Right";
                currentEvent.Value = dialogController.StepToScrollSlider.value.ToString();
                break;
            case GaldaNex.EventType.CarouselSet:
            case GaldaNex.EventType.CarouselScrollTo:
                currentEvent.Value = dialogController.ScrollToItemDrop.value;
                break;

            case GaldaNex.EventType.ChartAnimation:
                var cluster = currentEvent.GetCluster();
                if (cluster != null)
                {
                    // For Score clusters each stand with a matching dialog label gets the typed
                    // score, or its current point score when the text does not parse. Stands
                    // without a matching label are skipped, so Values can hold fewer entries than
                    // Stands.
                    if (cluster.Type == DataSetType.Score)
                    {
                        currentEvent.StandParameters.Values.Clear();
                        for (int i = 0; i < cluster.Stands.Count; i++)
                        {
                            var stand = dialogController.Score.Find(x => x.label == cluster.Stands[i].name);
                            if (stand != null)
                            {
                                if (!float.TryParse(stand.value, out float score))
                                    score = cluster.Point[i].Score;
                                cluster.Stands[i].Score = score;

                                currentEvent.StandParameters.Values.Add(score);
                            }
                        }
                    }
                    else
                    {
                        if (cluster.Type == DataSetType.Bar)
                            currentEvent.Component = dialogController.BarModeDrop.value;
                        else if (cluster.Type == DataSetType.Pie)
                            currentEvent.Component = dialogController.PieModeDrop.value;
                        else
                            currentEvent.Component = "";
                        // Invariant formatting keeps a dot as decimal separator under any system
                        // culture, so the pair reads back the same, e.g. (0.5,1).
                        currentEvent.Field = FormattableString.Invariant($"({dialogController.LabelInTimeSlider.value},{dialogController.LabelOutTimeSlider.value})");
                    }
                }

                break;

            case GaldaNex.EventType.ChartIndex:
                currentEvent.Field = dialogController.UpdateVerticalAxisDrop.value;
                currentEvent.Value = dialogController.DateIndexSlider.value.ToString();
                currentEvent.EndTime = currentEvent.StartTime;
                break;

            case GaldaNex.EventType.ChartShowLabel:
                currentEvent.Value = dialogController.ShowLabelToggle.value ? "1" : "0";
                currentEvent.EndTime = currentEvent.StartTime;
                break;

            case GaldaNex.EventType.ChartSwitch:
                // Component holds the in and out effects, Field the fade times, and Value the two
                // sliding amounts with three decimals. The end is start plus both fade times, the
                // same rule OnElementChanged applies after a drag.
                currentEvent.Component = "(" + dialogController.EffectInDrop.value + "," + dialogController.EffectOutDrop.value + ")";
                currentEvent.Field = FormattableString.Invariant($"({dialogController.FadeInTimeSlider.value},{dialogController.FadeOutTimeSlider.value})");
                currentEvent.Value = new Vector2(dialogController.EffectInSlidingSlider.value, dialogController.EffectOutSlidingSlider.value).ToString("0.000");
                currentEvent.EndTime = currentEvent.StartTime + dialogController.FadeInTimeSlider.value + dialogController.FadeOutTimeSlider.value;
                break;

            case GaldaNex.EventType.CustomFX:
                currentEvent.Component = dialogController.ComponentField.value;
                currentEvent.Field = dialogController.CustomFXField.value;
                // For a mesh renderer the materials are reinitialised only when the chosen effect
                // differs from the stored one.
                if (currentEvent.Component.ToLower() == "meshrenderer")
                {
                    if (currentEvent.Value != dialogController.SelectEffectDrop.value)
                    {
                        currentEvent.InitMaterials();
                        currentEvent.Value = dialogController.SelectEffectDrop.value;
                    }
                }
                else
                    currentEvent.Value = dialogController.ValueField.value;
                break;
            case GaldaNex.EventType.MoviePlay:
                currentEvent.Movie.materialIndex = dialogController.MovieController.ApplyOnController.MaterialIndexSlider.value;
                currentEvent.Movie.movieStartTime = dialogController.MovieStartTime.value;
                // The movie is created on its object only when the event is new.
                if (timelineOperation == TimelineOperation.AddEvent)
                    currentEvent.Movie.CreateMovieOnObject(currentScene, currentEvent.Object3d);
                break;

            case GaldaNex.EventType.ObjectMove:
                // Value holds nine numbers: position, Euler rotation and scale. They start as the
                // object's local transform, or zero without an object. In Relative mode the dialog
                // values replace them; in camera mode the button handler switches back to world
                // axes first, the object returns to its previous place and the position is the
                // offset from there.
                currentEvent.Field = dialogController.TransformationDrop.value;

                Vector3 pos = Vector3.zero;
                Vector3 rot = Vector3.zero;
                Vector3 scale = Vector3.zero;

                if (currentEvent.Object3d)
                {
                    pos = currentEvent.Object3d.transform.localPosition;
                    rot = currentEvent.Object3d.transform.localEulerAngles;
                    scale = currentEvent.Object3d.transform.localScale;
                }


                if (currentEvent.Field.ToLower() == "relative")
                {
                    if (GlobalCoordinate)
                        pos = dialogController.ObjectMovePositionController.GetValue();
                    else
                    {
                        DialogController_OnObjectMoveCoordinateButtonClicked(true);
                        IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, false, true, out GaldaNex.Place prevPlace, out bool localPos);
                        pos = dialogController.ObjectMovePositionController.GetValue() - currentEvent.Object3d.transform.position;
                    }
                    rot = dialogController.ObjectMoveRotationController.GetValue();
                    scale = dialogController.ObjectMoveScaleController.GetValue();
                }

                // Example: position (1,0,0), no rotation and unit scale give (1,0,0,0,0,0,1,1,1).
                currentEvent.Value = FormattableString.Invariant($"({pos.x},{pos.y},{pos.z},{rot.x},{rot.y},{rot.z},{scale.x},{scale.y},{scale.z})");
                break;
        }

        // The duration is derived last, after each type may have moved the end.
        currentEvent.Duration = currentEvent.EndTime - currentEvent.StartTime;

        if (IsFormat)
            UpdateFormat(previousEnd);
        else if (eventShiftData.Confirmed)
            EventShift(previousStart, previousEnd);
        else
        {
            if (!ChangeEventShape(eventType, currentEvent.StartTime, currentEvent.Duration))
            {
                Engine.Message("Non si possono apportare i cambiamenti richiesti in quanto l'evento editato " +
                   "va a sovrapporsi ad altri eventi della traccia." + Environment.NewLine +
                   "Viene ristabilita la situazione con i valori precedenti.");
                currentEvent.CopyFrom(currentEventBeforeChanges);
            }
        }
        // edited is refreshed before the dialog closes, because closing sets timelineOperation to
        // None and UpdateEdited initialises only new events.
        UpdateEdited();
        DialogController_Close();
        OnTrackerMoving();
    }

    /// <summary>
    /// Restores type-specific parts from the saved copy of the event in original: performer
    /// settings, movie settings and URL, overlay state and sort order, or an audio file swap. Event
    /// times are not restored; the bar is redrawn with the event's present start and duration.
    /// </summary>
    private void DialogController_OnResetButton(GaldaNex.EventType type)
    {
        var evt = original.OrderedEvents.Find(x => x.ItIsMe(currentEvent));
        if (type == GaldaNex.EventType.Performer)
        {
            Performer.Play.videoPlayer.Pause();
            if (evt != null)
            {
                currentEvent.Performer.CopyFrom(evt.Performer);
                dialogController.BasePerformer.UpdatePerformer(evt.Performer);
            }
        }
        else if (type == GaldaNex.EventType.MoviePlay)
        {
            if (evt != null)
            {
                evt.Movie.Ive_Movie.ResetUrl();
                currentEvent.Movie.CopyFrom(evt.Movie);
                currentEvent.Movie.Reset();
            }
        }
        else if (type == GaldaNex.EventType.Overlay)
        {
            currentEvent.Overlay.Track.Reset();
            dialogController.Overlay.Reset();
            OverlayController.Instance.ResetSort(edited);
            // In Format mode the overlay text is pushed to every event of the group.
            if (IsFormat)
            {
                foreach (var item in currentEvent.Format.Group)
                {
                    item.Overlay.UpdateText(currentEvent.Overlay.Text);
                }
            }

        }
        else if (type == GaldaNex.EventType.AudioPlay)
        {
            // The before and after items are swapped and ModifyAudioTrack runs again, so the track
            // goes back to its previous file and clip.
            if (OriginalTrackItem != EditedTrackItem)
            {
                GaldaNex.Track track = original.Tracks.Find(x => x.ItIsMe(GaldaNex.TrackType.Audio, OriginalTrackItem));
                if (track != null)
                {
                    CurrentAudioClip = track.AudioClip;
                    string temp = EditedTrackItem;
                    EditedTrackItem = OriginalTrackItem;
                    OriginalTrackItem = temp;
                    ModifyAudioTrack();
                }
            }
        }
        ChangeEventShape(type, currentEvent.StartTime, currentEvent.Duration);
        DialogController_Close();
        OnTrackerMoving();
    }

    private void DialogController_OnEventShapeChanged(GaldaNex.EventType eventType, float start, float duration)
    {
        ChangeEventShape(eventType, start, duration);
    }

    /// <summary>
    /// Asks the controller to redraw the event bar; a false result means the new shape overlaps
    /// other events on the track. Performer bars carry the performer type as a suffix.
    /// </summary>
    private bool ChangeEventShape(GaldaNex.EventType eventType, float start, float duration)
    {
        string suffix = eventType == GaldaNex.EventType.Performer ? currentEvent.Performer.type.ToString() : null;
        return controller.EditTrackElement(currentTrack.Type, currentTrack.Item, eventType, currentEvent.EventIndex,
            start, duration, suffix);
    }

    /// <summary>
    /// Ends the dialog session. For ObjectMove on a real object, a non-carousel object's current
    /// transform becomes the event's InitialPlace while a carousel item is previewed again; the
    /// gizmo handlers added in OnEventSettings are removed and the axes hidden. The operation
    /// returns to None in every case.
    /// </summary>
    private void DialogController_Close()
    {
        if (currentEvent != null && currentEvent.Type == GaldaNex.EventType.ObjectMove && (bool)currentEvent.Object3d)
        {
            // Raycastable Area
            if (!currentScene.IsCarouselItem(currentEvent.Object3d, out _, out _))
                currentEvent.InitialPlace.SetTransform(currentEvent.Object3d.transform);
            else
                IVE_Timeline.Instance.Timeline(edited, controller.CurrentTime, true);
            // End Raycastable Area
            ActionManager.Instance.TransformGizmos.OnBegin -= TransformGizmos_OnBegin;
            ActionManager.Instance.TransformGizmos.OnDrag -= TransformGizmos_OnDrag;
            if (UsingSelfRotate)
                ActionManager.Instance.TransformGizmos.OnSelfRotate -= TransformGizmos_OnSelfRotate;
            else
                ActionManager.Instance.TransformGizmos.OnRotate -= TransformGizmos_OnRotate;
            ActionManager.Instance.TransformGizmos.OnScale -= TransformGizmos_OnScale;

            ActionManager.Instance.HideAxes();
        }

        timelineOperation = TimelineOperation.None;
    }

    /// <summary>
    /// Binds a new event to the scene objects it acts on, resolved from the track item: carousels,
    /// animations, scenes, views and splines by id or name, objects and charts by path. Object
    /// events copy InitialPlace and InitialState from the track's first event, which exists because
    /// AddEventToTimeline added the new event before the dialog opened.
    /// </summary>
    private void OnAddEventInit(GaldaNex.EventType eventType)
    {
        string itemName = currentTrack.SimpleItemName();

        switch (eventType)
        {
            case GaldaNex.EventType.CarouselSet:
            case GaldaNex.EventType.CarouselScroll:
            case GaldaNex.EventType.CarouselAttach:
                currentEvent.Carousel = currentScene.carouselList.Find(x => x.id == itemName);
                break;
            case GaldaNex.EventType.CarouselScrollTo:
                currentEvent.Carousel = currentScene.carouselList.Find(x => x.id == itemName);
                if (dialogController.ScrollToItemDrop.value.Length > 0)
                {
                    currentEvent.Carousel.WheelCarousel.Scroll.SetObject(dialogController.ScrollToItemDrop.value);
                }
                break;
            case GaldaNex.EventType.CarouselDetach:
                currentEvent.Carousel = currentScene.carouselList.Find(x => x.id == itemName);
                // A detach event records which carousel item and animation are current at the
                // moment it is created.
                currentEvent.Carousel.GetCurrentItem(out currentEvent.carouselItem, out currentEvent.carouselAnimation);
                break;
            case GaldaNex.EventType.AnimationPlay:
            case GaldaNex.EventType.AnimationPlayBack:
            case GaldaNex.EventType.AnimationStop:
            case GaldaNex.EventType.AnimationReset:
                currentEvent.Animation = currentScene.animationList.Find(x => x.name == itemName);
                break;
            case GaldaNex.EventType.ObjectMove:
            case GaldaNex.EventType.ObjectShow:
            case GaldaNex.EventType.ObjectHide:
            case GaldaNex.EventType.ObjectReset:
            case GaldaNex.EventType.ObjectResetState:
            case GaldaNex.EventType.CustomFX:
                GameObject obj = currentScene.Find(currentTrack.Item, out _, out _);
                currentEvent.Object3d = obj;
                if (currentEvent.Object3d != null)
                {
                    currentEvent.InitialPlace.CopyFrom(currentTrack.Events[0].InitialPlace);
                    currentEvent.InitialState = currentTrack.Events[0].InitialState;
                }

                if (currentEvent.Type == GaldaNex.EventType.CustomFX)
                    currentEvent.InitMaterials();
                break;

            case GaldaNex.EventType.SceneSet:
                currentEvent.Scene = IVE_Main.manager.GetSceneById(itemName);
                break;

            case GaldaNex.EventType.ViewSet:
                currentEvent.View = currentScene.viewList.Find(x => x.id == itemName);
                break;
            case GaldaNex.EventType.Spline:
                currentEvent.Spline = currentScene.Splines.Find(x => x.id == itemName);
                break;

            case GaldaNex.EventType.CameraMove:
                edited.SetCamera(ref currentEvent, currentScene);
                break;
            case GaldaNex.EventType.ChartSet:
            case GaldaNex.EventType.ChartSwitch:
            case GaldaNex.EventType.ChartIndex:
            case GaldaNex.EventType.ChartAnimation:
            case GaldaNex.EventType.ChartShowLabel:
                currentEvent.Object3d = currentScene.Find(currentTrack.Item, out _, out _);
                if (currentEvent.Object3d != null)
                {
                    // Chart events cache the bar, graph and pie managers found under the chart
                    // object, plus the chart's label state.
                    currentEvent.BarManager = currentEvent.Object3d.GetComponentInChildren<IVE_Bar_Manager>();
                    currentEvent.GraphManager = currentEvent.Object3d.GetComponentInChildren<IVE_Graph_Manager>();
                    currentEvent.PieManager = currentEvent.Object3d.GetComponentInChildren<IVE_Pie_Manager>();

                    IVE_AnyChart_Manager acManager = currentEvent.GetChartManager();
                    if (acManager != null)
                    {
                        currentEvent.InitialChartIveLabelState = acManager.IveLabel.Show;
                        if (currentEvent.Type == GaldaNex.EventType.ChartIndex)
                            currentEvent.InitialChartIndex = dialogController.DateIndexSlider.value;
                        else
                            currentEvent.InitialChartIndex = acManager.CurrentDateIndex;
                    }
                }

                break;

            case GaldaNex.EventType.MoviePlay:
                GameObject parent = currentScene.Find(currentTrack.Item, out _, out _);
                if (parent)
                {
                    GaldaNex.Item itm = currentScene.object3dList.Find(x => x.go == parent);
                    if (itm != null)
                        currentEvent.Track.IVE_Movie = itm.go.GetComponent<IVE_Movie>();
                }
                currentEvent.Object3d = parent;
                // The event starts from the movie settings of the item it plays on.
                currentEvent.Movie.CopyFrom(parent.GetComponent<IVE_Item>().Item.movie);
                break;
            case GaldaNex.EventType.Performer:
                break;
            case GaldaNex.EventType.AudioPlay:
                break;
            case GaldaNex.EventType.ImageApply:
                break;
        }
    }
    #endregion

    #region EventShifting

    /// <summary>
    /// Propagates an applied edit in Format mode, and only when the event may be edited in the
    /// format. The group is updated; when the end moved, every other event ending at or after the
    /// old end moves by the same amount. Example: an end moving from 10 to 12 shifts an event
    /// ending at 11 by 2 and leaves one ending at 9. The controller is rebuilt, keeping the
    /// playhead.
    /// </summary>
    private void UpdateFormat(float previousEnd)
    {
        if (!currentEvent.Format.CanBeEdited) // Update would be made only if the group corresponding to this track is locked
            return;

        currentTrack.UpdateFormatGroup(currentEvent);

        float tBetween = currentEvent.EndTime - previousEnd;

        if (tBetween == 0f)
            return;

        for (int i = edited.OrderedEvents.Count - 1; i >= 0; i--)
        {
            GaldaNex.Event e = edited.OrderedEvents[i];
            // Marks are cleared on every event in the same pass, so values from an earlier shift
            // are not reused.
            e.Format.ToBeShiftedBy = 0f;
            if (!e.ItIsMe(currentEvent) && e.EndTime >= previousEnd)
            {
                // Grouped events are only marked here; the second loop moves each marked group
                // through its track.
                if (e.Format.HasGroup)
                    e.Format.ToBeShiftedBy = tBetween;
                else
                    Shift(e, tBetween);
            }
        }

        for (int i = edited.OrderedEvents.Count - 1; i >= 0; i--)
        {
            GaldaNex.Event e = edited.OrderedEvents[i];
            if (e.Format.HasGroup && e.Format.ToBeShiftedBy != 0f)
                e.Track.ShiftFormatGroup(e);
        }

        float currentTime = controller.CurrentTime;
        controller.Initialize(edited);
        controller.SetCurrentTime(currentTime);
    }

    /// <summary>
    /// Moves other events by eventShiftData.ShiftTime after a confirmed shift. The first pass
    /// checks each event that would move, with its whole format group, and refuses the shift if any
    /// start would drop below 0, before anything has changed. The second pass moves ungrouped
    /// events and marks grouped ones, and the third moves the marked groups through their tracks.
    /// Example: a shift of -3 with an event at 2 is refused.
    /// </summary>
    private void EventShift(float previousStart, float previousEnd)
    {
        if (!eventShiftData.Confirmed) // safety check
            return;

        for (int i = edited.OrderedEvents.Count - 1; i >= 0; i--) // traverse all events of the timeline from the last to the first
        {
            GaldaNex.Event e = edited.OrderedEvents[i];
            if (ToBeShifted(e, previousStart, previousEnd))
            {
                bool negative = e.StartTime + eventShiftData.ShiftTime < 0f;
                if (e.Format.HasGroup)
                {
                    foreach (GaldaNex.Event groupEvent in e.Format.Group)
                        if (groupEvent.StartTime + eventShiftData.ShiftTime < 0f)
                        {
                            negative = true;
                            break;
                        }
                }

                if (negative) // because we do not want to go back in tims
                {
                    MessageController.Data data = new MessageController.Data
                    {
                        Text = $"L'operazione non puo' essere effettuata." +
                        $"{Environment.NewLine}Vi sono eventi che, per effetto della traslazione," +
                        $"{Environment.NewLine}avrebbero uno StartTime minore di zero."
                    };
                    UIManager.ShowAndInitializeWindow<MessageController, MessageController.Data>(data);
                    return; // exit from function
                }
            }
        }

        bool shiftEvents = false;
        for (int i = edited.OrderedEvents.Count - 1; i >= 0; i--)
        {
            GaldaNex.Event e = edited.OrderedEvents[i];
            e.Format.ToBeShiftedBy = 0f;
            if (ToBeShifted(e, previousStart, previousEnd))
            {
                if (e.Format.HasGroup) // if an event of the to-be-shifted is locked to a group, the time differential will be added at the end
                    e.Format.ToBeShiftedBy = eventShiftData.ShiftTime;
                else
                    Shift(e, eventShiftData.ShiftTime);
                shiftEvents = true;
            }
        }

        if (shiftEvents)
        {
            for (int i = edited.OrderedEvents.Count - 1; i >= 0; i--)
            {
                GaldaNex.Event e = edited.OrderedEvents[i];
                if (e.Format.HasGroup && e.Format.ToBeShiftedBy != 0f)
                    e.Track.ShiftFormatGroup(e);
            }
            // The controller is rebuilt only when something moved.
            controller.Initialize(edited);
        }
    }

    /// <summary>
    /// Condition[0] lets other tracks take part, Condition[1] or [2] lets the edited track take
    /// part, and only Condition[1] includes the edited event itself. The first set flag among [3]
    /// to [7] then picks events: all, ending at or after the old end, starting at or after the old
    /// end, starting at or after the old start, ending at or after the old start. Example: with [4]
    /// and an old end of 10, an event ending at 12 moves and one ending at 8 does not.
    /// </summary>
    private bool ToBeShifted(GaldaNex.Event e, float previousStart, float previousEnd)
    {
        bool allTracks = eventShiftData.Condition[0];
        bool allEvents = eventShiftData.Condition[1] || eventShiftData.Condition[2];

        bool allOther = eventShiftData.Condition[1];
        if (e.Track.ItIsMe(currentTrack))
        {
            if (!allEvents)
                return false;
        }
        else if (!allTracks)
            return false;


        if ((e.ItIsMe(currentEvent)) && !allOther)
            return false;
        // dopo i check relativi alla traccia, alla tipologia degli eventi ed all'event che si e' modificato
        // devo passare a fare i controlli di quali event considerare in base all'opzione scelta con le radioButton
        if (eventShiftData.Condition[3])
            return true;
        else if (eventShiftData.Condition[4] && e.EndTime >= previousEnd)
            return true;
        else if (eventShiftData.Condition[5] && e.StartTime >= previousEnd)
            return true;
        else if (eventShiftData.Condition[6] && e.StartTime >= previousStart)
            return true;
        else if (eventShiftData.Condition[7] && e.EndTime >= previousStart)
            return true;

        return false;
    }

    /// <summary>
    /// Moves both ends by delta, keeping the duration.
    /// </summary>
    private void Shift(GaldaNex.Event e, float delta)
    {
        e.StartTime += delta;
        e.EndTime += delta;
    }

    /// <summary>
    /// Only a Book track in Format mode takes the dialog's file paths into its slide set.
    /// </summary>
    private void OnFormatBook()
    {
        if (!IsFormat || currentTrack.Type != GaldaNex.TrackType.Book)
            return;

        currentEvent.SlideSetEvent.FilePaths = new List<string>(dialogController.SlideController.GetPaths());
    }

    /// <summary>
    /// Format mode offers a dialog for any event on Performer, Movie, Audio, Overlay and Book
    /// tracks, and for SlideSet on Slide tracks; everything else is fixed.
    /// </summary>
    public bool IsEditableFormat(GaldaNex.TrackType t, GaldaNex.EventType e)
    {
        if (t == GaldaNex.TrackType.Performer || t == GaldaNex.TrackType.Movie || t == GaldaNex.TrackType.Audio || t == GaldaNex.TrackType.Overlay
            || t == GaldaNex.TrackType.Book)
            return true;
        if (t == GaldaNex.TrackType.Slide && e == GaldaNex.EventType.SlideSet)
            return true;
        return false;
    }
    #endregion

    #region AddEventToTimeline

    private void OnAddElementOverlap(GaldaNex.TrackType trackType, string item, int eventId, float start, float duration)
    {
        Engine.Message("Non si puo' aggiunger l'evento nella posizione scelta" +
            $"{Environment.NewLine}Start: {start:F2}; Duration: {duration:F2};" +
            $"{Environment.NewLine}in quanto va a sovrapporsi ad altri eventi della traccia.");
    }

    /// <summary>
    /// Starts adding an event after a bar is drawn on a track; the new currentEvent spans the drawn
    /// range. Tracks with several event types show a selection window whose choice continues in
    /// SelectionController_OnItemSelected. Single-type tracks set the type and go straight to
    /// AddEventToTimeline. An unknown track removes the bar again.
    /// </summary>
    private void OnAddElement(GaldaNex.TrackType trackType, string item, int eventId, float start, float duration)
    {
        currentTrack = edited.Tracks.Find(x => x.Type == trackType && x.Item == item);
        if (currentTrack == null)
        {
            Debug.LogError($"Non trovo la traccia di tipo {trackType} per l'item {item}{Environment.NewLine}" +
                "Questo non dovrebbe succedere nella OnAddElement");
            controller.RemoveElement(trackType, item, eventId);
            return;
        }
        timelineOperation = TimelineOperation.AddEvent;
        currentEvent = new GaldaNex.Event()
        {
            Track = currentTrack,
            TrackItem = currentTrack.Item,
            EventIndex = eventId,
            StartTime = start,
            EndTime = start + duration,
        };

        List<string> li = new List<string>();
        switch (trackType)
        {
            case GaldaNex.TrackType.Object:
                li = new List<string>() {
                    GaldaNex.EventType.ObjectShow.ToString(),
                    GaldaNex.EventType.ObjectHide.ToString(),
                    GaldaNex.EventType.ObjectMove.ToString(),
                    GaldaNex.EventType.ObjectReset.ToString(),
                    GaldaNex.EventType.ObjectResetState.ToString(),
                };
                break;
            case GaldaNex.TrackType.Book:
                li = new List<string>() {
                    GaldaNex.EventType.NextPage.ToString(),
                    GaldaNex.EventType.PreviousPage.ToString(),
                    GaldaNex.EventType.GoToPage.ToString(),
                    GaldaNex.EventType.PlayPages.ToString(),
                };
                currentEvent.SlideSetEvent.Type = trackType;
                break;
            case GaldaNex.TrackType.Slide:
                // A Slide track must open with SlideSet; later events offer page moves, and
                // SlideUnset only while the track has none.
                if (currentTrack.Events.Count == 0)
                    li = new List<string>()
                    {
                        GaldaNex.EventType.SlideSet.ToString()
                    };
                else
                {
                    li = new List<string>() {
                        GaldaNex.EventType.NextPage.ToString(),
                        GaldaNex.EventType.PreviousPage.ToString(),
                        GaldaNex.EventType.GoToPage.ToString(),
                        GaldaNex.EventType.PlayPages.ToString(),
                    };
                    if (currentTrack.FirstEvent(GaldaNex.EventType.SlideUnset) == null)
                        li.Add(GaldaNex.EventType.SlideUnset.ToString());
                }
                break;
            case GaldaNex.TrackType.Animation:
                li = new List<string>() {
                    GaldaNex.EventType.AnimationPlay.ToString(),
                    GaldaNex.EventType.AnimationPlayBack.ToString(),
                    GaldaNex.EventType.AnimationStop.ToString(),
                    GaldaNex.EventType.AnimationReset.ToString(),
                };
                break;
            case GaldaNex.TrackType.Carousel:
                li = new List<string>()
                {
                    GaldaNex.EventType.CarouselSet.ToString(),
                    GaldaNex.EventType.CarouselAttach.ToString(),
                    GaldaNex.EventType.CarouselDetach.ToString(),
                    GaldaNex.EventType.CarouselScroll.ToString(),
                    GaldaNex.EventType.CarouselScrollTo.ToString()
                };
                break;
            case GaldaNex.TrackType.Chart:
                {
                    li = new List<string>()
                    {
                        GaldaNex.EventType.ChartSet.ToString(),
                        GaldaNex.EventType.ChartSwitch.ToString()
                    };
                    GameObject parent = currentScene.Find(currentTrack.Item, out _, out _);
                    Cluster cluster = currentEvent.GetCluster();
                    // Chart animation is offered only when the event resolves to a cluster; date
                    // index and label events also need a cluster that is not of Score type.
                    if (cluster != null)
                    {
                        li.Add(GaldaNex.EventType.ChartAnimation.ToString());

                        if (cluster.Type != DataSetType.Score)
                        {
                            li.Add(GaldaNex.EventType.ChartIndex.ToString());
                            li.Add(GaldaNex.EventType.ChartShowLabel.ToString());
                        }
                    }
                    break;
                }

            case GaldaNex.TrackType.Overlay:
                li = new List<string>()
                {
                    GaldaNex.EventType.Overlay.ToString(),
                };
                break;
            case GaldaNex.TrackType.Scene:
                currentEvent.Type = GaldaNex.EventType.SceneSet;
                StartCoroutine(AddEventToTimeline());
                break;
            case GaldaNex.TrackType.Camera:
                currentEvent.Type = GaldaNex.EventType.CameraMove;
                StartCoroutine(AddEventToTimeline());
                break;
            case GaldaNex.TrackType.View:
                currentEvent.Type = GaldaNex.EventType.ViewSet;
                StartCoroutine(AddEventToTimeline());
                break;
            case GaldaNex.TrackType.Spline:
                currentEvent.Type = GaldaNex.EventType.Spline;
                currentEvent.Spline = currentScene.Splines.Find(x => x.id == currentEvent.TrackItem);
                // A spline event lasts as long as its spline, when the spline is found.
                if (currentEvent.Spline != null)
                    currentEvent.EndTime = currentEvent.StartTime + currentEvent.Spline.duration;
                StartCoroutine(AddEventToTimeline());
                break;
            case GaldaNex.TrackType.CustomFX:
                currentEvent.Type = GaldaNex.EventType.CustomFX;
                StartCoroutine(AddEventToTimeline());
                break;
            case GaldaNex.TrackType.Audio:
                currentEvent.Type = GaldaNex.EventType.AudioPlay;
                // A new AudioPlay event reuses the file of the track's first event.
                currentEvent.TrackItem = currentTrack.Events[0].TrackItem;
                StartCoroutine(AddEventToTimeline());
                break;
            case GaldaNex.TrackType.Image:
                currentEvent.Type = GaldaNex.EventType.ImageApply;
                // Image events are created from the track item before the dialog opens.
                currentEvent.Image.CreateEvent(currentScene, item);
                StartCoroutine(AddEventToTimeline());
                break;
            case GaldaNex.TrackType.Movie:
                currentEvent.Type = GaldaNex.EventType.MoviePlay;
                // Movie events are bound here, which is why the apply handler skips OnAddEventInit
                // for them.
                OnAddEventInit(currentEvent.Type);
                StartCoroutine(AddEventToTimeline());
                break;
            case GaldaNex.TrackType.Performer:
                currentEvent.Type = GaldaNex.EventType.Performer;
                StartCoroutine(AddEventToTimeline());
                break;
        }
        if (li.Count > 0)
        {
            selectionController.AssignCallback(null, SelectionController_OnCloseButton, SelectionController_OnItemSelected);
            selectionController.Initialize(li);
            selectionController.WindowController.SetTitleWindow("Select an Event Type");
            UIManager.ShowWindow<IveSelectionWindowController>(true);
        }
    }

    /// <summary>
    /// Sets the chosen event type and continues the addition. ObjectMove defaults to Relative, and
    /// a new Overlay event starts as a copy of the track's event with the highest index: with
    /// indices 0, 2 and 1 it copies event 2.
    /// </summary>
    private void SelectionController_OnItemSelected(string item)
    {
        UIManager.HideWindow(selectionController);
        // A name that does not parse leaves eventType at the enum's default value.
        Enum.TryParse(item, out GaldaNex.EventType eventType);
        currentEvent.Type = eventType;
        if (eventType == GaldaNex.EventType.ObjectMove)
        {
            currentEvent.Field = "Relative";
            dialogController.TransformationDrop.SetValueWithoutNotify(currentEvent.Field);
        }
        else if (currentEvent.IsOverlay)
        {
            currentEvent.Overlay = new GaldaNex.Overlay(currentTrack.TrackOverlay);
            if(currentTrack.Events.Count > 0)
            {
                var lastEvent = currentTrack.Events[0];
                foreach(var evt in currentTrack.Events)
                {
                    if (evt.EventIndex > lastEvent.EventIndex)
                        lastEvent = evt;
                }
                currentEvent.Overlay.CopyFrom(lastEvent.Overlay);
            }
        }
        StartCoroutine(AddEventToTimeline());
    }

    /// <summary>
    /// Adds the event to the track, waits a frame, initialises edited again and opens the settings
    /// dialog. timelineOperation is still AddEvent, so the dialog treats the event as new.
    /// </summary>
    private IEnumerator AddEventToTimeline()
    {
        currentTrack.Events.Add(currentEvent);
        yield return null;
        edited.Init(currentScene);
        OnEventSettings(currentTrack.Type, currentTrack.Item, currentEvent.Type, currentEvent.EventIndex);
    }

    /// <summary>
    /// Cancelling the type selection during an addition removes the drawn bar; the event had not
    /// been added to the track yet.
    /// </summary>
    private void SelectionController_OnCloseButton()
    {
        if (timelineOperation == TimelineOperation.AddEvent)
            controller.RemoveElement(currentTrack.Type, currentTrack.Item, currentEvent.EventIndex);
        timelineOperation = TimelineOperation.None;
    }

    #endregion

    #region AudioTrack
    /// <summary>
    /// Clears the clip first, so a failed load leaves it null for the callers to check.
    /// </summary>
    private IEnumerator LoadAudio(string file)
    {
        CurrentAudioClip = null;
        CoroutineWithData cd = new CoroutineWithData(this, IVE_Main.IVE_Loader.LoadAudio(file));
        yield return cd.coroutine;
        if (cd.result == null)
            yield break;
        CurrentAudioClip = (AudioClip)cd.result;
    }

    /// <summary>
    /// Records the current item as OriginalTrackItem when an event is selected, stores the new file
    /// as a path relative to the project in EditedTrackItem, and returns false when an Audio track
    /// already uses that path.
    /// </summary>
    private bool AudioTrackFromFile(string file)
    {
        // If a previous event is present, then it's a modification case
        if (currentEvent != null)
            OriginalTrackItem = currentEvent.TrackItem;
        EditedTrackItem = RelativePath(file);
        if (edited.Tracks.Find(x => x.ItIsMe(GaldaNex.TrackType.Audio, EditedTrackItem)) != null)
        {
            Engine.Message($"Esiste gia' una traccia del tipo {GaldaNex.TrackType.Audio} - {EditedTrackItem}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Creates an Audio track with one AudioPlay event at the playhead lasting the clip's length; a
    /// playhead of 3 and a 12.5 s clip give 3 to 15.5. The clip is registered for loudness in the
    /// scene, and the track is added to the controller and to edited.
    /// </summary>
    private IEnumerator LoadAudioAndAddEvent(string file)
    {
        if (!AudioTrackFromFile(file))
            yield break;
        // There isn't any event: it's addition case
        yield return StartCoroutine(LoadAudio(file));
        if (CurrentAudioClip == null) // impossible to load the audio clip
            yield break;

        try
        {
            currentTrack = new GaldaNex.Track()
            {
                Type = GaldaNex.TrackType.Audio,
                Item = EditedTrackItem,
            };

            currentEvent = new GaldaNex.Event()
            {
                Type = GaldaNex.EventType.AudioPlay,
                TrackItem = EditedTrackItem,
                Track = currentTrack,
                StartTime = controller.CurrentTime,
                EndTime = controller.CurrentTime + CurrentAudioClip.length,
                EventIndex = 0,
            };

            currentTrack.AudioClip = CurrentAudioClip;
            currentTrack.Events.Add(currentEvent);
            currentScene.AddLoudness(currentTrack.Item,
                new GaldaNex.LoudnessContainer()
                {
                    Type = GaldaNex.LoudnessType.AUDIO,
                    AudioClip = CurrentAudioClip,
                });

            controller.AddTrack(GaldaNex.TrackType.Audio, EditedTrackItem);
            controller.AddElementToTrack(currentEvent);

            edited.Tracks.Add(currentTrack);
            edited.Init(currentScene);
        }
        catch
        {
        }
    }

    /// <summary>
    /// When the file is refused, the file browser goes back to the event's current file, resolved
    /// against the project folder.
    /// </summary>
    private IEnumerator LoadAudioAndModifyTrack(string file)
    {
        if (!AudioTrackFromFile(file))
        {
            string folderPath = Path.GetDirectoryName(IveSceneManager);
            dialogController.AudioFileBrowser.Initialize(Path.GetFullPath(currentEvent.TrackItem, folderPath));
            yield break;
        }
        yield return StartCoroutine(LoadAudio(file));
        if (CurrentAudioClip == null) // impossible to load the audio clip
            yield break;
        ModifyAudioTrack();
    }

    /// <summary> Called when Audio item is selected among Audio files saved locally</summary>
    private void ModifyAudioTrack()
    {
        IVE_Timeline.Instance.ModifyAudioSource(OriginalTrackItem, EditedTrackItem);
        var t = controller.RemoveTrack(GaldaNex.TrackType.Audio, OriginalTrackItem);
        int idx = t.Item1; Color[] colors = t.Item2;
        if (idx < 0)
            return;
        controller.AddTrack(GaldaNex.TrackType.Audio, EditedTrackItem, idx);
        currentTrack.Item = EditedTrackItem;
        currentTrack.AudioClip = CurrentAudioClip;
        for (int i = 0; i < currentTrack.Events.Count; i++)
        {
            GaldaNex.Event evt = currentTrack.Events[i];
            evt.TrackItem = EditedTrackItem;
            controller.AddElementToTrack(evt);
        }
        controller.SetColors(GaldaNex.TrackType.Audio, EditedTrackItem, colors);
    }

    /// <summary>
    /// Returns filePath relative to the folder holding IveSceneManager, with platform separators;
    /// the path of a missing file comes back unchanged. Example: a scene in C:\Proj and the file
    /// C:\Proj\Audio\a.wav give Audio\a.wav.
    /// </summary>
    public string RelativePath(string filePath)
    {
        if (!File.Exists(filePath))
            return filePath;

        string projectFolder = Path.GetDirectoryName(IveSceneManager);
        Uri path1 = new(filePath);
        // The trailing separator makes the folder a directory URI; without it MakeRelativeUri
        // would measure from its parent and keep the folder name in the result.
        Uri path2 = new(projectFolder + "\\");
        Uri diff = path2.MakeRelativeUri(path1);

        // MakeRelativeUri returns forward slashes and escaped characters such as %20, so both are
        // converted back.
        return Uri.UnescapeDataString(diff.ToString().Replace('/', Path.DirectorySeparatorChar));
    }

    #endregion

    #region ObjectMove Transform

    public override bool GlobalCoordinate => dialogController.ObjectMovePositionController.GlobalCoordinate;

    /// <summary>
    /// Switches the position fields between world axes (global true) and camera axes. Going global,
    /// absolute mode shows the world position and relative mode the offset from the previous place.
    /// Going to camera axes, the start position is stored and the fields reset to zero, so later
    /// values are offsets along the camera axes; in relative mode the current offset is first
    /// applied to the object and kept in lastMovePosition.
    /// </summary>
    private void DialogController_OnObjectMoveCoordinateButtonClicked(bool global)
    {
        localPosition = false;
        if (global)
        {
            if (dialogController.TransformationDrop.value.ToLower() == "absolute")
            {
                dialogController.ObjectMovePositionController.SetValue(currentEvent.Object3d.transform.position);
                var pos = dialogController.ObjectMovePositionController.GetValue();
                var rot = dialogController.ObjectMoveRotationController.GetValue();
                var scale = dialogController.ObjectMoveScaleController.GetValue();
                DialogControllerObjectMovePosRotScale(pos, rot, scale);
            }
            else
            {
                IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, false, false, out GaldaNex.Place prevPlace, out localPosition);
                if (localPosition)
                    dialogController.ObjectMovePositionController.SetValue(currentEvent.Object3d.transform.localPosition - prevPlace.pos);
                else
                    dialogController.ObjectMovePositionController.SetValue(currentEvent.Object3d.transform.position - prevPlace.pos);
                // If the object is a Carousel Item, update his position after the drop Absolute/Relative changed
                if (currentScene.IsCarouselItem(currentEvent.Object3d, out _, out _))
                {
                    DialogController_OnObjectMovePosRotScale();
                }
            }
        }
        else
        {
            if (dialogController.TransformationDrop.value.ToLower() == "absolute")
            {
                cameraCoordinateStartPos = currentEvent.Object3d.transform.position;
                dialogController.ObjectMovePositionController.SetValue(Vector3.zero);
            }
            else
            {
                IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, false, true, out GaldaNex.Place prevPlace, out localPosition);
                lastMovePosition = dialogController.ObjectMovePositionController.GetValue();
                if (localPosition)
                {
                    currentEvent.InitialPlace.SetTransform(currentEvent.Object3d.transform);
                    currentEvent.Object3d.transform.localPosition += dialogController.ObjectMovePositionController.GetValue();
                    cameraCoordinateStartPos = currentEvent.Object3d.transform.localPosition;
                }
                else
                {
                    currentEvent.Object3d.transform.position += lastMovePosition;
                    cameraCoordinateStartPos = currentEvent.Object3d.transform.position;
                }
                dialogController.ObjectMovePositionController.SetValue(Vector3.zero);
            }
            DialogControllerObjectMovePosRotScale(dialogController.ObjectMovePositionController.GetValue(),
                dialogController.ObjectMoveRotationController.GetValue(),
                dialogController.ObjectMoveScaleController.GetValue());
        }
    }

    /// <summary>
    /// Restores the previous place, adds the stored camera-mode offset back when editing on camera
    /// axes, then applies all dialog values.
    /// </summary>
    private void DialogController_OnObjectMovePosRotScale()
    {
        IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, false, true, out GaldaNex.Place prevPlace, out localPosition);
        if (!GlobalCoordinate)
        {
            if (localPosition)
                currentEvent.Object3d.transform.localPosition += lastMovePosition;
            else
                currentEvent.Object3d.transform.position += lastMovePosition;
        }
        DialogControllerObjectMovePosRotScale(dialogController.ObjectMovePositionController.GetValue(),
            dialogController.ObjectMoveRotationController.GetValue(), dialogController.ObjectMoveScaleController.GetValue());
    }

    /// <summary>
    /// Places the object distance units in front of the main camera with the camera's rotation; the
    /// toggle decides whether the drag axes are hidden or shown on it.
    /// </summary>
    private void DialogController_OnCameraFront(float distance)
    {
        currentEvent.Object3d.transform.position = Camera.main.transform.position + Camera.main.transform.forward * distance;
        currentEvent.Object3d.transform.rotation = Camera.main.transform.rotation;
        if (dialogController.CameraFrontToggle.value)
            ActionManager.Instance.HideAxes();
        else
            ActionManager.Instance.SetObjectToDrag(currentEvent.Object3d, true, true, true);
    }

    /// <summary>
    /// Applies dialog values to the object. On world axes, absolute sets the world position and
    /// relative adds to the local one. On camera axes pos is read along the camera's right, up and
    /// forward, so (1,0,2) means one unit right and two forward, added to the start position or the
    /// current local one. Rotation sets or adds local Euler angles, and the gizmo follows the
    /// object.
    /// </summary>
    private void DialogControllerObjectMovePosRotScale(Vector3 pos, Vector3 rot, Vector3 scale)
    {
        if (GlobalCoordinate)
        {
            if (dialogController.TransformationDrop.value.ToLower() == "absolute")
                currentEvent.Object3d.transform.position = pos;
            else
                currentEvent.Object3d.transform.localPosition += pos;
        }
        else
        {
            Vector3 target;
            Vector3 currentPosition = Camera.main.transform.right.normalized * pos.x + Camera.main.transform.up.normalized * pos.y +
                Camera.main.transform.forward.normalized * pos.z;
            if (dialogController.TransformationDrop.value.ToLower() == "absolute")
                target = cameraCoordinateStartPos + currentPosition;
            else
                target = currentEvent.Object3d.transform.localPosition + currentPosition;
            currentEvent.Object3d.transform.localPosition = target;
        }

        if (UsingSelfRotate)
        {
            if (dialogController.TransformationDrop.value.ToLower() == "absolute")
                currentEvent.Object3d.transform.localEulerAngles = rot;
            else
                currentEvent.Object3d.transform.localEulerAngles += rot;
        }
        else
        {
            if (dialogController.TransformationDrop.value.ToLower() == "absolute")
                currentEvent.Object3d.transform.eulerAngles = rot;
            else
            {
                if (localPosition)
                    currentEvent.Object3d.transform.localEulerAngles += rot;
                else
                    currentEvent.Object3d.transform.eulerAngles += rot;
            }
        }
        // Scale is multiplied per axis by the item's Ratio before use: Ratio (2,1,1) and scale
        // (1,1,1) give (2,1,1).
        scale = Vector3.Scale(currentEvent.Item().Ratio, scale);
        if (dialogController.TransformationDrop.value.ToLower() == "absolute")
            currentEvent.Object3d.transform.localScale = scale;
        else
            currentEvent.Object3d.transform.localScale += scale;

        ActionManager.Instance.TransformGizmos.transform.position = currentEvent.Object3d.transform.position;
    }

    private void TransformGizmosFinalize()
    {
        DialogControllerObjectMovePosRotScale(dialogController.ObjectMovePositionController.GetValue(),
                dialogController.ObjectMoveRotationController.GetValue(),
                dialogController.ObjectMoveScaleController.GetValue());
    }

    /// <summary>
    /// Records the dialog values at drag start; relative drags and self-rotation measure from them.
    /// </summary>
    private void TransformGizmos_OnBegin()
    {
        previousLocalPlace.pos = dialogController.ObjectMovePositionController.GetValue();
        previousLocalPlace.rot = dialogController.ObjectMoveRotationController.GetValue();
    }

    /// <summary>
    /// Turns a gizmo drag into dialog values. Absolute mode shows the world position; relative mode
    /// restores the previous place and shows the distance from it, measured from the drag start
    /// when positions are local. The object is then moved through the dialog values.
    /// </summary>
    private void TransformGizmos_OnDrag(Vector3 value)
    {
        if (!GlobalCoordinate)
            dialogController.ObjectMovePositionController.ResetGlobalCoordinate();
        if (dialogController.TransformationDrop.value.ToLower() == "absolute")
            dialogController.ObjectMovePositionController.SetValue(value);
        else
        {
            Vector3 originalPosition = currentEvent.Object3d.transform.position;
            IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, false, true, out GaldaNex.Place prevPlace, out localPosition);
            if (localPosition)
                value = value - originalPosition + previousLocalPlace.pos;
            else
                value -= currentEvent.Object3d.transform.position;
            dialogController.ObjectMovePositionController.SetValue(value);
        }
        TransformGizmosFinalize();
    }

    /// <summary>
    /// Example: a rotation of (0,30,0) at drag start and a delta of (0,15,0) show (0,45,0).
    /// </summary>
    private void TransformGizmos_OnSelfRotate(Vector3 delta)
    {
        IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, false, true, out GaldaNex.Place prevPlace, out localPosition);
        dialogController.ObjectMoveRotationController.SetValue(previousLocalPlace.rot + delta);
        TransformGizmosFinalize();
    }

    private void TransformGizmos_OnRotate(Vector3 value)
    {
        IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, false, true, out GaldaNex.Place prevPlace, out localPosition);
        if (dialogController.TransformationDrop.value.ToLower() == "absolute")
            dialogController.ObjectMoveRotationController.SetValue(value);
        else
            dialogController.ObjectMoveRotationController.SetValue(value - currentEvent.Object3d.transform.eulerAngles);
        TransformGizmosFinalize();
    }

    /// <summary>
    /// After each step the gizmo's own scale goes back to 1, so the next value is measured from a
    /// neutral gizmo.
    /// </summary>
    private void TransformGizmos_OnScale(Vector3 value)
    {
        IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, false, true, out GaldaNex.Place prevPlace, out localPosition);
        if (dialogController.TransformationDrop.value.ToLower() == "absolute")
            dialogController.ObjectMoveScaleController.SetValue(value);
        else
            dialogController.ObjectMoveScaleController.SetValue(value - currentEvent.Object3d.transform.localScale);
        TransformGizmosFinalize();
        ActionManager.Instance.TransformGizmos.ResetScale(1f);
    }

    /// <summary>
    /// Converts the dialog between absolute and relative. When the new mode matches the event's
    /// Field the stored Value is shown; otherwise values are derived from the object's current
    /// transform. Afterwards the object returns to its initial place and the gizmo follows it.
    /// </summary>
    private void DialogController_OnTransformationDropValueChanged(string obj)
    {
        if (!GlobalCoordinate)
            dialogController.ObjectMovePositionController.ResetGlobalCoordinate();
        IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, false, true, out GaldaNex.Place prevPlace, out localPosition);
        if (obj.ToLower() == "absolute")
        {
            if (currentEvent.Field.ToLower() == "absolute")
                dialogController.SetObjectMove(currentEvent.Value);
            else
                dialogController.SetObjectMove(currentEvent.Object3d.transform, 1);
        }
        else
        {
            if (currentEvent.Field.ToLower() == "absolute")
                dialogController.SetObjectMove(currentEvent.Object3d.transform, -1);
            else
                dialogController.SetObjectMove(currentEvent.Value);
        }
        IVE_Timeline.Instance.ObjetSet(currentTrack, currentEvent, true, true, out GaldaNex.Place prevState, out bool prev);
        if (currentEvent.Object3d)
            ActionManager.Instance.TransformGizmos.transform.position = currentEvent.Object3d.transform.position;
    }
    #endregion

    #region Movie

    /// <summary>
    /// Asks for confirmation first, since the movie file belongs to the item and every timeline
    /// event using it changes.
    /// </summary>
    private void OnMoviePathSelected()
    {
        if (WindowsMessageBox.Request($"Cambiando il file movie di questo evento si modificheranno gli eventi di tutte le timelines associati all'item MOVIE" +
            $"{Environment.NewLine}{currentEvent.Track.SimpleItemName()}{Environment.NewLine}Continuare?", "Richiesta") == System.Windows.Forms.DialogResult.Yes)
        {
            StartCoroutine(OnMoviePathSelected(dialogController.MovieFileBrowser.TextField.text));
        }
    }

    /// <summary>
    /// Resets the start time and sets the new URL on the track's movie, waits until it is prepared
    /// or has failed, plus one frame, then shows its length in the dialog.
    /// </summary>
    private IEnumerator OnMoviePathSelected(string value)
    {
        IVE_Movie movie = currentEvent.Track.IVE_Movie;
        movie.EditedMovie.movieStartTime = 0d;
        movie.SetUrl(value);
        yield return new WaitUntil(() => movie.HasError || movie.Prepared);
        yield return null;
        dialogController.SetMovieLenght((float)movie.Length);
    }

    /// <summary>
    /// Lets the user pick a renderer for the movie; the selection window opens beside the dialog.
    /// </summary>
    private void OpenSelectionOptions()
    {
        selectionController.AssignCallback(SelectionController_OnGameObjectClicked);
        selectionController.InitializeRenderers(currentScene, new List<GaldaNex.ItemType>() { GaldaNex.ItemType.MOVIE }, false);
        selectionController.WindowController.SetTitleWindow("Select an object to play on");
        UIManager.ShowBySideWindow<TimelineDialogController, IveSelectionWindowController>(true);
    }

    /// <summary>
    /// The dialog is refreshed only when the movie accepts the new target object.
    /// </summary>
    private void SetObjectToPlay(GameObject objectToPlay, string path)
    {
        if (currentEvent.Movie.ChangeObjectToApply(objectToPlay, path))
            dialogController.Initialize((currentEvent.Type, currentEvent));
    }
    #endregion

    #region Chart
    /// <summary>
    /// A typed date moves the chart, then the index slider and vertical axis follow the chart's
    /// resulting index.
    /// </summary>
    private void DialogController_OnDateValueField(string value)
    {
        IVE_AnyChart_Manager anyChartManager = currentEvent.GetChartManager();
        anyChartManager.SetDate(value);
        dialogController.DateIndexSlider.SetValueWithoutNotify(anyChartManager.CurrentDateIndex);
        DialogController_OnUpdateVerticalAxis(dialogController.UpdateVerticalAxisDrop.value);
    }

    /// <summary>
    /// A slider index moves the chart, then the date field and vertical axis follow.
    /// </summary>
    private void DialogController_OnDateIndexSlider(int value)
    {
        IVE_AnyChart_Manager anyChartManager = currentEvent.GetChartManager();
        anyChartManager.SetDateIndex(value);
        dialogController.DateValueField.SetValueWithoutNotify(anyChartManager.GetDate(value));
        DialogController_OnUpdateVerticalAxis(dialogController.UpdateVerticalAxisDrop.value);
    }

    /// <summary>
    /// OVERTIME passes -1 to the bar chart axis; any other mode passes the date index. Charts
    /// without a bar manager are left unchanged.
    /// </summary>
    private void DialogController_OnUpdateVerticalAxis(string value)
    {
        if (currentEvent.BarManager)
        {
            if (value.ToUpper() == "OVERTIME")
                currentEvent.BarManager.UpdateVerticalAxis(-1);
            else
                currentEvent.BarManager.UpdateVerticalAxis(dialogController.DateIndexSlider.value);
        }
    }

    #endregion

    #region ApplyChanges

    protected override void ApplyChanges()
    {
        StartCoroutine(ApplyChangesCoroutine());
    }

    /// <summary>
    /// Saves edited into the scene XML. Playback stops unless quitting or a stop is already
    /// running. The node is looked up under the old id before any rename, so a renamed timeline
    /// overwrites its own node. A rename to an existing name is undone and the save dropped, and a
    /// missing movie item element also aborts. A new timeline gets a node under Timelines and its
    /// original joins the scene list. Finally original becomes a copy of edited and the file is
    /// saved.
    /// </summary>
    private IEnumerator ApplyChangesCoroutine()
    {
        bool toBeResetted = SavingByControllerButton;
        if (!wantsToQuit && !IVE_Timeline.Instance.Stopping)
            yield return StartCoroutine(IVE_Timeline.Instance.StopPlay(edited, toBeResetted, false));

        XElement data = manager.GetSceneElement(currentScene.id);
        XElement timelineNode = manager.GetSceneTimelineElement(data, edited.id);

        if (editedNewName != edited.id)
        {
            if (TimelineExist(editedNewName))
            {
                editedNewName = edited.id;
                controller.TimelineName.SetValueWithoutNotify(edited.id);
                Saving = false;
                yield break;
            }
            else
            {
                GaldaNex.Timeline auxTimeline = currentScene.Timelines.Find(x => x.id == edited.id);
                if (auxTimeline != null)
                    auxTimeline.id = editedNewName;
                edited.id = editedNewName;
            }
        }
        if (!ApplyMovies())
        {
            SavingByControllerButton = false;
            Saving = false;
            yield break;
        }
        if (timelineNode == null) // timeline doesn't exist
        {
            currentScene.Timelines.Add(original);

            XElement timelineNodes = data.Element("Timelines");
            timelineNode = edited.GetElement();
            timelineNodes.Add(timelineNode);
        }
        edited.SetElement(timelineNode);
        original.CopyFrom(edited); // edited is the current timeline file saved in the .ive file
        currentScene.UpdateLoudnessElements();

        manager.Save();
        if (toBeResetted)
        {
            Init();
            OnTrackerMoving();
            controller.OpenDrop.SetValueWithoutNotify(edited.id);
            controller.TimelineName.SetValueWithoutNotify(edited.id);
            adc = "Vuoi salvare le modifiche della Timeline " + edited.id + "?";
        }
        Engine.Message("Salvata la Timeline " + edited.id + " della scena " + currentScene.id);
        SavingByControllerButton = false;
        Saving = false;
    }

    /// <summary>
    /// Reports a clash with a message as well as returning it.
    /// </summary>
    private bool TimelineExist(string name)
    {
        bool exist = currentScene.Timelines.Find(x => x.id == name) != null;
        if (exist)
            Engine.Message("Esiste gia' una Timeline di nome " + name);
        return exist;
    }

    /// <summary>
    /// For each Movie track with events, the first event's movie URL is applied and the item's XML
    /// element is replaced by a newly built one; a missing element stops the save.
    /// </summary>
    private bool ApplyMovies()
    {
        // this method saves the original state in the .ive file of IVE_Item that contains Movie_info
        // basically this method saves the original state in the .ive file
        // (in case the .xml file on the computer be deleted and downloaded again)
        foreach (GaldaNex.Track t in edited.Tracks)
            if (t.Type == GaldaNex.TrackType.Movie && t.Events.Count > 0)
            {
                IVE_Movie m = t.Events[0].Movie.Ive_Movie;
                m.ApplyUrl();
                XElement e = manager.GetCurrentSceneItemElement(m.Item.id);
                if (e == null)
                {
                    Engine.Message($"Non trovo l'elemento <item id=\"{m.Item.id}\"> nel file {IveSceneManager}");
                    return false;
                }
                else
                {
                    // The new element is placed after the old one before the old one is removed,
                    // so it keeps the same position among its siblings.
                    e.AddAfterSelf(m.Item.GetElement(m.Item.parentType == GaldaNex.ParentType.CAROUSEL));
                    e.Remove();
                }
            }
        return true;
    }

    #endregion

    #region Reset

    /// <summary>
    /// Reloads original into edited while the window is visible; SetEdited clears Resetting when
    /// done and InitValues keeps the playhead. Overlays and books are reset first.
    /// </summary>
    protected override void Reset()
    {
        if (edited == null)
        {
            Resetting = false;
            return;
        }
        Resetting = true;

        ResetOverlay();
        ResetBooks();

        if (!CloseWindowController.IsWindowHide)
        {
            StartCoroutine(SetEdited(original.id));
        }
        else
            Resetting = false;
    }

    /// <summary>
    /// Resets the overlays of original's tracks and their sort order.
    /// </summary>
    private void ResetOverlay()
    {
        foreach (var track in original.Tracks)
        {
            if (track.Type == GaldaNex.TrackType.Overlay)
            {
                track.TrackOverlay.Reset();
            }
        }
        OverlayController.Instance.ResetSort(original);
    }

    /// <summary>
    /// For each Book track, the first event whose file list differs from the saved one is written
    /// back with the saved list; the break ends the scan of that track.
    /// </summary>
    private void ResetBooks()
    {
        foreach (var track in edited.Tracks)
            if (track.Type == GaldaNex.TrackType.Book)
                foreach (var e in track.Events)
                {
                    GaldaNex.Event eOriginal = original.OrderedEvents.Find(x => x.ItIsMe(e));
                    if (eOriginal != null && !e.SlideSetEvent.EqualsFilePaths(eOriginal.SlideSetEvent.FilePaths))
                    {
                        ActionManager.Instance.BookAction.EditSaveAndClose(e, eOriginal.SlideSetEvent.FilePaths);
                        break;
                    }
                }
    }

    private void Remove()
    {
        if (WindowsMessageBox.Request($"Vuoi eliminare la timeline {edited.id} dalla scena {currentScene.id}?", "Richiesta")
            == System.Windows.Forms.DialogResult.Yes)
            RemoveTimeline();
    }

    /// <summary>
    /// Deletes the timeline: the preview goes to 0, its XML node and overlay UI are removed, the
    /// scene list loses it, the file is saved, and the window returns to its empty state with the
    /// list refreshed.
    /// </summary>
    private void RemoveTimeline()
    {
        IVE_Timeline.Instance.Timeline(edited, 0f, true);
        manager.GetCurrentSceneTimelineElement(edited.id)?.Remove();
        foreach (var track in edited.Tracks)
        {
            if (track.Type == GaldaNex.TrackType.Overlay)
            {
                track.TrackOverlay.Delete(true);
            }
        }
        GaldaNex.Scene scene = manager.GetCurrentScene();
        scene.Timelines.Remove(edited);
        scene.Reset(); // reset the number of Overlay events in each tracks
        manager.Save();
        controller.Clear();
        controller.EnableButtons(false);
        controller.AddDrop.SetEnabled(false);
        controller.ToolbarController.SetEnabled(false);
        original = new GaldaNex.Timeline();
        edited.CopyFrom(original);
        editedNewName = "";
        Init();
    }
    #endregion

    #region Edited/SetTitle/Changes/Update    

    /// <summary>
    /// Refreshes edited after a change. A new event is initialised and an ObjectMove event stores
    /// the object's current transform as its InitialPlace. Then edited is reset, overlay names
    /// refreshed and the preview redrawn unless a drag is running.
    /// </summary>
    private void UpdateEdited()
    {
        if (timelineOperation == TimelineOperation.AddEvent)
        {
            edited.Init(currentEvent, currentScene);
            if (currentEvent.Type == GaldaNex.EventType.ObjectMove && (bool)currentEvent.Object3d)
                currentEvent.InitialPlace.SetTransform(currentEvent.Object3d.transform);
        }
        edited.Reset();
        OverlayController.Instance.RenameUI(edited);

        if (!ElementDragging) // because i make timeline updates anyway in dialog callbacks
            IVE_Timeline.Instance.Timeline(edited, controller.CurrentTime, true);
    }

    /// <summary>
    /// The title is Timeline or Format, plus the id once a timeline is loaded, which the enabled
    /// add drop signals, with a (*) prefix while Changes reports edits.
    /// </summary>
    private void SetTitle()
    {
        string what = IsFormat ? "Format" : "Timeline";
        string title = controller.AddDrop.enabledSelf ? what + " " + edited?.id : what;
        if (Changes())
            title = "(*)" + title;
        controller.WindowController.SetTitleWindow(title);
    }

    /// <summary>
    /// A timeline with an empty id has nothing to save; a pending rename counts as a change even
    /// when the content is equal.
    /// </summary>
    protected override bool Changes()
    {
        if (edited is null || edited.id.Length == 0)
            return false;
        if (editedNewName != edited.id)
            return true;
        return !edited.Equals(original);
    }

    /// <summary>
    /// Runs every frame while CanUpdate allows. Right Ctrl + Return toggles full-screen playback
    /// even while playing. When not playing, open performer dialog edits are copied into the event
    /// each frame and the title refreshed.
    /// </summary>
    private void Update()
    {
        if (!CanUpdate)
            return;
        // It preserves to capture KeyCode.Return if recording has just started
        if (RecordingManager.Instance.CountingDown)
            return;

        if (UnityEngine.Input.GetKey(KeyCode.RightControl) && UnityEngine.Input.GetKeyDown(KeyCode.Return))
        {
            PlayFullScreen();
            UnityEngine.Input.ResetInputAxes();
            return;
        }
        if (IVE_Timeline.Instance.Playing)
            return;

        if (currentEvent != null && currentEvent.Type == GaldaNex.EventType.Performer && !dialogController.IsWindowHide)
        {
            currentEvent.Performer.CopyFrom(dialogController.BasePerformer.EditedPerformer);
        }

        SetTitle();
    }

    /// <summary>
    /// Asks the save question, gives it a frame to start, then waits until no reset or save is
    /// running, so the caller continues with the outcome.
    /// </summary>
    private IEnumerator SavingOrReset(bool mode)
    {
        SaveQuestion(mode);
        yield return null;
        yield return new WaitWhile(() => Resetting || Saving);
    }
    #endregion

    #region Settings
    /// <summary>
    /// Toggles full-screen playback: the UI panel moves to display 1 and edited plays from the
    /// playhead, or the panel returns to display 0.
    /// </summary>
    private void PlayFullScreen()
    {
        PlayingFullScreen = !PlayingFullScreen;
        if (PlayingFullScreen)
        {
            UIManager.PanelSettings.targetDisplay = 1;
            IVE_Timeline.Instance.Timeline(edited, controller.CurrentTime, true);
            IVE_Timeline.Instance.Play(edited, false, controller.CurrentTime);
            StartCoroutine(StopFullScreenOnPlayEnded());
        }
        else
        {
            UIManager.PanelSettings.targetDisplay = 0;
        }
    }

    /// <summary>
    /// Returns the panel to display 0 when playback ends on its own.
    /// </summary>
    private IEnumerator StopFullScreenOnPlayEnded()
    {
        yield return new WaitWhile(() => edited.playing);
        UIManager.PanelSettings.targetDisplay = 0;
        PlayingFullScreen = false;
    }

    #endregion

    #region RecordActions

    /// <summary>
    /// Records a run of edited: preview at 0, prepare, start recording, wait until it runs and
    /// through the optional countdown, then play with or without the window following. When
    /// playback ends the recording is stopped as finished; when the recording stops first, the
    /// timeline is stopped.
    /// </summary>
    private IEnumerator Recording()
    {
        IVE_Timeline.Instance.Timeline(edited, 0f, true);
        yield return StartCoroutine(IVE_Timeline.Instance.PrepareForPlaying(edited));
        RecordingManager.Instance.StartRecording(RecordingManager.RecordingState.StartedFromTimeline);
        yield return new WaitUntil(() => RecordingManager.Instance.Recording);
        if (RecordingManager.Instance.CurrentSettings.countDown)
            yield return StartCoroutine(RecordingManager.Instance.CountDown(RecordingManager.Instance.CurrentSettings.countDownSeconds));
        if (RecordingManager.Instance.CurrentSettings.ui)
            Play(prepared: true);
        else
            IVE_Timeline.Instance.Play(edited, true);
        yield return new WaitWhile(() => edited.playing && RecordingManager.Instance.Recording);
        if (RecordingManager.Instance.Recording)
            RecordingManager.Instance.StopRecording(RecordingManager.RecordingState.Finished);
        else // ESC pressed, Recording == false
            IVE_Timeline.Instance.Stop(edited, true);
    }
    #endregion    
}
