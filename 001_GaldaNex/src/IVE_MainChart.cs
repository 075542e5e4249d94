using System.Collections;
using UnityEngine;

/// <summary>
/// IVE_Main with the charts: the Main object's ChartDataManager loads the chart data of every
/// scene once the scenes are loaded, and again whenever an environment is opened.
/// </summary>
public class IVE_MainChart : IVE_Main
{
    public static ChartDataManager ChartDataManager { get; protected set; } = null;

    /// <summary>
    /// The chart data of the current scene, or null when it has none.
    /// </summary>
    public static BelneTec.ChartData ChartData => ChartDataManager ? ChartDataManager.GetChartData() : null;

    protected override IEnumerator Init()
    {
        ChartDataManager = GetComponent<ChartDataManager>();
        yield return StartCoroutine(base.Init());
        if (Engine.Failed || !Initialized)
        {
            yield break;
        }
        if (!ChartDataManager)
        {
            Engine.ShowError("ChartDataManager component must be added to Main GameObject.");
            yield break;
        }
        yield return StartCoroutine(ChartDataManager.Init());
    }

    protected override IEnumerator Load(string file)
    {
        yield return StartCoroutine(base.Load(file));
        if (ChartDataManager && EnvironmentLoaded)
        {
            yield return StartCoroutine(ChartDataManager.Init());
        }
    }
}
