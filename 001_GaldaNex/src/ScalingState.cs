/*
 * Holds a gizmo's scaling mode and shows either the three per-axis handles (PARTIAL) or the single
 * overall handle (OVERALL). Requests to switch go through the parent TransformGizmos rather than
 * changing the state here.
 */
using UnityEngine;

public class ScalingState : MonoBehaviour
{
  public enum State
  {
    OVERALL,
    PARTIAL
  }

  public State currentState { get; protected set; } = State.OVERALL;
  public bool Uniform { get; protected set; } = true;

  private TransformGizmos transformGizmos;
  private GameObject X;
  private GameObject Y;
  private GameObject Z;
  private GameObject Overall;

  // Start is called before the first frame update
  private void Start()
  {
    transformGizmos = transform.parent.GetComponent<TransformGizmos>();

    // The child names must match exactly; if one is missing, Find returns null and reading
    // gameObject throws.
    X = transform.Find("Scale_X").gameObject;
    Y = transform.Find("Scale_Y").gameObject;
    Z = transform.Find("Scale_Z").gameObject;

    Overall = transform.Find("Scale_Overall").gameObject;

    SetState(State.OVERALL);
  }

  public void SetState(State state)
  {
    currentState = state;
    X.SetActive(state == State.PARTIAL);
    Y.SetActive(state == State.PARTIAL);
    Z.SetActive(state == State.PARTIAL);
    Overall.SetActive(state == State.OVERALL);
  }

  public void SwitchState()
  {
    // Asks for the opposite of the current mode; the handles' visibility changes only when
    // SetState runs.
    transformGizmos.ScalingState(currentState == State.PARTIAL ? State.OVERALL : State.PARTIAL);
  }
}
