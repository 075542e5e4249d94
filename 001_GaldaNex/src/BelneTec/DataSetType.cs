namespace BelneTec
{
    /// <summary>
    /// Kind of chart a data set is shown as; the names fill the chart-type dropdown of Chart Add.
    /// </summary>
    public enum DataSetType
    {
        InfoStand,
        Graph,
        Bar,
        Pie,
        Score,
        Plane,
        Slide,
        None
    }
}
