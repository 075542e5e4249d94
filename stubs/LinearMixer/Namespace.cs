// Stand-in for the LinearMixer namespace of its third-party asset: the program only names it in a using line,
// so this marker type just declares the namespace.
namespace LinearMixer
{
    internal static class LinearMixerNamespace
    {
    }
}
