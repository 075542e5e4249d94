// Stand-in for the Crosstales namespace of its third-party asset: the program only names it in a using line,
// so this marker type just declares the namespace.
namespace Crosstales
{
    internal static class CrosstalesNamespace
    {
    }
}
