using UnityEngine;

namespace BelneTec
{
    /// <summary>
    /// How one CSV column is shown in a chart: its label, whether it is shown, used as abscissa or
    /// as the overall total, its colour and material, and the filter applied to its rows.
    /// </summary>
    public class Category
    {
        public string Header = "";
        public string Label = "";
        public bool show;
        public bool abscissa;
        public bool overall;

        /// <summary>
        /// Fully transparent black means "no colour yet"; the chart then picks one.
        /// </summary>
        public Color color = new Color(0, 0, 0, 0);
        public Material material;

        public FilterOperator filterOperator = FilterOperator.NONE;
        public string filterValue = "";

        public Color GetColor()
        {
            return color;
        }

        /// <summary>
        /// The material, when there is one, takes the colour too.
        /// </summary>
        public void SetColor(Color c)
        {
            color = c;
            if (material)
                material.color = c;
        }

        /// <summary>
        /// The category gets its own copy of the material, so each category keeps its colour.
        /// </summary>
        public void SetMaterial(Material m, Color c)
        {
            material = new Material(m);
            SetColor(c);
        }

        /// <summary>
        /// True for the operators that keep the bound itself (a range's upper day included).
        /// </summary>
        public bool FilterContainsEqual()
        {
            return filterOperator == FilterOperator.EQUAL || filterOperator == FilterOperator.GREATER_EQUAL
                || filterOperator == FilterOperator.LESS_EQUAL || filterOperator == FilterOperator.BETWEEN__EQUAL;
        }

        /// <summary>
        /// The material is shared with the copy.
        /// </summary>
        public Category DeepCopy()
        {
            return (Category)MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            Category other = obj as Category;
            if (other == null) return false;

            if (Header != other.Header) return false;
            if (Label != other.Label) return false;
            if (show != other.show) return false;
            if (abscissa != other.abscissa) return false;
            if (overall != other.overall) return false;
            if (!color.Equals(other.color)) return false;
            if (filterOperator != other.filterOperator) return false;
            if (filterValue != other.filterValue) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
