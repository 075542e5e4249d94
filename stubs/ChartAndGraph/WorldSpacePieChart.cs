// Stand-in for ChartAndGraph.WorldSpacePieChart of the "Graph and Chart" asset: the pie's shape values,
// and under the child "FixPositionPie" one plain slice object per category, whose first child carries
// PieInfo (angle span and an item-label point at the slice's middle).
using System;
using UnityEngine;

namespace ChartAndGraph
{
    public class WorldSpacePieChart : AnyChart
    {
        public PieData DataSource = new PieData();
        public GameObject Prefab;
        public int MeshSegements = 20;
        public float StartAngle;
        public float AngleSpan = 360f;
        public float SpacingAngle;
        public float Radius = 1f;
        public float TorusRadius;
        public float Extrusion;
        public float InnerDepth = 0.1f;
        public float OuterDepth = 0.1f;

        float drawnSpan = 360f;

        protected override int DataVersion => DataSource.Version;

        protected override void Update()
        {
            if (drawnSpan != AngleSpan)
                Invalidate();
            base.Update();
        }

        protected override void Build()
        {
            drawnSpan = AngleSpan;
            Transform holder = EmptyChild("FixPositionPie");
            double total = DataSource.TotalValue;
            int count = DataSource.TotalCategories;
            float span = Math.Max(0f, AngleSpan - SpacingAngle * count);
            float angle = StartAngle;
            for (int c = 0; c < count; c++)
            {
                string category = DataSource.GetCategoryName(c);
                var data = (PieData.CategoryData)DataSource.StoreCategory(category);
                float sliceSpan = total > 0 ? (float)(Math.Max(0, data.Value) / total) * span : 0f;
                // Each slice here is an empty GameObject with no mesh, and Prefab, MeshSegements,
                // TorusRadius, InnerDepth and OuterDepth go unused, whereas the asset builds each
                // slice's mesh from them.
                var slice = new GameObject(category).transform;
                slice.SetParent(holder, false);
                var pie = new GameObject(category).transform;
                pie.SetParent(slice, false);
                var label = new GameObject("ItemLabel");
                label.transform.SetParent(pie, false);
                float middle = (angle + sliceSpan / 2) * Mathf.Deg2Rad;
                float distance = Radius * data.RadiusScale + Extrusion;
                label.transform.localPosition = new Vector3(Mathf.Cos(middle) * distance, Mathf.Sin(middle) * distance, 0f);
                var info = pie.gameObject.AddComponent<PieInfo>();
                info.Category = category;
                info.pieObject = new PieObject { StartAngle = angle, AngleSpan = sliceSpan, Value = data.Value, ItemLabel = label };
                angle += sliceSpan + SpacingAngle;
            }
        }
    }

    /// <summary>What a pie slice shows.</summary>
    [System.Serializable]
    public class PieObject
    {
        public float StartAngle;
        public float AngleSpan;
        public double Value;
        public GameObject ItemLabel;
    }

    /// <summary>On each pie slice object the chart builds.</summary>
    public class PieInfo : MonoBehaviour
    {
        public string Category;
        public PieObject pieObject;
    }
}
