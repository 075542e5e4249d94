// Stand-in for the unitycodercom_FAIcons namespace of its third-party asset: the program only names it in a using line,
// so this marker type just declares the namespace.
namespace unitycodercom_FAIcons
{
    internal static class unitycodercom_FAIconsNamespace
    {
    }
}
