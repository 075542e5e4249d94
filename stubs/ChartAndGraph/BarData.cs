// Stand-in for ChartAndGraph.BarData of the "Graph and Chart" asset: categories (with material) by
// groups, a value for each pair, and the value range of the bars.
using System;
using System.Collections.Generic;
using System.Linq;
using ChartAndGraph.DataSource;
using UnityEngine;

namespace ChartAndGraph
{
    public class BarData : ChartDataSourceBase<BarData.CategoryData>
    {
        public class CategoryData
        {
            public ChartDynamicMaterial Materials;
            public readonly Dictionary<string, double> Values = new Dictionary<string, double>();
        }

        readonly List<string> groups = new List<string>();
        readonly HashSet<string> sliders = new HashSet<string>();
        double maxValue = 10;
        double minValue;

        public bool AutomaticMaxValue = true;
        public bool AutomaticMinValue;

        public double MaxValue
        {
            get => maxValue;
            set { maxValue = value; RaiseDataChanged(); }
        }

        public double MinValue
        {
            get => minValue;
            set { minValue = value; RaiseDataChanged(); }
        }

        public int TotalGroups => groups.Count;

        public string GetGroupName(int index)
        {
            return groups[index];
        }

        public bool HasGroup(string group)
        {
            return groups.Contains(group);
        }

        public void AddGroup(string group)
        {
            if (HasGroup(group))
                throw new ArgumentException("A group named " + group + " already exists");
            groups.Add(group);
            RaiseDataChanged();
        }

        public void RemoveGroup(string group)
        {
            if (!groups.Remove(group))
                return;
            foreach (string name in CategoryNames)
                Category(name).Values.Remove(group);
            RaiseDataChanged();
        }

        public void MoveGroup(string group, int index)
        {
            if (!groups.Remove(group))
                throw new ArgumentException("No group named " + group);
            groups.Insert(Math.Max(0, Math.Min(index, groups.Count)), group);
            RaiseDataChanged();
        }

        public void ClearGroups()
        {
            groups.Clear();
            foreach (string name in CategoryNames)
                Category(name).Values.Clear();
            RaiseDataChanged();
        }

        public void AddCategory(string name, Material material)
        {
            AddCategory(name, new ChartDynamicMaterial(material));
        }

        public void AddCategory(string name, ChartDynamicMaterial material)
        {
            Add(name, new CategoryData { Materials = material });
        }

        public ChartDynamicMaterial GetMaterial(string category)
        {
            return Category(category).Materials;
        }

        public void SetMaterial(string category, ChartDynamicMaterial material)
        {
            Category(category).Materials = material;
            RaiseDataChanged();
        }

        public void SetValue(string category, string group, double value)
        {
            if (!HasGroup(group))
                throw new ArgumentException("No group named " + group);
            Category(category).Values[group] = value;
            RaiseDataChanged();
        }

        public double GetValue(string category, string group)
        {
            Category(category).Values.TryGetValue(group, out double value);
            return value;
        }

        /// <summary>Starts the slide of a value from zero (an animation running); ended by RemoveSlider.</summary>
        internal void AddSlider(string category, string group)
        {
            sliders.Add(category + "\n" + group);
        }

        public bool RemoveSlider(string category, string group)
        {
            return sliders.Remove(category + "\n" + group);
        }

        IEnumerable<double> AllValues => CategoryNames.SelectMany(c => Category(c).Values.Values);

        public double GetMaxValue()
        {
            return AutomaticMaxValue && AllValues.Any() ? AllValues.Max() : maxValue;
        }

        public double GetMinValue()
        {
            return AutomaticMinValue && AllValues.Any() ? Math.Min(0, AllValues.Min()) : minValue;
        }
    }
}
