/*
 * Lists the view kinds; NONE, being zero, is the enum's default.
 */
namespace GaldaNex
{
    public enum ViewType
    {
        NONE,
        VIEW,
        CAROUSEL
    }
}
