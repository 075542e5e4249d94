/*
 * Turns pointer input into selection and gestures on scene items. Interaction stores the click
 * state and screen position in the shared PointerEventData, picks an item under the pointer when
 * nothing is held, and hands off to PerformAction. fed.ped.dragging works as the pressed flag: a
 * press with small movement sets it, and a release or a large jump clears it. It also gates both
 * picking and the enter/exit callbacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Zoom settings copied onto the selected item's own zoom before OnDragAndZoom or OnZoom.
/// </summary>
[System.Serializable]
public class IVE_Zoom
{
    public float Value = 0f;
    public float Sensitivity = 3f;
    public float Near = 0.2f;
    public float Far = 10f;
}

[System.Serializable]
public class IVE_EventData
{
    public Tool.Action action;
    public PointerEventData ped = new PointerEventData(null);

    /// <summary>
    /// True while the pointer is held down on an item.
    /// </summary>
    public bool IsBusy()
    {
        return ped.dragging;
    }
}

[System.Serializable]
public class IVE_Interaction
{
    public IVE_Item selectedItem;
    public IVE_Animation selectedAnimation { get; protected set; }

    public Vector2 pointOnScreenPosition = Vector2.zero;

    public float dragSensitivity = 25f;
    public IVE_Zoom zoom = new IVE_Zoom();
    public IVE_EventData fed = new IVE_EventData();

    public bool click;
    public bool dragging;
    public float startSTime;

    public void SetAction(Tool.Action action)
    {
        fed.action = action;
    }

    /// <summary>
    /// Also true while the selected object's animation is playing.
    /// </summary>
    public bool IsBusy()
    {
        bool busy = fed.IsBusy();
        if (selectedAnimation)
            busy = busy || selectedAnimation.Playing;

        return busy;
    }

    /// <summary>
    /// Caches the item and animation components of go; each is null for a null object or one
    /// lacking that component.
    /// </summary>
    public void SetSelected(GameObject go)
    {
        if (go)
        {
            selectedItem = go.GetComponent<IVE_Item>();
            selectedAnimation = go.GetComponent<IVE_Animation>();
        }
        else
        {
            selectedItem = null;
            selectedAnimation = null;
        }
    }


    public void Interaction(bool click)
    {
        Interaction(click, Vector2.zero);
    }
    public void Interaction(bool click, Vector2 screenPosition)
    {
        this.click = click;
        dragging = fed.ped.dragging;
        pointOnScreenPosition = screenPosition;
        // Delta is measured from the previous call's position, so the first call after a jump
        // carries the whole jump.
        fed.ped.delta = pointOnScreenPosition - fed.ped.position;
        fed.ped.position = pointOnScreenPosition;

        // Picking runs only on a click with nothing held or selected. It first looks for a
        // collider whose bounds contain the pointer's world point, with a screen z of zero, and
        // then casts a ray limited to the IVE_Item layer.
        if (!dragging && click && selectedItem == null)
        {
            GameObject tmp = null;

            Vector3 worldPoint = Camera.main.ScreenToWorldPoint(fed.ped.position);

            foreach (var item in IVE_Main.manager.GetCurrentScene().GetAllItems())
            {
                var col = item.go.GetComponent<Collider>();
                if (col)
                {
                    if (col.bounds.Contains(worldPoint))
                    {
                        tmp = item.go;
                        break;
                    }
                }
            }

            if (!tmp)
            {
                // Construct a ray from the current mouse coordinates
                Ray ray = Camera.main.ScreenPointToRay(fed.ped.position);
                int mask = LayerMask.GetMask("IVE_Item");
                RaycastHit hit;

                if (Physics.Raycast(ray, out hit, Mathf.Infinity, mask))
                {
                    tmp = hit.transform.gameObject;
                }
            }

            if (tmp != selectedItem)
                SetSelectedItem(tmp);
        }

        PerformAction(click);
    }

    /// <summary>
    /// Exit and enter events are sent only when no press is in progress.
    /// </summary>
    public void SetSelectedItem(GameObject item)
    {
        if (!fed.ped.dragging && selectedItem != null)
            selectedItem.OnPointerExit(fed.ped);

        SetSelected(item);

        if (!fed.ped.dragging && selectedItem != null)
            selectedItem.OnPointerEnter(fed.ped);
    }

    /// <summary>
    /// A release sends OnPointerUp and clears the selection. While pressed, a foreground animated
    /// item receives the gesture chosen by fed.action. Otherwise a press starts when the squared
    /// delta is below dragSensitivity: with 25, a move of (2,2) gives 8 and starts it, while (3,4)
    /// gives 25 and cancels the press.
    /// </summary>
    public void PerformAction(bool click)
    {
        this.click = click;

        if (selectedItem == null)
        {
            fed.ped.dragging = false;
            return;
        }
        if (click)
        {
            if (selectedAnimation && selectedAnimation.fbStatus == IVE_Animation.ForeBack.Foreground && fed.ped.dragging)
            {
                switch (fed.action)
                {
                    case Tool.Action.Drag: selectedItem.zoom.Sensitivity = zoom.Sensitivity;
                        selectedItem.zoom.Value = zoom.Value;
                        selectedItem.OnDragAndZoom(fed.ped); break;
                    case Tool.Action.Pan: selectedItem.OnDrag(fed.ped); break;
                    case Tool.Action.Zoom: selectedItem.zoom.Sensitivity = zoom.Sensitivity;
                        selectedItem.zoom.Value = zoom.Value;
                        selectedItem.OnZoom(); break;
                }
            }
            else
            {
                if (fed.ped.delta.sqrMagnitude < dragSensitivity && !fed.ped.dragging)
                {
                    fed.ped.dragging = true;
                    selectedItem.OnPointerDown(fed.ped, zoom.Value);
                    // ForeBack toggles the item. A background item is raised only when it is the
                    // carousel's chosen object, which also detaches the carousel; any other
                    // background item loses its animation reference, and a foreground item is sent
                    // back.
                    if (fed.action == Tool.Action.ForeBack && selectedAnimation)
                    {
                        if (selectedAnimation.fbStatus == IVE_Animation.ForeBack.Background)
                        {
                            // Controllo che il centro del carousel sia occupato da selectedItem
                            if (IVE_Gesture.carousel)
                            {
                                var item = IVE_Gesture.carousel.GetChoosenObject();
                                if(item != null && item == selectedItem.gameObject)
                                {
                                    // Alzo selectedItem
                                    selectedAnimation.OnForeground(this);

                                    // Chiudo il carousel (trasformalo da carousel a attachment)
                                    IVE_Gesture.carousel.Detach();
                                }
                                else
                                    // Resetto dell'oggetto cliccato
                                    selectedAnimation = null;
                            }
                        }
                        else
                        {
                            selectedAnimation.OnBackground(selectedItem.Item);
                        }
                    }
                }
                else if (fed.ped.delta.sqrMagnitude >= dragSensitivity)
                    fed.ped.dragging = false;
            }
        }
        else
        {
            fed.ped.dragging = false;
            selectedItem.OnPointerUp(fed.ped, zoom.Value);
            SetSelected(null);
        }
    }
}
