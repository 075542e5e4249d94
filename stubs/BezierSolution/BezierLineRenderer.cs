// Stand-in for BezierSolution.BezierLineRenderer of the "Bezier Solution" asset: holds the spline it
// would draw (nothing is drawn).
using UnityEngine;

namespace BezierSolution
{
    public class BezierLineRenderer : MonoBehaviour
    {
        public BezierSpline spline { get; set; }
    }
}
