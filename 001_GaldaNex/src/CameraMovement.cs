/*
 * Moves a transform with the mouse, runs timed tweens, and swaps the main camera's background.
 * Each Update, once Engine.HasStarted is true, MouseInteraction acts only when the cursor is over
 * the main camera's viewport. The right button rotates, the middle button pans, and the scroll
 * wheel zooms. A button press sets a mode flag and JustClicked, which blocks input for about two
 * frames. MoveTo runs at most one tween coroutine at a time, advancing by fixedDeltaTime each
 * physics step through the chosen easing curve. SetBackground records the camera's clear settings
 * so ResetBackground can write them back.
 */
using System;
using System.Collections;
using UnityEngine;

public class CameraMovement : MonoBehaviour
{
    public enum MovementInterpolation { 
        Linear,
        Sinerp,
        Coserp,
        Exponential,
        Smoothstep,
        Smootherstep
    }

    /// <summary>
    /// Clear settings written back by ResetBackground; taken in Start and again on every
    /// SetBackground call.
    /// </summary>
    CameraClearFlags clearFlags = CameraClearFlags.Skybox;
    Color backgroundColor = Color.black;

    public Vector2 RotateSpeed = new Vector2(1, 1);
    public Vector2 PanSpeed = new Vector2(0.5f, 0.5f);
    public float ZoomSpeed =    1f;

    bool Panning =              false;
    bool Rotating =             false;
    bool JustClicked =          false;

    public Vector2 mouseDeltaPosition =          Vector2.zero;
    public Vector2 StartInteraction =           Vector2.zero;

    /// <summary>
    /// Handle of the running tween; MoveTo and StopMove stop it before starting a new one or
    /// halting.
    /// </summary>
    Coroutine ItemMovement;

    /// <summary>
    /// Set false when a tween starts and true only by StopMove.
    /// </summary>
    public bool MovementStopped { get; protected set; }
    public float MovementTimeLeft { get; protected set; }
    /// <summary>
    /// Eased progress applied on the latest tween step, normally 0 to 1.
    /// </summary>
    public float Interpolant { get; protected set; }

    private void Start()
    {
        clearFlags = Camera.main.clearFlags;
        backgroundColor = Camera.main.backgroundColor;
    }

    public void MouseInteraction()
    {
        // Other cameras under the cursor are found but ignored, so only the main camera's viewport
        // reacts to the mouse.
        if (GetCameraMouse() == Camera.main)
        {
            MouseInteraction(transform,1);
        }        
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        // Clears axes and button states on focus change, so stale deltas or held buttons are not
        // applied.
        Input.ResetInputAxes();        
    }

    private void Update()
    {
        if (!Engine.HasStarted)
            return;

        MouseInteraction();
    }


    Camera GetCameraMouse()
    {
        // The cursor is converted with the main camera and that same viewport point is tested
        // against every camera's rect.
        Vector3 p = Camera.main.ScreenToViewportPoint(Input.mousePosition);
        if (Camera.main.rect.Contains(p))
            return Camera.main;

        for (int i = 0; i < Camera.allCameras.Length; i++)
        {
            var c = Camera.allCameras[i];
            if (c.rect.Contains(p))
                return c;
        }
        return null;
    }

    IEnumerator WaitForMouseInteraction()
    {
        yield return null;
        yield return null;
        // Reached two frames after the press; until then MouseInteraction returns at once.
        JustClicked = false;
    }

    public void MoveTo(Vector3 pos, Vector3 rot, float timeToMove, MovementInterpolation interpolation)
    {
        if (ItemMovement != null)
            StopCoroutine(ItemMovement);
        ItemMovement = StartCoroutine(InternalMoveTo(transform, pos, rot, timeToMove, interpolation));
    }

    public void MoveTo(Transform origin, Vector3 pos, Vector3 rot, float timeToMove, MovementInterpolation interpolation)
    {
        if (ItemMovement != null)
            StopCoroutine(ItemMovement);
        ItemMovement = StartCoroutine(InternalMoveTo(origin, pos, rot, timeToMove, interpolation));
    }


    public void StopMove()
    {
        if(ItemMovement != null)
            StopCoroutine(ItemMovement);

        // The transform stays wherever the last tween step left it.
        MovementTimeLeft = 0;
        MovementStopped = true;
    }

    IEnumerator InternalMoveTo(Transform origin, Vector3 pos, Vector3 rot, float timeToMove, MovementInterpolation interpolation)
    {
        MovementStopped = false;

       // Zero or negative durations snap straight to the target, which also avoids dividing by
       // zero below.
       if (timeToMove <= 0)
        {            
            origin.SetPositionAndRotation(pos, Quaternion.Euler(rot));
            MovementTimeLeft = 0;
            yield break;
        }

        

        Vector3 startPos = origin.position;
        Vector3 endPos = pos;

        Quaternion startRot = origin.rotation;
        Quaternion endRot = Quaternion.Euler(rot);
        float t = 0;

        MovementTimeLeft = timeToMove;
        while (t < 1)
        {
            // With timeToMove 1 and fixedDeltaTime 0.02, the loop runs 50 steps; t may overshoot 1
            // on the last step.
            t += Time.fixedDeltaTime / timeToMove;
            MovementTimeLeft = timeToMove * (1 - t);

            switch (interpolation)
            {
                case MovementInterpolation.Linear:

                    Interpolant = t;
                    break;

                case MovementInterpolation.Sinerp:
                    // Eases out: at t 0.5 the interpolant is about 0.707.
                    Interpolant = Mathf.Sin(t * Mathf.PI * 0.5f);
                    break;

                case MovementInterpolation.Coserp:
                    // Eases in: at t 0.5 the interpolant is about 0.293.
                    Interpolant = 1 - Mathf.Cos(t * Mathf.PI * 0.5f);
                    break;

                case MovementInterpolation.Exponential:

                    Interpolant = t * t;
                    break;

                case MovementInterpolation.Smoothstep:
                    // At t 0.25 this gives 0.15625, and 0.5 at the midpoint.
                    Interpolant = t * t * (3 - 2*t);
                    break;

                case MovementInterpolation.Smootherstep:
                    // 6t⁵−15t⁴+10t³; at t 0.25 this is about 0.104.
                    Interpolant = t * t * t * (t * (6.0f * t - 15.0f) + 10.0f);
                    break;
            }

            // Lerp and Slerp clamp their factor to 0..1, so an overshooting t lands exactly on the
            // target.
            origin.SetPositionAndRotation(Vector3.Lerp(startPos, endPos, Interpolant), Quaternion.Slerp(startRot, endRot, Interpolant));
            yield return new WaitForFixedUpdate();
        }
        MovementTimeLeft = 0;

        yield break;
    }

    void MouseInteraction(Transform t, int direction)
    {
        if (JustClicked)
            return;

        mouseDeltaPosition = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));

        // Rotation wins when both modes are active, because pan is only checked in the else
        // branch.
        if (Rotating && Input.GetMouseButton(1))
        {
            RotateUpdate(t, mouseDeltaPosition, direction);
        }
        else if (Panning && Input.GetMouseButton(2))
        {
            PanUpdate(t, mouseDeltaPosition, direction);
        }

        float s = Input.GetAxis("Mouse ScrollWheel");
        // Scroll is scaled by 10, so a 0.1 wheel step zooms by 1 unit times ZoomSpeed.
        if (s != 0)
            ZoomUpdate(t, new Vector2(0, s*10), direction);
        
        // Button events are checked after movement, so the press frame only arms the mode and
        // applies no drag.
        if (Input.GetMouseButtonDown(1))
        {
            JustClicked = true;
            Rotating = true;
            StartCoroutine(WaitForMouseInteraction());
        }
        else if (Input.GetMouseButtonDown(2))
        {
            JustClicked = true;
            Panning = true;
            StartCoroutine(WaitForMouseInteraction());
        }
        else if (Input.GetMouseButtonUp(1))
        {
            Rotating = false;
        }
        else if (Input.GetMouseButtonUp(2))
        {
            Panning = false;            
        }
    }

    void ZoomUpdate(Transform t, Vector2 delta, int direction)
    {
        // Keyboard axes add to the zoom but are only read here, so they have effect only while the
        // wheel is turning.
        float x = Input.GetAxisRaw("Horizontal");
        float z = Input.GetAxisRaw("Vertical");

        z += delta.y;

        // An orthographic main camera zooms by shrinking orthographicSize, and the horizontal axis
        // is ignored.
        if (t == Camera.main.transform && Camera.main.orthographic)
        {
            Camera.main.orthographicSize -= z;
            return;
        }

        // Movement follows this component's own axes rather than t's, which differs when t is
        // another transform.
        t.position += direction * z * ZoomSpeed * base.transform.forward;
        t.position += direction * x * ZoomSpeed * base.transform.right;
    }

    void PanUpdate(Transform t, Vector2 delta, int direction)
    {
        // Subtracting moves t opposite to the mouse delta along this object's up and right.
        t.position -= delta.y * direction * PanSpeed.y * base.transform.up;
        t.position -= delta.x * direction * PanSpeed.x * base.transform.right;
    }

    void RotateUpdate(Transform t, Vector2 delta, int direction)
    {
        Vector3 eulers = t.eulerAngles;

        eulers.y += delta.x * RotateSpeed.y * direction;
        eulers.x -= delta.y * RotateSpeed.x * direction;
        
        // Keeps each angle inside −360 to 360 before limits are checked.
        eulers.x %= 360f;
        eulers.y %= 360f;
        eulers.z %= 360f;

        // Unity reports pitch in 0..360, so 89–90 is near straight down and 270–271 near straight
        // up; the clamps keep a rotation from crossing vertical.
        if (t.eulerAngles.x >= 89f && t.eulerAngles.x <= 90)
            eulers.x = Mathf.Min(eulers.x, 89.99f);

        if (t.eulerAngles.x >= 270f && t.eulerAngles.x <= 271)
            eulers.x = Mathf.Max(eulers.x, 270.01f);

        t.rotation = Quaternion.Euler(eulers);
    }

    public void SetBackground(Color color)
    {
        // Saves whatever settings are current at this call, overwriting those taken in Start.
        clearFlags = Camera.main.clearFlags;
        backgroundColor = Camera.main.backgroundColor;

        Camera.main.clearFlags = CameraClearFlags.Color;
        Camera.main.backgroundColor = color;
    }

    public void ResetBackground ()
    {
        Camera.main.clearFlags = clearFlags;
        Camera.main.backgroundColor = backgroundColor;
    }
}
