/*
 * Settings panel for the vignette effect with an on/off toggle and apply, reset and default
 * buttons. Each action keeps two Vignette objects in step: the one given to Initialize and the one
 * read from the profile of Engine.postProcessVolume. The toggle is set in Start and read in
 * SetComponents, so Initialize needs Start to have run first.
 */
using IVE_PostProcess;
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

public class VignetteController : UIBaseController<Vignette>
{
    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private WindowController windowController;
    
    private Vignette Vignette;
    /// <summary>
    /// TryGetSettings leaves this null when the engine profile holds no Vignette.
    /// </summary>
    private Vignette EngineVignette;
    
    private Toggle Activate;
    private Button Apply;
    private Button Reset;
    private Button Default;

    public Action<bool> OnActivate;

    public override string Name => "Vignette";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    private void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>("activate");
        Activate.RegisterValueChangedCallback((evt) =>
        {
            // One chained assignment sets active and enabled.value on both objects to the toggle's
            // new state.
            Vignette.active = Vignette.enabled.value = EngineVignette.active = EngineVignette.enabled.value = evt.newValue;
            
            OnActivate?.Invoke(evt.newValue);
        });

        Apply = document.rootVisualElement.Q<Button>("apply");
        Apply.RegisterCallback((ClickEvent _) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.Apply();
            // After the environment options are applied, the toggle is synced from the local
            // object's active flag.
            SetComponents();
        });

        Reset = document.rootVisualElement.Q<Button>("reset");
        Reset.RegisterCallback((ClickEvent _) =>
        {
            // ResetProfile receives only the local object, and OnActivate then reports the state
            // read back from it.
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.ResetProfile(Vignette);
            OnActivate?.Invoke(Vignette.active);
            SetComponents();
        });

        Default = document.rootVisualElement.Q<Button>("default");
        Default.RegisterCallback((ClickEvent _) =>
        {
            Vignette.Default();
            // Default is called on both objects, so the engine copy changes along with the local
            // one.
            EngineVignette.Default();
            OnActivate?.Invoke(Vignette.active);
            SetComponents();
        });

        base.Start();
    }

    public override void Initialize(Vignette vignette)
    {
        Engine.postProcessVolume.profile.TryGetSettings(out EngineVignette);
        
        Vignette = vignette;
        
        SetComponents();
    }

    private void SetComponents()
    {
        // Set without notify, so the change callback does not run again and the two objects are
        // not rewritten.
        Activate.SetValueWithoutNotify(Vignette.active);
    }
}
