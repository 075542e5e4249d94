/*
 * Describes one point of a cluster: title, subtype, score, colour, font, offset and links.
 * Cluster.InitChart copies these onto the stand it builds.
 */
using System;
using TMPro;
using UnityEngine;

namespace BelneTec
{
    public class StandPoint
    {
        public string Title = "";

        public SubType SubType = new SubType();
        public float Score;
        public Color Color = Color.white;
        public Font Font = new Font();
        public Vector3 Offset = Vector3.zero;
        public Uri ImageLink = new Uri("about:blank");
        public string HyperLink = "";

        /// <summary>
        /// The title on a single line; only \n is replaced, so "A\nB" gives "A B".
        /// </summary>
        public string TitleLine => Title.Replace("\n", " ");

        public void CopyFrom(StandPoint other)
        {
            Title = other.Title;
            // SubType and Font are copied into this point's own objects, while ImageLink ends up
            // referring to the same Uri.
            SubType.CopyFrom(other.SubType);
            Font.CopyFrom(other.Font);
            Score = other.Score;
            Color = other.Color;
            Offset = other.Offset;
            ImageLink = other.ImageLink;
            HyperLink = other.HyperLink;
        }

        /// <summary>
        /// ImageLink wins whenever it is non-null, and unlike DataSet.FromLink the about:blank
        /// check also applies to HyperLink.
        /// </summary>
        public string FromLink()
        {
            string link = HyperLink;
            if (ImageLink != null)
                link = Uri.UnescapeDataString(ImageLink.OriginalString);
            if (link.Equals("about:blank"))
                link = "";
            return link;
        }

        /// <summary>
        /// HyperLink takes no part in the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            StandPoint other = obj as StandPoint;
            if (other == null) return false;

            if (!Title.Equals(other.Title)) return false;
            if (!SubType.Equals(other.SubType)) return false;
            if (!Font.Equals(other.Font)) return false;
            if (!SubType.Equals(other.SubType)) return false;
            if (!Utils.Vector3Equals(Offset, other.Offset)) return false;
            if (!Score.Equals(other.Score)) return false;
            if (!Color.Equals(other.Color)) return false;
            if (ImageLink != other.ImageLink) return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
