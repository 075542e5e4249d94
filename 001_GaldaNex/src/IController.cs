using UnityEngine.UIElements;

/// <summary>
/// A window that UIManager registers, shows, hides and sorts. Implemented by
/// <see cref="UIBaseController{T}"/>, whose Show, Hide and InfiniteSlider stay protected for the
/// subclasses and are reached by UIManager through this interface.
/// </summary>
public interface IController
{
    /// <summary>
    /// Unique key of the window in UIManager.
    /// </summary>
    string Name { get; }
    UIDocument Document { get; }
    /// <summary>
    /// May be null for a document without a base window; UIManager then skips positioning.
    /// </summary>
    WindowController WindowController { get; }

    bool IsOpen();
    void Show();
    void Hide();
    /// <summary>
    /// Sort level of the window's panel: higher levels are drawn above lower ones.
    /// </summary>
    void SetSort(int level);
    /// <summary>
    /// True while one of the window's infinite sliders is running.
    /// </summary>
    bool InfiniteSlider();
}
