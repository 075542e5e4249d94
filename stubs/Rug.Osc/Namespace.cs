// Stand-in for the Rug.Osc namespace of its third-party asset: the program only names it in a using line,
// so this marker type just declares the namespace.
namespace Rug.Osc
{
    internal static class RugOscNamespace
    {
    }
}
