/*
 * Presents the project's tree of scenes and their contents in a window and turns a double-click on
 * a row into opening the matching editor. The row's path from the root decides the action: its
 * length picks the kind of node, and the third label picks the category of a leaf. Every branch
 * that opens an editor first closes all open ones through the action manager, so only one editor
 * is open at a time. The window controller is fetched in Start, so ShowTree must only be called
 * after that.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static IVE_Main;
using GaldaNex;

public class TreeAction : MonoBehaviour
{
    /// <summary>
    /// Single instance; Awake destroys the whole GameObject of any later copy, and the first copy
    /// stays registered.
    /// </summary>
    private static TreeAction _instance;
    public static TreeAction Instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// The switch on paths[2] compares against these exact strings, so a category row with any
    /// other label opens nothing.
    /// </summary>
    public const string Objects3d = "Objects3d";
    public const string Views = "Views";
    public const string Carousels = "Carousels";
    public const string Timelines = "Timelines";
    public const string Splines = "Splines";
    public const string Charts = "Charts";
    public const string Performers = "Performers";

    private TreeWindowController controller;

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        controller = UIManager.GetWindowController<TreeWindowController>();
    }

    public void ShowTree()
    {
        // The callback is registered before the tree is built.
        controller.AssignCallback(OnRowDoubleClicked);
        controller.InitializeTree();

        controller.WindowController.SetTitleWindow(string.Format("Double click to edit"));
        controller.WindowController.Size = new Vector2(400, 400);
        UIManager.ShowWindow<TreeWindowController>(70, 10, false);
    }

    void OnRowDoubleClicked(FoldoutController.Row obj)
    {
        Scene scene;

        (List<string> paths, FoldoutController.Row last) = obj.GetPath();

        switch (paths.Count)
        {
            // Lengths 1 and 3 are the root and category rows, and double-clicking them does
            // nothing.
            case 1:
                break;
            case 2:
                SetScene(paths[1],true);
                break;
            case 3:
                break;
            case 4:
                // Without open, SetScene only makes the scene current; the category branch then
                // opens its own editor.
                scene = SetScene(paths[1]);

                switch (paths[2])
                {
                    case Objects3d:
                        SetObject(scene, paths[3]);
                        break;
                    case Views:
                        SetView(paths[3]);
                        break;
                    case Carousels:
                        SetCarousel(scene, paths[3]);
                        break;
                    case Timelines:
                        SetTimeline(scene, paths[3]);
                        break;
                    case Splines:
                        SetSplines(scene, paths[3]);
                        break;
                    case Charts:
                        ActionManager.Instance.CloseAll(true);
                        ActionManager.Instance.MenuBarAction.ShowCluster(paths[3]);
                        ActionManager.Instance.ChartEditAction.Open();
                        break;

                    case Performers:
                        ActionManager.Instance.CloseAll(true);
                        ActionManager.Instance.FitoutPerformerAction.Open(paths[3]);
                        break;
                }
                break;
            // Length 5 is handled as a carousel item without checking paths[2].
            case 5:
                scene = SetScene(paths[1]);
                SetCarousel(scene, paths[3]);

                // This relies on SetCarousel having made carousel paths[3] current; if no carousel
                // matched, the previous current carousel stays.
                GaldaNex.Item item = manager.GetCurrentCarousel().SetEditedItem(paths[4]);
                ActionManager.Instance.CloseAll(true);
                ActionManager.Instance.FitoutCarouselItemAction.Open(item);
  
                break;
        }
    }

    Scene SetScene(string id, bool open = false)
    {
        // The editors close (and save their pending edits) before the switch, into the scene they
        // were editing.
        ActionManager.Instance.CloseAll(true);
        Scene scene = manager.GetCurrentScene();
        // The scene is switched only when the id differs, so double-clicking inside the current
        // scene does not reload it.
        if (scene.id != id) 
            scene = manager.SetScene(id);

        if (open)
        {
            ActionManager.Instance.FitoutSceneEditAction.Open(id);
        }

        return scene;
    }

    View SetView(string id)
    {
        // Unlike SetScene, the view is switched before the editors are closed.
        View view = manager.GetCurrentView();
        if (view.id != id)
            view = manager.SetView(id);
        ActionManager.Instance.CloseAll(true);
        ActionManager.Instance.FitoutViewEditAction.Open(id);
        return view;
    }

    void SetObject(Scene scene, string id)
    {
        scene.SetEditedItem(id);
        Item item = scene.object3dList.Find(x => x.id == id);

        // The camera is placed 3 units behind the item along its current forward direction and
        // then turned to face it; with the item at (0,0,0) and forward (0,0,1) it lands at
        // (0,0,-3).
        Camera.main.transform.position = item.go.transform.position - 3 * Camera.main.transform.forward;
        Camera.main.transform.LookAt(item.go.transform);
        ActionManager.Instance.CloseAll(true);
        ActionManager.Instance.FitoutSceneItemAction.Open(id);
    }


    void SetCarousel(Scene scene, string id)
    {
        // If no carousel has this id, nothing changes and no editor opens.
        int index = scene.carouselList.FindIndex(x => x.id == id);
        if (index >= 0)
        {
            scene.SetCarousel(index, true);
            scene.ViewCarousel(ViewType.VIEW);

            ActionManager.Instance.CloseAll(true);
            ActionManager.Instance.FitoutCarouselEditAction.Open(id);
        }
    }

    void SetTimeline(Scene scene, string id)
    {
        // Timelines and splines open an editor only when the id exists in the given scene.
        if (scene.Timelines.FindIndex(x => x.id == id) >= 0)
        {
            ActionManager.Instance.CloseAll(true);
            ActionManager.Instance.TimeLineAction.Open(id);
        }
    }

    void SetSplines(Scene scene, string id)
    {
        if (scene.Splines.FindIndex(x => x.id == id) >= 0)
        {
            ActionManager.Instance.CloseAll(true);
            ActionManager.Instance.SplineAction.Open(id);
        }
    }

}
