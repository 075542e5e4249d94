/*
 * Five spline run modes: once, loop, ping-pong, forward, and many.
 */
namespace GaldaNex
{
    public enum SplineMode
    {
        ONCE,
        LOOP,
        PINGPONG,
        FORWARD,
        MANY
    }
}
