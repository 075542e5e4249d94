/*
 * Runs an environment editor window: Reset takes a snapshot of the current scene's environment
 * (OriginalEnvironment) and a working copy (EditedEnvironment), and the Start* methods subscribe
 * handlers to the window controller's events. Most camera, rendering and post-process handlers
 * write each change into the working copy and into Unity's live camera, RenderSettings, skybox or
 * post-process layer, so the change shows at once. Light handlers mostly change only the working
 * copy, while a preview object placed at the selected light follows the transform gizmos. Reset
 * buttons copy one section back from the snapshot. ApplyChanges copies the working copy into the
 * scene and saves it, and FixedUpdate keeps the window title marked while the two copies differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Crest;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UIElements;
using AmbientMode = UnityEngine.Rendering.AmbientMode;
using Button = UnityEngine.UIElements.Button;
using DefaultReflectionMode = UnityEngine.Rendering.DefaultReflectionMode;

public class EnvironmentOptionsAction : BaseAction
{
    /// <summary>
    /// Window controller taken from UIManager in Start; it raises every edit event and is refreshed
    /// through Initialize and the Set*Component calls after bulk changes.
    /// </summary>
    EnvironmentOptionsController controller;
    /// <summary>
    /// Snapshot rebuilt by Reset from the scene's environment; every reset handler copies from it
    /// and Changes compares against it.
    /// </summary>
    GaldaNex.Environment OriginalEnvironment;
    /// <summary>
    /// Working copy that all handlers write to; it reaches the scene only when ApplyChanges copies
    /// it into currentScene.environment.
    /// </summary>
    public GaldaNex.Environment EditedEnvironment { get; protected set; }
    /// <summary>
    /// Index into EditedEnvironment.Lights of the light selected in the controller; while it is
    /// negative SetLightObject shows no preview, and the gizmo handlers use it to pick the light
    /// they move.
    /// </summary>
    int EditedLightIndex = -1;
    /// <summary>
    /// Scene whose environment is being edited; FixedUpdate compares its id with the manager's
    /// current scene to detect a scene switch.
    /// </summary>
    GaldaNex.Scene currentScene;

    /// <summary>
    /// Preview objects created once in StartLights; CurrentLightType always refers to the one
    /// matching the selected light's type.
    /// </summary>
    GameObject SpotLight, PointLight, DirectionalLight, CurrentLightType;
    /// <summary>
    /// Shared material of the point-light preview, recolored to the selected light's color with
    /// alpha 0.75; being a sharedMaterial, the change reaches every renderer using it.
    /// </summary>
    Material LightMaterial;
    /// <summary>
    /// Light position captured when switching to camera-relative coordinates; Position adds
    /// camera-axis offsets to it.
    /// </summary>
    Vector3 cameraCoordinateStartPos;

    /// <summary>
    /// Gets the controller, registers the camera, light, rendering and post-process handler groups,
    /// and hooks the reset, apply and window show/hide events.
    /// </summary>
    protected void Start()
    {
        base.Start();
        adc = "Vuoi salvare le modifiche effettuate sull'Environment?";

        controller = UIManager.GetWindowController<EnvironmentOptionsController>();
        InitWindowController(controller);

        StartCamera();
        // Runs as a coroutine because light setup waits for ActionManager; until it finishes, the
        // light events have no handlers and CurrentLightType is still null.
        StartCoroutine(StartLights());
        StartRendering();
        StartPostProcessing();

        controller.OnResetButton += ControllerReset;
        controller.OnApplyChangesButton += ApplyChanges;

        // On hide the gizmo handlers are removed so later drags elsewhere don't move the light;
        // the preview and color picker are hidden and the component is disabled, which stops
        // FixedUpdate.
        CloseWindowController.OnHideWindow += () =>
        {
            ActionManager.Instance.TransformGizmos.OnDrag -= TransformGizmos_OnDrag;
            ActionManager.Instance.TransformGizmos.OnRotate -= TransformGizmos_OnRotate;
            ActionManager.Instance.HideAxes();
            CurrentLightType.SetActive(false);
            UIManager.HideWindow<ColorPickerController>();
            enabled = false;
        };
        // Paired with the hide handler, so each show adds the gizmo subscriptions once and they
        // don't stack across show/hide cycles.
        CloseWindowController.OnShowWindow += () =>
        {
            ActionManager.Instance.TransformGizmos.OnDrag += TransformGizmos_OnDrag;
            ActionManager.Instance.TransformGizmos.OnRotate += TransformGizmos_OnRotate;
        };
    }

    /// <summary>
    /// Waits until ActionManager reports it has started, then creates the three previews and
    /// subscribes every per-light handler; each handler receives the index of the edited light.
    /// </summary>
    IEnumerator StartLights()
    {
        yield return new WaitUntil(() => ActionManager.Instance.Started);

        SpotLight = Instantiate(Resources.Load("SpotLight")) as GameObject;
        PointLight = Instantiate(Resources.Load("PointLight")) as GameObject;
        DirectionalLight = Instantiate(Resources.Load("DirectionalLight")) as GameObject;

        // The color is taken from the point-light preview only, and both the color handler and
        // SetLightObject recolor it.
        LightMaterial = PointLight.GetComponent<MeshRenderer>().sharedMaterial;

        SpotLight.SetActive(false);
        PointLight.SetActive(false);
        DirectionalLight.SetActive(false);
        // Directional is the default, so hiding or resetting before any light is selected still
        // has an object to deactivate.
        CurrentLightType = DirectionalLight;

        // Any tab click rebuilds the preview; SetLightObject shows it only while tab 1 is active.
        controller.tabController.OnTabClicked += _ =>
        {
            SetLightObject();
        };

        controller.OnActivateValueChanged += (value, index) =>
        {
            EditedEnvironment.Lights[index].Active = value;
        };
        controller.OnPositionChanged += Position;
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
        controller.OnRotationChanged += (value, index) =>
        {
            // One chained assignment keeps the preview's rotation and the stored light rotation
            // equal.
            CurrentLightType.transform.eulerAngles = EditedEnvironment.Lights[index].Rotation = value;
        };

        #region Default_Editor

        // Stores the new selection first, because SetLightObject reads EditedLightIndex to choose
        // and place the preview.
        controller.OnEditedLightIndexChanged += index =>
        {
            EditedLightIndex = index;
            SetLightObject();
        };


        #endregion

        #region Lights_Editor

        controller.OnIntensityChanged += (value, index) =>
        {
            EditedEnvironment.Lights[index].Intensity = value;
        };

        controller.OnRangeChanged += (value, index) =>
        {
            EditedEnvironment.Lights[index].Range = value;
        };

        controller.OnSpotAngleChanged += (value, index) =>
        {
            EditedEnvironment.Lights[index].SpotAngle = value;
        };

        controller.OnShadowTypeValueChanged += (value, index) =>
        {
            // Parsing ignores case, so "soft" yields LightShadows.Soft; a string that matches no
            // member leaves the stored shadow type unchanged.
            if (Enum.TryParse(value, true, out LightShadows shadowType))
            {
                EditedEnvironment.Lights[index].ShadowType = shadowType;
            }
        };

        controller.OnShadowStrengthValueChanged += (value, index) =>
        {
            EditedEnvironment.Lights[index].ShadowStrength = value;
        };

        controller.OnLightColorChanged += (value, index) =>
        {
            EditedEnvironment.Lights[index].Color = value;
            LightMaterial.color = new Color(value.r, value.g, value.b, .75f);
        };
        controller.OnLightTypeChanged += (value, index) =>
        {
            if (Enum.TryParse(value, true, out LightType type))
            {
                EditedEnvironment.Lights[index].Type = type;
            }
        };


        // FindIndex returns the first light with the requested name. A match at a different index
        // rejects the rename and puts the old name back in the field, while renaming a light to
        // its own name passes because the match equals index.
        controller.OnLightNameChanged += (value, index) =>
        {
            var sameName = EditedEnvironment.Lights.FindIndex(x => x.Name == value);
            if (sameName >= 0 && sameName != index)
            {
                Engine.Message($"Esiste gia' una luce di nome {value}");
                controller.ChangeName(EditedEnvironment.Lights[index].Name);
            }
            else
            {
                EditedEnvironment.Lights[index].Name = value;
                controller.ChangeName(value);
            }
        };
        controller.OnLightMaskChanged += (value, index) =>
        {
            EditedEnvironment.Lights[index].CullingMask = value;
        };

        // Builds a unique name from the new light's base name and a two-digit counter. For
        // example, with base "Light" and "Light_01" and "Light_02" already present, the loop tries
        // 01 and 02 and settles on "Light_03"; from 100 on, "D2" gives three digits.
        controller.OnAddLight += () =>
        {
            var newLight = new GaldaNex.IVE_Light(null, currentScene.Lights.transform);

            int lightId = 1;
            var lightName = newLight.Name + "_" + lightId.ToString("D2");
            var sameName = EditedEnvironment.Lights.FindIndex(x => x.Name == lightName);
            while (sameName >= 0)
            {
                lightId++;
                lightName = newLight.Name + "_" + lightId.ToString("D2");
                sameName = EditedEnvironment.Lights.FindIndex(x => x.Name == lightName);
            }

            newLight.Name = lightName;

            // The light is added to the working copy only; the scene keeps its old list until
            // ApplyChanges.
            EditedEnvironment.Lights.Add(newLight);
        };
        controller.OnRemoveLight += index =>
        {
            // The game object is destroyed before the entry is removed, and RemoveAt shifts every
            // later light down by one index.
            Destroy(EditedEnvironment.Lights[index].go);
            EditedEnvironment.Lights.RemoveAt(index);
        };

        controller.OnResetSelectedLight += index =>
        {
            // The original light is matched by game object rather than by index, because adds and
            // removals shift indices; a light added after the snapshot has no match and is left as
            // it is.
            var light = OriginalEnvironment.Lights.Find(x => x.go == EditedEnvironment.Lights[index].go);
            if (light != null)
            {
                EditedEnvironment.Lights[index].CopyFrom(light);
                EditedEnvironment.Lights[index].SetLight();
                controller.SetLightComponent(EditedEnvironment.Lights[index]);
            }
        };
        // Copies the original light list back, calls Reset on each light, then reinitializes the
        // whole controller so every light field shows the restored values.
        controller.OnResetAllLights += () =>
        {
            EditedEnvironment.CopyFromLights(OriginalEnvironment);

            foreach (var envLight in EditedEnvironment.Lights)
            {
                envLight.Reset();
            }

            controller.Initialize(EditedEnvironment);
        };

        #endregion
    }

    /// <summary>
    /// Registers the camera handlers, most of which write to both EditedEnvironment and Camera.main
    /// so edits show at once.
    /// </summary>
    void StartCamera()
    {
        #region Default

        // A chosen camera supplies its settings, its path relative to the scene and a saved view
        // under CameraPathViewId; a null camera only marks the path "Custom". Either way
        // ResetCamera runs and the controller is refreshed.
        controller.OnCameraChanged += camera =>
        {
            if (camera != null)
            {
                EditedEnvironment.SetFromCamera(camera);
                EditedEnvironment.CameraPath = currentScene.RelativePath(camera.gameObject);
                IVE_Main.IVE_Loader.SaveCamera(currentScene, camera, EditedEnvironment.CameraPathViewId(), false);
            }
            else
            {
                EditedEnvironment.CameraPath = "Custom";
            }

            EditedEnvironment.ResetCamera();

            controller.SetCameraComponent(EditedEnvironment);
        };

        #endregion

        #region Camera

        controller.OnClearFlagsChanged += value =>
        {
            // The parse writes straight into the EditedEnvironment.clearFlag field, and the camera
            // is updated only when parsing succeeds.
            if (Enum.TryParse(value, true, out EditedEnvironment.clearFlag))
            {
                Camera.main.clearFlags = EditedEnvironment.clearFlag;
                // Skybox clearing with no skybox material selects the second entry of the skybox
                // dropdown, so there is a material to draw.
                if (EditedEnvironment.clearFlag == CameraClearFlags.Skybox && RenderSettings.skybox == null)
                {
                    controller.SkyboxMaterialDrop.index = 1;
                }
            }
        };

        controller.OnBackgroundColorChanged += value =>
        {
            EditedEnvironment.backgroundColor = value;
            Camera.main.backgroundColor = value;
        };

        controller.OnNearChanged += value =>
        {
            EditedEnvironment.near = value;
            Camera.main.nearClipPlane = value;
        };

        controller.OnFarChanged += value =>
        {
            EditedEnvironment.far = value;
            Camera.main.farClipPlane = value;
        };

        controller.OnRenderingPathChanged += value =>
        {
            EditedEnvironment.renderingPath = value;
            Camera.main.renderingPath = value;
            // MSAA is turned off under deferred shading, which Unity does not combine with MSAA;
            // the controller's post-process fog display is then refreshed for the new path.
            Camera.main.allowMSAA = value != RenderingPath.DeferredShading;
            controller.SetCurrentPpFog();
        };

        // Restores only the camera section from the snapshot, applies it through ResetCamera and
        // refreshes the camera fields.
        controller.OnCameraResetButton += () =>
        {
            EditedEnvironment.CopyFromCamera(OriginalEnvironment);
            EditedEnvironment.ResetCamera();
            controller.SetCameraComponent(EditedEnvironment);
        };

        #endregion
    }

    /// <summary>
    /// Registers the rendering handlers: skybox, ambient lighting, reflections and fog, each
    /// written to EditedEnvironment.Rendering (or EditedEnvironment) and to RenderSettings or
    /// IVE_SkyBox.
    /// </summary>
    void StartRendering()
    {
        // The value is a DbContents id. A match loads that entry's lighting and records it through
        // GetRenderLight; with no match the render-light id is cleared, the skybox is checked
        // against the known materials, and the rendering is reapplied and the controller
        // reinitialized.
        controller.OnRenderingSelected += value =>
        {
            var dbContent = EditedEnvironment.DbContents.Find(x => x.id == value);
            if (dbContent != null)
            {
                dbContent.LoadLighting();
                EditedEnvironment.GetRenderLight(value);
            }
            else
            {
                EditedEnvironment.RenderingLightId = "";

                // A skybox not found among IVE_SkyBox's materials is replaced by the first one in
                // that list.
                var material = IVE_SkyBox.Instance.SkyboxMaterials.Find(x => x.material == EditedEnvironment.Rendering.skybox);
                if (material == null)
                {
                    EditedEnvironment.Rendering.skybox = IVE_SkyBox.Instance.SkyboxMaterials[0].material;
                }

                EditedEnvironment.ResetRendering();
                controller.Initialize(EditedEnvironment);
            }
        };

        #region Default_Rendering

        // Restores only the rendering section from the snapshot, reapplies it and reinitializes
        // the controller.
        controller.OnResetRendering += () =>
        {
            EditedEnvironment.CopyFromRendering(OriginalEnvironment);
            EditedEnvironment.ResetRendering();
            controller.Initialize(EditedEnvironment);
        };

        #endregion

        #region Skybox

        controller.OnSkyboxMaterialChanged += value =>
        {
            RenderSettings.skybox = EditedEnvironment.Rendering.skybox = value;
        };

        controller.OnRealtimeShadowColorChanged += value =>
        {
            EditedEnvironment.Rendering.realTimeShadowColor = value;
            RenderSettings.subtractiveShadowColor = value;
        };

        #endregion

        #region Skybox_Settings

        controller.OnSkyboxRotate += value =>
        {
            EditedEnvironment.skyboxDynamicRotation = IVE_SkyBox.Instance.DynamicRotation = value;
        };

        controller.OnSkyboxRotation += value =>
        {
            EditedEnvironment.Rendering.skyboxRotation = value;
            IVE_SkyBox.Instance.Rotate(value);
        };

        controller.OnSkyboxSpeed += value =>
        {
            EditedEnvironment.skyboxSpeedRotation = IVE_SkyBox.Instance.Speed = value;
        };

        controller.OnSkyboxExposure += value =>
        {
            EditedEnvironment.Rendering.skyboxExposure = value;
            IVE_SkyBox.Instance.Exposure(value);
        };

        controller.OnSkyboxTintColor += value =>
        {
            EditedEnvironment.Rendering.skyboxTintColor = value;
            IVE_SkyBox.Instance.TintColor(value);
        };

        #endregion

        #region Lighting

        controller.OnEnvLightSourceChanged += value =>
        {
            RenderSettings.ambientMode = EditedEnvironment.Rendering.ambientMode = value;
        };

        controller.OnAmbientIntensity += value =>
        {
            EditedEnvironment.Rendering.ambientIntensity = value;
            RenderSettings.ambientIntensity = value;
        };

        // The stored color stays unscaled and the live color is multiplied by 2 raised to the
        // stored intensity: intensity 1 doubles it, 0 keeps it, -1 halves it. Each color handler
        // and its intensity handler recompute from both stored values, so the order of edits
        // doesn't matter; the equator and ground pairs below work the same way.
        controller.OnAmbientSkyColor += value =>
        {
            EditedEnvironment.Rendering.ambientSkyColor = value;
            RenderSettings.ambientSkyColor = value * Mathf.Pow(2, EditedEnvironment.ambientSkyColorIntensity);
        };

        controller.OnAmbientSkyColorIntensity += value =>
        {
            EditedEnvironment.ambientSkyColorIntensity = value;
            RenderSettings.ambientSkyColor = EditedEnvironment.Rendering.ambientSkyColor * Mathf.Pow(2, value);
        };

        controller.OnGradientEquatorColor += value =>
        {
            EditedEnvironment.Rendering.ambientEquatorColor = value;
            RenderSettings.ambientEquatorColor = value * Mathf.Pow(2, EditedEnvironment.gradientEquatorColorIntensity);
        };

        controller.OnGradientEquatorColorIntensity += value =>
        {
            EditedEnvironment.gradientEquatorColorIntensity = value;
            RenderSettings.ambientEquatorColor = EditedEnvironment.Rendering.ambientEquatorColor * Mathf.Pow(2, value);
        };

        controller.OnGradientGroundColor += value =>
        {
            EditedEnvironment.Rendering.ambientGroundColor = value;
            RenderSettings.ambientGroundColor = value * Mathf.Pow(2, EditedEnvironment.gradientGroundColorIntensity);
        };

        controller.OnGradientGroundColorIntensity += value =>
        {
            EditedEnvironment.gradientGroundColorIntensity = value;
            RenderSettings.ambientGroundColor = EditedEnvironment.Rendering.ambientGroundColor * Mathf.Pow(2, value);
        };

        // The chosen skybox entry decides both the reflection mode and the custom reflection
        // cubemap.
        controller.OnReflectionSourceChanged += value =>
        {
            UpdateReflectionSource(value);
        };

        controller.OnReflectionResolutionChanged += value =>
        {
            RenderSettings.defaultReflectionResolution = EditedEnvironment.Rendering.defaultReflectionResolution = value;
        };

        controller.OnReflectionIntensityChanged += value =>
        {
            RenderSettings.reflectionIntensity = EditedEnvironment.Rendering.reflectionIntensity = value;
        };

        controller.OnReflectionBouncesChanged += value =>
        {
            RenderSettings.reflectionBounces = EditedEnvironment.Rendering.reflectionBounces = value;
        };

        #endregion

        #region Fog

        controller.OnFogColorChanged += value =>
        {
            EditedEnvironment.Rendering.fogColor = value;
            RenderSettings.fogColor = value;
        };

        controller.OnEnableFogValueChanged += value =>
        {
            EditedEnvironment.Rendering.fog = value;
            RenderSettings.fog = value;
        };

        controller.OnFogModeChanged += value =>
        {
            // As with clear flags, the parse targets the stored field directly, and RenderSettings
            // is set only on success.
            if (Enum.TryParse(value, true, out EditedEnvironment.Rendering.fogMode))
            {
                RenderSettings.fogMode = EditedEnvironment.Rendering.fogMode;
            }
        };

        controller.OnFogDensityChanged += value =>
        {
            EditedEnvironment.Rendering.fogDensity = value;
            RenderSettings.fogDensity = value;
        };

        #endregion
    }

    /// <summary>
    /// Registers the post-process handlers; each layer setting is written by chained assignment to
    /// the working copy and to Engine.postProcessLayer.
    /// </summary>
    void StartPostProcessing()
    {
        #region Default_PostProcess

        // Changing the layer or volume path re-reads that object through ResetLayer or
        // ResetProfile, then refreshes the post-process fields from the result.
        controller.OnPpLayerChanged += value =>
        {
            EditedEnvironment.PostProcess.LayerPath = value;
            EditedEnvironment.PostProcess.ResetLayer();
            controller.SetPostProcessingComponent(EditedEnvironment);
        };
        controller.OnPpVolumeChanged += value =>
        {
            EditedEnvironment.PostProcess.VolumePath = value;
            EditedEnvironment.PostProcess.ResetProfile();
            controller.SetPostProcessingComponent(EditedEnvironment);
        };

        #endregion

        #region Post_Process

        controller.OnPpEnableChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.Enabled = Engine.postProcessLayer.enabled = value;
        };

        controller.OnPpAntiAliasModeChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.antialiasingMode = Engine.postProcessLayer.antialiasingMode = value;
        };

        controller.OnPpAntiAliasQualityChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.quality = Engine.postProcessLayer.subpixelMorphologicalAntialiasing.quality = value;
        };

        controller.OnPpLayerMaskChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.volumeLayer = Engine.postProcessLayer.volumeLayer = value;
        };

        controller.OnPpFastModeChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.fastMode = Engine.postProcessLayer.fastApproximateAntialiasing.fastMode = value;
        };

        controller.OnPpKeepAlphaChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.keepAlpha = Engine.postProcessLayer.fastApproximateAntialiasing.keepAlpha = value;
        };

        controller.OnPpJitterSpreadChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.jitterSpread = Engine.postProcessLayer.temporalAntialiasing.jitterSpread = value;
        };

        controller.OnPpMotionBlendingChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.motionBlending = Engine.postProcessLayer.temporalAntialiasing.motionBlending = value;
        };

        controller.OnPpStationaryBlendingChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.stationaryBlending = Engine.postProcessLayer.temporalAntialiasing.stationaryBlending = value;
        };

        controller.OnPpSharpnessChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.sharpness = Engine.postProcessLayer.temporalAntialiasing.sharpness = value;
        };

        controller.OnPpFogEnabledChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.fogEnabled = Engine.postProcessLayer.fog.enabled = value;
        };

        controller.OnPpFogExcludeSkyboxChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.excludeSkybox = Engine.postProcessLayer.fog.excludeSkybox = value;
        };

        controller.OnPpStopNaNPropagationChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.stopNaNPropagation = Engine.postProcessLayer.stopNaNPropagation = value;
        };

        controller.OnPpFinalBlitToCameraTargetChanged += value =>
        {
            EditedEnvironment.PostProcess.Layer.finalBlitToCameraTarget = Engine.postProcessLayer.finalBlitToCameraTarget = value;
        };

        // Copies the post-process section from the snapshot and pushes every stored layer field
        // back to the live layer one by one, then copies the stored profile into the live volume
        // profile. A new layer setting needs both its own handler above and a line here, or a
        // reset will leave it at its edited value.
        controller.OnResetPp += () =>
        {
            EditedEnvironment.PostProcess.CopyFrom(OriginalEnvironment.PostProcess);
            var ppLayer = EditedEnvironment.PostProcess.Layer;
            Engine.postProcessLayer.enabled = ppLayer.Enabled;
            Engine.postProcessLayer.antialiasingMode = ppLayer.antialiasingMode;
            Engine.postProcessLayer.subpixelMorphologicalAntialiasing.quality = ppLayer.quality;
            Engine.postProcessLayer.volumeLayer = ppLayer.volumeLayer;
            Engine.postProcessLayer.fastApproximateAntialiasing.fastMode = ppLayer.fastMode;
            Engine.postProcessLayer.fastApproximateAntialiasing.keepAlpha = ppLayer.keepAlpha;
            Engine.postProcessLayer.temporalAntialiasing.jitterSpread = ppLayer.jitterSpread;
            Engine.postProcessLayer.temporalAntialiasing.motionBlending = ppLayer.motionBlending;
            Engine.postProcessLayer.temporalAntialiasing.stationaryBlending = ppLayer.stationaryBlending;
            Engine.postProcessLayer.temporalAntialiasing.sharpness = ppLayer.sharpness;
            Engine.postProcessLayer.fog.enabled = ppLayer.fogEnabled;
            Engine.postProcessLayer.fog.excludeSkybox = ppLayer.excludeSkybox;
            Engine.postProcessLayer.stopNaNPropagation = ppLayer.stopNaNPropagation;
            Engine.postProcessLayer.finalBlitToCameraTarget = ppLayer.finalBlitToCameraTarget;
            IVE_PostProcess.PostProcessProfileExtension.CopyFrom(Engine.postProcessVolume.profile, EditedEnvironment.PostProcess.Profile);
            controller.SetPostProcessingComponent(EditedEnvironment);
        };

        #endregion
    }

    /// <summary>
    /// Enables the component so FixedUpdate runs, rebuilds both snapshots from the current scene,
    /// then shows the window.
    /// </summary>
    public override void Open()
    {
        enabled = true;
        Reset();
        UIManager.ShowWindow<EnvironmentOptionsController>(10, 40, false);
    }

    /// <summary>
    /// Rebuilds the snapshot from the current scene's environment and creates a fresh working copy,
    /// which ControllerReset fills; Resetting is cleared once both copies match.
    /// </summary>
    protected override void Reset()
    {
        currentScene = IVE_Main.manager.GetCurrentScene();
        OriginalEnvironment = new GaldaNex.Environment(currentScene);
        OriginalEnvironment.CopyFrom(currentScene.environment);
        EditedEnvironment = new GaldaNex.Environment(currentScene);
        ControllerReset();

        Resetting = false;
    }

    /// <summary>
    /// Copies the snapshot into the working copy, applies it through Reset and reinitializes the
    /// controller; the preview stays visible only on tab 1 and only when at least one light exists.
    /// </summary>
    void ControllerReset()
    {
        EditedEnvironment.CopyFrom(OriginalEnvironment);
        EditedEnvironment.Reset();
        controller.Initialize(EditedEnvironment);

        if (controller.tabController.LastTabTrigged == 1)
        {
            CurrentLightType.SetActive(EditedEnvironment.Lights.Count > 0);
        }
        else
        {
            ActionManager.Instance.HideAxes();
            CurrentLightType.SetActive(false);
        }
    }

    /// <summary>
    /// A skybox entry without a cubemap selects Skybox reflections and any cubemap selects Custom.
    /// The cubemap, null in the first case, is always assigned both live and in the working copy.
    /// </summary>
    void UpdateReflectionSource(IVE_SkyBox.SkyboxMaterial value)
    {
        if (value.cubemap == null)
        {
            RenderSettings.defaultReflectionMode = EditedEnvironment.Rendering.reflectionSource = DefaultReflectionMode.Skybox;
        }
        else
        {
            RenderSettings.defaultReflectionMode = EditedEnvironment.Rendering.reflectionSource = DefaultReflectionMode.Custom;
        }

        RenderSettings.customReflectionTexture = value.cubemap;
        EditedEnvironment.Rendering.customReflectionTexture = value.cubemap;
    }

    /// <summary>
    /// Global mode shows the light's absolute position. Local mode stores that position as the
    /// origin and shows a zero offset, which Position then adds to.
    /// </summary>
    void OnCoordinateButtonClicked(bool global, int index)
    {
        if (global)
        {
            controller.LightPositionController.SetValue(EditedEnvironment.Lights[index].Position);
        }
        else
        {
            cameraCoordinateStartPos = EditedEnvironment.Lights[index].Position;
            controller.LightPositionController.SetValue(Vector3.zero);
        }
    }

    /// <summary>
    /// Does nothing if the light has no game object. When the inherited GlobalCoordinate flag is
    /// off, the value is an offset along the camera's normalized right, up and forward axes: with
    /// origin (10,0,5), a camera facing world +Z and value (1,2,0), the result is (11,2,5).
    /// </summary>
    void Position(Vector3 value, int index)
    {
        if (EditedEnvironment.Lights[index].go == null)
        {
            return;
        }

        if (!GlobalCoordinate)
        {
            value = cameraCoordinateStartPos +
                    Camera.main.transform.right.normalized * value.x +
                    Camera.main.transform.up.normalized * value.y +
                    Camera.main.transform.forward.normalized * value.z;
        }

        var light = EditedEnvironment.Lights[index];
        CurrentLightType.transform.position = value;
        light.Position = value;
        // Moves the gizmo to the new position so it stays on the light.
        ActionManager.Instance.TransformGizmos.transform.position = EditedEnvironment.Lights[index].Position;
    }

    #region Value_Events

    /// <summary>
    /// A drag always produces an absolute position, so in local mode the field is switched back
    /// with ResetGlobalCoordinate before the dragged value is shown.
    /// </summary>
    void TransformGizmos_OnDrag(Vector3 value)
    {
        if (!GlobalCoordinate)
        {
            controller.LightPositionController.ResetGlobalCoordinate();
        }

        EditedEnvironment.Lights[EditedLightIndex].Position = CurrentLightType.transform.position = value;
        controller.LightPositionController.SetValue(value);
    }

    /// <summary>
    /// Writes the gizmo rotation to the stored light and the preview, then mirrors it into the
    /// rotation field.
    /// </summary>
    void TransformGizmos_OnRotate(Vector3 value)
    {
        EditedEnvironment.Lights[EditedLightIndex].Rotation = CurrentLightType.transform.eulerAngles = value;
        controller.LightRotationController.SetValue(value);
    }

    /// <summary>
    /// Always hides the gizmo axes and the current preview first, then stops unless tab 1 is active
    /// and a light is selected. Point and Spot lights get their own preview and every other type
    /// gets the directional one; the preview is then placed, recolored, and the gizmos are attached
    /// to the light's game object with scaling hidden.
    /// </summary>
    void SetLightObject()
    {
        ActionManager.Instance.HideAxes();
        CurrentLightType.SetActive(false);

        if (controller.tabController.LastTabTrigged != 1)
        {
            return;
        }

        if (EditedLightIndex < 0)
        {
            return;
        }

        if (EditedEnvironment.Lights[EditedLightIndex].Type == LightType.Point)
        {
            CurrentLightType = PointLight;
        }
        else if (EditedEnvironment.Lights[EditedLightIndex].Type == LightType.Spot)
        {
            CurrentLightType = SpotLight;
        }
        else
        {
            CurrentLightType = DirectionalLight;
        }

        CurrentLightType.transform.position = EditedEnvironment.Lights[EditedLightIndex].Position;
        CurrentLightType.transform.eulerAngles = EditedEnvironment.Lights[EditedLightIndex].Rotation;
        CurrentLightType.SetActive(true);
        LightMaterial.color = new Color(EditedEnvironment.Lights[EditedLightIndex].Color.r,
            EditedEnvironment.Lights[EditedLightIndex].Color.g,
            EditedEnvironment.Lights[EditedLightIndex].Color.b, .75f);
        ActionManager.Instance.SetObjectToDrag(EditedEnvironment.Lights[EditedLightIndex].go, scaleFactor: 1f);
        ActionManager.Instance.TransformGizmos.ShowScale(false);
        ActionManager.Instance.TransformGizmos.ShowRotation(true, true, false);
    }

    #endregion

    #region RepAndMain

    /// <summary>
    /// Public entry to ApplyChanges.
    /// </summary>
    public void Apply()
    {
        ApplyChanges();
    }

    /// <summary>
    /// Copies the working copy into the scene and saves it; the following Reset rebuilds the
    /// snapshot from the saved data, so Changes reports no differences afterwards.
    /// </summary>
    protected override void ApplyChanges()
    {
        currentScene.environment.CopyFrom(EditedEnvironment);
        currentScene.SaveEnvironment();
        Reset();
        Saving = false;
    }

    #endregion

    #region Field_Controls

    /// <summary>
    /// Puts "(*)" before the title while Changes reports unsaved edits.
    /// </summary>
    void SetTitle()
    {
        var title = "Environment Options";

        if (Changes())
        {
            title = "(*)" + title;
        }

        controller.WindowController.SetTitleWindow(title);
    }

    /// <summary>
    /// Reports no changes while there is no scene or main camera; otherwise the edits count as
    /// changed whenever the working copy differs from the snapshot under Environment.Equals.
    /// </summary>
    protected override bool Changes()
    {
        if (currentScene == null || Camera.main == null)
        {
            return false;
        }

        if (!EditedEnvironment.Equals(OriginalEnvironment))
        {
            return true;
        }

        return false;
    }

    #endregion

    /// <summary>
    /// Skipped while the inherited CanUpdate flag is false. When the manager's current scene id
    /// differs, Reset rebuilds both copies from the new scene and discards unsaved edits; the title
    /// is refreshed on every step.
    /// </summary>
    void FixedUpdate()
    {
        if (!CanUpdate)
        {
            return;
        }

        if (IVE_Main.manager.GetCurrentScene().id != currentScene.id)
        {
            Reset();
        }

        SetTitle();
    }
}
