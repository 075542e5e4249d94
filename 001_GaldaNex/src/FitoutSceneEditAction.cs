/*
 * Manages the scene list and renames the current scene. sceneName holds the current scene's id and
 * sceneNewName holds the pending, sanitized name; Changes is true when the two differ. Adding,
 * switching to the next scene and selecting a scene each first call SaveQuestion and then Reset.
 * Removing a scene needs a confirmation instead. ApplyChanges carries out a rename across the
 * timelines, the voice-command file, the chart data and the manager, then saves.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Windows.Forms;

public class FitoutSceneEditAction : BaseAction
{
    private FitoutEditSceneController controller;
    /// <summary>
    /// Both names are set to the current scene id by Reset, which discards any pending rename.
    /// </summary>
    string sceneName, sceneNewName;

    protected void Start()
    {
        base.Start();
        controller = UIManager.GetWindowController<FitoutEditSceneController>();
        InitWindowController(controller);
        controller.OnAddSceneBtn += OnAddScene;
        controller.OnSceneChanged += OnSelectScene;
        controller.OnNextSceneBtn += OnNextScene;
        controller.OnRemoveSceneBtn += OnRemoveScene;
        controller.OnNameChanged += OnChangeSceneName;
        controller.OnResetBtn += Reset;
        controller.OnApplyBtn += ApplyChanges;
        controller.WindowController.CloseWindowController.OnHideWindow += () => enabled = false;
    }

    public void Open(string id)
    {
        Open();
        controller.SelectSceneDrop.SetValueWithoutNotify(id);
    }

    public override void Open()
    {
        enabled = true;
        Reset();
        UIManager.ShowWindow<FitoutEditSceneController>(10, 50, false);
    }

    /// <summary>
    /// The dropdown is refilled from every scene without raising change events, so OnSelectScene
    /// isn't triggered.
    /// </summary>
    protected override void Reset()
    {
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();

        sceneName = sceneNewName = scene.id;
        adc = "Vuoi salvare le modifiche effettuate della Scena " + sceneName + "?";
        controller.SelectSceneDrop.choices.Clear();

        foreach (GaldaNex.Scene sc in IVE_Main.manager.Scenes)
        {
            controller.SelectSceneDrop.choices.Add(sc.id);
        }

        controller.SelectSceneDrop.SetValueWithoutNotify(scene.id);
        controller.Initialize(false);
        Resetting = false;
    }

    /// <summary>
    /// The new scene is named after the current time down to the second, and its voice file uses
    /// that name; the last scene in the list is then made current.
    /// </summary>
    private void OnAddScene()
    {
        SaveQuestion(true);
        string name = System.DateTime.Now.ToString("yy_MM_dd_H_mm_ss");
        GaldaNex.Scene currentScene = IVE_Main.manager.AddScene(name);
        currentScene.Go.transform.SetParent(IVE_Main.IVE_ROOT.transform);

        string path = Path.Combine(IVE_Main.manager.voiceDir , name + ".xml");
        currentScene.CreateVoiceFile(path);

        IVE_Main.manager.Save();
        IVE_Main.manager.SetScene(IVE_Main.manager.Scenes.Count - 1);

        IVE_Main.manager.AddVoiceCommand("NomeVista", currentScene.viewList[0].id);
        IVE_Main.manager.SaveVoiceCommandFile(true);
        Reset();
    }

    private void OnNextScene()
    {
        SaveQuestion(true);
        IVE_Main.manager.NextScene();
        Reset();
    }

    private void OnSelectScene(string sceneName)
    {
        SaveQuestion(true);
        IVE_Main.manager.SetScene(sceneName);
        Reset();
    }

    private void OnChangeSceneName(string sceneName)
    {
        // Each of backslash, slash, colon, asterisk, question mark, double quote, angle brackets
        // and pipe becomes an underscore, so "a/b:c" becomes "a_b_c"; the name is later used as a
        // file name.
        Regex rgx = new Regex("[\\\\/:*?\"<>|]");
        sceneNewName = rgx.Replace(sceneName, "_");

    }

    void OnRemoveScene()
    {
        // At least one scene always has to remain.
        if (IVE_Main.manager.Scenes.Count <= 1)
        {
            Engine.Message("Non posso rimuovere l'unica scena presente nell'ambiente");
            return;
        }

        if (WindowsMessageBox.Request("Sicuro di voler rimuovere tutta la scena " + sceneName + "?", "Richiesta") == DialogResult.Yes)
            RemoveCallback();
    }

    private void RemoveCallback()
    {
        IVE_Main.manager.RemoveScene(sceneName);
        IVE_Main.manager.Save();
        Reset();
    }

    protected override void ApplyChanges()
    {
        // Saving is cleared on every exit path, including the no-change case and the
        // duplicate-name case.
        if (sceneNewName == sceneName)
        {
            Saving = false;
            return;
        }

        if (IVE_Main.manager.Scenes.Find((x) => x.id == sceneNewName) != null)
        {
            Engine.Message("Esiste gia' una scena di nome " + sceneNewName);
            Saving = false;
            return;
        }

        IVE_Main.manager.GetCurrentScene().environment.PostProcess.SetSceneDir(sceneNewName);

        // A timeline is added once for each matching track, so a timeline with two matching tracks
        // appears twice.
        List<GaldaNex.Timeline> TamT = new List<GaldaNex.Timeline>();
        foreach (GaldaNex.Scene scene in IVE_Main.manager.Scenes)
        {
            foreach (GaldaNex.Timeline Tam in scene.Timelines)
            {
                foreach (GaldaNex.Track track in Tam.Tracks)
                {
                    if(track.Type == GaldaNex.TrackType.Scene && track.Item == sceneName)
                    {
                        track.Item = sceneNewName;
                        TamT.Add(Tam);
                    }   
                }
            }
        }


        // The voice-command file is named after the scene, so it is moved to follow the new name.
        string oldPath = Path.Combine(IVE_Main.manager.voiceDir, sceneName + ".xml");
        string newPath = Path.Combine(IVE_Main.manager.voiceDir, sceneNewName + ".xml");
        // Any other file already at the new path is deleted first because File.Move fails when the
        // destination exists.
        if (File.Exists(newPath) && !string.Equals(oldPath, newPath, System.StringComparison.OrdinalIgnoreCase))
            File.Delete(newPath);
        File.Move(oldPath, newPath);

        IVE_Main.manager.SetSceneName(sceneName, sceneNewName);
        IVE_MainChart.ChartDataManager.RenameScene(sceneName, sceneNewName);
        IVE_Timeline.Instance.InitTimeline(TamT);
        IVE_Main.manager.Save();
        UIManager.MenuBarController.UpdateStatusLabel();
        Reset();
        Engine.Message("Salvata la scena " + sceneNewName);
        Saving = false;
    }

    private void SetTitle()
    {
        string title = "Scene: " + sceneName;
        if (Changes())
            title = "(*)" + title;
        controller.WindowController.SetTitleWindow(title);
    }

    protected override bool Changes()
    {
        return sceneNewName != sceneName;
    }

    private void FixedUpdate()
    {
        if (!CanUpdate)
            return;
        GaldaNex.Scene currScene = IVE_Main.manager.GetCurrentScene();
        // A scene change made elsewhere triggers a Reset, which drops any pending rename; the
        // title is refreshed on every tick.
        if (currScene != null && currScene.id != sceneName)
            Reset();
        SetTitle();
    }


}
