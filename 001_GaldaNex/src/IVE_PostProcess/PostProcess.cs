/*
 * Ties one scene's post-processing settings to the engine's shared post-process layer and volume.
 * A Layer and a Profile, both built from the scene id, are read and then applied to
 * Engine.postProcessLayer and Engine.postProcessVolume. The constructor applies them once through
 * Reset. CopyFrom and Equals treat the two path strings together with the layer and profile.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using System;

namespace IVE_PostProcess
{
    public class PostProcess
    {
        public Profile Profile;
        public Layer Layer;

        public GaldaNex.SceneBase SceneEnvironment;

        public string LayerPath = "Custom";
        public string VolumePath = "Custom";

        public PostProcess(GaldaNex.SceneBase scene)
        {
            this.SceneEnvironment = scene;

            this.LayerPath = this.VolumePath = "Custom";

            this.Layer = new Layer(Engine.postProcessLayer, scene.id);
            this.Profile = new Profile(scene.id);

            this.Reset();
        }

        /// <summary>
        /// This touches neither engine object, so call Reset or one of its parts afterwards to
        /// apply the change.
        /// </summary>
        public void SetSceneDir(string sceneId)
        {
            this.Layer.SetSceneDir(sceneId);
            this.Profile.SetSceneDir(sceneId);
        }

        public void Reset()
        {
            this.ResetLayer();
            this.ResetProfile();
        }

        public void ResetLayer()
        {
            this.Layer.Read();
            Engine.postProcessLayer.enabled = this.Layer.Enabled;
        }

        public void ResetProfile()
        {
            this.Profile.Read();
            // The settings are copied onto the volume's existing profile object; the volume keeps
            // that same profile.
            Engine.postProcessVolume.profile.CopyFrom(this.Profile);
        }

        public void ResetProfile(PostProcessEffectSettings e)
        {
            this.Profile.Read(e);
            // ReadOthers is told whether e is a Bloom or a ChromaticAberration before the profile
            // is applied.
            this.Profile.ReadOthers(e is Bloom, e is ChromaticAberration);
            Engine.postProcessVolume.profile.CopyFrom(this.Profile);
        }

        /// <summary>
        /// SceneEnvironment is left as it was, and nothing is applied to the engine here.
        /// </summary>
        public void CopyFrom(PostProcess other)
        {
            this.LayerPath = other.LayerPath;
            this.VolumePath = other.VolumePath;

            this.Layer.CopyFrom(other.Layer);
            this.Profile.CopyFrom(other.Profile);
        }

        public override bool Equals(object obj)
        {
            PostProcess other = obj as PostProcess;

            if (other == null)
                return false;

            if (this.Layer.Equals(other.Layer) == false)
                return false;

            if (this.Profile.Equals(other.Profile) == false)
                return false;

            if (this.LayerPath != other.LayerPath || this.VolumePath != other.VolumePath)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
