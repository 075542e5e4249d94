/*
 * Tracks an on/off selection for a UI Toolkit button and reflects it by swapping two USS classes.
 * A click flips the state and reports it through OnClick. SetStatus sets the state without raising
 * OnClick. If clickable is false, no click callback is registered, so SetStatus is the only way to
 * change the state.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ButtonWithStatusController
{
    private readonly Button button;
    private readonly string disableUssTag;
    private readonly string activeUssTag;

    public Action<bool> OnClick;
    public bool IsSelected { get; private set; }

    public ButtonWithStatusController(Button button, string disableUssTag, string activeUssTag, bool clickable = true)
    {
        this.button = button;
        this.disableUssTag = disableUssTag;
        this.activeUssTag = activeUssTag;

        if (clickable) {
            this.button.RegisterCallback<ClickEvent>(evt =>
            {
                ChangeStatus();
            });
        }
    }

    public void SetStatus(bool status)
    {
        IsSelected = status;
        ChangeTag(IsSelected);
    }

    private void ChangeStatus()
    {
        IsSelected = !IsSelected;
        ChangeTag(IsSelected);
        
        OnClick?.Invoke(IsSelected);
    }

    /// <summary>
    /// Removes the class for the opposite state and then adds the class for the current one. For
    /// example, true removes disableUssTag and adds activeUssTag, so only one of the two is present
    /// at a time.
    /// </summary>
    private void ChangeTag(bool condition)
    {
        button.RemoveFromClassList(condition ? disableUssTag : activeUssTag);
        button.AddToClassList(condition ? activeUssTag : disableUssTag);
    }
}
