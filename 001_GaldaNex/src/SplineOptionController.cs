/*
 * Binds a UI Toolkit options panel to a GaldaNex.Spline. Start finds each control by name and
 * routes its value-change or click callback to a public C# event that outside listeners subscribe
 * to. Initialize then loads one spline's values into those controls. Most of them are set with
 * SetValueWithoutNotify, so loading does not echo back through the events. It also shows or hides
 * the circle, laps and look-at sections by path type, spline mode and look-at mode, and the mode
 * dropdown callbacks repeat part of that visibility logic while the user edits. Initialize reads
 * fields that Start assigns, so Start must have run first. Dispose detaches every listener before
 * base disposal.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

/// <summary>
/// Acts as a thin view layer: it raises events and toggles visibility, and it writes to the spline
/// only in SetSplineObject.
/// </summary>
public class SplineOptionController : UIBaseController<GaldaNex.Spline>
{
    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;

    VisualElement CircleCenter;
    Button CenterFromObject;
    VisualElement LookAtObjectContainer;
    VisualElement LookAtSplineContainer;
    VisualElement LookAtFixedPointContainer;
    Button LookAtObjectBtn;
    Button CenterLookAtSplineBtn;
    Button CreateLookAtSplineBtn;
    VisualElement LookAtFixedPoint;
    Button CenterAsFixedPointBtn;
    Button CenterFixedPointBtn;
    Button ViewFixedPointBtn;
    Button ApplyBtn;
    
    public override string Name
    {
        get => "SplineOption";
    }

    public override UIDocument Document
    {
        get => document;
    }

    public override WindowController WindowController
    {
        get => windowController;
    }

    /// <summary>
    /// Returns true while either of the two vector editors reports InfiniteSlider, combining both
    /// into the single answer this override gives.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return CircleCenterController.InfiniteSlider || LookAtFixedPointController.InfiniteSlider;
    }

    public Slider DurationSlider { get; private set; }
    public DropdownField SplineTypeDrop { get; private set; }
    public Label SplineObjectLabel { get; private set; }
    public Transform SplineObject { get; private set; }
    public DropdownField PathTypeDrop { get; private set; }
    public VectorController CircleCenterController { get; private set; }
    public Slider CircleRadius { get; private set; }
    public Slider ShiftCirclePoints { get; private set; }
    public DropdownField SplineModeDrop { get; private set; }
    public SliderInt LapsSlider { get; private set; }
    public Toggle ClosedToggle { get; private set; }
    public DropdownField SplineSpeedDrop { get; private set; }
    public DropdownField LookAtModeDrop { get; private set; }
    public Label LookAtObjectLabel { get; private set; }
    public DropdownField LookAtSplineDrop { get; private set; }
    public DropdownField LookatSplineTypeDrop { get; private set; }  
    public Slider LookatSplineFront { get; private set; }
    public Slider LookatSplineLeft { get; private set; }
    public VectorController LookAtFixedPointController { get; private set; }
    public Button ResetBtn { get; private set; }


    public event Action<string> OnSplineTypeChange;
    public event Action<string> OnPathTypeChange;
    public event Action<string> OnLookAtModeChange;
    public event Action<string> OnSplineModeChange;
    public event Action<string> OnSplineSpeedChange;
    public event Action<int> OnLapsSliderChange;
    public event Action<bool> OnClosedToggleChange;
    public event Action<string> OnLookAtSplineDropChange;
    public event Action OnApplyBtn;
    public event Action OnResetBtn;
    public event Action OnCreateLookAtSplineBtn;
    public event Action OnCenterLookAtSplineBtn;

    public event Action<float> OnDurationChanged;
    public event Action<float> OnCircleRadiusChanged;
    public event Action<float> OnShiftCirclePoints;
    public event Action<Vector3> OnCircleCenterChanged;
    public event Action OnCenterFromObject;
    public event Action<Vector3> OnFixedPointChanged;
    public event Action<bool> CircleCenterOnCoordinate;
    public event Action<bool> FixedPointOnCoordinate;
    public event Action OnViewFixedPoint;
    public event Action OnCenterFixedPoint;
    public event Action OnCenterAsFixedPoint;
    public event Action OnChangeLookAtObject;

    /// <summary>
    /// Each event is set to null, so every listener is dropped. The UI callbacks registered in
    /// Start stay attached, but because they all use ?.Invoke they become harmless no-ops
    /// afterwards.
    /// </summary>
    public override void Dispose()
    {
        OnSplineTypeChange = null;
        OnPathTypeChange = null;
        OnLookAtModeChange = null;
        OnSplineModeChange = null;
        OnSplineSpeedChange = null;
        OnLapsSliderChange = null;
        OnClosedToggleChange = null;
        OnApplyBtn = null;
        OnResetBtn = null;
        OnCreateLookAtSplineBtn = null;
        OnCenterLookAtSplineBtn = null;
        OnDurationChanged = null;
        OnCircleRadiusChanged = null;
        OnCircleCenterChanged = null;
        OnShiftCirclePoints = null;
        OnCenterFromObject = null;
        OnFixedPointChanged = null;
        CircleCenterOnCoordinate = null;
        FixedPointOnCoordinate = null;
        OnViewFixedPoint = null;
        OnCenterFixedPoint = null;
        OnCenterAsFixedPoint = null;
        OnChangeLookAtObject = null;
        OnLookAtSplineDropChange = null;
        base.Dispose();
    }

    /// <summary>
    /// Each control is queried by its name in the UXML. A name that does not match leaves the field
    /// null, and the following Register call would then throw.
    /// </summary>
    private void Start()
    {
		DurationSlider = document.rootVisualElement.Q<Slider>("spline-duration");
		DurationSlider.RegisterValueChangedCallback(evt => OnDurationChanged?.Invoke(evt.newValue));
        
        SplineObjectLabel = document.rootVisualElement.Q<Label>("spline-object-label");
        SplineTypeDrop = document.rootVisualElement.Q<DropdownField>("spline-type-drop");
        SplineTypeDrop.RegisterValueChangedCallback(evt => OnSplineTypeChange?.Invoke(evt.newValue));
        
        PathTypeDrop = document.rootVisualElement.Q<DropdownField>("path-type-drop");
        PathTypeDrop.RegisterValueChangedCallback(evt => OnPathTypeChange?.Invoke(evt.newValue));
        
        CircleRadius = document.rootVisualElement.Q<Slider>("circle-radius");
        CircleRadius.RegisterValueChangedCallback(evt => OnCircleRadiusChanged?.Invoke(evt.newValue));

        CircleCenter = document.rootVisualElement.Q<VisualElement>("circle-center");
        // Wraps the circle-center element in a Vector3 editor whose change and coordinate-button
        // events are re-raised through OnCircleCenterChanged and CircleCenterOnCoordinate.
        CircleCenterController = new VectorController(VectorController.VectorType.Vector3, CircleCenter, true, false, false, false);
        CircleCenterController.OnVectorChanged += vector => OnCircleCenterChanged?.Invoke(vector);
        CircleCenterController.OnCoordinateButtonClicked += value => CircleCenterOnCoordinate?.Invoke(value);

        // The button is searched inside CircleCenter rather than the whole document, so it belongs
        // to the circle-center block and is hidden along with it.
        CenterFromObject = CircleCenter.Q<Button>("center_from_object-btn");
        CenterFromObject.RegisterCallback<ClickEvent>(evt => OnCenterFromObject?.Invoke());

        ShiftCirclePoints = document.rootVisualElement.Q<Slider>("shift-circle-points");
        ShiftCirclePoints.RegisterValueChangedCallback(evt => OnShiftCirclePoints?.Invoke(evt.newValue));

        // Circle-only controls start hidden. Initialize reveals them only when the loaded spline's
        // path type is Circle.
        CircleRadius.style.display = DisplayStyle.None;
        ShiftCirclePoints.style.display = DisplayStyle.None;
        CircleCenter.style.display = DisplayStyle.None;

        SplineModeDrop = document.rootVisualElement.Q<DropdownField>("spline-mode-drop");
        // This lambda reads LapsSlider and ClosedToggle, which are assigned a few lines below.
        // That works because the callback only runs on a later user change, after Start has
        // finished.
        SplineModeDrop.RegisterValueChangedCallback(evt => { 
            // Upper-casing makes the match case-insensitive, so "Many", "MANY" or "PingPong" all
            // show the laps slider, and any other mode hides it.
            LapsSlider.style.display = evt.newValue.ToUpper() == "MANY" || evt.newValue.ToUpper() == "PINGPONG" ? DisplayStyle.Flex : DisplayStyle.None;
            // The closed toggle simply copies the laps slider's visibility here, regardless of
            // path type.
            ClosedToggle.style.display = LapsSlider.style.display;
            OnSplineModeChange?.Invoke(evt.newValue);
        });

        ClosedToggle = document.rootVisualElement.Q<Toggle>("spline-loop");
        ClosedToggle.RegisterValueChangedCallback(evt => OnClosedToggleChange?.Invoke(evt.newValue));
        
        LapsSlider = document.rootVisualElement.Q<SliderInt>("laps-slider");
        LapsSlider.RegisterValueChangedCallback(evt => OnLapsSliderChange?.Invoke(evt.newValue));
        
        SplineSpeedDrop = document.rootVisualElement.Q<DropdownField>("spline-speed-drop");
        SplineSpeedDrop.RegisterValueChangedCallback(evt => OnSplineSpeedChange?.Invoke(evt.newValue));
        
        LookAtModeDrop = document.rootVisualElement.Q<DropdownField>("lookat-mode-drop");
        // Like the spline-mode callback, this one relies on containers and buttons assigned later
        // in Start (the look-at containers and CenterFixedPointBtn).
        LookAtModeDrop.RegisterValueChangedCallback(evt => { 
            // The three look-at containers are shown exclusively. A value other than "Object",
            // "Spline" or "FixedPoint" hides all three.
            LookAtObjectContainer.style.display = evt.newValue == "Object" ? DisplayStyle.Flex : DisplayStyle.None;
            LookAtSplineContainer.style.display = evt.newValue == "Spline" ? DisplayStyle.Flex : DisplayStyle.None;
            LookAtFixedPointContainer.style.display = evt.newValue == "FixedPoint" ? DisplayStyle.Flex : DisplayStyle.None;
            // Reads the current path dropdown value, so a circle path decides whether
            // centering-from-object applies. For example, Circle with mode "Object" shows
            // CenterFromObject, and Circle with "FixedPoint" hides it.
            if (PathTypeDrop.value == "Circle")
            {
                CenterFromObject.style.display = evt.newValue == "Object" ? DisplayStyle.Flex : DisplayStyle.None;
            } else {
                CenterFixedPointBtn.style.display = CenterAsFixedPointBtn.style.display = DisplayStyle.None;
            }
            OnLookAtModeChange?.Invoke(evt.newValue);
        });

        LookAtObjectContainer = document.rootVisualElement.Q<VisualElement>("lookat-object-container");
        LookAtObjectLabel = LookAtObjectContainer.Q<Label>("lookat-object-label");
        LookAtObjectBtn = LookAtObjectContainer.Q<Button>("lookat-object-btn");
        LookAtObjectBtn.RegisterCallback<ClickEvent>(evt => OnChangeLookAtObject?.Invoke());

        
        LookAtSplineContainer = document.rootVisualElement.Q<VisualElement>("lookat-spline-container");
        LookAtSplineDrop = LookAtSplineContainer.Q<DropdownField>("lookat-spline-drop");
        LookAtSplineDrop.RegisterValueChangedCallback(evt => OnLookAtSplineDropChange?.Invoke(evt.newValue));
        CenterLookAtSplineBtn = LookAtSplineContainer.Q<Button>("center-lookat-spline-btn");
        CenterLookAtSplineBtn.RegisterCallback<ClickEvent>(evt => OnCenterLookAtSplineBtn?.Invoke());
        LookatSplineTypeDrop = LookAtSplineContainer.Q<DropdownField>("lookat-path-type-drop");
        LookatSplineFront = LookAtSplineContainer.Q<Slider>("lookat-spline-front");
        LookatSplineLeft = LookAtSplineContainer.Q<Slider>("lookat-spline-left");
        CreateLookAtSplineBtn = LookAtSplineContainer.Q<Button>("create-lookat-spline-btn");
        CreateLookAtSplineBtn.RegisterCallback<ClickEvent>(evt => OnCreateLookAtSplineBtn?.Invoke());

        LookAtFixedPointContainer = document.rootVisualElement.Q<VisualElement>("lookat-fixedpoint-container");
        LookAtFixedPoint = LookAtFixedPointContainer.Q<VisualElement>("lookat-fixedpoint-position");
        // A second Vector3 editor with the same settings as the circle-center one, re-raising its
        // events as OnFixedPointChanged and FixedPointOnCoordinate.
        LookAtFixedPointController = new VectorController(VectorController.VectorType.Vector3, LookAtFixedPoint, true, false, false, false);
        LookAtFixedPointController.OnVectorChanged += vector => OnFixedPointChanged?.Invoke(vector);
        LookAtFixedPointController.OnCoordinateButtonClicked += value => FixedPointOnCoordinate?.Invoke(value);
        ViewFixedPointBtn = LookAtFixedPointContainer.Q<Button>("lookat-fixedpoint-btn");
        ViewFixedPointBtn.RegisterCallback<ClickEvent>(evt => OnViewFixedPoint?.Invoke());
        CenterFixedPointBtn = LookAtFixedPointContainer.Q<Button>("center-fixedpoint-btn");
        CenterFixedPointBtn.RegisterCallback<ClickEvent>(evt => OnCenterFixedPoint?.Invoke());
        CenterAsFixedPointBtn = LookAtFixedPointContainer.Q<Button>("center-as-fixedpoint-btn");
        CenterAsFixedPointBtn.RegisterCallback<ClickEvent>(evt => OnCenterAsFixedPoint?.Invoke());


		ApplyBtn = document.rootVisualElement.Q<Button>("apply-change-btn");
		ApplyBtn.RegisterCallback<ClickEvent>(evt => OnApplyBtn?.Invoke());
        ResetBtn = document.rootVisualElement.Q<Button>("reset-change-btn");
		ResetBtn.RegisterCallback<ClickEvent>(evt => OnResetBtn?.Invoke());
        
        // Called last, so the base class starts only after every control field and callback is in
        // place.
        base.Start();
    }

    /// <summary>
    /// Loads the spline into the panel. Enum fields are shown through ToString, so the dropdown
    /// choices must match the enum member names for the value to display as expected.
    /// </summary>
    public override void Initialize(GaldaNex.Spline spline)
    {
        DurationSlider.SetValueWithoutNotify(spline.duration);
        // May assign Camera.main's transform to spline.Obj when it is null, so Initialize can
        // modify the spline it loads.
        SetSplineObject(spline);
        PathTypeDrop.SetValueWithoutNotify(spline.pathType.ToString());
        LookAtModeDrop.SetValueWithoutNotify(spline.lookAtMode.ToString());
        SplineModeDrop.SetValueWithoutNotify(spline.splineMode.ToString());
        SplineSpeedDrop.SetValueWithoutNotify(spline.speed.ToString());
        SetLookAtObjectLabel(spline);
        CircleRadius.SetValueWithoutNotify(spline.pathRadius);
        CircleCenterController.SetValue(spline.pathCenter);
        // Both vector editors are given the stored vector and then have their coordinate mode
        // reset, so a freshly opened spline never carries the previous spline's coordinate-button
        // state.
        CircleCenterController.ResetGlobalCoordinate();

        // Circle paths show radius, center and point shift. CenterFromObject is shown only when
        // the spline also looks at an Object.
        if (spline.pathType == GaldaNex.SplinePath.Circle)
        {
            CircleRadius.style.display = CircleCenter.style.display = ShiftCirclePoints.style.display = DisplayStyle.Flex;
            CenterFromObject.style.display = spline.lookAtMode == GaldaNex.SplineLookAtMode.Object ? DisplayStyle.Flex : DisplayStyle.None;
        }
        else
        {
            CircleRadius.style.display = CircleCenter.style.display = ShiftCirclePoints.style.display = DisplayStyle.None;
        }

        LookAtFixedPointController.SetValue(spline.lookAtPoint);
        LookAtFixedPointController.ResetGlobalCoordinate();
        // Laps are shown only for MANY or PINGPONG modes. The closed toggle follows the laps
        // slider except on circle paths, where it is always hidden. For example, a non-circle
        // PINGPONG spline shows both, while a circle PINGPONG spline shows only laps.
        LapsSlider.style.display = (spline.splineMode == GaldaNex.SplineMode.MANY || spline.splineMode == GaldaNex.SplineMode.PINGPONG) ? DisplayStyle.Flex : DisplayStyle.None;
        ClosedToggle.style.display = (spline.pathType == GaldaNex.SplinePath.Circle) ? DisplayStyle.None : LapsSlider.style.display;
        // Repopulating resets the selection to "None". The stored look-at spline is restored only
        // if it is still among the listed virtual splines, otherwise the dropdown stays on "None".
        PopulateLookAtSplineDrop();
        if (LookAtSplineDrop.choices.Contains(spline.lookAtSpline))
        {
            // Unlike the other loads, this uses the value setter, so a change from "None" raises
            // OnLookAtSplineDropChange during Initialize.
            LookAtSplineDrop.value = spline.lookAtSpline;
        }
        LookAtObjectContainer.style.display = spline.lookAtMode == GaldaNex.SplineLookAtMode.Object ? DisplayStyle.Flex : DisplayStyle.None;
        LookAtSplineContainer.style.display = spline.lookAtMode == GaldaNex.SplineLookAtMode.Spline ? DisplayStyle.Flex : DisplayStyle.None;
        LookAtFixedPointContainer.style.display = spline.lookAtMode == GaldaNex.SplineLookAtMode.FixedPoint ? DisplayStyle.Flex : DisplayStyle.None;

        // Centering on, or using the center as, the fixed point only makes sense for circle paths,
        // so both buttons share that single condition.
        CenterFixedPointBtn.style.display = CenterAsFixedPointBtn.style.display = spline.pathType == GaldaNex.SplinePath.Circle ? DisplayStyle.Flex : DisplayStyle.None;

        EnableCenterLookAtSplineBtn(spline);
    }

    /// <summary>
    /// Fills the look-at dropdown with "None" followed by the ids of the current scene's virtual
    /// splines, skipping the one whose id equals GaldaNex.Spline.GetVirtual. Leaves the
    /// selection on "None" without raising a change event.
    /// </summary>
    public void PopulateLookAtSplineDrop()
    {
        var scene = IVE_Main.manager.GetCurrentScene();

        LookAtSplineDrop.choices.Clear();
        LookAtSplineDrop.choices.Add("None");
        // Only virtual splines become look-at choices. The one whose id equals
        // GaldaNex.Spline.GetVirtual is left out.
        foreach (var s2 in scene.Splines)
        {
            if (s2.IsVirtual)
            {
                if (s2.id != GaldaNex.Spline.GetVirtual)
                {
                    LookAtSplineDrop.choices.Add(s2.id);
                    
                }
            }
        }
        LookAtSplineDrop.SetValueWithoutNotify(LookAtSplineDrop.choices[0]);
    }
   
    /// <summary>
    /// Defaults the panel to "Camera" and "Main Camera" first, then switches to "Object" with
    /// spline.item as the label only when the spline is bound to some other transform.
    /// </summary>
    public void SetSplineObject(GaldaNex.Spline spline)
    {
        SplineTypeDrop.SetValueWithoutNotify("Camera");
        SplineObjectLabel.text = "Main Camera";
        
        // Fills a missing object with the main camera, writing it back into the spline so later
        // reads of spline.Obj see the camera too.
        if (spline.Obj == null) spline.Obj = Camera.main.transform;
        SplineObject = spline.Obj;
        if (spline.Obj != Camera.main.transform) {
            SplineTypeDrop.SetValueWithoutNotify("Object"); 
            SplineObjectLabel.text = spline.item;
        }
    }
    public void SetLookAtObjectLabel(GaldaNex.Spline spline)
    {
        // The label shows lookAtObject only in Object look-at mode, and is cleared in every other
        // mode.
        LookAtObjectLabel.text = spline.lookAtMode == GaldaNex.SplineLookAtMode.Object ? spline.lookAtObject : "";
    }

    /// <summary>
    /// NEW enables only the spline-type dropdown. EDIT enables reset, the window close button and
    /// the look-at mode dropdown. An operation that is neither leaves all four disabled or hidden.
    /// </summary>
    public void EnableWidget(SplineOptionAction.Operation operation)
    {
        bool newspline = operation == SplineOptionAction.Operation.NEW;
        bool editspline = operation == SplineOptionAction.Operation.EDIT;
        SplineTypeDrop.SetEnabled(newspline);
        ResetBtn.SetEnabled(editspline);
        WindowController.CloseWindowController.ShowCloseButton(editspline);
        LookAtModeDrop.SetEnabled(editspline);
    }

    /// <summary>
    /// Hidden by default, and shown only when three checks pass: LookAtSpline is non-null, the
    /// active Unity scene has a root GameObject named lookAtSpline, and the manager's current scene
    /// holds a spline with that id whose path is a Circle.
    /// </summary>
    public void EnableCenterLookAtSplineBtn(GaldaNex.Spline spline)
    {
        CenterLookAtSplineBtn.style.display = DisplayStyle.None;
        if (spline.LookAtSpline != null)
        {
            // Only root objects are searched, so a matching object nested under a parent does not
            // count.
            if (SceneManager.GetActiveScene().GetRootGameObjects().ToList().Find(x => x.name == spline.lookAtSpline) != null)
            {
                var s = IVE_Main.manager.GetCurrentScene().Splines.Find(x => x.id == spline.lookAtSpline);
                if (s != null && s.pathType == GaldaNex.SplinePath.Circle)
                {
                    CenterLookAtSplineBtn.style.display = DisplayStyle.Flex;
                }
            }
        }
    }
}
