/*
 * Runs the chroma key editing window. It loads the chroma key preset of the performer now in focus
 * and keeps an edited copy beside the original. Every edit is pushed to the live performer
 * preview. On apply, remove or window hide, message boxes ask whether to overwrite, save under a
 * new name or revert. Start wires the controller events to the handlers, and Open or
 * OpenFromPerformerController then runs Reset, which picks the performer and fills both copies
 * through Init. While the component is enabled, FixedUpdate reclassifies the edit into STATUS,
 * which ApplyChanges and OnHideWindow read. When a save changes a preset's id, the references in
 * every scene's performers, XML and timeline events are rewritten to the new id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using BaseField = UnityEngine.UIElements.BaseField<string>;

public class ChromaKeyAction : BaseAction {
    FitoutChromaKeyController controller;
    /// <summary>
    /// Working copy shown in the window; OnValueChanged replaces it with a fresh object from
    /// controller.Get(), so it is not always the instance Init created.
    /// </summary>
    GaldaNex.ChromaKey EditedSettings;
    /// <summary>
    /// Preset as returned by the manager at the last Init; its Id.Name is the old name used to find
    /// references when a preset is renamed or copied.
    /// </summary>
    GaldaNex.ChromaKey OriginalSettings;
    GaldaNex.PerformerSettings CurrentPerformer;
    /// <summary>
    /// Set by the two open entry points; when true the type selector is disabled and ApplyChanges
    /// skips both the duplicate-name check and the overwrite-or-new-name question.
    /// </summary>
    bool OpenedFromPerformerController;

    string ChromaId { get { return EditedSettings.Id.Description; } }

    string saveMsg { get { return "Vuoi salvare le nuove impostazioni del Chroma Key " + ChromaId + " ?"; } }

    void Start() {
        base.Start();
        controller = UIManager.GetWindowController<FitoutChromaKeyController>();
        InitWindowController(controller);

        // Replaces the OnHide handler with OnHideWindow; removing a delegate that was never
        // attached has no effect in C#.
        this.CloseWindowController.OnHideWindow -= OnHide;
        this.CloseWindowController.OnHideWindow += OnHideWindow;

        controller.OnTypeSelected += OnSelectChromaType;
        controller.OnNameSelected += OnSelectChromaKey;
        controller.OnValueChanged += OnValueChanged;

        controller.OnApplyBtn += ApplyChanges;
        controller.OnResetBtn += Reset;
        controller.OnRemoveBtn += Remove;
    }

    public void OpenFromPerformerController() {
        OpenedFromPerformerController = true;
        InternalOpen();
    }

    public override void Open() {
        OpenedFromPerformerController = false;
        InternalOpen();
    }

    /// <summary>
    /// The performer source is chosen by priority: the performer being edited in the performer
    /// window, else the performer of the selected timeline event, else the one currently playing.
    /// ResetChromaKey must run before Init, because it moves the manager's selection to that
    /// performer's preset, which Init then reads back as the original.
    /// </summary>
    protected override void Reset() {
        if(ActionManager.Instance.FitoutPerformerAction.IsOpen)
            CurrentPerformer = ActionManager.Instance.FitoutPerformerAction.BasePerformer.EditedPerformer;
        else if(ActionManager.Instance.TimeLineAction.IsOpen && ActionManager.Instance.TimeLineAction.currentEvent != null)
            CurrentPerformer = ActionManager.Instance.TimeLineAction.currentEvent.Performer;
        else
            CurrentPerformer = Performer.Play.CurrentSettings;

        ResetChromaKey();
        Performer.Play.SetPerformer(CurrentPerformer, false, true);
        Init();
        controller.Initialize(EditedSettings);
        Resetting = false;
    }

    void InternalOpen() {
        // Enabling the component lets FixedUpdate track changes while the window is open;
        // OnHideWindow disables it again.
        enabled = true;
        Reset();
        if(controller.IsWindowHide)
            UIManager.ShowWindow<FitoutChromaKeyController>(10f, 50f, false);
        // The type can only be switched when the window was opened on its own, not from the
        // performer window.
        controller.EnableType(!OpenedFromPerformerController);
        Performer.Play.VideoLoopAndPlay(true);
    }

    /// <summary>
    /// Copying keeps OriginalSettings untouched by edits, so Changes can compare the two.
    /// </summary>
    void Init() {
        OriginalSettings = IVE_Main.manager.GetChromaKey();
        EditedSettings = new GaldaNex.ChromaKey();
        EditedSettings.CopyFrom(OriginalSettings);
    }

    void OnHideWindow() {
        if(wantsToQuit) return;
        // Pending edits go through ApplyChanges with its prompts. The video loop stops only if the
        // performer window is hidden as well, since both windows drive the same playback.
        if(STATUS != EditingStatus.UnChanged) ApplyChanges();
        if(UIManager.GetWindowController<FitoutPerformerController>().IsWindowHide)
            Performer.Play.VideoLoopAndPlay(false);
        enabled = false;
    }

    /// <summary>
    /// Switching type always lands on that type's preset named "Default"; the id passed in is
    /// modified before use.
    /// </summary>
    void OnSelectChromaType(GaldaNex.ChromaKeyId id) {
        id.Name = "Default";
        OnSelectChromaKey(id);
    }

    /// <summary>
    /// The manager's selection changes first, so Init loads the newly chosen preset as both
    /// original and edited copy.
    /// </summary>
    void OnSelectChromaKey(GaldaNex.ChromaKeyId id) {
        IVE_Main.manager.SetChromaKey(id);
        Init();
        Performer.SetChromaKey(EditedSettings);
        controller.Initialize(EditedSettings);
    }

    /// <summary>
    /// Each control change rereads all values from the controls and previews them at once.
    /// </summary>
    void OnValueChanged() {
        EditedSettings = controller.Get();
        Performer.SetChromaKey(EditedSettings);
    }

    void ResetChromaKey() {
        // The manager's SetChromaKey both selects the performer's stored preset and returns the
        // settings that are previewed; with no performer nothing changes.
        if(CurrentPerformer != null) Performer.SetChromaKey(IVE_Main.manager.SetChromaKey(CurrentPerformer.chromaKeyId));
    }

    /// <summary>
    /// Every exit path clears Saving, including the early returns.
    /// </summary>
    protected override void ApplyChanges() {
        if(STATUS == EditingStatus.UnChanged) {
            WindowsMessageBox.Show("Nessuna modifica effettuata sul Chroma Key " + ChromaId, "Informazione", WindowsMessageBox.Type.IconInformation);
            Saving = false;
            return;
        }
        // A preset whose values match its type's Default preset, name aside, is not saved.
        if(AsDefaultParameter()) { Saving = false; return; }

        if(OpenedFromPerformerController) {
            // Default presets cannot be overwritten: Yes saves the controls' values under a
            // generated name, No reverts to the performer's stored preset, and any other answer
            // leaves the edits in place.
            if(EditedSettings.Id.IsDefault) {
                var result = WindowsMessageBox.Request("Il Chroma Key " + ChromaId + " non puo' essere sovrascritto." + Environment.NewLine + "Vuoi aggiungere un nuovo Chroma Key?", "Richiesta");
                if(result == System.Windows.Forms.DialogResult.Yes) OverWriteChromaKey(System.Windows.Forms.DialogResult.No);
                else if(result == System.Windows.Forms.DialogResult.No) ResetChromaKey();
            } else {
                var result = WindowsMessageBox.Request(saveMsg, "Richiesta");
                // Passing the current name as the old name overwrites the preset in place without
                // rewriting any references.
                if(result == System.Windows.Forms.DialogResult.Yes) SaveChromaKey(controller.Get(), true, EditedSettings.Id.Name);
                else if(result == System.Windows.Forms.DialogResult.No) ResetChromaKey();
            }
            Saving = false;
            return;
        }

        //verifico che non esista gia un altro chromakey con lo stesso nome
        if(OriginalSettings.Id.Name != controller.RenameChroma.value) {
            var settings = IVE_Main.manager.ChromaKeys.Find(x => x.Id.ItsMe(EditedSettings.Id.Type, controller.RenameChroma.value));
            if(settings != null) {
                WindowsMessageBox.Show(string.Format("Esiste gia' un Chroma Key di tipo {0} e nome {1}", EditedSettings.Id.Type, controller.RenameChroma.value), "Informazione", WindowsMessageBox.Type.IconInformation);
                Saving = false;
                return;
            }
        }

        if(EditedSettings.Id.IsDefault) {
            var result = WindowsMessageBox.Request("Il Chroma Key " + ChromaId + " non puo' essere sovrascritto." + Environment.NewLine + "Vuoi aggiungere un nuovo Chroma Key?", "Richiesta");
            if(result == System.Windows.Forms.DialogResult.Yes) OverWriteChromaKey(System.Windows.Forms.DialogResult.No);
            else if(result == System.Windows.Forms.DialogResult.No) ResetChromaKey();
        } else {
            var result = WindowsMessageBox.Request(saveMsg, "Richiesta");
            if(result == System.Windows.Forms.DialogResult.Yes) {
                // Second question: Yes overwrites the original preset, No saves a copy under a
                // generated name. OverWriteChromaKey treats every answer except No as overwrite.
                result = WindowsMessageBox.Request("Vuoi sovrascrivere il Chroma Key " + ChromaId + " (SI) o salvarlo con un nuovo nome (NO) ?", "Richiesta");
                OverWriteChromaKey(result);
            } else if(result == System.Windows.Forms.DialogResult.No) {
                ResetChromaKey();
            }
        }
        Saving = false;
    }

    bool AsDefaultParameter() {
        //verifico se i parametri del chroma che sto modificando coincidono col default, nel caso mi fermo
        var defaults = IVE_Main.manager.ChromaKeys.Find(x => x.Id.ItsMe(EditedSettings.Id.Type, "Default"));
        // EqualsButName ignores the name, so a renamed copy of Default still counts as equal.
        if(defaults != null && EditedSettings.EqualsButName(defaults)) {
            WindowsMessageBox.Show("Inutile salvare il Chroma Key " + ChromaId + " in quanto ha gli stessi parametri del default", "Informazione", WindowsMessageBox.Type.IconInformation);
            return true;
        }

        return false;
    }

    void OverWriteChromaKey(System.Windows.Forms.DialogResult button) {
        // Only an explicit No means "save as new"; Yes, Cancel or any other value keeps overwrite
        // on.
        bool overwrite = button != System.Windows.Forms.DialogResult.No;

        //se non voglio sovrascrivere o sto modificando il default, genero un nuovo nome
        GaldaNex.ChromaKey chromakey = controller.Get();
        // The generated name is the current time as two-digit year, month, day, hour, minutes and
        // seconds joined by underscores. A preset named Default is always renamed this way, even
        // when overwrite was asked.
        if(!overwrite || chromakey.Id.Name == "Default") chromakey.Id.Name = DateTime.Now.ToString("yy_MM_dd_H_mm_ss");

        // References are rewritten only when the saved id differs from the original, which covers
        // both a rename and a new timestamp name.
        if(!chromakey.Id.Equals(OriginalSettings.Id)) {
            foreach(GaldaNex.Scene scene in IVE_Main.manager.Scenes) {
                // Performers are updated twice: the in-memory settings, and the scene XML, where
                // each "performer" element may hold a "ChromaKey" child with Type and Name
                // attributes.
                XElement sceneElement = IVE_Main.manager.GetSceneElement(scene.id);
                foreach(GaldaNex.PerformerSettings performer in scene.performers) {
                    // Matching uses the original name, not the new one, so performers pointing at
                    // the old name are moved to the new id before the preset is saved.
                    if(performer.chromaKeyId.ItsMe(chromakey.Id.Type, OriginalSettings.Id.Name))
                        performer.chromaKeyId.CopyFrom(chromakey.Id);
                }
                foreach(XElement performer in sceneElement.Elements("performer")) {
                    XElement ChromaKey = performer.Element("ChromaKey");
                    if(ChromaKey != null && ChromaKey.Attribute("Type").Value == chromakey.Id.Type.ToString() && ChromaKey.Attribute("Name").Value == OriginalSettings.Id.Name) {
                        ChromaKey.SetAttributeValue("Name", chromakey.Id.Name);
                    }
                }
                // Only timelines with at least one matching event have their XML element, found by
                // id, replaced with a fresh serialization; timelines with no match are untouched.
                XElement timelinesElement = sceneElement.Element("Timelines");
                foreach(var timeline in scene.Timelines) {
                    bool updated = false;
                    foreach(GaldaNex.Event evt in timeline.OrderedEvents) {
                        if(evt.Type == GaldaNex.EventType.Performer && evt.Performer.chromaKeyId.ItsMe(chromakey.Id.Type, OriginalSettings.Id.Name)) {
                            evt.Performer.chromaKeyId.CopyFrom(chromakey.Id);
                            updated = true;
                        }
                    }
                    if(updated) timelinesElement.Descendants("timeline").FirstOrDefault(el => el.Attribute("id")?.Value == timeline.id)?.ReplaceWith(timeline.GetElement());
                }
            }
        }

        // The original name lets the manager find the preset being replaced or copied.
        SaveChromaKey(chromakey, overwrite, OriginalSettings.Id.Name);
    }

    /// <summary>
    /// After saving, Reset reloads state from the current performer. The performer window's name
    /// dropdown is then rebuilt for the saved type and set to the new name without raising its
    /// change event.
    /// </summary>
    void SaveChromaKey(GaldaNex.ChromaKey chromakey, bool overwrite, string oldName) {
        IVE_Main.manager.SaveChromaKey(chromakey, overwrite, oldName);
        WindowsMessageBox.Show("Salvate le impostazioni del Chroma Key " + chromakey.Id.Description, "Informazione", WindowsMessageBox.Type.IconInformation);
        Reset();
        var performerController = UIManager.GetWindowController<FitoutPerformerController>();
        performerController.PerformerWindow.UpdateChromaKeyName(chromakey.Id.Type);
        performerController.PerformerWindow.ChromaKeyNameDrop.SetValueWithoutNotify(chromakey.Id.Name);
    }

    /// <summary>
    /// Finds the current performer's XML element in the current scene by its index attribute and
    /// swaps in a fresh serialization at the same position, then saves; with no match nothing is
    /// written.
    /// </summary>
    void SavePerformerChromaKey() {
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        var foundPerformer = IVE_Main.manager.GetSceneElement(scene.id).Elements("performer").Where(x => x.Attribute("index").Value == CurrentPerformer.index.ToString()).FirstOrDefault();
        if(foundPerformer == null) {
            return;
        }
        foundPerformer.AddBeforeSelf(CurrentPerformer.GetElement());
        foundPerformer.Remove();
        IVE_Main.manager.Save();
    }

    /// <summary>
    /// Removal is refused for Default presets and for presets still used by any scene performer or
    /// performer event; the message lists each user.
    /// </summary>
    void Remove() {
        if(EditedSettings.Id.IsDefault) {
            WindowsMessageBox.Show("Non e' possibile rimuovere il ChromaKey " + ChromaId, "Informazione", WindowsMessageBox.Type.IconInformation);
            return;
        }

        string elements = "";
        foreach(GaldaNex.Scene scene in IVE_Main.manager.Scenes) {
            IVE_Main.manager.GetSceneElement(scene.id);

            foreach(GaldaNex.PerformerSettings performer in scene.performers)
                if(performer.chromaKeyId.Equals(EditedSettings.Id))
                    elements += performer.name + " di " + scene.id + Environment.NewLine;
            foreach(var timeline in scene.Timelines) {
                foreach(GaldaNex.Event evt in timeline.OrderedEvents) {
                    if(evt.Type == GaldaNex.EventType.Performer && evt.Performer.chromaKeyId.Equals(EditedSettings.Id))
                        elements += "Evento Performer della " + timeline.id + " di " + scene.id + Environment.NewLine;
                }
            }
        }
        if(elements.Length > 0) {
            WindowsMessageBox.Show("Non e' possibile rimuovere il ChromaKey" + Environment.NewLine +
                ChromaId + Environment.NewLine +
                "in quanto assegnato ai seguenti elementi:" + Environment.NewLine +
                elements, "Informazione", WindowsMessageBox.Type.IconInformation);
            return;
        }

        var result = WindowsMessageBox.Request("Sicuro di voler rimuovere il Chroma Key " + ChromaId + " ?", "Richiesta");
        if(result == System.Windows.Forms.DialogResult.Yes) RemoveCallback();
    }

    void RemoveCallback() {
        // The fallback is the first preset of the same type in the manager's list; it is previewed
        // right away.
        GaldaNex.ChromaKey defaults = IVE_Main.manager.ChromaKeys.Find(x => x.Id.Type == EditedSettings.Id.Type);
        Performer.SetChromaKey(defaults);

        // A current performer that points at the removed preset is moved to the fallback and
        // written to the scene before the preset is removed.
        if(CurrentPerformer != null && CurrentPerformer.chromaKeyId.Equals(EditedSettings.Id)) {
            CurrentPerformer.chromaKeyId.CopyFrom(defaults.Id);
            SavePerformerChromaKey();
        }
        IVE_Main.manager.RemoveChromaKey();

        WindowsMessageBox.Show("Rimosso il Chroma Key " + ChromaId, "Informazione", WindowsMessageBox.Type.IconInformation);
        Reset();
    }

    bool OnlyRenamed {
        get {
            return OriginalSettings.EqualsButName(EditedSettings);
        }
    }

    /// <summary>
    /// Checks run in a fixed order. Missing copies give UnChanged. Copies equal apart from the name
    /// give OnlyNameChanged, and the later checks are skipped. Other differences give
    /// CompletlyChanged, unless the edited copy equals the stored preset with the same id, which
    /// gives OnlyNameChanged. Otherwise a rename flagged by the controller gives OnlyRenamed.
    /// </summary>
    protected override bool Changes() {
        if(EditedSettings == null || OriginalSettings == null) {
            STATUS = EditingStatus.UnChanged;
            return false;
        }

        if(OnlyRenamed) {
            STATUS = EditingStatus.OnlyNameChanged;
            return true;
        }
        if(!OriginalSettings.Equals(EditedSettings)) {
            GaldaNex.ChromaKey alreadyExisting = IVE_Main.manager.ChromaKeys.Find(x => x.Id.Equals(EditedSettings.Id));
            if(EditedSettings.Equals(alreadyExisting)) STATUS = EditingStatus.OnlyNameChanged;
            else STATUS = EditingStatus.CompletlyChanged;
            return true;
        }

        if(controller.Renamed) {
            STATUS = EditingStatus.OnlyRenamed;
            return true;
        }

        STATUS = EditingStatus.UnChanged;
        return false;
    }

    public enum EditingStatus { UnChanged, CompletlyChanged, OnlyRenamed, OnlyNameChanged }

    public EditingStatus STATUS;

    void SetTitle() {
        string title = "Chroma Key: " + ChromaId;
        if(STATUS != EditingStatus.UnChanged) title = "(*)" + title;
        controller.WindowController.SetTitleWindow(title);
    }

    /// <summary>
    /// Runs each fixed step while enabled. It is skipped until Init has run or while CanUpdate is
    /// false, then refreshes STATUS and prefixes the window title with "(*)" when there are pending
    /// changes.
    /// </summary>
    void FixedUpdate() {
        if(OriginalSettings == null || !CanUpdate) return;
        Changes();
        SetTitle();
    }
}
