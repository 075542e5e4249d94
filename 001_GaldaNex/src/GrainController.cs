/*
 * Drives the film grain effect from a UI Toolkit panel. The panel's activate toggle mirrors into
 * the edited environment's settings and the engine volume's settings at once. Apply hands off to
 * the shared environment action, Reset restores the edited profile, and Default resets both
 * copies. Every button finishes by silently resynchronising the toggle and, for Reset and Default,
 * raising OnActivate.
 */
using System;
using IVE_PostProcess;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

public class GrainController : UIBaseController<Grain>
{
    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;
    /// <summary>
    /// Grain is the edited copy from Initialize; EngineGrain is the live volume's instance.
    /// </summary>
    Grain Grain, EngineGrain;
    Toggle Activate;
    Button Apply, Reset, Default;
    public Action<bool> OnActivate;

    public override string Name => "Grain";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>("activate");
        Activate.RegisterValueChangedCallback((evt) =>
        {
            // The active flag and enabled override of both objects take the toggle's value
            // together.
            Grain.active = Grain.enabled.value = EngineGrain.active = EngineGrain.enabled.value =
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
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.ResetProfile(Grain);
            // OnActivate is raised by hand because the following refresh updates the toggle
            // without events.
            OnActivate?.Invoke(Grain.active);
            SetComponents();
        }, TrickleDown.NoTrickleDown);
        Default = document.rootVisualElement.Q<Button>("default");
        Default.RegisterCallback<ClickEvent>((_) =>
        {
            Grain.Default();
            EngineGrain.Default();
            OnActivate?.Invoke(Grain.active);
            SetComponents();
        }, TrickleDown.NoTrickleDown);

        base.Start();
    }

    public override void Initialize(Grain grain)
    {
        // Fetches the grain settings from the live volume profile.
        Engine.postProcessVolume.profile.TryGetSettings(out EngineGrain);
        Grain = grain;

        SetComponents();
    }

    void SetComponents()
    {
        // SetValueWithoutNotify keeps this refresh from re-running the toggle callback.
        Activate.SetValueWithoutNotify(Grain.active);
    }
}
