/*
 * Identifies a subtype by cluster and point name plus their indices, where -1 means unset.
 */
namespace BelneTec
{
    public class SubType
    {
        public string cluster = ""; //cluster name
        public string point = ""; //point name
        public int clusterIndex = -1;
        public int pointIndex = -1;

        public SubType() { }
        public SubType(string c, string p) : this(c, p, -1, -1) { }
        public SubType(int ci, int pi) : this("", "", ci, pi) { }

        public SubType(string c, string p, int ci, int pi)
        {
            cluster = c;
            point = p;
            clusterIndex = ci;
            pointIndex = pi;
        }

        public void CopyFrom(SubType other)
        {
            cluster = other.cluster;
            point = other.point;
            clusterIndex = other.clusterIndex;
            pointIndex = other.pointIndex;
        }

        /// <summary>
        /// True only when both indices are set; the names play no part.
        /// </summary>
        public bool Is()
        {
            return clusterIndex >= 0 && pointIndex >= 0;
        }

        /// <summary>
        /// Equality uses the two indices only, so SubType("a", "b", 0, 1) equals SubType("x", "y",
        /// 0, 1).
        /// </summary>
        public override bool Equals(object obj)
        {
            SubType other = obj as SubType;
            if (other == null) return false;

            if (clusterIndex != other.clusterIndex) return false;
            if (pointIndex != other.pointIndex) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
