/*
 * Holds the IVE label settings of a chart as public fields. CopyFrom makes this label a copy of
 * another, cloning the ShowElement array so the two do not share it. Equals compares every field,
 * and ShowElement element by element, so labels match only when all parts and text settings agree.
 */
namespace BelneTec
{
    /// <summary>
    /// The IVE labels of a chart: a text joined to its value by three points and two lines.
    /// ShowElement turns each part on: points 1, 2 and 3, then lines 1 and 2. The text is Prefix,
    /// value, Interfix, percentage, date and Suffix, as AddValue, AddPercentage and AddDate say.
    /// </summary>
    public class IveLabel
    {
        public bool Show;
        public SettingsMode Mode;
        /// <summary>
        /// Each new label gets its own five-entry array with every part switched on.
        /// </summary>
        public bool[] ShowElement = new bool[] { true, true, true, true, true };
        public bool AddValue = true;
        public bool AddPercentage;
        public bool AddDate;
        public bool WrapLabel;
        public string Prefix = "";
        public string Interfix = " ";
        public string Suffix = "";
        /// <summary>
        /// The standard numeric format N0 prints group separators and no decimals, so 1234.5
        /// becomes 1,235 in an English culture.
        /// </summary>
        public string ValueFormat = "N0";
        /// <summary>
        /// In this custom date format, "/" is replaced by the current culture's date separator.
        /// </summary>
        public string DateFormat = "dd/MM/yyyy";
        public float PointSize = 0.1f;
        public float LineThickness = 0.02f;

        public void CopyFrom(IveLabel other)
        {
            Show = other.Show;
            Mode = other.Mode;
            // Clone gives this label its own array. A plain assignment would share it, and
            // switching a part on one label would switch it on the other too.
            ShowElement = (bool[])other.ShowElement.Clone();
            AddValue = other.AddValue;
            AddPercentage = other.AddPercentage;
            AddDate = other.AddDate;
            WrapLabel = other.WrapLabel;
            Prefix = other.Prefix;
            Interfix = other.Interfix;
            Suffix = other.Suffix;
            ValueFormat = other.ValueFormat;
            DateFormat = other.DateFormat;
            PointSize = other.PointSize;
            LineThickness = other.LineThickness;
        }

        public override bool Equals(object obj)
        {
            IveLabel other = obj as IveLabel;
            if (other == null) return false;

            if (Show != other.Show) return false;
            if (Mode != other.Mode) return false;
            // Checking the lengths first keeps the loop below from indexing past the end of the
            // other array. Arrays of different lengths never match.
            if (ShowElement.Length != other.ShowElement.Length) return false;
            for (int i = 0; i < ShowElement.Length; i++)
                if (ShowElement[i] != other.ShowElement[i]) return false;
            if (AddValue != other.AddValue) return false;
            if (AddPercentage != other.AddPercentage) return false;
            if (AddDate != other.AddDate) return false;
            if (WrapLabel != other.WrapLabel) return false;
            if (Prefix != other.Prefix) return false;
            if (Interfix != other.Interfix) return false;
            if (Suffix != other.Suffix) return false;
            if (ValueFormat != other.ValueFormat) return false;
            if (DateFormat != other.DateFormat) return false;
            // float.Equals counts two NaN values as equal, so a label holding NaN still equals its
            // copy.
            if (!PointSize.Equals(other.PointSize)) return false;
            if (!LineThickness.Equals(other.LineThickness)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
