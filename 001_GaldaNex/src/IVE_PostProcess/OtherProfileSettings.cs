/*
 * Holds two string settings, one for a bloom texture and one for a chromatic aberration spectral
 * LUT, which are copied and compared field by field.
 */
namespace IVE_PostProcess
{
    public class OtherProfileSettings
    {
        public string BloomTexture = "";
        public string ChromaticAberrationSpectralLut = "";

        public void CopyFrom(OtherProfileSettings other)
        {
            BloomTexture = other.BloomTexture;
            ChromaticAberrationSpectralLut = other.ChromaticAberrationSpectralLut;
        }

        public override bool Equals(object obj)
        {
            var other = obj as OtherProfileSettings;
            if (other == null) return false;
            // Strings are compared ordinally by value, so null and an empty string count as
            // different.
            if (BloomTexture != other.BloomTexture ||
                ChromaticAberrationSpectralLut != other.ChromaticAberrationSpectralLut
                )
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
