// Stand-in for the SimpleJSON library: the program names the namespace SimpleJSON in a `using` line only
// (GaldaNex/OverlayFading.cs) and calls none of its types, so only the namespace is declared (a namespace
// exists in an assembly through a type it holds).
namespace SimpleJSON
{
    static class NamespaceMarker { }
}
