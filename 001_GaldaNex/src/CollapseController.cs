/*
 * Collapses a UI Toolkit window to its top bar and restores it, toggled by the collapse button or
 * a double click on the top section. Start looks up the elements and records the window's original
 * min-height and height. Collapse hides the body, makes the background transparent, swaps the
 * button's open and close classes, and resizes both window elements to the bar or back to the
 * saved size. OnCollapseButton listeners get true at the start of every Collapse and false
 * whenever the body's geometry changes while it is shown.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class CollapseController : MonoBehaviour
{
    private VisualElement _window;
    private Button _collapseButton;
    private VisualElement _bodyWindow;
    private VisualElement _baseWindow;
    private VisualElement _bar;

    public event Action<bool> OnCollapseButton;

    /// <summary>
    /// Same grey with zero alpha; CollapsedAndDisabled compares against this exact value.
    /// </summary>
    private Color _backgroundWindowInvisible = new Color(41f / 255f, 41f / 255f, 41f / 255f, 0f);
    private Color _backgroundWindowVisible = new Color(41f / 255f, 41f / 255f, 41f / 255f, 1f);

    /// <summary>
    /// Flipped on each toggle, where true collapses; direct calls to Collapse leave it unchanged.
    /// </summary>
    private bool IsCollapseButtonOpen;
    /// <summary>
    /// Tracks the double-click handler so EnableCollapseButton adds or removes it at most once.
    /// </summary>
    private bool doubleClickRegistered = false;

    private StyleLength oldMin;
    private StyleLength oldHeight;

    private VisualElement topSectionTitle;

    public bool CollapsedAndDisabled => _window.style.backgroundColor == _backgroundWindowInvisible && !_collapseButton.enabledSelf;

    void Start()
    {
        var _uiDocument = GetComponent<UIDocument>().rootVisualElement;
        _window = _uiDocument.Q<VisualElement>("Window");
        _collapseButton = _uiDocument.Q<Button>("CollapseButton");
        _bodyWindow = _uiDocument.Q<VisualElement>("BodyWindow");
        _bar = _uiDocument.Q<VisualElement>("TopSection");
        _baseWindow = _uiDocument.Q<VisualElement>("UXML_BaseWindow");

        // Trovo la top section del window per registrare il doppio click che permetterà di collassarlo
        topSectionTitle = _uiDocument.Q<VisualElement>("TopSection");
        // Registro eventCallBack per il doppio click
        topSectionTitle.RegisterCallback<ClickEvent>(OnTopSectionDoubleClick);
        doubleClickRegistered = true;

        _bodyWindow.RegisterCallback<GeometryChangedEvent>((evt) =>
        {
            if (_bodyWindow.style.display == DisplayStyle.Flex)
            {
                OnCollapseButton?.Invoke(false);
            }
        });

        _collapseButton.clicked += OnCollapseButtonClicked;

        oldMin = _window.style.minHeight;
        oldHeight = _window.style.height;
    }

    private void OnCollapseButtonClicked()
    {
        IsCollapseButtonOpen = !IsCollapseButtonOpen;
        Collapse(IsCollapseButtonOpen);
    }

    private void OnTopSectionDoubleClick(ClickEvent evt)
    {
        // clickCount grows for rapid successive clicks, so only the second and later clicks of a
        // sequence toggle.
        if (evt.clickCount > 1)
            OnCollapseButtonClicked();
    }
    
    public void ShowCollapseButton(bool mode)
    {
        _collapseButton.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public void EnableCollapseButton(bool mode)
    {
        _collapseButton.SetEnabled(mode);
        if (mode)
        {
            if (!doubleClickRegistered)
            {
                topSectionTitle.RegisterCallback<ClickEvent>(OnTopSectionDoubleClick);
                doubleClickRegistered = true;
            }
        }
        else
        {
            if (doubleClickRegistered)
            {
                topSectionTitle.UnregisterCallback<ClickEvent>(OnTopSectionDoubleClick);
                doubleClickRegistered = false;
            }
        }
    }

    public void Collapse(bool collapse = true)
    {
        OnCollapseButton?.Invoke(true);
        _window.style.backgroundColor = collapse ? _backgroundWindowInvisible : _backgroundWindowVisible;
        _bodyWindow.style.display = collapse ? DisplayStyle.None : DisplayStyle.Flex;
        _collapseButton.RemoveFromClassList(collapse ? "CollapseButton_Open" : "CollapseButton_Close");
        _collapseButton.AddToClassList(collapse ? "CollapseButton_Close" : "CollapseButton_Open");

        // Saved only when collapsing, so expanding restores the height from just before the last
        // collapse.
        oldHeight = collapse ? _window.style.height : oldHeight;
        // Without clearing it, the original minimum could keep the window taller than the bar.
        _window.style.minHeight = collapse ? StyleKeyword.None : oldMin;
        // Reads the bar's resolved layout, which is only meaningful once layout has run.
        _window.style.height = collapse ? _bar.layout.height : oldHeight;
        _baseWindow.style.height = collapse ? _bar.layout.height : _window.style.height;
        _baseWindow.style.width = collapse ? _bar.layout.width : _window.style.width;
    }

    void OnDestroy()
    {
        _collapseButton.clicked -= OnCollapseButtonClicked;
    }
}
