/*
 * Four look-at choices: none, a fixed point, the spline, or an object.
 */
namespace GaldaNex
{
    public enum SplineLookAtMode
    {
        None,
        FixedPoint,
        Spline,
        Object
    }
}
