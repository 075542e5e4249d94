/*
 * Two spline path shapes: free or a circle.
 */
namespace GaldaNex
{
    public enum SplinePath
    {
        Free,
        Circle
    }
}
