/*
 * Holds a pie chart's look, copies all eight fields from another setting, and compares two
 * settings field by field with exact float equality.
 */
namespace BelneTec
{
    /// <summary>
    /// Look of a pie chart: slice shape, start angle, radii, extrusion and depths. Read only in
    /// CUSTOM mode; otherwise a new PieSetting gives the defaults.
    /// </summary>
    public class PieSetting
    {
        /// <summary>
        /// Starts at DEFAULT, the enum's first member.
        /// </summary>
        public SettingsMode Mode;
        /// <summary>
        /// PieCategoryType has SMOOTH_EDGE as its only member, so the Type check in Equals cannot
        /// fail while the enum keeps that one member.
        /// </summary>
        public PieCategoryType Type = PieCategoryType.SMOOTH_EDGE;
        public float StartAngle;
        public float Radius = 1f;
        public float TorusRadius;
        public float Extrusion;
        public float InnerDepth = 0.1f;
        public float OuterDepth = 0.1f;

        /// <summary>
        /// A null other throws NullReferenceException.
        /// </summary>
        public void CopyFrom(PieSetting other)
        {
            Mode = other.Mode;
            Type = other.Type;
            StartAngle = other.StartAngle;
            Radius = other.Radius;
            TorusRadius = other.TorusRadius;
            Extrusion = other.Extrusion;
            InnerDepth = other.InnerDepth;
            OuterDepth = other.OuterDepth;
        }

        public override bool Equals(object obj)
        {
            PieSetting other = obj as PieSetting;
            if (other == null) return false;

            if (Mode != other.Mode) return false;
            if (Type != other.Type) return false;
            // float.Equals has no tolerance, so Radius 1 and 1.00001 make two settings unequal,
            // unlike the 0.0001 margin of Utils.FloatEquals.
            if (!StartAngle.Equals(other.StartAngle)) return false;
            if (!Radius.Equals(other.Radius)) return false;
            if (!TorusRadius.Equals(other.TorusRadius)) return false;
            if (!Extrusion.Equals(other.Extrusion)) return false;
            if (!InnerDepth.Equals(other.InnerDepth)) return false;
            if (!OuterDepth.Equals(other.OuterDepth)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
