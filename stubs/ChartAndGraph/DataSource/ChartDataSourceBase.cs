// Stand-in for the data-source base of the "Graph and Chart" asset (namespace ChartAndGraph.DataSource):
// named categories in order, each with its data, batched change notification.
using System;
using System.Collections.Generic;

namespace ChartAndGraph.DataSource
{
    public abstract class ChartDataSourceBase<T> where T : class
    {
        readonly List<string> names = new List<string>();
        readonly Dictionary<string, T> data = new Dictionary<string, T>();
        int batch;
        bool pending;

        /// <summary>Counts the changes (one at EndBatch for a whole batch); a chart redraws when it moves.</summary>
        public int Version { get; private set; }

        public int TotalCategories => names.Count;

        public bool HasCategory(string name)
        {
            return name != null && data.ContainsKey(name);
        }

        public string GetCategoryName(int index)
        {
            return names[index];
        }

        protected IEnumerable<string> CategoryNames => names;

        protected T Category(string name)
        {
            if (!HasCategory(name))
                throw new ArgumentException("No category named " + name);
            return data[name];
        }

        protected void Add(string name, T category)
        {
            if (HasCategory(name))
                throw new ArgumentException("A category named " + name + " already exists");
            names.Add(name);
            data[name] = category;
            RaiseDataChanged();
        }

        protected void Replace(string name, T category)
        {
            Category(name);
            data[name] = category;
            RaiseDataChanged();
        }

        public bool RemoveCategory(string name)
        {
            if (!HasCategory(name))
                return false;
            names.Remove(name);
            data.Remove(name);
            RaiseDataChanged();
            return true;
        }

        public void RenameCategory(string name, string newName)
        {
            T category = Category(name);
            if (name == newName)
                return;
            if (HasCategory(newName))
                throw new ArgumentException("A category named " + newName + " already exists");
            names[names.IndexOf(name)] = newName;
            data.Remove(name);
            data[newName] = category;
            RaiseDataChanged();
        }

        public void MoveCategory(string name, int index)
        {
            Category(name);
            names.Remove(name);
            names.Insert(Math.Max(0, Math.Min(index, names.Count)), name);
            RaiseDataChanged();
        }

        public void ClearCategories()
        {
            names.Clear();
            data.Clear();
            RaiseDataChanged();
        }

        public void StartBatch()
        {
            batch++;
        }

        public void EndBatch()
        {
            if (batch > 0)
                batch--;
            if (batch == 0 && pending)
                RaiseDataChanged();
        }

        public void RaiseDataChanged()
        {
            if (batch > 0)
            {
                pending = true;
                return;
            }
            pending = false;
            Version++;
        }
    }
}
