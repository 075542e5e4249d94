/*
 * Captures the scene-wide environment lighting from RenderSettings into plain fields that can be
 * serialized, and writes it back. Get copies the live values in. It stores the skybox, the custom
 * reflection cubemap, the halo texture and the spot cookie as RLE_Value, and stores the sun as a
 * hierarchy path. The halo texture and spot cookie are read through a SerializedObject on the
 * hidden render settings object. Set works in the other direction: it finds those references by
 * name among the objects loaded from bundles, locates the sun by its path in the active scene, and
 * writes the halo texture and spot cookie through the SerializedObject. Update then pushes every
 * field into RenderSettings and refreshes the environment lighting.
 */
using Newtonsoft.Json;
using System.Linq;
using UnityEditor.Search;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace PelneRix
{
    /// <summary>
    /// JsonUtility writes only the public fields. The private sun field is left out of the JSON and
    /// is rebuilt from sunSourceValue.
    /// </summary>
    [System.Serializable]
    public class RenderingLightingEnvironment
    {
        // Skybox
        public Material skybox = null;
        /// <summary>
        /// Get rounds the shader's float _Rotation value to an integer, so 37.6 is stored as 38 and
        /// fractional rotations are lost.
        /// </summary>
        public int skyboxRotation = 0;
        /// <summary>
        /// These defaults remain in effect when the skybox material has no matching shader
        /// property.
        /// </summary>
        public Color skyboxTintColor = new Color(0.5f, 0.5f, 0.5f);
        public float skyboxExposure = 1.0f;

        // Skybox material, not in UnityEngine.RenderSettings
        public RLE_Value skyboxMaterial = new RLE_Value();

        // Others settings
        private Light sun = null;
        /// <summary>
        /// Slash-separated hierarchy path of the sun light, whose first segment is a root object of
        /// the scene; it is empty when there is no sun.
        /// </summary>
        public string sunSourceValue = "";
        public UnityEngine.Rendering.AmbientMode ambientMode;
        public UnityEngine.Rendering.DefaultReflectionMode reflectionSource;
        public Texture customReflectionTexture;
        public Color realTimeShadowColor = new Color(0.42f, 0.478f, 0.627f);
        public float ambientIntensity = 1f;
        public Color ambientSkyColor = new Color(0.212f, 0.227f, 0.259f);
        public Color ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f);
        public Color ambientGroundColor = new Color(0.047f, 0.043f, 0.035f);
        public int defaultReflectionResolution = 128;
        public float reflectionIntensity = 1f;
        public int reflectionBounces = 1;
        public RLE_Value customReflectionValue = new RLE_Value();
        public bool fog = false;
        public Color fogColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public FogMode fogMode = FogMode.ExponentialSquared;
        public float fogDensity = 0.01f;
        public float fogStartDistance = 0.0f;
        public float fogEndDistance = 300f;

        // Other settings, not in UnityEngine.RenderSettings
        public RLE_Value haloTexture = new RLE_Value();
        public float haloStrength = 0.5f;
        public float flareFadeSpeed = 3;
        public float flareStrength = 1;
        public RLE_Value spotCookie = new RLE_Value();

        public void Get()
        {
            skybox = null;
            // When there is no skybox, rotation, tint and exposure keep whatever values they held
            // before.
            if (RenderSettings.skybox)
            {
                skybox = RenderSettings.skybox;

                if (skybox.HasProperty("_Rotation"))
                {
                    skyboxRotation = Mathf.RoundToInt(skybox.GetFloat("_Rotation"));
                }
                if (skybox.HasProperty("_Tint"))
                {
                    skyboxTintColor = RenderSettings.skybox.GetColor("_Tint");
                }
                if (skybox.HasProperty("_Exposure"))
                {
                    skyboxExposure = RenderSettings.skybox.GetFloat("_Exposure");
                }
            }

            sun = RenderSettings.sun;
            realTimeShadowColor = RenderSettings.subtractiveShadowColor;
            ambientMode = RenderSettings.ambientMode;
            ambientIntensity = RenderSettings.ambientIntensity;
            ambientSkyColor = RenderSettings.ambientSkyColor;
            ambientEquatorColor = RenderSettings.ambientEquatorColor;
            ambientGroundColor = RenderSettings.ambientGroundColor;
            reflectionSource = RenderSettings.defaultReflectionMode;
            customReflectionTexture = RenderSettings.customReflectionTexture;
            defaultReflectionResolution = RenderSettings.defaultReflectionResolution;
            reflectionIntensity = RenderSettings.reflectionIntensity;
            reflectionBounces = RenderSettings.reflectionBounces;
            fog = RenderSettings.fog;
            fogColor = RenderSettings.fogColor;
            fogMode = RenderSettings.fogMode;
            fogDensity = RenderSettings.fogDensity;
            fogStartDistance = RenderSettings.fogStartDistance;
            fogEndDistance = RenderSettings.fogEndDistance;
            haloStrength = RenderSettings.haloStrength;
            flareFadeSpeed = RenderSettings.flareFadeSpeed;
            flareStrength = RenderSettings.flareStrength;

            // The RLE_Value fields are built last, from the references captured above, because Set
            // later uses them to find the matching objects by name.
            skyboxMaterial = new RLE_Value(skybox);
            // The cast to bool uses Unity's object check, so a missing or destroyed light gives an
            // empty path.
            sunSourceValue = (bool)sun ? SearchUtils.GetObjectPath(sun) : "";
            customReflectionValue = new RLE_Value(customReflectionTexture);

            // InternalGet changes haloTexture and spotCookie only when the hidden settings object
            // and its properties can be found; otherwise they keep their earlier values.
            InternalGet();
        }
        private void InternalGet()
        {
            UnityEngine.Object settings;
            if (!RenderingLighting.TryGetSettings(typeof(RenderSettings), "GetRenderSettings", out settings))
            {
                return;
            }
            UnityEditor.SerializedObject settingsSso = new UnityEditor.SerializedObject(settings);

            // m_HaloTexture and m_SpotCookie are serialized property names on the hidden settings
            // object. FindProperty returns null when a name does not exist.
            var prop = settingsSso.FindProperty("m_HaloTexture");
            if (prop != null)
            {
                haloTexture = new RLE_Value(prop.objectReferenceValue);
            }
            prop = settingsSso.FindProperty("m_SpotCookie");
            if (prop != null)
            {
                spotCookie = new RLE_Value(prop.objectReferenceValue);
            }
        }

        public void Set(System.Collections.Generic.List<object> bundles)
        {
            // When no bundled material has the saved name, a new material is made from the saved
            // shader name. Update later applies the saved rotation, tint and exposure to it.
            skybox = LoadMaterial(skyboxMaterial, bundles);
            if (!skybox)
            {
                // If not found, search a stardard skyboX
                Shader shader = Shader.Find(skyboxMaterial.ShaderName);
                if (shader != null)
                {
                    skybox = new Material(shader);
                }
            }
            // If the light cannot be found, sun keeps its current value, and Update writes that
            // value to RenderSettings.
            SetSunSourceValue();
            // This becomes null when no bundled Cubemap has the saved name.
            customReflectionTexture = LoadCubemap(customReflectionValue, bundles);

            // InternalSet writes straight to the hidden settings object, and Update then applies
            // the remaining fields through RenderSettings.
            InternalSet(bundles);

            Update();
        }
        /// <summary>
        /// Being public, Update can also be called alone after fields are edited. It writes the
        /// skybox properties into the material itself, so every user of that material sees the
        /// change.
        /// </summary>
        public void Update()
        {
            RenderSettings.skybox = skybox;
            if (RenderSettings.skybox)
            {
                if (RenderSettings.skybox.HasProperty("_Rotation"))
                {
                    RenderSettings.skybox.SetFloat("_Rotation", skyboxRotation);
                }
                if (RenderSettings.skybox.HasProperty("_Tint"))
                {
                    RenderSettings.skybox.SetColor("_Tint", skyboxTintColor);
                }
                if (RenderSettings.skybox.HasProperty("_Exposure"))
                {
                    RenderSettings.skybox.SetFloat("_Exposure", skyboxExposure);
                }
            }

            RenderSettings.sun = sun;
            RenderSettings.subtractiveShadowColor = realTimeShadowColor;
            RenderSettings.ambientMode = ambientMode;
            RenderSettings.ambientIntensity = ambientIntensity;
            RenderSettings.ambientSkyColor = ambientSkyColor;
            RenderSettings.ambientEquatorColor = ambientEquatorColor;
            RenderSettings.ambientGroundColor = ambientGroundColor;
            RenderSettings.defaultReflectionMode = reflectionSource;
            RenderSettings.customReflectionTexture = customReflectionTexture;
            RenderSettings.defaultReflectionResolution = defaultReflectionResolution;
            RenderSettings.reflectionIntensity = reflectionIntensity;
            RenderSettings.reflectionBounces = reflectionBounces;
            RenderSettings.fog = fog;
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogMode = fogMode;
            RenderSettings.fogDensity = fogDensity;
            RenderSettings.fogStartDistance = fogStartDistance;
            RenderSettings.fogEndDistance = fogEndDistance;
            RenderSettings.haloStrength = haloStrength;
            RenderSettings.flareFadeSpeed = flareFadeSpeed;
            RenderSettings.flareStrength = flareStrength;

            // Recomputes the environment lighting so the new skybox and ambient values take
            // effect.
            DynamicGI.UpdateEnvironment();
        }

        private void SetSunSourceValue()
        {
            // An empty path leaves the sun unchanged.
            if (sunSourceValue.Length > 0)
            {
                // RemoveEmptyEntries drops the leading slash, so "/Lights/Sun" gives ["Lights",
                // "Sun"]. The root "Lights" is matched, and Find("Sun") is run on its transform.
                string[] splitted = sunSourceValue.Split('/', System.StringSplitOptions.RemoveEmptyEntries);

                Scene activeScene = SceneManager.GetActiveScene();
                GameObject[] activeScene_gos = activeScene.GetRootGameObjects();
                for (int i = 0; i < activeScene_gos.Length; i++)
                {
                    // Only the first root object with the matching name is tried, because the loop
                    // breaks after it whether or not a light is found.
                    if (activeScene_gos[i].name == splitted[0])
                    {
                        Transform t = activeScene_gos[i].transform;
                        if (splitted.Length > 1)
                        {
                            // Skip 1st -> splitted[0] is the root object name
                            splitted = splitted.Skip(1).ToArray();
                            string path = string.Join('/', splitted);
                            t = t.Find(path);
                        }
                        // Find returns null for a path that does not exist, which leaves l null.
                        Light l = t ? t.GetComponent<Light>() : null;
                        if (l)
                        {
                            // Sets the field and RenderSettings at the same time.
                            RenderSettings.sun = sun = l;
                        }

                        break;  // End for
                    }
                }
            }
        }
        private void InternalSet(System.Collections.Generic.List<object> bundles)
        {
            UnityEngine.Object settings;
            if (!RenderingLighting.TryGetSettings(typeof(RenderSettings), "GetRenderSettings", out settings))
            {
                return;
            }
            UnityEditor.SerializedObject settingsSso = new UnityEditor.SerializedObject(settings);

            var prop = settingsSso.FindProperty("m_HaloTexture");
            if (prop != null)
            {
                // When no bundled texture has the saved name, the property is set to null, which
                // clears the halo texture.
                prop.objectReferenceValue = LoadTexture(haloTexture, bundles);
            }
            prop = settingsSso.FindProperty("m_SpotCookie");
            if (prop != null)
            {
                prop.objectReferenceValue = LoadTexture(spotCookie, bundles);
            }
            // Without ApplyModifiedProperties, the edits to the SerializedObject would never reach
            // the settings object.
            settingsSso.ApplyModifiedProperties();
        }
        /// <summary>
        /// Returns the first object in the list that is a Material and has the saved name, so with
        /// duplicate names the earlier bundle wins. Objects of other types are skipped.
        /// </summary>
        private Material LoadMaterial(RLE_Value value, System.Collections.Generic.List<object> bundles)
        {
            foreach (var obj in bundles)
            {
                Material m = obj as Material;
                if (m)
                {
                    if (m.name == value.Name)
                    {
                        return m;
                    }
                }
            }
            return null;    // Not found
        }
        private Texture LoadTexture(RLE_Value value, System.Collections.Generic.List<object> bundles)
        {
            foreach (var obj in bundles)
            {
                Texture t = obj as Texture;
                if (t)
                {
                    if (t.name == value.Name)
                    {
                        return t;
                    }
                }
            }
            return null;    // Not found
        }
        /// <summary>
        /// Only a Cubemap is accepted, so a 2D texture with the same name is never used as the
        /// custom reflection.
        /// </summary>
        private Cubemap LoadCubemap(RLE_Value value, System.Collections.Generic.List<object> bundles)
        {
            foreach (var obj in bundles)
            {
                Cubemap c = obj as Cubemap;
                if (c)
                {
                    if (c.name == value.Name)
                    {
                        return c;
                    }
                }
            }
            return null;    // Not found
        }

        /// <summary>
        /// Copies only the live fields, and skybox, sun and the textures are shared by reference
        /// rather than cloned. The RLE_Value fields are not copied.
        /// </summary>
        public void CopyFrom(RenderingLightingEnvironment other)
        {
            skybox = other.skybox;
            skyboxRotation = other.skyboxRotation;
            skyboxTintColor = other.skyboxTintColor;
            skyboxExposure = other.skyboxExposure;
            sun = other.sun;
            sunSourceValue = other.sunSourceValue;
            realTimeShadowColor = other.realTimeShadowColor;
            ambientMode = other.ambientMode;
            ambientIntensity = other.ambientIntensity;
            ambientSkyColor = other.ambientSkyColor;
            ambientEquatorColor = other.ambientEquatorColor;
            ambientGroundColor = other.ambientGroundColor;
            reflectionSource = other.reflectionSource;
            customReflectionTexture = other.customReflectionTexture;
            defaultReflectionResolution = other.defaultReflectionResolution;
            reflectionIntensity = other.reflectionIntensity;
            reflectionBounces = other.reflectionBounces;
            fog = other.fog;
            fogColor = other.fogColor;
            fogMode = other.fogMode;
            fogDensity = other.fogDensity;
            fogStartDistance = other.fogStartDistance;
            fogEndDistance = other.fogEndDistance;
            haloStrength = other.haloStrength;
            flareFadeSpeed = other.flareFadeSpeed;
            flareStrength = other.flareStrength;
        }

        /// <summary>
        /// The null checks come first, so a skybox or sun present on only one side returns false
        /// before any name is compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            RenderingLightingEnvironment other = obj as RenderingLightingEnvironment;
            if (other == null)
            {
                return false;
            }

            if (skybox == null && other.skybox != null)
            {
                return false;
            }
            if (skybox != null && other.skybox == null)
            {
                return false;
            }
            if (sun == null && other.sun != null)
            {
                return false;
            }
            if (sun != null && other.sun == null)
            {
                return false;
            }
            // && binds tighter than ||, so names are compared only when both skyboxes exist. The
            // skybox is compared by name, the sun by Equals, the custom reflection texture by
            // reference, and floats by exact equality. The RLE_Value fields are not compared.
            if (skybox && skybox.name != other.skybox.name ||       // Validate only names
                skyboxRotation != other.skyboxRotation ||
                skyboxTintColor != other.skyboxTintColor ||
                skyboxExposure != other.skyboxExposure ||
                sun && !sun.Equals(other.sun) ||
                realTimeShadowColor != other.realTimeShadowColor ||
                ambientMode != other.ambientMode ||
                ambientIntensity != other.ambientIntensity ||
                ambientSkyColor != other.ambientSkyColor ||
                ambientEquatorColor != other.ambientEquatorColor ||
                ambientGroundColor != other.ambientGroundColor ||
                reflectionSource != other.reflectionSource ||
                customReflectionTexture != other.customReflectionTexture ||
                defaultReflectionResolution != other.defaultReflectionResolution ||
                reflectionIntensity != other.reflectionIntensity ||
                reflectionBounces != other.reflectionBounces ||
                fog != other.fog ||
                fogColor != other.fogColor ||
                fogMode != other.fogMode ||
                fogDensity != other.fogDensity ||
                fogStartDistance != other.fogStartDistance ||
                fogEndDistance != other.fogEndDistance ||
                haloStrength != other.haloStrength ||
                flareFadeSpeed != other.flareFadeSpeed ||
                flareStrength != other.flareStrength
                )
            {
                return false;
            }

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
