// Stand-in for UnityEngine.Rendering's enums and SphericalHarmonicsL2 (coefficients kept as data).
using System;

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }

    public enum DefaultReflectionMode { Skybox, Custom }

    public enum ReflectionProbeMode { Baked, Realtime, Custom }

    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }

    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce, IndividualFaces, NoTimeSlicing }

    public enum ShaderPropertyType { Color, Vector, Float, Range, Texture, Int }

    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }

    [Serializable]
    public struct SphericalHarmonicsL2 : IEquatable<SphericalHarmonicsL2>
    {
        /// <summary>
        /// Copies made after this array exists share it, so a coefficient set on one shows in all;
        /// Unity copies all 27 values.
        /// </summary>
        float[] c;

        float[] C => c ??= new float[27];

        public float this[int rgb, int coefficient]
        {
            get => C[rgb * 9 + coefficient];
            set => C[rgb * 9 + coefficient] = value;
        }

        public bool Equals(SphericalHarmonicsL2 o)
        {
            for (int i = 0; i < 27; i++) if (C[i] != o.C[i]) return false;
            return true;
        }

        public override bool Equals(object o) => o is SphericalHarmonicsL2 s && Equals(s);
        public override int GetHashCode() => C[0].GetHashCode();
    }
}
