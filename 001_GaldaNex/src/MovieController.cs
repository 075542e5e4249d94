/*
 * Drives a movie settings panel built from a UI template. The constructor looks up its toggles,
 * slider and button by element name and turns each user change into a C# event. It also builds a
 * playback toolbar and an apply-on sub-controller. Initialize loads a movie record into the
 * controls without raising those events and switches the controls shown for event movies. Dispose
 * drops all subscribers, disposes the apply-on controller and hides the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class MovieController {
    public event System.Action<bool> OnPlayAwakeValueChanged;
    public event System.Action<float> OnVolumeChanged;
    public event System.Action<bool> OnLoopValueChanged;

    private readonly VisualElement Container;
    private readonly Toggle PlayAwakeToggle;
    private readonly Slider VolumeSlider;
    private readonly Toggle LoopToggle;


    private readonly VisualElement PlayOnContainer;
    private readonly Toggle PlayObjectToggle;
    private readonly Toggle RemoveApplyOnEventEnd;
    public PlayToolbarController ToolbarController { get; private set; }
    public ApplyOnController ApplyOnController { get; private set; }

    private readonly Button PlayOnBtn;
    private readonly VisualElement PlayerToolbarContainer;
    private readonly Label SelectedObjectLabel;

    public MovieController(TemplateContainer template) {
        // The outer template is made visible, but the inner container is hidden at the end of the
        // constructor, so nothing appears until Show is called.
        template.style.display = DisplayStyle.Flex;
        Container = template.Q<VisualElement>("Container");
        PlayAwakeToggle = Container.Q<Toggle>("play-awake_check");
        PlayAwakeToggle.RegisterValueChangedCallback((evt) => {
            OnPlayAwakeValueChanged?.Invoke(evt.newValue);
        });

        VolumeSlider = Container.Q<Slider>("volume");
        VolumeSlider.RegisterValueChangedCallback((evt) => {
            OnVolumeChanged?.Invoke(evt.newValue);
        });

        LoopToggle = Container.Q<Toggle>("loop_check");
        LoopToggle.RegisterValueChangedCallback((evt) => {
            OnLoopValueChanged?.Invoke(evt.newValue);
        });

        PlayOnContainer = Container.Q<VisualElement>("play-on-container");
        SelectedObjectLabel = Container.Q<Label>("selected-obj_label");

        PlayObjectToggle = Container.Q<Toggle>("play-object_check");
        // The apply-on area is updated before listeners are told, so subscribers see the new
        // layout.
        PlayObjectToggle.RegisterValueChangedCallback((evt) => {
            ShowHideApplyOn(evt.newValue);
            OnPlayObjectToggle?.Invoke(evt.newValue);
        });



        PlayOnBtn = Container.Q<Button>("play-on_btn");
        PlayOnBtn.RegisterCallback<ClickEvent>((evt) => {
            OnPlayOnBtn?.Invoke();
        });

        RemoveApplyOnEventEnd = Container.Q<Toggle>("RemoveApplyOnEventEnd");
        RemoveApplyOnEventEnd.RegisterValueChangedCallback((evt) => {
            OnRemoveApplyOnEventEnd?.Invoke(evt.newValue);
        });
        PlayerToolbarContainer = Container.Q<VisualElement>("player_toolbar");
        ToolbarController = new PlayToolbarController(PlayerToolbarContainer,
             false, false, false, false, false, false, false, true, true);

        var playOnDocument = Container.Q<TemplateContainer>("ApplyOnDocument");
        ApplyOnController = new ApplyOnController(playOnDocument);
        // The panel stays hidden until the owner calls Show, normally after Initialize has filled
        // it.
        Container.style.display = DisplayStyle.None;
    }

    public void Initialize(GaldaNex.Movie data) {

        // SetValueWithoutNotify loads stored values without firing the change events, so loading
        // data is not reported back as a user edit.
        PlayAwakeToggle.SetValueWithoutNotify(data.playOnAwake);
        VolumeSlider.SetValueWithoutNotify(data.volume);
        LoopToggle.SetValueWithoutNotify(data.loop);
        PlayObjectToggle.SetValueWithoutNotify(data.applyOnObject);
        RemoveApplyOnEventEnd.SetValueWithoutNotify(data.RemoveApplyOnEventEnd);

        SelectedObjectLabel.text = data.objectToApplyPath;
        ApplyOnController.Initialize(data);
        ToolbarController.SetMovie(data.Ive_Movie);
        // When IsEvent is true, play-awake and loop are hidden and the remove-on-event-end toggle
        // is shown; when it is false, the opposite happens.
        PlayAwakeToggle.style.display = LoopToggle.style.display = data.IsEvent ? DisplayStyle.None : DisplayStyle.Flex;
        RemoveApplyOnEventEnd.style.display = data.IsEvent ? DisplayStyle.Flex : DisplayStyle.None;
        // This must run after the label text is set, because ShowHideApplyOn uses the label length
        // to decide whether to show the apply-on panel.
        ShowHideApplyOn(data.applyOnObject);
    }
    /// <summary>
    /// Hides the apply-on panel first, then shows it again only when mode is true and a path is
    /// shown. For example, mode true with an empty path shows the play-on container but leaves the
    /// panel hidden.
    /// </summary>
    private void ShowHideApplyOn(bool mode) {
        ApplyOnController.Hide();
        if (mode) {
            PlayOnContainer.style.display = DisplayStyle.Flex;
            if (SelectedObjectLabel.text.Length > 0) {
                ApplyOnController.Show();
            }
        } else {
            PlayOnContainer.style.display = DisplayStyle.None;
        }

    }
    public event Action<bool> OnPlayObjectToggle;
    public event Action<bool> OnRemoveApplyOnEventEnd;
    public event Action OnPlayOnBtn;

    /// <summary>
    /// The UI callbacks stay registered, but they invoke the cleared events through ?., so later UI
    /// changes reach no one.
    /// </summary>
    public void Dispose() {
        OnPlayAwakeValueChanged = null;
        OnVolumeChanged = null;
        OnLoopValueChanged = null;

        OnRemoveApplyOnEventEnd = null;
        OnPlayObjectToggle = null;
        OnPlayOnBtn = null;
        ApplyOnController.Dispose();
        Hide();
    }

    public void Show() => Container.style.display = DisplayStyle.Flex;
    public void Hide() => Container.style.display = DisplayStyle.None;
}
