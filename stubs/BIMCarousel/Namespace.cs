// Stand-in for the BIMCarousel.Book namespace: TimelineDialogController only names it in a using line,
// so this marker type just declares the namespace.
namespace BIMCarousel.Book
{
    internal static class BIMCarouselBookNamespace
    {
    }
}
