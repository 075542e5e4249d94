/*
 * Holds one scene's antialiasing, fog and related layer settings as plain fields, which can be
 * filled from a PostProcessLayer, reset, compared, and saved to or loaded from
 * PostProcessLayer.json. Each instance owns a folder under IVE_Main.IveConfigDirectory named by
 * the scene id. The constructor creates that folder, and SetSceneDir moves it when the id changes.
 * Write serializes the public fields with JsonUtility, and Read loads them back into this same
 * instance through CopyFrom(Layer).
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using System.IO;

namespace IVE_PostProcess
{
    /// <summary>
    /// Lands ontop of PostProcessLayer.
    /// Saves/loads configurations for specific scenes.
    /// </summary>
    public class Layer
    {
        /// <summary>
        /// The copying constructor does not take this from a PostProcessLayer, and Reset leaves it
        /// alone; CopyFrom(Layer) and Equals do include it.
        /// </summary>
        public bool Enabled = false;
        public PostProcessLayer.Antialiasing antialiasingMode = PostProcessLayer.Antialiasing.None;
        public bool fastMode = false;
        public bool keepAlpha = false;
        public SubpixelMorphologicalAntialiasing.Quality quality = SubpixelMorphologicalAntialiasing.Quality.High;
        public float jitterSpread = 0.75f;
        public float stationaryBlending = 0.95f;
        public float motionBlending = 0.85f;
        public float sharpness = 0.25f;
        public bool fogEnabled = true;
        public bool excludeSkybox = true;
        public bool stopNaNPropagation = true;
        public bool finalBlitToCameraTarget = false;

        // Custom stuff
        /// <summary>
        /// The Volume Component is only applied to objects with those layer.
        /// The default is the IVE_Item layer that every item has (which includes cutouts).
        /// </summary>
        public int volumeLayer = LayerMask.GetMask("IVE_Item");

        /// <summary>
        /// The folder and json path are private, so JsonUtility leaves them out of the written
        /// file.
        /// </summary>
        private string PostProcessSceneDir = "";
        private string LayerFile = "";

        private string SceneId = "";

        /// <summary>
        /// Creates the scene folder if it is absent, so Write can write into it right away.
        /// </summary>
        public Layer(string sceneId)
        {
            SceneId = sceneId;
            var tmp_dir = Path.Combine(IVE_Main.IveConfigDirectory, sceneId);
            if (!Directory.Exists(tmp_dir))
            {
                Directory.CreateDirectory(tmp_dir);
            }
            PostProcessSceneDir = tmp_dir;
            LayerFile = Path.Combine(PostProcessSceneDir, $"PostProcessLayer.json");
        }

        /// <summary>
        /// Chains to the id-only constructor first, so the folder exists before the settings are
        /// copied; Enabled and volumeLayer keep their initial values.
        /// </summary>
        public Layer(PostProcessLayer layer, string sceneId) : this(sceneId)
        {
            antialiasingMode = layer.antialiasingMode;
            fastMode = layer.fastApproximateAntialiasing.fastMode;
            keepAlpha = layer.fastApproximateAntialiasing.keepAlpha;
            quality = layer.subpixelMorphologicalAntialiasing.quality;
            jitterSpread = layer.temporalAntialiasing.jitterSpread;
            stationaryBlending = layer.temporalAntialiasing.stationaryBlending;
            motionBlending = layer.temporalAntialiasing.motionBlending;
            sharpness = layer.temporalAntialiasing.sharpness;
            fogEnabled = layer.fog.enabled;
            excludeSkybox = layer.fog.excludeSkybox;
            stopNaNPropagation = layer.stopNaNPropagation;
            finalBlitToCameraTarget = layer.finalBlitToCameraTarget;
        }

        public void SetSceneDir(string sceneId)
        {
            SceneId = sceneId;

            var p = Path.Combine(IVE_Main.IveConfigDirectory, sceneId);
            // A new id that differs only in letter case can name the scene's own folder (paths
            // that ignore case); that folder is kept as it is.
            if (string.Equals(p, PostProcessSceneDir, System.StringComparison.OrdinalIgnoreCase) && Directory.Exists(p))
            {
                return;
            }
            // A folder already at the new path is deleted with all its contents before the move,
            // since Directory.Move fails when the target exists.
            if (Directory.Exists(p))
            {
                Directory.Delete(p, true);
            }

            // The current folder and its json file are carried over to the new id, and the old
            // path no longer exists afterward.
            Directory.Move(PostProcessSceneDir, p);

            PostProcessSceneDir = p;
            LayerFile = Path.Combine(PostProcessSceneDir, $"PostProcessLayer.json");
        }

        public void Write()
        {
            // Writes pretty-printed json of the public fields, including Enabled and volumeLayer,
            // and overwrites any existing file.
            File.WriteAllText(LayerFile, JsonUtility.ToJson(this, true));
        }

        public void Read()
        {
            // With no file yet, the current values are left as they are.
            if (File.Exists(LayerFile))
            {
                var layer = JsonUtility.FromJson<Layer>(File.ReadAllText(LayerFile));
                // Only the fields that CopyFrom(Layer) lists are applied, so volumeLayer from the
                // file is ignored and this instance's paths stay.
                CopyFrom(layer);
            }
        }

        /// <summary>
        /// Restores the field initializer values, but Enabled and volumeLayer are kept.
        /// </summary>
        public void Reset()
        {
            antialiasingMode = PostProcessLayer.Antialiasing.None;
            fastMode = false;
            keepAlpha = false;
            quality = SubpixelMorphologicalAntialiasing.Quality.High;
            jitterSpread = 0.75f;
            stationaryBlending = 0.95f;
            motionBlending = 0.85f;
            sharpness = 0.25f;
            fogEnabled = true;
            excludeSkybox = true;
            stopNaNPropagation = true;
            finalBlitToCameraTarget = false;
        }

        public void CopyFrom(PostProcessLayer ppLayer)
        {
            // The temporary Layer starts with Enabled false, so this also sets Enabled to false;
            // constructing it may create the scene folder again.
            CopyFrom(new Layer(ppLayer, SceneId));
        }

        public void CopyFrom(Layer other)
        {
            Enabled = other.Enabled;
            antialiasingMode = other.antialiasingMode;
            fastMode = other.fastMode;
            keepAlpha = other.keepAlpha;
            quality = other.quality;
            jitterSpread = other.jitterSpread;
            stationaryBlending = other.stationaryBlending;
            motionBlending = other.motionBlending;
            sharpness = other.sharpness;
            fogEnabled = other.fogEnabled;
            excludeSkybox = other.excludeSkybox;
            stopNaNPropagation = other.stopNaNPropagation;
            finalBlitToCameraTarget = other.finalBlitToCameraTarget;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Layer;
            if (other == null) return false;
            // Floats are compared exactly, so 0.75f and 0.7500001f differ; volumeLayer and the
            // paths are not compared.
            if (Enabled != other.Enabled ||
                antialiasingMode != other.antialiasingMode ||
                fastMode != other.fastMode ||
                keepAlpha != other.keepAlpha ||
                quality != other.quality ||
                jitterSpread != other.jitterSpread ||
                stationaryBlending != other.stationaryBlending ||
                motionBlending != other.motionBlending ||
                sharpness != other.sharpness ||
                fogEnabled != other.fogEnabled ||
                excludeSkybox != other.excludeSkybox ||
                stopNaNPropagation != other.stopNaNPropagation ||
                finalBlitToCameraTarget != other.finalBlitToCameraTarget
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
