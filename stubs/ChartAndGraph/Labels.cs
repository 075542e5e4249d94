// Stand-in for the label components of the "Graph and Chart" asset (ChartAndGraph.ItemLabels,
// CategoryLabels, GroupLabels): they hold placement and text format; no text is drawn.
using UnityEngine;

namespace ChartAndGraph
{
    [System.Serializable]
    public class TextFormatting
    {
        public string Prefix = "";
        public string Suffix = "";
        public string CustomFormat = "";
    }

    public abstract class AlignedItemLabels : MonoBehaviour
    {
        public ChartLabelAlignment Alignment = ChartLabelAlignment.Base;
        public float Seperation = 1f;
        public ChartOrientedSize Location = new ChartOrientedSize(0f, 0f);
        public TextFormatting TextFormat = new TextFormatting();
        public int FontSize = 14;
        public float FontSharpness = 1f;
    }

    public class ItemLabels : AlignedItemLabels
    {
    }

    public class CategoryLabels : AlignedItemLabels
    {
    }

    public class GroupLabels : AlignedItemLabels
    {
    }
}
