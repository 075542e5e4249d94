// Stand-in for BezierSolution.BezierSpline of the "Bezier Solution" asset: a cubic bezier spline through
// its points (child objects), open or looped. t in [0, 1] runs over the whole spline, each segment an
// equal share. Control points are set by autoConstructMode; length and moves along it are measured.
using System.Collections.Generic;
using UnityEngine;

namespace BezierSolution
{
    public class BezierSpline : MonoBehaviour
    {
        const int LengthSteps = 50;

        List<BezierPoint> points = new List<BezierPoint>();
        Vector3[] built;
        bool builtLoop;
        SplineAutoConstructMode builtMode;
        float builtLength;

        public bool loop;
        public SplineAutoConstructMode autoConstructMode = SplineAutoConstructMode.None;
        public bool autoCalculateNormals;

        public int Count => points.Count;

        public BezierPoint this[int index] => points[index];

        public float length
        {
            get
            {
                Sync();
                return builtLength;
            }
        }

        int Segments => points.Count < 2 ? 0 : (loop ? points.Count : points.Count - 1);

        /// <summary>Replaces the points by pointCount new ones (child objects "Point0", "Point1", ...).</summary>
        public void Initialize(int pointCount)
        {
            foreach (BezierPoint point in points)
            {
                if (point != null)
                    DestroyImmediate(point.gameObject);
            }
            points.Clear();
            for (int i = 0; i < pointCount; i++)
            {
                var go = new GameObject("Point" + i);
                go.transform.SetParent(transform, false);
                points.Add(go.AddComponent<BezierPoint>());
            }
            built = null;
        }

        /// <summary>Sets the control points again (by autoConstructMode) and measures the length.</summary>
        public void Refresh()
        {
            built = null;
            Sync();
        }

        public Vector3 GetPoint(float normalizedT)
        {
            Sync();
            if (points.Count == 0)
                return transform.position;
            if (points.Count == 1)
                return points[0].position;
            Segment(normalizedT, out BezierPoint a, out BezierPoint b, out float u);
            float v = 1 - u;
            return v * v * v * a.position + 3 * v * v * u * a.followingControlPointPosition
                + 3 * v * u * u * b.precedingControlPointPosition + u * u * u * b.position;
        }

        /// <summary>dP/dt at normalizedT (t over the whole spline).</summary>
        public Vector3 GetTangent(float normalizedT)
        {
            Sync();
            if (points.Count < 2)
                return Vector3.forward;
            Segment(normalizedT, out BezierPoint a, out BezierPoint b, out float u);
            float v = 1 - u;
            Vector3 d = 3 * v * v * (a.followingControlPointPosition - a.position)
                + 6 * v * u * (b.precedingControlPointPosition - a.followingControlPointPosition)
                + 3 * u * u * (b.position - b.precedingControlPointPosition);
            return d * Segments;
        }

        public Vector3 GetNormal(float normalizedT)
        {
            if (autoCalculateNormals || points.Count < 2)
                return Vector3.up;
            Segment(normalizedT, out BezierPoint a, out BezierPoint b, out float u);
            return Vector3.Lerp(a.normal, b.normal, u).normalized;
        }

        public Quaternion GetRotation(float normalizedT)
        {
            Vector3 tangent = GetTangent(normalizedT);
            if (tangent == Vector3.zero)
                return transform.rotation;
            return Quaternion.LookRotation(tangent, GetNormal(normalizedT));
        }

        /// <summary>
        /// Moves normalizedT by deltaMovement world units along the spline (in accuracy steps) and
        /// returns the point there; a looped spline wraps t, an open one stops at its ends.
        /// </summary>
        public Vector3 MoveAlongSpline(ref float normalizedT, float deltaMovement, int accuracy = 3)
        {
            int steps = Mathf.Max(1, accuracy);
            for (int i = 0; i < steps; i++)
            {
                float speed = GetTangent(normalizedT).magnitude;
                if (speed <= 0)
                    break;
                normalizedT += deltaMovement / steps / speed;
                if (loop)
                    normalizedT -= Mathf.Floor(normalizedT);
                else
                    normalizedT = Mathf.Clamp01(normalizedT);
            }
            return GetPoint(normalizedT);
        }

        void Segment(float t, out BezierPoint a, out BezierPoint b, out float u)
        {
            int segments = Segments;
            if (loop)
                t -= Mathf.Floor(t);
            else
                t = Mathf.Clamp01(t);
            float x = t * segments;
            int index = Mathf.Min((int)x, segments - 1);
            u = x - index;
            a = points[index];
            b = points[(index + 1) % points.Count];
        }

        /// <summary>Redoes the control points and the length when points, loop or mode changed since the last time.</summary>
        void Sync()
        {
            if (built != null && builtLoop == loop && builtMode == autoConstructMode && built.Length == points.Count)
            {
                bool same = true;
                for (int i = 0; i < points.Count && same; i++)
                    same = built[i] == points[i].position;
                if (same)
                    return;
            }
            built = new Vector3[points.Count];
            for (int i = 0; i < points.Count; i++)
                built[i] = points[i].position;
            builtLoop = loop;
            builtMode = autoConstructMode;
            if (autoConstructMode != SplineAutoConstructMode.None)
                AutoConstruct();
            builtLength = 0;
            if (points.Count < 2)
                return;
            Vector3 previous = GetPoint(0);
            for (int i = 1; i <= LengthSteps * Segments; i++)
            {
                Vector3 next = GetPoint((float)i / (LengthSteps * Segments));
                builtLength += Vector3.Distance(previous, next);
                previous = next;
            }
        }

        /// <summary>Linear: control points on the point. Smooth: Catmull-Rom tangents (a third at open ends).</summary>
        void AutoConstruct()
        {
            int n = points.Count;
            for (int i = 0; i < n; i++)
            {
                BezierPoint p = points[i];
                if (autoConstructMode == SplineAutoConstructMode.Linear || n < 2)
                {
                    p.precedingControlPointPosition = p.followingControlPointPosition = p.position;
                    continue;
                }
                bool first = i == 0 && !loop;
                bool last = i == n - 1 && !loop;
                Vector3 prev = first ? p.position : points[(i - 1 + n) % n].position;
                Vector3 next = last ? p.position : points[(i + 1) % n].position;
                float scale = first || last ? 1f / 3f : (autoConstructMode == SplineAutoConstructMode.Smooth2 ? 1f / 4f : 1f / 6f);
                Vector3 tangent = (next - prev) * scale;
                p.followingControlPointPosition = p.position + tangent;
                p.precedingControlPointPosition = p.position - tangent;
            }
        }
    }
}
