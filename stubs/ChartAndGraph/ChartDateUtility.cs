// Stand-in for ChartAndGraph.ChartDateUtility of the "Graph and Chart" asset: dates as chart values
// (seconds since 1970-01-01) and back.
using System;

namespace ChartAndGraph
{
    public static class ChartDateUtility
    {
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);

        public static double DateToValue(DateTime date)
        {
            return (DateTime.SpecifyKind(date, DateTimeKind.Unspecified) - Epoch).TotalSeconds;
        }
    }
}
