/*
 * Builds a menu bar as a custom UI Toolkit element. The constructor assembles a fixed hierarchy: a
 * hide toggle, then a bar holding a button row, a blank space and a collapse toggle. The two
 * toggles flip hidden and collapsed state through Hide and Collapse, and each swaps a pair of USS
 * classes. Buttons are created from element lists and indexed by ID, and their click and hover
 * events are forwarded as the bar's own events. AddStatusLabel must be called before
 * SetStatusLabel, ShowStatusLabel or Collapse can show text; otherwise those methods log an error.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using UnityEngine.Events;

public class UI_MenuBar : VisualElement
{
    VisualElement MenuBarContainer;

    VisualElement HideBarContainer;
    VisualElement HideBtn;
    VisualElement Bar;
    VisualElement ButtonsContainer;
    VisualElement BlankSpace;
    VisualElement CollapseBtn;
    Label StatusLabel;
    /// <summary>
    /// The {0} slot receives the value passed to SetStatusLabel, after its backslashes become
    /// forward slashes.
    /// </summary>
    const string StatusLabelTemplate = "Editing Environment -> {0}";

    bool isBarHidden = false;
    bool isBarCollapsed = false;

    /// <summary>
    /// Buttons keyed by ID. Because TryAdd is used, a later button with a duplicate ID stays on
    /// screen but is not stored here.
    /// </summary>
    public Dictionary<string, UI_MenuBarButton> MenuBarButtons { get; private set;}

    #region Events
    public event Action<string, VisualElement> OnMenuButtonClicked;
    public event Action<string, VisualElement> OnMenuButtonEntered;
    public event Action OnDeselect;
    #endregion

    public UI_MenuBar()
    {
        MenuBarContainer = new VisualElement();
        HideBarContainer = new VisualElement();
        HideBtn = new VisualElement();
        Bar = new VisualElement();
        ButtonsContainer = new VisualElement();
        BlankSpace = new VisualElement();
        CollapseBtn = new VisualElement();

        // MenuBarContainer goes into hierarchy directly, so it is the element's own child.
        // Everything else nests under it, and the hide toggle sits outside Bar so it stays visible
        // after Bar is hidden.
        hierarchy.Add(MenuBarContainer);
        MenuBarContainer.Add(HideBarContainer);
        HideBarContainer.Add(HideBtn);
        MenuBarContainer.Add(Bar);
        Bar.Add(ButtonsContainer);
        Bar.Add(BlankSpace);
        Bar.Add(CollapseBtn);
        
        MenuBarContainer.AddToClassList("MenuBarContainer");
        HideBarContainer.AddToClassList("HideBarContainer");
        HideBtn.AddToClassList("HideOffBtn");
        Bar.AddToClassList("Bar");
        ButtonsContainer.AddToClassList("ButtonsContainer");
        CollapseBtn.AddToClassList("CollapseBtn-Uncollapsed");
        BlankSpace.AddToClassList("BlankSpace");

        name = "UI_MenuBar";
        MenuBarContainer.name = "MenuBarContainer";
        HideBarContainer.name ="HideBarContainer";
        HideBtn.name = "HideBtn";
        Bar.name = "Bar";
        ButtonsContainer.name = "ButtonsContainer";
        BlankSpace.name = "BlankSpace";
        CollapseBtn.name = "CollapseBtn";

        HideBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            Hide(!isBarHidden);
        });

        CollapseBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            Collapse(!isBarCollapsed);
        });

        MenuBarButtons = new Dictionary<string, UI_MenuBarButton>();
    }

    /// <summary>
    /// Collapsing sets flexGrow to 0 so the bar shrinks to its content, and it hides the status
    /// label. Uncollapsing sets flexGrow to 1 and shows the label again. Without a status label,
    /// the style changes still apply, but an error is logged.
    /// </summary>
    public void Collapse(bool collapse)
    {
        CollapseBtn.RemoveFromClassList(collapse ? "CollapseBtn-Uncollapsed" : "CollapseBtn-Collapsed");
        CollapseBtn.AddToClassList(collapse ? "CollapseBtn-Collapsed" : "CollapseBtn-Uncollapsed");
        
        Bar.style.flexGrow = (collapse ? 0 : 1);
        isBarCollapsed = collapse;

        ShowStatusLabel(!collapse);
    }

    /// <summary>
    /// Hides only Bar, not HideBarContainer, so HideBtn remains clickable to bring the bar back.
    /// </summary>
    public void Hide(bool hide)
    {
        HideBtn.RemoveFromClassList(hide ? "HideOffBtn" : "HideOnBtn");
        HideBtn.AddToClassList(hide ? "HideOnBtn" : "HideOffBtn");
        
        Bar.style.display = (hide ? DisplayStyle.None : DisplayStyle.Flex);        
        isBarHidden = hide;
    }

    public void HideCollapseButtons()
    {
        CollapseBtn.style.display = DisplayStyle.None;
        HideBarContainer.style.display = DisplayStyle.None;
    }

    public void ShowCollapseButtons()
    {
        CollapseBtn.style.display = DisplayStyle.Flex;
        HideBarContainer.style.display = DisplayStyle.Flex;
    }

    public void AddStatusLabel()
    {
        StatusLabel = new Label();
        StatusLabel.AddToClassList("CustomStatusLabel");
        BlankSpace.Add(StatusLabel);

        // Starts the label empty, through the empty-string branch of SetStatusLabel.
        SetStatusLabel("");
    }

    public void SetStatusLabel(string value)
    {
        if (StatusLabel == null) {
            UnityEngine.Debug.LogError("Nessuna status label inizializzata");
            return;
        }

        if (string.IsNullOrEmpty(value)) {
            StatusLabel.text = "";
            return;
        }

        // For example, "Scenes\Main" becomes "Editing Environment -> Scenes/Main".
        StatusLabel.text = string.Format(StatusLabelTemplate, value.Replace('\\', '/'));
    }

    public void ShowStatusLabel(bool mode)
    {
        if (StatusLabel == null) {
            UnityEngine.Debug.LogError("Nessuna status label inizializzata");
            return;
        }

        StatusLabel.style.display = (mode ? DisplayStyle.Flex : DisplayStyle.None);
    }

    /// <summary>
    /// Replaces the visible buttons with one button per element, in list order, using each
    /// element's id and isDisabled.
    /// </summary>
    public void AddNewButtonsToBar(List<Constants.Element> buttonNames)
    {
        if (ButtonsContainer.childCount > 0) {
            ButtonsContainer.Clear();
        }

        foreach (var buttonName in buttonNames) {
            AddNewButtonToBar(buttonName.id, buttonName.isDisabled);
        }
    }

    public void AddNewButtonToBar(string buttonName, bool isDisabled)
    {
        var button = CreateMenuButton(buttonName, isDisabled);
        ButtonsContainer.Add(button);
        MenuBarButtons.TryAdd(button.ID, button);
    }

    private UI_MenuBarButton CreateMenuButton(string buttonName, bool isDisabled)
    {
        var MenuBarButton = new UI_MenuBarButton();
        MenuBarButton.SetMenuBarButton(buttonName, isDisabled);
        // Relays button events through the bar's own events, so listeners subscribe once on the
        // bar rather than on each button.
        MenuBarButton.OnMenuBarButtonClicked += (idName, button) =>
        {
            OnMenuButtonClicked?.Invoke(idName, button);
        };
        MenuBarButton.OnMenuBarButtonEntered += (idName, button) =>
        {
            OnMenuButtonEntered?.Invoke(idName, button);
        };

        return MenuBarButton;
    }

    [UnityEngine.Scripting.Preserve]
    public new class UxmlFactory : UxmlFactory<UI_MenuBar, UxmlTraits> {}

    [UnityEngine.Scripting.Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits { }
}
