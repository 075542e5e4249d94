/*
 * Lets the user edit the performer attached to the current view. It keeps a saved copy in
 * OriginalPerformer and a working copy in BasePerformer.EditedPerformer. Window and gizmo events
 * change the working copy and the scene object Performer.Go, and ApplyChanges writes the result to
 * both the in-memory scene and its XML before calling Reset. Reset copies the saved settings back
 * over the working copy and rebuilds the camera, the dropdown and the controller fields. Changes
 * compares the two copies, which drives the "(*)" title marker and the guard against switching
 * performer. FixedUpdate watches for a view switch and reloads that view's performer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using UnityEngine;

public class FitoutPerformerAction : BaseAction
{
    /// <summary>
    /// Assigned only in Start, after its wait completes, so Open and the other methods that use it
    /// depend on Start having got that far.
    /// </summary>
    private FitoutPerformerController Controller;
    public readonly BasePerformer BasePerformer = new BasePerformer();

    /// <summary>
    /// Last applied settings of the current view's performer: Reset restores from it, Changes
    /// compares against it, and ApplyChanges and FixedUpdate overwrite it.
    /// </summary>
    private GaldaNex.PerformerSettings OriginalPerformer = new GaldaNex.PerformerSettings();
    private GaldaNex.View CurrentView;
    /// <summary>
    /// Origin used for camera-relative editing: Position adds offsets along the camera axes to this
    /// point.
    /// </summary>
    private Vector3 cameraCoordinateStartPos;
    public override bool GlobalCoordinate => Controller.positionV3Controller.GlobalCoordinate;

    protected IEnumerator Start()
    {
        // Start runs as a coroutine, so base.Start and all the event wiring below happen only once
        // the action manager has started and Performer.Play is available.
        yield return new WaitUntil(() => ActionManager.Instance.Started && Performer.Play);
        base.Start();

        Controller = UIManager.GetWindowController<FitoutPerformerController>();
        BasePerformer.Init(Controller.PerformerWindow);
        InitWindowController(Controller);
        Controller.OnAddNewPerformerBtn += AddNewPerformer;
        Controller.OnAddExistingPerformerBtn += AddExistingPerformer;
        Controller.OnPerformerName += (value) => { BasePerformer.EditedPerformer.name = value; };
        Controller.OnSelectPerformerDrop += (value) => { SelectPerformer(value); };
        Controller.OnCoordinateButtonClicked += (value) => { OnCoordinateButtonClicked(value); };
        Controller.OnPositionChanged += (value) => { Position(value); };
        // Scale is written both to the object and to the working copy, so Changes detects it and
        // ApplyChanges can persist it.
        Controller.OnScaleChanged += (value) =>
        {
            Performer.Go.transform.localScale = value;
            BasePerformer.EditedPerformer.place.scale = value;
            ActionManager.Instance.TransformGizmos.ResetScale();
        };
        // Opening a movie file restarts looping playback through a coroutine instead of playing at
        // once.
        Controller.PerformerWindow.MovieFileBrowser.OnOpenFile += (value) =>  StartCoroutine(Performer.Play.DelayedVideoLoopAndPlay(true));

        // Removal happens only when the confirmation dialog, which names the current view id,
        // returns Yes.
        Controller.OnRemovePerformerBtn += () => { 
            if (WindowsMessageBox.Request("Vuoi rimuovere il Performer di Vista " + CurrentView?.id + "?", "Richiesta") == DialogResult.Yes)
                RemoveConfirmed();
        };

        Controller.OnResetBtn += () => { Reset(); Controller.PerformerWindow.Reset(); }; 
        Controller.OnApplyChangesBtn += () => ApplyChanges(false);

        // Undoes the gizmo subscriptions made in Open, so repeated open and close cycles don't
        // stack handlers; disabling the component also stops FixedUpdate.
        CloseWindowController.OnHideWindow += () =>
        {
            ActionManager.Instance.TransformGizmos.OnDrag -= TransformGizmos_OnDrag;
            ActionManager.Instance.TransformGizmos.OnScale -= TransformGizmos_OnScale;
            ActionManager.Instance.HideAxes();
            enabled = false;
        };
    }

    public void Open(string performer)
    {
        Open();
        Controller.SelectPerformerDrop.value = performer;
    }

    /// <summary>
    /// Gizmo handlers are added on every Open and removed only by the hide-window handler, then the
    /// current view's performer is loaded before the window is shown.
    /// </summary>
    public override void Open()
    {
        enabled = true;
        ActionManager.Instance.TransformGizmos.OnDrag += TransformGizmos_OnDrag;
        ActionManager.Instance.TransformGizmos.OnScale += TransformGizmos_OnScale;
        InitPerformerIstance();
        UIManager.ShowWindow<FitoutPerformerController>(10, 50, false);
    }

    /// <summary>
    /// A playing movie is paused first, the working copy and the object's transform are restored
    /// from OriginalPerformer, and the UI is rebuilt from that state; playback then restarts
    /// through a coroutine.
    /// </summary>
    protected override void Reset()
    {
        if (BasePerformer.EditedPerformer.TypeIsMovie)
            Performer.Play.videoPlayer.Pause();

        BasePerformer.EditedPerformer.CopyFrom(OriginalPerformer);
        Performer.Go.transform.position = BasePerformer.EditedPerformer.place.pos;
        Performer.Go.transform.localScale = BasePerformer.EditedPerformer.place.scale;

        InitPerformerCamera();
        InitPerformerList();
        Controller.Initialize(BasePerformer.EditedPerformer);

        Performer.Play.ResetMovieSize();
        Performer.Play.Flip(BasePerformer.EditedPerformer.flip);
        // Save prompt text, rebuilt here so it names the view that is current at this Reset.
        adc = "Vuoi salvare le modifiche del Performer di Vista " + CurrentView?.id + "?";
        Resetting = false;
        StartCoroutine(Performer.Play.DelayedVideoLoopAndPlay(true));
    }

    private void SetTitle()
    {
        string title = "No Performer Selected";
        // The performer name appears only when a scene object exists and the dropdown has a
        // selection.
        if (Performer.Go != null && Controller.SelectPerformerDrop.index >= 0)
            title = "Performer: " + Controller.SelectPerformerDrop.value;
        if (Changes())
            title = "(*)" + title;
        Controller.WindowController.SetTitleWindow(title);
    }

    public void InitPerformerCamera()
    {
        PerformerActivate();
        BasePerformer.InitCameraMode();
    }

    /// <summary>
    /// The camera parameters are read from the stored description first, because the mode is then
    /// derived from those parameters; the working copy is then a new object filled from the saved
    /// copy.
    /// </summary>
    private void InitPerformerIstance()
    {
        CurrentView = IVE_Main.manager.GetCurrentView();
        OriginalPerformer.CopyFrom(CurrentView.GetPerformer());
        OriginalPerformer.camera.GetParameterFromDescription();
        OriginalPerformer.camera.GetModeFromParameter();
        BasePerformer.EditedPerformer = new GaldaNex.PerformerSettings();
        BasePerformer.EditedPerformer.CopyFrom(OriginalPerformer);
        Reset();
    }

    /// <summary>
    /// The dropdown is rebuilt from performer names; the drag axes appear only if the scene has at
    /// least one performer.
    /// </summary>
    private void InitPerformerList()
    {
        Controller.SelectPerformerDrop.choices.Clear();
        List<GaldaNex.PerformerSettings> performers = IVE_Main.manager.GetCurrentScene().performers;
        foreach (GaldaNex.PerformerSettings performer in performers)
        {
            Controller.SelectPerformerDrop.choices.Add(performer.name);
        }
        if (performers.Count > 0)
            ShowAxes();
        else
            ActionManager.Instance.HideAxes();
    }

    private void ShowAxes()
    {
        ActionManager.Instance.SetObjectToDrag(Performer.Go, true, false, true, 0.5f);
        ActionManager.Instance.TransformGizmos.ShowRotation(false);
    }

    /// <summary>
    /// An index below zero means the view has no performer, so the player hides it; with no scene
    /// object nothing happens.
    /// </summary>
    private void PerformerActivate()
    {
        if (Performer.Go == null)
            return;
        if (BasePerformer.EditedPerformer.index >= 0)
        {
            Performer.Play.ShowPerformer();
            Performer.Play.SetPerformer(BasePerformer.EditedPerformer, false, true);
        }
        else
            Performer.Play.HidePerformer();
    }

    /// <summary>
    /// The working copy is replaced with default settings, and ApplyChanges then takes its removal
    /// branch whenever their index is below zero.
    /// </summary>
    private void RemoveConfirmed()
    {
        if (BasePerformer.EditedPerformer.TypeIsMovie)
            Performer.Play.videoPlayer.Pause();

        BasePerformer.EditedPerformer = new GaldaNex.PerformerSettings();
        PerformerActivate();
        InitPerformerList();
        ApplyChanges(false);
    }

    /// <summary>
    /// The performer's XML element and list entry are deleted only when no view of the scene still
    /// refers to its index.
    /// </summary>
    private void RemovePerformer(int viewPerformerIndex)
    {
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        if (PerformerOnView(scene, viewPerformerIndex))
            return;
        // The attribute text is compared with the index as a string, so index 3 matches index="3".
        XElement perf = IVE_Main.manager.GetSceneElement(scene.id).Elements("performer").Where(x => x.Attribute("index").Value == viewPerformerIndex.ToString()).FirstOrDefault();
        if (perf != null)
            perf.Remove();
        int index = scene.performers.FindIndex(x => x.index == viewPerformerIndex);
        if (index >= 0)
            scene.performers.RemoveAt(index);
    }

    private bool PerformerOnView(GaldaNex.Scene scene, int viewPerformerIndex)
    {
        if (viewPerformerIndex < 0)
            return false;
        foreach (GaldaNex.View view in scene.viewList)
        {
            if (view.performerIndex == viewPerformerIndex)
                return true;
        }
        return false;
    }

    /// <summary>
    /// With no performers in the scene this acts like AddNewPerformer; otherwise it copies
    /// performer 0, whose index already exists, so ApplyChanges updates that entry instead of
    /// appending it.
    /// </summary>
    private void AddExistingPerformer()
    {
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        if (scene.performers.Count == 0)
            AddPerformerToScene(scene);
        else
            BasePerformer.EditedPerformer.CopyFrom(scene.performers[0]);

        SetCurrentPerformer();
        ApplyChanges(true);
    }
    private void AddNewPerformer()
    {
        AddPerformerToScene();

        SetCurrentPerformer();
        ApplyChanges(true);
    }


    /// <summary>
    /// The new performer is placed two units in front of the main camera.
    /// </summary>
    private void AddPerformerToScene(GaldaNex.Scene scene = null)
    {
        if (scene == null)
            scene = IVE_Main.manager.GetCurrentScene();

        // The new index is the lowest free one; with performers 0 and 1 present it becomes 2.
        GaldaNex.PerformerSettings newPreformer = new GaldaNex.PerformerSettings()
        {
            name = "New Performer",
            index = PerformerFreeIndex(scene),
        };
        newPreformer.place.pos = Camera.main.transform.position + Camera.main.transform.forward * 2;
        BasePerformer.EditedPerformer.CopyFrom(newPreformer);
    }

    private void SetCurrentPerformer()
    {
        Controller.positionV3Controller.SetValue(BasePerformer.EditedPerformer.place.pos);
        Controller.scaleV3Controller.SetValue(BasePerformer.EditedPerformer.place.scale);
        PerformerActivate();
        InitPerformerList();
    }

    /// <summary>
    /// Indices from 0 up to Count - 1 are tried in order, so with indices {0, 2} the result is 1;
    /// when none is free, Count is returned.
    /// </summary>
    private int PerformerFreeIndex(GaldaNex.Scene scene)
    {
        for (int i = 0; i < scene.performers.Count; i++)
        {
            if (scene.performers.FindIndex(x => x.index == i) < 0)
                return i;
        }
        return scene.performers.Count;
    }

    /// <summary>
    /// While the working copy differs from the saved one, switching is refused and the dropdown is
    /// silently set back to the saved name.
    /// </summary>
    private void SelectPerformer(string value)
    {
        if (Changes())
        {
            Engine.Message("Non puoi cambiare il Performer mentre vi sono modifiche in corso.\r\n" +
                "Bisogna prima applicare le modifiche (ApplyChanges)\r\n" +
                    "o tornare alla situazione precedente (Reset)");
            Controller.SelectPerformerDrop.SetValueWithoutNotify(OriginalPerformer.name);
            return;
        }

        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        // The performer is looked up by name, so with duplicate names the first match is used.
        int index = scene.performers.FindIndex(x => x.name == value);
        BasePerformer.EditedPerformer.CopyFrom(scene.GetPerformer(index));
        Controller.PerformerWindow.SelectLiveCameraDrop.index = BasePerformer.EditedPerformer.camera.LiveCameraIndex;

        BasePerformer.EditedPerformer.place.SetTransform(Performer.Go.transform);
        Controller.positionV3Controller.SetValue(BasePerformer.EditedPerformer.place.pos);
        Controller.scaleV3Controller.SetValue(BasePerformer.EditedPerformer.place.scale);
        Controller.PerformerNameField.SetValueWithoutNotify(BasePerformer.EditedPerformer.name);
        BasePerformer.UpdateCamera();
    }

    /// <summary>
    /// In global mode the fields show the world position; otherwise the current position becomes
    /// the origin and the fields show zero offsets.
    /// </summary>
    private void OnCoordinateButtonClicked(bool global)
    {

        if (global)
        {
            Controller.positionV3Controller.SetValue(Performer.Go.transform.position);
        }
        else
        {
            cameraCoordinateStartPos = Performer.Go.transform.position;
            Controller.positionV3Controller.SetValue(Vector3.zero);
        }
    }

    /// <summary>
    /// In local mode, with the start position at (1,0,0), the camera's right axis along +X and a
    /// value of (2,0,0), the result is (3,0,0); the gizmo is then moved to follow the performer.
    /// </summary>
    private void Position(Vector3 value)
    {
        if (GlobalCoordinate)
        {
            BasePerformer.EditedPerformer.place.pos = value;
            Performer.Go.transform.position = value;
        }
        else
        {
            Vector3 posz = cameraCoordinateStartPos
                + Camera.main.transform.right.normalized * value.x
                + Camera.main.transform.up.normalized * value.y
                + Camera.main.transform.forward.normalized * value.z;
            BasePerformer.EditedPerformer.place.pos = posz;
            Performer.Go.transform.position = posz;
        }
        ActionManager.Instance.TransformGizmos.transform.position = BasePerformer.EditedPerformer.place.pos;
    }

    /// <summary>
    /// A drag reports a world position, so the field is first switched back to global coordinates
    /// before it is shown.
    /// </summary>
    private void TransformGizmos_OnDrag(Vector3 value)
    {
        if (!GlobalCoordinate)
            Controller.positionV3Controller.ResetGlobalCoordinate();
        BasePerformer.EditedPerformer.place.pos = value;
        Controller.positionV3Controller.SetValue(value);
    }

    private void TransformGizmos_OnScale(Vector3 value)
    {
        BasePerformer.EditedPerformer.place.scale = value;
        Controller.scaleV3Controller.SetValue(value);
    }

    protected override void ApplyChanges()
    {
        ApplyChanges(false);
    }

    /// <summary>
    /// The view's performer element is always replaced, and the view index is set before
    /// RemovePerformer runs, so the current view no longer counts as a user of the old performer.
    /// </summary>
    private void ApplyChanges(bool added)
    {
        XElement currView = IVE_Main.manager.GetCurrentViewElement();

        XElement perf = currView.Element("performer");
        if (perf != null)
            perf.Remove();
        
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        CurrentView.performerIndex = BasePerformer.EditedPerformer.index;
        if (BasePerformer.EditedPerformer.index < 0)
        {
            RemovePerformer(OriginalPerformer.index);
        }
        else
        {
            // A performer already in the scene list is updated, not added again.
            if (added && scene.performers.FindIndex(x => x.index == BasePerformer.EditedPerformer.index) < 0)
            {
                GaldaNex.PerformerSettings addedPerformer = new GaldaNex.PerformerSettings();
                addedPerformer.CopyFrom(BasePerformer.EditedPerformer);
                scene.performers.Add(addedPerformer);
            }
            else
            {
                var p = scene.performers.Find(x => x.index == BasePerformer.EditedPerformer.index);
                p?.CopyFrom(BasePerformer.EditedPerformer);
            }

            perf = new XElement("performer");
            perf.Add(new XAttribute("index", BasePerformer.EditedPerformer.index));
            currView.Add(perf);
            XElement scElement = IVE_Main.manager.GetSceneElement(scene.id);
            XElement e = scElement.Elements("performer").Where(x => x.Attribute("index").Value == BasePerformer.EditedPerformer.index.ToString()).FirstOrDefault();
            if (e == null)
                scElement.Element("Views").AddBeforeSelf(BasePerformer.EditedPerformer.GetElement());
            else
            {
                // The new element is inserted before the old one is removed, so it keeps the old
                // element's position.
                e.AddBeforeSelf(BasePerformer.EditedPerformer.GetElement());
                e.Remove();
            }
        }

        scene.UpdateLoudnessElements();
        IVE_Main.manager.Save();
        // After saving, the saved copy matches the working copy, so Changes returns false until
        // the next edit.
        OriginalPerformer.CopyFrom(BasePerformer.EditedPerformer);
        if (OriginalPerformer.index >= 0)
        {
            if (added)
                Engine.Message("Aggiunto il Performer alla Vista " + CurrentView.id);
            else
                Engine.Message("Salvate le modifiche del Performer di Vista " + CurrentView.id);
        }
        else
            Engine.Message("Eliminato il Performer dalla Vista " + CurrentView.id);

        Reset();
    }

    protected override bool Changes()
    {
        // This relies on PerformerSettings.Equals to compare every persisted field.
        if (OriginalPerformer.Equals(BasePerformer.EditedPerformer))
            return false;
        return true;
    }


    /// <summary>
    /// On a view switch, pending edits are offered for saving while CurrentView still points to the
    /// old view; the new view's performer, or default settings, then becomes the saved copy.
    /// </summary>
    private void FixedUpdate()
    {
        if (!CanUpdate)
            return;

        GaldaNex.View newView = IVE_Main.manager.GetCurrentView();
        if (CurrentView != newView)
        {
            if (Changes())
                SaveQuestion(true);
            CurrentView = newView;
            if (CurrentView.performerIndex >= 0)
                OriginalPerformer.CopyFrom(CurrentView.GetPerformer());
            else
                OriginalPerformer = new GaldaNex.PerformerSettings();
            Reset();
        }

        SetTitle();
    }

}
