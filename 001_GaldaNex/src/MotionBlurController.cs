/*
 * Settings panel for motion blur that keeps two MotionBlur settings objects in step: the one
 * handed to Initialize and the one found in the profile of Engine.postProcessVolume. Start looks
 * up the panel's controls by name and wires their callbacks to write into both objects, and
 * Initialize stores both objects and copies the current state into the toggle. SetComponents uses
 * the toggle that Start assigns, so Initialize needs Start to have run first.
 */
using System;
using IVE_PostProcess;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

public class MotionBlurController : UIBaseController<MotionBlur>
{
    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private WindowController windowController;
    
    /// <summary>
    /// Settings passed to Initialize; Reset hands this one to ResetProfile, and the toggle always
    /// shows its active flag.
    /// </summary>
    private MotionBlur MotionBlur;
    /// <summary>
    /// Filled by TryGetSettings from the engine volume profile; it stays null if that profile has
    /// no MotionBlur entry.
    /// </summary>
    private MotionBlur EngineMotionBlur;
    
    private Toggle Activate;
    private Button Apply;
    private Button Reset;
    private Button Default;

    public Action<bool> OnActivate;

    public override string Name => "MotionBlur";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    private void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>("activate");
        Activate.RegisterValueChangedCallback((evt) =>
        {
            // Chained assignment gives active and enabled.value on both objects the same new
            // state.
            MotionBlur.active = MotionBlur.enabled.value = EngineMotionBlur.active = EngineMotionBlur.enabled.value = evt.newValue;
            
            OnActivate?.Invoke(evt.newValue);
        });

        Apply = document.rootVisualElement.Q<Button>("apply");
        Apply.RegisterCallback((ClickEvent _) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.Apply();
            SetComponents();
        });
        
        Reset = document.rootVisualElement.Q<Button>("reset");
        Reset.RegisterCallback((ClickEvent _) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.ResetProfile(MotionBlur);
            // Listeners get the state read back after the reset rather than the toggle's old
            // value.
            OnActivate?.Invoke(MotionBlur.active);
            SetComponents();
        });
        
        Default = document.rootVisualElement.Q<Button>("default");
        Default.RegisterCallback((ClickEvent _) =>
        {
            MotionBlur.Default();
            EngineMotionBlur.Default();
            OnActivate?.Invoke(MotionBlur.active);
            SetComponents();
        });

        base.Start();
    }

    public override void Initialize(MotionBlur motionBlur)
    {
        Engine.postProcessVolume.profile.TryGetSettings(out EngineMotionBlur);
        
        MotionBlur = motionBlur;
        
        SetComponents();
    }

    private void SetComponents()
    {
        // Without notify, so refreshing the toggle does not fire its callback and write the value
        // back into both objects.
        Activate.SetValueWithoutNotify(MotionBlur.active);
    }
}
