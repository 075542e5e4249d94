/*
 * Parts of an overlay to fade: all of it, only the text, or only the background.
 */
namespace GaldaNex
{
    public enum OverlayFadingElements
    {
        All,
        TextOnly,
        BackgroundOnly
    }
}
