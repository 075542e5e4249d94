// Stand-in for BezierSolution.SplineAutoConstructMode of the "Bezier Solution" asset: how a spline sets
// its control points by itself (None: they stay as set).
namespace BezierSolution
{
    public enum SplineAutoConstructMode
    {
        None,
        Linear,
        Smooth1,
        Smooth2
    }
}
