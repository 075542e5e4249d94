using System;

namespace GaldaNex
{
    /// <summary>
    /// Loudness analysis of a media file (ffmpeg loudnorm) and the gain and volume chosen for it.
    /// Url is the full path of the file.
    /// </summary>
    [Serializable]
    public class Loudness
    {
        public string Url = "";
        public bool IsAnalysed;
        public bool IsSilent;
        public float Integrated;
        public float TruePeak;
        public float LRA;
        public float Threshold;
        public float Gain;
        public float Volume = 1f;

        /// <summary>
        /// Copies the analysis; gain and volume are copied too.
        /// </summary>
        public void CopyFrom(Loudness other)
        {
            if (other == null)
            {
                return;
            }
            Url = other.Url;
            IsAnalysed = other.IsAnalysed;
            IsSilent = other.IsSilent;
            Integrated = other.Integrated;
            TruePeak = other.TruePeak;
            LRA = other.LRA;
            Threshold = other.Threshold;
            Gain = other.Gain;
            Volume = other.Volume;
        }

        public override bool Equals(object obj)
        {
            Loudness other = obj as Loudness;
            if (other == null)
            {
                return false;
            }
            return Url == other.Url && IsAnalysed == other.IsAnalysed && IsSilent == other.IsSilent &&
                Integrated == other.Integrated && TruePeak == other.TruePeak && LRA == other.LRA &&
                Threshold == other.Threshold && Gain == other.Gain && Volume == other.Volume;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
