/*
 * Defines one submenu row: a checkbox mark, a label and an arrow shown when the row opens a nested
 * submenu. SetSubMenuRow configures the row from its parent and data, and it subscribes to the
 * parent's width broadcasts. Clicking toggles a checkable row, or invokes the row's UnityEvent
 * when the row is a plain leaf. Rows that open a submenu do nothing on click and only report
 * hover. Disabled rows have both hover and click callbacks removed.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class UI_SubMenuRow : VisualElement
{
    VisualElement SubMenuButtonsContainer;
    VisualElement CheckBox;
    public Label SubMenuLabel { get; private set; }
    VisualElement ExtendSubMenuContainer;
    VisualElement ExtendSubMenu;

    string id;
    string voice;
    string path;
    
    public bool IsChecked { get; private set; }
    bool hasSubMenu; 
    bool hasCheckbok;
    bool isDisabled;
    
    UI_SubMenu Father;

    public UnityEvent<Constants.SubElement> EventOnClick { get; private set; }
    public UnityEvent<bool> CheckableEventOnClick { get; private set; }

    #region Events
    public event Action<VisualElement, string, bool> OnMouseOnSubMenuExtendible;
    public event Action<float> OnSubMenuRowGetSize;
    public event Action<string> OnSubMenuRowClicked;
    public event Action<bool, string> OnSubMenuRowCheckClicked;
    #endregion

    public UI_SubMenuRow()
    {
        SubMenuButtonsContainer = new VisualElement();
        CheckBox = new VisualElement();
        SubMenuLabel = new Label();
        ExtendSubMenuContainer = new VisualElement();
        ExtendSubMenu = new VisualElement();

        Add(SubMenuButtonsContainer);
        SubMenuButtonsContainer.Add(CheckBox);
        SubMenuButtonsContainer.Add(SubMenuLabel);
        SubMenuButtonsContainer.Add(ExtendSubMenuContainer);
        ExtendSubMenuContainer.Add(ExtendSubMenu);

        SubMenuButtonsContainer.AddToClassList("SubMenuButtonsContainer");
        CheckBox.AddToClassList("CheckBox");
        SubMenuLabel.AddToClassList("SubMenuLabel");
        ExtendSubMenuContainer.AddToClassList("ExtendSubMenuContainer");
        ExtendSubMenu.AddToClassList("ExtendSubMenu");
        SubMenuButtonsContainer.RegisterCallback<MouseEnterEvent>(MouseEnter);
        SubMenuButtonsContainer.RegisterCallback<ClickEvent>(Click);
        // Reports each layout change's width to the parent, which may widen the panel and
        // broadcast the new width back.
        SubMenuButtonsContainer.RegisterCallback<GeometryChangedEvent>(evt => { OnSubMenuRowGetSize?.Invoke(evt.newRect.width); });
    }

    public void SetSubMenuRow(UI_SubMenu father, string voice, string path,bool isDisabled, UnityEvent<Constants.SubElement> eventOnClick,bool hasCheckbox = false, bool isSubMenuExtendable = false, bool isChecked = false)
    {
        this.path = path;
        this.voice = voice;
        SubMenuLabel.text = voice;
        // Text longer than 80 characters shows "... " and then the last 80 characters. For
        // example, a 100-character voice keeps characters 20 through 99.
        if (SubMenuLabel.text.Length > 80) {
            SubMenuLabel.text = "... " + voice[^80..];
        }
        // The id joins path and voice with a slash. For example, path "Assets/Models" and voice
        // "Tree" give "Assets/Models/Tree".
        string label = $"{path}{'/'}{voice}";
        this.name = "UI_SubMenuRow-" + label;
        SubMenuButtonsContainer.name = "SubMenuButtonsContainer-" + label;
        id = label;
        this.isDisabled = isDisabled;
        this.hasCheckbok = hasCheckbox;
        IsChecked = isChecked;
        Father = father;
        Father.OnChangeWidth += SetSizeSubMenuRow;
        EventOnClick = eventOnClick;

        if (isDisabled) {
            SubMenuButtonsContainer.UnregisterCallback<MouseEnterEvent>(MouseEnter);
            SubMenuButtonsContainer.UnregisterCallback<ClickEvent>(Click);
            SubMenuLabel.style.color = Color.gray;
        }

        // The mark's visibility follows the initial checked state, not whether the row is
        // checkable.
        if (!isChecked) {
            CheckBox.style.visibility = Visibility.Hidden;
        }

        if (!isSubMenuExtendable) {
            ExtendSubMenu.style.visibility = Visibility.Hidden;
            return;
        }
        hasSubMenu = true;
    }

    /// <summary>
    /// Widens the row only, never narrows it, so all rows reach the width of the widest row the
    /// parent has accepted.
    /// </summary>
    void SetSizeSubMenuRow(float newWidth) {
        if (newWidth > SubMenuButtonsContainer.resolvedStyle.width) {
            SubMenuButtonsContainer.style.width = newWidth;
        }
    }

    private void MouseEnter(MouseEnterEvent evt)
    {
        OnMouseOnSubMenuExtendible?.Invoke(this, id, hasSubMenu);
        // Stopping propagation keeps this hover from also reaching handlers on ancestor elements.
        evt.StopPropagation();
    }

    private void Click(ClickEvent evt)
    {
        // A checkable row only toggles and reports its checked state. It does not invoke
        // EventOnClick and does not close the menu.
        if (hasCheckbok) {
            IsChecked = !IsChecked;
            CheckBox.style.visibility = (IsChecked ? Visibility.Visible : Visibility.Hidden);
            OnSubMenuRowCheckClicked?.Invoke(IsChecked, id);
            return;
        }

        // A leaf row passes its voice as id together with its path, then asks MenuBarController to
        // remove the submenu.
        if (!hasSubMenu) {
            EventOnClick?.Invoke(new Constants.SubElement { id = voice, path = path, isCheckable = hasCheckbok, isChecked = IsChecked, hasSubMenu = hasSubMenu});
            MenuBarController.Instance.RemoveSubMenu();
        }
    }

    [UnityEngine.Scripting.Preserve]
    public new class UxmlFactory : UxmlFactory<UI_SubMenuRow, UxmlTraits> { }

    [UnityEngine.Scripting.Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits
    { }
}
