/*
 * Spline motion is set either by a time or by a speed.
 */
namespace GaldaNex
{
    public enum SplineSpeedMode
    {
        TIME,
        SPEED
    }
}
