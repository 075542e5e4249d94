using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

/// <summary>
/// Tabs of a window: each button is paired with the container it reveals, and only the container
/// of the open tab is shown. The first tab is open at start.
/// </summary>
public class TabController : IDisposable
{
    private readonly List<(Button button, VisualElement container)> tabs = new List<(Button, VisualElement)>();
    private bool containersHidden;

    /// <summary>
    /// Index of the tab opened last, by click or by <see cref="OpenTab(int)"/>.
    /// </summary>
    public int LastTabTrigged { get; private set; }

    /// <summary>
    /// True while the tab buttons are hidden with <see cref="HideTabButtons"/>.
    /// </summary>
    public bool TabButtonsHide { get; private set; }

    /// <summary>
    /// Raised with the name of the tab button after a click has opened its tab.
    /// </summary>
    public event Action<string> OnTabClicked;

    public TabController(params (Button button, VisualElement container)[] tabs)
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            int index = i;
            this.tabs.Add(tabs[i]);
            tabs[i].button.RegisterCallback<ClickEvent>(evt =>
            {
                OpenTab(index);
                OnTabClicked?.Invoke(this.tabs[index].button.name);
            });
        }

        if (this.tabs.Count > 0)
        {
            OpenTab(0);
        }
    }

    public void OpenTab(int index)
    {
        if (index < 0 || index >= tabs.Count)
        {
            return;
        }

        LastTabTrigged = index;
        for (int i = 0; i < tabs.Count; i++)
        {
            bool open = i == index;
            // A hidden set of containers stays hidden; the open tab shows again with ShowTabContainers.
            tabs[i].container.style.display = open && !containersHidden ? DisplayStyle.Flex : DisplayStyle.None;
            if (open)
            {
                tabs[i].button.AddToClassList("tab-selected");
            }
            else
            {
                tabs[i].button.RemoveFromClassList("tab-selected");
            }
        }
    }

    public void EnableTab(int index)
    {
        if (index >= 0 && index < tabs.Count)
        {
            tabs[index].button.SetEnabled(true);
        }
    }

    /// <summary>
    /// The button can no longer be clicked; the tab can still be opened from code.
    /// </summary>
    public void DisableTab(int index)
    {
        if (index >= 0 && index < tabs.Count)
        {
            tabs[index].button.SetEnabled(false);
        }
    }

    public void HideTabContainers()
    {
        containersHidden = true;
        foreach (var tab in tabs)
        {
            tab.container.style.display = DisplayStyle.None;
        }
    }

    public void ShowTabContainers()
    {
        containersHidden = false;
        OpenTab(LastTabTrigged);
    }

    public void HideTabButtons()
    {
        TabButtonsHide = true;
        foreach (var tab in tabs)
        {
            tab.button.style.display = DisplayStyle.None;
        }
    }

    public void ShowTabButtons()
    {
        TabButtonsHide = false;
        foreach (var tab in tabs)
        {
            tab.button.style.display = DisplayStyle.Flex;
        }
    }

    /// <summary>
    /// Drops the subscribers of <see cref="OnTabClicked"/>; the tabs keep working.
    /// </summary>
    public void Dispose()
    {
        OnTabClicked = null;
    }
}
