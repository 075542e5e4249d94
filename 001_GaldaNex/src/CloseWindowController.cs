/*
 * Shows and hides a window element inside the UIDocument on the same GameObject. It raises an
 * event on each real change of visibility. Awake finds the window and the close button, wires the
 * button, and hides the window. Show and hide are guarded by IsWindowHide, so repeated calls
 * neither restyle the window nor raise events again.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Linq;


public class CloseWindowController : MonoBehaviour
{
    VisualElement _window;
    Button _closeButton;

    public bool IsWindowHide { get; protected set; }

    public event Action OnHideWindow;
    public event Action OnShowWindow;
    public event Action OnCloseButton;

    void Awake()
    {
        var uiDocument = GetComponent<UIDocument>();
        var root = uiDocument.rootVisualElement;

        _window = root.Q<VisualElement>("UXML_BaseWindow");

        // If no element is named UXML_BaseWindow, this uses the first child of the element that
        // root.Q() returns.
        _window ??= root.Q().Children().FirstOrDefault();
        
        _closeButton = root.Q<Button>("CloseButton");
        
        // The close button toggles visibility rather than only hiding, and then raises
        // OnCloseButton after the new state is applied.
        _closeButton.clicked += () =>
        {
            WindowDisplay();
            OnCloseButton?.Invoke();
        };

        
        // IsWindowHide starts false, so this first call passes the guard, hides the window and
        // raises OnHideWindow during Awake.
        HideWindow();
    }

    public void WindowDisplay()
    {
        if (IsWindowHide) {
            ShowWindow();
            return;
        }

        HideWindow();
    }

    public void HideWindow()
    {
        if (IsWindowHide) return;
        
        _window.style.display = DisplayStyle.None;
        IsWindowHide = true;
        
        OnHideWindow?.Invoke();
    }

    public void ShowWindow()
    {
        if (!IsWindowHide) return;
        
        _window.style.display = DisplayStyle.Flex;
        IsWindowHide = false;
        
        OnShowWindow?.Invoke();
    }

    public void ShowCloseButton(bool mode)
    {
        _closeButton.style.display = (mode ? DisplayStyle.Flex : DisplayStyle.None);
    }

    void OnDestroy()
    {
        _closeButton.clicked -= WindowDisplay;
    }
}
