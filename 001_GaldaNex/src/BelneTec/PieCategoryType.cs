namespace BelneTec
{
    /// <summary>
    /// Slice shape of a pie chart.
    /// </summary>
    public enum PieCategoryType
    {
        SMOOTH_EDGE
    }
}
