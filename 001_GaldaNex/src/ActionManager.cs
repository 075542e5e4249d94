/*
 * Coordinates the editor's action windows from a single scene-wide instance. Start waits for the
 * engine, reads the gizmo key setting, finds the sibling Axes object and the action components on
 * this GameObject, and registers the window ones for later lookups. Each frame, Update blocks
 * keyboard, mouse and camera input while the pointer is over the UI, toggles the transform gizmo
 * axes with a key, and logs double-clicked scene objects. The other public members open and close
 * windows through UIManager, attach objects to the gizmos, reset scenes to their stored state, and
 * step through the save questions of open windows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GaldaNex;

public class ActionManager : MonoBehaviour
{
    /// <summary>
    /// Filled by FindComponent for each lookup made with isWindow true, which is all of them except
    /// MenuBarAction and EnvironmentAction; GlobalCoordinate, GetUIWindow and SaveChanges walk or
    /// search this list.
    /// </summary>
    private readonly List<BaseAction> ActionWindows = new List<BaseAction>();

    /// <summary>
    /// Set in Awake: a second ActionManager destroys its own GameObject, so the first instance
    /// stays.
    /// </summary>
    public static ActionManager Instance { get; private set; }
    /// <summary>
    /// Update returns at once until Start has assigned every reference below.
    /// </summary>
    public bool Started { get; protected set; }
    public BookAction BookAction { get; protected set; }
    public FitoutSceneEditAction FitoutSceneEditAction { get; protected set; }
    public FitoutSceneItemAction FitoutSceneItemAction { get; protected set; }
    public FitoutViewEditAction FitoutViewEditAction { get; protected set; }
    public FitoutCarouselEditAction FitoutCarouselEditAction { get; protected set; }
    public ChartAddAction ChartAddAction { get; protected set; }
    public ChartEditAction ChartEditAction { get; protected set; }
    public ChartPointsAction ChartPointsAction { get; protected set; }
    public ChartCategoriesAction ChartCategoriesAction { get; protected set; }
    public ChartOptionsAction ChartOptionsAction { get; protected set; }
    public FitoutCarouselItemAction FitoutCarouselItemAction { get; protected set; }
    public EnvironmentAction EnvironmentAction { get; protected set; }
    public TimeLineAction TimeLineAction { get; protected set; }
    public SplineAction SplineAction { get; protected set; }
    public MenuBarAction MenuBarAction { get; protected set; }
    public EnvironmentOptionsAction EnvironmentOptionsAction { get; protected set; }
    public FitoutPerformerAction FitoutPerformerAction { get; protected set; }
    public ChromaKeyAction ChromaKeyAction { get; protected set; }
    public MiscellaneousAction MiscellaneousAction { get; protected set; }

	public bool ResettingLicense = false;
    private GameObject Axes;
    private KeyCode EnableTransformGizmos = KeyCode.T;
    public float doubleClickTime = 0.3f; // Tempo massimo tra i due click (in secondi)
    /// <summary>
    /// Time of the previous left click; set back to 0 after a double click so that a third click
    /// starts a new pair.
    /// </summary>
    private float lastClickTime = 0.0f;

    public TransformGizmos TransformGizmos { get; protected set; }

    public bool CameraCoordinate
    {
        // Camera coordinates are in use as soon as any initialized, visible window reports
        // GlobalCoordinate false, and Update then turns camera movement off.
        get { return !GlobalCoordinate(); }
    }

    public TreeWindowController TreeWindowController { get; protected set; }

    private void Awake()
    {
        //Destroy instanced of manager
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        Instance = this;
    }

    IEnumerator Start()
    {
        // Engine.setting and the other engine services are read below, so the lookups wait for the
        // engine to start.
        yield return new WaitUntil(() =>{
            return Engine.HasStarted;
        });

        KeyCode priorEnableTransformGizmos = EnableTransformGizmos;
        // The default key is replaced only when the setting lookup reports success.
        if(Engine.setting.getKeyCodeVal("EnableTransformGizmos",ref priorEnableTransformGizmos)){
            EnableTransformGizmos = priorEnableTransformGizmos;
        }

        //Find axes
        var axes = transform.parent.Find("Axes");
        if(axes)
        {
            Axes = axes.gameObject;
            TransformGizmos = Axes.GetComponent<TransformGizmos>();
            Axes.SetActive(false);
        }

        // Passing false keeps these two out of ActionWindows, so they take no part in
        // GlobalCoordinate, OpenWindow or SaveChanges.
        MenuBarAction = FindComponent<MenuBarAction>(false);
        EnvironmentAction = FindComponent<EnvironmentAction>(false);
        FitoutPerformerAction = FindComponent<FitoutPerformerAction>();
        ChromaKeyAction = FindComponent<ChromaKeyAction>();
        MiscellaneousAction = FindComponent<MiscellaneousAction>();

        TimeLineAction = FindComponent<TimeLineAction>();
        SplineAction = FindComponent<SplineAction>();
    
        EnvironmentOptionsAction = FindComponent<EnvironmentOptionsAction>();

        //Fitout window actions
        FitoutSceneEditAction = FindComponent<FitoutSceneEditAction>();
        FitoutSceneItemAction = FindComponent<FitoutSceneItemAction>();
        FitoutViewEditAction = FindComponent<FitoutViewEditAction>();
        FitoutCarouselEditAction = FindComponent<FitoutCarouselEditAction>();
        FitoutCarouselItemAction = FindComponent<FitoutCarouselItemAction>();
        BookAction = FindComponent<BookAction>();

        //Chart window actions
        ChartAddAction = FindComponent<ChartAddAction>();
        ChartEditAction = FindComponent<ChartEditAction>();
        ChartPointsAction = FindComponent<ChartPointsAction>();
        ChartCategoriesAction = FindComponent<ChartCategoriesAction>();
        ChartOptionsAction = FindComponent<ChartOptionsAction>();

        TreeWindowController = UIManager.GetWindowController<TreeWindowController>();

        // Set last, so Update only runs once every lookup above has been made.
        Started = true;
    }

    bool GlobalCoordinate()
    {
        // Windows that are not initialized or are hidden are skipped, and an empty list gives
        // true. Example: an open, initialized ChartEditAction whose GlobalCoordinate is false
        // makes this return false, so CameraCoordinate is true and camera movement is disabled.
        foreach(var w in ActionWindows)
        {
            if (w.Initialized && !w.CloseWindowController.IsWindowHide && !w.GlobalCoordinate)
            {
                return false;
            }
        }

        return true;
    }

    bool ItemSelected
    {
        get {
            // "None" is the selection value for nothing selected; an item counts as selected only
            // while its item window is open.
            return (FitoutSceneItemAction.IsOpen && FitoutSceneItemAction.GetSelectedItem() != "None") ||
                (FitoutCarouselItemAction.IsOpen && FitoutCarouselItemAction.GetSelectedItem() != "None"); }
    }

    void Update()
    {
        if (!Started)
        {
            return;
        }

        // A license reset is treated like the pointer being over the UI: input is blocked and
        // nothing below runs.
        var mouseOverUI = ToolTipHelper.Instance.MouseOverUI || ResettingLicense;
        Engine.keyboard.KeyboardEnabled = Engine.keyboard.MouseEnabled = !mouseOverUI;
        // Camera movement is also off while the timeline plays or a window works in camera
        // coordinates.
        Engine.cameraMovement.enabled = !mouseOverUI && !CameraCoordinate && !IVE_Timeline.Instance.Playing;

        if (mouseOverUI)
        {
            return;
        }

        if (Input.GetKeyDown(EnableTransformGizmos))
        {
            // Pressing the key again hides visible axes that have a drag target and stores the
            // gizmo data; otherwise the axes are shown with that stored data, but only when an
            // item is selected.
            if (TransformGizmos.ObjectToDrag != null && Axes.activeSelf)
            {
                HideAxes();
            }
            else if(ItemSelected)
            {
                Axes.SetActive(true);
                TransformGizmos.RestoreData();
            }
        }
        if (Input.GetMouseButtonDown(0))
        {
            // Example: with doubleClickTime 0.3, clicks at 1.00 s and 1.20 s differ by 0.20, so
            // the second click counts as a double click and casts a ray from the main camera
            // through the mouse.
            if (Time.time - lastClickTime < doubleClickTime)
            {
                RaycastHit hit;
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
                {
                    Debug.Log("Double Click su oggetto: " + hit.collider.gameObject.name);
                }
                // Resetta il tempo dell'ultimo click dopo un doppio click
                lastClickTime = 0;
            }
            else
            {
                lastClickTime = Time.time;
            }
        }
    }

    //QUESTA E' UN'UTILITA' PER POTER DOPPIO CLICCARE UN OGGETTO SULLA SCENA E EDITARLO DIRETTAMENTE DALL'EDITOR
    protected void IVE_Item(object[] objs)
    {
        // objs[0] is a key compared in upper case, so "doubleclick" also matches; objs[1] is the
        // item. Any other key is ignored.
        string key = (string)objs[0];
        GaldaNex.Item item = (GaldaNex.Item)objs[1];
        if(key.ToUpper() == "DOUBLECLICK") {

            GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
            // Parent types other than CAROUSEL and OBJECT3D do nothing.
            switch(item.parentType){
            case GaldaNex.ParentType.CAROUSEL:

                // The carousel is looked up in the current scene by the name of the item's parent
                // GameObject.
                Transform parent = item.go.transform.parent;
                if(parent != null) {
                    if(FitoutCarouselItemAction) {
                        // Double-clicking the object already under the gizmos clears the selection
                        // instead of editing it again.
                        if(item.go == TransformGizmos.ObjectToDrag){
                            FitoutCarouselItemAction.SetSelectedItem("None");
                            break;
                        }
                        GaldaNex.Carousel carousel = IVE_Main.manager.GetCarouselById(scene.id,parent.name);
                        // The carousel becomes the scene's current one and the item its edited
                        // item before the window is updated or opened.
                        scene.SetCarousel(carousel.id,true);
                        carousel.SetEditedItem(item.id);

                        // An open item window only switches its selection and moves the gizmos; a
                        // closed one first closes the other windows (the tree stays) and then
                        // opens on this item.
                        if (FitoutCarouselItemAction.IsOpen){
                            FitoutCarouselItemAction.SetSelectedItem(item.id);
                            Axes.SetActive(true);
                            TransformGizmos.SetOrRestore(item.go);
                        }
                        else
                        {
                            CloseAll();
                            FitoutCarouselItemAction.Open(item);
                        }
                    }
                }
                break;
            case GaldaNex.ParentType.OBJECT3D:
                if (FitoutSceneItemAction)
                {
                    if (item.go == TransformGizmos.ObjectToDrag){
                        FitoutSceneItemAction.SetSelectedItem("None");
                        break;
                    }
                    scene.SetEditedItem(item.id);

                    if (FitoutSceneItemAction.IsOpen){
                        FitoutSceneItemAction.SetSelectedItem(item.id);
                        Axes.SetActive(true);
                        TransformGizmos.SetOrRestore(item.go);                        
                    }
                    else
                    {
                        CloseAll();
                        FitoutSceneItemAction.Open(item.id);
                    }
                }
                break;
            }
        }
    }

    public void SetObjectToDrag(GameObject obj,bool reset = true,bool rotate = false,bool resetScale = true,float scaleFactor = 1.0f)
    {
        // Does nothing when no Axes object was found in Start; the arguments go unchanged to
        // TransformGizmos.
        if (Axes)
        {
            Axes.SetActive(true);
            TransformGizmos.SetObjectToDrag(obj,reset,rotate,resetScale,scaleFactor);
        }
    }

    //Por enticipare l'oggetto dopo un frame, altrimenti non viene movimentato
    public IEnumerator SetObjectToDragDelayed(GameObject obj)
    {
        yield return null;
        SetObjectToDrag(obj);
    }

    public bool AxesActive
    {
        get { return Axes.activeSelf; }
    }

    public void HideAxes()
    {
        // Stored before hiding so that the toggle key in Update can restore the same gizmo state.
        TransformGizmos.StoreData();
        TransformGizmos.ResetLayer();
        Axes.SetActive(false);
    }

    public void ResetToOriginalState()
    {
        foreach (GaldaNex.Scene s in IVE_Main.manager.Scenes){
            ResetToOriginalState(s);
        }
    }
    
    //Riporta la scena allo stato originale per quanto riguarda gli oggetti e i chart se la scena li contiene
    public void ResetToOriginalState(GaldaNex.Scene s)
    {
        foreach (var item in s.object3dList){
            item.Reset();
        }

        foreach (var c in s.carouselList) {
            // Each carousel is reset and its GameObject then moved to the place of its current
            // configuration.
            c.Reset(true);
            c.GetCurrentConfig().place.SetTransform(c.go.transform);
        }

        // Charts belong to a scene by scene id; with none, only objects and carousels are reset.
        // Each chart gets a uniform scale and its stored position, keeping only the Y rotation.
        BelneTec.ChartData chartData = IVE_MainChart.ChartDataManager.ChartData.Find(x => x.Scene.id == s.id);
        if(chartData != null) {
            foreach(BelneTec.Cluster chart in chartData.Cluster) {
                chart.Go.transform.localScale = chart.Scale * Vector3.one;
                chart.Go.transform.SetPositionAndRotation(chart.Position, Quaternion.Euler(0f, chart.Rotation.y, 0f));
            }
        }
    }

    public void OpenWindow<T>(bool closeAll = true)
    {
        if(closeAll)
        {
            CloseAll();
        }

        // Windows are matched by the class name of T, so T must be the registered class itself; an
        // unknown T closes the windows (if closeAll) and opens nothing.
        BaseAction window = GetUIWindow(typeof(T).Name);

        if (window != null)
        {
            window.Open();
        }
    }

    BaseAction GetUIWindow(string name)
    {
        return ActionWindows.Find(x => x.GetType().Name == name);
    }

    public IEnumerator SaveChanges()
    {
        foreach (var w in ActionWindows)
        {
            if (w.IsOpen)
            {
                // Windows are handled one at a time: each open window is asked with reset enabled,
                // one frame passes, and the loop waits until that window has cleared both Saving
                // and Resetting.
                w.SaveQuestion(true);
                yield return null;
                yield return new WaitWhile(() => {
                    return w.Resetting || w.Saving;
                });
            }
        }
    }

    public void CloseAll(bool excludeTree = true)
    {
        // By default the tree window controller is excluded so it stays open; excludeTree false
        // closes every controller.
        var exclude = new List<IController>();
        if (excludeTree)
        {
            exclude.Add(UIManager.GetWindowController<TreeWindowController>());
        }

        UIManager.CloseControllers(exclude);
    }

    protected T FindComponent<T>(bool isWindow = true)
    {
        if (!TryGetComponent<T>(out T obj))
        {
            // A missing component only reports an error; the default value is still returned and,
            // for windows, still registered.
            Engine.ShowError("Could not find " + typeof(T).Name + " component in ActionManager GameObject");
        }

        if (isWindow)
        {
            ActionWindows.Add(obj as BaseAction);
        }

        return obj;
    }
}
