/*
 * Lets a UI Selectable be moved in the scene by pointer input and detects double clicks on it. The
 * two-argument pointer-down and pointer-up overloads keep the touches list and call
 * UpdateInitialState, which snapshots the start position, scale, rotation, zoom value and camera
 * direction. OnDrag, OnZoom and OnDragAndZoom move the transform relative to those snapshots.
 * OnDrag pans in the camera's screen plane, and OnZoom moves along the line to the camera, held
 * between zoom.Near and zoom.Far. Separately, mouse down over a book object hides two settings
 * panels until mouse up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[Serializable]
public class IVE_Item : Selectable
{
    // Start is called before the first frame update
    protected new void Start()
    {
        // With the transition set to None, the Selectable shows no tint, sprite swap or animation
        // when its selection state changes.
        base.Start();
        // Limit transition to: None
        transition = Transition.None;
    }
    /// <summary>
    /// Exposes the protected currentSelectionState as its enum integer.
    /// </summary>
    public int GetSelectionState()
    {
        return (int) currentSelectionState;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        // Dropping the pointer here means a pointer that leaves the item no longer drives OnDrag.
        if (touches.Contains(eventData))
            touches.Remove(eventData);
        base.OnPointerExit(eventData);
    }

    public void OnPointerDown(PointerEventData eventData, float zoomValue)
    {
        // Only the first down of a given pointer snapshots the baseline, so a repeated down event
        // does not reset a drag in progress.
        if (!touches.Contains(eventData))
        {
            touches.Add(eventData);
            UpdateInitialState(zoomValue);
        }
        OnPointerDown(eventData);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
    }

    public void OnPointerUp(PointerEventData eventData, float zoomValue)
    {
        if (touches.Contains(eventData))
        {
            // UpdateInitialState reads touches[0], so it runs before the removal; if this was the
            // only pointer, reading after removal would index an empty list.
            UpdateInitialState(zoomValue);
            touches.Remove(eventData);
        }

        InstantClearState();
        OnPointerUp(eventData);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
    }

    private void OnMouseDown()
    {

        // Clicks that land on UI are ignored, so they neither hide panels nor count toward a
        // double click.
        if (ToolTipHelper.Instance.MouseOverUI)
        {
            return;
        }

        RaycastHit hits;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hits))
        {
            // The panels are looked up under the event system object only when the ray hits
            // something with an IVE_BookPro in its children; a missing panel is skipped.
            if (hits.transform.GetComponentInChildren<IVE_BookPro>())
            {
                uiPanelSettings = IVE_Main.EventSystem.transform.Find("UiPanelSettings");
                if (uiPanelSettings)
                    uiPanelSettings.gameObject.SetActive(false);

                logoPanelSettings = IVE_Main.EventSystem.transform.Find("LogoPanelSettings");
                if (logoPanelSettings)
                    logoPanelSettings.gameObject.SetActive(false);
            }
        }

        if (!allowDoubleClik)
            return;
    
        // Example: a first click at 2.00 s sets clickTime, and a second at 2.30 s is within 2.00 +
        // 0.35, so DoubleClick is broadcast with Item and the pair is consumed.
        if (click && (Time.time <= clickTime + clickDelta))
        {
            Engine.BroadcastAll("IVE_Item", "DoubleClick", Item);
            click = false;
            return;
        }
        
        click = true;
        clickTime = Time.time;
    }

    private void OnMouseUp()
    {
        // Uses the transforms cached by OnMouseDown, which are only assigned after a click on a
        // book object.
        if (uiPanelSettings)
            uiPanelSettings.gameObject.SetActive(true);

        if (logoPanelSettings)
            logoPanelSettings.gameObject.SetActive(true);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!this.interactable || !eventData.dragging)
            return;
        if (OneTouch)
        {
            // Converts pixel movement to world units at the object's depth, so the object tracks
            // the pointer at any distance.
            float sens = getDragSensitivity();

            // Needs at least one pointer recorded by the two-argument OnPointerDown.
            Vector3 center = touches[0].position;

            Vector3 up = (center[1] - startPanCenter[1]) * sens * Camera.main.transform.up;
            Vector3 right = (center[0] - startPanCenter[0]) * sens * Camera.main.transform.right;

            // Moving the reference point each call makes every drag step apply only the movement
            // since the previous event.
            startPanCenter = center;

            transform.position += up;
            transform.position += right;

            startPanPosition = transform.position;
            return;
        }
        if (MultiTouch)
        {
            //Pan
            Vector3 panCenter = (touches[0].position + touches[1].position) / 2;
            transform.localPosition = startPanPosition + (panCenter - startPanCenter);

            // Scale
            float pinchDistance = (touches[0].position - touches[1].position).magnitude;
            transform.localScale = startScale * Mathf.Abs(pinchDistance / startHandDistance);

            // Rotate
            Vector3 v = touches[1].position - touches[0].position;
            float a = Mathf.Atan2(v.x, v.y) * Mathf.Rad2Deg;
            transform.localRotation = startRotation * Quaternion.Euler(0, 0, startAngle - a);
        }
    }

    public void OnZoom()
    {
        if (!this.interactable)
            return;

        // Example: Value 5, start 3 and Sensitivity 500 give (5 − 3) × 500 / 1000 = 1, moving the
        // object one unit toward the camera, because zoomDirection points from the object to the
        // camera.
        deltaZoom = (zoom.Value - startZoomValue) * zoom.Sensitivity / 1000f;

        Vector3 pos = startPanPosition + zoomDirection * deltaZoom;

        float distance = getPlaneDistance(pos);
        // If the new point is closer than Near to the camera plane, it is placed on the same line
        // at depth Near. d is the distance along the line for that depth. Example: for a 150°
        // angle to forward, f = 60 and Near = 1 give d ≈ 1.155.
        if (distance < zoom.Near)
        {
            // Calculate distance to plane along zoomDirection
            float f = Mathf.Abs(90 - Vector3.Angle(zoomDirection, Camera.main.transform.forward));
            float d = (zoom.Near / Mathf.Sin(f * Mathf.Deg2Rad));

            pos = Camera.main.transform.position - zoomDirection * d;
        }
        else if (distance > zoom.Far)
        {
            float f = Mathf.Abs(90 - Vector3.Angle(zoomDirection, Camera.main.transform.forward));
            float d = (zoom.Far / Mathf.Sin(f * Mathf.Deg2Rad));

            pos = Camera.main.transform.position - zoomDirection * d;
        }
        transform.position = pos;
    }

    public void OnDragAndZoom(PointerEventData eventData)
    {
        OnDrag(eventData);

        // OnDrag has just updated startPanPosition, so the zoom line is recomputed from the
        // dragged position.
        zoomDirection = (Camera.main.transform.position - startPanPosition).normalized;
        OnZoom();

        // Update start position
        startPanCenter = touches[0].position;
        startPanPosition = transform.position;
        startZoomValue = zoom.Value;
    }

    void UpdateInitialState(float zoomValue)
    {
        // One touch uses the pointer position. With two touches, the start values are the
        // midpoint, the distance between them and the angle between them.
        if (OneTouch)
        {
            startPanCenter = touches[0].position;
            startZoomValue = zoomValue;
        }
        else if (MultiTouch)
        {
            startPanCenter = (touches[0].position + touches[1].position) / 2;
            startHandDistance = (touches[0].position - touches[1].position).magnitude;
            Vector3 v = touches[1].position - touches[0].position;
            startAngle = Mathf.Atan2(v.x, v.y) * Mathf.Rad2Deg;
        }
        startPanPosition = transform.position;
        zoomDirection = (Camera.main.transform.position - startPanPosition).normalized;
        startScale = transform.localScale;
        startRotation = transform.localRotation;
    }

    private float getPlaneDistance(Vector3 point)
    {
        frustumPlane.SetNormalAndPosition(Camera.main.transform.forward, Camera.main.transform.position);
        return frustumPlane.GetDistanceToPoint(point);
    }

    private float getDragSensitivity()
    {
        frustumPlane.SetNormalAndPosition(Camera.main.transform.forward, Camera.main.transform.position);
        float distance = getPlaneDistance(transform.position);
        // The width of the visible frustum at that depth, divided by the screen width in pixels.
        // Example: depth 10, field of view 60 and aspect 16/9 at 1920 pixels gives 2 × 10 × 0.577
        // × 1.778 / 1920 ≈ 0.0107 units per pixel.
        float scale = 2f * distance * Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad) * Camera.main.aspect / Screen.width;
        return scale;
    }

    public IVE_Zoom zoom = new IVE_Zoom();

    private bool MultiTouch
    {
        get { return false; }
    }

    private bool OneTouch
    {
        get { return true; }
    }

    private Vector3 zoomDirection;
    private Vector3 startPanCenter;
    private Vector3 startPanPosition;
    private Vector3 startScale;
    private float startZoomValue;
    private float startHandDistance;
    private float startAngle;
    private Quaternion startRotation;
    private Plane frustumPlane;

    /// <summary>
    /// Pointers currently down on this item, in press order; index 0 is the pointer used for
    /// single-touch panning.
    /// </summary>
    private readonly List<PointerEventData> touches = new List<PointerEventData>();

    public bool allowDoubleClik = true;

    public GaldaNex.Item Item;

    private bool click;
    private float clickTime;
    /// <summary>
    /// Maximum gap in seconds between two mouse downs that counts as a double click.
    /// </summary>
    private readonly float clickDelta = 0.35f;

    private Transform uiPanelSettings;
    private Transform logoPanelSettings;

    /// <summary>
    /// Last zoom offset computed by OnZoom, along zoomDirection.
    /// </summary>
    public float deltaZoom;
}
