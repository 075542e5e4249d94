using ChartAndGraph;

namespace BelneTec
{
    /// <summary>
    /// Look of a bar chart: bar shape, height and the sizes and gaps of bars, groups and axis, each
    /// as breadth and depth. Read only in CUSTOM mode; otherwise a new BarSetting gives the defaults.
    /// </summary>
    public class BarSetting
    {
        public SettingsMode Mode;
        public BarCategoryType Type = BarCategoryType.SMOOTH;
        public float Height = 1f;
        public ChartOrientedSize BarSize = new ChartOrientedSize(1f, 1f);
        public ChartOrientedSize AxisSeperation = new ChartOrientedSize(0f, 0f);
        public ChartOrientedSize BarSeperation = new ChartOrientedSize(1.5f, 0f);
        public ChartOrientedSize GroupSeperation = new ChartOrientedSize(0f, 1.5f);
        public bool ShowGroupLabels = true;
        public bool ShowCategoryLabels = true;

        /// <summary>
        /// The sizes are copied by value, so editing one setting never moves the other's bars.
        /// </summary>
        public void CopyFrom(BarSetting other)
        {
            Mode = other.Mode;
            Type = other.Type;
            Height = other.Height;
            BarSize = new ChartOrientedSize(other.BarSize.Breadth, other.BarSize.Depth);
            AxisSeperation = new ChartOrientedSize(other.AxisSeperation.Breadth, other.AxisSeperation.Depth);
            BarSeperation = new ChartOrientedSize(other.BarSeperation.Breadth, other.BarSeperation.Depth);
            GroupSeperation = new ChartOrientedSize(other.GroupSeperation.Breadth, other.GroupSeperation.Depth);
            ShowGroupLabels = other.ShowGroupLabels;
            ShowCategoryLabels = other.ShowCategoryLabels;
        }

        private static bool SizeEquals(ChartOrientedSize a, ChartOrientedSize b)
        {
            return a.Breadth.Equals(b.Breadth) && a.Depth.Equals(b.Depth);
        }

        public override bool Equals(object obj)
        {
            BarSetting other = obj as BarSetting;
            if (other == null) return false;

            if (Mode != other.Mode) return false;
            if (Type != other.Type) return false;
            if (!Height.Equals(other.Height)) return false;
            if (!SizeEquals(BarSize, other.BarSize)) return false;
            if (!SizeEquals(AxisSeperation, other.AxisSeperation)) return false;
            if (!SizeEquals(BarSeperation, other.BarSeperation)) return false;
            if (!SizeEquals(GroupSeperation, other.GroupSeperation)) return false;
            if (ShowGroupLabels != other.ShowGroupLabels) return false;
            if (ShowCategoryLabels != other.ShowCategoryLabels) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
