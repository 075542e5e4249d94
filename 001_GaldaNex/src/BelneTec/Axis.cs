/*
 * Holds the settings of one chart axis as public fields. CopyFrom overwrites them from another
 * axis, and Equals compares them field by field, so two axes match only when all ten settings
 * match.
 */
using ChartAndGraph;

namespace BelneTec
{
    /// <summary>
    /// Settings of one chart axis (horizontal or vertical): visibility, marks and division text.
    /// </summary>
    public class Axis
    {
        public bool Show = true;
        public int FontSize = 22;
        /// <summary>
        /// MarkLength, FractionDigits, TextDepth and TextSeperation have no initializer, so a new
        /// Axis starts them at 0.
        /// </summary>
        public float MarkLength;
        public bool WithEdges = true;
        public string TextPrefix = "";
        public string TextSuffix = "";
        public int FractionDigits;
        public float TextDepth;
        public float TextSeperation;
        public ChartDivisionAligment Alignment = ChartDivisionAligment.Standard;

        /// <summary>
        /// Overwrites every field in place, so the target keeps its identity. Strings are
        /// immutable, so sharing TextPrefix and TextSuffix does not tie the two axes together. A
        /// null other throws.
        /// </summary>
        public void CopyFrom(Axis other)
        {
            Show = other.Show;
            FontSize = other.FontSize;
            MarkLength = other.MarkLength;
            WithEdges = other.WithEdges;
            TextPrefix = other.TextPrefix;
            TextSuffix = other.TextSuffix;
            FractionDigits = other.FractionDigits;
            TextDepth = other.TextDepth;
            TextSeperation = other.TextSeperation;
            Alignment = other.Alignment;
        }

        public override bool Equals(object obj)
        {
            // The as cast makes null, or any object that is not an Axis, compare unequal.
            Axis other = obj as Axis;
            if (other == null) return false;

            if (Show != other.Show) return false;
            if (FontSize != other.FontSize) return false;
            // float.Equals, unlike ==, counts two NaN values as equal, so an axis holding NaN
            // still equals its copy.
            if (!MarkLength.Equals(other.MarkLength)) return false;
            if (WithEdges != other.WithEdges) return false;
            if (TextPrefix != other.TextPrefix) return false;
            if (TextSuffix != other.TextSuffix) return false;
            if (FractionDigits != other.FractionDigits) return false;
            if (!TextDepth.Equals(other.TextDepth)) return false;
            if (!TextSeperation.Equals(other.TextSeperation)) return false;
            if (Alignment != other.Alignment) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
