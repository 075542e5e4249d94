// Stand-in for Post Processing Stack v2's PostProcessLayer: the camera component's settings
// (volume layer, antialiasing, fog, NaN stop, final blit) as data.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>
    /// Only the settings live here: the package's layer also holds its shader resources and renders
    /// the volumes' effects for its camera each frame, which this stub never does.
    /// </summary>
    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            SubpixelMorphologicalAntialiasing,
            TemporalAntialiasing
        }

        public Transform volumeTrigger;
        public LayerMask volumeLayer = -1;
        public bool stopNaNPropagation = true;
        public bool finalBlitToCameraTarget = false;
        public Antialiasing antialiasingMode = Antialiasing.None;
        public TemporalAntialiasing temporalAntialiasing = new TemporalAntialiasing();
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
        public FastApproximateAntialiasing fastApproximateAntialiasing = new FastApproximateAntialiasing();
        public Fog fog = new Fog();
    }

    [Serializable]
    public sealed class TemporalAntialiasing
    {
        public float jitterSpread = 0.75f;
        public float sharpness = 0.25f;
        public float stationaryBlending = 0.95f;
        public float motionBlending = 0.85f;
    }

    [Serializable]
    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality
        {
            Low,
            Medium,
            High
        }

        public Quality quality = Quality.High;
    }

    [Serializable]
    public sealed class FastApproximateAntialiasing
    {
        public bool fastMode = false;
        public bool keepAlpha = false;
    }

    [Serializable]
    public sealed class Fog
    {
        public bool enabled = true;
        public bool excludeSkybox = true;
    }
}
