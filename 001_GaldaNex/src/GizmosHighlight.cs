/*
 * Swaps the renderers of a gizmo object to a highlight material while the mouse hovers over or
 * drags it, then restores their own materials. Start records each renderer with its material.
 * Hovering calls Apply, which does nothing while the pointer is over UI. Leaving without a drag,
 * or releasing the mouse, calls Reset. Pressing and releasing the mouse raise OnBeginDrag and
 * OnEndDrag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class GizmosHighlight : MonoBehaviour {

    private class SwitchMaterial {
        public Renderer renderer;
        public Material originalMaterial;
        public SwitchMaterial(Renderer r) {
            renderer = r;
            originalMaterial = r.material;
        }
        public void Apply(Material m) {
            renderer.material = m;
        }
        public void Reset() {
            renderer.material = originalMaterial;
        }
    }
    private List<SwitchMaterial> switchMaterials = new List<SwitchMaterial>();

    public Material HighlightMaterial;
    public bool CanHighlight = true;

    public event Action OnBeginDrag;
    public event Action OnEndDrag;

    public bool Highlighted { get; protected set; }
    public bool dragging = false;

    public bool Started { get; protected set; }

    // Start is called before the first frame update
    void Start() {
        Renderer renderer = this.gameObject.GetComponent<Renderer>();
        // The object's own renderer takes precedence; child renderers are collected only when this
        // object has none.
        if (renderer) {
          switchMaterials.Add(new SwitchMaterial(renderer));
        }
        else {
          foreach (Transform child in this.gameObject.GetComponentsInChildren<Transform>()) {
            renderer = child.GetComponent<Renderer>();
            if (renderer) {
              switchMaterials.Add(new SwitchMaterial(renderer));
            }
          }
        }
        Started = true;
    }
    public void Reset() {
        Highlighted = false;
        foreach (var sw in switchMaterials) {
          sw.Reset();
        }
        dragging = false;
    }
    public void Apply() {
        if (ToolTipHelper.Instance.MouseOverUI) {
            return;
        }
        Highlighted = true;
        // Highlighted is set even when CanHighlight is false, so hover state is tracked without
        // changing any material.
        if (CanHighlight) {
          foreach (var sw in switchMaterials) {
            sw.Apply(HighlightMaterial);
          }
        }
    }
    void OnMouseEnter() {
        Apply();
    }
    void OnMouseExit() {
        // While dragging, the highlight survives the pointer leaving the object; OnMouseUp clears
        // it instead.
        if (!dragging) {
            Reset();
        }
    }
    void OnMouseOver() {
        Apply();
    }
    void OnMouseDown() {
        if (ToolTipHelper.Instance.MouseOverUI) {
            return;
        }
        dragging = true;
        OnBeginDrag?.Invoke();
    }
    void OnMouseDrag() {
        if (!dragging) {
            return;
        }
        // Unlike Apply, this skips the UI check and ignores CanHighlight, so a drag that began
        // over the object keeps it highlighted.
        Highlighted = true;
        foreach (var sw in switchMaterials) {
          sw.Apply(HighlightMaterial);
        }
    }
    void OnMouseUp() {
        Reset();
        OnEndDrag?.Invoke();
    }
}
