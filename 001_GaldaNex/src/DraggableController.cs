using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Makes the window of this object's UIDocument draggable by its top section. Added by
/// WindowController when its draggable flag is set.
/// </summary>
public class DraggableController : MonoBehaviour
{
    private DraggableWindow_UIComponent draggable;
    private VisualElement topSection;

    /// <summary>
    /// Raised when the window is pressed or a drag starts.
    /// </summary>
    public event Action OnBringOnTop;

    /// <summary>
    /// Height of the part that drags the window, which UIManager keeps on screen.
    /// </summary>
    public float DraggableZone => topSection.resolvedStyle.height;

    private void Awake()
    {
        UIDocument document = GetComponent<UIDocument>();
        VisualElement root = document.rootVisualElement;

        // Same fallbacks as the close and resize controllers: the named base window, else the
        // first child of the first element; the whole window drags when there is no top section.
        VisualElement window = root.Q<VisualElement>("UXML_BaseWindow");
        window ??= root.Q<VisualElement>().Children().FirstOrDefault();
        topSection = root.Q<VisualElement>("TopSection") ?? window;

        draggable = new DraggableWindow_UIComponent(topSection, window, document);
        draggable.OnBringOnTop += () => OnBringOnTop?.Invoke();
    }

    private void OnDestroy()
    {
        draggable?.Dispose();
    }
}
