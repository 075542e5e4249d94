/*
 * Drives the spline options window by turning its change events into edits on the spline that the
 * shared spline action is editing, then applying, resetting or restoring those edits.
 * OnSplineOption copies the edited spline and its look-at Bezier spline into two OptionSpline
 * snapshots, records whether the window serves a new or an existing spline, and shows the window.
 * InitAction has to have wired the handlers beforehand. Closing an EDIT window without Apply
 * restores the snapshots. Object picking opens a side selection window, and its click callback
 * writes either the moving object or the look-at object.
 */
using GaldaNex;
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;
using static SplineOptionAction;

/// <summary>
/// Singleton component: Awake destroys the GameObject of any later copy, so Instance keeps pointing
/// at the first one.
/// </summary>
public class SplineOptionAction : MonoBehaviour
{
    private SplineController splineController;
    private IveSelectionWindowController selectionController;

    /// <summary>
    /// NEW makes most edit handlers return early, EDIT lets the hide handler reset unapplied
    /// changes, and NONE is set only while ShowWindow reopens the window, so that the hide handler
    /// does nothing.
    /// </summary>
    public Operation currentOperation;
    /// <summary>
    /// Chooses which field SelectionController_OnGameObjectClicked writes: the spline's moving
    /// object or its look-at object.
    /// </summary>
    private ObjectSelection objectSelection;

    /// <summary>
    /// Origin for the fixed point while its widget is in local mode; the widget then holds a
    /// camera-relative offset from this point instead of a world position.
    /// </summary>
    private Vector3 FixedPointCoordinateStartPos;
    /// <summary>
    /// Same role as FixedPointCoordinateStartPos, but for the circle centre widget.
    /// </summary>
    private Vector3 CircleCenterCoordinateStartPos;

    public SplineOptionController Controller { get; protected set; }
    /// <summary>
    /// True when either coordinate widget is in global mode.
    /// </summary>
    public bool GlobalCoordinate { get { return Controller.CircleCenterController.GlobalCoordinate || Controller.LookAtFixedPointController.GlobalCoordinate; } }
    private SplineAction Action => ActionManager.Instance.SplineAction;

    /// <summary>
    /// Cleared by OnSplineOption and set by OnApplyBtn; when an EDIT window is hidden while this is
    /// still false, the spline is reset.
    /// </summary>
    private bool applyBtnPressed;

    public enum Operation
    {
        NEW,
        EDIT,
        NONE
    }

    public enum ObjectSelection
    {
        SplineType,
        LookAtMode
    }

    private static SplineOptionAction _instance;
    public static SplineOptionAction Instance => _instance;
    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
    }

    void Start()
    {
        // Controller is assigned here, and InitAction and every handler dereference it.
        Controller = UIManager.GetWindowController<SplineOptionController>();
        selectionController = UIManager.GetWindowController<IveSelectionWindowController>();
    }

    public void InitAction()
    {
        // Cached for the duration handler, OnPathTypeChange and OnApplyBtn.
        splineController = Action.Controller;

        // Changes the stored duration and retimes the spline controller at once, rather than
        // waiting for Apply.
        Controller.OnDurationChanged += (value) =>
        {
            Action.edited.duration = value;
            splineController.UpdateSplineTime(Action.edited);
        };
        Controller.OnPathTypeChange += OnPathTypeChange;
        Controller.OnLookAtModeChange += OnLookAtModeChange;
        Controller.OnSplineTypeChange += OnSplineTypeChange;
        Controller.OnSplineModeChange += OnSplineModeChange;
        Controller.OnSplineSpeedChange += (value) =>
        {
            // Case-insensitive parse of the speed name; when parsing fails, Enum.TryParse writes
            // the enum's default value into the out field.
            System.Enum.TryParse(value, true, out Action.edited.speed);
        };

        Controller.OnLapsSliderChange += (value) =>
        {
            Action.edited.laps = value;
        };

        Controller.OnClosedToggleChange += OnClosedToggleChange;

        #region CIRCLE MODE

        Controller.OnCircleRadiusChanged += (value) =>
        {
            Action.edited.pathRadius = value;
            Action.UpdateCircleSpline();
        };
        // UpdateCircle recomputes Points; each position is then copied to the same index in both
        // the edited spline and the Bezier spline, so both must hold at least Points.Count knots.
        Controller.OnShiftCirclePoints += (value) =>
        {
            Action.edited.UpdateCircle((value));
            for (int i = 0; i < Action.edited.Points.Count; i++)
            {
                Action.edited.spline[i].position = Action.BezierSplineEdited.spline[i].position = Action.edited.Points[i].pos;
            }
        };
        Controller.CircleCenterOnCoordinate += CircleCenterOnCoordinate;
        Controller.OnCircleCenterChanged += OnCircleCenterChanged;
        Controller.OnCenterFromObject += () =>
        {
            // Uses the look-at object's position as the circle centre and shows it in the centre
            // widget before the circle is rebuilt.
            Action.edited.pathCenter = Action.edited.LookAtObject.position;
            Controller.CircleCenterController.SetValue(Action.edited.pathCenter);
            Action.UpdateCircleSpline();
        };

        #endregion

        #region LOOK AT MODE

        Controller.FixedPointOnCoordinate += FixedPointOnCoordinate;
        Controller.OnFixedPointChanged += OnFixedPointChanged;
        Controller.OnViewFixedPoint += OnViewFixedPoint;
        Controller.OnCenterFixedPoint += OnCenterFixedPoint;
        Controller.OnCenterAsFixedPoint += () =>
        {
            Action.edited.pathCenter = Action.edited.lookAtPoint;
            Controller.CircleCenterController.SetValue(Action.edited.pathCenter);
            Action.UpdateCircleSpline();
        };
        Controller.OnChangeLookAtObject += () =>
        {
            OpenSelectionOptions(ObjectSelection.LookAtMode);
        };
        Controller.OnCenterLookAtSplineBtn += OnCenterLookAtSplineBtn;
        // Subscribes the spline action's own handler directly, so creating a look-at spline
        // bypasses this class.
        Controller.OnCreateLookAtSplineBtn += Action.OnCreateLookAtSplineBtn;
        Controller.OnLookAtSplineDropChange += (value) =>
        {
            OnLookAtSplineDropChange(value);
        };

        #endregion

        #region OPTIONS WINDOW

        Controller.OnApplyBtn += OnApplyBtn;
        Controller.OnResetBtn += () =>
        {
            StartCoroutine(OnResetBtn());
        };
        // Only an EDIT window closed without Apply is reset; a NEW window keeps its state, and
        // NONE (set during ShowWindow) matches no case.
        Controller.WindowController.CloseWindowController.OnHideWindow += () =>
        {
            switch (currentOperation)
            {
                case Operation.NEW:
                    break;
                case Operation.EDIT:
                    if (!applyBtnPressed)
                        StartCoroutine(OnResetBtn());

                    break;
            }
        };

        #endregion
    }

    /// <summary>
    /// Moves the look-at spline's centre onto the path centre and rebuilds it as a circle before
    /// the visuals are refreshed.
    /// </summary>
    private void OnCenterLookAtSplineBtn()
    {
        Action.BezierSplineEdited.pathCenter = Action.edited.pathCenter;
        Action.BezierSplineEdited.CreateCircle(false);
        Action.BezierSplineEdited.Update();
        Action.UpdateSpline();
    }
    private void OnCenterFixedPoint()
    {
        if (currentOperation == Operation.NEW)
            return;

        // Reads the circle centre as a world position, whatever mode the centre widget is in.
        Vector3 vector = Action.edited.pathCenter;
        // In local mode the centre becomes the origin and the offset becomes zero, so
        // OnFixedPointChanged still resolves to the centre.
        if (!Controller.LookAtFixedPointController.GlobalCoordinate)
        {
            FixedPointCoordinateStartPos = vector;
            vector = Vector3.zero;
        }

        OnFixedPointChanged(vector);
        Controller.LookAtFixedPointController.SetValue(vector);
    }
    private void OnViewFixedPoint()
    {
        // Places the camera at the virtual target plus (3,3,3) and turns it to face the target;
        // for a target at (0,0,0) the camera ends at (3,3,3).
        Camera.main.transform.position = Action.VirtualTarget.position + (Vector3.one * 3);
        Camera.main.transform.LookAt(Action.VirtualTarget.position);
    }

    public void OnSplineOption(Operation operation)
    {
        // Snapshots are taken before any edit, so a reset returns to the state the window opened
        // with.
        spline = new OptionSpline(Action.edited);
        lookAtSpline = new OptionSpline(Action.BezierSplineEdited);
        applyBtnPressed = false;

        ActionManager.Instance.HideAxes();

        currentOperation = operation;
        Controller.Initialize(Action.edited);
        Controller.EnableWidget(operation);

        UIManager.ShowWindow<SplineOptionController>(true);
    }
    private void OnSplineTypeChange(string type)
    {
        // "Camera" attaches the main camera; any other choice opens the object picker.
        if (type == "Camera")
        {
            Action.edited.Obj = Camera.main.transform;
            Controller.SetSplineObject(Action.edited);
        }
        else
        {
            OpenSelectionOptions(ObjectSelection.SplineType);
        }
    }
    private void OnPathTypeChange(string pathType)
    {
        if (currentOperation == Operation.NEW)
            return;

        // Matches "free" in any letter case; every other value converts the path to a circle.
        if (pathType.ToLower() == "free")
        {
            Action.edited.pathType = GaldaNex.SplinePath.Free;
        }
        else
        {
            Action.FromFreeToCircle();
        }

        splineController.ShowSplineToggle.value = true;

        // Recomputes the spline values and refreshes the window, because switching path type
        // changes which fields are relevant.
        Action.InitValues();
        Controller.Initialize(Action.edited);
    }
    private void OnSplineModeChange(string mode)
    {
        if (currentOperation == Operation.NEW)
            return;

        // SetLoop and Update run only when the mode name parses.
        if(System.Enum.TryParse(mode, true, out Action.edited.splineMode))
        {
            Action.edited.SetLoop();
            Action.edited.Update();
        }
    }
    private void OnClosedToggleChange(bool closed)
    {
        if (currentOperation == Operation.NEW)
            return;

        Action.edited.closed = closed;

        Action.edited.SetLoop();
    }
    public void OnLookAtModeChange(string lookAtMode)
    {
        if (currentOperation == Operation.NEW)
            return;

        // The camera pose is saved here and restored at the end, so moves made by the steps in
        // between are undone.
        Vector3 position = Camera.main.transform.position;
        Quaternion rotation = Camera.main.transform.rotation;

        // Unlike the speed parse, this parse is case-sensitive.
        System.Enum.TryParse(lookAtMode, out Action.edited.lookAtMode);

        // Clears the look-at target before the mode-specific setup below assigns a new one.
        Action.edited.SetLookAtType(Action.edited.lookAtMode, null, null);
        if (Action.edited.lookAtMode == SplineLookAtMode.Object)
        {
            // The picker opens only when no object is assigned yet, so an object that is already
            // set is kept.
            if (Action.edited.LookAtObject == null)
            {
                OpenSelectionOptions(ObjectSelection.LookAtMode);
            }

            Action.bezierPointRedCenter.SetActive(false);
        }
        else if (Action.edited.lookAtMode == SplineLookAtMode.FixedPoint)
        {
            Action.edited.InitLookAtPoint();

            Action.VirtualTarget.position = Action.edited.lookAtPoint;
            Controller.LookAtFixedPointController.SetValue(Action.edited.lookAtPoint);

            Action.bezierPointRedCenter.SetActive(false);
        }
        else if (Action.edited.lookAtMode == SplineLookAtMode.Spline)
        {
            // Reuses the dropdown's current value to set up spline look-at.
            OnLookAtSplineDropChange(Controller.LookAtSplineDrop.value);
        }

        Action.CreateBezierPoint();
        Action.ShowBezierCurves(Action.LineYellow.enabled);
        Controller.EnableCenterLookAtSplineBtn(Action.edited);
        Camera.main.transform.position = position;
        Camera.main.transform.rotation = rotation;
    }

    private void OnLookAtSplineDropChange(string value)
    {
        // Acts only in spline look-at mode and only when the chosen id differs from the current
        // one.
        if (Action.edited.lookAtMode != SplineLookAtMode.Spline)
            return;

        if (value == Action.edited.lookAtSpline)
            return;

        // The old clone is removed before anything else, including before the new id is looked up.
        Action.RemoveCloneSpline(Action.edited.lookAtSpline);

        // "NONE" in any letter case clears the spline id, the spline and the look-at object.
        if (value.ToUpper() == "NONE")
        {
            Action.edited.lookAtSpline = "";
            Action.edited.LookAtSpline = null;
            Action.edited.LookAtObject = null;
        }
        else
        {
            // An id that matches no spline in the current scene leaves the look-at fields
            // unchanged.
            Spline lookAtSpline = IVE_Main.manager.GetCurrentScene().Splines.Find(x => x.id == value);
            if (lookAtSpline != null)
            {
                Action.edited.LookAtObject = IVE_Main.SplineObjects.Find("Sphere");
                Action.edited.CreateLookAtSpline(lookAtSpline.spline, null);
                Action.UpdateBezierSplineEdited();
            }
        }

        Controller.EnableCenterLookAtSplineBtn(Action.edited);

        Action.UpdateSpline();
    }

    private void OnFixedPointChanged(Vector3 value)
    {
        if (currentOperation == Operation.NEW)
            return;

        if (Controller.LookAtFixedPointController.GlobalCoordinate)
        {
            Action.edited.lookAtPoint = value;
            Action.VirtualTarget.position = value;
        }
        else
        {
            // Local values are offsets along the camera's right, up and forward axes; with the
            // camera aligned to the world axes, a start of (1,0,0) and a value of (2,0,0) give
            // (3,0,0).
            Vector3 globalValue = FixedPointCoordinateStartPos +
                (Camera.main.transform.right.normalized * value.x) +
                (Camera.main.transform.up.normalized * value.y) +
                (Camera.main.transform.forward.normalized * value.z);

            Action.edited.lookAtPoint = globalValue;
            Action.VirtualTarget.position = globalValue;
        }
    }

    /// <summary>
    /// Switching to global shows the stored world point; switching to local takes the virtual
    /// target as the origin and shows a zero offset.
    /// </summary>
    private void FixedPointOnCoordinate(bool global)
    {
        if (global)
        {
            Controller.LookAtFixedPointController.SetValue(Action.edited.lookAtPoint);
        }
        else
        {
            FixedPointCoordinateStartPos = Action.VirtualTarget.position;
            Controller.LookAtFixedPointController.SetValue(Vector3.zero);
        }
    }

    /// <summary>
    /// Same switch as FixedPointOnCoordinate, but the origin is the stored path centre.
    /// </summary>
    private void CircleCenterOnCoordinate(bool global)
    {
        if (global)
        {
            Controller.CircleCenterController.SetValue(Action.edited.pathCenter);
        }
        else
        {
            CircleCenterCoordinateStartPos = Action.edited.pathCenter;
            Controller.CircleCenterController.SetValue(Vector3.zero);
        }
    }
    private void OnCircleCenterChanged(Vector3 value)
    {
        if (currentOperation == Operation.NEW)
            return;

        if (Controller.CircleCenterController.GlobalCoordinate)
        {
            Action.edited.pathCenter = value;
        }
        else
        {
            var vector = CircleCenterCoordinateStartPos +
                (Camera.main.transform.right.normalized * value.x) +
                (Camera.main.transform.up.normalized * value.y) +
                (Camera.main.transform.forward.normalized * value.z);

            Action.edited.pathCenter = vector;
        }
        // Rebuilds the circle in both modes, so the spline follows the centre as it is edited.
        Action.UpdateCircleSpline();
    }

    private void OnApplyBtn()
    {
        switch (currentOperation)
        {
            case Operation.NEW:
                Action.AddSpline();
                break;
            case Operation.EDIT:
                // The slider value is copied only when it differs, which avoids reinitialising the
                // spline controller needlessly.
                if (Action.edited.duration != Controller.DurationSlider.value)
                {
                    Action.edited.duration = Controller.DurationSlider.value;
                    splineController.Initialize(Action.edited);
                }

                Action.PublicApplyChanges();

                break;
        }
        // Must be set before HideWindow, because the hide handler reads it to decide whether to
        // reset.
        applyBtnPressed = true;
        Controller.WindowController.CloseWindowController.ShowCloseButton(true);
        UIManager.HideWindow<SplineOptionController>(Controller);
    }
    /// <summary>
    /// PublicReset runs first, then the snapshots are written back into both splines and the window
    /// is refreshed.
    /// </summary>
    private IEnumerator OnResetBtn()
    {
        Action.PublicReset();

        spline.SetSpline(Action.edited);
        lookAtSpline.SetSpline(Action.BezierSplineEdited);
        Controller.Initialize(Action.edited);


        // Waits one frame before UpdateSpline, so the refreshed window and the restored splines
        // settle first.
        yield return null;
        Action.UpdateSpline();
    }

    private void OpenSelectionOptions(ObjectSelection mode)
    {
        // Scene 3D objects go into the list flagged true; chart clusters and carousels are flagged
        // false.
        var genericList = new System.Collections.Generic.List<GenericSelectionWindowController.Element>();
        foreach (var item in Action.CurrentScene.object3dList)
        {
            genericList.Add(new GenericSelectionWindowController.Element(item.go, true));
        }

        BelneTec.ChartData chartData = IVE_MainChart.ChartData;
        if (chartData != null)
        {
            foreach (var item in chartData.Cluster)
            {
                genericList.Add(new GenericSelectionWindowController.Element(item.Go, false));
            }

            foreach (var item in chartData.Option.Carousels)
            {
                // Only carousels that the chart option lists and that also exist in the current
                // scene are offered.
                if (Action.CurrentScene.carouselList.Find(x => x.id == item)
                    is Carousel carousel && carousel != null)
                {
                    genericList.Add(new GenericSelectionWindowController.Element(carousel.go, false));
                }
            }
        }

        objectSelection = mode;
        switch (objectSelection)
        {
            case ObjectSelection.SplineType:
                selectionController.WindowController.SetTitleWindow("Select a spline object");
                break;
            case ObjectSelection.LookAtMode:
                // Removes the spline's own moving object, so a spline cannot be set to look at
                // itself; this requires Obj to be set.
                int index = genericList.FindIndex(x => x.Go == Action.edited.Obj.gameObject);
                if (index >= 0)
                {
                    genericList.RemoveAt(index);
                }
                selectionController.WindowController.SetTitleWindow("Select an object to look at");
                break;
        }

        // The close button is hidden until a choice is made;
        // SelectionController_OnGameObjectClicked shows it again.
        selectionController.WindowController.CloseWindowController.ShowCloseButton(false);
        selectionController.AssignCallback(SelectionController_OnGameObjectClicked,
            SelectionController_OnNoneClicked,
            null,
            null);
        selectionController.Initialize(genericList);
        UIManager.ShowBySideWindow<SplineOptionController, IveSelectionWindowController>(true);
    }

    private void SelectionController_OnNoneClicked()
    {
        // Sets the dropdown back to "Camera" without raising its event, so OnSplineTypeChange does
        // not run; Obj keeps its previous value.
        Controller.SplineTypeDrop.SetValueWithoutNotify("Camera");
    }

    public void SelectionController_OnGameObjectClicked(GameObject go, string path)
    {
        switch (objectSelection)
        {
            case ObjectSelection.SplineType:
                // Stores both the transform and its path, so the chosen object can be identified
                // later.
                Action.edited.Obj = go.transform;
                Action.edited.item = path;
                Controller.SetSplineObject(Action.edited);
                break;
            case ObjectSelection.LookAtMode:
                Action.edited.SetLookAtType(Action.edited.lookAtMode, go, path);
                Controller.SetLookAtObjectLabel(Action.edited);
                break;
        }

        selectionController.WindowController.CloseWindowController.ShowCloseButton(true);
        StartCoroutine(ShowWindow());
    }
    /// <summary>
    /// Hides and reshows the option window across one frame while the operation is NONE, so the
    /// hide handler cannot reset; the saved operation is then restored.
    /// </summary>
    private IEnumerator ShowWindow()
    {
        var operation = currentOperation;
        currentOperation = Operation.NONE;
        UIManager.HideWindow<SplineOptionController>();
        yield return null;

        UIManager.ShowWindow<SplineOptionController>(true);
        currentOperation = operation;
    }

    /// <summary>
    /// Filled by OnSplineOption and written back by OnResetBtn.
    /// </summary>
    OptionSpline spline;
    OptionSpline lookAtSpline;
    /// <summary>
    /// Snapshot of a spline's points, centre, radius and look-at point; each Place is copied
    /// through CopyFrom, so later edits to the spline do not change the snapshot.
    /// </summary>
    class OptionSpline
    {
        public System.Collections.Generic.List<Place> Points = new System.Collections.Generic.List<Place>();
        public Vector3 Center;
        public Vector3 LookAtPoint;
        public float Radius;

        public OptionSpline(Spline spline)
        {
            // A null spline leaves an empty point list and zero vectors.
            if (spline == null)
            {
                return;
            }

            Points = new System.Collections.Generic.List<Place>();
            foreach (var item in spline.Points)
            {
                var place = new Place();
                place.CopyFrom(item);
                Points.Add(place);
            }

            Center = spline.pathCenter;
            Radius = spline.pathRadius;
            LookAtPoint = spline.lookAtPoint;
        }

        /// <summary>
        /// Writes the snapshot back into the spline and calls Update, so the restored values take
        /// effect; a null spline is ignored.
        /// </summary>
        public void SetSpline(Spline spline)
        {
            if (spline == null)
            {
                return;
            }

            // Copies each Place, so the snapshot and the spline never share Place instances
            // after a reset.
            spline.Points = new System.Collections.Generic.List<Place>();
            foreach (var item in Points)
            {
                var place = new Place();
                place.CopyFrom(item);
                spline.Points.Add(place);
            }
            spline.pathCenter = Center;
            spline.pathRadius = Radius;
            spline.lookAtPoint = LookAtPoint;
            spline.Update();
        }
    }
}
