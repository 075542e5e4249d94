// Stand-in for the chart base of the "Graph and Chart" asset: a chart redraws (builds its plain objects
// and raises OnRedraw) on GenerateChart, or in the next Update after its data source changed.
using UnityEngine;
using UnityEngine.Events;

namespace ChartAndGraph
{
    public abstract class AnyChart : MonoBehaviour
    {
        public UnityEvent OnRedraw = new UnityEvent();
        public float HeightRatio = 1f;
        public float WidthRatio = 1f;

        int drawnVersion = -1;
        bool invalid;

        protected abstract int DataVersion { get; }

        /// <summary>Builds the chart's objects from the data now.</summary>
        protected abstract void Build();

        protected void Invalidate()
        {
            invalid = true;
        }

        public void GenerateChart()
        {
            drawnVersion = DataVersion;
            invalid = false;
            Build();
            OnRedraw.Invoke();
        }

        protected virtual void Update()
        {
            if (invalid || drawnVersion != DataVersion)
                GenerateChart();
        }

        /// <summary>The child of that name under this chart, made empty (its old children destroyed).</summary>
        protected Transform EmptyChild(string name)
        {
            Transform holder = transform.Find(name);
            if (holder != null)
                DestroyImmediate(holder.gameObject);
            holder = new GameObject(name).transform;
            holder.SetParent(transform, false);
            return holder;
        }
    }
}
