/*
 * Runs an editor window for paths that objects and cameras follow in the current scene. `original`
 * is the spline stored in the scene and `edited` is a working copy, compared with it to detect
 * unsaved edits. The copy's points and curve are drawn in yellow and any look-at spline in red, as
 * markers the user can pick and drag with the transform gizmo. Start registers the close cleanup,
 * and the Init coroutine waits for IVE_Main before finding the shared scene objects that Open and
 * every later handler use. Timeline, dialog, toolbar, gizmo and path-option events change `edited`
 * in place; saving copies it into `original` and writes the scene XML.
 */
using BezierSolution;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

/// <summary>
/// Edits one spline at a time. Handlers read `edited` directly, so most of them assume a spline has
/// been loaded through SetEdited or created through NewSpline.
/// </summary>
public class SplineAction : BaseAction
{
    /// <summary>
    /// Snapshot of one point, taken when its settings dialog opens; DialogController_OnCancelButton
    /// copies `place` back into the spline to undo live dialog edits.
    /// </summary>
    public class Point
    {
        public int index;
        /// <summary>
        /// Each Point gets its own Place instance, and the constructor fills it through CopyFrom
        /// instead of keeping the caller's reference.
        /// </summary>
        public GaldaNex.Place place = new GaldaNex.Place();
        public GaldaNex.SplinePath pathType;
        public GaldaNex.SplineLookAtMode lookAtMode;
        public float splineLength;
        /// <summary>
        /// True for the final timeline event. For circle or closed splines that event's index
        /// equals Points.Count, one past the last stored point, and OnEventSettings maps it back to
        /// point 0.
        /// </summary>
        public bool isLastPoint;

        public Point(int index, GaldaNex.Place place, GaldaNex.SplinePath pathType, GaldaNex.SplineLookAtMode lookAtMode, float splineLength, bool isLastPoint)
        {
            this.index = index;
            this.place.CopyFrom(place);
            this.pathType = pathType;
            this.lookAtMode = lookAtMode;
            this.splineLength = splineLength;
            this.isLastPoint = isLastPoint;
        }
    }
    /// <summary>
    /// Groups the colors, sizes and emission strengths of the path display.
    /// </summary>
    public class PathOption
    {
        public Color SplineColor;
        public Color LookAtSplineColor;
        public Color FixedPointColor;
        public float PointSize;
        public float PathSize;
        public float FixedPointSize;
        public float SplineEmission;
        public float LookAtSplineEmission;
        public float FixedPointEmission;
    }

    private TimelineDialogController dialogController;
    private SplinePathOptionsController pathOptionController;

    /// <summary>
    /// The instance held in CurrentScene.Splines, so copying into it in ApplyChanges changes the
    /// scene's own spline.
    /// </summary>
    public GaldaNex.Spline original;
    /// <summary>
    /// Working copy created by CopyFrom; every edit goes here until ApplyChanges.
    /// </summary>
    public GaldaNex.Spline edited;

    /// <summary>
    /// Index of the picked marker, parsed from the marker's object name; -1 when nothing is picked.
    /// </summary>
    private int currentPoint;
    /// <summary>
    /// Set while the window closes so that ShowBezierCurves only hides objects and returns before
    /// rebinding or repositioning anything; Open clears it.
    /// </summary>
    private bool disabling;
    /// <summary>
    /// Snapshot for the open point dialog, used by its apply and cancel handlers.
    /// </summary>
    private Point editedPoint;

    /// <summary>
    /// Preview camera shown only while a camera spline's path is visible; FilmCamera is the marker
    /// that mirrors the spline object's pose.
    /// </summary>
    private Camera SplineCamera = null;
    private GameObject FilmCamera = null;

    /// <summary>
    /// Sphere marking the fixed look-at point. Init clones it for both circle-center markers, and
    /// CreateLookAtSpline uses it as the object of new look-at splines.
    /// </summary>
    public Transform VirtualTarget;
    private LineRenderer lineRed;

    private BezierLineRenderer bezierLineRed;
    private BezierLineRenderer bezierLineYellow;

    private GameObject bezierPointYellowCenter;

    private Transform bezierLines;

    private Transform bezierYellow;
    private Transform bezierRed;

    /// <summary>
    /// Markers rebuilt by CreateBezierPoint. List slot i matches spline point i, and each marker is
    /// named with i so that Find(index.ToString()) and BezierPoint_OnEdit can recover the index.
    /// </summary>
    private List<GameObject> bezierPointYellow = new List<GameObject>();
    private List<GameObject> bezierPointRed = new List<GameObject>();

    /// <summary>
    /// Base scale of the two circle-center markers; the point-size option multiplies it.
    /// </summary>
    private const float PointSize = 0.3f;
    /// <summary>
    /// Multiplier applied to a base color to get its emission color in Init.
    /// </summary>
    private const float PathEmissionIntensity = 0.1f;
    /// <summary>
    /// Name typed in the window. It stays different from edited.id until ApplyChanges renames the
    /// spline, and Changes counts the difference as an unsaved edit.
    /// </summary>
    string editedNewName = "";

    public Vector3 lastPointPosition;
    public Quaternion lastPointRotation;

    public SplineController Controller { get; protected set; } = null;
    public override bool GlobalCoordinate { get { return SplineOptionAction.Instance.GlobalCoordinate; } }
    public GaldaNex.Scene CurrentScene { get; protected set; }

    #region Unity event functions

    /// <summary>
    /// Looks up the window controllers, starts Init and registers the close handler. The handler
    /// stops playback, hides and destroys the working objects, disposes and hides the related
    /// windows, then clears the edit state.
    /// </summary>
    void Start()
    {
        base.Start();
        Controller = UIManager.GetWindowController<SplineController>();
        InitWindowController(Controller);
        dialogController = UIManager.GetWindowController<TimelineDialogController>();
        pathOptionController = UIManager.GetWindowController<SplinePathOptionsController>();

        StartCoroutine(Init());

        CloseWindowController.OnHideWindow += () =>
        {
            // Clearing `playing` makes the PlayIt loop stop at its next fixed step.
            if (edited != null)
                edited.playing = false;

            // Set before ShowBezierCurves(false) so that call stops after hiding and does not
            // point a camera spline back at the main camera or position it.
            disabling = true;
            ShowBezierCurves(false);

            // Destroys the working copy's spline object and any scene-root clones of its look-at
            // spline.
            Remove(edited);

            // Deletes virtual look-at splines that no spline references any more, including ones
            // left behind during this session.
            RemoveOrphansLookAtSpline();

            Controller.Clear();
            Controller.Dispose();
            Controller.ShowSplineToggle.SetValueWithoutNotify(false);
            dialogController.Dispose();
            pathOptionController.Dispose();
            UIManager.GetWindowController<SplineOptionController>().Dispose();
            UIManager.GetWindowController<IveSelectionWindowController>().Dispose();
            UIManager.HideWindow<TimelineDialogController>();
            UIManager.HideWindow<IveSelectionWindowController>();
            UIManager.HideWindow<SplineOptionController>();
            UIManager.HideWindow<SplinePathOptionsController>();

            edited = null;
            original = null;
            editedNewName = "";
            bezierLines.gameObject.SetActive(false);
            HideAxes();

            // Removes the gizmo handlers that Open adds, so drags outside this window no longer
            // edit points.
            ActionManager.Instance.TransformGizmos.OnDrag -= TransformGizmos_OnDrag;
            ActionManager.Instance.TransformGizmos.OnRotate -= TransformGizmos_OnRotate;

            if (IVE_Main.MiscellaneousData.OnCloseResetTimeline)
                ActionManager.Instance.ResetToOriginalState(CurrentScene);
        };

        // Closing the path-options window also disables this component, which stops FixedUpdate
        // until the next Open sets enabled again.
        pathOptionController.WindowController.CloseWindowController.OnHideWindow += () =>
        {
            UIManager.HideWindow<ColorPickerController>();
            enabled = false;
        };
    }

    /// <summary>
    /// Waits for IVE_Main.Initialized and then caches the shared objects under
    /// IVE_Main.SplineObjects. The camera, line and marker fields stay null until this finishes,
    /// and Open, ShowBezierCurves and the path-option handlers read them.
    /// </summary>
    IEnumerator Init()
    {
        yield return new WaitUntil(() => IVE_Main.Initialized);

        original = new GaldaNex.Spline();
        edited = new GaldaNex.Spline();


        VirtualTarget = IVE_Main.SplineObjects.Find("Sphere");
        Material mat = VirtualTarget.gameObject.GetComponent<MeshRenderer>().material;
        // Emission is 0.1 times the base color; a base color of (1, 0.5, 0) gives an emission of
        // (0.1, 0.05, 0).
        mat.SetColor("_EmissionColor", PathEmissionIntensity * mat.color);
        VirtualTarget.gameObject.GetComponent<BezierPointInteraction>().OnEdit += BezierPoint_OnEdit;

        SplineCamera = IVE_Main.SplineObjects.Find("SplineCamera").GetComponent<Camera>();
        FilmCamera = IVE_Main.SplineObjects.Find("FilmCamera").gameObject;

        bezierLines = IVE_Main.SplineObjects.Find("BezierLines");

        bezierRed = bezierLines.Find("Red");
        bezierLineRed = bezierRed.GetComponent<BezierLineRenderer>();
        lineRed = bezierRed.GetComponent<LineRenderer>();
        lineRed.material.SetColor("_EmissionColor", PathEmissionIntensity * Color.red);
        // Both curve renderers start hidden; ShowBezierCurves turns them on when a path is shown.
        lineRed.enabled = false;

        bezierYellow = bezierLines.Find("Yellow");
        bezierLineYellow = bezierYellow.GetComponent<BezierLineRenderer>();
        LineYellow = bezierYellow.GetComponent<LineRenderer>();
        LineYellow.material.SetColor("_EmissionColor", PathEmissionIntensity * Color.yellow);
        LineYellow.enabled = false;

        // The center markers are clones of VirtualTarget, so they carry a BezierPointInteraction
        // and can be picked. Each takes its curve's material so it shows in the same color.
        bezierPointYellowCenter = Instantiate(VirtualTarget.gameObject);
        bezierPointYellowCenter.name = "YellowCenter";
        bezierPointYellowCenter.transform.localScale = PointSize * Vector3.one;
        bezierPointYellowCenter.GetComponent<Renderer>().material = LineYellow.material;
        bezierPointYellowCenter.GetComponent<BezierPointInteraction>().OnEdit += BezierPoint_OnEdit;

        bezierPointRedCenter = Instantiate(VirtualTarget.gameObject);
        bezierPointRedCenter.name = "RedCenter";
        bezierPointRedCenter.transform.localScale = PointSize * Vector3.one;
        bezierPointRedCenter.GetComponent<Renderer>().material = lineRed.material;
        bezierPointRedCenter.GetComponent<BezierPointInteraction>().OnEdit += BezierPoint_OnEdit;
    }

    /// <summary>
    /// Subscribes every window, dialog, toolbar and path-option handler. Open calls it each time
    /// the window opens.
    /// </summary>
    void InitAction()
    {
        Controller.OnNewBtn += () =>
        {
            // The option window opens only when NewSpline got a name that is not already in use.
            if (NewSpline())
                SplineOptionAction.Instance.OnSplineOption(SplineOptionAction.Operation.NEW);
        };
        Controller.OnTrackEdit += () =>
        {
            SplineOptionAction.Instance.OnSplineOption(SplineOptionAction.Operation.EDIT);
        };
        Controller.OnPathOption += Controller_OnPathOption;
        Controller.OnSaveBtn += ApplyChanges;
        Controller.OnClearBtn += () => Remove();
        Controller.OnResetBtn += Reset;
        Controller.OnOpenDrop += OnOpenSpline;
        Controller.OnTimelineNameChanged += (name) => { editedNewName = name; };
        Controller.OnShowSpline += OnShowSplinePath;
        Controller.OnAddElement += OnAddElement;
        Controller.OnElementRemove += OnElementRemove;
        Controller.OnEventSettings += OnEventSettings;
        Controller.OnElementChanged += OnElementChanged;

        dialogController.OnObjToPointBtn += DialogController_OnObjToPointBtn;
        dialogController.OnPointViewBtn += DialogController_OnPointViewBtn;
        dialogController.OnPointToCurrentViewBtn += DialogController_OnPointToCurrentViewBtn;
        dialogController.OnViewToCurrentPointBtn += DialogController_OnViewToCurrentPointBtn;
        dialogController.OnPointPositionValueChanged += DialogController_OnPointPositionValueChanged;
        dialogController.OnPointRotationValueChanged += DialogController_OnPointRotationValueChanged;
        dialogController.OnApplyButton += DialogController_OnApplyButton;
        dialogController.OnResetButton += DialogController_OnCancelButton;

        SplineOptionAction.Instance.InitAction();

        Controller.ToolbarController.OnPreviousFrameButton += ToolbarController_OnPreviousFrame;
        Controller.ToolbarController.OnNextFrameButton += ToolbarController_OnNextFrame;
        Controller.ToolbarController.OnRewindButton += ToolbarController_OnRewind;
        Controller.ToolbarController.OnPlayButton += ToolbarController_OnPlay;
        Controller.ToolbarController.OnPauseButton += ToolbarController_OnPause;
        Controller.ToolbarController.OnStopButton += ToolbarController_OnStop;

        pathOptionController.OnSplineColorChanged += PathOptionController_OnSplineColorChanged;
        pathOptionController.OnLookAtSplineColorChanged += PathOptionController_OnLookAtSplineColorChanged;
        pathOptionController.OnFixedPointColorChanged += PathOptionController_OnFixedPointColorChanged;
        pathOptionController.OnPointSizeChanged += PathOptionController_OnPointSizeChanged;
        pathOptionController.OnPathSizeChanged += PathOptionController_OnPathSizeChanged;
        pathOptionController.OnFixedPointSizeChanged += PathOptionController_OnFixedPointSizeChanged;
        pathOptionController.OnFixedPointEmissionChanged += PathOptionController_OnFixedPointEmissionChanged;
        pathOptionController.OnSplineEmissionChanged += PathOptionController_OnSplineEmissionChanged;
        pathOptionController.OnLookAtSplineEmissionChanged += PathOptionController_OnLookAtSplineEmissionChanged;
    }

    /// <summary>
    /// Opens the window and loads spline `id`. The dropdown is set without notification so
    /// OnOpenSpline does not run a second time.
    /// </summary>
    public void Open(string id)
    {
        Open();
        OnOpenSpline(id);
        Controller.OpenDrop.SetValueWithoutNotify(id);
    }

    /// <summary>
    /// Enables the component, takes the current scene and copies the main camera's projection and
    /// clear settings so the preview camera renders the same view.
    /// </summary>
    public override void Open()
    {
        enabled = true;
        InitAction();

        disabling = false;

        CurrentScene = IVE_Main.manager.GetCurrentScene();
        SplineCamera.fieldOfView = Camera.main.fieldOfView;
        SplineCamera.nearClipPlane = Camera.main.nearClipPlane;
        SplineCamera.farClipPlane = Camera.main.farClipPlane;
        SplineCamera.clearFlags = Camera.main.clearFlags;
        SplineCamera.backgroundColor = Camera.main.backgroundColor;

        // Refreshes the list of openable splines with no selection.
        InitSplines();

        // Both stay disabled until a spline is loaded; InitValues turns the toolbar back on.
        Controller.ToolbarController.SetEnabled(false);
        Controller.SplineEditContainer.SetEnabled(false);
        UIManager.ShowWindow<SplineController>(10, 70, false);

        ActionManager.Instance.TransformGizmos.OnDrag += TransformGizmos_OnDrag;
        ActionManager.Instance.TransformGizmos.OnRotate += TransformGizmos_OnRotate;
    }

    #endregion

    #region Events
    /// <summary>
    /// Adds a point for a timeline insert. A start inside the duration inserts a point between the
    /// two points whose times bracket it. With times 0, 5 and 10, a start of 7 gives i = 1 and
    /// InsertPointAfter(1). A start at or past the duration asks whether the new last point should
    /// match the current view.
    /// </summary>
    private void OnAddElement(GaldaNex.TrackType trackType, string item, int eventId, float start, float duration)
    {
        // Circle points are produced by the circle itself, so the request is refused.
        // Reinitializing the controller redraws the timeline without the added event.
        if (edited.pathType == GaldaNex.SplinePath.Circle)
        {
            Engine.Message("Non si puo' aggiungere o eliminare punti ad una spline di tipo circle");
            Controller.Initialize(edited);
            return;
        }

        // Both comparisons are strict, so a start equal to an existing point time inserts nothing,
        // and the spline and timeline are simply refreshed.
        if (start < edited.duration)
        {
            for (int i = 0; i < edited.Points.Count - 1; i++)
            {
                if (edited.PointTime(i) < start && edited.PointTime(i + 1) > start)
                {
                    edited.InsertPointAfter(i);
                    break;
                }
            }
        }
        else
        {
            var button = WindowsMessageBox.Request($"Vuoi aggiungere un punto coincidente con la vista corrente?", "Richiesta");
            AddPoint(button);
        }
        UpdateSpline();
        Controller.Initialize(edited);
    }

    /// <summary>
    /// Yes adds a point at the main camera's position and rotation; any other answer appends a
    /// point through InsertPointAfter on the last index.
    /// </summary>
    private void AddPoint(System.Windows.Forms.DialogResult button)
    {
        if (button == System.Windows.Forms.DialogResult.Yes)
        {
            GaldaNex.Place place = new GaldaNex.Place();
            place.SetFrom(Camera.main.transform);
            edited.AddPoint(place);
        }
        else
        {
            edited.InsertPointAfter(edited.Points.Count - 1);
        }
    }

    /// <summary>
    /// Removes the point for a deleted timeline event, after refusing removals that would leave too
    /// few points. Each refusal reinitializes the controller so the event reappears.
    /// </summary>
    private void OnElementRemove(GaldaNex.TrackType type, string item, GaldaNex.EventType a, int eventIndex)
    {
        if (edited.pathType == GaldaNex.SplinePath.Circle)
        {
            Engine.Message("Non si puo' aggiungere o eliminare punti ad una spline di tipo circle");
            Controller.Initialize(edited);
            return;
        }

        // A closed spline with three points cannot lose another.
        if (edited.closed && edited.Points.Count == 3)
        {
            Engine.Message("Non si puo' avere una spline di tipo closed con meno di tre punti");
            Controller.Initialize(edited);
            return;
        }

        // Any spline with two points keeps both.
        if (edited.Points.Count == 2)
        {
            Engine.Message("Non si puo' avere una spline di tipo free con meno di due punti");
            Controller.Initialize(edited);
            return;
        }

        // For closed splines the timeline shows an extra final event at index Points.Count, which
        // stands for the return to the first point. With 4 points, removing event 4 removes point
        // 0.
        if ((edited.pathType == GaldaNex.SplinePath.Circle || edited.closed) && eventIndex == edited.Points.Count)
        {
            eventIndex = 0;
        }
        edited.RemovePointAt(eventIndex);

        UpdateSpline();
        Controller.Initialize(edited);
    }

    /// <summary>
    /// Dragging the final event changes the spline's duration; dragging any other event updates
    /// only that point's time. For example, dropping the last event at 12 s sets the duration to
    /// 12.
    /// </summary>
    private void OnElementChanged(GaldaNex.TrackType trackType, string item, GaldaNex.EventType eventType, int eventIndex, float startTime, float duration)
    {
        bool lastPoint = false;
        // Circle and closed splines have one more event than points, so their last event index is
        // Points.Count rather than Points.Count - 1.
        if (edited.pathType == GaldaNex.SplinePath.Circle || edited.closed)
        {
            if (eventIndex == edited.Points.Count)
                lastPoint = true;
        }
        else
        if (eventIndex == edited.Points.Count - 1)
            lastPoint = true;

        if (lastPoint)
        {
            edited.duration = startTime;
            Controller.UpdateSplineTime(edited);
        }
        else
        {
            Controller.UpdatePointTime(edited, eventIndex);
        }
    }

    /// <summary>
    /// Opens the point dialog for a timeline event. The wrap-around event of a circle or closed
    /// spline is edited as point 0 but is still flagged as the last point, so applying the dialog
    /// sets the duration.
    /// </summary>
    private void OnEventSettings(GaldaNex.TrackType trackType, string item, GaldaNex.EventType eventType, int eventIndex)
    {
        dialogController.ShowCancelButton(true);
        bool lastPoint = eventIndex == edited.Points.Count - 1;
        if (edited.pathType == GaldaNex.SplinePath.Circle || edited.closed)
        {
            lastPoint = eventIndex == edited.Points.Count;
            if (eventIndex == edited.Points.Count)
                eventIndex = 0;
        }
        editedPoint = new Point(eventIndex, edited.Points[eventIndex], edited.pathType, edited.lookAtMode, edited.duration, lastPoint);
        dialogController.Initialize((GaldaNex.EventType.Spline, (object)editedPoint));
        UIManager.ShowWindow<TimelineDialogController>(false);
    }


    /// <summary>
    /// Moves the timeline cursor to the point's time and places the spline object there.
    /// </summary>
    private void DialogController_OnObjToPointBtn(int index)
    {
        Controller.SetCurrentTime(edited.PointTime(index));
        OnTrackerMoving();
    }

    /// <summary>
    /// Moves a point to the main camera's current position. Only the position reaches the Bezier
    /// point and its yellow marker.
    /// </summary>
    private void DialogController_OnPointToCurrentViewBtn(int index)
    {
        edited.Points[index].SetFrom(Camera.main.transform);
        edited.spline[index].position = edited.Points[index].pos;

        bezierYellow.Find(index.ToString()).position = edited.Points[index].pos;
    }

    /// <summary>
    /// Puts the main camera at the point's stored pose; `rot` holds Euler angles.
    /// </summary>
    private void DialogController_OnViewToCurrentPointBtn(int index)
    {
        Camera.main.transform.position = edited.Points[index].pos;
        Camera.main.transform.rotation = Quaternion.Euler(edited.Points[index].rot);
    }

    /// <summary>
    /// Views the point from an offset of (1, 1, 1), looking at it.
    /// </summary>
    private void DialogController_OnPointViewBtn(int index)
    {
        Camera.main.transform.position = edited.Points[index].pos + Vector3.one;
        Camera.main.transform.LookAt(edited.Points[index].pos);
    }

    /// <summary>
    /// Point rotation is editable only when the spline has no look-at mode, because otherwise the
    /// look-at target sets the orientation.
    /// </summary>
    private void DialogController_OnPointRotationValueChanged(Vector3 rotation, int index)
    {
        if (edited.lookAtMode == GaldaNex.SplineLookAtMode.None)
        {
            edited.spline[index].rotation = Quaternion.Euler(rotation);
            edited.Points[index].rot = rotation;
            bezierYellow.Find(editedPoint.index.ToString()).Find("Sphere").rotation = Quaternion.Euler(rotation);
        }
    }

    /// <summary>
    /// Writes the position to the Bezier point, the stored place, the marker and the gizmo so all
    /// four stay in step while the value is typed.
    /// </summary>
    private void DialogController_OnPointPositionValueChanged(Vector3 position, int index)
    {
        edited.spline[index].position = edited.Points[index].pos = position;

        bezierYellow.Find(index.ToString()).position = position;

        ActionManager.Instance.TransformGizmos.transform.position = position;
    }

    /// <summary>
    /// Position and rotation edits are applied as they happen, so Apply only has work to do for the
    /// last point, whose time slider sets the spline's duration.
    /// </summary>
    private void DialogController_OnApplyButton(GaldaNex.EventType a)
    {
        if (editedPoint.isLastPoint)
        {
            edited.duration = dialogController.StartTimeSlider.value;
            Controller.UpdateSplineTime(edited);
        }
    }

    /// <summary>
    /// Restores the point from the snapshot taken when the dialog opened, in the data, in the
    /// Bezier point, on the marker and its sphere, and on the gizmo.
    /// </summary>
    private void DialogController_OnCancelButton(GaldaNex.EventType a)
    {
        edited.Points[editedPoint.index].CopyFrom(editedPoint.place);
        edited.spline[editedPoint.index].position = edited.Points[editedPoint.index].pos;
        edited.spline[editedPoint.index].rotation = Quaternion.Euler(edited.Points[editedPoint.index].rot);
        Transform p = bezierYellow.Find(editedPoint.index.ToString());
        p.position = edited.Points[editedPoint.index].pos;
        p.Find("Sphere").rotation = Quaternion.Euler(edited.Points[editedPoint.index].rot);

        ActionManager.Instance.TransformGizmos.transform.position = edited.Points[editedPoint.index].pos;
    }

    /// <summary>
    /// Steps back to a point time. If the nearest point returned by GetNearIndexToTime lies before
    /// the cursor, it jumps there; otherwise it jumps to the point before. With times 0, 5 and 10:
    /// at cursor 6 with index 1 it jumps to 5, and at cursor 5 with index 1 it jumps to 0.
    /// </summary>
    private void ToolbarController_OnPreviousFrame(ClickEvent evt)
    {
        if (edited.playing)
            return;

        int index = edited.GetNearIndexToTime(Controller.CurrentTime);

        if (edited.PointTime(index) < Controller.CurrentTime)
        {
            Controller.SetCurrentTime(edited.PointTime(index));
            OnTrackerMoving();
        }
        else
        if (index > 0)
        {
            Controller.SetCurrentTime(edited.PointTime(index - 1));
            OnTrackerMoving();
        }
    }

    /// <summary>
    /// Steps forward. If the nearest point is at or before the cursor, it jumps to the next point,
    /// and it does nothing at the last point; otherwise it jumps to the nearest point itself.
    /// </summary>
    private void ToolbarController_OnNextFrame(ClickEvent evt)
    {
        if (edited.playing)
            return;

        int index = edited.GetNearIndexToTime(Controller.CurrentTime);

        if (edited.PointTime(index) <= Controller.CurrentTime)
        {
            if (index < edited.Points.Count - 1)
            {
                Controller.SetCurrentTime(edited.PointTime(index + 1));
                OnTrackerMoving();
            }
        }
        else
        {
            Controller.SetCurrentTime(edited.PointTime(index));
            OnTrackerMoving();
        }
    }

    /// <summary>
    /// Ignored during playback; otherwise resets both the spline's own time and the cursor to 0 and
    /// repositions the object.
    /// </summary>
    private void ToolbarController_OnRewind(ClickEvent evt)
    {
        if (edited.playing)
            return;

        edited.currentTime = 0;
        Controller.SetCurrentTime(0);
        OnTrackerMoving();
    }
    
    /// <summary>
    /// Clearing `playing` ends the PlayIt loop at its next fixed step; the object is then placed at
    /// the cursor.
    /// </summary>
    private void ToolbarController_OnStop(ClickEvent evt)
    {
        if (!edited.playing)
            return;

        Controller.OnEndPlay();
        edited.playing = false;
        OnTrackerMoving();
    }

    /// <summary>
    /// Toggles playback. Resuming converts the cursor to a 0-to-1 value: cursor 4 s with duration
    /// 10 gives 0.4. When the spline plays backward this becomes 1 - 0.4 = 0.6.
    /// </summary>
    private void ToolbarController_OnPause(ClickEvent evt)
    {
        if (edited.playing)
        {
            Controller.OnEndPlay();
            edited.playing = false;
            OnTrackerMoving();
        }
        else
        {
            Controller.OnStartPlay();
            float time = Controller.CurrentTime / edited.duration;
            if (!edited.playingForward)
                time = 1 - time;
            StartCoroutine(PlayIt(time));
        }
    }
    /// <summary>
    /// Always restarts from the beginning with the lap counter at 0.
    /// </summary>
    private void ToolbarController_OnPlay(ClickEvent evt)
    {
        Controller.OnStartPlay();
        Controller.SetCurrentTime(0);
        edited.currentLap = 0;
        StartCoroutine(PlayIt(0));
    }

    /// <summary>
    /// Places the spline object at the cursor's normalized time.
    /// </summary>
    private void OnTrackerMoving()
    {
        edited.Position(NormalizedTime());
    }

    #endregion

    #region Play handler

    /// <summary>
    /// Starts the timeline's own playback of the spline and, at each fixed step, copies its
    /// progress back to the cursor until `playing` turns false.
    /// </summary>
    IEnumerator PlayIt(float startTime)
    {
        StartCoroutine(IVE_Timeline.Instance.PlaySpline(edited, edited.duration, startTime));
        while (edited.playing)
        {
            yield return new WaitForFixedUpdate();

            // The close handler sets `edited` to null; this check ends the loop before `edited` is
            // read again.
            if (edited == null) 
            {
                Controller.OnEndPlay();
                yield break;
            }

            // currentTime is normalized, so it is scaled by the duration: 0.25 of an 8 s spline
            // puts the cursor at 2 s.
            Controller.SetCurrentTime(edited.currentTime * edited.duration);
            if (edited.IsCamera)
            {
                // The film-camera marker follows the moving object so the preview shows the path
                // camera's pose.
                FilmCamera.transform.SetPositionAndRotation(edited.Obj.position, edited.Obj.rotation);
            }
        } 
        Controller.OnEndPlay();
    }

    /// <summary>
    /// Converts the cursor to 0..1: cursor 4 of duration 10 gives 0.4, a cursor past the end gives
    /// 1, and a non-positive duration gives 0.
    /// </summary>
    private float NormalizedTime()
    {
        return (edited.duration > 0) ? ((Controller.CurrentTime <= edited.duration) ? (Controller.CurrentTime / edited.duration) : 1) : 0;
    }

    #endregion

    #region Spline

    /// <summary>
    /// Prepares an unsaved 10 s "Camera" spline named from the current time to the second, so a
    /// second request in the same second finds the name taken and fails. The scene list is extended
    /// only later, in AddSpline.
    /// </summary>
    bool NewSpline()
    {
        string splineName = "Spline_"+DateTime.Now.ToString("yy_MM_dd_H_mm_ss");
        if (SplineExist(splineName, true))
            return false;
        // Runs before `original` and `edited` are replaced by the new spline.
        SaveQuestion();
        original = new GaldaNex.Spline();
        original.id = splineName;
        original.item = "Camera";
        original.duration = 10;

        edited = new GaldaNex.Spline();
        edited.CopyFrom(original);
        OnShowSplinePath(false);
        adc = "Vuoi salvare le modifiche della Spline " + edited.id + "?";
        return true;
    }

    /// <summary>
    /// Turns a free spline into a circle centered on its look-at point and switches the option
    /// window to editing.
    /// </summary>
    public void FromFreeToCircle()
    {
        edited.InitLookAtPoint();
        edited.pathCenter = edited.lookAtPoint;
        edited.pathType = GaldaNex.SplinePath.Circle;
        edited.CreateCircle(false);
        edited.CreateAndUpdate();
        SplineOptionAction.Instance.currentOperation = SplineOptionAction.Operation.EDIT;
    }

    /// <summary>
    /// Builds the spline chosen in the option window under the scene's spline transform, registers
    /// it in the scene list and XML, saves, and reloads it through InitSplines. After the reload,
    /// `original` is the scene's instance and `edited` a copy of it.
    /// </summary>
    public void AddSpline()
    {
        edited = new GaldaNex.Spline(edited.id, edited.item, edited.Obj, CurrentScene.Spline.transform);
        edited.duration = SplineOptionAction.Instance.Controller.DurationSlider.value;

        // If the dropdown text does not parse, TryParse leaves pathType at the enum's default
        // value.
        Enum.TryParse(SplineOptionAction.Instance.Controller.PathTypeDrop.value, out edited.pathType);

        if (edited.pathType == GaldaNex.SplinePath.Circle)
        {
            // A new circle is centered 6 units in front of the main camera.
            edited.pathCenter = Camera.main.transform.position + Camera.main.transform.forward * 6;
            edited.CreateCircle(true);
        }
        edited.CreateAndUpdate();
        SplineOptionAction.Instance.currentOperation = SplineOptionAction.Operation.EDIT;

        CurrentScene.Splines.Add(edited);
        IVE_Main.manager.GetCurrentSceneElement().Element("Splines").Add(edited.GetElement());
        IVE_Main.manager.Save();
        // The path type is fixed once the spline exists.
        SplineOptionAction.Instance.Controller.SplineTypeDrop.SetEnabled(false);
        LineYellow.enabled = Controller.ShowSplineToggle.value;
        InitSplines(edited.id);
    }

    public LineRenderer LineYellow { get; protected set; }
    public GameObject bezierPointRedCenter { get; protected set; }

    /// <summary>
    /// Loads a spline chosen in the dropdown; an id that is not in the scene is ignored after the
    /// optional scene reset.
    /// </summary>
    private void OnOpenSpline(string spline)
    {
        if (IVE_Main.MiscellaneousData.OnCloseResetTimeline)
            ActionManager.Instance.ResetToOriginalState(CurrentScene);

        if (CurrentScene.Splines.Find((x) => (x.id == spline)) == null)
            return;

        SaveQuestion();
        SetEdited(spline);
        HideAxes();
        bezierLines.gameObject.SetActive(true);
    }

    /// <summary>
    /// Refreshes the dropdown and loads `nameSelected`. `changes` runs SaveQuestion first, which
    /// FixedUpdate requests when the scene changes.
    /// </summary>
    public void InitSplines(string nameSelected = "", bool changes = false)
    {
        if (changes)
            SaveQuestion();
        UpdateOpenList();

        Controller.OpenDrop.SetValueWithoutNotify(nameSelected);
        SetEdited(nameSelected);
    }

    /// <summary>
    /// Only non-virtual splines reach the dropdown, so look-at splines cannot be opened directly.
    /// </summary>
    private void UpdateOpenList()
    {
        List<string> choices = new List<string>();
        List<string> choicesStatic = new List<string>();
        choicesStatic.Add("None");
        foreach (GaldaNex.Spline spline in CurrentScene.Splines)
        {
            if (spline.IsVirtual)
                choicesStatic.Add(spline.id);
            else
                choices.Add(spline.id);
        }
        Controller.UpdateOpenList(choices);
    }

    /// <summary>
    /// Makes `original` the scene's spline named `splineName` and `edited` a fresh copy; an unknown
    /// name leaves the current copy in place. Camera splines force the path on, because their
    /// preview camera depends on it.
    /// </summary>
    private void SetEdited(string splineName)
    {
        original = CurrentScene.Splines.Find((x) => (x.id == splineName));
        if (original == null)
            return;

        if (original.IsCamera)
        {
            LineYellow.enabled = true;
            Controller.ShowSplineToggle.SetValueWithoutNotify(true);
        }
        // The previous copy's spline object and look-at clones are destroyed before the reference
        // is replaced.
        Remove(edited);
        edited = new GaldaNex.Spline();
        edited.CopyFrom(original);
        UpdateBezierSplineEdited();

        currentPoint = -1;
        
        InitValues();
    }

    /// <summary>
    /// Copy of the edited spline's look-at spline bound to that spline's existing scene object, so
    /// edits made through the red markers move the visible curve.
    /// </summary>
    public GaldaNex.Spline BezierSplineEdited { get; protected set; }

    public void UpdateBezierSplineEdited()
    {
        // The look-at spline is found by id in the scene data and by name among the scene's root
        // objects.
        GaldaNex.Spline s = CurrentScene.Splines.Find(x => x.id == edited.lookAtSpline);
        if (s != null)
        {
            GameObject spline = SceneManager.GetActiveScene().GetRootGameObjects().ToList().Find(x => x.name == edited.lookAtSpline);
            BezierSplineEdited = new GaldaNex.Spline();
            BezierSplineEdited.CopyFrom(s);
            // The spline object that the copy holds after CopyFrom is destroyed and replaced with
            // the existing root object's BezierSpline.
            Destroy(BezierSplineEdited.spline.gameObject);
            BezierSplineEdited.spline = spline.GetComponent<BezierSpline>();
            BezierSplineEdited.lookAtMode = GaldaNex.SplineLookAtMode.FixedPoint;
        }
    }

    /// <summary>
    /// Resets the window fields from `edited`, enables the toolbar and redraws.
    /// </summary>
    public void InitValues()
    {
        adc = "Vuoi salvare le modifiche della Spline " + edited.id + "?";
        editedNewName = edited.id;
        Controller.Initialize(edited);
        Controller.EnableButtons(true);
        Controller.ToolbarController.SetEnabled(true);
        UpdateSpline();
    }

    /// <summary>
    /// Refreshes both Bezier splines, rebuilds the markers and reapplies visibility. The main
    /// camera pose is saved and restored because ShowBezierCurves can move a camera spline's
    /// object, which is the main camera while the path is hidden.
    /// </summary>
    public void UpdateSpline()
    {
        if (edited.Points.Count == 0)
            return;
        Vector3 pos = Camera.main.transform.position;
        Quaternion rot = Camera.main.transform.rotation;

        edited.spline.Refresh();
        if (edited.LookAtSpline)
            edited.LookAtSpline.Refresh();

        CreateBezierPoint();
        ShowBezierCurves(LineYellow.enabled);

        Camera.main.transform.position = pos;
        Camera.main.transform.rotation = rot;
    }

    /// <summary>
    /// `msg` decides whether a name clash is also reported to the user.
    /// </summary>
    private bool SplineExist(string name, bool msg)
    {
        bool exist = (CurrentScene.Splines.Find((x) => (x.id == name)) != null);
        if (exist && msg)
            Engine.Message("Esiste gia' una Spline di nome " + name);
        return exist;
    }

    /// <summary>
    /// Decides whether creating a new look-at spline needs confirmation. A custom-named look-at
    /// spline that exists and is used by no other spline would be deleted, so the user is asked; a
    /// shared one is kept, so creation goes ahead. With no look-at spline or the default name, the
    /// user is asked only if that name is already taken. A custom name that is not in the scene
    /// does nothing.
    /// </summary>
    public void OnCreateLookAtSplineBtn()
    {
        if (edited.lookAtSpline.Length > 0 && edited.lookAtSpline != edited.LookAtSplineName)
        {
            GaldaNex.Spline splineEdited = CurrentScene.Splines.Find((x) => (x.id == edited.lookAtSpline));
            if (splineEdited != null)
            {
                if (CurrentScene.Splines.Find((x) => (x.lookAtSpline == splineEdited.id && x.id != edited.id)) == null)
                {
                    var button = WindowsMessageBox.Request($"L'attuale look at Spline di nome " +
                        edited.lookAtSpline +
                        " verra' eliminata per crearne una nuova." + Environment.NewLine +
                        "Vuoi continuare?",
                        "Richiesta");
                    if (button == System.Windows.Forms.DialogResult.Yes)
                    {
                        CreateLookAtSpline();
                        return;
                    }
                }
                else
                {
                    CreateLookAtSpline();
                    return;
                }
            }
        }
        else
        {
            var lookAtSplineName = edited.LookAtSplineName;
            if (SplineExist(lookAtSplineName,false))
            {
                var button2 = WindowsMessageBox.Request($"Esiste gia' una Spline di nome " +
                        lookAtSplineName +
                        Environment.NewLine +
                        "Vuoi ricrearla?",
                        "Richiesta");
                if (button2 == System.Windows.Forms.DialogResult.Yes)
                {
                    CreateLookAtSpline();
                    return;
                }
            }
            else
                CreateLookAtSpline();
        }
    }

    /// <summary>
    /// Replaces the edited spline's look-at spline with a new virtual spline, links both `original`
    /// and `edited` to it, writes both to the scene XML and saves.
    /// </summary>
    private void CreateLookAtSpline()
    {
        // Removes clone objects of the old look-at spline and, if no other spline uses it, the
        // spline itself.
        RemoveCloneSpline(edited.lookAtSpline);
        RemoveLookAtSpline(edited);
        GaldaNex.Spline s = new GaldaNex.Spline();
        s.id = edited.LookAtSplineName;
        s.item = GaldaNex.Spline.GetVirtual;
        s.Obj = VirtualTarget;
        XElement st;
        if (SplineOptionAction.Instance.Controller.LookatSplineTypeDrop.value.ToLower() == "circle")
        {
            // The circle is centered on the average of the edited points: (0,0,0), (4,0,0) and
            // (2,0,6) give (2,0,2). Its radius is widened by the front offset only when the edited
            // spline is itself a circle.
            Vector3 center = Vector3.zero;
            foreach (GaldaNex.Place place in edited.Points)
                center += place.pos;
            center /= edited.Points.Count;
            s.pathCenter = center;
            if (edited.pathType == GaldaNex.SplinePath.Circle)
            {
                s.pathRadius = edited.pathRadius + SplineOptionAction.Instance.
                    Controller.LookatSplineFront.value;
            }
            s.CreateCircle(true);
        }
        else
        {
            // Otherwise each point is copied and shifted by the front offset along the main
            // camera's forward axis and by the left offset along its right axis, so the result
            // depends on the current view.
            for (int i = 0; i < edited.Points.Count; i++)
            {
                GaldaNex.Place place = new GaldaNex.Place
                {
                    pos = edited.Points[i].pos + SplineOptionAction.Instance.Controller.LookatSplineFront.value * Camera.main.transform.forward +
                        SplineOptionAction.Instance.Controller.LookatSplineLeft.value * Camera.main.transform.right
                };
                s.Points.Add(place);
            }
        }
        s.Init(CurrentScene);
        s.CreateAndUpdate();
        CurrentScene.Splines.Add(s);
        original.LookAtSpline = s.spline;
        original.lookAtSpline = s.id;
        original.LookAtObject = VirtualTarget;
        edited.CreateLookAtSpline(s.spline, null);

        UpdateBezierSplineEdited();

        // The edited spline's XML element is rewritten so the stored data records the new link.
        st = IVE_Main.manager.GetCurrentSceneSplineElement(edited.id);
        edited.SetElement(st);
        IVE_Main.manager.GetCurrentSceneElement().Element("Splines").Add(s.GetElement());
        IVE_Main.manager.Save();

        SplineOptionAction.Instance.Controller.PopulateLookAtSplineDrop();
        SplineOptionAction.Instance.Controller.LookAtSplineDrop.SetValueWithoutNotify(edited.lookAtSpline);
        UpdateSpline();
    }

    private GameObject BezierPointEdited = null;
    GaldaNex.Spline GaldaNexSplineEdited;
    /// <summary>
    /// Shows or hides the path. A camera spline that has a spline object is shown regardless of
    /// `show`, and the toggle is forced on to match.
    /// </summary>
    private void OnShowSplinePath(bool show)
    {
        if ((edited.spline != null) && edited.IsCamera)
        {
            show = true;
            Controller.ShowSplineToggle.SetValueWithoutNotify(true);
        }
        LineYellow.enabled = show;
        if (show)
            CreateBezierPoint();

        ShowBezierCurves(show);
    }

    /// <summary>
    /// Hides every helper object first, then enables those that apply to the spline's type and
    /// look-at mode. For camera splines it also switches the driven object between the preview
    /// camera (shown) and the main camera (hidden).
    /// </summary>
    public void ShowBezierCurves(bool mode)
    {
        if (edited == null)
            return;

        if (!mode)
            HideAxes();

        bool isCamera = edited.IsCamera;

        FilmCamera.SetActive(isCamera && mode);
        SplineCamera.gameObject.SetActive(isCamera && mode);
        if (isCamera && mode)
        {
            var sw = UIManager.GetWindowController<SplineCameraController>();
            sw.Initialize(SplineCamera);
            // A negative stored x opens the preview window at the bottom right; otherwise it
            // reopens at its stored position.
            if (sw.WindowController.Position.x < 0)
            {
                UIManager.ShowWindowBottomRight<SplineCameraController>();
            }
            else
                UIManager.ShowWindow<SplineCameraController>(sw, false, false);
        }
        else
            UIManager.HideWindow<SplineCameraController>();

        lineRed.enabled = false;
        bezierRed.gameObject.SetActive(false);
        if (VirtualTarget)
        {
            VirtualTarget.gameObject.SetActive(false);
        }

        if (bezierPointRedCenter)
        {
            bezierPointRedCenter.SetActive(false);
        }

        LineYellow.enabled = mode;
        bezierYellow.gameObject.SetActive(mode);

        if (bezierPointYellowCenter)
        {
            bezierPointYellowCenter.SetActive(false);
        }

        // During close only the hiding above is wanted; nothing is rebound or moved.
        if (disabling)
            return;

        if (mode)
        {
            if (isCamera)
            {
                edited.Obj = SplineCamera.transform;
            }

            bezierLineYellow.spline = edited.spline;
            switch (edited.lookAtMode)
            {
                case GaldaNex.SplineLookAtMode.FixedPoint:
                    {
                        VirtualTarget.gameObject.SetActive(true);
                        break;
                    }
                case GaldaNex.SplineLookAtMode.Spline:
                    {
                        // The red curve is drawn only when the look-at spline has at least two
                        // markers.
                        if (bezierPointRed.Count > 1)
                        {
                            lineRed.enabled = true;
                            bezierRed.gameObject.SetActive(true);
                            bezierLineRed.spline = edited.LookAtSpline;

                            if (BezierSplineEdited != null && edited.lookAtSpline == BezierSplineEdited.id)
                            {
                                if (BezierSplineEdited.pathType == GaldaNex.SplinePath.Circle)
                                {
                                    bezierPointRedCenter.SetActive(true);
                                }
                            }
                        }
                        break;
                    }
            }

            if (edited.pathType == GaldaNex.SplinePath.Circle)
            {
                bezierPointYellowCenter.SetActive(true);
            }
        }
        else
        {
            if (isCamera)
            {
                edited.Obj = Camera.main.transform;
            }
        }

        // Places the driven object at the cursor time, after the switch above has chosen which
        // camera moves.
        edited.Position(NormalizedTime());

        if (!isCamera && edited.Obj)
        {
            // Moves the driven object onto Unity's built-in Ignore Raycast layer so raycasts pass
            // through it.
            edited.Obj.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        }
    }

    /// <summary>
    /// Rebuilds both marker sets; the red set ends up empty when there is no look-at spline. It
    /// then moves the target and center markers to the current look-at point and circle centers.
    /// </summary>
    public void CreateBezierPoint()
    {
        CreateBezierPoint(ref bezierPointYellow, bezierYellow, edited.spline, LineYellow.material);
        CreateBezierPoint(ref bezierPointRed, bezierRed, edited.LookAtSpline, lineRed.material);

        if (edited.LookAtObject)
        {
            VirtualTarget.position = edited.lookAtPoint;
        }

        if (edited.pathType == GaldaNex.SplinePath.Circle)
        {
            bezierPointYellowCenter.transform.position = edited.pathCenter;
        }

        if (BezierSplineEdited != null && edited.lookAtSpline == BezierSplineEdited.id)
        {
            if (BezierSplineEdited.pathType == GaldaNex.SplinePath.Circle)
            {
                bezierPointRedCenter.transform.position = BezierSplineEdited.pathCenter;
            }
        }
    }

    /// <summary>
    /// Replaces a marker list with one "BezierPoint" prefab per spline point. The old markers are
    /// destroyed immediately, so lookups by name such as Find("0") find only the new ones. Labels
    /// are 1-based, so point 0 shows "1".
    /// </summary>
    private void CreateBezierPoint(ref List<GameObject> list, Transform parent, BezierSpline spline, Material mat)
    {
        foreach (var item in list)
        {
            DestroyImmediate(item);
        }
        list.Clear();

        if (spline == null)
            return;

        for (int i = 0; i < spline.Count; i++)
        {
            GameObject g = (GameObject)Instantiate(Resources.Load("BezierPoint"));
            g.name = i.ToString();
            g.transform.position = spline[i].position;
            g.transform.SetParent(parent);

            Transform sphere = g.transform.Find("Sphere");
            sphere.rotation = spline[i].rotation;
            sphere.GetComponent<MeshRenderer>().material = mat;
            sphere.gameObject.GetComponent<BezierPointInteraction>().OnEdit += BezierPoint_OnEdit;
            g.transform.Find("Text").GetComponent<TextMeshPro>().text = (i + 1).ToString();
            list.Add(g);
        }
    }

    /// <summary>
    /// Runs from FixedUpdate while not playing. It re-poses the object at the cursor so that drags
    /// show at once, updates the film camera and preview settings, and turns the labels toward the
    /// main camera.
    /// </summary>
    private void EditBezierPoint()
    {
        edited.Position(NormalizedTime());
        edited.LookAt(NormalizedTime());

        if (!LineYellow.enabled)
            return;

        if (edited.IsCamera)
        {
            FilmCamera.transform.SetPositionAndRotation(edited.Obj.position, edited.Obj.rotation);
            SplineCamera.clearFlags = Camera.main.clearFlags;
            SplineCamera.backgroundColor = Camera.main.backgroundColor;
        }

        foreach (GameObject g in bezierPointYellow)
        {
            var t = g.transform.Find("Text");
            // LookAt aims the label's forward axis at the camera; the 180° turn about up makes the
            // text's front face the camera.
            t.LookAt(Camera.main.transform.position);
            t.Rotate(Vector3.up, 180);
        }

        if (edited.lookAtMode == GaldaNex.SplineLookAtMode.Spline)
        {
            foreach (GameObject g in bezierPointRed)
            {
                var t = g.transform.Find("Text");
                t.LookAt(Camera.main.transform.position);
                t.Rotate(Vector3.up, 180);
            }
        }
    }

    /// <summary>
    /// Picks or unpicks a marker for the gizmo; picking is ignored while the spline option window
    /// is visible. A yellow marker selects `edited`, a red marker leaves GaldaNexSplineEdited null
    /// so BezierSplineEdited is used, and the target or center markers select themselves. Picking
    /// the same object again hides the gizmo.
    /// </summary>
    private void BezierPoint_OnEdit(BezierPointInteraction obj)
    {
        if (!SplineOptionAction.Instance.Controller.IsWindowHide)
            return;

        GameObject p = null;
        GaldaNexSplineEdited = null;

        if (obj.transform.parent && bezierPointYellow.Contains(obj.transform.parent.gameObject))
        {
            GaldaNexSplineEdited = edited;
            p = obj.transform.parent.gameObject;
        }
        else
        if (obj.transform.parent && bezierPointRed.Contains(obj.transform.parent.gameObject))
        {
            p = obj.transform.parent.gameObject;
        }
        else
        if (VirtualTarget == obj.transform || bezierPointYellowCenter == obj.gameObject || bezierPointRedCenter == obj.gameObject)
        {
            p = obj.gameObject;
        }

        if (p == BezierPointEdited)
        {
            HideAxes();
            return;
        }

        BezierPointEdited = p;
        
        if (BezierPointEdited)
        {
            // The marker name gives the point index. For the target and center markers the parse
            // fails and leaves currentPoint at 0, which their branches of the drag handler do not
            // use.
            int.TryParse(BezierPointEdited.name, out currentPoint);
            ActionManager.Instance.SetObjectToDrag(BezierPointEdited, true, false, true);
            ActionManager.Instance.TransformGizmos.ShowScale(false);
            // The target and the circle centers are positions only, so no rotation gizmo is shown
            // for them.
            if (BezierPointEdited.gameObject == VirtualTarget.gameObject ||
                BezierPointEdited.gameObject == bezierPointYellowCenter ||
                BezierPointEdited.gameObject == bezierPointRedCenter)
            {
                ActionManager.Instance.TransformGizmos.ShowRotation(false);
            }
            else
            {
                GaldaNex.Spline s = GaldaNexSplineEdited == null ? BezierSplineEdited : GaldaNexSplineEdited;
                ActionManager.Instance.TransformGizmos.ShowRotation(s.lookAtMode == GaldaNex.SplineLookAtMode.None);
                ActionManager.Instance.TransformGizmos.ObjectToRotate = BezierPointEdited.transform.Find("Sphere").gameObject;
                // A circle point gets a restricted position gizmo. The gizmo is aimed at the
                // center and then turned 180° so its forward axis points outward along the radius.
                if (s.pathType == GaldaNex.SplinePath.Circle)
                {
                    ActionManager.Instance.TransformGizmos.ShowPosition(false, true, true);
                    ActionManager.Instance.TransformGizmos.ShowAxisRotation(s.lookAtMode == GaldaNex.SplineLookAtMode.None);
                    ActionManager.Instance.TransformGizmos.transform.LookAt(s.pathCenter);
                    ActionManager.Instance.TransformGizmos.transform.Rotate(Vector3.up, 180);
                }                
            }
        }
    }

    /// <summary>
    /// Clears the pick in both this class and ActionManager.
    /// </summary>
    private void HideAxes()
    {
        currentPoint = -1;
        BezierPointEdited = null;
        ActionManager.Instance.HideAxes();
    }

    /// <summary>
    /// Applies a gizmo drag to whatever is picked. The target moves the look-at point, a center
    /// moves its circle, a circle point changes the height and radius, and a free point moves its
    /// place and Bezier point together.
    /// </summary>
    private void TransformGizmos_OnDrag(Vector3 value)
    {
        if (BezierPointEdited.gameObject == VirtualTarget.gameObject)
        {
            edited.LookAtObject.position = edited.lookAtPoint = value;
        }
        else if (BezierPointEdited.gameObject == bezierPointYellowCenter)
        {
            edited.pathCenter = value;
            UpdateCircleSpline(edited, bezierPointYellow);
        }
        else if (BezierPointEdited.gameObject == bezierPointRedCenter)
        {
            BezierSplineEdited.pathCenter = value;
            UpdateCircleSpline(BezierSplineEdited, bezierPointRed);
        }
        else
        {
            // GaldaNexSplineEdited is set only for yellow markers, so a null value here means a
            // red marker is being dragged.
            int index = currentPoint;

            if (GaldaNexSplineEdited != null)
            {
                if (GaldaNexSplineEdited.pathType == GaldaNex.SplinePath.Circle)
                {
                    SetCircleSplineFromBezierEdit(GaldaNexSplineEdited, bezierPointYellow, BezierPointEdited.transform.position);
                    bezierPointYellowCenter.transform.position = GaldaNexSplineEdited.pathCenter;
                }
                else
                {
                    BezierPoint p = GaldaNexSplineEdited.spline[index];
                    GaldaNexSplineEdited.Points[index].pos = p.position = value;
                }
                return;
            }

            if (BezierSplineEdited != null)
            {
                if (BezierSplineEdited.pathType == GaldaNex.SplinePath.Circle)
                {
                    SetCircleSplineFromBezierEdit(BezierSplineEdited, bezierPointRed, BezierPointEdited.transform.position);
                    bezierPointRedCenter.transform.position = BezierSplineEdited.pathCenter;
                }
                else
                {
                    BezierPoint p = edited.LookAtSpline[index];
                    BezierSplineEdited.Points[index].pos = p.position = value;
                }               
            }
        }
    }

    /// <summary>
    /// Rotation is applied only to yellow markers, and only when the edited spline has no look-at
    /// mode.
    /// </summary>
    private void TransformGizmos_OnRotate(Vector3 value)
    {
        if (edited.lookAtMode != GaldaNex.SplineLookAtMode.None)
            return;

        if (GaldaNexSplineEdited != null)
        {
            int index = currentPoint;
            GaldaNexSplineEdited.spline[index].rotation = Quaternion.Euler(value);
            GaldaNexSplineEdited.Points[index].rot = value;
        }
    }

    /// <summary>
    /// The center takes the dragged marker's height and the radius becomes the distance to it.
    /// Center (0,0,0) and marker (3,2,4) give center (0,2,0) and radius 5.
    /// </summary>
    private void SetCircleSplineFromBezierEdit(GaldaNex.Spline spline, List<GameObject> points, Vector3 position)
    {
        spline.pathCenter.y = position.y;
        spline.pathRadius = Vector3.Distance(spline.pathCenter, position);
        UpdateCircleSpline(spline, points);
    }

    public void UpdateCircleSpline()
    {
        UpdateCircleSpline(edited, bezierPointYellow);
        bezierPointYellowCenter.transform.position = edited.pathCenter;
    }

    /// <summary>
    /// UpdateCircle recomputes the circle's places, which are then pushed into the Bezier points
    /// and markers. `points` needs at least as many entries as spline.Points.
    /// </summary>
    private void UpdateCircleSpline(GaldaNex.Spline spline, List<GameObject> points)
    {
        spline.UpdateCircle();
        for (int i = 0; i < spline.Points.Count; i++)
        {
            points[i].transform.position = spline.spline[i].position = spline.Points[i].pos;
        }
    }

    #endregion

    #region Path Option
    /// <summary>
    /// Markers are scaled by the value itself, and centers by the value times PointSize: a value of
    /// 2 gives centers of 0.6. The film-camera marker scales with the red center, reaching about 2
    /// on each axis for that value.
    /// </summary>
    private void PathOptionController_OnPointSizeChanged(float value)
    {        
        foreach (var p in bezierPointYellow)
        {
            p.transform.localScale = value * Vector3.one;
        }
        foreach (var p in bezierPointRed)
        {
            p.transform.localScale = value * Vector3.one;
        }
        bezierPointYellowCenter.transform.localScale = value * PointSize * Vector3.one;
        bezierPointRedCenter.transform.localScale = value * PointSize * Vector3.one;
        FilmCamera.transform.localScale = 3.3333333f * bezierPointRedCenter.transform.localScale;
    }

    /// <summary>
    /// Both curves get the same width at both ends.
    /// </summary>
    private void PathOptionController_OnPathSizeChanged(float value)
    {        
        LineYellow.startWidth = LineYellow.endWidth = lineRed.startWidth = lineRed.endWidth = value;        
    }

    /// <summary>
    /// Emission is the emission slider value times the color, so color (1,1,0) with slider 0.5
    /// gives (0.5,0.5,0). Reading `material` gives each marker its own instance, so each one is
    /// recolored in the loop.
    /// </summary>
    private void PathOptionController_OnSplineColorChanged(Color value)
    {
        LineYellow.material.color = value;
        LineYellow.material.SetColor("_EmissionColor", pathOptionController.SplineEmissionSlider.value * value);

        foreach (var p in bezierPointYellow)
        {
            Material mat = p.transform.Find("Sphere").GetComponent<MeshRenderer>().material;
            mat.color = value;
            mat.SetColor("_EmissionColor", pathOptionController.SplineEmissionSlider.value * value);
        }
    }

    private void PathOptionController_OnLookAtSplineColorChanged(Color value)
    {
        lineRed.material.color = value;
        lineRed.material.SetColor("_EmissionColor", pathOptionController.LookAtSplineEmissionSlider.value * value);

        foreach (var p in bezierPointRed)
        {
            Material mat = p.transform.Find("Sphere").GetComponent<MeshRenderer>().material;
            mat.color = value;
            mat.SetColor("_EmissionColor", pathOptionController.LookAtSplineEmissionSlider.value * value);
        }
    }

    private void PathOptionController_OnFixedPointColorChanged(Color value)
    {
        Material mat = VirtualTarget.gameObject.GetComponent<MeshRenderer>().material;
        mat.color = value;
        mat.SetColor("_EmissionColor", pathOptionController.FixedPointEmissionSlider.value * value);
    }

    private void PathOptionController_OnFixedPointSizeChanged(float value)
    {
        VirtualTarget.transform.localScale = value * Vector3.one;
    }

    /// <summary>
    /// The emission handlers reuse the color handlers, taking the current color from the swatch
    /// box's background.
    /// </summary>
    private void PathOptionController_OnSplineEmissionChanged(float value)
    {
        PathOptionController_OnSplineColorChanged(pathOptionController.SplineColor_Box.style.backgroundColor.value);
    }

    private void PathOptionController_OnLookAtSplineEmissionChanged(float value)
    {
        PathOptionController_OnLookAtSplineColorChanged(pathOptionController.LookAtSplineColor_Box.style.backgroundColor.value);
    }

    private void PathOptionController_OnFixedPointEmissionChanged(float value)
    {
        PathOptionController_OnFixedPointColorChanged(pathOptionController.FixedPointColor_Box.style.backgroundColor.value);
    }

    private void Controller_OnPathOption()
    {
        UIManager.ShowAndInitializeWindow<SplinePathOptionsController, bool>(false);
    }
    #endregion

    #region Save & Reset & Remove
    public void PublicApplyChanges()
    {
        ApplyChanges();
    }

    /// <summary>
    /// Saves the working copy. A rename to a name already in use is refused and the name box
    /// reverted. Otherwise the scene entry and its object are renamed, the look-at spline is saved,
    /// `edited` is written to XML, and `original` takes its state.
    /// </summary>
    protected override void ApplyChanges()
    {
        if (!Changes())
        {
            Saving = false;
            return;
        }
        // The XML element is fetched by the current id before any rename, because a lookup by the
        // new name would find nothing.
        XElement st = IVE_Main.manager.GetCurrentSceneSplineElement(edited.id);
        bool reinit = false;
        if (editedNewName != edited.id)
        {
            if (SplineExist(editedNewName, true))
            {
                editedNewName = edited.id;
                Controller.TimelineName.SetValueWithoutNotify(edited.id);
                Saving = false;
                return;
            }
            GaldaNex.Spline s = CurrentScene.Splines.Find((x) => (x.id == edited.id));
            if (s != null)
            {
                Transform t = CurrentScene.Spline.transform.Find(s.id);
                if (t)
                    t.name = editedNewName;
                s.id = editedNewName;
            }
            edited.id = editedNewName;
            reinit = true;
        }

        SaveLookAtSpline();

        edited.SetElement(st);

        // The original's spline object is destroyed before `original` takes edited's state through
        // CopyFrom.
        if (original.spline)
            DestroyImmediate(original.spline.gameObject);
        original.CopyFrom(edited);
        // While its path is shown, a camera spline drives the preview camera; the stored spline is
        // pointed back at the main camera.
        if (original.Obj == SplineCamera.transform)
            original.Obj = Camera.main.transform;

        IVE_Main.manager.Save();

        Engine.Message("Salvata la spline " + edited.id + " della scena " + CurrentScene.id);
        if (reinit)
            InitSplines(editedNewName);
        Saving = false;
    }

    public void PublicReset()
    {
        Reset();
    }

    /// <summary>
    /// Discards the copy's spline objects and reloads `edited` from `original` through SetEdited.
    /// </summary>
    protected override void Reset()
    {
        if (original == null || edited == null)
            return;
        Remove(edited);
        edited.CopyFrom(original);
        UpdateBezierSplineEdited();
        ActionManager.Instance.HideAxes();
        SetEdited(original.id);
        Resetting = false;
    }

    /// <summary>
    /// Before writing the look-at spline's XML, it is given the edited spline's default look-at
    /// name. This happens only when no other spline shares it and that name is free, and it renames
    /// the scene object, the data and the link.
    /// </summary>
    private void SaveLookAtSpline()
    {
        if (edited.lookAtMode == GaldaNex.SplineLookAtMode.Spline)
        {
            XElement st = IVE_Main.manager.GetCurrentSceneSplineElement(edited.lookAtSpline);

            GaldaNex.Spline spline = BezierSplineEdited;

            if (spline != null && st != null)
            {
                if (CurrentScene.Splines.Find((x) => (x.lookAtSpline == spline.id && x.id != edited.id)) == null)
                {
                    if (!SplineExist(edited.LookAtSplineName,false))
                    {
                        GameObject g = GameObject.Find(spline.id);
                        if (g)
                            g.name = edited.LookAtSplineName;
                        spline.id = edited.LookAtSplineName;
                        edited.lookAtSpline = spline.id;
                    }
                }

                spline.SetElement(st);
                IVE_Main.manager.Save();
            }
        }
    }

    /// <summary>
    /// Asks for confirmation, then deletes the edited spline from the scene through RemoveSpline.
    /// </summary>
    private void Remove()
    {
        var button = WindowsMessageBox.Request($"Vuoi eliminare la spline {edited?.id} dalla scena " + CurrentScene.id + "?", "Richiesta");
        if (button == System.Windows.Forms.DialogResult.Yes)
            StartCoroutine(RemoveSpline());
    }

    /// <summary>
    /// Destroys a spline's objects: its own spline object when `removeSpline` is set, and the
    /// root-level clones of its look-at spline. The scene data is left alone.
    /// </summary>
    private void Remove(GaldaNex.Spline s, bool removeSpline = true)
    {
        if (s == null)
            return;

        if (removeSpline && s.spline)
        {
            DestroyImmediate(s.spline.gameObject);
            s.spline = null;
        }
        if (s.LookAtSpline)
        {
            RemoveCloneSpline(s.lookAtSpline);
        }
    }

    /// <summary>
    /// Deletes a look-at spline from the XML, the scene list and the scene objects, but only if no
    /// other spline refers to it.
    /// </summary>
    private void RemoveLookAtSpline(GaldaNex.Spline s)
    {
        if (s.lookAtMode == GaldaNex.SplineLookAtMode.Spline)
        {
            GaldaNex.Spline spline = CurrentScene.Splines.Find((x) => (x.id == s.lookAtSpline));
            if (spline != null)
            {
                if (CurrentScene.Splines.Find((x) => (x.lookAtSpline == spline.id && x.id != s.id)) == null)
                {
                    XElement st = IVE_Main.manager.GetCurrentSceneSplineElement(s.lookAtSpline);
                    if (st != null)
                        st.Remove();
                    CurrentScene.Splines.Remove(spline);
                    Transform splineObject = CurrentScene.Spline.transform.Find(spline.id);
                    if (splineObject)
                        DestroyImmediate(splineObject.gameObject);
                    RemoveCloneSpline(spline.id);
                    IVE_Main.manager.Save();
                }
            }
        }
    }

    /// <summary>
    /// Looks only at root objects of the active scene and destroys every one whose name equals
    /// `id`.
    /// </summary>
    public void RemoveCloneSpline(string id)
    {
        Scene activeScene = SceneManager.GetActiveScene();
        var list = activeScene.GetRootGameObjects().ToList().FindAll(x => x.name == id);

        foreach (var item in list)
        {
            DestroyImmediate(item);
        }
    }

    /// <summary>
    /// Deletes every virtual spline that no spline in Spline look-at mode references, saving once
    /// at the end if anything was removed.
    /// </summary>
    private void RemoveOrphansLookAtSpline()
    {
        bool save = false;
        var lookAtSplines = CurrentScene.Splines.FindAll((x) => (x.item == GaldaNex.Spline.GetVirtual));
        foreach (var splineLookAt in lookAtSplines)
        {
            bool isUsed = false;
            foreach (var spline in CurrentScene.Splines)
            {
                if (spline.lookAtMode == GaldaNex.SplineLookAtMode.Spline && spline.lookAtSpline == splineLookAt.id)
                {
                    isUsed = true;
                    break;
                }
            }
            if (!isUsed)
            {
                XElement st = IVE_Main.manager.GetCurrentSceneSplineElement(splineLookAt.id);
                if (st != null)
                    st.Remove();
                CurrentScene.Splines.Remove(splineLookAt);
                Transform splineObject = CurrentScene.Spline.transform.Find(splineLookAt.id);
                if (splineObject)
                    Destroy(splineObject.gameObject);
                save = true;
            }
        }
        if (save)
            IVE_Main.manager.Save();
    }

    /// <summary>
    /// Hides the path, waits 0.25 s, then deletes the spline's objects, XML element and scene
    /// entry, and resets the window to an empty state. Hiding can move the main camera for camera
    /// splines, so its pose is captured first and restored at the end.
    /// </summary>
    IEnumerator RemoveSpline()
    {
        Vector3 cameraPos = Camera.main.transform.position;
        Quaternion cameraRot = Camera.main.transform.rotation;

        Controller.ShowSplineToggle.SetValueWithoutNotify(false);
        ShowBezierCurves(false);
        yield return new WaitForSeconds(0.25f);
        Remove(edited);
        Remove(original);
        XElement st = IVE_Main.manager.GetCurrentSceneSplineElement(edited.id);
        if (st != null)
            st.Remove();
        CurrentScene.Splines.Remove(original);
        IVE_Main.manager.Save();
        Controller.Clear();
        Controller.EnableButtons(false);
        Controller.SplineEditContainer.SetEnabled(false);
        Controller.ToolbarController.SetEnabled(false);
        // A blank `original`, with `edited` copied from it, leaves both non-null for the rest of
        // the window.
        original = new GaldaNex.Spline();
        Remove(edited);
        edited.CopyFrom(original);
        editedNewName = "";
        InitSplines();
        Camera.main.transform.position = cameraPos;
        Camera.main.transform.rotation = cameraRot;
    }

    #endregion

    /// <summary>
    /// Shows "Spline &lt;id&gt;", prefixed with "(*)" when there are unsaved changes, for example
    /// "(*)Spline Intro".
    /// </summary>
    private void SetTitle()
    {
        string text = (edited != null && (edited.id.Length > 0)) ? "Spline " + edited.id : "Spline";
        if (Changes())
            text = "(*)" + text;
        Controller.WindowController.SetTitleWindow(text);
    }

    /// <summary>
    /// Reports changes when the typed name differs from the id or when the copy no longer equals
    /// the original.
    /// </summary>
    protected override bool Changes()
    {
        if (original == null || edited == null)
            return false;
        if (editedNewName != edited.id)
            return true;
        return !edited.Equals(original);
    }

    /// <summary>
    /// Refreshes the title, reloads the splines when the current scene changes and keeps markers
    /// and preview in step with the cursor while not playing.
    /// </summary>
    private void FixedUpdate()
    {
        if (!CanUpdate)
            return;

        SetTitle();
        
        if (original == null || edited == null)
            return;

        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        // On a scene switch the splines are reloaded with changes set, so SaveQuestion runs first.
        if (scene != CurrentScene)
        {
            CurrentScene = scene;
            InitSplines(changes: true);
        }

        if (edited.Obj && !edited.playing)
            EditBezierPoint();
    }
}
