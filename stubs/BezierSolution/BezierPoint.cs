// Stand-in for BezierSolution.BezierPoint of the "Bezier Solution" asset: a point of a spline (its own
// child object) with its two control points, kept relative to the point so they move with it.
using UnityEngine;

namespace BezierSolution
{
    public class BezierPoint : MonoBehaviour
    {
        Vector3 precedingOffset;
        Vector3 followingOffset;

        public Vector3 normal = Vector3.up;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public Vector3 precedingControlPointPosition
        {
            get => position + precedingOffset;
            set => precedingOffset = value - position;
        }

        public Vector3 followingControlPointPosition
        {
            get => position + followingOffset;
            set => followingOffset = value - position;
        }
    }
}
