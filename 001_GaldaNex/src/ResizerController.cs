/*
 * Makes the window in this GameObject's UIDocument resizable by its handle. Awake builds a
 * ResizibleWindow_UIComponent from three named elements, and SetResizibleWindow then sets which
 * axes it resizes on, so it has to be called after Awake.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using static Constants;

public class ResizerController : MonoBehaviour
{
    //COMPONENTE RESIZE
    private VisualElement handler;
    private VisualElement window;
    private VisualElement Basewindow;
    ResizibleWindow_UIComponent resize;

    private void Awake()
    {
        VisualElement rootVisualElement = GetComponent<UIDocument>().rootVisualElement;

        handler = rootVisualElement.Q<VisualElement>("ResizeHandle");
        window = rootVisualElement.Q<VisualElement>("Window");
        Basewindow = rootVisualElement.Q<VisualElement>("UXML_BaseWindow");
        // When no element is named UXML_BaseWindow, the first child of an unnamed
        // Q<VisualElement>() match is used instead; FirstOrDefault leaves it null if there are no
        // children.
        if (Basewindow == null)
            Basewindow = rootVisualElement.Q<VisualElement>().Children().FirstOrDefault();
        resize = new ResizibleWindow_UIComponent(handler, window, Basewindow);
    }

    public void SetResizibleWindow(WindowType windowType)
    {
        // NORMAL and TIMELINE both allow resizing on both axes, (1, 1). COLOR only logs an error
        // and leaves the axis unset, and any other value does nothing.
        switch (windowType)
        {
            case WindowType.NORMAL:
                resize.SetVectorAxis(new Vector2(1, 1));
                break;
            case WindowType.TIMELINE:
                resize.SetVectorAxis(new Vector2(1, 1));
                break;
            case WindowType.COLOR:
                Debug.LogError("La finestra color non può avere una classe di tipo ResizibleWindow_UIComponent.");
                break;
            default:
                break;
        }
    }
}
