// Stand-in for ChartAndGraph.PieData of the "Graph and Chart" asset: categories with a material and a
// value; StoreCategory hands out a copy that RestoreCategory writes back.
using System.Linq;
using ChartAndGraph.DataSource;
using UnityEngine;

namespace ChartAndGraph
{
    public class PieData : ChartDataSourceBase<PieData.CategoryData>
    {
        public class CategoryData
        {
            public string Name;
            public ChartDynamicMaterial Materials;
            public double Value;
            public float RadiusScale = 1f;

            public CategoryData Clone()
            {
                return (CategoryData)MemberwiseClone();
            }
        }

        public void Clear()
        {
            ClearCategories();
        }

        public void AddCategory(string name, Material material)
        {
            AddCategory(name, new ChartDynamicMaterial(material));
        }

        public void AddCategory(string name, ChartDynamicMaterial material)
        {
            Add(name, new CategoryData { Name = name, Materials = material });
        }

        public void SetValue(string category, double value)
        {
            Category(category).Value = value;
            RaiseDataChanged();
        }

        public double TotalValue => CategoryNames.Sum(c => System.Math.Max(0, Category(c).Value));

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
    }
}
