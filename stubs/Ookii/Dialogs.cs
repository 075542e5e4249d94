// Stand-in for the Ookii.Dialogs library: the program names the namespace Ookii.Dialogs in `using` lines
// only (FFmpegCodec.cs, FitoutCarouselEditAction.cs) and calls none of its types, so only the namespace is
// declared (a namespace exists in an assembly through a type it holds).
namespace Ookii.Dialogs
{
    static class NamespaceMarker { }
}
