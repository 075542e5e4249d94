/*
 * Binds a UI Toolkit panel to the color grading effect, with only an on/off toggle plus Apply,
 * Reset and Default buttons. Each change is written to both the edited environment's settings and
 * the engine's live volume settings. Start registers the callbacks. Initialize must then supply
 * both settings objects before any control is used.
 */
using System;
using IVE_PostProcess;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

public class ColorGradingController : UIBaseController<ColorGrading>
{
    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;
    /// <summary>
    /// The edited copy comes from Initialize, and the engine copy comes from the live post-process
    /// volume's profile.
    /// </summary>
    ColorGrading ColorGrading, EngineColorGrading;
    Toggle Activate;
    Button Apply, Reset, Default;
    public Action<bool> OnActivate;

    public override string Name => "ColorGrading";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>("activate");
        Activate.RegisterValueChangedCallback((evt) =>
        {
            // The toggle's value is written to the active flag and the enabled override on both
            // objects in one chained assignment.
            ColorGrading.active = ColorGrading.enabled.value = EngineColorGrading.active = EngineColorGrading.enabled.value =
                evt.newValue;
            OnActivate?.Invoke(evt.newValue);
        });



        Apply = document.rootVisualElement.Q<Button>("apply");
        Apply.RegisterCallback<ClickEvent>((_) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.Apply();
            // After the shared environment action applies, the toggle is re-read from the edited
            // settings.
            SetComponents();
        }, TrickleDown.NoTrickleDown);
        Reset = document.rootVisualElement.Q<Button>("reset");
        Reset.RegisterCallback<ClickEvent>((_) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.ResetProfile(ColorGrading);
            // OnActivate is raised explicitly because SetComponents changes the toggle silently.
            OnActivate?.Invoke(ColorGrading.active);
            SetComponents();
        }, TrickleDown.NoTrickleDown);
        Default = document.rootVisualElement.Q<Button>("default");
        Default.RegisterCallback<ClickEvent>((_) =>
        {
            ColorGrading.Default();
            EngineColorGrading.Default();
            OnActivate?.Invoke(ColorGrading.active);
            // Unlike Reset, Default changes both the edited and the engine copies.
            SetComponents();
        }, TrickleDown.NoTrickleDown);

        base.Start();
    }

    public override void Initialize(ColorGrading colorGrading)
    {
        Engine.postProcessVolume.profile.TryGetSettings(out EngineColorGrading);
        ColorGrading = colorGrading;

        SetComponents();
    }

    void SetComponents()
    {
        // Uses SetValueWithoutNotify so the refresh does not run the toggle callback again and
        // rewrite both settings objects.
        Activate.SetValueWithoutNotify(ColorGrading.active);
    }
}
