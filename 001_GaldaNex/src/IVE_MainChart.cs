using System.Collections;
using UnityEngine;

/// <summary>
/// IVE_Main with the charts: the Main object's ChartDataManager, which IVE_Main.LoadScenes asks to
/// load the chart data of every scene once the items are loaded, before the timelines are bound.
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
        // The start is over, as EnvironmentAction.OnLoaded ends an open.
        Engine.ShowLoading(false);
        if (!ChartDataManager)
        {
            Engine.ShowError("ChartDataManager component must be added to Main GameObject.");
        }
    }
}
