// Stand-in for the Kakera namespace of its third-party asset: the program only names it in a using line,
// so this marker type just declares the namespace.
namespace Kakera
{
    internal static class KakeraNamespace
    {
    }
}
