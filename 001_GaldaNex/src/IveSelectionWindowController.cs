/*
 * Lets the user pick a scene object or string item from a generic selection window, and forwards
 * the choice to callbacks the caller registers through AssignCallback. InitializeRenderers fills
 * the window from the scene's Object3D and Carousels roots, plus the performer objects if asked.
 * ValidateRenderers decides which entries can be chosen, and valid entries with no Renderer
 * anywhere below them are then removed. A GameObject click that passes the checks is passed on
 * with a path relative to the scene root. Otherwise Engine.Message reports the reason and
 * ShowWindow is called on this window again. AssignCallback clears earlier callbacks first, so
 * each call replaces the previous set.
 */
using System.Collections.Generic;
using GaldaNex;
using Kakera;
using UnityEngine;

public class IveSelectionWindowController : GenericSelectionWindowController
{
    private GaldaNex.Scene currentScene;
    /// <summary>
    /// Item types whose objects fail validation; InitializeRenderers rebuilds this list and always
    /// puts ItemType.NONE first.
    /// </summary>
    private List<ItemType> excludFromRenders = new List<ItemType>();
    public override string Name => "IveSelectionWindow";

    private event System.Action<GameObject, string> OnGameObjectClicked;
    private event System.Action<string> OnStringClicked;
    protected event System.Action OnNoneClicked;

    private void Start()
    {
        // A click is accepted only if the object has an entry in FoldoutList marked IsValid. While
        // GettingRenderers is true, the object must also carry a Renderer itself, and a Renderer
        // on a child does not count here. Each failed check sets its own message.
        OnElementClicked += (GameObject gameobject) =>
            {
                var ok = false;
                var mess = "";
                if (gameobject)
                {
                    var validator = FoldoutList.Find(x => x.FoldoutGameObject == gameobject);
                    if (validator != null && validator.IsValid)
                    {
                        if (GettingRenderers)
                        {
                            if (gameobject.TryGetComponent<Renderer>(out var render))
                            {
                                ok = true;
                            }
                            else
                            {
                                mess = "GameObject " + gameobject.name + " does not have a Renderer component";
                            }
                        }
                        else
                        {
                            ok = true;
                        }
                    }
                    else
                    {
                        mess = "GameObject " + gameobject.name + " can't be selected";
                    }
                }
                else
                {
                    mess = "No GameObject selected";
                }

                if (ok)
                {
                    // The path comes from GetPath, so subscribers get a scene-relative path rather
                    // than the full hierarchy path.
                    OnGameObjectClicked?.Invoke(gameobject, GetPath(gameobject));
                }
                else
                {
                    Engine.Message(mess);
                    UIManager.ShowWindow<IveSelectionWindowController>(this, false, true);
                }
            }
            ;
        OnItemClicked += (string item) =>
        {
            OnStringClicked?.Invoke(item);
        };

        OnCancelBtn += () =>
        {
            OnNoneClicked?.Invoke();
        };

        // The handlers are attached before base.Start runs.
        base.Start();
    }

    public void AssignCallback(
        System.Action<GameObject, string> onGameObjectClicked = null,
        System.Action onNoneClicked = null,
        System.Action<string> onStringClicked = null,
        System.Action<FoldoutController.Row> onRowDoubleClicked = null
        )
    {
        // Dispose clears the three private events and whatever base.Dispose resets, so only the
        // callbacks given here stay attached. A null argument leaves that event with no
        // subscriber.
        Dispose();
        if (onGameObjectClicked != null)
        {
            OnGameObjectClicked += onGameObjectClicked;
        }
        if (onNoneClicked != null)
        {
            OnNoneClicked += onNoneClicked;
        }
        if (onStringClicked != null)
        {
            OnStringClicked += onStringClicked;
        }
        if (onRowDoubleClicked != null)
        {
            OnRowDoubleClicked += onRowDoubleClicked;
        }
    }

    public override void Dispose()
    {
        OnGameObjectClicked = null;
        OnStringClicked = null;
        OnNoneClicked = null;

        base.Dispose();
    }

    public void InitializeRenderers(GaldaNex.Scene scene, List<ItemType> excludedTypes, bool addPerformer)
    {
        currentScene = scene;
        // Duplicates from excludedTypes are harmless, because the list is only used through
        // Contains.
        excludFromRenders = new List<ItemType> { ItemType.NONE };
        if (excludedTypes != null)
        {
            foreach (var type in excludedTypes)
            {
                excludFromRenders.Add(type);
            }
        }

        var lists = new List<GameObject> { scene.Object3D, scene.Carousels };
        if (addPerformer)
        {
            lists.Add(Performer.IMAGE.gameObject);
            lists.Add(Performer.LIVECAMERA.gameObject);
            lists.Add(Performer.MOVIE.gameObject);
            lists.Add(Performer.DCK.gameObject);
        }

        // ValidateRenderers is in force only for the base.Initialize call below, because
        // ValidateElement is set to null once pruning ends.
        ValidateElement += ValidateRenderers;
        base.Initialize(lists);
        GettingRenderers = true;
        // FindAll returns a separate list, so entries can be removed from FoldoutList while
        // looping. An entry is removed and disabled when its object has no Renderer on itself or
        // any child, including inactive children.
        var shitHappened = FoldoutList.FindAll(x => x.IsValid);
        foreach (var shit in shitHappened)
        {
            if (shit.FoldoutGameObject.GetComponentsInChildren<Renderer>(true).Length == 0)
            {
                FoldoutList.Remove(shit);
                shit.Enable(false);
            }
        }
        ValidateElement = null;
    }

    /// <summary>
    /// The two scene roots, performer objects and carousel objects always come back as validated
    /// containers, and performers also get HasRenderer. Any other object is a non-container. It is
    /// validated only if its IVE_Item type is not excluded and a Renderer exists on it or on any
    /// child, inactive ones included.
    /// </summary>
    private FoldoutController.Data ValidateRenderers(GameObject go)
    {
        var data = new FoldoutController.Data
        {
            Validated = true,
            IsContainer = true,
            NeedRenderer = true,
            HasRenderer = false
        };

        if (go == currentScene.Object3D)
        {
            return data;
        }

        if (go == currentScene.Carousels)
        {
            return data;
        }

        if (Performer.ItsMe(go))
        {
            data.HasRenderer = true;
            return data;
        }

        if (currentScene.carouselList.Find(x => x.go == go) != null)
        {
            return data;
        }

        // From here the default result is invalid and not a container.
        data.Validated = false;
        data.IsContainer = false;
        var item = go.GetComponent<IVE_Item>();
        if (item != null)
        {
            if (excludFromRenders.Contains(item.Item.type))
            {
                return data;
            }
        }

        if (go.GetComponentsInChildren<Renderer>(true).Length == 0)
        {
            return data;
        }

        data.Validated = true;
        data.HasRenderer = true;
        return data;
    }

    public string GetPath(GameObject go)
    {
        // Returns "None" for a null or destroyed object.
        if (!go)
        {
            return "None";
        }

        // currentScene is fetched again from the manager if it was never set or its GameObject is
        // gone.
        if (currentScene == null || !currentScene.Go)
        {
            currentScene = IVE_Main.manager.GetCurrentScene();
        }

        string path = GetGameObjectPath(go.transform);
        // The loop stops at the first detached carousel that resolves the path.
        foreach (var c in currentScene.carouselList)
        {
            // Only carousels whose scroll is detached can own objects that sit outside the scene
            // hierarchy.
            if (!c.WheelCarousel.Scroll.Detached) { continue; }
            var split = path.Split('/');
            // For example, path "A/B" and carousel id 3 lead to a lookup of "Carousels/3/A". If
            // that lookup succeeds, the path becomes "Carousels/3/A/B".
            var detachPath = "Carousels/" + c.id + "/" + split[0];
            var cgo = currentScene.Find(detachPath, out var _, out var _);
            if (cgo != null)
            {
                path = "Carousels/" + c.id + "/" + path;
                break;
            }
        }
        var scenePath = GetGameObjectPath(currentScene.Go.transform);
        // Every occurrence of the scene's own path plus "/" is removed. For example,
        // "World/Scene1/Object3D/Cube" with scene path "World/Scene1" becomes "Object3D/Cube".
        path = path.Replace(scenePath + "/", "");
        return path;
    }

    /// <summary>
    /// Walks up to the root and joins the names with '/', root first.
    /// </summary>
    private string GetGameObjectPath(Transform transform)
    {
        string path = transform.name;
        while (transform.parent != null)
        {
            transform = transform.parent;
            path = transform.name + "/" + path;
        }
        return path;
    }
}
