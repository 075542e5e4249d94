// Stand-in for the AwesomeCharts namespace of its third-party asset: the program only names it in a using line,
// so this marker type just declares the namespace.
namespace AwesomeCharts
{
    internal static class AwesomeChartsNamespace
    {
    }
}
