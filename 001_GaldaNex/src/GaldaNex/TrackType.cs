/*
 * Sixteen kinds of track, numbered from zero, from Object through View.
 */
namespace GaldaNex
{
    public enum TrackType
    {
        Object,
        Camera,
        Movie,
        Image,
        Audio,
        Carousel,
        CustomFX,
        Slide,
        Book,
        Performer,
        Chart,
        Overlay,
        Animation,
        Spline,
        Scene,
        View
    }
}
