/*
 * The kinds of item a scene or carousel can hold.
 */
namespace GaldaNex
{
    public enum ItemType
    {
        NONE,
        BOOK,
        MOVIE,
        IMAGE,
        DATABASE,
        VIDEO,
        NDI,
        URL
    }
}
