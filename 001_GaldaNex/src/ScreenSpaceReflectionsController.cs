/*
 * Settings panel for screen space reflections that keeps two ScreenSpaceReflections objects in
 * step: the one passed to Initialize and the one taken from the profile of
 * Engine.postProcessVolume. Start finds each control by name, fills the preset and resolution
 * dropdowns from their enums and registers callbacks, so that every edit writes the same value
 * into both objects. Initialize stores both objects and calls SetComponents, which copies the
 * stored values into the controls without firing their callbacks. SetComponents uses controls that
 * Start assigns, so Initialize needs Start to have run first. The panel with the custom settings
 * is visible only when the preset is Custom.
 */
using System;
using System.Linq;
using IVE_PostProcess;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

public class ScreenSpaceReflectionsController : UIBaseController<ScreenSpaceReflections>
{
    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private WindowController windowController;
    
    /// <summary>
    /// Settings passed to Initialize; the controls always read from this one, and Reset passes it
    /// to ResetProfile.
    /// </summary>
    private ScreenSpaceReflections ScreenSpaceReflections;
    /// <summary>
    /// Filled by TryGetSettings from the engine volume profile; it stays null when that profile has
    /// no ScreenSpaceReflections entry.
    /// </summary>
    private ScreenSpaceReflections EngineScreenSpaceReflectionsn;
    
    private Toggle Activate;
    private DropdownField Preset;
    private DropdownField Resolution;
    private SliderInt MaxIteration; 
    private Slider Thickness;
    private Slider DistanceFade;
    private Slider Vignette;
    private Button Apply;
    private Button Reset;
    private Button Default;

    private VisualElement CustomPresetContainer;
    private InfiniteSliderController MaxMarchDistance;

    public Action<bool> OnActivate;

    public override string Name => "ScreenSpaceReflections";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    private void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>("activate");
        Activate.RegisterValueChangedCallback((evt) =>
        {
            ScreenSpaceReflections.active = ScreenSpaceReflections.enabled.value = EngineScreenSpaceReflectionsn.active = EngineScreenSpaceReflectionsn.enabled.value = evt.newValue;
            
            OnActivate?.Invoke(evt.newValue);
        });

        Preset = document.rootVisualElement.Q<DropdownField>("preset");
        // Choices are cleared and rebuilt from the enum names, so a value picked in the dropdown
        // parses back to the same enum member in Preset_String.
        Preset.choices.Clear();

        foreach (var preset in Enum.GetValues(typeof(ScreenSpaceReflectionPreset)).Cast<ScreenSpaceReflectionPreset>())
        {
            // Enum members for which Engine.IsObsolete returns true are never offered as choices.
            if (Engine.IsObsolete(preset))
                continue;
            
            Preset.choices.Add(preset.ToString());
        }

        Preset.RegisterValueChangedCallback(Preset_String);

        CustomPresetContainer = document.rootVisualElement.Q<VisualElement>("customPresetContainer");
        
        // Iteration count, thickness and resolution are searched for inside the custom preset
        // container, while distance fade and vignette are searched for from the root.
        MaxIteration = CustomPresetContainer.Q<SliderInt>("maximumIterationCount");
        MaxIteration.RegisterValueChangedCallback(IterationCount);

        Thickness = CustomPresetContainer.Q<Slider>("thickness");
        Thickness.RegisterValueChangedCallback((evt) =>
        {
            ScreenSpaceReflections.thickness.value = EngineScreenSpaceReflectionsn.thickness.value = evt.newValue;
        });

        Resolution = CustomPresetContainer.Q<DropdownField>("resolution");
        Resolution.choices.Clear();

        foreach (var resolution in Enum.GetValues(typeof(ScreenSpaceReflectionResolution)).Cast<ScreenSpaceReflectionResolution>())
        {
            if (Engine.IsObsolete(resolution))
                continue;
            
            Resolution.choices.Add(resolution.ToString());
        }

        Resolution.RegisterValueChangedCallback(Resolution_String);

        var container = document.rootVisualElement.Q<VisualElement>("maximumMarchDistance");
        // The slider sits in the "maximumMarchDistance" element, and its changes reach both
        // objects through OnInfiniteSliderValueChanged instead of a registered change callback.
        MaxMarchDistance = new InfiniteSliderController(container, 10, 10, 1);
        MaxMarchDistance.OnInfiniteSliderValueChanged += (value) =>
        {
            ScreenSpaceReflections.maximumMarchDistance.value = EngineScreenSpaceReflectionsn.maximumMarchDistance.value = value;
        };

        DistanceFade = document.rootVisualElement.Q<Slider>("distanceFade");
        DistanceFade.RegisterValueChangedCallback((evt) =>
        {
            ScreenSpaceReflections.distanceFade.value = EngineScreenSpaceReflectionsn.distanceFade.value = evt.newValue;
        });

        Vignette = document.rootVisualElement.Q<Slider>("vignette");
        Vignette.RegisterValueChangedCallback((evt) =>
        {
            ScreenSpaceReflections.vignette.value = EngineScreenSpaceReflectionsn.vignette.value = evt.newValue;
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
            // Only the object passed to Initialize is handed to ResetProfile. Its active flag is
            // then reported, and the controls are refreshed from it.
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.ResetProfile(ScreenSpaceReflections);
            OnActivate?.Invoke(ScreenSpaceReflections.active);
            SetComponents();
        });
        
        Default = document.rootVisualElement.Q<Button>("default");
        Default.RegisterCallback((ClickEvent _) =>
        {
            // Default is called on both objects before listeners and controls read the local
            // object's state.
            ScreenSpaceReflections.Default();
            EngineScreenSpaceReflectionsn.Default();
            OnActivate?.Invoke(ScreenSpaceReflections.active);
            SetComponents();
        });

        base.Start();
    }

    public override void Initialize(ScreenSpaceReflections screenSpaceReflections)
    {
        // The out argument overwrites EngineScreenSpaceReflectionsn on every call, so calling
        // Initialize again takes a fresh reference to the engine settings.
        Engine.postProcessVolume.profile.TryGetSettings(out EngineScreenSpaceReflectionsn);
        
        ScreenSpaceReflections = screenSpaceReflections;
        
        SetComponents();
    }
    
    /// <summary>
    /// Each control is set without notify, so the refresh does not write the same values back
    /// through the callbacks. The dropdowns get the enum names, which match the choices built in
    /// Start. The container visibility is updated last so that it matches the preset just shown.
    /// </summary>
    private void SetComponents()
    {
        Activate.SetValueWithoutNotify(ScreenSpaceReflections.active);

        Preset.SetValueWithoutNotify(ScreenSpaceReflections.preset.value.ToString());

        Thickness.SetValueWithoutNotify(ScreenSpaceReflections.thickness.value);

        MaxIteration.SetValueWithoutNotify(ScreenSpaceReflections.maximumIterationCount.value);

        Resolution.SetValueWithoutNotify(ScreenSpaceReflections.resolution.value.ToString());

        MaxMarchDistance.SetSliderValue(ScreenSpaceReflections.maximumMarchDistance.value);

        DistanceFade.SetValueWithoutNotify(ScreenSpaceReflections.distanceFade.value);

        Vignette.SetValueWithoutNotify(ScreenSpaceReflections.vignette.value);
        
        ShowCustomPresetContainer();
    }

    private void ShowCustomPresetContainer()
    {
        // Flex shows the custom settings only for the Custom preset, and None hides them for every
        // other preset.
        CustomPresetContainer.style.display = ScreenSpaceReflections.preset.value == ScreenSpaceReflectionPreset.Custom ? DisplayStyle.Flex : DisplayStyle.None;
    }

    private void Preset_String(ChangeEvent<string> evt)
    {
        // TryParse writes straight into the parameter's value field, and the engine copy is then
        // given the parsed result. For example, choosing "Custom" stores that preset in both
        // objects and then shows the custom container.
        Enum.TryParse(evt.newValue, out ScreenSpaceReflections.preset.value);
        EngineScreenSpaceReflectionsn.preset.value = ScreenSpaceReflections.preset.value;
        
        ShowCustomPresetContainer();
    }
    
    private void IterationCount(ChangeEvent<int> evt)
    {
        ScreenSpaceReflections.maximumIterationCount.value = EngineScreenSpaceReflectionsn.maximumIterationCount.value = evt.newValue;
    }
    
    private void Resolution_String(ChangeEvent<string> evt)
    {
        // Same pattern as the preset: parse into the local object, then copy to the engine object.
        // This handler does not change the container's visibility.
        Enum.TryParse(evt.newValue, out ScreenSpaceReflections.resolution.value);
        EngineScreenSpaceReflectionsn.resolution.value = ScreenSpaceReflections.resolution.value;
    }
}
