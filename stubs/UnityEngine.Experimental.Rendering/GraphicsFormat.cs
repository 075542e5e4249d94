// Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat (the formats the code names).
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_SRGB = 8,
        R8G8B8A8_UNorm = 4,
        B8G8R8A8_SRGB = 59,
        B8G8R8A8_UNorm = 58,
        R16G16B16A16_SFloat = 48,
        R32G32B32A32_SFloat = 52,
        D16_UNorm = 90,
        D24_UNorm_S8_UInt = 92,
        D32_SFloat = 93,
        D32_SFloat_S8_UInt = 94,
    }
}
