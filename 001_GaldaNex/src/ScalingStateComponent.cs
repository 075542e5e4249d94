/*
 * Turns a double click on a scale handle (two presses within 0.35 seconds) into a mode switch on
 * the nearest ScalingState above it, found even when inactive.
 */
using UnityEngine;

public class ScalingStateComponent : MonoBehaviour
{
  private ScalingState parentScale;

  private readonly float clickDelta = 0.35f;

  private bool click;
  private float clickTime;

  // Start is called before the first frame update
  private void Start()
  {
    parentScale = GetComponentInParent<ScalingState>(true);
  }

  private void OnMouseDown()
  {
    if (click && (Time.time <= clickTime + clickDelta))
    {
      parentScale.SwitchState();
      click = false;
    }
    else
    {
      click = true;
      clickTime = Time.time;
    }
  }
}
