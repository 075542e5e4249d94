namespace BelneTec
{
    /// <summary>
    /// How a chart comes in or goes out: scaling from zero or sliding in one direction.
    /// </summary>
    public enum FadeEffect
    {
        SCALE,
        SLIDE_UP,
        SLIDE_DOWN,
        SLIDE_LEFT,
        SLIDE_RIGHT
    }
}
