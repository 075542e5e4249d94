/*
 * Sets up a window from the attached UIDocument during Awake. It finds the window elements and,
 * for NORMAL and TIMELINE windows, applies the serialized size, minimum size and title. It then
 * adds the drag, resize, collapse and close controller components that the serialized flags
 * select. Hide, Show and IsOpen go through CloseWindowController when it exists, and otherwise
 * through EntireWindow's display style. Size and Position act on EntireWindow, and StoreRect and
 * RestoreRect save and reapply them together.
 */
using UnityEngine;
using UnityEngine.UIElements;

[RequireComponent(typeof(UIDocument))]
public class WindowController : MonoBehaviour
{
    public string Title => _windowTitle.text;
    public Vector2 Size
    {
        get
        {
            // Width comes from the inner _window and height from EntireWindow.
            return new Vector2(_window.resolvedStyle.width, EntireWindow.resolvedStyle.height);
        }
        set
        {
            // Each axis is raised to MinWindowSize; with the defaults, (200, 800) becomes (300,
            // 800).
            value = new Vector2(Mathf.Max(value.x,MinWindowSize.x),Mathf.Max(value.y,MinWindowSize.y));
            // Both elements get the same size, so the outer window and the inner _window stay
            // matched.
            EntireWindow.style.width = _window.style.width = value.x;
            EntireWindow.style.height = _window.style.height = value.y;
        }
    }

    public Vector2 Position
    {
        get
        {
            // This is the transform translation, which is what dragging moves, not the layout
            // position.
            return EntireWindow.transform.position;
        }
        set
        {
            EntireWindow.transform.position = value;
        }
    }
    public void StoreRect()
    {
        storedRect = new Rect(Position, Size);
    }
    public void RestoreRect()
    {
        // Position is applied before Size, and the Size setter clamps the stored size to the
        // minimum again.
        Position = storedRect.position;
        Size = storedRect.size;
    }

    #region SerializeField
    [SerializeField] private Constants.WindowType windowType;
    [SerializeField] private string WindowTitle = "";
    private Rect storedRect;
    /// <summary>
    /// WindowSize, MinWindowSize and WindowTitle are applied only to NORMAL and TIMELINE windows.
    /// </summary>
    [SerializeField] private Vector2 WindowSize = new Vector2(570, 650);
    [SerializeField] private Vector2 MinWindowSize = new Vector2(300, 300);
    [SerializeField] private bool draggableController;
    [SerializeField] private bool resizerController;
    [SerializeField] private bool collapseButtonController;
    [SerializeField] private bool closeButtonController;
    [SerializeField] private bool StartHidden = true;
    #endregion
    #region Controllers Components
    public DraggableController DraggableController { get; private set; } = null;
    public ResizerController ResizerController { get; private set; } = null;
    public CollapseController CollapseController { get; private set; } = null;
    public CloseWindowController CloseWindowController { get; private set; } = null;
    #endregion
    #region VisualElements
    public VisualElement EntireWindow { get; private set; }
    public VisualElement root { get; private set; }
    public VisualElement _window { get; private set; }
    protected Label _windowTitle;
    #endregion
    private void Awake()
    {
        root = GetComponent<UIDocument>().rootVisualElement;
        _window = root.Q<VisualElement>("Window");
        _windowTitle = root.Q<Label>("WindowTitle");
        if (windowType == Constants.WindowType.NORMAL || windowType == Constants.WindowType.TIMELINE)
        {
            EntireWindow = root.Q<VisualElement>("UXML_BaseWindow");
            _window.style.width = WindowSize.x;
            _window.style.height = WindowSize.y;
            _window.style.minHeight = MinWindowSize.y;
            _window.style.minWidth = MinWindowSize.x;
            EntireWindow.style.width = WindowSize.x;
            EntireWindow.style.height = WindowSize.y;
            _windowTitle.text = WindowTitle;
        }
        else
        {
            // Any other window type uses the UI_ColorSelector element and keeps its UXML size and
            // title.
            EntireWindow = root.Q<VisualElement>("UI_ColorSelector");
        }
        if (draggableController)
        {
            DraggableController = gameObject.AddComponent<DraggableController>();
        }
        if (resizerController)
        {
            ResizerController = gameObject.AddComponent<ResizerController>();
            // The resizer is given the window type so it can treat the two element layouts
            // differently.
            ResizerController.SetResizibleWindow(windowType);
        }
        if (collapseButtonController)
        {
            CollapseController = gameObject.AddComponent<CollapseController>();
        }
        if (closeButtonController)
        {
            CloseWindowController = gameObject.AddComponent<CloseWindowController>();
            if (StartHidden)
            {
                CloseWindowController.HideWindow();
            }
            else
            {
                CloseWindowController.ShowWindow();
            }
        }
        else
        {
            // Without a close controller, visibility is only the display style, which Hide and
            // Show below set again.
            EntireWindow.style.display = StartHidden ? DisplayStyle.None : DisplayStyle.Flex;
        }
        if (StartHidden)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }
    public void Hide()
    {
        // Unity's bool conversion is false when the component is null or destroyed.
        if (CloseWindowController)
        {
            CloseWindowController.HideWindow();
        }
        else
        {
            EntireWindow.style.display = DisplayStyle.None;
        }
    }
    public void Show()
    {
        if (CloseWindowController)
        {
            CloseWindowController.ShowWindow();
        }
        else
        {
            EntireWindow.style.display = DisplayStyle.Flex;
        }
    }
    public bool IsOpen()
    {
        if (CloseWindowController)
        {
            return !CloseWindowController.IsWindowHide;
        }
        else
        {
            // This compares the inline style, so a display set only by a stylesheet is not seen
            // here.
            return EntireWindow.style.display == DisplayStyle.Flex;
        }
    }

    public void SetTitleWindow(string title)
    {
        _windowTitle.text = title;
    }

    public void WindowDisplay()
    {
        // Requires closeButtonController to have been set, since CloseWindowController is
        // otherwise null.
        CloseWindowController.WindowDisplay();
    }

}
