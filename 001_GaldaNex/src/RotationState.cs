/*
 * Tracks a gizmo's rotation mode (free, object or camera), and on a double click (two presses
 * within 0.35 seconds) asks the parent TransformGizmos to switch it.
 */
using UnityEngine;

public class RotationState : MonoBehaviour
{
  public enum State
  {
    FREE,
    OBJECT,
    CAMERA
  }

  public State currentState { get; protected set; } 
  
  private readonly float clickDelta = 0.35f;

  private bool click;
  private float clickTime;

  private TransformGizmos transformGizmos;

  // Start is called before the first frame update
  private void Start()
  {
    transformGizmos = transform.parent.GetComponent<TransformGizmos>();
    currentState = State.FREE;
  }

  public void SetState(State state)
  {
    currentState = state;
  }

  private void OnMouseDown()
  {
    if (click && (Time.time <= clickTime + clickDelta))
    {
      // Toggles between CAMERA and OBJECT, and from FREE the request is CAMERA; currentState
      // itself changes only when SetState is called.
      transformGizmos.RotationState(currentState == State.CAMERA ? State.OBJECT : State.CAMERA);
      click = false;
    }
    else
    {
      click = true;
      clickTime = Time.time;
    }
  }

}
