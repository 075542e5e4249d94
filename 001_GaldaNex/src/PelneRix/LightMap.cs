/*
 * Restores baked lighting for an instantiated scene from a folder that holds mapconfig.json and
 * one asset bundle per texture. Load parses the JSON into the nested serializable classes and
 * replaces the global lightmaps. It then gives lightmap settings to each child MeshRenderer whose
 * hierarchy path matches an entry, copies light probe coefficients, and sets every child
 * ReflectionProbe to refresh in realtime every frame.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace PelneRix {
	public class LightMap {
		public const string LightMapDir = "LightMap";
		public const string MapConfigFile = "mapconfig.json";

		// FOR Reflection Probe Set Reflection Mode to Realtime
		public static void Load(string folder, GameObject parent) {
			string mapConfigFile = Path.Combine(folder, MapConfigFile);
			if(!File.Exists(mapConfigFile)) {
				// If the config file is missing, the error is logged and nothing in the scene's
				// lighting changes.
				Debug.LogError("Non trovo il file\n" + mapConfigFile);
				return;
			}
			string data = File.ReadAllText(mapConfigFile);
			LightingScenarioData lightingScenariosData = JsonUtility.FromJson<LightingScenarioData>(data);
			// The global lightmap array is replaced first, because the renderer indices set next
			// point into it.
			LightmapSettings.lightmaps = CreateLightmapData(folder, lightingScenariosData);
			ApplyRendererInfo(lightingScenariosData.rendererInfos, parent.GetComponentsInChildren<MeshRenderer>());
			LoadLightProbes(lightingScenariosData);
			// Set Reflection Probe Set Reflection Mode to Realtime.
			ReflectionProbe[] rp = parent.GetComponentsInChildren<ReflectionProbe>();
			foreach(ReflectionProbe probe in rp) {
				probe.mode = ReflectionProbeMode.Realtime;
				probe.refreshMode = ReflectionProbeRefreshMode.EveryFrame;
				probe.timeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
			}
		}

		#region Encode Lightmap
		private static LightmapData[] CreateLightmapData(string folder, LightingScenarioData lightingScenariosData) {
			LightmapData[] lightmapsData = new LightmapData[lightingScenariosData.lightmaps.Length];
			for(int i = 0; i < lightmapsData.Length; i++) {
				// Each texture is loaded from its own bundle file, named after the texture, in the
				// folder.
				lightmapsData[i] = new LightmapData() { lightmapColor = LoadTexture2dAsset(folder, lightingScenariosData.lightmaps[i].name) };
				// Direction and shadowmask textures are read only for directional modes; shorter
				// or null entries leave those slots empty.
				if(lightingScenariosData.lightmapsMode != LightmapsMode.NonDirectional) {
					if(lightingScenariosData.lightmapsDir.Length > i && lightingScenariosData.lightmapsDir[i] != null)
						lightmapsData[i].lightmapDir = LoadTexture2dAsset(folder, lightingScenariosData.lightmapsDir[i].name);
					if(lightingScenariosData.lightmapsShadow.Length > i && lightingScenariosData.lightmapsShadow[i] != null)
						lightmapsData[i].shadowMask = LoadTexture2dAsset(folder, lightingScenariosData.lightmapsShadow[i].name);
				}
			}
			return lightmapsData;
		}

		private static Texture2D LoadTexture2dAsset(string folder, string textureName) {
			AssetBundle asset = AssetBundle.LoadFromFile(Path.Combine(folder, textureName));
			
			Texture2D texture = 
				asset.LoadAsset<Texture2D>(textureName);
			// Unload(false) frees the bundle but keeps the loaded texture alive.
			asset.Unload(false);
			return texture;
		}

		private static void ApplyRendererInfo(RendererInfo[] infos, MeshRenderer[] ts) {
			for(int i = 0; i < infos.Length; i++) {
				var info = infos[i];

				// Renderers with neither index set (both -1) are skipped. The first renderer whose
				// path matches an entry gets that entry's settings.
				if(info.lightmapIndex > -1 || info.realtimeLightmapIndex > -1) {

					for(int t_i = 0; t_i < ts.Length; t_i++) {
						if(Shared.GetGameObjectPath(ts[t_i].gameObject) == info.path) {
							ts[t_i].gameObject.isStatic = true;
							if(info.lightmapIndex > -1) {
								ts[t_i].lightmapIndex = info.lightmapIndex;
								// A renderer in a static batch keeps its lightmap index, but its
								// scale and offset are left unchanged.
								if(ts[t_i].isPartOfStaticBatch) {
									Debug.Log("Object " + ts[t_i].gameObject.name + " is part of static batch, skipping lightmap offset and scale.");
									break;
								}
								ts[t_i].lightmapScaleOffset = info.lightmapOffsetScale;
							}
							break;
						}
					}
				}
			}
		}

		
		private static void LoadLightProbes(LightingScenarioData lightingScenariosData) {
			// If the scene has no light probes, there is nothing to overwrite.
			if(!LightmapSettings.lightProbes)
				return;

			SphericalHarmonicsL2[] lightProbesCoefficients = new SphericalHarmonicsL2[lightingScenariosData.lightProbes.Length];
			for(int i = 0; i < lightingScenariosData.lightProbes.Length; i++) {
				SphericalHarmonicsL2 sphericalHarmonicsL2 = new SphericalHarmonicsL2();
				for(int j = 0; j < 3; j++)
					for(int k =	0; k < 9; k++)
						sphericalHarmonicsL2[j, k] = lightingScenariosData.lightProbes[i].coefficients[j * 9 + k];
				lightProbesCoefficients[i] = sphericalHarmonicsL2;
			}

			// Any exception from assigning the probes is caught and logged, so lightmaps and
			// renderers already set stay in place.
			try {
				LightmapSettings.lightProbes.bakedProbes = lightProbesCoefficients;
			}
			catch {
				Debug.LogWarning("Warning, error when trying to load lightprobes for scenario ");
			}
		}
		#endregion
		#region Classes
		[System.Serializable]
		class SphericalHarmonics {
			/// <summary>
			/// 27 values: 3 colour channels × 9 spherical-harmonic coefficients.
			/// </summary>
			public float[] coefficients = new float[27];
		}

		[System.Serializable]
		class RendererInfo {
			public MeshRenderer renderer; //this is perhaps obsolete.
			public Vector4 lightmapOffsetScale; //Changed from float[4] to Vector4
			public string path = "";
			/// <summary>
			/// -1 means the renderer has no baked lightmap; ApplyRendererInfo checks for this
			/// value.
			/// </summary>
			public int lightmapIndex = -1;
			public int realtimeLightmapIndex = -1;
		}

		[System.Serializable]
		class LightingScenarioData {
			public RendererInfo[] rendererInfos;
			public TextureMap[] lightmaps;
			public TextureMap[] lightmapsDir;
			public TextureMap[] lightmapsShadow;
			/// <summary>
			/// Used when the JSON omits the mode, in which case only colour lightmaps are loaded.
			/// </summary>
			public LightmapsMode lightmapsMode = LightmapsMode.NonDirectional;
			public SphericalHarmonics[] lightProbes;

			public LightingScenarioData() {
			}
		}

		[System.Serializable]
		class TextureMap {
			public Texture2D texture;
			public string name;
		}
		#endregion
	}
}
