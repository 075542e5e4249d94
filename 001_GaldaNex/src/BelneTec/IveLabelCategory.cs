/*
 * Holds where one category's IVE label is drawn, with a copy that duplicates all its values and an
 * equality that accepts tiny float differences.
 */
using UnityEngine;

namespace BelneTec
{
    /// <summary>
    /// Where the IVE label of one category sits: the offsets of its three points and its text,
    /// and the lengths of its two lines.
    /// </summary>
    public class IveLabelCategory
    {
        public string Header = "";
        public Vector3 Point1Offset = Vector3.zero;
        public Vector3 Point2Offset = Vector3.zero;
        public Vector3 Point3Offset = Vector3.zero;
        public Vector3 TextOffset = Vector3.zero;
        public float LineLenght2;
        public float LineLenght3;

        /// <summary>
        /// MemberwiseClone is enough here: the fields are a string, Vector3 structs and floats, so
        /// the copy shares nothing that can be changed in place.
        /// </summary>
        public IveLabelCategory DeepCopy()
        {
            return (IveLabelCategory)MemberwiseClone();
        }

        /// <summary>
        /// Offsets and lengths match within 0.0001 per component, through Utils, so offsets (1, 0,
        /// 0) and (1.00005, 0, 0) are equal; Header must match exactly, case included.
        /// </summary>
        public override bool Equals(object obj)
        {
            IveLabelCategory other = obj as IveLabelCategory;
            if (other == null) return false;

            if (Header != other.Header) return false;
            if (!Utils.Vector3Equals(Point1Offset, other.Point1Offset)) return false;
            if (!Utils.Vector3Equals(Point2Offset, other.Point2Offset)) return false;
            if (!Utils.Vector3Equals(Point3Offset, other.Point3Offset)) return false;
            if (!Utils.Vector3Equals(TextOffset, other.TextOffset)) return false;
            if (!Utils.FloatEquals(LineLenght2, other.LineLenght2)) return false;
            if (!Utils.FloatEquals(LineLenght3, other.LineLenght3)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
