// Stand-in for ChartAndGraph.WorldSpaceGraphChart of the "Graph and Chart" asset: maps data points into
// the chart's space; builds one copy of each category's line or fill prefab (named "<prefab>(Clone)")
// and one dot (named after the category) per point.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ChartAndGraph
{
    public class WorldSpaceGraphChart : AnyChart
    {
        public GraphData DataSource = new GraphData();
        public Func<DateTime, string> CustomDateTimeFormat;

        [NonSerialized]
        readonly List<GameObject> built = new List<GameObject>();

        protected override int DataVersion => DataSource.Version;

        /// <summary>The point (x, y) of the category (its depth) in world space; false for an unknown category.</summary>
        public bool PointToWorldSpace(out Vector3 result, double x, double y, string category = null)
        {
            double depth = 0;
            if (category != null)
            {
                if (!DataSource.HasCategory(category))
                {
                    result = Vector3.zero;
                    return false;
                }
                depth = ((GraphData.CategoryData)DataSource.StoreCategory(category)).Depth;
            }
            result = transform.TransformPoint(ToLocal(x, y, depth));
            return true;
        }

        Vector3 ToLocal(double x, double y, double depth)
        {
            DataSource.GetView(out double xOrigin, out double xSize, out double yOrigin, out double ySize);
            float lx = xSize != 0 ? (float)((x - xOrigin) / xSize) * WidthRatio : 0f;
            float ly = ySize != 0 ? (float)((y - yOrigin) / ySize) * HeightRatio : 0f;
            return new Vector3(lx, ly, (float)depth);
        }

        protected override void Build()
        {
            foreach (GameObject go in built)
            {
                if (go != null)
                    DestroyImmediate(go);
            }
            built.Clear();
            for (int c = 0; c < DataSource.TotalCategories; c++)
            {
                string category = DataSource.GetCategoryName(c);
                var data = (GraphData.CategoryData)DataSource.StoreCategory(category);
                if (!data.Enabled)
                    continue;
                if (data.LinePrefab != null)
                    Copy(data.LinePrefab.gameObject, data.LinePrefab.name + "(Clone)", Vector3.zero);
                if (data.FillPrefab != null)
                    Copy(data.FillPrefab.gameObject, data.FillPrefab.name + "(Clone)", Vector3.zero);
                if (data.DotPrefab != null)
                {
                    foreach (DoubleVector2 p in data.Points)
                        Copy(data.DotPrefab, category, ToLocal(p.x, p.y, data.Depth));
                }
            }
        }

        void Copy(GameObject prefab, string name, Vector3 localPosition)
        {
            GameObject go = Instantiate(prefab, transform);
            go.name = name;
            go.transform.localPosition = localPosition;
            built.Add(go);
        }
    }

    /// <summary>The line prefab of a graph category.</summary>
    public class PathGenerator : MonoBehaviour
    {
    }

    /// <summary>The fill prefab of a graph category.</summary>
    public class FillPathGenerator : MonoBehaviour
    {
    }
}
