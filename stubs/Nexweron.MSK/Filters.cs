// Stand-in for the Nexweron MSK filters (namespace Nexweron.Core.MSK): the chroma-key, blur, mask and
// colour filter components hold the values the program sets; no image is filtered.
using UnityEngine;

namespace Nexweron.Core.MSK
{
    public class ChromaKey_Alpha_General : MonoBehaviour
    {
        public float dChroma;
        public float dChromaT;
        public float dLuma;
        public float dLumaT;
    }

    public class Blur_General : MonoBehaviour
    {
        public float blurX;
        public float blurY;
        public float blurIterations;
    }

    public class MaskAlpha_Expert : MonoBehaviour
    {
        public float alphaEdge;
        public float alphaPow;
    }

    public class FilterHSBC : MonoBehaviour
    {
        public Color baseColor = Color.white;
        public float hue;
        public float saturation;
        public float brightness;
        public float contrast;
    }
}
