using System.Collections.Generic;
using UnityEngine;
using GaldaNex;

/// <summary>
/// Editor action that adds, selects, renames, re-frames and removes the views of the current
/// scene; the edits (name, camera, first carousel, performer) are held until applied.
/// </summary>
public class FitoutViewEditAction : BaseAction
{
    private FitoutViewEditController controller;
    private Scene currentScene;
    private View currentView;
    private string viewNewName;
    private readonly ViewBase.ViewCamera editedCamera = new ViewBase.ViewCamera();
    private string editedCarousel;
    private int editedPerformer;

    protected void Start()
    {
        base.Start();
        controller = UIManager.GetWindowController<FitoutViewEditController>();
        InitWindowController(controller);
        controller.OnAddViewBtn += OnAddView;
        controller.OnViewChanged += OnSelectView;
        controller.OnNextViewBtn += OnNextView;
        controller.OnNameChanged += OnChangeViewName;
        controller.OnCameraBtn += OnCamera;
        controller.OnCarouselChanged += (index) =>
        {
            // Choice 0 is "None": the view keeps no carousel in front.
            editedCarousel = index <= 0 ? "" : currentScene.carouselList[index - 1].id;
        };
        controller.OnPerformerChanged += (index) =>
        {
            // Choice 0 is "None" (index -1, the performer is hidden in this view).
            editedPerformer = index <= 0 ? -1 : currentScene.performers[index - 1].index;
        };
        controller.OnFirstViewBtn += OnFirstView;
        controller.OnRemoveViewBtn += OnRemoveView;
        controller.OnResetBtn += Reset;
        controller.OnApplyBtn += ApplyChanges;
        controller.WindowController.CloseWindowController.OnHideWindow += () => enabled = false;
    }

    public void Open(string id)
    {
        Open();
        // The tree opens on a view it has already made current; the dropdown only follows it.
        controller.SelectViewDrop.SetValueWithoutNotify(id);
    }

    public override void Open()
    {
        enabled = true;
        Reset();
        UIManager.ShowWindow<FitoutViewEditController>(10, 50, false);
    }

    protected override void Reset()
    {
        currentScene = IVE_Main.manager.GetCurrentScene();
        currentView = IVE_Main.manager.GetCurrentView();
        Resetting = false;
        if (currentView == null)
            return;

        viewNewName = currentView.id;
        editedCamera.pos = currentView.camera.pos;
        editedCamera.rot = currentView.camera.rot;
        editedCamera.fov = currentView.camera.fov;
        editedCarousel = FirstCarousel(currentView);
        editedPerformer = currentView.performerIndex;
        // The camera goes back to the view, so what is seen is what is saved.
        currentView.camera.ApplyTo(Camera.main);
        adc = "Vuoi salvare le modifiche della Vista " + currentView.id + "?";

        controller.SelectViewDrop.choices.Clear();
        foreach (View view in currentScene.viewList)
            controller.SelectViewDrop.choices.Add(view.id);
        controller.SelectViewDrop.SetValueWithoutNotify(currentView.id);

        controller.CarouselDrop.choices.Clear();
        controller.CarouselDrop.choices.Add("None");
        foreach (Carousel carousel in currentScene.carouselList)
            controller.CarouselDrop.choices.Add(carousel.id);
        controller.CarouselDrop.SetValueWithoutNotify(editedCarousel.Length == 0 ? "None" : editedCarousel);

        controller.PerformerDrop.choices.Clear();
        controller.PerformerDrop.choices.Add("None");
        foreach (PerformerSettings performer in currentScene.performers)
            controller.PerformerDrop.choices.Add(performer.name);
        PerformerSettings current = currentScene.performers.Find(x => x.index == editedPerformer);
        controller.PerformerDrop.SetValueWithoutNotify(current == null ? "None" : current.name);

        controller.Initialize(currentView);
    }

    /// <summary>
    /// The first carousel of the view that still exists in the scene, "" when none.
    /// </summary>
    private string FirstCarousel(View view)
    {
        string id = view.carousels.Find(c => currentScene.carouselList.Exists(x => x.id == c));
        return id ?? "";
    }

    private void OnAddView()
    {
        SaveQuestion(true);
        string id = currentScene.ViewDefaultName();
        // The default name counts the views, so after a removal it may already be taken.
        for (int n = currentScene.viewList.Count + 2; currentScene.viewList.Exists(x => x.id == id); n++)
            id = currentScene.id + "_" + n;

        // The new view frames what the camera shows now; SaveCamera adds it and asks whether it
        // becomes the first view.
        IVE_Main.IVE_Loader.SaveCamera(currentScene, Camera.main, id, true);
        View view = currentScene.viewList.Find(x => x.id == id);
        // Like a carousel added to every view, a new view shows every carousel of the scene.
        var element = IVE_Main.manager.GetViewElement(currentScene.id, id);
        foreach (Carousel carousel in currentScene.carouselList)
        {
            view.carousels.Add(carousel.id);
            element.Add(new System.Xml.Linq.XElement("carousel", new System.Xml.Linq.XAttribute("id", carousel.id)));
        }
        IVE_Main.manager.Save();

        IVE_Main.manager.AddVoiceCommand("NomeVista", id);
        IVE_Main.manager.SaveVoiceCommandFile(true);
        IVE_Main.manager.SetView(id);
        Reset();
        Engine.Message("Aggiunta la vista " + id);
    }

    private void OnNextView()
    {
        SaveQuestion(true);
        IVE_Main.manager.NextView();
        Reset();
    }

    private void OnSelectView(string id)
    {
        SaveQuestion(true);
        IVE_Main.manager.SetView(id);
        Reset();
    }

    private void OnChangeViewName(string name)
    {
        viewNewName = name.Trim();
    }

    private void OnCamera()
    {
        editedCamera.SetFrom(Camera.main);
        controller.ShowCamera(editedCamera);
    }

    private void OnFirstView()
    {
        if (currentScene.viewList.IndexOf(currentView) == 0)
        {
            Engine.Message("La vista " + currentView.id + " e' gia' la vista principale");
            return;
        }
        string id = currentView.id;
        IVE_Main.manager.SetAsFirstView(currentScene, id);
        IVE_Main.manager.Save();
        // The current view is kept by index; it follows the view to its new place.
        IVE_Main.manager.SetView(id);
        Reset();
        Engine.Message("La vista " + id + " e' ora la vista principale");
    }

    private void OnRemoveView()
    {
        // At least one view must always remain.
        if (currentScene.viewList.Count <= 1)
        {
            Engine.Message("Non posso rimuovere l'unica vista della scena");
            return;
        }

        if (WindowsMessageBox.Request("Vuoi rimuovere la vista " + currentView.id + " dalla scena " + currentScene.id + "?", "Richiesta") != System.Windows.Forms.DialogResult.Yes)
            return;

        string id = currentView.id;
        View removed = currentView;
        int index = currentScene.viewList.IndexOf(removed);
        // Another view is shown first; after the removal it is the first one.
        IVE_Main.manager.SetView(index == 0 ? 1 : 0);
        IVE_Main.manager.GetViewElement(currentScene.id, id)?.Remove();
        currentScene.viewList.Remove(removed);
        currentScene.currentView = 0;
        if (removed.Go)
            Destroy(removed.Go);
        IVE_Main.manager.Save();
        Reset();
        Engine.Message("Rimossa la vista " + id + " dalla scena " + currentScene.id);
    }

    protected override void ApplyChanges()
    {
        if (!Changes())
        {
            Saving = false;
            return;
        }

        string oldName = currentView.id;
        if (viewNewName != oldName)
        {
            if (viewNewName.Length == 0)
            {
                Engine.Message("Il nome della vista non puo' essere vuoto");
                Saving = false;
                return;
            }
            // Renaming onto an existing view id is refused.
            if (currentScene.viewList.Exists(x => x.id == viewNewName))
            {
                Engine.Message("Esiste gia' una vista di nome " + viewNewName);
                Saving = false;
                return;
            }

            // View tracks that point at the old name are retargeted.
            List<Timeline> timelines = new List<Timeline>();
            foreach (Timeline timeline in currentScene.Timelines)
            {
                foreach (Track track in timeline.Tracks)
                {
                    if (track.Type == TrackType.View && track.SimpleItemName() == oldName)
                    {
                        track.Item = track.Item.Substring(0, track.Item.LastIndexOf(oldName)) + viewNewName;
                        timelines.Add(timeline);
                    }
                }
            }
            if (timelines.Count > 0)
                IVE_Timeline.Instance.InitTimeline(timelines);

            IVE_Main.manager.RenameVoiceCommand("NomeVista", oldName, viewNewName);
            IVE_Main.manager.SaveVoiceCommandFile(true);
            currentView.id = viewNewName;
            if (currentView.Go)
                currentView.Go.name = viewNewName;
        }

        currentView.camera.pos = editedCamera.pos;
        currentView.camera.rot = editedCamera.rot;
        currentView.camera.fov = editedCamera.fov;
        if (editedCarousel != FirstCarousel(currentView))
        {
            // "None" leaves the view without carousels; a carousel chosen goes first in its list.
            if (editedCarousel.Length == 0)
                currentView.carousels.Clear();
            else
            {
                currentView.carousels.Remove(editedCarousel);
                currentView.carousels.Insert(0, editedCarousel);
            }
        }
        currentView.performerIndex = editedPerformer;

        // The view element is written anew from the view, under its old id.
        IVE_Main.manager.GetViewElement(currentScene.id, oldName).ReplaceWith(currentView.GetElement());
        IVE_Main.manager.Save();
        currentView.Show(false, -2);
        Reset();
        Engine.Message("Salvata la vista " + currentView.id);
        Saving = false;
    }

    private void SetTitle()
    {
        string title = "View: " + (currentView == null ? "" : currentView.id);
        if (Changes())
            title = "(*)" + title;
        controller.WindowController.SetTitleWindow(title);
    }

    protected override bool Changes()
    {
        if (currentView == null)
            return false;
        return viewNewName != currentView.id
            || editedCamera.pos != currentView.camera.pos
            || editedCamera.rot != currentView.camera.rot
            || editedCamera.fov != currentView.camera.fov
            || editedCarousel != FirstCarousel(currentView)
            || editedPerformer != currentView.performerIndex;
    }

    private void FixedUpdate()
    {
        if (!CanUpdate)
            return;
        // Reloads when the current scene or view was changed outside this window.
        if (IVE_Main.manager.GetCurrentScene() != currentScene || IVE_Main.manager.GetCurrentView() != currentView)
            Reset();
        SetTitle();
    }
}
