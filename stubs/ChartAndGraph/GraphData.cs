// Stand-in for ChartAndGraph.GraphData of the "Graph and Chart" asset: categories of points (plain or
// as a bezier curve), with their prefabs, materials, sizes and depth, and the view range of the graph.
using System;
using System.Collections.Generic;
using System.Linq;
using ChartAndGraph.DataSource;
using UnityEngine;

namespace ChartAndGraph
{
    public class GraphData : ChartDataSourceBase<GraphData.CategoryData>
    {
        public class CategoryData
        {
            public string Name;
            /// <summary>The points; for a curve: anchor, control, control, anchor, ...</summary>
            public List<DoubleVector2> Data = new List<DoubleVector2>();
            public bool IsBezierCurve;
            public int SegmentsPerCurve = 5;
            public bool Enabled = true;
            public PathGenerator LinePrefab;
            public FillPathGenerator FillPrefab;
            public GameObject DotPrefab;
            public Material LineMaterial;
            public Material FillMaterial;
            public Material PointMaterial;
            public double LineThickness = 1;
            public double PointSize = 1;
            public double Depth;
            public MaterialTiling LineTiling;
            public bool StretchFill;

            public CategoryData Clone()
            {
                var copy = (CategoryData)MemberwiseClone();
                copy.Data = new List<DoubleVector2>(Data);
                return copy;
            }

            /// <summary>The points the graph passes through (the anchors of a curve).</summary>
            public IEnumerable<DoubleVector2> Points => IsBezierCurve ? Data.Where((p, i) => i % 3 == 0) : Data;
        }

        public bool AutomaticHorizontalView = true;
        public bool AutomaticVerticallView = true;
        public double HorizontalViewOrigin;
        public double HorizontalViewSize = 100;
        public double VerticalViewOrigin;
        public double VerticalViewSize = 100;

        public void Clear()
        {
            ClearCategories();
        }

        public void AddCategory3DGraph(string category, PathGenerator linePrefab, Material lineMaterial, double lineThickness,
            MaterialTiling lineTiling, FillPathGenerator fillPrefab, Material innerFill, bool strechFill, GameObject pointPrefab,
            Material pointMaterial, double pointSize, double depth, bool isCurve, int segmentsPerCurve)
        {
            Add(category, new CategoryData
            {
                Name = category,
                LinePrefab = linePrefab,
                LineMaterial = lineMaterial,
                LineThickness = lineThickness,
                LineTiling = lineTiling,
                FillPrefab = fillPrefab,
                FillMaterial = innerFill,
                StretchFill = strechFill,
                DotPrefab = pointPrefab,
                PointMaterial = pointMaterial,
                PointSize = pointSize,
                Depth = depth,
                IsBezierCurve = isCurve,
                SegmentsPerCurve = segmentsPerCurve
            });
        }

        public void Set3DCategoryPrefabs(string category, PathGenerator linePrefab, FillPathGenerator fillPrefab, GameObject dotPrefab)
        {
            var data = Category(category);
            data.LinePrefab = linePrefab;
            data.FillPrefab = fillPrefab;
            data.DotPrefab = dotPrefab;
            RaiseDataChanged();
        }

        public void Set3DCategoryDepth(string category, double depth)
        {
            Category(category).Depth = depth;
            RaiseDataChanged();
        }

        public void SetCategoryEnabled(string category, bool enabled)
        {
            Category(category).Enabled = enabled;
            RaiseDataChanged();
        }

        public bool isCategoryEnabled(string category)
        {
            return Category(category).Enabled;
        }

        public object StoreCategory(string category)
        {
            return Category(category).Clone();
        }

        public void RestoreCategory(string category, object data)
        {
            var copy = ((CategoryData)data).Clone();
            copy.Name = category;
            Replace(category, copy);
        }

        public void ClearCategory(string category)
        {
            var data = Category(category);
            data.Data.Clear();
            data.IsBezierCurve = false;
            RaiseDataChanged();
        }

        public void AddPointToCategory(string category, double x, double y)
        {
            Category(category).Data.Add(new DoubleVector2(x, y));
            RaiseDataChanged();
        }

        public void ClearAndMakeBezierCurve(string category)
        {
            ClearCategory(category);
            Category(category).IsBezierCurve = true;
        }

        public void SetCurveInitialPoint(string category, double x, double y)
        {
            var data = Category(category);
            data.Data.Clear();
            data.Data.Add(new DoubleVector2(x, y));
            RaiseDataChanged();
        }

        public void SetCurveInitialPoint(string category, double x, DateTime y)
        {
            SetCurveInitialPoint(category, x, ChartDateUtility.DateToValue(y));
        }

        /// <summary>Adds a straight segment to the curve: its control points lie at a third and two thirds.</summary>
        public void AddLinearCurveToCategory(string category, DoubleVector2 point)
        {
            var data = Category(category).Data;
            if (data.Count == 0)
                throw new InvalidOperationException("The curve of " + category + " has no initial point");
            DoubleVector2 last = data[data.Count - 1];
            data.Add(Lerp(last, point, 1.0 / 3));
            data.Add(Lerp(last, point, 2.0 / 3));
            data.Add(point);
            RaiseDataChanged();
        }

        /// <summary>Sets the control points so the curve passes smoothly through its anchors (Catmull-Rom tangents).</summary>
        public void MakeCurveCategorySmooth(string category)
        {
            var data = Category(category).Data;
            int anchors = (data.Count + 2) / 3;
            if (anchors < 2)
                return;
            for (int k = 0; k < anchors; k++)
            {
                DoubleVector2 prev = data[Math.Max(0, k - 1) * 3];
                DoubleVector2 next = data[Math.Min(anchors - 1, k + 1) * 3];
                DoubleVector2 p = data[k * 3];
                double scale = (k == 0 || k == anchors - 1) ? 1.0 / 3 : 1.0 / 6;
                var tangent = new DoubleVector2((next.x - prev.x) * scale, (next.y - prev.y) * scale);
                if (k > 0)
                    data[k * 3 - 1] = new DoubleVector2(p.x - tangent.x, p.y - tangent.y);
                if (k < anchors - 1)
                    data[k * 3 + 1] = new DoubleVector2(p.x + tangent.x, p.y + tangent.y);
            }
            RaiseDataChanged();
        }

        public int GetPointCount(string category)
        {
            return Category(category).Points.Count();
        }

        /// <summary>The shown range: the one set, or the span of the enabled categories' points when automatic.</summary>
        public void GetView(out double xOrigin, out double xSize, out double yOrigin, out double ySize)
        {
            var points = CategoryNames.Select(Category).Where(c => c.Enabled).SelectMany(c => c.Data).ToList();
            xOrigin = HorizontalViewOrigin;
            xSize = HorizontalViewSize;
            yOrigin = VerticalViewOrigin;
            ySize = VerticalViewSize;
            if (points.Count == 0)
                return;
            if (AutomaticHorizontalView)
            {
                xOrigin = points.Min(p => p.x);
                xSize = points.Max(p => p.x) - xOrigin;
            }
            if (AutomaticVerticallView)
            {
                yOrigin = points.Min(p => p.y);
                ySize = points.Max(p => p.y) - yOrigin;
            }
        }

        static DoubleVector2 Lerp(DoubleVector2 a, DoubleVector2 b, double t)
        {
            return new DoubleVector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }
    }
}
