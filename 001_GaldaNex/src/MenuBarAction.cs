using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Global action of the menu bar: builds the menu through BaseMenu.Init once the actions exist and
/// shows it, keeps the Environment/Recent and Chart/Show lists, and handles the checkable rows that
/// BaseMenu does not route (Settings/Frame Rate and Settings/User Interface).
/// </summary>
public class MenuBarAction : MonoBehaviour
{
    public MenuBarController controller { get; protected set; }
    public bool Started { get; protected set; }

    /// <summary>
    /// True while a chart or carousel picked from Chart/Show is fading; the next content waits for it.
    /// </summary>
    public bool PlayingShowCluster { get; protected set; }

    private Coroutine showCluster = null;
    private readonly UnityEvent<Constants.SubElement> OnShowClicked = new UnityEvent<Constants.SubElement>();

    private const string SizePath = "Settings/User Interface/Size/";
    private const string StylePath = "Settings/User Interface/Style/";

    private IEnumerator Start()
    {
        controller = UIManager.MenuBarController;
        OnShowClicked.AddListener(element => ShowCluster(element.id));

        // BaseMenu.Init captures the actions that ActionManager finds in its Start, and TreeAction;
        // the frame rate rows are ticked from the Stats object that IVE_Main finds.
        yield return new WaitUntil(() => controller.Started && ActionManager.Instance.Started && TreeAction.Instance && IVE_Main.ForceRenderRate);

        BaseMenu.Init();
        controller.OnSubMenuRowCheckClicked += OnCheckClicked;
        // The size rows follow the applied size, also the saved one that IVE_Main applies after the menu is built.
        UIManager.OnUiSize += () => Check(Enumerable.Range(1, 5).Select(x => SizePath + x).ToList(), SizePath + IVE_Main.MiscellaneousData.UI_Size);
        Started = true;

        // The environment may have been loaded before the menu existed: its voices follow it as
        // IVE_Main.LoadScenes sets them.
        if (IVE_Main.EnvironmentLoaded)
        {
            if (IVE_Main.manager.IsValidEnvironment(IVE_Main.IveSceneManager))
                BaseMenu.EnableNoSceneVoice();
            else
                BaseMenu.DisableNoSceneVoice();
        }

        UpdateEnvironmentRecent(RecentFiles());
        UpdateChartShowOption();

        var rate = IVE_Main.ForceRenderRate;
        var current = BaseMenu.FrameRateList.Find(x => rate.GetFreeRatePref() ? x == "Free" : Mathf.Approximately(FrameRate(x), rate.GetRatePref()));
        if (current != null)
        {
            Check(BaseMenu.FrameRateListPath(), string.Format("Settings{0}Frame Rate{0}{1}", '/', current));
        }

        controller.Visible = true;
    }

    /// <summary>
    /// The recent environments saved in the settings file (RecentIveSceneManager), those that still exist.
    /// </summary>
    private List<string> RecentFiles()
    {
        var list = new List<string>();
        var settings = Engine.xml.LoadXML(Application.productName + ".xml");
        var recent = settings?.Descendants("setting").FirstOrDefault(x => (string)x.Attribute("id") == "RecentIveSceneManager");
        if (recent != null)
        {
            list.AddRange(recent.Elements("value").Select(x => x.Value.Trim()).Where(x => x.Length > 0 && File.Exists(x)));
        }
        return list;
    }

    /// <summary>
    /// Environment/Recent lists the given files, each one opening its environment.
    /// </summary>
    public void UpdateEnvironmentRecent(List<string> list)
    {
        if (!Started)
        {
            return;
        }
        controller.Replace(new List<string> { "Environment", "Recent" }, list);
        BaseMenu.UpdateEnvironmentRecent(list);
    }

    /// <summary>
    /// The charts of the current scene were loaded again: any show in progress is over.
    /// </summary>
    public void OnChartDataManagerInit()
    {
        StopShowCluster();
        UpdateChartShowOption();
    }

    /// <summary>
    /// Chart/Show lists the contents of the current scene (charts, carousels, None); a click shows it.
    /// </summary>
    public void UpdateChartShowOption()
    {
        if (!Started || !IVE_MainChart.ChartDataManager)
        {
            return;
        }
        var contents = IVE_MainChart.ChartDataManager.Content();
        controller.Replace(new List<string> { "Chart", "Show" }, contents);
        foreach (var c in contents)
        {
            controller.AddEventOnClick(new List<string> { "Chart", "Show", controller.ReplaceChar(c) }, OnShowClicked);
        }
    }

    /// <summary>
    /// Fades the current content out and the named chart or carousel in ("None" shows nothing).
    /// </summary>
    public void ShowCluster(string name)
    {
        StopShowCluster();
        showCluster = StartCoroutine(ShowClusterCoroutine(name));
    }

    private IEnumerator ShowClusterCoroutine(string name)
    {
        PlayingShowCluster = true;
        yield return IVE_MainChart.ChartDataManager.FadeObjects(name);
        PlayingShowCluster = false;
        showCluster = null;
    }

    public void StopShowCluster()
    {
        if (showCluster != null)
        {
            StopCoroutine(showCluster);
            showCluster = null;
        }
        PlayingShowCluster = false;
    }

    private void OnCheckClicked(bool isChecked, string id)
    {
        var frameRates = BaseMenu.FrameRateListPath();
        if (frameRates.Contains(id))
        {
            Check(frameRates, id);
            var voice = id.Substring(id.LastIndexOf('/') + 1);
            // "Free" has no rate: the current one is kept for when a rate is chosen again.
            if (voice == "Free")
                IVE_Main.ForceRenderRate.Set(true, IVE_Main.ForceRenderRate.Rate);
            else
                IVE_Main.ForceRenderRate.Set(false, FrameRate(voice));
        }
        else if (id.StartsWith(SizePath) && int.TryParse(id.Substring(SizePath.Length), out int size))
        {
            UIManager.PanelResolution(size);
        }
        else if (id.StartsWith(StylePath))
        {
            // Only the dark style exists: it stays ticked.
            controller.EnableIsChecked(StylePath + "Dark");
        }
    }

    /// <summary>
    /// The rate after the colon of a Frame Rate voice, e.g. 29.97 for "NTSC HD: 29.97"; 0 for "Free".
    /// </summary>
    private static float FrameRate(string voice)
    {
        var i = voice.LastIndexOf(':');
        float.TryParse(voice.Substring(i + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float rate);
        return rate;
    }

    /// <summary>
    /// Ticks the chosen row of a group and clears the others, as radio buttons.
    /// </summary>
    private void Check(List<string> group, string chosen)
    {
        foreach (var path in group)
        {
            if (path == chosen)
                controller.EnableIsChecked(path);
            else
                controller.DisableIsChecked(path);
        }
    }
}
