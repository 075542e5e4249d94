/*
 * Controls the depth of field effect from a UI Toolkit panel. Its on/off toggle writes to both the
 * edited environment's settings and the copy on the engine's post-process volume. Apply passes the
 * edit to the shared environment action. Reset restores the edited profile, and Default restores
 * both copies. After each button, the toggle is resynchronised without firing its callback.
 */
using System;
using IVE_PostProcess;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

public class DepthOfFieldController : UIBaseController<DepthOfField>
{
    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;
    /// <summary>
    /// Holds two settings objects: the edited copy received in Initialize and the live copy fetched
    /// from Engine.postProcessVolume.
    /// </summary>
    DepthOfField DepthOfField, EngineDepthOfField;
    Toggle Activate;
    Button Apply, Reset, Default;
    public Action<bool> OnActivate;

    public override string Name => "DepthOfField";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>("activate");
        Activate.RegisterValueChangedCallback((evt) =>
        {
            // Both objects get the new toggle value for their active flag and their enabled
            // override.
            DepthOfField.active = DepthOfField.enabled.value = EngineDepthOfField.active = EngineDepthOfField.enabled.value =
                evt.newValue;
            OnActivate?.Invoke(evt.newValue);
        });

        Apply = document.rootVisualElement.Q<Button>("apply");
        Apply.RegisterCallback<ClickEvent>((_) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.Apply();
            SetComponents();
        }, TrickleDown.NoTrickleDown);
        Reset = document.rootVisualElement.Q<Button>("reset");
        Reset.RegisterCallback<ClickEvent>((_) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.ResetProfile(DepthOfField);
            // The silent refresh below does not trigger the toggle callback, so listeners are
            // notified here with the restored state.
            OnActivate?.Invoke(DepthOfField.active);
            SetComponents();
        }, TrickleDown.NoTrickleDown);
        Default = document.rootVisualElement.Q<Button>("default");
        Default.RegisterCallback<ClickEvent>((_) =>
        {
            DepthOfField.Default();
            EngineDepthOfField.Default();
            OnActivate?.Invoke(DepthOfField.active);
            SetComponents();
        }, TrickleDown.NoTrickleDown);

        base.Start();
    }

    public override void Initialize(DepthOfField depthOfField)
    {
        // Looks up the volume's own depth of field instance before the edited copy is stored and
        // shown.
        Engine.postProcessVolume.profile.TryGetSettings(out EngineDepthOfField);
        DepthOfField = depthOfField;

        SetComponents();
    }

    void SetComponents()
    {
        // Sets the toggle silently so the value does not echo back into the settings.
        Activate.SetValueWithoutNotify(DepthOfField.active);
    }
}
