using System;
using UnityEngine.UIElements;

/// <summary>
/// A window that moves by dragging one of its elements, as <see cref="DraggableWindow_UIComponent"/>.
/// </summary>
public interface IDraggableWindow_UIComponent
{
    /// <summary>
    /// The element that drags the window.
    /// </summary>
    VisualElement _clickableElement { get; }
    VisualElement _window { get; }

    /// <summary>
    /// Raised when the window is pressed, so it can be brought on top.
    /// </summary>
    event Action OnBringOnTop;
}
