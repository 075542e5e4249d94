/*
 * Detects a double click on this object's collider: two mouse presses within 0.35 seconds raise
 * OnEdit, passing this component.
 */
using System;
using UnityEngine;

public class BezierPointInteraction : MonoBehaviour
{
  private readonly float clickDelta = 0.35f;

  private bool click;
  private float clickTime;

  public event Action<BezierPointInteraction> OnEdit;

  private void OnMouseDown()
  {
    if (click && (Time.time <= clickTime + clickDelta))
    {
      OnEdit?.Invoke(this);
      click = false;
    }
    else
    {
      click = true;
      clickTime = Time.time;
    }
  }
}
