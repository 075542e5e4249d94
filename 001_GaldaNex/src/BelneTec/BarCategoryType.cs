namespace BelneTec
{
    /// <summary>
    /// Bar shape of a bar chart.
    /// </summary>
    public enum BarCategoryType
    {
        SMOOTH,
        HARD,
        CIRCLE
    }
}
