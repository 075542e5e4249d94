using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Resizes a window by dragging its resize handle. The inner window and the base window get the
/// same size, as WindowController.Size sets them, and neither goes below the inner window's
/// minimum size. The axis vector says which sizes follow the pointer: (1, 1) both, (1, 0) only the
/// width, (0, 0) none.
/// </summary>
public class ResizibleWindow_UIComponent
{
    private readonly VisualElement _handler;
    private readonly VisualElement _window;
    private readonly VisualElement _baseWindow;

    private Vector2 _axis = Vector2.zero;
    private bool _isPressed;
    private Vector2 _startPointer;
    private Vector2 _startSize;

    public ResizibleWindow_UIComponent(VisualElement handler, VisualElement window, VisualElement baseWindow)
    {
        _handler = handler;
        _window = window;
        _baseWindow = baseWindow;

        _handler.RegisterCallback<PointerDownEvent>(OnPointerDown);
        _handler.RegisterCallback<PointerMoveEvent>(OnPointerMove);
        _handler.RegisterCallback<PointerUpEvent>(OnPointerUp);
    }

    public void SetVectorAxis(Vector2 axis)
    {
        _axis = axis;
    }

    private void OnPointerDown(PointerDownEvent evt)
    {
        if (_isPressed)
        {
            evt.StopImmediatePropagation();
            return;
        }

        _isPressed = true;
        // The pointer is followed in panel units, so the size changes by what the pointer moved.
        _startPointer = evt.position;
        _startSize = new Vector2(_window.resolvedStyle.width, _window.resolvedStyle.height);
        _handler.CaptureMouse();
        UIManager.RegisterMouseLeaveEvent(Release);
        evt.StopPropagation();
    }

    private void OnPointerMove(PointerMoveEvent evt)
    {
        if (!_isPressed || !_handler.HasMouseCapture())
        {
            return;
        }

        Vector2 pointer = evt.position;
        Vector2 diff = pointer - _startPointer;
        // With axis (1, 1), a drag of (40, -10) from a 570 x 650 window gives 610 x 640.
        float width = Mathf.Max(_startSize.x + diff.x * _axis.x, _window.style.minWidth.value.value);
        float height = Mathf.Max(_startSize.y + diff.y * _axis.y, _window.style.minHeight.value.value);

        if (_axis.x != 0)
        {
            _window.style.width = width;
            _baseWindow.style.width = width;
        }
        if (_axis.y != 0)
        {
            _window.style.height = height;
            _baseWindow.style.height = height;
        }

        evt.StopPropagation();
    }

    private void OnPointerUp(PointerUpEvent evt)
    {
        if (!_isPressed)
        {
            return;
        }

        Release();
        evt.StopPropagation();
    }

    private void Release()
    {
        _isPressed = false;
        _handler.ReleaseMouse();
        UIManager.UnRegisterMouseLeaveEvent(Release);
    }
}
