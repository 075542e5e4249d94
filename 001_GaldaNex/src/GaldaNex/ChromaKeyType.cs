/*
 * The two kinds of chroma key a preset can be.
 */
namespace GaldaNex
{
    public enum ChromaKeyType
    {
        BASE,
        ADVANCED
    }
}
