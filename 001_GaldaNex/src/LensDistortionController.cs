/*
 * Connects a lens distortion panel to two copies of the effect's settings: one in the environment
 * being edited and one on the engine's live post-process volume. Only an activate toggle is
 * exposed, and it writes to both copies. Start wires the toggle and the Apply, Reset and Default
 * buttons. Initialize must follow, supplying both settings objects and filling the toggle.
 */
using System;
using IVE_PostProcess;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;
using UniTask = Cysharp.Threading.Tasks.UniTask;

public class LensDistortionController : UIBaseController<LensDistortion>
{
    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;
    /// <summary>
    /// The edited settings are passed to Initialize; the engine settings are fetched from the
    /// post-process volume there.
    /// </summary>
    LensDistortion LensDistortion, EngineLensDistortion;
    Toggle Activate;
    Button Apply, Reset, Default;
    public Action<bool> OnActivate;

    public override string Name => "LensDistortion";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>("activate");
        Activate.RegisterValueChangedCallback((evt) =>
        {
            // Sets the active flag and enabled override on both copies to the toggle's new value
            // in one chained assignment.
            LensDistortion.active = LensDistortion.enabled.value = EngineLensDistortion.active = EngineLensDistortion.enabled.value =
                evt.newValue;
            OnActivate?.Invoke(evt.newValue);
        });

        Apply = document.rootVisualElement.Q<Button>("apply");
        Apply.RegisterCallback<ClickEvent>((_) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.Apply();
            // Re-reads the toggle from the edited settings after the environment action applies.
            SetComponents();
        }, TrickleDown.NoTrickleDown);
        Reset = document.rootVisualElement.Q<Button>("reset");
        Reset.RegisterCallback<ClickEvent>((_) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.ResetProfile(LensDistortion);
            // The restored state is reported through OnActivate, because SetComponents changes the
            // toggle without raising its event.
            OnActivate?.Invoke(LensDistortion.active);
            SetComponents();
        }, TrickleDown.NoTrickleDown);
        Default = document.rootVisualElement.Q<Button>("default");
        Default.RegisterCallback<ClickEvent>((_) =>
        {
            LensDistortion.Default();
            // Both copies are defaulted, so the live view changes immediately without a separate
            // Apply.
            EngineLensDistortion.Default();
            OnActivate?.Invoke(LensDistortion.active);
            SetComponents();
        }, TrickleDown.NoTrickleDown);

        base.Start();
    }

    public override void Initialize(LensDistortion lensDistortion)
    {
        Engine.postProcessVolume.profile.TryGetSettings(out EngineLensDistortion);
        LensDistortion = lensDistortion;

        SetComponents();
    }

    void SetComponents()
    {
        // Updates the toggle silently so it does not feed the value back into both settings
        // objects.
        Activate.SetValueWithoutNotify(LensDistortion.active);
    }
}
