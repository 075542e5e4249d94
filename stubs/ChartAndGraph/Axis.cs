// Stand-in for the axis components of the "Graph and Chart" asset (ChartAndGraph.HorizontalAxis,
// VerticalAxis and their ChartDivisionInfo): they hold the division and label settings the program sets.
using UnityEngine;

namespace ChartAndGraph
{
    /// <summary>How the main or sub divisions of an axis are spaced and labelled.</summary>
    [System.Serializable]
    public class ChartDivisionInfo
    {
        public enum DivisionMessure
        {
            TotalDivisions,
            DataUnits,
            Manual,
            FixedAmount
        }

        public DivisionMessure Messure = DivisionMessure.TotalDivisions;
        public float UnitsPerDivision = 1f;
        public int Total = 5;
        public GameObject TextPrefab;
        public Material Material;
        public float MarkThickness = 0.1f;
        public AutoFloat MarkLength = new AutoFloat(true, 0f);
        public int FontSize = 12;
        public string TextPrefix = "";
        public string TextSuffix = "";
        public int FractionDigits = 2;
        public float TextDepth;
        public float TextSeperation;
        public ChartDivisionAligment Alignment = ChartDivisionAligment.Standard;
    }

    public abstract class AxisBase : MonoBehaviour
    {
        public ChartDivisionInfo MainDivisions = new ChartDivisionInfo();
        public ChartDivisionInfo SubDivisions = new ChartDivisionInfo { Total = 0 };
        public bool WithEdges = true;
        public AxisFormat Format = AxisFormat.Number;
    }

    public class HorizontalAxis : AxisBase
    {
    }

    public class VerticalAxis : AxisBase
    {
    }
}
