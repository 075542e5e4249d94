/*
 * Two kinds of parent: a 3D object or a carousel.
 */
namespace GaldaNex
{
    public enum ParentType
    {
        OBJECT3D,
        CAROUSEL
    }
}
