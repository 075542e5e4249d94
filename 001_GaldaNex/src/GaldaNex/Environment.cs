/*
 * Holds one scene's camera, light, rendering, post-process and sea settings, and moves them
 * between four places: an XML element, the live Unity scene, other instances of the class, and
 * equality checks. SetFromElement and GetElement read and write the same "environment" layout. The
 * SetFrom methods capture values from Camera.main, the lights, RenderSettings and the skybox
 * singleton. Reset and its helpers push the stored values back onto those same objects. Init reads
 * RenderingLightId and DbContents and ends with Reset, so both fields must be filled before Init
 * runs if a stored lighting setup is to be applied.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PelneRix;
using System.IO;
using Crest.Examples;
using Rendering = PelneRix.RenderingLightingEnvironment;





namespace GaldaNex
{
	/// <summary>
	/// Environment setting
	/// </summary>
	[Serializable]
	public class Environment
	{
		// Camera properties
		public CameraClearFlags clearFlag = CameraClearFlags.SolidColor;
		/// <summary>
		/// Components are given on a 0-255 scale and divided by 255, so (49, 77, 121) gives roughly
		/// (0.192, 0.302, 0.475) with alpha 1.
		/// </summary>
		public Color backgroundColor = new Color(49f / 255f, 77f / 255f, 121f / 255f, 1f);
		/// <summary>
		/// GetElement writes near with two decimals in invariant culture, so 0.01 is saved as
		/// "0.01".
		/// </summary>
		public float near = 0.01f;
		/// <summary>
		/// GetElement writes far with "F0", which drops the fraction, so 1000.4 is saved as "1000".
		/// </summary>
		public float far = 1000f;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		/// <summary>
		/// "Custom" means the camera fields above are saved explicitly. Any other value is split on
		/// directory separators, and its second segment is used as a view id by CameraPathViewId.
		/// </summary>
		public string CameraPath = "Custom";

		#region Lights properties

		/// <summary>
		/// Lights are matched by index in Equals and CopyFromLights, so their order matters as well
		/// as their count.
		/// </summary>
		public List<IVE_Light> Lights = new List<IVE_Light>();
		public List<IVE_ImportedLight> ImportedLights = new List<IVE_ImportedLight>();
		/// <summary>
		/// Captured once from scene.Lights in the constructor and passed to every IVE_Light built
		/// from XML.
		/// </summary>
		private readonly Transform LightsRoot;

		#endregion  Lights properties

		#region Rendering properties
		/// <summary>
		/// Alias for PelneRix.RenderingLightingEnvironment. Update pushes its skybox, ambient,
		/// reflection and fog values to the scene, and Get pulls them back.
		/// </summary>
		public Rendering Rendering = new Rendering();
		/// <summary>
		/// Snapshot taken by GetRenderLight from LightmapSettings and assigned back by
		/// SetRenderLight.
		/// </summary>
		public LightmapData[] Lightmaps;
		/// <summary>
		/// When this is non-empty, GetElement writes only this id in the render node, and Init
		/// loads the DbContent with the matching id.
		/// </summary>
		public string RenderingLightId = "";

		/// <summary>
		/// Searched by id in Init. CopyFromRendering builds a new list that holds the same items as
		/// the other instance.
		/// </summary>
		public List<DbContent> DbContents = new List<DbContent>();

		/// <summary>
		/// Pushed to the skybox singleton by ResetSkyboxRotation and read back by SetFromRendering.
		/// </summary>
		public bool skyboxDynamicRotation = false;
		/// <summary>
		/// Saved only when skyboxDynamicRotation is true, so a static skybox's speed is not written
		/// to XML.
		/// </summary>
		public float skyboxSpeedRotation = -0.2f;


		/// <summary>
		/// Which intensities are saved depends on the ambient mode: sky intensity for Trilight and
		/// Flat, and equator and ground intensities only for Trilight.
		/// </summary>
		public float ambientSkyColorIntensity;
		public float gradientEquatorColorIntensity;
		public float gradientGroundColorIntensity;

		#endregion

		/// <summary>
		/// Built from the scene in the constructor. GetElement saves its layer state and paths.
		/// </summary>
		public IVE_PostProcess.PostProcess PostProcess;

		/// <summary>
		/// Bound to the "SeaSimulation" child transform only when Init runs.
		/// </summary>
		private readonly SeaSimulation SeaSimulation = new SeaSimulation();

		/// <summary>
		/// Needs a scene whose Lights object exists, because its transform becomes the parent
		/// handed to loaded lights.
		/// </summary>
		public Environment(SceneBase scene)
		{
			LightsRoot = scene.Lights.transform;
			PostProcess = new IVE_PostProcess.PostProcess(scene);
		}

		public void Init()
		{
			// Transform.Find searches direct children by name and returns null if there is no
			// "SeaSimulation" child.
			SeaSimulation.Init(IVE_Main.Environment.transform.Find("SeaSimulation"));
			InitImportedLights();

			// When a lighting id is set, this loads the matching DbContent if one is found.
			// GetRenderLight then captures the resulting lightmaps and render settings, ambient
			// mode is forced to Custom, and the lightmaps are assigned back. If no DbContent
			// matches, GetRenderLight still captures whatever lightmaps are already active.
			if (RenderingLightId.Length > 0)
			{
				DbContent Rendering = DbContents.Find(x => x.id == RenderingLightId);
				if (Rendering != null) Rendering.LoadLighting();
				GetRenderLight(RenderingLightId);

				RenderSettings.ambientMode = AmbientMode.Custom;
				SetRenderLight();
			}
			// Runs last so the camera, lights, skybox and post-process are applied after any
			// loaded lighting. ResetRendering then pushes the values GetRenderLight just captured.
			Reset();
		}

		public void InitImportedLights()
		{
			// Resources.Load returns null when no "LightIcon" resource exists, and the "as" cast
			// gives null when the asset is not a GameObject. Either way every imported light
			// receives null.
			GameObject icon = Resources.Load("LightIcon") as GameObject;
			foreach (IVE_ImportedLight l in ImportedLights)
				l.Init(PostProcess.SceneEnvironment, icon);
		}

		public void Reset()
		{
			// Order of application: lights first, then camera, then rendering (skybox and render
			// settings), then post-process.
			ResetLights();
			ResetCamera();
			ResetRendering();
			PostProcess.Reset();
		}

		/// <summary>
		/// Reset the camera to the default setting
		/// </summary>
		public void ResetCamera(bool resetCameraPath = false)
		{
			// Copies the stored fields onto Camera.main, which must exist at call time.
			Camera.main.clearFlags = this.clearFlag;
			Camera.main.backgroundColor = this.backgroundColor;
			Camera.main.nearClipPlane = this.near;
			Camera.main.farClipPlane = this.far;
			Camera.main.renderingPath = this.renderingPath;
			// MSAA is switched off for DeferredShading and on for every other path, including
			// UsePlayerSettings.
			Camera.main.allowMSAA = (renderingPath == RenderingPath.DeferredShading) ? false : true;
			
			// The view path is reapplied only on request, because it overrides the fields just
			// written.
			if(resetCameraPath) ResetCameraPath();
		}

		public void ResetCameraPath(){
			
			// Returns without change when no view id can be derived. Otherwise it selects the view
			// and copies that view's camera onto Camera.main.
			string pathId = CameraPathViewId();
			if(pathId.Length == 0) return;
			IVE_Main.manager.SetView(pathId);
			IVE_Main.manager.GetCurrentView().camera.ApplyTo(Camera.main);
		}
		
		public string CameraPathViewId(){
			// Examples: "Views/Top" splits into ["Views", "Top"] and returns "Top". "Top" has one
			// segment and returns "". "a/b/c" returns "b". "Custom" returns "" before any split.
			if(CameraPath == "Custom") return "";
			string[] split = CameraPath.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
			if(split.Length < 2) return "";
			return split[1];
		}

		/// <summary>
		/// Reset all lights to the default setting
		/// </summary>
		public void ResetLights()
		{
			// Each light restores its own stored state. Lights added or removed since the last
			// load are not affected.
			foreach (IVE_Light l in Lights)
				l.Reset();
		}

		/// <summary>
		/// Reset all rendering properties
		/// </summary>
		public void ResetRendering()
		{
			// Skybox values go first, then Rendering.Update pushes the rest of the render
			// settings.
			ResetSkyboxRotation();
			Rendering.Update();
		}

		private void ResetSkyboxRotation()
		{
			// All five skybox values come from this object and its Rendering, so a later
			// Rendering.Get reads back what was set here.
			IVE_SkyBox.Instance.Speed = skyboxSpeedRotation;
			IVE_SkyBox.Instance.DynamicRotation = skyboxDynamicRotation;
			IVE_SkyBox.Instance.Exposure(Rendering.skyboxExposure);
			IVE_SkyBox.Instance.TintColor(Rendering.skyboxTintColor);
			IVE_SkyBox.Instance.Rotate(Rendering.skyboxRotation);
		}

		private void SetRenderLight()
		{
			// Reapplies the array captured by GetRenderLight.
			LightmapSettings.lightmaps = Lightmaps;
		}

		public void GetRenderLight(string id)
		{
			// The id is recorded before the snapshot, so Init can call this right after
			// DbContent.LoadLighting to capture what that load produced.
			RenderingLightId = id;
			Lightmaps = LightmapSettings.lightmaps;
			// Also refreshes the skybox rotation fields from the singleton.
			SetFromRendering();
		}

		#region Convert between Object and Xml Element
		public XElement GetElement()
		{
			// Builds camera, render and postProcess children, then Lights and ImportedLights only
			// when those lists are non-empty, and always a sea simulation element. SetFromElement
			// reads this same layout.
			XElement environment = new XElement("environment");

			//camera node
			XElement camera = new XElement("camera");
			camera.Add(new XAttribute("CameraPath", this.CameraPath));
			// Explicit camera values are saved only for a "Custom" path. Otherwise the named view
			// supplies them, and on load the missing attributes leave the current fields
			// unchanged.
			if(CameraPath == "Custom"){
				camera.Add(new XAttribute("clearFlag", this.clearFlag));
				// Unity's Color.ToString("F3") gives a form like "RGBA(0.192, 0.302, 0.475,
				// 1.000)". On load only the first three components are used.
				camera.Add(new XAttribute("color", this.backgroundColor.ToString("F3")));
				camera.Add(new XAttribute("near", this.near.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
				camera.Add(new XAttribute("far", this.far.ToString("F0")));
				camera.Add(new XAttribute("renderingPath", this.renderingPath));
			}
			environment.Add(camera);

			//render node
			XElement render = new XElement("render");
			
			// A lighting id replaces the whole render block, because Init restores those values
			// from the DbContent.
			if(RenderingLightId.Length > 0){

				render.Add(new XAttribute("RenderingLightId", RenderingLightId));
				
			}else{

				// Skybox
				if (Rendering.skybox)
				{
					render.Add(new XAttribute("skybox", Rendering.skybox.name));
					// The tint and exposure attributes are written only if the skybox material has
					// those shader properties.
					if (Rendering.skybox.HasProperty("_Tint"))
						render.Add(new XAttribute("skyboxTintColor", Rendering.skyboxTintColor.ToString("F3")));
					if (Rendering.skybox.HasProperty("_Exposure"))
						render.Add(new XAttribute("skyboxExposure", Rendering.skyboxExposure.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)));
					render.Add(new XAttribute("skyboxRotation", Rendering.skyboxRotation.ToString()));
					render.Add(new XAttribute("skyboxDynamicRotation", skyboxDynamicRotation.ToString()));
					if (skyboxDynamicRotation)
						render.Add(new XAttribute("skyboxSpeedRotation", skyboxSpeedRotation.ToString("F3", System.Globalization.CultureInfo.InvariantCulture)));
				}
				else
				{
					// An empty name marks "no skybox material" and is passed to GetSkyboxMaterial
					// on load.
					render.Add(new XAttribute("skybox", ""));
				}

				render.Add(new XAttribute("realTimeShadowColor", Rendering.realTimeShadowColor.ToString("F3")));	
				
				// Ambiant Light
				render.Add(new XAttribute("envLightSource", Rendering.ambientMode.ToString()));
				// Any other ambient mode, such as Custom, writes only envLightSource.
				switch (Rendering.ambientMode)
				{
					case AmbientMode.Trilight:
						render.Add(new XAttribute("envLightColor", Rendering.ambientSkyColor.ToString("F3")));
						render.Add(new XAttribute("envLightEquatorColor", Rendering.ambientEquatorColor.ToString("F3")));
						render.Add(new XAttribute("envLightGroundColor", Rendering.ambientGroundColor.ToString("F3")));

						render.Add(new XAttribute("ambientSkyColorIntensity", ambientSkyColorIntensity.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
						render.Add(new XAttribute("gradientEquatorColorIntensity", gradientEquatorColorIntensity.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
						render.Add(new XAttribute("gradientGroundColorIntensity", gradientGroundColorIntensity.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
						break;
					case AmbientMode.Flat:
						render.Add(new XAttribute("envLightColor", Rendering.ambientSkyColor.ToString("F3")));
						render.Add(new XAttribute("ambientSkyColorIntensity", ambientSkyColorIntensity.ToString("F2", System.Globalization.CultureInfo.InvariantCulture)));
						break;
					case AmbientMode.Skybox:
						render.Add(new XAttribute("envLightIntensity", Rendering.ambientIntensity));
						break;
				}

				// Reflection
				render.Add(new XAttribute("reflectionSource", Rendering.reflectionSource.ToString()));
				// A cubemap name is written only when the source is Custom and a texture is
				// assigned. In every other case the default resolution is written.
				if (Rendering.reflectionSource == DefaultReflectionMode.Custom && Rendering.customReflectionTexture)
				{
					render.Add(new XAttribute("reflectionCubemap", Rendering.customReflectionTexture.name));
				}
				else
				{
					render.Add(new XAttribute("reflectionResolution", Rendering.defaultReflectionResolution));
				}
				render.Add(new XAttribute("reflectionIntensity", Rendering.reflectionIntensity));
				render.Add(new XAttribute("reflectionBounces", Rendering.reflectionBounces));

				// Fog
				render.Add(new XAttribute("fog", Rendering.fog.ToString()));
				// Fog attributes are written whether or not fog is enabled, so the settings
				// survive turning fog off.
				render.Add(new XAttribute("fogMode", Rendering.fogMode.ToString()));
				render.Add(new XAttribute("fogColor", Rendering.fogColor.ToString("F3")));
				render.Add(new XAttribute("fogDensity", Rendering.fogDensity.ToString(System.Globalization.CultureInfo.InvariantCulture)));
				render.Add(new XAttribute("fogStart", Rendering.fogStartDistance.ToString(System.Globalization.CultureInfo.InvariantCulture)));
				render.Add(new XAttribute("fogEnd", Rendering.fogEndDistance.ToString(System.Globalization.CultureInfo.InvariantCulture)));

			}

			environment.Add(render);

			//post-process node
			XElement postprocess = new XElement("postProcess");
			// The paths are omitted when empty, so on load PostProcess keeps whatever paths it
			// had.
			postprocess.Add(new XAttribute("enabled", this.PostProcess.Layer.Enabled));
			if (PostProcess.LayerPath.Length >0) postprocess.Add(new XAttribute("LayerPath", PostProcess.LayerPath));
			if (PostProcess.VolumePath.Length >0) postprocess.Add(new XAttribute("VolumePath", PostProcess.VolumePath));
			environment.Add(postprocess);

			//lights node
			if (Lights.Count > 0)
			{
				XElement lights = new XElement("Lights");
				foreach (IVE_Light l in Lights)
					lights.Add(l.GetElement());
				environment.Add(lights);
			}

			//imported lights node
			if (ImportedLights.Count > 0)
			{
				XElement importedLights = new XElement("ImportedLights");
				foreach (IVE_ImportedLight l in ImportedLights)
					importedLights.Add(l.GetElement());
				environment.Add(importedLights);
			}

			environment.Add(SeaSimulation.GetElement());

			return environment;
		}

		/// <summary>
		/// Set environment child object from Xml element
		/// </summary>
		/// <param name="element"></param>
		public void SetFromElement(XElement element)
		{
			// A null element leaves everything unchanged. Otherwise every attribute is optional
			// and a missing one keeps the current value, with three exceptions: Lights and
			// ImportedLights are always cleared, and CameraPath resets to "Custom" when a camera
			// node lacks it.
			if (element == null)
				return;

			#region old-format
			// Older layout: clearFlag and color sit directly on the environment element. A camera
			// node read afterwards overrides them.
			XAttribute attribute = element.Attribute("clearFlag");
            if (attribute != null)
            {
                CameraClearFlags _clearFlag;
                // Parsing ignores case, and a name that does not parse leaves clearFlag unchanged.
                bool success = System.Enum.TryParse<CameraClearFlags>(attribute.Value, true, out _clearFlag);
                if (success) clearFlag = _clearFlag;
            }
            attribute = element.Attribute("color");
            if (attribute != null)
            {
                float[] v = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
                // Only the first three parsed values are used, and the three-argument Color
                // constructor sets alpha to 1.
                backgroundColor = new Color(v[0], v[1], v[2]);
            }
			
			#endregion

			//Camera node
			XElement cameraElement = element.Element("camera");
			if (cameraElement != null)
			{
				// Same case-insensitive parse as the older layout. A failed parse keeps the value
				// read above.
				attribute = cameraElement.Attribute("clearFlag");
				if (attribute != null)
				{
					CameraClearFlags _clearFlag;
					bool success = System.Enum.TryParse<CameraClearFlags>(attribute.Value, true, out _clearFlag);
					if (success) clearFlag = _clearFlag;
				}

				attribute = cameraElement.Attribute("color");
				if (attribute != null)
				{
					float[] v = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
					backgroundColor = new Color(v[0], v[1], v[2]);
				}

				attribute = cameraElement.Attribute("near");
				if (attribute != null) near = SettingManager.ConvertToFloat(attribute.Value);

				attribute = cameraElement.Attribute("far");
				if (attribute != null) far = SettingManager.ConvertToFloat(attribute.Value);

				attribute = cameraElement.Attribute("renderingPath");
				if (attribute != null)
				{
					RenderingPath _renderingPath;
					bool success = System.Enum.TryParse<RenderingPath>(attribute.Value, true, out _renderingPath);
					if (success) renderingPath = _renderingPath;
				}
				
				// A camera node without this attribute is treated as a custom camera.
				attribute = cameraElement.Attribute("CameraPath");
				if (attribute != null)
				{
					CameraPath = attribute.Value;
				}else{
					CameraPath = "Custom";
				}
			}


			//Lights node
			Lights.Clear();

			// Each "light" child becomes a new IVE_Light parented under LightsRoot, in document
			// order.
			XElement lightsElement = element.Element("Lights");
			if (lightsElement != null)
				foreach (XElement t in lightsElement.Elements("light"))
					Lights.Add(new IVE_Light(t, LightsRoot));


			//Imported Lights node
			ImportedLights.Clear();

			XElement importedLightsElement = element.Element("ImportedLights");
			if (importedLightsElement != null)
				foreach (XElement t in importedLightsElement.Elements("light"))
					ImportedLights.Add(new IVE_ImportedLight(t));


			#region old-format lights
			// A single light in the older layout is appended after any lights from the Lights
			// node.
			XElement lightElement = element.Element("light");
			if (lightElement != null)
				Lights.Add(new IVE_Light(lightElement, LightsRoot));

			#endregion old-format lights


			//render node
			XElement renderElement = element.Element("render");
			if (renderElement != null)
			{
                // SKYBOX

                attribute = renderElement.Attribute("skybox");
                // The material is looked up by name through the skybox singleton, the same name
                // GetElement wrote.
                if (attribute != null)
                    Rendering.skybox = IVE_SkyBox.Instance.GetSkyboxMaterial(attribute.Value);

                attribute = renderElement.Attribute("skyboxDynamicRotation");
                if (attribute != null)
                    skyboxDynamicRotation = SettingManager.ConvertToBool(attribute.Value);

                attribute = renderElement.Attribute("skyboxRotation");
                if (attribute != null)
                    Rendering.skyboxRotation = SettingManager.ConvertToInt(attribute.Value);

                attribute = renderElement.Attribute("skyboxSpeedRotation");
                if (attribute != null)
                    skyboxSpeedRotation = SettingManager.ConvertToFloat(attribute.Value);

                attribute = renderElement.Attribute("skyboxExposure");
                if (attribute != null)
                    Rendering.skyboxExposure = SettingManager.ConvertToFloat(attribute.Value);

                attribute = renderElement.Attribute("skyboxTintColor");
                if (attribute != null)
                {
                    float[] v = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
                    Rendering.skyboxTintColor = new Color(v[0], v[1], v[2]);
                }

                attribute = renderElement.Attribute("realTimeShadowColor");
                if (attribute != null)
                {
                    float[] v = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
                    Rendering.realTimeShadowColor = new Color(v[0], v[1], v[2]);
                }

                // Ambiant Light
                attribute = renderElement.Attribute("envLightSource");
                // Enum.TryParse writes straight into the field. If the name does not parse, the
                // field receives the enum's zero value instead of keeping its old one. The same
                // applies to reflectionSource and fogMode.
                if (attribute != null)
                    System.Enum.TryParse(attribute.Value, true, out Rendering.ambientMode);

                attribute = renderElement.Attribute("envLightIntensity");
                if (attribute != null)
                    Rendering.ambientIntensity = SettingManager.ConvertToFloat(attribute.Value);

                attribute = renderElement.Attribute("envLightColor");
                if (attribute != null)
                {
                    float[] v = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
                    Rendering.ambientSkyColor = new Color(v[0], v[1], v[2]);
                }
                attribute = renderElement.Attribute("envLightEquatorColor");
                if (attribute != null)
                {
                    float[] v = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
                    Rendering.ambientEquatorColor = new Color(v[0], v[1], v[2]);
                }
                attribute = renderElement.Attribute("envLightGroundColor");
                if (attribute != null)
                {
                    float[] v = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
                    Rendering.ambientGroundColor = new Color(v[0], v[1], v[2]);
                }
                attribute = renderElement.Attribute("ambientSkyColorIntensity");
                if (attribute != null)
                    ambientSkyColorIntensity = SettingManager.ConvertToFloat(attribute.Value);

                attribute = renderElement.Attribute("gradientEquatorColorIntensity");
                if (attribute != null)
                    gradientEquatorColorIntensity = SettingManager.ConvertToFloat(attribute.Value);

                attribute = renderElement.Attribute("gradientGroundColorIntensity");
                if (attribute != null)
                    gradientGroundColorIntensity = SettingManager.ConvertToFloat(attribute.Value);

                // Reflection mode
                attribute = renderElement.Attribute("reflectionSource");
                if (attribute != null)
                    System.Enum.TryParse(attribute.Value, true, out Rendering.reflectionSource);

                // The cubemap is resolved by name through the skybox singleton.
                attribute = renderElement.Attribute("reflectionCubemap");
                if (attribute != null)
                    Rendering.customReflectionTexture = IVE_SkyBox.Instance.GetSkyboxCubeMap(attribute.Value);

                attribute = renderElement.Attribute("reflectionResolution");
                if (attribute != null)
                    Rendering.defaultReflectionResolution = SettingManager.ConvertToInt(attribute.Value);

                attribute = renderElement.Attribute("reflectionIntensity");
                if (attribute != null)
                    Rendering.reflectionIntensity = SettingManager.ConvertToFloat(attribute.Value);

                attribute = renderElement.Attribute("reflectionBounces");
                if (attribute != null)
                    Rendering.reflectionBounces = SettingManager.ConvertToInt(attribute.Value);

                // Fog
                attribute = renderElement.Attribute("fog");
                if (attribute != null)
                    Rendering.fog = SettingManager.ConvertToBool(attribute.Value);

                attribute = renderElement.Attribute("fogMode");
                if (attribute != null)
                    System.Enum.TryParse(attribute.Value, true, out Rendering.fogMode);

                attribute = renderElement.Attribute("fogColor");
                if (attribute != null)
                {
                    float[] v = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
                    Rendering.fogColor = new Color(v[0], v[1], v[2]);
                }

                attribute = renderElement.Attribute("fogDensity");
                if (attribute != null)
                    Rendering.fogDensity = SettingManager.ConvertToFloat(attribute.Value);

                attribute = renderElement.Attribute("fogStart");
                if (attribute != null)
                    Rendering.fogStartDistance = SettingManager.ConvertToFloat(attribute.Value);

                attribute = renderElement.Attribute("fogEnd");
                if (attribute != null)
                    Rendering.fogEndDistance = SettingManager.ConvertToFloat(attribute.Value);



                // Read last inside the render node. When the attribute is absent, the current id
                // is kept.
                attribute = renderElement.Attribute("RenderingLightId");
                if (attribute != null) RenderingLightId = attribute.Value;

			}
			

			//postprocess node
			XElement postprocessElement = element.Element("postProcess");
			// Only the two paths are read here.
			if (postprocessElement !=null){
				
				attribute = postprocessElement.Attribute("LayerPath");
				if (attribute != null){
					PostProcess.LayerPath = attribute.Value;
				}

				attribute = postprocessElement.Attribute("VolumePath");
				if (attribute != null){
					PostProcess.VolumePath = attribute.Value;
				}
			}


			//sea simulation node
			SeaSimulation.SetFromElement(element.Element("SeaSimulation"));
		}

		/// <summary>
		/// Set environment child object from the current environment
		/// </summary>
		public void SetFromEnv()
		{
			// Captures the live state into this object. CameraPath and post-process values are not
			// captured here.
			SetFromCamera(Camera.main);
			SetFromLights();
			SetFromRendering();
		}

		/// <summary>
		/// Set camera properties from current camera
		/// </summary>
		/// <param name="camera"></param>
		public void SetFromCamera(Camera camera)
		{
			// Reads the camera's current values but leaves CameraPath as it is.
			clearFlag = camera.clearFlags;
			backgroundColor = camera.backgroundColor;
			near = camera.nearClipPlane;
			far = camera.farClipPlane;
			renderingPath = camera.renderingPath;
		}

		/// <summary>
		/// Set lights properties from current lights
		/// </summary>
		public void SetFromLights()
		{
			// Each light pulls its state from its own scene object.
			foreach (IVE_Light l in Lights)
				l.SetFromLight();
		}

		/// <summary>
		/// Set Rendering properties from current rendering
		/// </summary>
		public void SetFromRendering()
		{
			// The live render settings come first, then the singleton's rotation flag and speed,
			// which Rendering does not hold.
			Rendering.Get();
			skyboxDynamicRotation = IVE_SkyBox.Instance.DynamicRotation;
			skyboxSpeedRotation = IVE_SkyBox.Instance.Speed;
		}
		#endregion

		#region Copy from Environment

		/// <summary>
		/// Copy camera properties from Environment
		/// </summary>
		/// <param name="other"></param>
		public void CopyFromCamera(Environment other)
		{
			// Copies only stored fields. Nothing is applied to Camera.main until ResetCamera runs.
			this.CameraPath = other.CameraPath;
			this.clearFlag = other.clearFlag;
			this.near = other.near;
			this.far = other.far;
			this.renderingPath = other.renderingPath;
			this.backgroundColor = other.backgroundColor;
		}

		/// <summary>
		/// Copy light Environment
		/// </summary>
		/// <param name="other"></param>
		public void CopyFromLights(Environment other)
		{
			// Resizes Lights to the other list's count before copying by index. Example: with 2
			// here and 5 there, three new lights are added. With 5 here and 2 there, indices 4, 3
			// and 2 are destroyed and removed from the end, so the lower indices stay valid.
			if (other.Lights.Count > this.Lights.Count)
			{
				for (int i = Lights.Count; i < other.Lights.Count; i++)
					this.Lights.Add(new IVE_Light());
			}
			else if (this.Lights.Count > other.Lights.Count)
			{
				for (int i = Lights.Count - 1; i >= other.Lights.Count; i--)
				{
					GameObject.Destroy(Lights[i].go);
					Lights.RemoveAt(i);
				}
			}

			for (int i = 0; i < Lights.Count; i++)
				Lights[i].CopyFrom(other.Lights[i]);

			// Imported lights are rebuilt from scratch rather than matched by index.
			ImportedLights.Clear();
			for (int i = 0; i < other.ImportedLights.Count; i++)
			{
				IVE_ImportedLight l = new IVE_ImportedLight();
				l.CopyFrom(other.ImportedLights[i]);
				ImportedLights.Add(l);
			}
		}

		/// <summary>
		/// Copy rendering Environment
		/// </summary>
		/// <param name="other"></param>
		public void CopyFromRendering(Environment other)
		{
			this.skyboxDynamicRotation = other.skyboxDynamicRotation;
			this.skyboxSpeedRotation = other.skyboxSpeedRotation;

			this.ambientSkyColorIntensity = other.ambientSkyColorIntensity;
			this.gradientEquatorColorIntensity = other.gradientEquatorColorIntensity;
			this.gradientGroundColorIntensity = other.gradientGroundColorIntensity;
			// A new list holding the same DbContent items, so adding or removing entries does not
			// affect the other instance.
			this.DbContents = new List<DbContent>(other.DbContents);
			this.RenderingLightId = other.RenderingLightId;
			this.Rendering.CopyFrom(other.Rendering);
		}

		/// <summary>
		/// copy from environment
		/// </summary>
		/// <param name="other"></param>
		public void CopyFrom(Environment other)
		{
			// Camera first, then lights, then rendering, then post-process and sea simulation.
			this.CopyFromCamera(other);
			this.CopyFromLights(other);
			this.CopyFromRendering(other);
			this.PostProcess.CopyFrom(other.PostProcess);
			this.SeaSimulation.CopyFrom(other.SeaSimulation);
		}
		#endregion

		#region override object equal
		public override bool Equals(object obj)
		{
			// The light lists are compared pairwise in order, so the same lights in a different
			// order count as unequal. DbContents and Lightmaps take no part in the comparison.
			Environment other = obj as Environment;

			if (other == null)
				return false;

			if (Lights.Count != other.Lights.Count)
				return false;
			for (int i = 0; i< Lights.Count; i++)
				if (!Lights[i].Equals(other.Lights[i]))
					return false;

			if (ImportedLights.Count != other.ImportedLights.Count)
				return false;
			for (int i = 0; i < ImportedLights.Count; i++)
				if (!ImportedLights[i].Equals(other.ImportedLights[i]))
					return false;

			if (!this.SeaSimulation.Equals(other.SeaSimulation))
				return false;

			if (!this.PostProcess.Equals(other.PostProcess))
				return false;

			// Floats and colors are compared with exact equality, so any difference, however
			// small, makes the instances unequal.
			if (clearFlag != other.clearFlag ||
				ambientSkyColorIntensity != other.ambientSkyColorIntensity ||
				gradientEquatorColorIntensity != other.gradientEquatorColorIntensity || 
				gradientGroundColorIntensity != other.gradientGroundColorIntensity ||
				near != other.near ||
				far != other.far ||
				renderingPath != other.renderingPath ||
				this.backgroundColor != other.backgroundColor ||
				this.skyboxDynamicRotation != other.skyboxDynamicRotation ||
				this.skyboxSpeedRotation != other.skyboxSpeedRotation ||
				this.RenderingLightId != other.RenderingLightId ||
				this.CameraPath != other.CameraPath ||
				!this.Rendering.Equals(other.Rendering))
				return false;

		



			return true;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion
	}
}
