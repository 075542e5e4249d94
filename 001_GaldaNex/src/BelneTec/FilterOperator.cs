namespace BelneTec
{
    /// <summary>
    /// Test of a column's filter value against each row; NONE keeps every row, BETWEEN takes two values.
    /// </summary>
    public enum FilterOperator
    {
        NONE,
        EQUAL,
        NOT_EQUAL,
        GREATER,
        GREATER_EQUAL,
        LESS,
        LESS_EQUAL,
        BETWEEN,
        BETWEEN__EQUAL
    }
}
