/*
 * Shows a tooltip label for the UI Toolkit element under the mouse and records whether the pointer
 * is over UI. Each FixedUpdate picks the element under the cursor, shows or hides the tooltip box
 * and, when the hovered element changes, starts a coroutine that places the box on the cursor side
 * facing the screen centre. The font size follows the UI size setting once initialization has
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;


public class ToolTipHelper : MonoBehaviour
{
    public bool MouseOverUI;

    private UIDocument document;
    private VisualElement root;

    private VisualElement tooltipElement;
    private VisualElement lastVisitedElement;

    private Label label;
    private Vector3 ScreenPosition;

    public VisualElement Element { get; private set; }

    public static ToolTipHelper Instance { get; private set; }

    protected void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // Destroy(this) removes only this duplicate component, not its GameObject.
            Destroy(this);
            return;
        }

        Instance = this;
    }

    private IEnumerator Start()
    {
        document = GetComponent<UIDocument>();
        root = document.rootVisualElement;

        label = root.Q<Label>();
        tooltipElement = root.Q<VisualElement>();

        // MiscellaneousData is read in UpdateFontSize only after IVE_Main reports it is
        // initialized.
        yield return new WaitUntil(() => IVE_Main.Initialized);
        UpdateFontSize();
        UIManager.OnUiSize += UpdateFontSize;
    }

    private void FixedUpdate()
    {
        CurrentToolTip(root.panel);
        tooltipElement.visible = HasTooltip(Element);

        if (tooltipElement.visible)
        {
            label.text = Element.tooltip;

            if (ElementChanged())
            {
                StartCoroutine(UpdateToolTip());
            }
        }
        else
        {
            label.text = "";
        }

        lastVisitedElement = Element;

        // MouseOverUI stays true while UIManager.InfiniteSlider is set, even when the pointer has
        // left the UI.
        MouseOverUI = MouseOverUI || UIManager.InfiniteSlider;
    }

    #region ToolTip Methods

    private void CurrentToolTip(IPanel panel)
    {
        MouseOverUI = false;
        Element = null;
        if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        ScreenPosition = Input.mousePosition;
        // Input.mousePosition counts y from the bottom, but panel coordinates count it from the
        // top. With a height of 1080, a mouse y of 1000 becomes 80.
        ScreenPosition.y = Screen.height - ScreenPosition.y;
        Element = panel.Pick(RuntimePanelUtils.ScreenToPanel(panel, ScreenPosition));
        if (Element != null)
        {
            MouseOverUI = true;
        }
    }

    private bool HasTooltip(VisualElement e)
    {
        return e != null && e.tooltip.Length > 0;
    }

    private bool ElementChanged()
    {
        if (!HasTooltip(lastVisitedElement))
        {
            return true;
        }
        return Element.hierarchy != lastVisitedElement.hierarchy;
    }

    private IEnumerator UpdateToolTip()
    {
        // For the right or bottom half, the box is moved to the origin behind other panels for one
        // frame, so the label's resolved size is laid out before it is read.
        if (ScreenPosition.x > Screen.width / 2 || ScreenPosition.y > Screen.height / 2)
        {
            document.sortingOrder = -100f;
            tooltipElement.style.left = tooltipElement.style.top = 0f;
            yield return null;
            document.sortingOrder = 100f;
        }

        // Size
        float width = label.resolvedStyle.width;
        float height = label.resolvedStyle.height;

        // X
        if (ScreenPosition.x > Screen.width / 2)
        {
            // Right-anchors the box at the cursor. With x = 1500, ratio 1 and width 200, left
            // becomes 1300.
            tooltipElement.style.left = ScreenPosition.x * UIManager.ScreenRatio - width;
        }
        else
        {
            tooltipElement.style.left = ScreenPosition.x * UIManager.ScreenRatio;
        }

        // Y
        if (ScreenPosition.y > Screen.height / 2)
        {
            tooltipElement.style.top = ScreenPosition.y * UIManager.ScreenRatio - height;
        }
        else
        {
            tooltipElement.style.top = ScreenPosition.y * UIManager.ScreenRatio;
        }
    }

    private void UpdateFontSize()
    {
        // With a UI_Size of 3, the font size is 14.
        label.style.fontSize = 11 + IVE_Main.MiscellaneousData.UI_Size;
    }

    #endregion
}
