/*
 * Base record for a chart data set: name, title, placement, scale, scene object and links.
 * CopyFrom copies every field, the GameObject reference included, and FromLink turns the data link
 * into a plain string.
 */
using System;
using TMPro;
using UnityEngine;

namespace BelneTec
{
    public class DataSet
    {
        public DataSetType Type;
        public string Name = "";
        public string Title = "";

        public Vector3 Position = Vector3.zero;
        public Vector3 Rotation = Vector3.zero;
        public float Scale = 1;

        public GameObject Go { get; protected set; }
        /// <summary>
        /// about:blank stands for no link, and FromLink maps it to an empty string.
        /// </summary>
        public Uri DataLink = new Uri("about:blank");

        public string HyperLink = "";

        public int RowStep = 1;

        public DataSet() { }
        public DataSet(string name)
        {
            // Each line-break character in the name becomes a space.
            Name = name.Replace(Environment.NewLine, " ").Replace('\r', ' ').Replace('\n', ' ');
        }

        public void CopyFrom(DataSet other)
        {
            Go = other.Go;
            Name = other.Name;
            Title = other.Title;
            Type = other.Type;
            Position = other.Position;
            Scale = other.Scale;
            Rotation = other.Rotation;
            DataLink = other.DataLink;
            HyperLink = other.HyperLink;
            RowStep = other.RowStep;
        }

        /// <summary>
        /// Prefers the unescaped DataLink, so HyperLink is returned only when DataLink is null;
        /// percent escapes such as %20 are decoded to spaces.
        /// </summary>
        public string FromLink()
        {
            string link = HyperLink;
            if (DataLink != null)
            {
                link = Uri.UnescapeDataString(DataLink.OriginalString);
                if (link.Equals("about:blank"))
                    link = "";
            }

            return link;
        }

        /// <summary>
        /// Succeeds only for a StandDataSet argument. Links are compared with the Uri inequality
        /// operator, and HyperLink takes no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            StandDataSet other = obj as StandDataSet;
            if (other == null) return false;

            if (!Name.Equals(other.Name)) return false;
            if (!Title.Equals(other.Title)) return false;
            if (!Type.Equals(other.Type)) return false;
            if (RowStep != other.RowStep) return false;
            if (!Utils.Vector3Equals(Position, other.Position)) return false;
            if (!Scale.Equals(other.Scale)) return false;
            if (!Utils.Vector3EqualsRotation(Rotation, other.Rotation)) return false;
            if (DataLink != other.DataLink) return false;

            return true;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
