/*
 * Drives the environment settings window for the current scene across four tabs. Start wires every
 * named field through small helpers, and each user edit raises a public delegate with the new
 * value; light edits also carry editedLight. Initialize and the Set methods fill the fields only
 * through no-notify writes or styles, so filling never raises those delegates. The window keeps
 * its own selection state: the selected light index, the camera list that backs the camera
 * dropdown, and the effect panel opened last. Start must run before any fill, because it sets root
 * and the vector controllers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;
using AmbientMode = UnityEngine.Rendering.AmbientMode;

/// <summary>
/// Settings/Environment window of the current scene, in four tabs: camera, lights, rendering
/// (skybox, ambient light, reflections, fog) and post-processing (layer, volume and the effect
/// panels). Each field raises its event with the new value (and the edited light's index on the
/// lights tab); EnvironmentOptionsAction applies it and fills the window back.
/// </summary>
public class EnvironmentOptionsController : UIBaseController<GaldaNex.Environment>
{
    /// <summary>
    /// Set in the Inspector; root in Start and every lookup depend on document.
    /// </summary>
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;
    public override string Name => "EnvironmentOptions";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    /// <summary>
    /// Each tab button is paired with the container it shows.
    /// </summary>
    public TabController tabController { get; private set; }
    public VectorController LightPositionController { get; private set; }
    public VectorController LightRotationController { get; private set; }
    public DropdownField SkyboxMaterialDrop { get; private set; }

    #region Events

    /// <summary>
    /// These are public delegate fields rather than events, so outside code can assign them with =
    /// as well as +=.
    /// </summary>
    public Action OnResetButton;
    public Action OnApplyChangesButton;

    // Luci
    public Action<int> OnEditedLightIndexChanged;
    /// <summary>
    /// In every light delegate the int is editedLight at the time of the edit; it is -1 when no
    /// light is selected.
    /// </summary>
    public Action<bool, int> OnActivateValueChanged;
    public Action<Vector3, int> OnPositionChanged;
    public Action<bool, int> OnCoordinateButtonClicked;
    public Action<Vector3, int> OnRotationChanged;
    public Action<float, int> OnIntensityChanged;
    public Action<float, int> OnRangeChanged;
    public Action<float, int> OnSpotAngleChanged;
    public Action<string, int> OnShadowTypeValueChanged;
    public Action<float, int> OnShadowStrengthValueChanged;
    public Action<Color, int> OnLightColorChanged;
    public Action<string, int> OnLightTypeChanged;
    public Action<string, int> OnLightNameChanged;
    public Action<int, int> OnLightMaskChanged;
    public Action OnAddLight;
    public Action<int> OnRemoveLight;
    public Action<int> OnResetSelectedLight;
    public Action OnResetAllLights;

    // Camera
    public Action<Camera> OnCameraChanged;
    public Action<string> OnClearFlagsChanged;
    public Action<Color> OnBackgroundColorChanged;
    public Action<float> OnNearChanged;
    public Action<float> OnFarChanged;
    public Action<RenderingPath> OnRenderingPathChanged;
    public Action OnCameraResetButton;

    // Rendering
    public Action<string> OnRenderingSelected;
    public Action OnResetRendering;
    public Action<Material> OnSkyboxMaterialChanged;
    public Action<Color> OnRealtimeShadowColorChanged;
    public Action<bool> OnSkyboxRotate;
    public Action<int> OnSkyboxRotation;
    public Action<float> OnSkyboxSpeed;
    public Action<float> OnSkyboxExposure;
    public Action<Color> OnSkyboxTintColor;
    public Action<AmbientMode> OnEnvLightSourceChanged;
    public Action<float> OnAmbientIntensity;
    public Action<Color> OnAmbientSkyColor;
    public Action<float> OnAmbientSkyColorIntensity;
    public Action<Color> OnGradientEquatorColor;
    public Action<float> OnGradientEquatorColorIntensity;
    public Action<Color> OnGradientGroundColor;
    public Action<float> OnGradientGroundColorIntensity;
    public Action<IVE_SkyBox.SkyboxMaterial> OnReflectionSourceChanged;
    public Action<int> OnReflectionResolutionChanged;
    public Action<float> OnReflectionIntensityChanged;
    public Action<int> OnReflectionBouncesChanged;
    public Action<Color> OnFogColorChanged;
    public Action<bool> OnEnableFogValueChanged;
    public Action<string> OnFogModeChanged;
    public Action<float> OnFogDensityChanged;

    // Post-processing
    public Action<string> OnPpLayerChanged;
    public Action<string> OnPpVolumeChanged;
    public Action<bool> OnPpEnableChanged;
    public Action<PostProcessLayer.Antialiasing> OnPpAntiAliasModeChanged;
    public Action<SubpixelMorphologicalAntialiasing.Quality> OnPpAntiAliasQualityChanged;
    public Action<int> OnPpLayerMaskChanged;
    public Action<bool> OnPpFastModeChanged;
    public Action<bool> OnPpKeepAlphaChanged;
    public Action<float> OnPpJitterSpreadChanged;
    public Action<float> OnPpMotionBlendingChanged;
    public Action<float> OnPpStationaryBlendingChanged;
    public Action<float> OnPpSharpnessChanged;
    public Action<bool> OnPpFogEnabledChanged;
    public Action<bool> OnPpFogExcludeSkyboxChanged;
    public Action<bool> OnPpStopNaNPropagationChanged;
    public Action<bool> OnPpFinalBlitToCameraTargetChanged;
    public Action OnResetPp;

    #endregion

    /// <summary>
    /// First choice of the camera, rendering, layer and volume lists, so in each of them the real
    /// entries start at index 1.
    /// </summary>
    private const string Custom = "Custom";
    /// <summary>
    /// The display strings of the reflection sizes; the resolution callback turns the picked one
    /// back into a number with int.Parse.
    /// </summary>
    private static readonly List<string> ReflectionResolutions = new List<string> { "16", "32", "64", "128", "256", "512", "1024", "2048" };

    private GaldaNex.Environment environment;
    /// <summary>
    /// -1 means no light is selected. The value survives re-initialization, so Initialize keeps the
    /// same light selected, and the first fill turns -1 into 0.
    /// </summary>
    private int editedLight = -1;
    /// <summary>
    /// Kept in the order the camera dropdown lists them after Custom, so dropdown index n maps to
    /// cameras[n - 1].
    /// </summary>
    private readonly List<Camera> cameras = new List<Camera>();
    private VisualElement root;

    /// <summary>
    /// True when either light vector controller has its infinite slider on.
    /// </summary>
    protected override bool InfiniteSlider() => LightPositionController.InfiniteSlider || LightRotationController.InfiniteSlider;

    /// <summary>
    /// root is assigned first because every helper and tab lookup below reads it.
    /// </summary>
    private void Start()
    {
        root = document.rootVisualElement;

        tabController = new TabController(
            (root.Q<Button>("camera_tab"), root.Q<VisualElement>("camera-container")),
            (root.Q<Button>("lights_tab"), root.Q<VisualElement>("lights-container")),
            (root.Q<Button>("rendering_tab"), root.Q<VisualElement>("rendering-container")),
            (root.Q<Button>("postprocess_tab"), root.Q<VisualElement>("postprocess-container")));

        StartCamera();
        StartLights();
        StartRendering();
        StartPostProcessing();

        root.Q<Button>("reset-button").RegisterCallback<ClickEvent>(evt => OnResetButton?.Invoke());
        root.Q<Button>("apply-changes-button").RegisterCallback<ClickEvent>(evt => OnApplyChangesButton?.Invoke());

        // Called after all four tabs and the two global buttons are wired.
        base.Start();
    }

    #region Helpers

    /// <summary>
    /// Each helper below finds its element by name and forwards only user edits, because the Set
    /// helpers write without notifying.
    /// </summary>
    private void Drop(string name, Action<string> changed)
    {
        root.Q<DropdownField>(name).RegisterValueChangedCallback(evt => changed(evt.newValue));
    }

    private void Toggle(string name, Action<bool> changed)
    {
        root.Q<Toggle>(name).RegisterValueChangedCallback(evt => changed(evt.newValue));
    }

    private void Slider(string name, Action<float> changed)
    {
        root.Q<Slider>(name).RegisterValueChangedCallback(evt => changed(evt.newValue));
    }

    private void Float(string name, Action<float> changed)
    {
        root.Q<FloatField>(name).RegisterValueChangedCallback(evt => changed(evt.newValue));
    }

    /// <summary>
    /// The text field accepts only whole numbers. Typing "12" raises 12, while "12a" raises nothing
    /// and puts the previous text back without notifying.
    /// </summary>
    private void Integer(string name, Action<int> changed)
    {
        TextField field = root.Q<TextField>(name);
        field.RegisterValueChangedCallback(evt =>
        {
            if (int.TryParse(evt.newValue, out int value))
                changed(value);
            else
                field.SetValueWithoutNotify(evt.previousValue);
        });
    }

    private void Button(string name, Action clicked)
    {
        root.Q<Button>(name).RegisterCallback<ClickEvent>(evt => clicked());
    }

    /// <summary>
    /// A colour box: a press opens the colour picker from its colour, each picked colour shows on it
    /// and is raised.
    /// </summary>
    private void ColorBox(string name, Action<Color> changed)
    {
        VisualElement box = root.Q<VisualElement>(name);
        // The picker opens on the colour currently shown by the box, and every picked colour is
        // both shown and forwarded.
        box.RegisterCallback<MouseDownEvent>(evt => UIManager.OnColorPickerBtn(box.style.backgroundColor.value, color =>
        {
            box.style.backgroundColor = color;
            changed(color);
        }, this));
    }

    /// <summary>
    /// A value missing from the choices falls back to the first choice, or to "" when there are
    /// none. For example, a CameraPath that matches no camera shows "Custom".
    /// </summary>
    private void SetDrop(string name, List<string> choices, string value)
    {
        DropdownField drop = root.Q<DropdownField>(name);
        drop.choices = choices;
        drop.SetValueWithoutNotify(choices.Contains(value) ? value : (choices.Count > 0 ? choices[0] : ""));
    }

    /// <summary>
    /// The names come in declaration order, and the dropdown callbacks parse them back with
    /// Enum.TryParse.
    /// </summary>
    private static List<string> Names<T>() where T : struct, Enum => Enum.GetNames(typeof(T)).ToList();

    /// <summary>
    /// The value writes use SetValueWithoutNotify, and SetColor only sets a style, so none of them
    /// triggers a registered callback.
    /// </summary>
    private void SetToggle(string name, bool value) => root.Q<Toggle>(name).SetValueWithoutNotify(value);
    private void SetSlider(string name, float value) => root.Q<Slider>(name).SetValueWithoutNotify(value);
    private void SetFloat(string name, float value) => root.Q<FloatField>(name).SetValueWithoutNotify(value);
    private void SetInteger(string name, int value) => root.Q<TextField>(name).SetValueWithoutNotify(value.ToString());
    private void SetColor(string name, Color value) => root.Q<VisualElement>(name).style.backgroundColor = value;

    #endregion

    #region Camera

    private void StartCamera()
    {
        Drop("camera_drop", value =>
        {
            // The dropdown index is read instead of the text. Index 0 (Custom) gives -1 and raises
            // null; index 2 raises cameras[1].
            int index = root.Q<DropdownField>("camera_drop").index - 1;
            OnCameraChanged?.Invoke(index >= 0 && index < cameras.Count ? cameras[index] : null);
        });
        Drop("clear-flags_drop", value => OnClearFlagsChanged?.Invoke(value));
        ColorBox("background-color", value => OnBackgroundColorChanged?.Invoke(value));
        Float("near_field", value => OnNearChanged?.Invoke(value));
        Float("far_field", value => OnFarChanged?.Invoke(value));
        // A name that does not parse as a RenderingPath raises nothing.
        Drop("rendering-path_drop", value =>
        {
            if (Enum.TryParse(value, out RenderingPath path))
                OnRenderingPathChanged?.Invoke(path);
        });
        Button("camera-reset_btn", () => OnCameraResetButton?.Invoke());
    }

    /// <summary>
    /// Rebuilds the camera list on each call, including inactive cameras, and names each one by its
    /// path relative to the scene. It ends with SetCurrentPpFog, because the fog fields depend on
    /// the main camera's rendering path.
    /// </summary>
    public void SetCameraComponent(GaldaNex.Environment env)
    {
        environment = env;
        GaldaNex.Scene scene = IVE_Main.manager?.GetCurrentScene();
        cameras.Clear();
        List<string> names = new List<string> { Custom };
        // A destroyed scene object tests false here, the same as null, so the list then holds
        // Custom only.
        if (scene != null && scene.Go)
        {
            foreach (Camera camera in scene.Go.GetComponentsInChildren<Camera>(true))
            {
                cameras.Add(camera);
                names.Add(scene.RelativePath(camera.gameObject));
            }
        }
        SetDrop("camera_drop", names, env.CameraPath);
        SetDrop("clear-flags_drop", Names<CameraClearFlags>(), env.clearFlag.ToString());
        SetColor("background-color", env.backgroundColor);
        SetFloat("near_field", env.near);
        SetFloat("far_field", env.far);
        SetDrop("rendering-path_drop", Names<RenderingPath>(), env.renderingPath.ToString());
        SetCurrentPpFog();
    }

    #endregion

    #region Lights

    private void StartLights()
    {
        DropdownField lightDrop = root.Q<DropdownField>("light_drop");
        // Selection goes by position, so two lights with the same name still map to their own
        // index.
        lightDrop.RegisterValueChangedCallback(evt => SelectLight(lightDrop.index));

        Toggle("light-active_toggle", value => OnActivateValueChanged?.Invoke(value, editedLight));
        // Name edits are forwarded only while a light is selected.
        root.Q<TextField>("light-name_field").RegisterValueChangedCallback(evt =>
        {
            if (editedLight >= 0)
                OnLightNameChanged?.Invoke(evt.newValue, editedLight);
        });
        Drop("light-type_drop", value =>
        {
            OnLightTypeChanged?.Invoke(value, editedLight);
            // Reads the light again after the handler has run and refills its fields, so the range
            // and spot angle enabling follows the type the handler left.
            SetLightComponent(environment.Lights[editedLight]);
        });
        ColorBox("light-color", value => OnLightColorChanged?.Invoke(value, editedLight));
        Slider("light-intensity_slider", value => OnIntensityChanged?.Invoke(value, editedLight));
        Float("light-range_field", value => OnRangeChanged?.Invoke(value, editedLight));
        Slider("light-spot-angle_slider", value => OnSpotAngleChanged?.Invoke(value, editedLight));
        Drop("light-shadow-type_drop", value => OnShadowTypeValueChanged?.Invoke(value, editedLight));
        Slider("light-shadow-strength_slider", value => OnShadowStrengthValueChanged?.Invoke(value, editedLight));
        Integer("light-mask_field", value => OnLightMaskChanged?.Invoke(value, editedLight));

        LightPositionController = new VectorController(VectorController.VectorType.Vector3, root.Q<VisualElement>("light-position"), true);
        LightPositionController.OnVectorChanged += value => OnPositionChanged?.Invoke(value, editedLight);
        LightPositionController.OnCoordinateButtonClicked += value => OnCoordinateButtonClicked?.Invoke(value, editedLight);
        LightRotationController = new VectorController(VectorController.VectorType.Vector3, root.Q<VisualElement>("light-rotation"));
        LightRotationController.OnVectorChanged += value => OnRotationChanged?.Invoke(value, editedLight);

        Button("add-light_btn", () =>
        {
            OnAddLight?.Invoke();
            // Selects the last light in the list the handler leaves.
            SetLightList(environment.Lights.Count - 1);
        });
        Button("remove-light_btn", () =>
        {
            if (editedLight < 0)
                return;
            OnRemoveLight?.Invoke(editedLight);
            // With three lights, removing index 2 leaves two and Min(2, 1) selects the new last
            // one. Removing index 0 selects whatever moved into slot 0. Removing the only light
            // gives -1, and nothing is selected.
            SetLightList(Mathf.Min(editedLight, environment.Lights.Count - 1));
        });
        Button("reset-light_btn", () =>
        {
            if (editedLight >= 0)
                OnResetSelectedLight?.Invoke(editedLight);
        });
        Button("reset-all-lights_btn", () => OnResetAllLights?.Invoke());
    }

    /// <summary>
    /// Fills the light list and selects the light of that index (none when the list is empty).
    /// </summary>
    private void SetLightList(int selected)
    {
        // Nothing is filled before an environment has been set.
        if (environment == null)
            return;
        List<string> names = environment.Lights.Select(x => x.Name).ToList();
        DropdownField lightDrop = root.Q<DropdownField>("light_drop");
        lightDrop.choices = names;
        // The index is clamped into the list. For example, 7 with three lights becomes 2, and any
        // index with an empty list becomes -1.
        selected = names.Count == 0 ? -1 : Mathf.Clamp(selected, 0, names.Count - 1);
        lightDrop.SetValueWithoutNotify(selected >= 0 ? names[selected] : "");
        SelectLight(selected);
    }

    private void SelectLight(int index)
    {
        // editedLight is set before the fields are filled and before the delegate is raised, so
        // handlers already see the new index.
        editedLight = index;
        // With no light selected, the whole settings block is disabled.
        root.Q<VisualElement>("light-settings").SetEnabled(index >= 0);
        if (index >= 0 && index < environment.Lights.Count)
            SetLightComponent(environment.Lights[index]);
        OnEditedLightIndexChanged?.Invoke(index);
    }

    public void SetLightComponent(GaldaNex.IVE_Light light)
    {
        SetToggle("light-active_toggle", light.Active);
        root.Q<TextField>("light-name_field").SetValueWithoutNotify(light.Name);
        // Only three types are offered, so a light of any other type shows Directional through the
        // SetDrop fallback.
        SetDrop("light-type_drop", new List<string> { LightType.Directional.ToString(), LightType.Point.ToString(), LightType.Spot.ToString() }, light.Type.ToString());
        SetColor("light-color", light.Color);
        SetSlider("light-intensity_slider", light.Intensity);
        SetFloat("light-range_field", light.Range);
        SetSlider("light-spot-angle_slider", light.SpotAngle);
        SetDrop("light-shadow-type_drop", Names<LightShadows>(), light.ShadowType.ToString());
        SetSlider("light-shadow-strength_slider", light.ShadowStrength);
        SetInteger("light-mask_field", light.CullingMask);
        LightPositionController.SetValue(light.Position);
        LightRotationController.SetValue(light.Rotation);
        // Range serve solo a Point e Spot, l'angolo solo a Spot
        root.Q<FloatField>("light-range_field").SetEnabled(light.Type != LightType.Directional);
        root.Q<Slider>("light-spot-angle_slider").SetEnabled(light.Type == LightType.Spot);
    }

    /// <summary>
    /// Shows the new name of the edited light in its field and in the list.
    /// </summary>
    public void ChangeName(string name)
    {
        root.Q<TextField>("light-name_field").SetValueWithoutNotify(name);
        DropdownField lightDrop = root.Q<DropdownField>("light_drop");
        // The entry is replaced at editedLight only when that index exists in the current choices,
        // which keeps the list and the indexes aligned.
        if (editedLight < 0 || editedLight >= lightDrop.choices.Count)
            return;
        // A copy of the choices is edited and then assigned back as the new list.
        List<string> names = new List<string>(lightDrop.choices);
        names[editedLight] = name;
        lightDrop.choices = names;
        lightDrop.SetValueWithoutNotify(name);
    }

    #endregion

    #region Rendering

    private void StartRendering()
    {
        Drop("rendering_drop", value => OnRenderingSelected?.Invoke(value));
        Button("reset-rendering_btn", () => OnResetRendering?.Invoke());

        SkyboxMaterialDrop = root.Q<DropdownField>("skybox-material_drop");
        SkyboxMaterialDrop.RegisterValueChangedCallback(evt =>
        {
            // Without a skybox instance, a pick raises nothing.
            if (IVE_SkyBox.Instance == null)
                return;
            OnSkyboxMaterialChanged?.Invoke(IVE_SkyBox.Instance.GetSkyboxMaterial(evt.newValue));
        });
        ColorBox("realtime-shadow-color", value => OnRealtimeShadowColorChanged?.Invoke(value));
        Toggle("skybox-rotate_toggle", value => OnSkyboxRotate?.Invoke(value));
        root.Q<SliderInt>("skybox-rotation_slider").RegisterValueChangedCallback(evt => OnSkyboxRotation?.Invoke(evt.newValue));
        Slider("skybox-speed_slider", value => OnSkyboxSpeed?.Invoke(value));
        Slider("skybox-exposure_slider", value => OnSkyboxExposure?.Invoke(value));
        ColorBox("skybox-tint-color", value => OnSkyboxTintColor?.Invoke(value));

        Drop("env-light-source_drop", value =>
        {
            if (Enum.TryParse(value, out AmbientMode mode))
                OnEnvLightSourceChanged?.Invoke(mode);
        });
        Slider("ambient-intensity_slider", value => OnAmbientIntensity?.Invoke(value));
        ColorBox("ambient-sky-color", value => OnAmbientSkyColor?.Invoke(value));
        Slider("ambient-sky-intensity_slider", value => OnAmbientSkyColorIntensity?.Invoke(value));
        ColorBox("gradient-equator-color", value => OnGradientEquatorColor?.Invoke(value));
        Slider("gradient-equator-intensity_slider", value => OnGradientEquatorColorIntensity?.Invoke(value));
        ColorBox("gradient-ground-color", value => OnGradientGroundColor?.Invoke(value));
        Slider("gradient-ground-intensity_slider", value => OnGradientGroundColorIntensity?.Invoke(value));

        Drop("reflection-source_drop", value =>
        {
            IVE_SkyBox.SkyboxMaterial material = null;
            if (IVE_SkyBox.Instance != null)
                material = IVE_SkyBox.Instance.SkyboxMaterials.Find(x => x.cubemap != null && x.cubemap.name == value);
            OnReflectionSourceChanged?.Invoke(material ?? new IVE_SkyBox.SkyboxMaterial());
        });
        Drop("reflection-resolution_drop", value => OnReflectionResolutionChanged?.Invoke(int.Parse(value)));
        Slider("reflection-intensity_slider", value => OnReflectionIntensityChanged?.Invoke(value));
        root.Q<SliderInt>("reflection-bounces_slider").RegisterValueChangedCallback(evt => OnReflectionBouncesChanged?.Invoke(evt.newValue));

        Toggle("fog_toggle", value => OnEnableFogValueChanged?.Invoke(value));
        ColorBox("fog-color", value => OnFogColorChanged?.Invoke(value));
        Drop("fog-mode_drop", value => OnFogModeChanged?.Invoke(value));
        Slider("fog-density_slider", value => OnFogDensityChanged?.Invoke(value));
    }

    private void SetRenderingComponent(GaldaNex.Environment env)
    {
        var rendering = env.Rendering;
        List<string> lightings = new List<string> { Custom };
        lightings.AddRange(env.DbContents.Select(x => x.id));
        // An empty RenderingLightId shows Custom; otherwise the list offers the ids of DbContents
        // after Custom.
        SetDrop("rendering_drop", lightings, string.IsNullOrEmpty(env.RenderingLightId) ? Custom : env.RenderingLightId);

        // Without a skybox instance, the lists below fall back to an empty list, so only the fixed
        // entries remain.
        List<IVE_SkyBox.SkyboxMaterial> skyboxes = IVE_SkyBox.Instance != null ? IVE_SkyBox.Instance.SkyboxMaterials : new List<IVE_SkyBox.SkyboxMaterial>();
        SkyboxMaterialDrop.choices = skyboxes.Where(x => x.material != null).Select(x => x.material.name).ToList();
        // The value is set directly and not through SetDrop, so it can show a name that is not
        // among the choices, or "" when there is no skybox.
        SkyboxMaterialDrop.SetValueWithoutNotify(rendering.skybox != null ? rendering.skybox.name : "");
        SetColor("realtime-shadow-color", rendering.realTimeShadowColor);
        SetToggle("skybox-rotate_toggle", env.skyboxDynamicRotation);
        root.Q<SliderInt>("skybox-rotation_slider").SetValueWithoutNotify(rendering.skyboxRotation);
        SetSlider("skybox-speed_slider", env.skyboxSpeedRotation);
        SetSlider("skybox-exposure_slider", rendering.skyboxExposure);
        SetColor("skybox-tint-color", rendering.skyboxTintColor);

        SetDrop("env-light-source_drop", Names<AmbientMode>(), rendering.ambientMode.ToString());
        SetSlider("ambient-intensity_slider", rendering.ambientIntensity);
        SetColor("ambient-sky-color", rendering.ambientSkyColor);
        SetSlider("ambient-sky-intensity_slider", env.ambientSkyColorIntensity);
        SetColor("gradient-equator-color", rendering.ambientEquatorColor);
        SetSlider("gradient-equator-intensity_slider", env.gradientEquatorColorIntensity);
        SetColor("gradient-ground-color", rendering.ambientGroundColor);
        SetSlider("gradient-ground-intensity_slider", env.gradientGroundColorIntensity);

        List<string> reflections = new List<string> { "Skybox" };
        reflections.AddRange(skyboxes.Where(x => x.cubemap != null).Select(x => x.cubemap.name));
        // The choices follow the same "Skybox" then cubemap-name order that the source callback
        // searches.
        SetDrop("reflection-source_drop", reflections, rendering.customReflectionTexture != null ? rendering.customReflectionTexture.name : "Skybox");
        // A resolution that is not one of the listed sizes shows "16", the first choice.
        SetDrop("reflection-resolution_drop", ReflectionResolutions, rendering.defaultReflectionResolution.ToString());
        SetSlider("reflection-intensity_slider", rendering.reflectionIntensity);
        root.Q<SliderInt>("reflection-bounces_slider").SetValueWithoutNotify(rendering.reflectionBounces);

        SetToggle("fog_toggle", rendering.fog);
        SetColor("fog-color", rendering.fogColor);
        SetDrop("fog-mode_drop", Names<FogMode>(), rendering.fogMode.ToString());
        SetSlider("fog-density_slider", rendering.fogDensity);
    }

    #endregion

    #region PostProcessing

    private void StartPostProcessing()
    {
        Drop("pp-layer_drop", value => OnPpLayerChanged?.Invoke(value));
        Drop("pp-volume_drop", value => OnPpVolumeChanged?.Invoke(value));
        Toggle("pp-enable_toggle", value => OnPpEnableChanged?.Invoke(value));
        Drop("pp-antialias-mode_drop", value =>
        {
            if (Enum.TryParse(value, out PostProcessLayer.Antialiasing mode))
                OnPpAntiAliasModeChanged?.Invoke(mode);
        });
        Drop("pp-antialias-quality_drop", value =>
        {
            if (Enum.TryParse(value, out SubpixelMorphologicalAntialiasing.Quality quality))
                OnPpAntiAliasQualityChanged?.Invoke(quality);
        });
        Integer("pp-layer-mask_field", value => OnPpLayerMaskChanged?.Invoke(value));
        Toggle("pp-fast-mode_toggle", value => OnPpFastModeChanged?.Invoke(value));
        Toggle("pp-keep-alpha_toggle", value => OnPpKeepAlphaChanged?.Invoke(value));
        Slider("pp-jitter-spread_slider", value => OnPpJitterSpreadChanged?.Invoke(value));
        Slider("pp-motion-blending_slider", value => OnPpMotionBlendingChanged?.Invoke(value));
        Slider("pp-stationary-blending_slider", value => OnPpStationaryBlendingChanged?.Invoke(value));
        Slider("pp-sharpness_slider", value => OnPpSharpnessChanged?.Invoke(value));
        Toggle("pp-fog_toggle", value => OnPpFogEnabledChanged?.Invoke(value));
        Toggle("pp-fog-exclude-skybox_toggle", value => OnPpFogExcludeSkyboxChanged?.Invoke(value));
        Toggle("pp-stop-nan_toggle", value => OnPpStopNaNPropagationChanged?.Invoke(value));
        Toggle("pp-final-blit_toggle", value => OnPpFinalBlitToCameraTargetChanged?.Invoke(value));
        Button("reset-pp_btn", () => OnResetPp?.Invoke());

        // Pannelli degli effetti del profilo della scena
        Effect("AmbientOcclusion_btn", () => UIManager.ShowAndInitializeBySideWindow<AmbientOcclusionController, AmbientOcclusion>(this, Profile.AmbientOcclusion));
        Effect("AutoExposure_btn", () => UIManager.ShowAndInitializeBySideWindow<AutoExposureController, AutoExposure>(this, Profile.AutoExposure));
        Effect("Bloom_btn", () => UIManager.ShowAndInitializeBySideWindow<BloomController, (Bloom, IVE_PostProcess.OtherProfileSettings)>(this, (Profile.Bloom, Profile.Others)));
        Effect("ChromaticAberration_btn", () => UIManager.ShowAndInitializeBySideWindow<ChromaticAberrationController, (ChromaticAberration, IVE_PostProcess.OtherProfileSettings)>(this, (Profile.ChromaticAberration, Profile.Others)));
        Effect("ColorGrading_btn", () => UIManager.ShowAndInitializeBySideWindow<ColorGradingController, ColorGrading>(this, Profile.ColorGrading));
        Effect("DepthOfField_btn", () => UIManager.ShowAndInitializeBySideWindow<DepthOfFieldController, DepthOfField>(this, Profile.DepthOfField));
        Effect("Grain_btn", () => UIManager.ShowAndInitializeBySideWindow<GrainController, Grain>(this, Profile.Grain));
        Effect("LensDistortion_btn", () => UIManager.ShowAndInitializeBySideWindow<LensDistortionController, LensDistortion>(this, Profile.LensDistortion));
        Effect("MotionBlur_btn", () => UIManager.ShowAndInitializeBySideWindow<MotionBlurController, MotionBlur>(this, Profile.MotionBlur));
        Effect("ScreenSpaceReflections_btn", () => UIManager.ShowAndInitializeBySideWindow<ScreenSpaceReflectionsController, ScreenSpaceReflections>(this, Profile.ScreenSpaceReflections));
        Effect("Vignette_btn", () => UIManager.ShowAndInitializeBySideWindow<VignetteController, Vignette>(this, Profile.Vignette));
    }

    /// <summary>
    /// Read at each click, so an effect button always opens on the environment set most recently.
    /// </summary>
    private IVE_PostProcess.Profile Profile => environment.PostProcess.Profile;

    // The effect panel opened last and its opener: Apply and Reset make a new edited environment, and an open
    // panel is opened again on its effect, else it would go on editing the one before.
    private IController effectPanel;
    private Func<IController> openEffect;

    /// <summary>
    /// openEffect is stored before it is called, and the panel it returns is kept.
    /// </summary>
    private void Effect(string name, Func<IController> open) => Button(name, () => effectPanel = (openEffect = open)());

    /// <summary>
    /// Also sets environment, because the Profile property and a reopened panel read it.
    /// </summary>
    public void SetPostProcessingComponent(GaldaNex.Environment env)
    {
        environment = env;
        GaldaNex.Scene scene = IVE_Main.manager?.GetCurrentScene();
        List<string> layers = new List<string> { Custom };
        List<string> volumes = new List<string> { Custom };
        if (scene != null && scene.Go)
        {
            // Layers and volumes are listed by relative path after Custom, inactive objects
            // included.
            layers.AddRange(scene.Go.GetComponentsInChildren<PostProcessLayer>(true).Select(x => scene.RelativePath(x.gameObject)));
            volumes.AddRange(scene.Go.GetComponentsInChildren<PostProcessVolume>(true).Select(x => scene.RelativePath(x.gameObject)));
        }
        IVE_PostProcess.Layer layer = env.PostProcess.Layer;
        SetDrop("pp-layer_drop", layers, env.PostProcess.LayerPath);
        SetDrop("pp-volume_drop", volumes, env.PostProcess.VolumePath);
        SetToggle("pp-enable_toggle", layer.Enabled);
        SetDrop("pp-antialias-mode_drop", Names<PostProcessLayer.Antialiasing>(), layer.antialiasingMode.ToString());
        SetDrop("pp-antialias-quality_drop", Names<SubpixelMorphologicalAntialiasing.Quality>(), layer.quality.ToString());
        SetInteger("pp-layer-mask_field", layer.volumeLayer);
        SetToggle("pp-fast-mode_toggle", layer.fastMode);
        SetToggle("pp-keep-alpha_toggle", layer.keepAlpha);
        SetSlider("pp-jitter-spread_slider", layer.jitterSpread);
        SetSlider("pp-motion-blending_slider", layer.motionBlending);
        SetSlider("pp-stationary-blending_slider", layer.stationaryBlending);
        SetSlider("pp-sharpness_slider", layer.sharpness);
        SetToggle("pp-fog_toggle", layer.fogEnabled);
        SetToggle("pp-fog-exclude-skybox_toggle", layer.excludeSkybox);
        SetToggle("pp-stop-nan_toggle", layer.stopNaNPropagation);
        SetToggle("pp-final-blit_toggle", layer.finalBlitToCameraTarget);
        SetCurrentPpFog();
        // Only a panel that is still open is reopened; a closed one is left alone.
        if (effectPanel != null && effectPanel.IsOpen())
            effectPanel = openEffect();
    }

    /// <summary>
    /// The post-processing fog works only with deferred shading: its fields are enabled only then.
    /// </summary>
    public void SetCurrentPpFog()
    {
        // Without a main camera this is false, so both fog fields are disabled.
        bool deferred = Camera.main != null && Camera.main.renderingPath == RenderingPath.DeferredShading;
        root.Q<Toggle>("pp-fog_toggle").SetEnabled(deferred);
        root.Q<Toggle>("pp-fog-exclude-skybox_toggle").SetEnabled(deferred);
    }

    #endregion

    public override void Initialize(GaldaNex.Environment data)
    {
        // environment is set first because SetLightList, the rendering fill and Profile all read
        // it.
        environment = data;
        SetCameraComponent(data);
        // The first fill selects light 0. Later fills keep the light already selected, clamped to
        // the new list.
        SetLightList(editedLight < 0 ? 0 : editedLight);
        SetRenderingComponent(data);
        SetPostProcessingComponent(data);
    }

    public override void Dispose()
    {
        base.Dispose();
    }
}
