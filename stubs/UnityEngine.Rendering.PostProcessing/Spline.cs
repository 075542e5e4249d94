// Stand-in for Post Processing Stack v2's Spline: a curve with its zero value, loop flag and range,
// held as data.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public sealed class Spline
    {
        public AnimationCurve curve;
        public float zeroValue;
        public bool loop;
        public Vector2 range;

        /// <summary>For the serializer, which makes the object before it fills its fields.</summary>
        Spline() { }

        public Spline(AnimationCurve curve, float zeroValue, bool loop, Vector2 range)
        {
            this.curve = curve;
            this.zeroValue = zeroValue;
            this.loop = loop;
            this.range = range;
        }
    }
}
