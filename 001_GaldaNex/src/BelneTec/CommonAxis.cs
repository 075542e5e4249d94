/*
 * Holds the axis settings shared by both axes. CopyFrom overwrites them from another instance, and
 * Equals compares all four field by field.
 */
using UnityEngine;

namespace BelneTec
{
    /// <summary>
    /// Axis settings shared by both axes: text, shadow and line colours and the mark thickness.
    /// </summary>
    public class CommonAxis
    {
        public Color TextColor = Color.white;
        /// <summary>
        /// Black at half alpha by default, so the shadow darkens the text without hiding what lies
        /// behind it.
        /// </summary>
        public Color ShadowColor = new Color(0, 0, 0, .5f);
        public Color LineColor = Color.white;
        public float MarkThickness = .05f;

        public void CopyFrom(CommonAxis other)
        {
            // Color is a struct, so each assignment copies the value and later edits to other do
            // not reach this instance.
            TextColor = other.TextColor;
            ShadowColor = other.ShadowColor;
            LineColor = other.LineColor;
            MarkThickness = other.MarkThickness;
        }

        public override bool Equals(object obj)
        {
            CommonAxis other = obj as CommonAxis;
            if (other == null) return false;

            // Color.Equals compares the four components exactly.
            if (!TextColor.Equals(other.TextColor)) return false;
            if (!ShadowColor.Equals(other.ShadowColor)) return false;
            if (!LineColor.Equals(other.LineColor)) return false;
            if (!MarkThickness.Equals(other.MarkThickness)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
