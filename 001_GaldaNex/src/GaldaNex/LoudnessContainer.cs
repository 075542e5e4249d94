/*
 * Ties a measured media source, an audio clip or a movie, to its loudness values and stores them
 * as a media element. The url is turned into a full path by IVE_Main.manager.GetFullPath when read
 * and back into a relative one by IVE_Main.RelativePath when written, so Loudness.Url holds the
 * full path in memory. The clip and movie references are runtime links: they are neither saved nor
 * compared.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// A media file of the scene whose sound is measured: an audio track clip, a movie item or a
    /// performer movie, with its loudness. Saved as a media element of the scene's Loudness
    /// element, with the path relative to the environment file.
    /// </summary>
    [Serializable]
    public class LoudnessContainer
    {
        public LoudnessType Type = LoudnessType.AUDIO;
        public AudioClip AudioClip;
        public IVE_Movie IveMovie;
        public Loudness Loudness = new Loudness();

        public LoudnessContainer()
        {
        }

        /// <summary>
        /// Reads a media element written by GetElement.
        /// </summary>
        public LoudnessContainer(XElement element)
        {
            // Type is an out argument, so a missing or unknown type sets it to the enum's zero
            // value, not to the AUDIO default.
            Enum.TryParse((string)element.Attribute("type") ?? "", true, out Type);
            Loudness.Url = IVE_Main.manager.GetFullPath((string)element.Attribute("url") ?? "");
            Loudness.IsAnalysed = SettingManager.ConvertToBool((string)element.Attribute("analysed") ?? "false");
            Loudness.IsSilent = SettingManager.ConvertToBool((string)element.Attribute("silent") ?? "false");
            Loudness.Integrated = SettingManager.ConvertToFloat((string)element.Attribute("integrated") ?? "0");
            Loudness.TruePeak = SettingManager.ConvertToFloat((string)element.Attribute("truePeak") ?? "0");
            Loudness.LRA = SettingManager.ConvertToFloat((string)element.Attribute("lra") ?? "0");
            Loudness.Threshold = SettingManager.ConvertToFloat((string)element.Attribute("threshold") ?? "0");
            Loudness.Gain = SettingManager.ConvertToFloat((string)element.Attribute("gain") ?? "0");
            // A missing volume reads as 1, matching the Loudness default; the other missing
            // numbers read as 0.
            Loudness.Volume = SettingManager.ConvertToFloat((string)element.Attribute("volume") ?? "1");
        }

        public void CopyFrom(LoudnessContainer other)
        {
            if (other == null)
            {
                return;
            }
            Type = other.Type;
            // The clip and movie are shared references; the Loudness values go into this
            // container's own Loudness object.
            AudioClip = other.AudioClip;
            IveMovie = other.IveMovie;
            Loudness.CopyFrom(other.Loudness);
        }

        public XElement GetElement()
        {
            XElement element = new XElement("media");
            element.Add(new XAttribute("type", Type.ToString()));
            element.Add(new XAttribute("url", IVE_Main.RelativePath(Loudness.Url)));
            element.Add(new XAttribute("analysed", Loudness.IsAnalysed));
            element.Add(new XAttribute("silent", Loudness.IsSilent));
            // Each number is rounded to three decimals, so an Integrated of -23.45678 is written
            // as -23.457 and reads back as that value.
            element.Add(new XAttribute("integrated", Math.Round(Loudness.Integrated, 3).ToString(CultureInfo.InvariantCulture)));
            element.Add(new XAttribute("truePeak", Math.Round(Loudness.TruePeak, 3).ToString(CultureInfo.InvariantCulture)));
            element.Add(new XAttribute("lra", Math.Round(Loudness.LRA, 3).ToString(CultureInfo.InvariantCulture)));
            element.Add(new XAttribute("threshold", Math.Round(Loudness.Threshold, 3).ToString(CultureInfo.InvariantCulture)));
            element.Add(new XAttribute("gain", Math.Round(Loudness.Gain, 3).ToString(CultureInfo.InvariantCulture)));
            element.Add(new XAttribute("volume", Math.Round(Loudness.Volume, 3).ToString(CultureInfo.InvariantCulture)));
            return element;
        }

        public override bool Equals(object obj)
        {
            LoudnessContainer other = obj as LoudnessContainer;
            // Type and Loudness decide equality, including Url and the gain and volume.
            return other != null && Type == other.Type && Loudness.Equals(other.Loudness);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
