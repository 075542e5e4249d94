/*
 * Edits bloom settings through UI Toolkit controls. Each change is mirrored into two Bloom
 * objects: the one handed to Initialize and the one in the engine's post-process volume profile.
 * Initialize receives a tuple that also carries OtherProfileSettings, because the dirt texture's
 * file path lives there rather than in Bloom. The texture is picked with a file dialog and stored
 * as a path relative to IVE_Main.IveSceneManager. It is then loaded into both Bloom objects
 * through PostProcessProfileExtension.GetTextureFrom. Start must create the controls before
 * Initialize or the buttons call SetComponents, and Initialize must run before any control is
 * used.
 */
using System;
using IVE_PostProcess;
using SFB;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;

public class BloomController : UIBaseController<(Bloom bloom, OtherProfileSettings others)>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    /// <summary>
    /// Edited settings from Initialize; the engine copy is looked up in Engine.postProcessVolume
    /// and updated alongside it.
    /// </summary>
    Bloom Bloom;
    Bloom EngineBloom;
    /// <summary>
    /// Evaluated on every access, so it always refers to the environment currently being edited.
    /// </summary>
    PostProcess PostProcess => ActionManager.Instance.EnvironmentOptionsAction.EditedEnvironment.PostProcess;

    private Toggle Activate;
    private InfiniteSliderController Intensity;
    private InfiniteSliderController Threshold;
    private Slider SoftKnee;
    private InfiniteSliderController Clamp;
    private Slider Diffusion;
    private Slider AnamorphicRatio;

    private VisualElement ColorBox;
    private BaseFileBrowser_UI Texture;
    private InfiniteSliderController DirtinessIntensity;

    private Toggle FastMode;
    private Button Apply;
    private Button Reset;
    private Button Default;


    /// <summary>
    /// Raised with the new state from the toggle, and with Bloom.active after Reset or Default.
    /// </summary>
    public Action<bool> OnActivate;

    public override string Name => "Bloom";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;


    void Start()
    {
        Activate = document.rootVisualElement.Q<Toggle>("activate");
        Activate.RegisterValueChangedCallback(evt =>
        {
            Bloom.active = Bloom.enabled.value = EngineBloom.active = EngineBloom.enabled.value = evt.newValue;
            OnActivate?.Invoke(evt.newValue);
        });

        VisualElement intensity = document.rootVisualElement.Q<VisualElement>("Intensity");
        Intensity = new InfiniteSliderController(intensity, maxDelta: 10, accuracy: 2);
        Intensity.OnInfiniteSliderValueChanged += value =>
        {
            // Negative intensity snaps the slider back to 0 and skips the write; threshold and
            // dirt intensity below follow the same rule.
            if (value < 0)
            {
                Intensity.SetSliderValue(0);
                return;
            }
            Bloom.intensity.value = EngineBloom.intensity.value = value;
        };
        VisualElement threshold = document.rootVisualElement.Q<VisualElement>("Threshold");
        Threshold = new InfiniteSliderController(threshold, maxDelta: 10, accuracy: 1);
        Threshold.OnInfiniteSliderValueChanged += value =>
        {
            if (value < 0)
            {
                Threshold.SetSliderValue(0);
                return;
            }
            Bloom.threshold.value = EngineBloom.threshold.value = value;
        };
        SoftKnee = document.rootVisualElement.Q<Slider>("SoftKnee");
        SoftKnee.RegisterValueChangedCallback(evt =>
        {
            Bloom.softKnee.value = EngineBloom.softKnee.value = evt.newValue;
        });
        VisualElement clamp = document.rootVisualElement.Q<VisualElement>("Clamp");
        Clamp = new InfiniteSliderController(clamp, maxDelta: 10, accuracy: 0);
        Clamp.OnInfiniteSliderValueChanged += value =>
        {
            // Clamp values are written without the lower-bound check used by the other infinite
            // sliders.
            Bloom.clamp.value = EngineBloom.clamp.value = value;
        };
        Diffusion = document.rootVisualElement.Q<Slider>("Diffusion");
        Diffusion.RegisterValueChangedCallback(evt =>
        {
            Bloom.diffusion.value = EngineBloom.diffusion.value = evt.newValue;
        });
        AnamorphicRatio = document.rootVisualElement.Q<Slider>("AnamorphicRatio");
        AnamorphicRatio.RegisterValueChangedCallback(evt =>
        {
            Bloom.anamorphicRatio.value = EngineBloom.anamorphicRatio.value = evt.newValue;
        });

        VisualElement color = document.rootVisualElement.Q<VisualElement>("Color");
        ColorBox = color.Q<VisualElement>("ColorBox");
        // Opens the colour picker with the current colour; the picked colour updates the swatch
        // and both Bloom objects.
        ColorBox.RegisterCallback<MouseDownEvent>(_ => UIManager.OnColorPickerBtn(Bloom.color.value, color =>
        {
            ColorBox.style.backgroundColor = color;
            Bloom.color.value = EngineBloom.color.value = color;
        }));

        // This local shadows the Texture field, so the field is reached through this.Texture in
        // the handler.
        VisualElement Texture = document.rootVisualElement.Q<VisualElement>("Texture");
        this.Texture = new BaseFileBrowser_UI(Texture);
        this.Texture.Button.RegisterCallback<ClickEvent>(_ =>
        {
            var extensions = new[] { new ExtensionFilter("Image Files", Constants.ImageExt) };
            // Single-file selection; a cancelled dialog returns no paths and nothing changes.
            var paths = StandaloneFileBrowser.OpenFilePanel("Choose a Texture", this.Texture.Directory, extensions, false);
            if (paths.Length > 0)
            {
                // Stored relative to the scene manager path: a base of /scene and a chosen
                // /scene/tex/dirt.png gives tex/dirt.png, which is what SetComponents later passes
                // back to the browser.
                string str = System.IO.Path.GetRelativePath(IVE_Main.IveSceneManager, paths[0]);
                PostProcess.Profile.Others.BloomTexture = str;
                Bloom.dirtTexture.value = EngineBloom.dirtTexture.value = PostProcessProfileExtension.GetTextureFrom(str);
                this.Texture.Initialize(paths[0]);
            }
        });
        VisualElement dirtinessIntensity = document.rootVisualElement.Q<VisualElement>("DirtinessIntensity");
        DirtinessIntensity = new InfiniteSliderController(dirtinessIntensity, maxDelta: 10, accuracy: 1);
        DirtinessIntensity.OnInfiniteSliderValueChanged += value =>
        {
            if (value < 0)
            {
                DirtinessIntensity.SetSliderValue(0);
                return;
            }
            Bloom.dirtIntensity.value = EngineBloom.dirtIntensity.value = value;
        };

        FastMode = document.rootVisualElement.Q<Toggle>("FastMode");
        FastMode.RegisterValueChangedCallback(evt =>
        {
            Bloom.fastMode.value = EngineBloom.fastMode.value = evt.newValue;
        });
        Apply = document.rootVisualElement.Q<Button>("apply");
        Apply.RegisterCallback<ClickEvent>(_ =>
        {
            ActionManager.Instance.EnvironmentOptionsAction.Apply();
            // After Apply the texture display is rebuilt from the stored relative path, not the
            // full path shown right after picking.
            SetComponents(PostProcess.Profile.Others.BloomTexture);
        });
        Reset = document.rootVisualElement.Q<Button>("reset");
        Reset.RegisterCallback<ClickEvent>(_ =>
        {
            PostProcess.ResetProfile(Bloom);
            OnActivate?.Invoke(Bloom.active);
            SetComponents(PostProcess.Profile.Others.BloomTexture);
        });
        Default = document.rootVisualElement.Q<Button>("default");
        Default.RegisterCallback<ClickEvent>(_ =>
        {
            // The edited side is restored through the profile's DefaultBloom and the engine side
            // through Default; the empty string then clears the texture display.
            PostProcess.Profile.DefaultBloom();
            EngineBloom.Default();
            OnActivate?.Invoke(Bloom.active);
            SetComponents("");
        });

        base.Start();
    }

    /// <summary>
    /// The tuple's OtherProfileSettings is read only for the dirt texture path.
    /// </summary>
    public override void Initialize((Bloom bloom, OtherProfileSettings others) data)
    {
        Engine.postProcessVolume.profile.TryGetSettings(out EngineBloom);
        Bloom = data.bloom;
        SetComponents(data.others.BloomTexture);
    }

    /// <summary>
    /// Performs the same swatch and two-object update as the colour-picker callback registered in
    /// Start.
    /// </summary>
    private void OnColorPicked(Color color)
    {
        ColorBox.style.backgroundColor = color;
        Bloom.color.value = EngineBloom.color.value = color;
    }
    /// <summary>
    /// The texture path comes in as a parameter because Bloom does not hold it; the colour swatch
    /// is set directly because it has no value-changed callback to suppress.
    /// </summary>
    private void SetComponents(string BloomTexture)
    {
        Activate.SetValueWithoutNotify(Bloom.active);
        Intensity.SetSliderValue(Bloom.intensity.value);
        Threshold.SetSliderValue(Bloom.threshold.value);
        SoftKnee.SetValueWithoutNotify(Bloom.softKnee.value);
        Clamp.SetSliderValue(Bloom.clamp.value);
        Diffusion.SetValueWithoutNotify(Bloom.diffusion.value);
        FastMode.SetValueWithoutNotify(Bloom.fastMode.value);
        AnamorphicRatio.SetValueWithoutNotify(Bloom.anamorphicRatio.value);
        DirtinessIntensity.SetSliderValue(Bloom.dirtIntensity.value);
        Texture.Initialize(BloomTexture);
        ColorBox.style.backgroundColor = Bloom.color.value;
    }
}
