// Stand-in for the animation components of the "Graph and Chart" asset (ChartAndGraph.BarAnimation,
// PieAnimation): the bars slide from zero (a slider per bar until the time is over or it is removed);
// the pie opens its angle span from 0 to 360 over AnimationTime.
using UnityEngine;

namespace ChartAndGraph
{
    public class BarAnimation : MonoBehaviour
    {
        public float AnimationTime = 1f;
        float left;
        WorldSpaceBarChart chart;

        public WorldSpaceBarChart barChart
        {
            get
            {
                if (chart == null)
                    chart = GetComponent<WorldSpaceBarChart>();
                return chart;
            }
        }

        public void Animate()
        {
            BarData data = barChart.DataSource;
            for (int c = 0; c < data.TotalCategories; c++)
            {
                for (int g = 0; g < data.TotalGroups; g++)
                    data.AddSlider(data.GetCategoryName(c), data.GetGroupName(g));
            }
            left = AnimationTime;
        }

        protected void Update()
        {
            if (left <= 0)
                return;
            left -= Time.deltaTime;
            if (left > 0 || barChart == null)
                return;
            BarData data = barChart.DataSource;
            for (int c = 0; c < data.TotalCategories; c++)
            {
                for (int g = 0; g < data.TotalGroups; g++)
                    data.RemoveSlider(data.GetCategoryName(c), data.GetGroupName(g));
            }
        }
    }

    public class PieAnimation : MonoBehaviour
    {
        public float AnimationTime = 1f;
        float elapsed = -1f;

        public void Animate()
        {
            var pie = GetComponent<WorldSpacePieChart>();
            if (pie == null)
                return;
            elapsed = 0f;
            pie.AngleSpan = AnimationTime > 0 ? 0f : 360f;
        }

        protected void Update()
        {
            if (elapsed < 0)
                return;
            var pie = GetComponent<WorldSpacePieChart>();
            elapsed += Time.deltaTime;
            float t = AnimationTime > 0 ? Mathf.Clamp01(elapsed / AnimationTime) : 1f;
            if (pie != null)
                pie.AngleSpan = 360f * t;
            if (t >= 1f)
                elapsed = -1f;
        }
    }
}
