// Stand-in for the System.Linq.Dynamic library: the program names the namespace in `using` lines only
// (BelneTec/CsvColumn.cs, RecordingManager.cs) and calls none of its types, so only the namespace is
// declared (a namespace exists in an assembly through a type it holds).
namespace System.Linq.Dynamic
{
    static class NamespaceMarker { }
}
