/*
 * Mouse-driven move, rotate and scale handle that is placed on a selected object and drags it.
 * Awake finds the child handles by name and gathers their GizmosHighlight components. Update ends
 * a drag on mouse release, calls Drag every frame, resizes the handle on two keys and, on a new
 * click, records the start state of whichever highlighted handle was hit. Drag picks rotate, scale
 * or move from the handle's name prefix and raises OnRotate, OnScale or OnDrag with the new value,
 * writing it to the target object only when UpdateObjectToDrag is set. Modes, visibility and
 * targets live in a Data instance that StoreData snapshots and RestoreData reapplies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static IVE_Main;
using GaldaNex;
using InfiniteWheel;

/// <summary>
/// Summary: Script that allows dragging colliders to move, scale and rotate objects.
/// </summary>

public class TransformGizmos : MonoBehaviour
{
    /// <summary>
    /// Current handle state. It is null until Start runs, so the Show methods, the properties and
    /// SetObjectToDrag cannot be used before then.
    /// </summary>
    Data data;
    /// <summary>
    /// Snapshot taken by StoreData and read by RestoreData and SetOrRestore. It stays null until
    /// StoreData has been called.
    /// </summary>
    Data storedData;
    #region Colliders
    GameObject Origin;

    GameObject X;
    GameObject Y;
    GameObject Z;

    GameObject Axis_X;
    GameObject Axis_Y;
    GameObject Axis_Z;
    GameObject Yaw_1;
    GameObject Yaw_2;
    GameObject Pitch_1;
    GameObject Pitch_2;
    GameObject Roll_1;
    GameObject Roll_2;

    GameObject Scale_1;
    GameObject Scale_2;

    GameObject Rotate_1;
    GameObject Rotate_2;


    #endregion
    #region Controls
    /// <summary>
    /// True from a click on a handle until the mouse is released. RotationState also clears it.
    /// </summary>
    [HideInInspector]
    public bool isMouseDragging;

    /// <summary>
    /// Screen position of the handle when the drag began. Its z depth is reused to project the
    /// cursor back into the world.
    /// </summary>
    Vector3 screenPosition;
    /// <summary>
    /// World point under the cursor at click time, subtracted later so movement is measured from
    /// where the drag started.
    /// </summary>
    Vector3 offset;

    /// <summary>
    /// Handle object being dragged, or null when nothing is being dragged.
    /// </summary>
    GameObject target;

    /// <summary>
    /// Unit world vector along the clicked arrow, set by ReturnClickedObject.
    /// </summary>
    Vector3 direction;
    Vector3 startPosition;
    Vector3 startMousePosition;

    /// <summary>
    /// Handle yaw at click time, the base that Rotate drags add to.
    /// </summary>
    float orientationStartRotation;

    /// <summary>
    /// Euler angles of ObjectToRotate at click time. Yaw, pitch and roll add the mouse offset to
    /// this rather than to the current rotation, so the result depends only on total mouse travel.
    /// </summary>
    public Vector3 objectStartRotation { get; protected set; }
    #endregion

    #region Keycodes
    /// <summary>
    /// Default keys, which Start may replace with values from the engine settings.
    /// </summary>
    KeyCode IncreaseTransformGizmos = KeyCode.PageUp;
    KeyCode DecreaseTransformGizmos = KeyCode.PageDown;
    #endregion

    /// <summary>
    /// Every GizmosHighlight under this object, including inactive ones, in hierarchy order.
    /// </summary>
    readonly List<GizmosHighlight> highlights = new List<GizmosHighlight>();

    /// <summary>
    /// Vertical travel of Screen.height * ScaleFactor pixels gives a scale step of 1. For example,
    /// with a height of 1000 and 0.3, a 300 px move gives 1.
    /// </summary>
    public float ScaleFactor = 0.3f;

    // Increase or decrease gizmos size by
    public float IncreaseFactor = 0.1f;

    /// <summary>
    /// Per-handle state components that show the current scaling and rotation mode.
    /// </summary>
    ScalingState scale_1_state;
    ScalingState scale_2_state;
    RotationState rotation_1_state;
    RotationState rotation_2_state;
    /// <summary>
    /// When false, the handle is kept level with only its yaw. It is set by the rotate argument of
    /// SetObjectToDrag.
    /// </summary>
    bool setRotation;

    #region Public Members
    /// <summary>
    /// Each event carries the value computed by the drag. OnSelfRotate carries only the rotation
    /// offset, not the resulting angles.
    /// </summary>
    public event Action<Vector3> OnDrag;
    public event Action<Vector3> OnScale;
    public event Action<Vector3> OnRotate;
    public event Action<Vector3> OnSelfRotate;
    public event Action OnBegin;
    public event Action OnEnd;

    public GameObject ObjectToDrag => data.ObjectToDrag;
    public GameObject ObjectToRotate
    {
        get { return data.ObjectToRotate; }
        set { data.ObjectToRotate = value; }
    }

    public bool OnlyOverallScale
    {
        get
        {
            return data.OnlyOverallScale;
        }
        set
        {
            data.OnlyOverallScale = value;
        }
    }

    public bool UpdateObjectToDrag
    {
        get
        {
            return data.UpdateObjectToDrag;
        }
        set
        {
            data.UpdateObjectToDrag = value;
        }
    }

    public bool CanDrag
    {
        get
        {
            return data.CanDrag;
        }
        set
        {
            data.CanDrag = value;
        }
    }
    #endregion

    void Awake()
    {
        // Finding colliders
        Origin = transform.Find("Origin").gameObject;

        X = transform.Find("X").gameObject;
        Y = transform.Find("Y").gameObject;
        Z = transform.Find("Z").gameObject;

        Axis_X = transform.Find("Arrow-X").gameObject;
        Axis_Y = transform.Find("Arrow-Y").gameObject;
        Axis_Z = transform.Find("Arrow-Z").gameObject;

        Scale_1 = transform.Find("Scale_1").gameObject;
        scale_1_state = Scale_1.GetComponent<ScalingState>();
        Scale_2 = transform.Find("Scale_2").gameObject;
        scale_2_state = Scale_2.GetComponent<ScalingState>();

        Rotate_1 = transform.Find("Rotate_1").gameObject;
        rotation_1_state = Rotate_1.GetComponent<RotationState>();
        Rotate_2 = transform.Find("Rotate_2").gameObject;
        rotation_2_state = Rotate_2.GetComponent<RotationState>();

        Yaw_1 = transform.Find("Yaw_1").gameObject;
        Yaw_2 = transform.Find("Yaw_2").gameObject;
        Pitch_1 = transform.Find("Pitch_1").gameObject;
        Pitch_2 = transform.Find("Pitch_2").gameObject;
        Roll_1 = transform.Find("Roll_1").gameObject;
        Roll_2 = transform.Find("Roll_2").gameObject;

        // The true argument includes inactive children, so hidden handles are registered too.
        // While any handle is being dragged, highlighting is switched off for all of them.
        foreach (Transform t in GetComponentsInChildren<Transform>(true))
        {
            GizmosHighlight h = t.GetComponent<GizmosHighlight>();
            if (h)
            {
                highlights.Add(h);
                h.OnBeginDrag += () => { CanHighlight(false); };
                h.OnEndDrag += () => { CanHighlight(true); };
            }
        }
    }

    /// <summary>
    /// Waits for Engine.HasStarted before reading key bindings. getKeyCodeVal fills key and returns
    /// true when a setting exists, and only then is the binding replaced.
    /// </summary>
    IEnumerator Start()
    {
        data = new Data();
        if (data.ObjectToDrag != null) SetObjectToDrag(data.ObjectToDrag, true);
        yield return new WaitUntil(() => Engine.HasStarted);
        KeyCode key = IncreaseTransformGizmos;
        if (Engine.setting.getKeyCodeVal(nameof(IncreaseTransformGizmos), ref key)) IncreaseTransformGizmos = key;
        key = DecreaseTransformGizmos;
        if (Engine.setting.getKeyCodeVal(nameof(DecreaseTransformGizmos), ref key)) DecreaseTransformGizmos = key;
    }

    /// <summary>
    /// This is a snapshot of the handle's visibility, modes and targets used by StoreData and
    /// RestoreData. MemberwiseClone is shallow, so the bool arrays are copied separately.
    /// </summary>
    class Data
    {
        public GameObject ObjectToDrag;
        public GameObject ObjectToRotate;
        public GameObject ObjectToScale;
        public ScalingState.State scale_state;
        public RotationState.State rotation_state;

        public bool[] ShowPosition = new bool[3];
        public bool[] ShowRotation = new bool[3];
        public bool ShowGizmos, ShowScale, ShowAxisRotation;
        public Vector3 LocalScale;
        public float Rotation;
        public bool CanDrag = true, OnlyOverallScale, UpdateObjectToDrag = true;

        /// <summary>
        /// The GameObject references are shared between the original and the copy. Only the arrays
        /// are duplicated.
        /// </summary>
        public object Clone()
        {
            Data copy = (Data)MemberwiseClone();
            copy.ShowPosition = (bool[])ShowPosition.Clone();
            copy.ShowRotation = (bool[])ShowRotation.Clone();
            return copy;
        }
    }

    /// <summary>
    /// Toggles the origin, the arrows, the axis handles and the Rotate pair, but not the Scale or
    /// Yaw, Pitch and Roll handles.
    /// </summary>
    void ShowGizmos(bool mode)
    {
        Origin.SetActive(mode);

        Axis_X.SetActive(mode);
        Axis_Y.SetActive(mode);
        Axis_Z.SetActive(mode);

        X.SetActive(mode);
        Y.SetActive(mode);
        Z.SetActive(mode);

        Rotate_1.SetActive(mode);
        Rotate_2.SetActive(mode);
        data.ShowGizmos = mode;
    }
    public void ShowPosition(bool x, bool y, bool z)
    {
        Axis_X.SetActive(x);
        Axis_Y.SetActive(y);
        Axis_Z.SetActive(z);

        X.SetActive(x);
        Y.SetActive(y);
        Z.SetActive(z);
        data.ShowPosition[0] = x;
        data.ShowPosition[1] = y;
        data.ShowPosition[2] = z;
    }
    public void ShowScale(bool mode)
    {
        Scale_1.SetActive(mode);
        Scale_2.SetActive(mode);
        data.ShowScale = mode;
    }
    public void ShowRotation(bool mode)
    {
        Yaw_1.SetActive(mode);
        Yaw_2.SetActive(mode);
        Pitch_1.SetActive(mode);
        Pitch_2.SetActive(mode);
        Roll_1.SetActive(mode);
        Roll_2.SetActive(mode);
        data.ShowRotation[0] = data.ShowRotation[1] = data.ShowRotation[2] = mode;
    }
    public void ShowRotation(bool yaw, bool pitch, bool roll)
    {
        Yaw_1.SetActive(yaw);
        Yaw_2.SetActive(yaw);
        Pitch_1.SetActive(pitch);
        Pitch_2.SetActive(pitch);
        Roll_1.SetActive(roll);
        Roll_2.SetActive(roll);
        data.ShowRotation[0] = yaw;
        data.ShowRotation[1] = pitch;
        data.ShowRotation[2] = roll;
    }
    public void ShowAxisRotation(bool mode)
    {
        Rotate_1.SetActive(mode);
        Rotate_2.SetActive(mode);
        data.ShowAxisRotation = mode;
    }

    /// <summary>
    /// Records the handle's yaw and scale in data, then deep-copies data so later changes do not
    /// alter the snapshot.
    /// </summary>
    public void StoreData()
    {
        data.Rotation = transform.eulerAngles.y;
        data.LocalScale = transform.localScale;
        storedData = (Data)data.Clone();
    }
    /// <summary>
    /// Reselects the stored object without a reset, rotation change or rescale, then copies the
    /// snapshot again so it can be restored repeatedly. It reapplies every visibility flag and sets
    /// the handle back to its stored yaw and scale.
    /// </summary>
    public void RestoreData()
    {
        SetObjectToDrag(storedData.ObjectToDrag, false, false, false);
        data = (Data)storedData.Clone();
        ShowGizmos(data.ShowGizmos);
        ShowPosition(data.ShowPosition[0], data.ShowPosition[1], data.ShowPosition[2]);
        ShowRotation(data.ShowRotation[0], data.ShowRotation[1], data.ShowRotation[2]);
        ShowScale(data.ShowScale);
        ShowAxisRotation(data.ShowAxisRotation);
        transform.rotation = Quaternion.Euler(0, data.Rotation, 0);
        transform.localScale = data.LocalScale;
    }
    /// <summary>
    /// Needs StoreData to have run. If obj is the stored object the snapshot is restored, otherwise
    /// obj is selected with a full reset.
    /// </summary>
    public void SetOrRestore(GameObject obj)
    {
        if (storedData.ObjectToDrag == obj)
            RestoreData();
        else
            SetObjectToDrag(obj);
    }
    /// <summary>
    /// Moves the handle onto the selected object. It does nothing when no object is selected.
    /// </summary>
    public void UpdateGizmosPos()
    {
        if (data.ObjectToDrag)
            transform.position = data.ObjectToDrag.transform.position;
    }
    /// <summary>
    /// Reset runs first because ResetLayer clears data.ObjectToDrag, and obj is assigned
    /// afterwards. setRotation is set before RotationState(OBJECT) so the handle keeps the object's
    /// full rotation. ResetScale comes after the assignment because its coroutine reads
    /// data.ObjectToDrag.
    /// </summary>
    public void SetObjectToDrag(GameObject obj, bool reset = true, bool rotate = false, bool resetScale = true, float scaleFactor = 1f)
    {
        if (reset) Reset();
        data.ObjectToDrag = data.ObjectToRotate = data.ObjectToScale = obj;
        transform.position = obj.transform.position;
        setRotation = rotate;
        if (rotate) RotationState(global::RotationState.State.OBJECT);
        if (resetScale) ResetScale(scaleFactor);
        // Puts scene items on Ignore Raycast while SetLayer keeps obj on IVE_Item. A book object
        // is then set to IVE_Item again.
        SetLayer("Ignore Raycast");
        if (IVE_Main.BookUtils.IsBook(obj)) obj.layer = LayerMask.NameToLayer("IVE_Item");
    }
    /// <summary>
    /// Shows all handles, selects overall scaling and camera-facing rotation, returns items to
    /// IVE_Item and clears the drag flags and selection.
    /// </summary>
    void Reset()
    {
        ShowGizmos(true);
        ShowPosition(true, true, true);
        ShowScale(true);
        ShowRotation(true);
        ShowAxisRotation(true);
        ScalingState(global::ScalingState.State.OVERALL);
        RotationState(global::RotationState.State.CAMERA);
        ResetLayer();
    }

    /// <summary>
    /// Restores the default drag flags and deselects the object. SetLayer runs before the clear, so
    /// the previously selected object is also set to IVE_Item.
    /// </summary>
    public void ResetLayer()
    {
        SetLayer("IVE_Item");
        data.CanDrag = true;
        data.OnlyOverallScale = false;
        data.UpdateObjectToDrag = true;
        data.ObjectToDrag = null;
    }


    /// <summary>
    /// Walks every transform in the current scene, inactive ones included. With no current scene it
    /// returns at once, skipping the carousel and the selected object.
    /// </summary>
    void SetLayer(string layerName)
    {
        Scene scene = manager.GetCurrentScene();
        if (scene is null)
            return;
        foreach (Transform t in scene.Go.GetComponentsInChildren<Transform>(true))
        {
            IVE_Item item = t.GetComponent<IVE_Item>();
            if (item)
            {
                item.gameObject.layer = LayerMask.NameToLayer(layerName);
            }
        }
        GaldaNex.Carousel carousel = manager.GetCurrentCarousel();
        if (carousel is not null)
        {
            // The carousel wheel's detached item gets the same layer as the scene items.
            IVE_InfiniteWheelScroll wheelScroll = carousel.WheelCarousel.Scroll;
            if (wheelScroll.DetachedItem)
            {
                IVE_Item detachedItem = wheelScroll.DetachedItem.GetComponent<IVE_Item>();
                if (detachedItem)
                {
                    detachedItem.gameObject.layer = LayerMask.NameToLayer(layerName);
                }
            }
        }

        // The selected object is always put on IVE_Item, so it is never left on Ignore Raycast
        // with the rest.
        if (data.ObjectToDrag)
            data.ObjectToDrag.layer = LayerMask.NameToLayer("IVE_Item");
    }

    /// <summary>
    /// Runs only while this object is active, because Unity cannot start a coroutine on an inactive
    /// one. The 0.4 multiplier turns the default 1 into 0.4.
    /// </summary>
    public void ResetScale(float scaleFactor = 1f)
    {
        if (gameObject.activeSelf)
            StartCoroutine(ResetScaleCoroutine(scaleFactor * 0.4f));
    }

    /// <summary>
    /// Scales the handle uniformly to the collider size's magnitude times the factor. For example,
    /// size (1,2,2) has magnitude 3, and with 0.4 the scale becomes 1.2. A null or zero-size result
    /// leaves the scale unchanged.
    /// </summary>
    IEnumerator ResetScaleCoroutine(float scaleFactor)
    {
        CoroutineWithData collider = new(this, Engine.GetColliderSizeCoroutine(data.ObjectToDrag.transform, true));
        yield return collider.coroutine;
        if (collider.result != null)
        {
            Vector3 size = (Vector3)collider.result;
            if (size.magnitude > 0)
                transform.localScale = size.magnitude * scaleFactor * Vector3.one;
        }
    }

    /// <summary>
    /// CAMERA copies the camera rotation and turns 180 degrees about local up so the handle faces
    /// the camera. OBJECT copies the object's rotation if one is selected. FREE keeps the current
    /// rotation. Unless setRotation is true, pitch and roll are then zeroed. Any drag in progress
    /// is ended.
    /// </summary>
    public void RotationState(RotationState.State state)
    {
        if (state == global::RotationState.State.CAMERA)
        {
            transform.rotation = Camera.main.transform.rotation;
            transform.Rotate(Vector3.up, 180f);
        }
        else if (state == global::RotationState.State.OBJECT && data.ObjectToDrag)
        {
            transform.rotation = data.ObjectToDrag.transform.rotation;
        }

        if (!setRotation) transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);

        rotation_1_state.SetState(state);
        rotation_2_state.SetState(state);
        data.rotation_state = state;
        foreach (GizmosHighlight highlight in highlights) highlight.Reset();
        CanHighlight(true);
        isMouseDragging = false;
    }

    public void ScalingState(ScalingState.State state)
    {
        // OnlyOverallScale overrides whatever state was requested.
        if (data.OnlyOverallScale) state = global::ScalingState.State.OVERALL;
        scale_1_state.SetState(state);
        scale_2_state.SetState(state);
        data.scale_state = state;
        foreach (GizmosHighlight highlight in highlights) highlight.Reset();
        CanHighlight(true);
    }

    void CanHighlight(bool mode)
    {
        foreach (GizmosHighlight highlight in highlights)
            highlight.CanHighlight = mode;
    }

    /// <summary>
    /// The first highlighted handle in list order wins. For the X and Z arrows, direction is
    /// flipped when the arrow tip lies left of the origin on screen, so moving the mouse right
    /// moves toward screen right. OnBegin fires only when no drag target was already set.
    /// </summary>
    GameObject ReturnClickedObject()
    {
        GameObject result = null;
        foreach (GizmosHighlight highlight in highlights)
        {
            if (highlight.Highlighted)
            {
                result = highlight.gameObject;
                if (result == Axis_X)
                {
                    direction = (X.transform.position - Origin.transform.position).normalized;
                    Vector3 origin = Camera.main.WorldToScreenPoint(Origin.transform.position);
                    Vector3 axis = Camera.main.WorldToScreenPoint(X.transform.position);
                    if (origin.x > axis.x) direction *= -1;
                }
                else if (result == Axis_Y)
                {
                    direction = (Y.transform.position - Origin.transform.position).normalized;
                }
                else if (result == Axis_Z)
                {
                    direction = (Z.transform.position - Origin.transform.position).normalized;
                    Vector3 origin = Camera.main.WorldToScreenPoint(Origin.transform.position);
                    Vector3 axis = Camera.main.WorldToScreenPoint(Z.transform.position);
                    if (origin.x > axis.x) direction *= -1;
                }
                break;
            }
        }
        if (result && !target)
            OnBegin?.Invoke();
        return result;
    }

    void Update()
    {
        // OnEnd fires only if a target is still set. The camera-mode Rotate branch has already
        // raised OnEnd and cleared the target.
        if (Input.GetMouseButtonUp(0) && isMouseDragging)
        {
            if (target) OnEnd?.Invoke();
            isMouseDragging = false;
            target = null;
        }

        // Runs before click detection, so a newly clicked handle starts moving on the next frame.
        Drag();

        // Control the Gizmos Size
        if (Input.GetKeyDown(IncreaseTransformGizmos))
            transform.localScale += IncreaseFactor * Vector3.one;


        if (Input.GetKeyDown(DecreaseTransformGizmos))
        {
            // Shrinks only while x exceeds the step, so the scale never reaches zero. For example,
            // 0.15 goes to 0.05 and then stops.
            if (transform.localScale.x > IncreaseFactor)
                transform.localScale -= IncreaseFactor * Vector3.one;
        }


        // Clicks over UI are ignored, but drags and resize keys above are still processed.
        if (ToolTipHelper.Instance.MouseOverUI) return;

        // OnClick
        if (Input.GetMouseButtonDown(0) && !isMouseDragging)
        {
            target = ReturnClickedObject();
            if (target != null)
            {
                isMouseDragging = true;
                screenPosition = Camera.main.WorldToScreenPoint(transform.position);
                offset = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPosition.z));
                startPosition = transform.position;
                startMousePosition = Input.mousePosition;
                orientationStartRotation = transform.eulerAngles.y;
                if (data.ObjectToRotate) objectStartRotation = data.ObjectToRotate.transform.eulerAngles;
            }
        }

    }
    void Drag()
    {
        if (target && isMouseDragging)
        {
            // Horizontal mouse travel since the click divided by 4, used as degrees. Moving 40 px
            // left gives +10.
            float axis = (startMousePosition.x - Input.mousePosition.x) / 4;

            #region Rotation
            //rotation
            if (target.name.StartsWith("Rotate"))
            {
                // Rotate handles turn only the handle's yaw, and only while it is kept level.
                if (!setRotation) transform.rotation = Quaternion.Euler(0, orientationStartRotation + (axis), 0);
                // In camera mode the first horizontal movement switches to FREE, raises OnEnd and
                // drops the target. That drag does no further rotation.
                if (rotation_1_state.currentState == global::RotationState.State.CAMERA && startMousePosition.x != Input.mousePosition.x)
                {
                    RotationState(global::RotationState.State.FREE);
                    OnEnd?.Invoke();
                    target = null;
                }
            }
            // yaw
            else if (target.name.StartsWith("Yaw"))
            {
                if (data.ObjectToRotate)
                {
                    // Yaw adds axis to the object's starting y angle.
                    Quaternion rotate = Quaternion.Euler(objectStartRotation.x, objectStartRotation.y + axis, objectStartRotation.z);
                    OnRotate?.Invoke(rotate.eulerAngles);
                    if (data.UpdateObjectToDrag) data.ObjectToRotate.transform.rotation = rotate;
                    Vector3 rot = axis * Vector3.up;
                    OnSelfRotate?.Invoke(rot);
                }
            }
            // pitch
            else if (target.name.StartsWith("Pitch"))
            {
                if (data.ObjectToRotate)
                {
                    Quaternion rotate = Quaternion.Euler(objectStartRotation.x + axis, objectStartRotation.y, objectStartRotation.z);
                    OnRotate?.Invoke(rotate.eulerAngles);
                    if (data.UpdateObjectToDrag) data.ObjectToRotate.transform.rotation = rotate;
                    // The reported offset is (-axis,0,0), opposite in sign to the +axis applied to
                    // x.
                    Vector3 rot = axis * Vector3.left;
                    OnSelfRotate?.Invoke(rot);
                }
            }
            // roll
            else if (target.name.StartsWith("Roll"))
            {
                if (data.ObjectToRotate)
                {
                    Quaternion rotate = Quaternion.Euler(objectStartRotation.x, objectStartRotation.y, objectStartRotation.z + axis);
                    OnRotate?.Invoke(rotate.eulerAngles);
                    if (data.UpdateObjectToDrag) data.ObjectToRotate.transform.rotation = rotate;
                    // Roll adds axis to z and reports (0,0,axis).
                    Vector3 rot = axis * Vector3.forward;
                    OnSelfRotate?.Invoke(rot);
                }
            }
            #endregion

            #region Scale
            else if (target.name.StartsWith("Scale"))
            {
                Vector3 scale = Vector3.zero;

                // control scale sensitivity
                float axis_y = (Input.mousePosition.y - startMousePosition.y) / (Screen.height * ScaleFactor);
                // Ratio of the handle's scale magnitude to the object's, used to weight overall
                // scaling.
                float axis_scale_ratio = transform.localScale.magnitude / data.ObjectToDrag.transform.localScale.magnitude;

                // change scale factor if overall controller
                if (target.name.Contains("Overall"))
                {
                    // The multiplier is clamped to at least Epsilon so the scale never reaches
                    // zero or flips sign. With a ratio of 2 and 0.05, both handle and object are
                    // multiplied by 1.1.
                    axis_y = Mathf.Max(Mathf.Epsilon, 1 + axis_scale_ratio * axis_y);
                    transform.localScale = axis_y * transform.localScale;
                }
                // change scale if on a single axis
                else
                {
                    // The name is checked for X, then Y, then Z. axis_y is added as an absolute
                    // offset to that axis only, and the handle itself is not scaled.
                    if (target.name.Contains("X")) scale.x = axis_y;
                    else if (target.name.Contains("Y")) scale.y = axis_y;
                    else if (target.name.Contains("Z")) scale.z = axis_y;
                }

                // scale the local tranform
                if (data.ObjectToScale)
                {
                    Vector3 ret;
                    if (target.name.Contains("Overall"))
                        ret = axis_y * data.ObjectToScale.transform.localScale;
                    else ret = data.ObjectToScale.transform.localScale + scale;
                    OnScale?.Invoke(ret);
                    if (data.UpdateObjectToDrag) data.ObjectToScale.transform.localScale = ret;
                }

                // update start_mouse_y
                startMousePosition.y = Input.mousePosition.y;
            }
            #endregion

            #region Move
            else
            {
                // The cursor, projected at the handle's click depth minus the click offset, gives
                // a world displacement. The Y arrow uses its vertical part. Other arrows project
                // it onto the camera's horizontal right vector (cos yaw, 0, -sin yaw). With a
                // camera yaw of 0, a move of 2 world units in x gives zet 2, and the handle moves
                // 2 along direction from its start.
                if (data.CanDrag)
                {
                    Vector3 cursorPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPosition.z);
                    Vector3 cursorPosition = Camera.main.ScreenToWorldPoint(cursorPoint) - offset;
                    float zet;

                    if (target == Axis_Y) zet = cursorPosition.y;
                    else zet = ((cursorPosition.x * Mathf.Cos(Camera.main.transform.eulerAngles.y * Mathf.Deg2Rad)) - (cursorPosition.z * Mathf.Sin(Camera.main.transform.eulerAngles.y * Mathf.Deg2Rad)));

                    transform.position = startPosition + (zet * direction);

                    if (data.ObjectToDrag)
                    {
                        OnDrag?.Invoke(transform.position);
                        if (data.UpdateObjectToDrag) data.ObjectToDrag.transform.position = transform.position;
                    }
                }
            }
            #endregion
        }

    }
}
