/*
 * Holds the line-graph look as eight public fields. CopyFrom overwrites them from another setting,
 * and Equals compares them one by one, so two settings are equal only when every field matches.
 */
namespace BelneTec
{
    /// <summary>
    /// Look of a line graph: category shape, curves, line and point sizes and the depth between
    /// categories. Read only in CUSTOM mode; otherwise a new GraphSetting gives the defaults.
    /// </summary>
    public class GraphSetting
    {
        /// <summary>
        /// With no initializer, Mode takes the enum's first member.
        /// </summary>
        public SettingsMode Mode;
        public GraphCategoryType Type = GraphCategoryType.BOX_LINE;
        public bool IsCurve;
        public int SegmentsPerCurve = 1;
        /// <summary>
        /// LineThickness and PointSize are double while Depth is float, so they are compared with
        /// their own Equals below.
        /// </summary>
        public double LineThickness = 0.2;
        public double PointSize = 0.3;
        public float Depth = 0.5f;
        public bool StretchFill;

        /// <summary>
        /// Every field is a value type, so the copy shares nothing with other and later edits stay
        /// apart. A null other throws.
        /// </summary>
        public void CopyFrom(GraphSetting other)
        {
            Mode = other.Mode;
            Type = other.Type;
            IsCurve = other.IsCurve;
            SegmentsPerCurve = other.SegmentsPerCurve;
            LineThickness = other.LineThickness;
            PointSize = other.PointSize;
            Depth = other.Depth;
            StretchFill = other.StretchFill;
        }

        public override bool Equals(object obj)
        {
            GraphSetting other = obj as GraphSetting;
            // The as cast makes null, or any object that is not a GraphSetting, compare unequal.
            if (other == null) return false;

            if (Mode != other.Mode) return false;
            if (Type != other.Type) return false;
            if (IsCurve != other.IsCurve) return false;
            if (SegmentsPerCurve != other.SegmentsPerCurve) return false;
            // double.Equals counts two NaN values as equal, unlike ==.
            if (!LineThickness.Equals(other.LineThickness)) return false;
            if (!PointSize.Equals(other.PointSize)) return false;
            if (!Depth.Equals(other.Depth)) return false;
            if (StretchFill != other.StretchFill) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
