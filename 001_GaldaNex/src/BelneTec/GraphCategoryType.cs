namespace BelneTec
{
    /// <summary>
    /// Line or dot shape of a graph category; NULL draws nothing.
    /// </summary>
    public enum GraphCategoryType
    {
        NULL,
        FLAT_LINE,
        BOX_LINE,
        CYLINDER_LINE,
        FILL,
        ROUNDED_DOT,
        BOXED_DOT
    }
}
