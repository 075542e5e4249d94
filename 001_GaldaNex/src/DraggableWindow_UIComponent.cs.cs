using System;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Moves a window by dragging one element inside it and keeps it within the reference resolution.
/// </summary>
public class DraggableWindow_UIComponent : IDraggableWindow_UIComponent, IDisposable
{
    private UIDocument _document;
    public VisualElement _clickableElement { get; private set; }
    public VisualElement _window { get; private set; }
    private float _factorScreenSizeRatio;
    private Vector2 _screenSize => new Vector2(_document.panelSettings.referenceResolution.x, _document.panelSettings.referenceResolution.y);

    /// <summary>
    /// Converts screen pixels to panel units, e.g. a 1920 reference on a 960 pixel wide screen
    /// gives 2.
    /// </summary>
    private float _screenSizeRatio => _screenSize.x / Screen.width;

    private bool _clickableElementIsPressed;

    public event Action OnBringOnTop;

    /// <summary>
    /// This class is used to make a window draggable<br />
    /// This class is generally embedded in a UI component class
    /// </summary>
    /// <param name="document">The bundle of all elements</param>
    /// <param name="clickableElement">The visual element that will be able to drag the entire window</param>
    public DraggableWindow_UIComponent(VisualElement clickableElement, VisualElement window, UIDocument document)
    {
        _clickableElement = clickableElement;
        _window = window;
        _document = document;
        _clickableElement.RegisterCallback<PointerDownEvent>(OnMouseDownOnDraggableElement);
        _clickableElement.RegisterCallback<PointerUpEvent>(OnMouseUpOnDraggableElement);
        _clickableElement.RegisterCallback<PointerMoveEvent>(OnMouseMoveOnDraggableElement);
        _window.RegisterCallback<PointerDownEvent>((evt) => OnBringOnTop?.Invoke());
    }

    #region Ui Toolkit Engine That should always stay here 

    #region On Mouse Down
    //On Mouse Down is when the program detect a mouse click and trigger a certain function
    Vector3 m_Start;
    public void OnMouseDownOnDraggableElement(PointerDownEvent evt)
    {
        // A second press while a drag is already running is swallowed so the start point is not
        // reset.
        if (_clickableElementIsPressed)
        {
            evt.StopImmediatePropagation();
            return;
        }

        //we add a new void to the OnMouseLeaveEvent
        UIManager.RegisterMouseLeaveEvent(ReleaseMouse);

        OnBringOnTop?.Invoke();

        _clickableElementIsPressed = true;
        _clickableElement.CaptureMouse();

        // The grab offset inside the handle; each move adds the change from this point to the
        // window position.
        m_Start = evt.localPosition;

        evt.StopPropagation();
    }

    #endregion
    #region On Mouse Up
    //On Mouse is where the program detect if the mouse stop clicking on an element
    public void OnMouseUpOnDraggableElement(PointerUpEvent evt)
    {
        // The up event is ignored only when there is no press and no capture, so either state
        // alone still ends the drag.
        if (!_clickableElementIsPressed && !_clickableElement.HasMouseCapture())
        {
            evt.StopImmediatePropagation();
            return;
        }

        ReleaseMouse();
    }

    #endregion
    #region On Mouse Move
    //On Mouse Move is where the program is waiting for an event of moving the mouse position, this is only valid if the OnMouseDown event has been triggered
    public void OnMouseMoveOnDraggableElement(PointerMoveEvent evt)
    {
        if (_clickableElementIsPressed && _clickableElement.HasMouseCapture())
        {
            Vector2 translation = _window.transform.position;
            Vector2 diff = evt.localPosition - m_Start;
            // Screen width times the ratio, which gives the reference width back in panel units.
            _factorScreenSizeRatio = _screenSize.x * _screenSizeRatio;

            float ratioHeight = (Screen.height / _screenSize.x);
            //Description of the next variable:
            // 32                                   -> The height of the resilizer on the bottom ("Untouchable Resizer Height")
            // + 4                                  -> The height of the space discovered by the plugin, this space is followed the mouse cursor position ("Space Height")
            float resizerHeight = 36 * ratioHeight;//-> The resizer height + space in pixels

            Vector2 newPos = translation + diff;

            // Where the window's right edge would land, scaled the same way so it compares against
            // the reference width.
            float checkContainerWidthIsOusiteTheScreenSize = (newPos.x + _window.layout.xMax) * _screenSizeRatio;

            float minimalYPositionOfTheWindow = 0;//This value is related to the CustomEditorWindow script. This is the minimum the window can go up (negative value is inside this window and positive is outside)

            #region Clamp The Window Position
            //Those if statememnt checks if the window is hidding behind the border screen
            if (newPos.x < 0)
            {

                newPos.x = 0;
            }
            if (checkContainerWidthIsOusiteTheScreenSize > _factorScreenSizeRatio)
            {
                newPos.x = _screenSize.x - _window.layout.xMax;
            }
            if (newPos.y < minimalYPositionOfTheWindow)
            {
                newPos.y = minimalYPositionOfTheWindow;
            }
            // While the cursor is over the bottom resizer strip the height does not change, so
            // dragging cannot push the window under the resizer.
            if (Input.mousePosition.y <= resizerHeight)
            {
                newPos.y = translation.y;
            }
            #endregion
            //Finaly, apply the new position of the window
            _window.transform.position = newPos;

            evt.StopPropagation();
        }
        else
        {
            evt.StopImmediatePropagation();
        }

    }
    #endregion
    #endregion

    #region Events
    /// <summary>
    /// Centres only on the first layout, when the old rect is still at the origin; later geometry
    /// changes leave the position alone.
    /// </summary>
    public void CenterTheWindow(GeometryChangedEvent evt)
    {
        if (evt.oldRect.center.x == 0 && evt.oldRect.center.y == 0)
        {
            float GoToThisX = ((Screen.width * _screenSizeRatio) / 2) - ((_window.layout.center.x));
            float GoToThisY = ((Screen.height * _screenSizeRatio) / 2) - ((_window.layout.center.y));
            _window.transform.position = new Vector3(GoToThisX, GoToThisY);
        }
    }
    #endregion

    /// <summary>
    /// Clears the flag and the capture together and removes the leave hook so it cannot fire twice.
    /// </summary>
    private void ReleaseMouse()
    {
        _clickableElementIsPressed = false;
        _clickableElement.ReleaseMouse();
        UIManager.UnRegisterMouseLeaveEvent(ReleaseMouse);
    }

    /// <summary>
    /// Only the pointer callbacks on the handle are removed; the bring-on-top lambda on the window
    /// stays registered.
    /// </summary>
    public void Dispose()
    {
        _clickableElement.UnregisterCallback<PointerDownEvent>(OnMouseDownOnDraggableElement);
        _clickableElement.UnregisterCallback<PointerUpEvent>(OnMouseUpOnDraggableElement);
        _clickableElement.UnregisterCallback<PointerMoveEvent>(OnMouseMoveOnDraggableElement);
        UIManager.UnRegisterMouseLeaveEvent(ReleaseMouse);
    }
}
