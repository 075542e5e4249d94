/*
 * Binds a UI Toolkit panel to two ambient occlusion settings objects: the one passed to Initialize
 * and the one found in the engine's post-process volume profile. Start looks up each control by
 * name and registers callbacks that write every edit into both objects at once, so the engine's
 * live settings follow the edited ones. SetComponents writes into the controls that Start assigns,
 * so Initialize depends on Start having run first. Apply, Reset and Default change the settings
 * and then call SetComponents, which copies the values back into the controls.
 */
using System;
using System.Linq;
using IVE_PostProcess;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

public class AmbientOcclusionController : UIBaseController<AmbientOcclusion>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    /// <summary>
    /// Edited settings given to Initialize; SetComponents and the Reset and Default buttons read
    /// from this object.
    /// </summary>
    private AmbientOcclusion AmbientOcclusion;
    /// <summary>
    /// Settings taken from the engine's post-process volume profile; every control callback copies
    /// its value here too.
    /// </summary>
    private AmbientOcclusion EngineAmbientOcclusion;

    private Toggle Activate;
    private Toggle AmbientOnly;
    private DropdownField Mode;
    private Slider Intensity;
    private Slider ThicknessModifier;

    private Button Apply;
    private Button Reset;
    private Button Default;

    public Action<bool> OnActivate;

    public override string Name => nameof(AmbientOcclusion);

    public override UIDocument Document => document;

    public override WindowController WindowController => windowController;

    private void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>(name: nameof(Activate).ToLower());
        // One chained assignment sets both the active flag and the enabled override on both
        // objects; the second callback then raises OnActivate with the same value.
        Activate.RegisterValueChangedCallback((evt) => AmbientOcclusion.active = AmbientOcclusion.enabled.value = EngineAmbientOcclusion.active = EngineAmbientOcclusion.enabled.value = evt.newValue);
        Activate.RegisterValueChangedCallback((evt) => OnActivate?.Invoke(evt.newValue));

        AmbientOnly = document.rootVisualElement.Q<Toggle>(name: "ambientOnly");
        AmbientOnly.RegisterValueChangedCallback((evt) => AmbientOcclusion.ambientOnly.value = EngineAmbientOcclusion.ambientOnly.value = evt.newValue);

        Mode = document.rootVisualElement.Q<DropdownField>(name: nameof(Mode).ToLower());
        // The choices are rebuilt from the enum, skipping members that Engine.IsObsolete reports,
        // so each listed string is an enum name that Enum.TryParse can read back.
        Mode.choices.Clear();
        foreach (var element in Enum.GetValues(typeof(AmbientOcclusionMode)).Cast<AmbientOcclusionMode>())
        {
            if (!Engine.IsObsolete(element))
                Mode.choices.Add(element.ToString());
        }
        Mode.RegisterValueChangedCallback(evt => {
            // TryParse writes straight into the edited mode; on failure the out value becomes the
            // enum's default, and the engine copy takes whatever value results.
            Enum.TryParse(evt.newValue, out AmbientOcclusion.mode.value);
            EngineAmbientOcclusion.mode.value = AmbientOcclusion.mode.value;
        });

        Intensity = document.rootVisualElement.Q<Slider>(name: nameof(Intensity).ToLower());
        Intensity.RegisterValueChangedCallback(evt => AmbientOcclusion.intensity.value = EngineAmbientOcclusion.intensity.value = evt.newValue);

        ThicknessModifier = document.rootVisualElement.Q<Slider>(name: "thicknessModifier");
        ThicknessModifier.RegisterValueChangedCallback(evt => AmbientOcclusion.thicknessModifier.value = EngineAmbientOcclusion.thicknessModifier.value = evt.newValue);

        Apply = document.rootVisualElement.Q<Button>(name: nameof(Apply).ToLower());
        Apply.RegisterCallback<ClickEvent>((_) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.Apply();
            SetComponents();
        }, TrickleDown.NoTrickleDown);

        Reset = document.rootVisualElement.Q<Button>(name: nameof(Reset).ToLower());
        Reset.RegisterCallback<ClickEvent>((_) =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.ResetProfile(AmbientOcclusion);
            // Listeners are told the restored active state, because the toggle is updated without
            // notification and its own callback will not fire.
            OnActivate?.Invoke(AmbientOcclusion.active);           
            SetComponents();
        }, TrickleDown.NoTrickleDown);


        Default = document.rootVisualElement.Q<Button>(name: nameof(Default).ToLower());
        Default.RegisterCallback<ClickEvent>((_) => { 
            // Unlike Reset, Default is applied to both the edited and the engine objects.
            AmbientOcclusion.Default(); 
            EngineAmbientOcclusion.Default();
            OnActivate?.Invoke(AmbientOcclusion.active);
            SetComponents();
        }, TrickleDown.NoTrickleDown);

        base.Start();
    }
    public override void Initialize(AmbientOcclusion ambientOcclusion)
    {
        // TryGetSettings fills EngineAmbientOcclusion with the profile's own instance, so the
        // control callbacks act on the live engine settings.
        Engine.postProcessVolume.profile.TryGetSettings(out EngineAmbientOcclusion);
        AmbientOcclusion = ambientOcclusion;
        SetComponents();
    }
    /// <summary>
    /// SetValueWithoutNotify keeps these writes from triggering the callbacks above, which would
    /// otherwise copy the same values back into both objects.
    /// </summary>
    void SetComponents()
    {
        Activate.SetValueWithoutNotify(AmbientOcclusion.active);
        Mode.SetValueWithoutNotify(AmbientOcclusion.mode.value.ToString());
        Intensity.SetValueWithoutNotify(AmbientOcclusion.intensity.value);
        ThicknessModifier.SetValueWithoutNotify(AmbientOcclusion.thicknessModifier.value);
        AmbientOnly.SetValueWithoutNotify(AmbientOcclusion.ambientOnly.value);
    }
}
