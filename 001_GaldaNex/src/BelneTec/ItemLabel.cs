using ChartAndGraph;

namespace BelneTec
{
    /// <summary>
    /// The value labels the chart draws on its items (bars, slices, graph points). Outside CUSTOM
    /// mode the chart uses a new ItemLabel of its type, so the defaults depend on the type.
    /// </summary>
    public class ItemLabel
    {
        public bool Show = true;
        public SettingsMode Mode;
        public Font Font = new Font(14);
        public ChartLabelAlignment Alignment = ChartLabelAlignment.Base;
        public float Seperation;
        public float Breadth;
        public float Depth;
        public string Prefix = "";
        public string Suffix = "";
        public string Format = "";

        public ItemLabel() { }

        /// <summary>
        /// Bar labels stand above the bar, pie labels outside the slice, graph labels over the
        /// point.
        /// </summary>
        public ItemLabel(DataSetType type)
        {
            switch (type)
            {
                case DataSetType.Bar:
                    Seperation = 0.5f;
                    break;
                case DataSetType.Pie:
                    Seperation = 1f;
                    Suffix = "%";
                    break;
                case DataSetType.Graph:
                    Alignment = ChartLabelAlignment.Top;
                    Seperation = 0.3f;
                    break;
            }
        }

        public void CopyFrom(ItemLabel other)
        {
            Show = other.Show;
            Mode = other.Mode;
            Font.CopyFrom(other.Font);
            Alignment = other.Alignment;
            Seperation = other.Seperation;
            Breadth = other.Breadth;
            Depth = other.Depth;
            Prefix = other.Prefix;
            Suffix = other.Suffix;
            Format = other.Format;
        }

        public override bool Equals(object obj)
        {
            ItemLabel other = obj as ItemLabel;
            if (other == null) return false;

            if (Show != other.Show) return false;
            if (Mode != other.Mode) return false;
            if (!Font.Equals(other.Font)) return false;
            if (Alignment != other.Alignment) return false;
            if (!Seperation.Equals(other.Seperation)) return false;
            if (!Breadth.Equals(other.Breadth)) return false;
            if (!Depth.Equals(other.Depth)) return false;
            if (Prefix != other.Prefix) return false;
            if (Suffix != other.Suffix) return false;
            if (Format != other.Format) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
