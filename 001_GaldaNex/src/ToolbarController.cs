/*
 * Builds the editor toolbar from a UIDocument. The toolbar starts hidden; on Start it finds the
 * toolbar element and its named buttons, and wires each button's click to the ActionManager
 * singleton. Most handlers first call CloseAll and then either start one action or open one action
 * window by type. Environment save, book save and chroma key skip CloseAll. A collapse button
 * switches the button strip between shown and collapsed, and HideToolbar and ShowToolbar set the
 * same state from code. All three share the hide flag and the two container styles.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ToolbarController : UIBaseController<bool>
{
    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private WindowController windowController;
    Button HideButton;
    /// <summary>
    /// True while the button strip is collapsed. The click handler reads it to pick the branch;
    /// HideToolbar and ShowToolbar set it.
    /// </summary>
    private bool hide = false;

    /// <summary>
    /// Holds every action button. Setting its display to None collapses it, and the toolbar shrinks
    /// to the hide container.
    /// </summary>
    private VisualElement ToolbarButtonsContainer;
    /// <summary>
    /// Gets a 1-pixel right border while the strip is collapsed and none while it is shown, so the
    /// collapsed toolbar still has a visible edge.
    /// </summary>
    private VisualElement ToolbarHideContainer;

    private Button EnvNewBtn;
    private Button EnvOpenBtn;
    private Button EnvSaveBtn;
    private Button SetupSceneBtn;
    private Button SetupViewBtn;
    private Button SetupSceneItemBtn;
    private Button SetupCarouselBtn;
    private Button SetupCarouselItemBtn;
    private Button SetupPerformerBtn;
    private Button BookNewBtn;
    private Button BookOpenBtn;
    private Button BookSaveBtn;
    private Button ChartAddBtn;
    private Button ChartEditBtn;
    private Button ChartCategoriesBtn;
    private Button ChartPointsBtn;
    private Button ToolsTimelineBtn;
    private Button ToolsSplineBtn;
    private Button ToolsChromaKeyBtn;
    private Button OptEnvironmentBtn;
    private Button OptChartBtn;
    public override UIDocument Document { get => document; }
    public override string Name => "Toolbar";
    public override WindowController WindowController => windowController;


    /// <summary>
    /// Reads and writes the inline visibility of the whole document root. The getter compares only
    /// the inline style value, so it reports false until something sets it to Visible, which
    /// includes the hidden state that Awake sets.
    /// </summary>
    public bool Visible
    {
        get => document.rootVisualElement.style.visibility == Visibility.Visible;
        set => document.rootVisualElement.style.visibility = value ? Visibility.Visible : Visibility.Hidden;
    }

    /// <summary>
    /// Hides the toolbar before the first frame. Something must set Visible to true before the user
    /// can see it.
    /// </summary>
    private void Awake()
    {
        document.rootVisualElement.style.visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Every element query uses a name from the UXML. If any name is missing, Q returns null and
    /// the first access on that button throws, and no button after it in Start gets wired.
    /// </summary>
    private void Start()
    {
        VisualElement Toolbar = document.rootVisualElement.Q<VisualElement>("toolbar");

        // This is assigned before base.Start runs, so the base class start logic already sees the
        // toolbar element as the mouse-over area.
        mouseOverSpace = Toolbar;

        base.Start();

        ToolbarButtonsContainer = Toolbar.Q<VisualElement>("toolbar-buttons-container");
       
        ToolbarHideContainer = Toolbar.Q<VisualElement>("toolbar-hide-container");
        HideButton = Toolbar.Q<Button>("hide-btn");
        // Toggles on the current hide flag. Each branch swaps the arrow glyph, flips the flag, and
        // sets the border and strip display to the matching state, the same values that
        // HideToolbar and ShowToolbar apply.
        HideButton.RegisterCallback<ClickEvent>(evt =>
        {
            if (hide)
            {
                HideButton.text = "\uf0d9";
                hide = false;
                ToolbarHideContainer.style.borderRightWidth = 0f;
                ToolbarButtonsContainer.style.display = DisplayStyle.Flex;
            }
            else
            {
                HideButton.text = "\uf0da";
                hide = true;
                ToolbarHideContainer.style.borderRightWidth = 1f;
                ToolbarButtonsContainer.style.display = DisplayStyle.None;
            }
        }

        );

        // This is the pattern for most buttons below: look up by name, set the tooltip, and on
        // click close every open window before starting the action.
        EnvNewBtn = Toolbar.Q<Button>("env-new-btn");
        EnvNewBtn.tooltip = "New Environment";
        EnvNewBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.EnvironmentAction.New();
        }

        );


        EnvOpenBtn = Toolbar.Q<Button>("env-open-btn");
        EnvOpenBtn.tooltip = "Open Environment";
        EnvOpenBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.EnvironmentAction.Open();
        }

        );



        EnvSaveBtn = Toolbar.Q<Button>("env-save-btn");
        EnvSaveBtn.tooltip = "Save Environment";
        // Saving runs as a coroutine owned by this MonoBehaviour. It does not close open windows
        // first, so unsaved edits in them stay available to SaveChanges. If this object is
        // disabled mid-save, Unity stops the coroutine.
        EnvSaveBtn.RegisterCallback<ClickEvent>(evt =>
        {
            StartCoroutine(ActionManager.Instance.SaveChanges());
        }

        );



        // Each setup button opens a different edit window through the generic OpenWindow with its
        // action type. CloseAll first means the previous setup window does not stay open next to
        // it.
        SetupSceneBtn = Toolbar.Q<Button>("setup-scene-btn");
        SetupSceneBtn.tooltip = "Scene Setup";
        SetupSceneBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<FitoutSceneEditAction>();
        }

        );


        SetupViewBtn = Toolbar.Q<Button>("setup-view-btn");
        SetupViewBtn.tooltip = "View Setup";
        SetupViewBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<FitoutViewEditAction>();
        }

        );


        SetupSceneItemBtn = Toolbar.Q<Button>("setup-scene-item-btn");
        SetupSceneItemBtn.tooltip = "Scene Item Setup";
        SetupSceneItemBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<FitoutSceneItemAction>();
        }

        );

        SetupCarouselBtn = Toolbar.Q<Button>("setup-carousel-btn");
        SetupCarouselBtn.tooltip = "Carousel Setup";
        SetupCarouselBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<FitoutCarouselEditAction>();
        }

        );



        SetupCarouselItemBtn = Toolbar.Q<Button>("setup-carousel-item-btn");
        SetupCarouselItemBtn.tooltip = "Carousel Item Setup";
        SetupCarouselItemBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<FitoutCarouselItemAction>();
        }

        );


        SetupPerformerBtn = Toolbar.Q<Button>("setup-performer-btn");
        SetupPerformerBtn.tooltip = "Performer Setup";
        SetupPerformerBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<FitoutPerformerAction>();
        }

        );

        BookNewBtn = Toolbar.Q<Button>("book-new-btn");
        BookNewBtn.tooltip = "New Book";
        BookNewBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.BookAction.New();
        }

        );



        BookOpenBtn = Toolbar.Q<Button>("book-open-btn");
        BookOpenBtn.tooltip = "Open Book";
        BookOpenBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.BookAction.OpenBook();
        }

        );




        // This button does not call CloseAll.
        BookSaveBtn = Toolbar.Q<Button>("book-save-btn");
        BookSaveBtn.tooltip = "Save Book";
        BookSaveBtn.RegisterCallback<ClickEvent>(evt =>
        {
            // Saves only while the BookNewController window is shown. When that window is hidden
            // the click does nothing.
            if (!UIManager.GetWindowController<BookNewController>().IsWindowHide)
                ActionManager.Instance.BookAction.Save();
        }

        );


        // The chart buttons follow the setup pattern: close everything, then open the window for
        // the chart action type.
        ChartAddBtn = Toolbar.Q<Button>("chart-add-btn");
        ChartAddBtn.tooltip = "Add Chart";
        ChartAddBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<ChartAddAction>();
        }

        );

        ChartEditBtn = Toolbar.Q<Button>("chart-edit-btn");
        ChartEditBtn.tooltip = "Edit Chart";
        ChartEditBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<ChartEditAction>();
        }

        );

        ChartCategoriesBtn = Toolbar.Q<Button>("chart-categories-btn");
        ChartCategoriesBtn.tooltip = "Chart Categories";
        ChartCategoriesBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<ChartCategoriesAction>();
        }

        );


        ChartPointsBtn = Toolbar.Q<Button>("chart-point-btn");
        ChartPointsBtn.tooltip = "Chart Point";
        ChartPointsBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<ChartPointsAction>();
        }

        );


        // Timeline and spline are started through their own action objects on the ActionManager,
        // not through OpenWindow, after all windows are closed.
        ToolsTimelineBtn = Toolbar.Q<Button>("tools-timeline-btn");
        ToolsTimelineBtn.tooltip = "Timeline";
        ToolsTimelineBtn.RegisterCallback<ClickEvent>(evt =>
        {

            ActionManager.Instance.CloseAll();

            ActionManager.Instance.TimeLineAction.Open();
        }
        );

        ToolsSplineBtn = Toolbar.Q<Button>("tools-spline-btn");
        ToolsSplineBtn.tooltip = "Spline";
        ToolsSplineBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.SplineAction.Open();
        }
        );


        ToolsChromaKeyBtn = Toolbar.Q<Button>("tools-chromakey-btn");
        ToolsChromaKeyBtn.tooltip = "Chroma Key";
        // Unlike its neighbours, chroma key opens its window without CloseAll, so any windows
        // already open stay open beside it.
        ToolsChromaKeyBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.OpenWindow<ChromaKeyAction>();
        }
        );




        OptEnvironmentBtn = Toolbar.Q<Button>("opt-environment-btn");
        OptEnvironmentBtn.tooltip = "Environment Settings";
        OptEnvironmentBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<EnvironmentOptionsAction>();
        }

        );

        OptChartBtn = Toolbar.Q<Button>("opt-chart-btn");
        OptChartBtn.tooltip = "Chart Settings";
        OptChartBtn.RegisterCallback<ClickEvent>(evt =>
        {
            ActionManager.Instance.CloseAll();

            ActionManager.Instance.OpenWindow<ChartOptionsAction>();
        }

        );



    }

    /// <summary>
    /// The bool passed from the base controller type is ignored. All setup happens in Start.
    /// </summary>
    public override void Initialize(bool data)
    {
    }

    /// <summary>
    /// Forces the collapsed state whatever the current flag is. HideButton and the containers are
    /// set in Start, so calling this before Start throws.
    /// </summary>
    public void HideToolbar()
    {
        HideButton.text = "\uf0da";
        if (!hide)
        {
            hide = true;
        }

        ToolbarHideContainer.style.borderRightWidth = 1f;
        ToolbarButtonsContainer.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Forces the expanded state, mirroring HideToolbar. It also depends on Start having already
    /// looked up the elements.
    /// </summary>
    public void ShowToolbar()
    {

        HideButton.text = "\uf0d9";
        if (hide)
        {
            hide = false;
        }

        ToolbarHideContainer.style.borderRightWidth = 0f;
        ToolbarButtonsContainer.style.display = DisplayStyle.Flex;
    }
}
