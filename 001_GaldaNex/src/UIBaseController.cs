using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Base of every window controller: a component beside the window's UIDocument and
/// WindowController, registered by UIManager under <see cref="Name"/>. <typeparamref name="T"/> is
/// the data that UIManager.ShowAndInitializeWindow hands to <see cref="Initialize(T)"/>.
/// </summary>
public abstract class UIBaseController<T> : MonoBehaviour, IController
{
    public abstract string Name { get; }
    public abstract UIDocument Document { get; }
    public abstract WindowController WindowController { get; }

    /// <summary>
    /// The area of the document that counts as the window: pressing it brings the window on top.
    /// A subclass may set it before calling base.Start; otherwise it is the window of the
    /// WindowController. A document without either (the dark background) is never raised this way,
    /// so a press on it cannot cover the dialog above it.
    /// </summary>
    protected VisualElement mouseOverSpace;

    /// <summary>
    /// True while the window is not shown.
    /// </summary>
    public bool IsWindowHide => !IsOpen();

    /// <summary>
    /// Fills the window with the data before it is shown.
    /// </summary>
    public abstract void Initialize(T data);

    /// <summary>
    /// Subclasses look their elements up first and then call this.
    /// </summary>
    protected void Start()
    {
        if (mouseOverSpace == null && WindowController)
        {
            mouseOverSpace = WindowController.EntireWindow;
        }

        // Only open windows are reordered by UIManager, so pressing a hidden area does nothing.
        mouseOverSpace?.RegisterCallback<PointerDownEvent>(OnPointerDownOnWindow);
    }

    void OnPointerDownOnWindow(PointerDownEvent evt)
    {
        UIManager.BringOnTop<IController>(this);
    }

    /// <summary>
    /// Drops what the window holds of the last data; subclasses clear their events and call this.
    /// </summary>
    public virtual void Dispose()
    {
    }

    /// <summary>
    /// True while one of the window's infinite sliders is running; windows with sliders override it.
    /// </summary>
    protected virtual bool InfiniteSlider()
    {
        return false;
    }

    /// <summary>
    /// Shows the window. A document without a WindowController (the toolbar, the dark background)
    /// is no window: the base does nothing for it, it never counts as open, and so closing every
    /// window leaves it alone; such controllers show and hide their document themselves.
    /// </summary>
    protected virtual void Show()
    {
        if (WindowController)
        {
            WindowController.Show();
        }
    }

    protected virtual void Hide()
    {
        if (WindowController)
        {
            WindowController.Hide();
        }
    }

    public bool IsOpen()
    {
        if (WindowController)
        {
            return WindowController.IsOpen();
        }

        return false;
    }

    public void SetSort(int level)
    {
        Document.sortingOrder = level;
    }

    void IController.Show() => Show();

    void IController.Hide() => Hide();

    bool IController.InfiniteSlider() => InfiniteSlider();
}
