// Stand-in for the small value types and enums of the "Graph and Chart" asset (namespace ChartAndGraph)
// that the program's charts set: sizes, tiling, materials, points and the axis/label enums.
using UnityEngine;

namespace ChartAndGraph
{
    /// <summary>A size measured along the chart's breadth (x) and depth (z).</summary>
    [System.Serializable]
    public class ChartOrientedSize
    {
        public float Breadth;
        public float Depth;

        public ChartOrientedSize()
        {
        }

        public ChartOrientedSize(float breadth, float depth)
        {
            Breadth = breadth;
            Depth = depth;
        }
    }

    /// <summary>A float that is either worked out by the chart (Automatic) or given (Value).</summary>
    [System.Serializable]
    public class AutoFloat
    {
        public bool Automatic;
        public float Value;

        public AutoFloat(bool automatic, float value)
        {
            Automatic = automatic;
            Value = value;
        }
    }

    /// <summary>Texture tiling of a line material: off, or one tile every TileFactor units.</summary>
    [System.Serializable]
    public struct MaterialTiling
    {
        public bool EnableTiling;
        public float TileFactor;

        public MaterialTiling(bool enableTiling, float tileFactor)
        {
            EnableTiling = enableTiling;
            TileFactor = tileFactor;
        }
    }

    [System.Serializable]
    public struct DoubleVector2
    {
        public double x;
        public double y;

        public DoubleVector2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }

    /// <summary>The material a category is drawn with.</summary>
    [System.Serializable]
    public class ChartDynamicMaterial
    {
        public Material Normal;

        public ChartDynamicMaterial()
        {
        }

        public ChartDynamicMaterial(Material normal)
        {
            Normal = normal;
        }
    }

    public enum ChartLabelAlignment
    {
        Top,
        Center,
        Base
    }

    public enum ChartDivisionAligment
    {
        None,
        Standard,
        UnderLine
    }

    public enum AxisFormat
    {
        Number,
        Time,
        Date,
        DateTime,
        DateTimeReadable
    }
}
