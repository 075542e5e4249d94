using System;
using System.Linq;
using IVE_PostProcess;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

/// <summary>
/// Settings panel for auto exposure. Every edit is written both to the edited scene profile
/// (AutoExposure) and to the live preview volume's settings (EngineAutoExposure), so the two stay
/// in step without an Apply.
/// </summary>
public class AutoExposureController : UIBaseController<AutoExposure>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    private AutoExposure AutoExposure;
    private AutoExposure EngineAutoExposure;

    private CustomMinMaxSlider Filtering;
    private CustomMinMaxSlider Luminance;
    private InfiniteSliderController KeyValue;
    private InfiniteSliderController SpeedUp;
    private InfiniteSliderController SpeedDown;
    private DropdownField Type;
    private Toggle Activate;
    private Button Apply;
    private Button Reset;
    private Button Default;

    public Action<bool> OnActivate;

    public override string Name => "AutoExposure";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;


    void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>("activate");
        Activate.RegisterValueChangedCallback(evt =>
        {
            // A post-processing setting needs both its active flag and its enabled parameter set
            // to take effect, so all four are assigned together. OnActivate lets listeners follow
            // the new state.
            AutoExposure.active = AutoExposure.enabled.value = EngineAutoExposure.active = EngineAutoExposure.enabled.value = evt.newValue;
            OnActivate?.Invoke(evt.newValue);
        });

        Filtering = new CustomMinMaxSlider(document.rootVisualElement.Q<VisualElement>("Filtering"), 3);
        Filtering.OnValueChanged += value =>
        {
            AutoExposure.filtering.value = EngineAutoExposure.filtering.value = value;
        };
        Luminance = new CustomMinMaxSlider(document.rootVisualElement.Q<VisualElement>("Luminance"), 3);
        Luminance.OnValueChanged += value =>
        {
            AutoExposure.minLuminance.value = EngineAutoExposure.minLuminance.value = value.x;
            AutoExposure.maxLuminance.value = EngineAutoExposure.maxLuminance.value = value.y;
        };
        KeyValue = new InfiniteSliderController(document.rootVisualElement.Q<VisualElement>("KeyValue"), defaultValue: 1f, value_magnification: 10, value_precision: 2);
        KeyValue.OnInfiniteSliderValueChanged += value =>
        {
            // Negative values are refused. The slider is pushed back to 0 and the profile keeps
            // its previous value, since this handler returns before writing.
            if (value < 0f)
            {
                KeyValue.SetSliderValue(0);
                return;
            }
            AutoExposure.keyValue.value = EngineAutoExposure.keyValue.value = value;
        };

        Type = document.rootVisualElement.Q<DropdownField>("Type");
        Type.choices.Clear();
        // Obsolete eye adaptation values are left out of the dropdown, so its choices may be fewer
        // than the enum's members.
        foreach (EyeAdaptation item in Enum.GetValues(typeof(EyeAdaptation)).Cast<EyeAdaptation>())
        {
            if (Engine.IsObsolete(item)) continue;
            Type.choices.Add(item.ToString());
        }
        Type.RegisterValueChangedCallback(evt =>
        {
            // If the text fails to parse, TryParse still writes the enum's default into the out
            // target, and that value is then copied to the preview.
            Enum.TryParse(evt.newValue, out AutoExposure.eyeAdaptation.value);
            EngineAutoExposure.eyeAdaptation.value = AutoExposure.eyeAdaptation.value;
        });
        SpeedUp = new InfiniteSliderController(document.rootVisualElement.Q<VisualElement>("SpeedUp"), defaultValue: 1f, value_magnification: 10, value_precision: 2);
        SpeedUp.OnInfiniteSliderValueChanged += value =>
        {
            if (value < 0f)
            {
                SpeedUp.SetSliderValue(0);
                return;
            }
            AutoExposure.speedUp.value = EngineAutoExposure.speedUp.value = value;
        };
        SpeedDown = new InfiniteSliderController(document.rootVisualElement.Q<VisualElement>("SpeedDown"), defaultValue: 1f, value_magnification: 10, value_precision: 2);
        SpeedDown.OnInfiniteSliderValueChanged += value =>
        {
            if (value < 0f)
            {
                SpeedDown.SetSliderValue(0);
                return;
            }
            AutoExposure.speedDown.value = EngineAutoExposure.speedDown.value = value;
        };

        Apply = document.rootVisualElement.Q<Button>("apply");
        Apply.RegisterCallback<ClickEvent>(_ =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.Apply();
            // The controls are refreshed after applying because Apply may change the edited
            // profile.
            SetComponents();
        });
        Reset = document.rootVisualElement.Q<Button>("reset");
        Reset.RegisterCallback<ClickEvent>(_ =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess.ResetProfile(AutoExposure);
            // Reset and Default can change the active flag without going through the toggle
            // callback, so OnActivate is raised by hand here.
            OnActivate?.Invoke(AutoExposure.active);
            SetComponents();
        });
        Default = document.rootVisualElement.Q<Button>("default");
        Default.RegisterCallback<ClickEvent>(_ =>
        {
            AutoExposure.Default();
            EngineAutoExposure.Default();
            OnActivate?.Invoke(AutoExposure.active);
            SetComponents();
        });

        base.Start();
    }

    /// <summary>
    /// Initialize must run after Start, since SetComponents uses controls created there. If the
    /// preview profile has no AutoExposure, TryGetSettings leaves EngineAutoExposure null.
    /// </summary>
    public override void Initialize(AutoExposure autoExposure)
    {
        Engine.postProcessVolume.profile.TryGetSettings(out EngineAutoExposure);
        AutoExposure = autoExposure;
        SetComponents();
    }
    /// <summary>
    /// SetValueWithoutNotify keeps the toggle, min/max sliders and dropdown from writing straight
    /// back into the profile. The infinite sliders use SetSliderValue instead.
    /// </summary>
    private void SetComponents()
    {
        Activate.SetValueWithoutNotify(AutoExposure.active);
        Filtering.SetValueWithoutNotify(AutoExposure.filtering.value);
        Luminance.SetValueWithoutNotify(new Vector2(AutoExposure.minLuminance.value, AutoExposure.maxLuminance.value));
        KeyValue.SetSliderValue(AutoExposure.keyValue.value);
        Type.SetValueWithoutNotify(AutoExposure.eyeAdaptation.value.ToString());
        SpeedUp.SetSliderValue(AutoExposure.speedUp.value);
        SpeedDown.SetSliderValue(AutoExposure.speedDown.value);
    }
}
