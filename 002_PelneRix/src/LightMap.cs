/*
 * Exports a scene's baked lighting to a folder and later applies it again at load time.
 * GenerateLightmapInfoStore runs in the editor. It gathers the lightmap textures and baked probe
 * coefficients that the root's lit mesh renderers use, plus per-renderer indices keyed by
 * GameObject path. It copies the textures into the target folder and writes them all to
 * mapconfig.json. Load reads that JSON and builds new LightmapSettings.lightmaps from per-texture
 * asset bundle files. It then matches renderers by the same path string, restores probe
 * coefficients and switches reflection probes to realtime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEditor;
using UnityEngine;
using UnityEngine.Rendering;

namespace PelneRix
{
    public class LightMap
    {
        public const string LightMapDir = "LightMap";
        /// <summary>
        /// Written straight into the per-scene folder by GenerateLightmapInfoStore and read from
        /// the folder passed to Load.
        /// </summary>
        public const string MapConfigFile = "mapconfig.json";

        /// <summary>
        /// Steps must run in this order: lightmaps are replaced first, so the indices that
        /// ApplyRendererInfo stores on renderers point into the new array.
        /// </summary>
        public static void Load(string folder, GameObject parent)
        {
            //serialize json
            string filepath = System.IO.Path.Combine(folder, MapConfigFile);
            // With no config file it logs and returns before changing LightmapSettings, so the
            // lightmaps already in place stay active.
            if (!File.Exists(filepath))
            {
                Debug.LogError("Non trovo il file\n" + filepath);
                return;
            }

            LightingScenarioData dataObj = JsonUtility.FromJson<LightingScenarioData>(File.ReadAllText(filepath));
            LightmapSettings.lightmaps = CreateLightmapData(folder, dataObj);
            ApplyRendererInfo(dataObj.rendererInfos, parent.GetComponentsInChildren<MeshRenderer>());
            LoadLightProbes(dataObj);

            // Reflection probes under the parent are set to realtime, every-frame refresh with all
            // faces at once, so they are no longer tied to baked cubemaps.
            ReflectionProbe[] probe = parent.GetComponentsInChildren<ReflectionProbe>();
            for (var i = 0; i < probe.Length; i++)
            {
                probe[i].mode = ReflectionProbeMode.Realtime;
                probe[i].refreshMode = ReflectionProbeRefreshMode.EveryFrame;
                probe[i].timeSlicingMode = ReflectionProbeTimeSlicingMode.AllFacesAtOnce;
            }
        }

        /// <summary>
        /// Builds one LightmapData per stored colour lightmap, keeping the stored order so saved
        /// renderer indices still line up. Direction and shadowmask textures are paired with colour
        /// lightmap i purely by position in their own arrays.
        /// </summary>
        private static LightmapData[] CreateLightmapData(string folder, LightingScenarioData lightingScenariosData)
        {
            LightmapData[] lightmapsData = new LightmapData[lightingScenariosData.lightmaps.Length];
            for (int i = 0; i < lightmapsData.Length; i++)
            {
                lightmapsData[i] = new LightmapData
                {
                    lightmapColor = LoadTexture2dAsset(folder, lightingScenariosData.lightmaps[i].name)
                };
                if (lightingScenariosData.lightmapsMode != LightmapsMode.NonDirectional)
                {
                    // The length check lets the direction and shadowmask arrays be shorter than
                    // the colour array without going out of range.
                    if (lightingScenariosData.lightmapsDir.Length > i && (lightingScenariosData.lightmapsDir[i] != null))
                    {
                        lightmapsData[i].lightmapDir =
                            LoadTexture2dAsset(folder, lightingScenariosData.lightmapsDir[i].name);
                    }

                    if (lightingScenariosData.lightmapsShadow.Length > i && (lightingScenariosData.lightmapsShadow[i] !=
                                                                             null))
                    {
                        lightmapsData[i].shadowMask =
                            LoadTexture2dAsset(folder, lightingScenariosData.lightmapsShadow[i].name);
                    }
                }
            }

            return lightmapsData;
        }

        /// <summary>
        /// Each texture is expected as its own asset bundle file in the folder, with the file and
        /// the asset inside both named after the texture.
        /// </summary>
        private static Texture2D LoadTexture2dAsset(string folder, string textureName)
        {
            AssetBundle assetBundle = AssetBundle.LoadFromFile(Path.Combine(folder, textureName));
            Texture2D lightmap = assetBundle.LoadAsset<Texture2D>(textureName);
            // Passing false frees the bundle but leaves the loaded Texture2D alive, so the
            // returned texture can still be used.
            assetBundle.Unload(false); // Unload "depends"
            return lightmap;
        }

        /// <summary>
        /// For each stored entry with a baked or realtime index, it scans every renderer for one
        /// whose path string equals the stored path. The cost grows with entries times renderers.
        /// </summary>
        private static void ApplyRendererInfo(RendererInfo[] infos, MeshRenderer[] meshRenderers)
        {
            foreach (RendererInfo info in infos)
            {
                if (info.lightmapIndex > -1 || info.realtimeLightmapIndex > -1)
                {
                    foreach (MeshRenderer t in meshRenderers)
                    {
                        // Only the first renderer with a matching path is updated; duplicates
                        // sharing a path keep their current lightmap settings.
                        if (Shared.GetGameObjectPath(t.gameObject) == info.path)
                        {
                            // Entries with only a realtime index still mark the object static, but
                            // no lightmap index is assigned to them.
                            t.gameObject.isStatic = true;
                            if (info.lightmapIndex > -1)
                            {
                                t.lightmapIndex = info.lightmapIndex;
                                // Statically batched renderers keep their scale and offset, and
                                // only the index changes.
                                if (!t.isPartOfStaticBatch)
                                {
                                    t.lightmapScaleOffset = info.lightmapOffsetScale;
                                }
                                else
                                {
                                    Debug.Log("Object " + t.gameObject.name +
                                              " is part of static batch, skipping lightmap offset and scale.");
                                }
                            }

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the scene has no light probe set, so stored coefficients are then
        /// ignored.
        /// </summary>
        private static void LoadLightProbes(LightingScenarioData lightingScenariosData)
        {
            if (!LightmapSettings.lightProbes)
                return;
            SphericalHarmonicsL2[] sphericalHarmonics = new SphericalHarmonicsL2[lightingScenariosData.lightProbes.Length];
            for (int i = 0; i < lightingScenariosData.lightProbes.Length; i++)
            {
                SphericalHarmonicsL2 sh = new SphericalHarmonicsL2();
                for (int j = 0; j < 3; j++)
                {
                    for (int k = 0; k < 9; k++)
                    {
                        // Coefficients are stored flat, colour channel-major: channel j,
                        // coefficient k sits at j*9+k, so channel 1, coefficient 2 reads index 11
                        // of the 27.
                        sh[j, k] = lightingScenariosData.lightProbes[i].coefficients[j * 9 + k];
                    }
                }

                sphericalHarmonics[i] = sh;
            }

            // Any exception from assigning the baked probes is caught and logged as a warning, so
            // Load still goes on to the reflection probes.
            try
            {
                LightmapSettings.lightProbes.bakedProbes = sphericalHarmonics;
            }
            catch
            {
                Debug.LogWarning("Warning, error when trying to load lightprobes for scenario ");
            }
        }


        /// <summary>
        /// Returns (true, false) when the user cancels either dialog, (false, false) when no
        /// renderer uses lightmaps, and (false, true) after the folder and JSON are written.
        /// </summary>
        public static (bool, bool) GenerateLightmapInfoStore(GameObject root)
        {
            if (!Directory.Exists(Define.LORLELOR_ResourcesPath))
                Directory.CreateDirectory(Define.LORLELOR_ResourcesPath);

            string toPath = Path.Combine(Define.LORLELOR_ResourcesPath, root.name);

            bool overwrite = true;
            // Asks for confirmation only when a folder for this root name already exists; a new
            // folder needs no prompt.
            if (Directory.Exists(toPath))
                overwrite = EditorUtility.DisplayDialog("Overwrite Lightmap bundle?",
                    $"Lightmap bundle for scene {root.name} already exists." + Environment.NewLine +
                    $"Press OK to overwrite existing lightmap data.", "OK", "Cancel");
            if (!overwrite)
                return (true, false);

            LightingScenarioData lightingScenariosData = new LightingScenarioData();
            var renderSceneInfo = new List<RendererInfo>();
            var lightmaps = new List<Texture2D>();
            var lightmapsDir = new List<Texture2D>();
            var lightmapsShadow = new List<Texture2D>();
            var probes = new List<SphericalHarmonics>();

            LightmapsMode lightMapMode = LightmapSettings.lightmapsMode;

            var realtimeObjects = new List<string>();

            foreach (MeshRenderer meshRenderer in root.GetComponentsInChildren<MeshRenderer>())
            {
                // Only renderers that get GI from lightmaps are recorded, and any other renderer
                // is left out of the JSON entirely.
                if (meshRenderer.receiveGI == ReceiveGI.Lightmaps)
                {
                    var rendererInfo = new RendererInfo
                    {
                        renderer = meshRenderer, path = Shared.GetGameObjectPath(meshRenderer.gameObject),
                        lightmapOffsetScale = meshRenderer.lightmapScaleOffset,
                        realtimeLightmapIndex = meshRenderer.realtimeLightmapIndex
                    };

                    // Scene lightmap indices are remapped to a compact list in first-seen order.
                    // For example, renderers using scene lightmaps 3, 1, 3 get stored indices 0,
                    // 1, 0. A renderer whose index is out of range is still recorded, with
                    // lightmapIndex -1.
                    if (meshRenderer.lightmapIndex >= 0 &&
                        meshRenderer.lightmapIndex < LightmapSettings.lightmaps.Length)
                    {
                        Texture2D lightmapTex = LightmapSettings.lightmaps[meshRenderer.lightmapIndex].lightmapColor;
                        rendererInfo.lightmapIndex = lightmaps.IndexOf(lightmapTex);
                        if (rendererInfo.lightmapIndex == -1)
                        {
                            rendererInfo.lightmapIndex = lightmaps.Count;
                            lightmaps.Add(lightmapTex);
                        }

                        // Direction and shadowmask textures are only deduplicated, with no
                        // per-renderer index, so Load pairs them with colour lightmaps by list
                        // position.
                        if (lightMapMode != LightmapsMode.NonDirectional)
                        {
                            if (LightmapSettings.lightmaps[meshRenderer.lightmapIndex].lightmapDir)
                            {
                                Texture2D lightmapDirTex =
                                    LightmapSettings.lightmaps[meshRenderer.lightmapIndex].lightmapDir;
                                if (!lightmapsDir.Contains(lightmapDirTex))
                                {
                                    lightmapsDir.Add(lightmapDirTex);
                                }
                            }

                            if (LightmapSettings.lightmaps[meshRenderer.lightmapIndex].shadowMask)
                            {
                                Texture2D lightMapShadow =
                                    LightmapSettings.lightmaps[meshRenderer.lightmapIndex].shadowMask;
                                if (!lightmapsShadow.Contains(lightMapShadow))
                                {
                                    lightmapsShadow.Add(lightMapShadow);
                                }
                            }
                        }
                    }

                    renderSceneInfo.Add(rendererInfo);
                    // Renderers with a realtime lightmap are collected only to build the warning
                    // dialog below.
                    if (rendererInfo.realtimeLightmapIndex >= 0)
                        realtimeObjects.Add(rendererInfo.path);
                }
            }

            // When nothing was recorded it deletes the temp directory and its .meta file, and
            // nothing is exported.
            if (renderSceneInfo.Count == 0)
            {
                Directory.Delete(Define.LORLELOR_TempPath, true);
                File.Delete(Define.LORLELOR_TempPath + ".meta");
                return (false, false);
            }

            if (realtimeObjects.Count > 0)
            {
                string warning = string.Format(
                    "The scene {0} contains the following gameobjects ({1}) with a Realtime Lightmap that could be ignored:{2}{3}",
                    root.name, realtimeObjects.Count, Environment.NewLine, Environment.NewLine);
                // At most five paths are listed, and "..." marks that more exist.
                for (int i = 0; i < realtimeObjects.Count && i < 5; ++i)
                {
                    warning += realtimeObjects[i] + Environment.NewLine;
                }

                if (realtimeObjects.Count > 5)
                {
                    warning += "..." + Environment.NewLine;
                }

                warning += Environment.NewLine + Environment.NewLine + "Do you want to continue?";
                var ok = EditorUtility.DisplayDialog("Warning!", warning, "YES", "NO");
                if (!ok)
                    return (true, false);
            }

            lightingScenariosData.lightmapsMode = lightMapMode;
            lightingScenariosData.lightmaps = new TextureMap[lightmaps.Count];
            for (int i = 0; i < lightmaps.Count; i++)
            {
                lightingScenariosData.lightmaps[i] = new TextureMap()
                    { texture = lightmaps[i], name = lightmaps[i].name };
            }

            if (lightMapMode != LightmapsMode.NonDirectional)
            {
                lightingScenariosData.lightmapsDir = new TextureMap[lightmapsDir.Count];
                for (int i = 0; i < lightmapsDir.Count; i++)
                {
                    lightingScenariosData.lightmapsDir[i] = new TextureMap()
                        { texture = lightmapsDir[i], name = lightmapsDir[i].name };
                }

                lightingScenariosData.lightmapsShadow = new TextureMap[lightmapsShadow.Count];
                for (int i = 0; i < lightmapsShadow.Count; i++)
                {
                    lightingScenariosData.lightmapsShadow[i] = new TextureMap()
                        { texture = lightmapsShadow[i], name = lightmapsShadow[i].name };
                }
            }

            lightingScenariosData.rendererInfos = renderSceneInfo.ToArray();

            // Probes are exported only when the scene has a light probe set; otherwise lightProbes
            // stays unset in the JSON.
            if (LightmapSettings.lightProbes)
            {
                var lightProbes = LightmapSettings.lightProbes.bakedProbes;
                foreach (var t in lightProbes)
                {
                    SphericalHarmonics sh = new SphericalHarmonics();
                    for (int j = 0; j < 3; j++)
                    {
                        for (int k = 0; k < 9; k++)
                        {
                            sh.coefficients[j * 9 + k] = t[j, k];
                        }
                    }

                    probes.Add(sh);
                }

                lightingScenariosData.lightProbes = probes.ToArray();
            }


            // Only the top-level files in an existing folder are deleted; subfolders are left in
            // place.
            if (Directory.Exists(toPath))
            {
                var directory = new DirectoryInfo(toPath);

                foreach (var file in directory.GetFiles())
                {
                    file.Delete();
                }
            }
            else
            {
                Directory.CreateDirectory(toPath);
            }

            // Copying runs before serialization because CopyTexture swaps each TextureMap's
            // texture for the copy, so the JSON refers to the copies.
            CopyTexture(toPath, lightingScenariosData.lightmaps);
            CopyTexture(toPath, lightingScenariosData.lightmapsDir);
            CopyTexture(toPath, lightingScenariosData.lightmapsShadow);

            var json = JsonUtility.ToJson(lightingScenariosData);
            File.WriteAllText(Path.Combine(toPath, MapConfigFile), json);

            return (false, true);
        }

        /// <summary>
        /// Each texture asset file is copied into toPath under its own file name. The copy is
        /// loaded back through Resources, given the source's importer settings, reimported and
        /// compressed to the source's format. The array entry is then replaced with the copy.
        /// </summary>
        private static void CopyTexture(string toPath, TextureMap[] textures)
        {
            if (textures == null) return;
            for (var i = 0; i < textures.Length; i++)
            {
                var texture = textures[i].texture;
                if (texture == null) continue;

                var path = toPath + "/" + Path.GetFileName(AssetDatabase.GetAssetPath(texture));
                FileUtil.ReplaceFile(AssetDatabase.GetAssetPath(texture), path);
                // Refreshing after each copy makes the new file an imported asset before
                // Resources.Load looks it up.
                AssetDatabase.Refresh();

                // The lookup uses the folder's last path segment plus texture.name, so it finds
                // the copy only if toPath lies directly under a Resources folder and the file name
                // matches texture.name.
                var toTes = Resources.Load<Texture2D>(Path.GetFileName(toPath) + "/" + texture.name);
                CopyTextureImporterProperties(textures[i].texture, toTes);
                AssetDatabase.ImportAsset(AssetDatabase.GetAssetPath(toTes));
                EditorUtility.CompressTexture(toTes, textures[i].texture.format, TextureCompressionQuality.Best);
                textures[i].texture = toTes;
            }
        }

        /// <summary>
        /// Copies wrap mode, aniso level, sRGB flag, texture type and compression from the source
        /// importer to the copy's importer before it is reimported.
        /// </summary>
        private static void CopyTextureImporterProperties(Texture2D fromTexture, Texture2D toTexture)
        {
            var fromTextureImporter = GetTextureImporter(fromTexture);
            var toTextureImporter = GetTextureImporter(toTexture);

            toTextureImporter.wrapMode = fromTextureImporter.wrapMode;
            toTextureImporter.anisoLevel = fromTextureImporter.anisoLevel;
            toTextureImporter.sRGBTexture = fromTextureImporter.sRGBTexture;
            toTextureImporter.textureType = fromTextureImporter.textureType;
            toTextureImporter.textureCompression = fromTextureImporter.textureCompression;
        }

        private static TextureImporter GetTextureImporter(Texture2D texture)
        {
            return AssetImporter.GetAtPath(AssetDatabase.GetAssetPath(texture)) as TextureImporter;
        }


        [Serializable]
        private class SphericalHarmonics
        {
            /// <summary>
            /// Holds 27 floats, 9 coefficients for each of 3 colour channels, in the j*9+k layout
            /// used by both export and load.
            /// </summary>
            public float[] coefficients = new float[27];
        }

        [Serializable]
        private class RendererInfo
        {
            public MeshRenderer renderer;
            public string path = "";
            /// <summary>
            /// -1 means no baked lightmap, which is what both ApplyRendererInfo and the export
            /// index checks test against.
            /// </summary>
            public int lightmapIndex = -1;
            public Vector4 lightmapOffsetScale;
            public int realtimeLightmapIndex = -1;
        }

        [Serializable]
        private class LightingScenarioData
        {
            public RendererInfo[] rendererInfos;
            public TextureMap[] lightmaps;
            public TextureMap[] lightmapsDir;
            public TextureMap[] lightmapsShadow;
            public LightmapsMode lightmapsMode;
            public SphericalHarmonics[] lightProbes;
        }

        [Serializable]
        private class TextureMap
        {
            public Texture2D texture;
            public string name;
        }
    }
}
