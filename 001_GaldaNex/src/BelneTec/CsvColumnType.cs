namespace BelneTec
{
    /// <summary>
    /// Type of a CSV column, fixed by its first non-empty cell (NONE until then); NULL marks a missing column.
    /// </summary>
    public enum CsvColumnType
    {
        NONE,
        TIME,
        FLOAT,
        STRING,
        NULL
    }
}
