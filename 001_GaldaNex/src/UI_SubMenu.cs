/*
 * Builds a dropdown panel of rows from SubMenuElement data and forwards row hover, click and check
 * events with added context. Rows report their rendered width. The panel widens to the largest
 * reported width and broadcasts it through OnChangeWidth, so every row matches the widest one. A
 * single nested child submenu can be attached, and positioning places the panel either at a menu
 * element or beside a row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UI_SubMenu : VisualElement
{
    VisualElement SubMenuContainer;
    List<UI_SubMenuRow> SubMenuRows;

    UI_SubMenu SubMenuChild;
    /// <summary>
    /// Largest width applied so far. A row's width is applied only when it exceeds this value.
    /// </summary>
    float nextWidth;

    #region Events
    public event Action<float> OnChangeWidth;
    public event Action<UI_SubMenu, VisualElement, string, bool> OnMouseOnSubMenuExtendible;
    public event Action OnLeaveMouse;
    public event Action OnEnterMouse;
    public event Action<string> OnSubMenuRowClicked;
    public event Action<bool, string, string> OnSubMenuRowCheckClicked;
    #endregion

    public UI_SubMenu()
    {
        SubMenuContainer = new VisualElement();

        hierarchy.Add(SubMenuContainer);

        AddToClassList("UI_SubMenuRow");
        SubMenuContainer.name = "SubMenuContainer";
        SubMenuContainer.AddToClassList("SubMenuContainer");
        SubMenuContainer.RegisterCallback<MouseEnterEvent>(evt => { OnEnterMouse?.Invoke(); });
        SubMenuContainer.RegisterCallback<MouseLeaveEvent>(evt => { OnLeaveMouse?.Invoke(); });
    }

    /// <summary>
    /// Creates a fresh row list on each call. Rows are added to the container, and the panel's
    /// handlers are attached to each one.
    /// </summary>
    public void AddButtonsToSubMenu(List<SubMenuElement> elements)
    {
        SubMenuRows = new List<UI_SubMenuRow>();
        foreach (var element in elements)
        {
            UI_SubMenuRow SubMenu = new UI_SubMenuRow();
            SubMenu.SetSubMenuRow(this, element.Voice, element.Path, element.IsDisabled, element.EventOnClick, element.IsCheckable, element.HasSubMenu, element.IsChecked);
            SubMenuContainer.Add(SubMenu);
            SubMenu.OnSubMenuRowGetSize += (float newWidth) =>
            {
                // Growth only happens while the panel already has a nonzero width style, and only
                // for a width larger than any seen before. For example, reports of 120, 180 and
                // 150 apply 120 and then 180; 150 is ignored.
                if (this.style.width != 0 && newWidth > nextWidth) {
                    this.style.width = newWidth;
                    nextWidth = newWidth;
                    OnChangeWidth?.Invoke(newWidth);
                }
            };
            SubMenu.OnMouseOnSubMenuExtendible += (row, id, hassubmenu) =>
            {
                OnMouseOnSubMenuExtendible?.Invoke(this, row, id, hassubmenu);
            };
            SubMenu.OnSubMenuRowClicked += (id) =>
            {
                OnSubMenuRowClicked?.Invoke(id);
            };
            SubMenu.OnSubMenuRowCheckClicked += (isChecked, id) =>
            {
                // Appends the panel's own name, so listeners can tell which submenu the checked
                // row belongs to.
                OnSubMenuRowCheckClicked?.Invoke(isChecked, id, this.name);
            };
            SubMenuRows.Add(SubMenu);
        }
    }

    /// <summary>
    /// Detaches any current child and clears this panel's row list before attaching the new child.
    /// Passing null only detaches.
    /// </summary>
    public void SetSubMenuChild(UI_SubMenu subMenuChild)
    {
        if (SubMenuChild != null) {
            this.Remove(SubMenuChild);
            SubMenuRows.Clear();
            SubMenuChild = null;
        }

        if (subMenuChild != null) {
            SubMenuChild = subMenuChild;
            this.Add(SubMenuChild);
        }
    }

    /// <summary>
    /// From the menu bar, the panel goes to the near element's world position. Otherwise it sits to
    /// the right of the near element and is shifted up by that element's height. For example, near
    /// x 50, width 200 and height 300 with row top 40 give position (250, -260).
    /// </summary>
    public void SetSubMenuPosition(VisualElement nearVisualElement, VisualElement row, bool isFromMenu = false)
    {
        if (isFromMenu) {
            var pos = nearVisualElement.worldTransform.GetPosition();
            this.transform.position = new Vector3(pos.x, pos.y, pos.z);
            return;
        }

        float width = nearVisualElement.resolvedStyle.width;
        float x_pos = nearVisualElement.transform.position.x + width;
        float y_pos = row.resolvedStyle.top + (-nearVisualElement.resolvedStyle.height);

        this.transform.position = new Vector3(x_pos, y_pos, 0);
    }

    [UnityEngine.Scripting.Preserve]
    public new class UxmlFactory : UxmlFactory<UI_SubMenu, UxmlTraits> { }

    [UnityEngine.Scripting.Preserve]
    public new class UxmlTraits : VisualElement.UxmlTraits
    { }
}
