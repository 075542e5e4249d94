// Stand-in for ChartAndGraph.WorldSpaceBarChart of the "Graph and Chart" asset: bar sizes and spacing,
// and one plain bar object (with BarInfo) for each category and group, placed and scaled to its value.
using UnityEngine;

namespace ChartAndGraph
{
    public class WorldSpaceBarChart : AnyChart
    {
        public BarData DataSource = new BarData();
        public GameObject BarPrefab;
        public ChartOrientedSize BarSize = new ChartOrientedSize(1f, 1f);
        public ChartOrientedSize axisSeperation = new ChartOrientedSize(0f, 0f);
        public ChartOrientedSize BarSeperation = new ChartOrientedSize(1f, 0f);
        public ChartOrientedSize GroupSeperation = new ChartOrientedSize(0f, 1f);

        protected override int DataVersion => DataSource.Version;

        protected override void Build()
        {
            Transform holder = EmptyChild("FixPositionBar");
            double min = DataSource.GetMinValue();
            double range = DataSource.GetMaxValue() - min;
            for (int g = 0; g < DataSource.TotalGroups; g++)
            {
                string group = DataSource.GetGroupName(g);
                for (int c = 0; c < DataSource.TotalCategories; c++)
                {
                    string category = DataSource.GetCategoryName(c);
                    double value = DataSource.GetValue(category, group);
                    float height = range > 0 ? (float)((value - min) / range) * HeightRatio : 0f;
                    // Each bar here is an empty GameObject that is only placed and scaled, and
                    // BarPrefab is never used, whereas the asset builds every bar from BarPrefab.
                    var bar = new GameObject(category + " " + group);
                    bar.transform.SetParent(holder, false);
                    bar.transform.localPosition = new Vector3(
                        axisSeperation.Breadth + BarSize.Breadth / 2 + c * BarSeperation.Breadth,
                        0f,
                        axisSeperation.Depth + BarSize.Depth / 2 + g * GroupSeperation.Depth);
                    bar.transform.localScale = new Vector3(BarSize.Breadth, height, BarSize.Depth);
                    bar.AddComponent<BarInfo>().BarObject = new BarObject { Category = category, Group = group, Value = value };
                }
            }
        }
    }

    /// <summary>What a bar object shows.</summary>
    [System.Serializable]
    public class BarObject
    {
        public string Category;
        public string Group;
        public double Value;
    }

    /// <summary>On each bar object the chart builds.</summary>
    public class BarInfo : MonoBehaviour
    {
        public BarObject BarObject;
    }
}
