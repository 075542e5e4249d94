/*
 * Drives the scene-item editing window. It wires UI controller events to an edited copy of the
 * selected item, mirrors position, rotation and scale onto the live game object, and writes
 * accepted edits back to the scene list, its XML element and the project save. Start waits for the
 * ActionManager and the FitoutEditItemController to start, then subscribes to controller events
 * once. InitAction and ResetAction add and remove the per-item subscriptions and are called as a
 * pair around each Reset. OriginalItem mirrors the scene while EditedItem collects pending edits;
 * Changes compares the two, and ApplyChanges copies EditedItem into the scene, the XML and
 * OriginalItem. Adding and duplicating both finish in FinalizeAdd, which names, places, registers
 * and saves the new item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Color = UnityEngine.Color;

/// <summary>
/// Open enables the component and OnHideWindow disables it, so FixedUpdate, and with it the title
/// and device-list refresh, only runs while the editor is in use.
/// </summary>
public class FitoutSceneItemAction : BaseAction
{
    /// <summary>
    /// Set by Init from the manager's current scene and replaced in FinalizeAdd by the scene at the
    /// given index. FixedUpdate calls Init again whenever this differs from the manager's current
    /// scene.
    /// </summary>
    protected GaldaNex.Scene currentScene;
    /// <summary>
    /// Assigned in Start only after the ActionManager has started. The event subscriptions below
    /// wait until its own Started flag is true.
    /// </summary>
    private FitoutEditItemController controller;
    private MovieSettingsController movieSettingsController;
    private IveSelectionWindowController selectionWindowController;

    /// <summary>
    /// True only while OnItemRemoved runs Reset, so Reset does not try to restore image or movie
    /// application for an item that has just been removed.
    /// </summary>
    private bool ItemRemoved;

    /// <summary>
    /// True means the position fields hold world coordinates. False means they hold offsets along
    /// the camera axes from cameraCoordinateStartPos (see Position).
    /// </summary>
    public override bool GlobalCoordinate => controller.positionV3Controller.GlobalCoordinate;

    protected override TabController tabController => controller.tabController;

    // Start is called before the first frame update
    protected IEnumerator Start()
    {
        // Start is a coroutine, so base.Start and every lookup below run only after the
        // ActionManager reports it has started.
        yield return new WaitUntil(() => { return ActionManager.Instance.Started; });

        base.Start();

        // OnItemRemoved is registered as the removal callback; it rebuilds the item list and the
        // edit state.
        removeitem_callback = OnItemRemoved;

        selectionWindowController = UIManager.GetWindowController<IveSelectionWindowController>();

        movieSettingsController = UIManager.GetWindowController<MovieSettingsController>();
        // When the movie settings window hides, the selection window opened beside it is hidden
        // too. The edit buttons that OpenMovieSettings hid are shown again.
        movieSettingsController.WindowController.CloseWindowController.OnHideWindow += () =>
        {
            UIManager.HideWindow<IveSelectionWindowController>();
            controller.ShowButtons(true);
        };

        controller = UIManager.GetWindowController<FitoutEditItemController>();
        InitWindowController(controller);

        // The handlers below are added once for the lifetime of the component. In contrast, the
        // per-item handlers in InitAction are removed and re-added on every Reset.
        yield return new WaitUntil(() => { return controller.Started; });

        controller.AddItem.OnActionButton += () => { StartCoroutine(AddItem()); };
        controller.OnChangeIdFieldChanged += (value) => { EditedItem.id = value; };
        controller.OnChangeDescriptionFieldChanged += (value) => { EditedItem.description = value; };
        controller.OnItemSelected += OnItemSelected;
        controller.OnFreezeValueChanged += OnFreezeValueChanged;
        controller.OnPositionChanged += Position;
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
        // Only EditedItem's data and the live object change here. OriginalItem's data stays as
        // saved until ApplyChanges, so Reset can still restore it. The guard uses Unity's
        // overloaded bool to skip destroyed objects as well as null ones.
        controller.OnRotationChanged += (value) =>
        {
            if (OriginalItem == null || !OriginalItem.go) { return; }
            EditedItem.place.rot = value;
            OriginalItem.go.transform.eulerAngles = value;
        };
        // The field holds scale relative to OriginalItem.Ratio, and the object gets the
        // component-wise product. For example, a field value of (2,1,1) with a Ratio of
        // (0.5,0.5,0.5) gives a localScale of (1,0.5,0.5). TransformGizmos_OnScale performs the
        // inverse.
        controller.OnScaleChanged += (value) =>
        {
            if (OriginalItem == null || !OriginalItem.go) { return; }
            EditedItem.place.scale = value;
            OriginalItem.go.transform.localScale = Vector3.Scale(value, OriginalItem.Ratio);
            ActionManager.Instance.TransformGizmos.ResetScale(1);
        };
        controller.OnEditVideoInputDropChanged += (value) =>
        {
            // The dropdown index is translated into a device index by the AddItem controller
            // before the video is selected.
            VideoSelection(controller.AddItem.VideoDeviceIndex(controller.EditVideoInputDrop.index));
        };
        controller.OnEditNdiInputDropChanged += NdiSelection;
        controller.OnMoviePathSelected += (_) => OnMoviePathSelected();
        // The start time is written both to the player's edited movie and to EditedItem. The
        // player seeks to it only while paused, so a running playback is not interrupted.
        controller.OnMovieStartTime += (value) =>
        {
            IVE_Movie fmp = EditedItem.go.GetComponent<IVE_Movie>();
            fmp.EditedMovie.movieStartTime = EditedItem.movie.movieStartTime = value;
            if (!fmp.MoviePlayer.isPlaying) { fmp.SetTime(fmp.EditedMovie.movieStartTime); }
        };
        controller.OnMovieSettingsButton += OpenMovieSettings;
        // Book editing collapses this window and passes EditedItem to BookAction. OnHideBookWindow
        // undoes the collapse and removes itself from the hide event afterwards.
        controller.OnEditBookButton += () =>
        {
            ActionManager.Instance.HideAxes();
            CollapseAndDisable();
            UIManager.ShowWindowBottomLeft<FitoutEditItemController>();
            ActionManager.Instance.BookAction.Edit(EditedItem);
            ActionManager.Instance.BookAction.CloseWindowController.OnHideWindow += OnHideBookWindow;
        };
        controller.OnRemoveItemButton += RemoveItem;
        controller.OnDuplicateItemButton += DuplicateItem;
        controller.OnResetButton += Reset;
        // The apply button always shows the confirmation message.
        controller.OnApplyButton += () => { ApplyChanges(true); };

        // The base hide handler is swapped for OnHideWindow, which also tears down the side
        // windows and the per-item subscriptions.
        CloseWindowController.OnHideWindow -= OnHide;
        CloseWindowController.OnHideWindow += OnHideWindow;
    }

    #region Actions

    /// <summary>
    /// Teardown runs first in every case. When the application is quitting, the method returns
    /// before the save question and leaves the component enabled.
    /// </summary>
    protected void OnHideWindow()
    {
        ResetAction();
        selectionWindowController.Dispose();
        UIManager.HideWindow<MovieSettingsController>();
        UIManager.HideWindow<IveSelectionWindowController>();
        ActionManager.Instance.HideAxes();

        if (wantsToQuit) { return; }
        SaveQuestion(true);
        enabled = false; //per sicurezza disabilito in on hide il controller, sarà l'oggetto che mi ha richiamato a riattivarlo (o meglio a riaprirlo).

    }

    /// <summary>
    /// The image handlers are method groups bound to the EditedItem.image instance that exists at
    /// subscription time, so they must be re-added whenever EditedItem is replaced. Reset does this
    /// at its end. The movie handlers are lambdas that read EditedItem when they fire.
    /// </summary>
    private void InitAction()
    {
        controller.tabController.OnTabClicked += OnTabClicked;
        controller.ImageController.OnImageOnObjectToggle += OnImageToggleChanged;
        controller.ImageController.OnObjectToApplySelected += OnObjectToApplySelected;
        controller.ImageController.ApplyOnController.OnMaterialIndexChanged += EditedItem.image.UpdateMaterialIndex;
        controller.ImageController.ApplyOnController.OnShaderChanged += EditedItem.image.UpdateMaterial;
        controller.ImageController.ApplyOnController.OnFlipHorizontalValueChanged += EditedItem.image.UpdateHorizontalFlip;
        controller.ImageController.ApplyOnController.OnFlipVerticalValueChanged += EditedItem.image.UpdateVerticalFlip;
        controller.ImageController.ApplyOnController.OnTileChanged += EditedItem.image.UpdateTile;
        controller.ImageController.ApplyOnController.OnOffsetChanged += EditedItem.image.UpdateOffset;
        controller.ImageController.ApplyOnController.OnMaterialColorChanged += EditedItem.image.UpdateMaterialColor;

        movieSettingsController.MovieController.OnPlayAwakeValueChanged += (bool value) => { EditedItem.movie.playOnAwake = value; };
        movieSettingsController.MovieController.OnVolumeChanged += (float value) => { EditedItem.movie.Volume(value); };
        movieSettingsController.MovieController.OnLoopValueChanged += (bool value) => { EditedItem.movie.Loop(value); };
        movieSettingsController.MovieController.OnPlayObjectToggle += OnPlayObjectToggle;
        movieSettingsController.MovieController.OnPlayOnBtn += OpenSelectionOptions;
        movieSettingsController.MovieController.ApplyOnController.OnMaterialIndexChanged += (int value) => { EditedItem.movie.UpdateMaterialIndex(value); };
        movieSettingsController.MovieController.ApplyOnController.OnShaderChanged += (string value) => { EditedItem.movie.UpdateMaterial(value); };
        movieSettingsController.MovieController.ApplyOnController.OnFlipHorizontalValueChanged += (bool mode) => { EditedItem.movie.UpdateHorizontalFlip(mode); };
        movieSettingsController.MovieController.ApplyOnController.OnFlipVerticalValueChanged += (bool mode) => { EditedItem.movie.UpdateVerticalFlip(mode); };
        movieSettingsController.MovieController.ApplyOnController.OnTileChanged += (Vector2 value) => { EditedItem.movie.UpdateTile(value); };
        movieSettingsController.MovieController.ApplyOnController.OnOffsetChanged += (Vector2 value) => { EditedItem.movie.UpdateOffset(value); };
        movieSettingsController.MovieController.ApplyOnController.OnMaterialColorChanged += (Color value) => { EditedItem.movie.UpdateMaterialColor(value); };

        ActionManager.Instance.TransformGizmos.OnDrag += TransformGizmos_OnDrag;
        ActionManager.Instance.TransformGizmos.OnRotate += TransformGizmos_OnRotate;
        ActionManager.Instance.TransformGizmos.OnScale += TransformGizmos_OnScale;
    }
    /// <summary>
    /// Counterpart of InitAction. The gizmo handlers are removed by method group, so calling these
    /// two in pairs keeps exactly one subscription of each.
    /// </summary>
    private void ResetAction()
    {
        controller.tabController.Dispose();
        movieSettingsController.Dispose();
        controller.ImageController.Dispose();

        ActionManager.Instance.TransformGizmos.OnDrag -= TransformGizmos_OnDrag;
        ActionManager.Instance.TransformGizmos.OnRotate -= TransformGizmos_OnRotate;
        ActionManager.Instance.TransformGizmos.OnScale -= TransformGizmos_OnScale;
    }

    /// <summary>
    /// Restores the window collapsed by the book button and makes the item draggable again. It then
    /// unsubscribes itself so that each book edit adds only one handler.
    /// </summary>
    void OnHideBookWindow()
    {
        RiseAndEnable();
        ActionManager.Instance.SetObjectToDrag(OriginalItem.go);
        ActionManager.Instance.BookAction.CloseWindowController.OnHideWindow -= OnHideBookWindow;
    }

    /// <summary>
    /// Returns the dropdown text, which is either an item id or "None".
    /// </summary>
    public string GetSelectedItem()
    {
        return controller.SelectItemDrop.value;
    }

    public void SetSelectedItem(string item)
    {
        // With notify, as in FitoutCarouselItemAction, so the selected item is loaded into the fields.
        controller.SelectItemDrop.value = item;
        // This runs after the notified selection has loaded the item, so tab 1 and the unfrozen
        // placement state apply to the newly selected item.
        controller.tabController.OpenTab(1);
        controller.FreezeToggle.value = false;
    }

    /// <summary>
    /// Open runs first so that Init rebuilds the item list for the current scene before the id is
    /// looked up in it.
    /// </summary>
    public void Open(string id)
    {
        Open();
        SetSelectedItem(id);
    }

    /// <summary>
    /// Enabling first lets FixedUpdate run. Init then leaves the selection on "None" until a caller
    /// picks an item.
    /// </summary>
    public override void Open()
    {
        enabled = true;
        Init();
        UIManager.ShowWindow<FitoutEditItemController>();
    }

    /// <summary>
    /// The edit dropdowns get new list copies of the AddItem device choices. The first entry is
    /// chosen without notification, so no video or NDI selection is triggered. ItemListInit selects
    /// "None" before Reset reloads the edit state.
    /// </summary>
    private void Init()
    {
        currentScene = IVE_Main.manager.GetCurrentScene();

        controller.Initialize(false);
        controller.AddItem.InitVideoList();
        controller.EditVideoInputDrop.choices = new List<string>(controller.AddItem.VideoInputDrop.choices);
        if (controller.EditVideoInputDrop.choices.Count > 0)
            controller.EditVideoInputDrop.SetValueWithoutNotify(controller.EditVideoInputDrop.choices[0]);

        controller.AddItem.InitNdiList();
        controller.EditNdiInputDrop.choices = new List<string>(controller.AddItem.NdiSourceDrop.choices);
        if (controller.EditNdiInputDrop.choices.Count > 0)
            controller.EditNdiInputDrop.SetValueWithoutNotify(controller.EditNdiInputDrop.choices[0]);

        ItemListInit();

        Reset();
    }

    /// <summary>
    /// For example, scene "S1", item "Lamp" and unsaved edits give "(*)Scene: S1; Item: Lamp". This
    /// is rebuilt on every FixedUpdate step.
    /// </summary>
    private void SetTitle()
    {
        string title = "Scene: " + currentScene.id;
        if (controller.SelectItemDrop.value != "None")
            title += "; Item: " + controller.SelectItemDrop.value;

        if (Changes())
            title = "(*)" + title;

        controller.WindowController.SetTitleWindow(title);
    }

    /// <summary>
    /// Order matters here. Old subscriptions are dropped, the original's applied state is restored,
    /// and then a fresh EditedItem is created and filled from the item matching the dropdown value.
    /// InitAction runs last so the image handlers bind to the new EditedItem.
    /// </summary>
    protected override void Reset()
    {
        ResetAction();
        if (!ItemRemoved)
            ResetApplyOnObject();

        ResetVideoSelection();
        ActionManager.Instance.HideAxes();

        EditedItem = new GaldaNex.Item();//fondamentale per l'hide item che crea una nuova isntanza di EditedItem
        // Returns null when no scene item matches the selection, for example "None". That case
        // marks the scene as having no edited item with index -1.
        OriginalItem = currentScene.SetEditedItem(controller.SelectItemDrop.value);

        if (OriginalItem != null)//sono entrato
        {
            if (OriginalItem.type == GaldaNex.ItemType.MOVIE)
                OriginalItem.movie.Ive_Movie.ResetUrl();

            EditedItem.CopyFrom(OriginalItem);
            EditedItem.Reset();
            movieSettingsController.MovieController.ToolbarController.SetMovie(EditedItem.go.GetComponent<IVE_Movie>());
            OnCoordinateButtonClicked(GlobalCoordinate);
            // The gizmo is attached only while the window is visible and the item itself is what
            // the user places. Images or movies applied onto another object are not dragged.
            if (!controller.IsWindowHide &&
                ((EditedItem.type != GaldaNex.ItemType.IMAGE || !EditedItem.image.applyOnObject) &&
                (EditedItem.type != GaldaNex.ItemType.MOVIE || !EditedItem.movie.applyOnObject)))
                StartCoroutine(ActionManager.Instance.SetObjectToDragDelayed(OriginalItem.go));
        }
        else
        {
            currentScene.editedItemIndex = -1;
        }

        controller.ResetItem(EditedItem);
        if (!movieSettingsController.IsWindowHide)
        {
            movieSettingsController.Initialize(EditedItem.movie);
        }

        // With no OriginalItem the ?. yields null, which concatenates as empty text, so the prompt
        // shows no id.
        adc = "Vuoi salvare le modifiche dell'Item " + OriginalItem?.id + "?";
        InitAction();
        Resetting = false;
    }

    /// <summary>
    /// Discards unapplied on-object toggles. An image that was applied on the original is applied
    /// again; otherwise whatever EditedItem applied is removed. A movie resets through its
    /// IVE_Movie component when it has one, or through its own data otherwise.
    /// </summary>
    private void ResetApplyOnObject()
    {
        if (OriginalItem == null) { return; }
        if (OriginalItem.type == GaldaNex.ItemType.IMAGE)
        {
            if (OriginalItem.image.applyOnObject) OriginalItem.image.ApplyOnObject();
            else EditedItem.image.RemoveFromObject();
        }
        if (OriginalItem.type == GaldaNex.ItemType.MOVIE)
        {
            if (OriginalItem.movie.Ive_Movie != null)
            {
                OriginalItem.movie.Ive_Movie.ResetApplyOn(true);
                OriginalItem.movie.Ive_Movie.Reset();
            }
            else
            {
                OriginalItem.movie.Reset();
            }
        }
    }

    /// <summary>
    /// The parameterless override always shows the confirmation and then clears the Saving flag.
    /// </summary>
    protected override void ApplyChanges()
    {
        ApplyChanges(true);
        Saving = false;
    }

    /// <summary>
    /// The XML element is looked up by the old id before any rename. If it is missing, nothing is
    /// changed and only a message is shown.
    /// </summary>
    protected void ApplyChanges(bool showMsg)
    {
        XElement itemElement = IVE_Main.manager.GetCurrentSceneItemElement(OriginalItem.id);
        if (itemElement == null)
        {
            Engine.Message("Non trovo l'elemento <item id=\"" + OriginalItem.id + "\"> nel file " + IVE_Main.IveSceneManager);
            return;
        }

        if (OriginalItem.id != EditedItem.id)
        {
            // A new id is rejected when any other item in the scene already uses it. In that case
            // nothing has been renamed yet.
            if (currentScene.object3dList.FindIndex(x => x != EditedItem && x.id == EditedItem.id) >= 0)
            {
                Engine.Message("Un item con id " + EditedItem.id + Environment.NewLine + "Esiste gia' nella Scena corrente " + currentScene.id);
                return;
            }

            //devo chiamare questa prima di modificare la variabile originale OriginalItem
            IVE_Main.manager.RenameVoiceCommand("OggettoScena", OriginalItem.id, EditedItem.id);
            IVE_Main.manager.SaveVoiceCommandFile();

            //Replace in Timelines and Splines
            string oldPath = "Object3D" + Path.AltDirectorySeparatorChar + OriginalItem.id;
            // Paths are normalised to the alternate separator '/'. A path matches when it equals
            // the item path exactly or continues below it: "Object3D/Lamp" and
            // "Object3D/Lamp/Bulb" match, "Object3D/Lamp2" does not.
            string newPath = "Object3D" + Path.AltDirectorySeparatorChar + EditedItem.id;

            List<GaldaNex.Timeline> editedTimelineList = new List<GaldaNex.Timeline>();
            foreach (GaldaNex.Timeline timeline in currentScene.Timelines)
            {
                foreach (GaldaNex.Track track in timeline.Tracks)
                {
                    string trackItem = track.Item.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    if (trackItem == oldPath || trackItem.StartsWith(oldPath + Path.AltDirectorySeparatorChar))
                    {
                        track.Item = trackItem.Replace(oldPath, newPath);
                        // A timeline is added once per matching track, so it can appear more than
                        // once in the list.
                        editedTimelineList.Add(timeline);
                    }
                }
            }
            foreach (GaldaNex.Spline spline in currentScene.Splines)
            {
                string splineItem = spline.item.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                if (splineItem == oldPath || splineItem.StartsWith(oldPath + Path.AltDirectorySeparatorChar))
                {
                    spline.item = splineItem.Replace(oldPath, newPath);
                    // A renamed spline is re-initialised against the scene and rebound to its XML
                    // element.
                    spline.Init(currentScene);
                    XElement splineElement = IVE_Main.manager.GetCurrentSceneSplineElement(spline.id);
                    spline.SetElement(splineElement);
                }
            }

            // The chained assignment gives the scene list entry, OriginalItem and the game
            // object's name the new id in one statement.
            currentScene.object3dList.Find(x => x.id == OriginalItem.id).id = OriginalItem.id = OriginalItem.go.name = EditedItem.id;

            // Rebuilds the dropdown so the renamed id is listed and selected.
            ItemListInit(OriginalItem.id);

            IVE_Timeline.Instance.InitTimeline(editedTimelineList);
        }

        // The lookup uses the possibly new id; ?. skips the copy if no entry matches.
        currentScene.object3dList.Find(x => x.id == OriginalItem.id)?.CopyFrom(EditedItem);

        // Inserting the new element after the old one before removing it keeps the item at the
        // same position among its siblings in the saved file.
        itemElement.AddAfterSelf(EditedItem.GetElement());
        itemElement.Remove();

        if (EditedItem.type == GaldaNex.ItemType.MOVIE)
        {
            currentScene.UpdateLoudnessElements();
        }

        // Loudness elements are updated for movies before this save, so they are written along
        // with the item.
        IVE_Main.manager.Save();

        if (EditedItem.type == GaldaNex.ItemType.MOVIE)
            EditedItem.movie.Ive_Movie.Reset();

        // After this copy OriginalItem equals EditedItem, so Changes returns false and the title
        // loses "(*)". Timelines refresh their initial places from the applied placement.
        OriginalItem.CopyFrom(EditedItem);
        foreach (var timeline in currentScene.Timelines)
            timeline.UpdateInitialPlace();

        if (showMsg)
            Engine.Message("Aggiornati i dati dell'item " + OriginalItem.id + Environment.NewLine + "Per la Scena " + currentScene.id);
    }

    /// <summary>
    /// Asks about unsaved edits of the current item first. It then builds the new item from the add
    /// form and stops silently when the form is incomplete. The waiting message cannot be closed by
    /// the user.
    /// </summary>
    private IEnumerator AddItem()
    {
        SaveQuestion(true);
        GaldaNex.Item itemToAdd = controller.AddItem.GetItem();

        if (!controller.AddItem.AreFieldsFilled(itemToAdd)) { yield break; }

        UIManager.ShowAndInitializeWindow<MessageController, MessageController.Data>
                 (new MessageController.Data
                 {
                     Text = "Sto caricando il file " + itemToAdd.id + Environment.NewLine + " ... Attendere prego!",
                     ShowCloseButton = false
                 });

        //lascio che si apra MessageController
        yield return null;

        GaldaNex.Item itemToLoad = new GaldaNex.Item();
        // Loading works on a copy, so the item from the form is not modified.
        itemToLoad.CopyFrom(itemToAdd);//ridefinito in basso gli unici valori significativi.

        itemToLoad.parentType = GaldaNex.ParentType.OBJECT3D;
        if (itemToAdd.type == GaldaNex.ItemType.DATABASE)
            itemToLoad.path = Path.Combine(itemToLoad.path, itemToLoad.id + ".xml");

        itemToLoad.SetRelativePath();

        IVE_Main.IVE_Loader.ShowError = false;
        IVE_Main.IVE_Loader.Load(itemToLoad);

        // A non-empty error text means the load failed. The waiting message is hidden, the text is
        // shown, and nothing is added to the scene.
        if (itemToLoad.error.Length > 0)
        {
            UIManager.HideWindow<MessageController>();
            Engine.Message(itemToLoad.error);
            yield break;
        }

        FinalizeAdd(IVE_Main.manager.currentScene, itemToLoad);
    }

    /// <summary>
    /// Always returns true. The item's id and game object name are first made unique within the
    /// target scene by GetName.
    /// </summary>
    public bool FinalizeAdd(int sceneIndex, GaldaNex.Item item)
    {
        currentScene = IVE_Main.manager.Scenes[sceneIndex];
        item.id = item.go.name = GetName(item);

        //Place
        if (!IsScene(item) && controller.CameraToggle.value)
            item.PlaceOnCameraFront();

        if (item.type == GaldaNex.ItemType.BOOK)
        {
            // LookAt points the book's forward axis at the camera. The 180° turn about the up axis
            // makes its front face the camera, and the result is stored as the item's rotation.
            item.go.transform.LookAt(Camera.main.transform);
            item.go.transform.Rotate(Vector3.up, 180);
            item.place.rot = item.go.transform.eulerAngles;
        }

        item.go.transform.SetParent(currentScene.Object3D.transform); //after RotateToCameraTarget() transform.Rotate()

        IVE_Main.manager.Scenes[sceneIndex].object3dList.Add(item);
        IVE_Main.manager.AddAnimation(currentScene, item);
        IVE_Main.manager.AddActivable(currentScene, item);


        //E' importato con una scena, bisogna modificare anche il value environmnet
        var lights = item.go.GetComponentsInChildren<Light>();
        // Each light found in the imported hierarchy becomes an imported light of the scene
        // environment with the "LightIcon" gizmo. The environment is saved once after all lights
        // are added.
        if (lights.Length > 0)
        {
            var lightGizmo = Resources.Load("LightIcon") as GameObject;
            foreach (var light in lights)
            {
                GaldaNex.IVE_ImportedLight iveImportedLight = new GaldaNex.IVE_ImportedLight(currentScene.RelativePath(light.gameObject), light.enabled);
                iveImportedLight.Init(currentScene, lightGizmo);
                currentScene.environment.ImportedLights.Add(iveImportedLight);
            }
            currentScene.SaveEnvironment();
        }

        if (!IsScene(item))
        {
            IVE_Main.manager.AddVoiceCommand("OggettoScena", item.id);
            IVE_Main.manager.SaveVoiceCommandFile();
        }

        XElement sceneElement = IVE_Main.manager.GetSceneElement(currentScene.id);
        XElement objectsList = sceneElement.Element("object3d");
        // A scene without an object3d container gets one before the item element is appended.
        if (objectsList == null)
        {
            objectsList = new XElement("object3d");
            sceneElement.Add(objectsList);
        }
        objectsList.Add(item.GetElement());
        //XElement is connected to the managers file and the new element has been added to it

        IVE_Main.manager.Save();

        // Selecting the new id in the list and attaching the drag gizmo make the added item the
        // one being edited. The subscriptions are then rebuilt and the waiting message is hidden.
        ItemListInit(item.id);

        StartCoroutine(UpdateAllValues(currentScene, item));

        ActionManager.Instance.SetObjectToDrag(item.go);

        ResetAction();
        InitAction();

        UIManager.HideWindow<MessageController>();
        return true;
    }

    private void RemoveItem()
    {
        RemoveItemConfirm(EditedItem);
    }

    /// <summary>
    /// The flag is raised only for the duration of Reset (see ResetApplyOnObject).
    /// </summary>
    private void OnItemRemoved()
    {
        ItemRemoved = true;

        ItemListInit();
        Reset();

        ItemRemoved = false;
    }

    /// <summary>
    /// Duplicating is refused while there are unapplied edits, so the copy always matches the saved
    /// original.
    /// </summary>
    private void DuplicateItem()
    {
        if (Changes())
        {
            Engine.Message("Per duplicare l'item corrente bisogna prima applicare i cambiamenti o effettuare un reset");
            return;
        }

        GaldaNex.Item newItem = new GaldaNex.Item();
        newItem.CopyFrom(OriginalItem);

        // The copy gets its own game object cloned from the original's. A movie that does not play
        // on awake has its cloned IVE_Movie bound to the new item and initialised. FinalizeAdd
        // then renames it, for example "Lamp" to "Lamp^1".
        newItem.go = Instantiate(OriginalItem.go);
        if (newItem.type == GaldaNex.ItemType.MOVIE)
        {
            if (!newItem.movie.playOnAwake)
            {
                IVE_Movie movie = newItem.go.GetComponent<IVE_Movie>();
                movie.SetItem(newItem);
                movie.Init();
            }
        }
        FinalizeAdd(IVE_Main.manager.currentScene, newItem);
    }

    /// <summary>
    /// For movies, waits until the player is prepared or reports an error before reading the item
    /// into the editor.
    /// </summary>
    private IEnumerator UpdateAllValues(GaldaNex.Scene scene, GaldaNex.Item item)
    {
        if (item.type == GaldaNex.ItemType.MOVIE)
        {
            IVE_Movie fmp = item.go.GetComponent<IVE_Movie>();
            yield return new WaitWhile(() => { return !fmp.HasError && !fmp.Prepared; });
        }

        // Two separate copies of the item are made, so edits to EditedItem do not change
        // OriginalItem.
        OriginalItem = new GaldaNex.Item();
        EditedItem = new GaldaNex.Item();
        OriginalItem.CopyFrom(item);
        EditedItem.CopyFrom(item);

        controller.ResetItem(EditedItem);

        StartCoroutine(DisplayMessage("Aggiunto l'oggetto " + item.id + " alla scena " + scene.id, 0.5f));

        controller.tabController.OpenTab(1);
    }

    /// <summary>
    /// Mutates item.id in place and returns it. An id not yet in the scene is kept unchanged, even
    /// with a suffix. Otherwise suffixes count up from the base name: adding "Lamp^3" when "Lamp^3"
    /// and "Lamp^1" exist tries "Lamp^1", then takes the free "Lamp^2".
    /// </summary>
    private string GetName(GaldaNex.Item item)
    {
        int i = 0;
        string baseName = item.id.Split('^')[0]; //considero sempre il baseName
        int id = currentScene.object3dList.FindIndex(x => x.id == item.id);

        while (id >= 0)
        {
            i++;

            item.id = baseName + "^" + i;
            id = currentScene.object3dList.FindIndex(x => x.id == item.id); //fintanto che dentro la scena esistono altri item con questo nome 
                                                                            //continuo ad incrementare l'id del nuovo item.
        }
        return item.id;
    }

    /// <summary>
    /// True for a database item whose path has "Scene" as its grandparent folder. For example,
    /// ".../Scene/Room/Room.xml" yields ".../Scene/Room", then ".../Scene", whose name is "Scene".
    /// </summary>
    private bool IsScene(GaldaNex.Item item)
    {
        if (item.type == GaldaNex.ItemType.DATABASE && Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(item.path))) == "Scene")
            return true;

        return false;
    }

    #endregion

    #region UI Methods

    /// <summary>
    /// Freezing hides both the gizmo and the place fields; unfreezing restores both.
    /// </summary>
    private void OnFreezeValueChanged(bool value)
    {
        if (OriginalItem == null) { return; }

        if (value) { ActionManager.Instance.HideAxes(); }
        else { ActionManager.Instance.SetObjectToDrag(OriginalItem.go); }

        controller.ShowPlace(!value);
    }

    /// <summary>
    /// Global mode shows the world position. Local mode records the current position as the origin
    /// and zeroes the fields, so later values in Position are offsets from here.
    /// </summary>
    private void OnCoordinateButtonClicked(bool global)
    {
        if (global)
            controller.positionV3Controller.SetValue(OriginalItem.go.transform.position);
        else
        {
            cameraCoordinateStartPos = OriginalItem.go.transform.position;
            controller.positionV3Controller.SetValue(Vector3.zero);
        }
    }

    private Vector3 cameraCoordinateStartPos;
    /// <summary>
    /// In local mode the fields are offsets along the camera axes. For example, with right (1,0,0),
    /// up (0,1,0), forward (0,0,1), start (5,0,0) and value (1,2,0), the result is (6,2,0). The
    /// gizmo is moved to the result in both modes.
    /// </summary>
    private void Position(Vector3 value)
    {
        if (OriginalItem == null || !OriginalItem.go) { return; }

        if (GlobalCoordinate)
        {
            EditedItem.place.pos = value;
            OriginalItem.go.transform.position = value;
        }
        else
        {
            Vector3 translation = Camera.main.transform.right.normalized * value.x +
                             Camera.main.transform.up.normalized * value.y +
                             Camera.main.transform.forward.normalized * value.z;

            Vector3 pos = cameraCoordinateStartPos + translation;
            EditedItem.place.pos = pos;
            OriginalItem.go.transform.position = pos;
        }
        ActionManager.Instance.TransformGizmos.transform.position = EditedItem.place.pos;
    }

    /// <summary>
    /// The gizmo reports world positions, so a local-mode controller is switched to global
    /// coordinates before the value is shown.
    /// </summary>
    private void TransformGizmos_OnDrag(Vector3 value)
    {
        if (!GlobalCoordinate)
            controller.positionV3Controller.ResetGlobalCoordinate();

        EditedItem.place.pos = value;
        controller.positionV3Controller.SetValue(value);
    }

    private void TransformGizmos_OnRotate(Vector3 value)
    {
        EditedItem.place.rot = value;
        controller.rotationV3Controller.SetValue(value);
    }

    /// <summary>
    /// Inverse of the scale field handler: the object's scale is divided by Ratio per axis. For
    /// example, (1,0.5,0.5) with a Ratio of 0.5 gives (2,1,1).
    /// </summary>
    private void TransformGizmos_OnScale(Vector3 value)
    {
        Vector3 ratio = new Vector3(value.x / OriginalItem.Ratio.x, value.y / OriginalItem.Ratio.y, value.z / OriginalItem.Ratio.z);
        EditedItem.place.scale = ratio;
        controller.scaleV3Controller.SetValue(ratio);
    }

    /// <summary>
    /// "None" is always the first choice, followed by the scene's items in list order.
    /// </summary>
    private void ItemListInit(string itemSelected = "None")
    {
        controller.SelectItemDrop.choices.Clear();
        controller.SelectItemDrop.choices.Add("None");
        foreach (var item in currentScene.object3dList)
            controller.SelectItemDrop.choices.Add(item.id);

        controller.UpdateSelectedItem(itemSelected);
    }

    /// <summary>
    /// Unsaved edits of the previous item are offered for saving before Reset loads the new
    /// selection. The fresh EditedItem is returned to the controller.
    /// </summary>
    private GaldaNex.Item OnItemSelected(string value)
    {
        if (OriginalItem != null) { SaveQuestion(true); }
        UIManager.HideWindow<MovieSettingsController>();
        Reset();
        return EditedItem;
    }

    #region Movie

    /// <summary>
    /// Collects the ids of timelines that have a movie track for this item, one line per matching
    /// track. A blocking Windows dialog asks for confirmation when any are found; otherwise the
    /// path is applied directly.
    /// </summary>
    private void OnMoviePathSelected()
    {
        string relaitvePath = UIManager.GetWindowController<IveSelectionWindowController>().GetPath(EditedItem.go);

        string timelines = "";
        foreach (GaldaNex.Timeline timeline in currentScene.Timelines)
        {
            foreach (var track in timeline.Tracks)
            {
                if (track.ItIsMe(GaldaNex.TrackType.Movie, relaitvePath))
                {
                    timelines += timeline.id + Environment.NewLine;
                }
            }
        }
        if (timelines.Length > 0)
        {
            if (WindowsMessageBox.Request("Cambiando il file movie di questo item si modificheranno gli eventi, associati a questo item, presenti nelle seguenti timelines:" + Environment.NewLine +
                timelines + "Continuare ?", "Richiesta") == DialogResult.Yes)
                StartCoroutine(OnMoviePathSelected(controller.MovieFileBrowser.TextField.text));
        }
        else
        {
            StartCoroutine(OnMoviePathSelected(controller.MovieFileBrowser.TextField.text));
        }
    }

    /// <summary>
    /// The start time is zeroed in the item, the field and the player before the new URL is set.
    /// After the player is prepared or reports an error, one more frame passes before the slider
    /// and the start-time maximum take the movie length.
    /// </summary>
    private IEnumerator OnMoviePathSelected(string value)
    {
        EditedItem.path = value;

        EditedItem.movie.movieStartTime = 0;
        controller.MovieStartTime.SetValueWithoutNotify(0);
        IVE_Movie fmp = EditedItem.go.GetComponent<IVE_Movie>();
        fmp.EditedMovie.movieStartTime = 0;
        fmp.SetUrl(value);

        yield return new WaitUntil(() => { return fmp.HasError || fmp.Prepared; });

        yield return null;

        movieSettingsController.MovieController.ToolbarController.InitializeSlider(0, (float)fmp.Length, 0);
        controller.MovieStartTime.highValue = (float)fmp.Length;
    }

    #endregion

    #region MovieSettings

    /// <summary>
    /// Hides the edit buttons; the movie settings hide handler added in Start shows them again.
    /// </summary>
    private void OpenMovieSettings()
    {
        controller.ShowButtons(false);
        movieSettingsController.WindowController.SetTitleWindow(EditedItem.id + " movie settings");
        UIManager.ShowAndInitializeBySideWindow<MovieSettingsController, GaldaNex.Movie>(controller, EditedItem.movie);
    }

    private void OpenSelectionOptions()
    {
        // SetObjectToPlay receives the object chosen in the selection window.
        selectionWindowController.AssignCallback(SetObjectToPlay);
        selectionWindowController.InitializeRenderers(currentScene, new List<GaldaNex.ItemType> { GaldaNex.ItemType.MOVIE }, false);
        selectionWindowController.WindowController.SetTitleWindow("Select an objet to play on");
        UIManager.ShowBySideWindow<MovieSettingsController, IveSelectionWindowController>();
    }

    /// <summary>
    /// While the movie plays on another object the item is not dragged, so the axes are hidden.
    /// Both controllers are reinitialised from the reset movie data.
    /// </summary>
    private void OnPlayObjectToggle(bool value)
    {
        EditedItem.movie.applyOnObject = value;
        EditedItem.movie.Reset();

        if (value) { ActionManager.Instance.HideAxes(); }
        else { ActionManager.Instance.SetObjectToDrag(OriginalItem.go); }

        movieSettingsController.MovieController.Initialize(EditedItem.movie);
        controller.ResetItem(EditedItem);
    }

    /// <summary>
    /// Does nothing when the scene cannot find the renderer. The settings are reinitialised only
    /// when the movie accepts the new target.
    /// </summary>
    private void SetObjectToPlay(GameObject objectToPlay, string path)
    {
        if (!currentScene.FindRenderer(objectToPlay, path))
            return;

        if (EditedItem.type == GaldaNex.ItemType.MOVIE)
            if (EditedItem.movie.ChangeObjectToApply(objectToPlay, path))
                movieSettingsController.Initialize(EditedItem.movie);
    }

    #endregion

    #region Image
    /// <summary>
    /// Switching tabs closes the movie settings window.
    /// </summary>
    private void OnTabClicked(string tab)
    {
        UIManager.HideWindow<MovieSettingsController>();
    }

    /// <summary>
    /// Turning the image off removes it from the object and gives the drag gizmo back to the item.
    /// </summary>
    private void OnImageToggleChanged(bool apply)
    {
        EditedItem.image.applyOnObject = apply;
        if (apply)
        {
            ActionManager.Instance.HideAxes();
            EditedItem.image.ApplyOnObject();
        }
        else
        {
            ImageOnObjectOff();
            ActionManager.Instance.SetObjectToDrag(OriginalItem.go);
        }
    }

    private void OnObjectToApplySelected(GaldaNex.Image image)
    {
        EditedItem.image.ApplyOnObject();
    }
    #endregion

    /// <summary>
    /// Without both items there is nothing to compare, so no save prompt or "(*)" appears.
    /// </summary>
    protected override bool Changes()
    {
        if (OriginalItem == null || EditedItem == null)
        {
            return false;
        }

        return !OriginalItem.Equals(EditedItem);
    }

    /// <summary>
    /// Device dropdowns are replaced only when AddItem reports a changed list. A change of the
    /// current scene re-runs Init, which drops the selection back to "None".
    /// </summary>
    private void FixedUpdate()
    {
        if (!CanUpdate) { return; }

        if (controller.AddItem.UpdateNdiList())
        {
            controller.EditNdiInputDrop.choices = new List<string>(controller.AddItem.NdiSourceDrop.choices);
        }

        if (controller.AddItem.UpdateVideoList())
        {
            controller.EditVideoInputDrop.choices = new List<string>(controller.AddItem.VideoInputDrop.choices);
        }

        if (currentScene != IVE_Main.manager.GetCurrentScene())
        {
            Init();
        }

        SetTitle();
    }

    #endregion
}
