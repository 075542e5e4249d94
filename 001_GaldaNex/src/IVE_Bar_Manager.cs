/*
 * Drives an IVE_Bar chart from column data. Each shown column becomes a category and each name
 * from GetData a group, and every category-group pair is tracked as a CurrentValue holding a deep
 * copy of its column. Start initializes the bar wrapper and links its chart; Create then clears,
 * builds the first group and places the legend a frame later. Cluster settings pick the bar
 * prefab, spacing and label visibility. Animation coroutines step values across date indices while
 * IVE labels, anchored to first-group bars, are rescaled and re-anchored every physics step.
 */
#pragma warning disable IDE1006

using ChartAndGraph;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IVE_Bar_Manager : IVE_AnyChart_Manager
{
    public IVE_Bar Bar;
    public WorldSpaceBarChart BarChart { get; protected set; }
    /// <summary>
    /// Group names in creation order. Labels always attach to bars of the first group, and a
    /// re-added group moves to the end.
    /// </summary>
    private List<string> Groups = new List<string>();

    /// <summary>
    /// Bar type last applied to the chart; SetChartMode compares against it to decide whether the
    /// prefab needs replacing.
    /// </summary>
    private BelneTec.BarCategoryType Type = BelneTec.BarCategoryType.SMOOTH;

    protected void Start()
    {
        base.Start();
        // Bar.Init must run before BarChart and the item labels are read from it.
        Bar.Init();
        ItemLabel = Bar.itemLabels;
        BarChart = Bar.BarChart;
        BarChart.OnRedraw.AddListener(Redraw);
        EnableLegend(ShowLegend);
    }

    private bool ShowGroupLabels;
    private bool ShowCategoryLabels;

    public override void SetFromCluster(BelneTec.Cluster cluster, bool checkForEqual)
    {
        // When equality checking is requested, an identical cluster returns before any state is
        // copied.
        if (checkForEqual && cluster.Equals(CurrentCluster))
            return;

        CurrentCluster.CopyFrom(cluster);
        SetChartMode();
        base.SetFromCluster(cluster, checkForEqual);
    }


    private void SetChartMode()
    {
        ChartMode = CurrentCluster.BarSetting.Mode;

        // Outside CUSTOM mode, c stays a freshly constructed Cluster, so its default bar, common
        // axis and vertical settings are applied instead of the cluster's own.
        BelneTec.Cluster c = new BelneTec.Cluster();
        if (ChartMode == BelneTec.SettingsMode.CUSTOM)
            c.CopyFrom(CurrentCluster);

        // The prefab is replaced when none is set yet or the requested bar type differs from the
        // one last applied.
        if (BarChart.BarPrefab == null || Type != c.BarSetting.Type)
        {
            // prefab
            Type = c.BarSetting.Type;
            UpdatePrefab();
        }

        ShowGroupLabels = c.BarSetting.ShowGroupLabels;
        ShowCategoryLabels = c.BarSetting.ShowCategoryLabels;

        EnableGroupLabels(ShowGroupLabels);
        EnableCategoryLabels(ShowCategoryLabels);

        // IVE_Bar.Changes compares spacing, bar size and height ratio against its cache and
        // repositions the chart when they differ.
        BarChart.axisSeperation = c.BarSetting.AxisSeperation;
        BarChart.BarSeperation = c.BarSetting.BarSeperation;
        BarChart.GroupSeperation = c.BarSetting.GroupSeperation;
        BarChart.BarSize = c.BarSetting.BarSize;
        BarChart.HeightRatio = c.BarSetting.Height;


        Bar.CommonAxis = c.CommonAxis;
        Bar.VerticalCurrent = c.Vertical;
    }


    /// <summary>
    /// Calls SetPrefab once per shown column with the same type, so the outcome equals a single
    /// call when at least one column is shown. With none shown, the prefab stays as it was.
    /// </summary>
    private void UpdatePrefab()
    {
        foreach (var cc in Columns)
        {
            if (cc.Category.show)
            {
                Bar.SetPrefab(Type);
            }
        }
    }

    public void Clear()
    {
        base.Clear();
        Groups.Clear();
        Bar.Clear();
    }

    /// <summary>
    /// Coroutine: the legend is created one frame after AddGroup and placed above the chart from
    /// its height and depth. Example: height 2 and depth 1 put it at (-0.5, 1.8, 0.5). The date
    /// index then starts at the last date.
    /// </summary>
    public IEnumerator Create(string title = "")
    {
        Clear();
        AddGroup();
        Title = title;
        yield return null;
        CreateLegend();
        ChartLegend.WorldPosition = new Vector3(-0.5f, 0.8f + Bar.GetHeight() / 2, Bar.GetDepth() / 2);
        CurrentDateIndex = MaxDateIndex;
    }

    public void RemoveGroup(string group)
    {
        Groups.Remove(group);
        Bar.RemoveGroup(group);
        // Drops every tracked value for the group, so value updates and animations no longer touch
        // it.
        this.Values.RemoveAll(x => x.Group == group);
    }

    public void AddGroup()
    {
        // GetData supplies the group name; when GetChartPoints reports zero points, nothing is
        // added.
        string group = GetData(BarChartMaterial);
        if (GetChartPoints() == 0)
        {
            return;
        }

        // A group already present is removed fully, values included, so rebuilding it does not
        // duplicate entries.
        if (Groups.Contains(group))
        {
            RemoveGroup(group);
        }
        Groups.Add(group);

        //init chart structure
        BarChart.DataSource.StartBatch();
        Bar.AddGroup(group);
        int index = 0;
        foreach (var cc in Columns)
        {
            if (cc.Category.show)
            {
                // Categories are created only while the first group is built; later groups reuse
                // them.
                if (Groups.Count == 1)
                {
                    Bar.AddCategory(cc.Category.Header, cc.Category.Label, cc.Category.material);
                }

                CurrentValue cv = new CurrentValue
                {
                    Group = group,
                    Category = cc.Category.Header,
                    Column = cc.DeepCopy()
                };
                Values.Add(cv);

                // Columns with data show their latest value. index keeps the last index of the
                // last shown column with data and sizes the vertical axis below; it stays 0 when
                // no column has data.
                if (cc.numeric.Count > 0)
                {
                    index = cc.numeric.Count - 1;
                    SetValue(cc, group, index, true);
                }
            }
        }

        VerticalAxisDimension(out float u, out float max, out float min, index);
        Bar.InitDataGraph(u, max, min);
        BarChart.DataSource.EndBatch();
        BarChart.GenerateChart();
    }

    // Can be expensive for large tables.
    private void RemoveCategory(CurrentValue value)
    {
        // If the chart removal fails, the method stops before legend, label and value are touched;
        // otherwise all four are removed in that order.
        if (value == null)
            return;

        if (!Bar.RemoveCategory(value.Category))
        {
            return;
        }

        // legend
        ChartLegend.RemoveLegend(value.Column.Header);

        // label
        ChartLabel iveLabel = IveLabelCategories.Find(x => x.Header == value.Column.Header);
        if (iveLabel != null)
        {
            IveLabelCategories.Remove(iveLabel);
            // DestroyImmediate removes the label object at once rather than at the end of the
            // frame.
            DestroyImmediate(iveLabel.gameObject);

        }

        Values.Remove(value);
    }

    /// <summary>
    /// Writes one column's value at index to the chart, updates its legend text and the date index;
    /// with setValues, the matching CurrentValue records the value as well.
    /// </summary>
    private void SetValue(BelneTec.CsvColumn cc, string group, int index, bool setValues = false)
    {
        Bar.SetValue(cc.Category.Header, group, cc.numeric[index]);
        LegendCategoryText(cc, index);
        SetDateIndex(index);
        if (setValues)
        {
            CurrentValue cv = Values.Find(x => x.Group == group && x.Category == cc.Category.Header);
            if (cv != null)
                cv.Value = cc.numeric[index];
        }
    }

    public override void UpdateVerticalAxis(int index)
    {
        // Skips recomputing when the requested index matches lastVeticalAxisIndex.
        if (lastVeticalAxisIndex == index)
            return;

        VerticalAxisDimension(out float u, out float max, out float min, index);
        Bar.UpdateDataGraph(u, max, min);
    }

    public IEnumerator CreateIveLabels()
    {
        // Retries every frame while no label exists, since CreateIveLabel returns null until a
        // first-group bar for the header is found. Once any label is added, the remainder is
        // filled in and label visibility applied.
        while (IveLabelCategories.Count == 0)
        {
            yield return null;
            foreach (var cc in Columns)
            {
                if (cc.Category.show)
                {
                    ChartLabel iveLabel = CreateIveLabel(cc);
                    if (iveLabel != null)
                    {
                        IveLabelCategories.Add(iveLabel);
                    }
                }
            }
        }
        IveLabelRemainder();
        EnableLables();
    }

    private ChartLabel CreateIveLabel(BelneTec.CsvColumn cc)
    {
        if (Groups.Count == 0)
            return null;

        // The label anchors to the bar of the first group for this column's header.
        GameObject bar = Bar.GetBar(Groups.First(), cc.Category.Header);

        if (bar == null)
            return null;

        // Directions are read from the chart transform between StoreChartPosRot and
        // RestoreChartPosRot; the restore runs after the label has been parented to this object.
        StoreChartPosRot(Bar.transform);
        // p1 sits half the bar's world y scale above its position; p2 points back along the
        // chart's forward axis and p3 up, with the standard lengths.
        Vector3 p1 = bar.transform.position + new Vector3(0, bar.transform.lossyScale.y / 2, 0);
        Vector3 p2 = -Bar.transform.forward * standardLabelLenght2;
        Vector3 p3 = Bar.transform.up * standardLabelLenght3;

        var param = new BelneTec.ChartLabelParameter
        {
            header = cc.Category.Header,
            label = cc.Category.Label,
            pointColor = cc.Category.GetColor(),
            lineColor = cc.Category.GetColor(),
            p1pos = p1,
            p2pos = p2,
            p3pos = p3,
            origin = bar.transform.position
        };
        param.SetLastValues(Abscissa);
        ChartLabel iveLabel = BelneTec.Utils.AddIveLabel(param);
        // The label starts out showing the column's last value.
        SetIveLabelValue(iveLabel, cc.numeric.Count - 1);
        iveLabel.transform.SetParent(transform);
        RestoreChartPosRot(Bar.transform);

        SetDefaultIveLabel(iveLabel);
        return iveLabel;
    }

    public override void SetAllDefaultIveLabel()
    {
        foreach (var iveLabel in IveLabelCategories)
        {
            SetDefaultIveLabel(iveLabel);
        }
    }


    /// <summary>
    /// Builds a label anchor from a bar transform and an origin offset. The origin's y is scaled by
    /// the chart's and bar's local y scales; for example 0.5 with scales 2 and 3 gives 3. Under a
    /// parent with non-zero scale, the bar position is first divided component-wise by that scale.
    /// Finally z is pulled back by half the bar depth times the chart's z scale.
    /// </summary>
    private Vector3 GetP1(Transform t, Vector3 origin)
    {
        Vector3 p3 = new Vector3(1f, (BarChart).transform.localScale.y * t.localScale.y, 1f);

        Vector3 p1;
        if (transform.parent && transform.parent.localScale != Vector3.zero)
        {
            p1 = Vector3.Scale(t.position, new Vector3(1 / transform.parent.localScale.x, 1 / transform.parent.localScale.y, 1 / transform.parent.localScale.z)) + Vector3.Scale(origin, p3);
        }else {
            p1 = t.position + Vector3.Scale(origin, p3);
        }

        p1.z -= BarChart.transform.localScale.z * BarChart.BarSize.Depth / 2;

        return p1;
    }

    protected GameObject GetIveLabelObject(ChartLabel cl)
    {
        // Null when there are no groups or the first group has no bar for the label's header.
        if (Groups.Count == 0)
            return null;

        return Bar.GetBar(Groups.First(), cl.Header);
    }

    private void EnableGroupLabels(bool mode)
    {
        // Show flags are inverted into IVE_Bar's hide calls.
        Bar.HideGroup(!mode);
    }

    private void EnableCategoryLabels(bool mode)
    {
        Bar.HideCategory(!mode);
    }

    protected override void EnableLables()
    {
        base.EnableLables();
        // When item labels or IVE labels are shown, the category label flag is cleared; item label
        // visibility follows ShowItemLabels.
        if (ShowItemLabels || IveLabel.Show)
            ShowCategoryLabels = false;
        Bar.HideItem(!ShowItemLabels);
    }

    public override void SetDefaultIveLabel(ChartLabel cl)
    {
        GameObject bar = GetIveLabelObject(cl);
        if (bar == null)
            return;

        // The label's show state is saved before Reset and restored after, so visibility survives
        // the reset.
        cl.StoreShow();
        cl.Reset();
        cl.RestoreShow();

        // The default origin is 0.5 up and is passed unchanged as p1, while p2 and p3 take
        // standard lengths along the chart's back and up axes.
        cl.OriginOffset = new Vector3(0, 0.5f, 0);
        cl.TextOffset = Vector3.zero;

        // Local to Chart anchored
        StoreChartPosRot(Bar.transform);

        Vector3 p1 = cl.OriginOffset;
        Vector3 p2 = -Bar.transform.forward * standardLabelLenght2;
        Vector3 p3 = Bar.transform.up * standardLabelLenght3;
        RestoreChartPosRot(Bar.transform);
        cl.SetPointOffset(p1, p2, p3);
    }

    /// <summary>
    /// The origin offset is the only independent offset in the context of a Bar Chart
    /// <param name="origin">X: Group Axis  Y: Vertical Axis  Z: Categorie Axis</param>
    /// </summary>
    public override void UpdateIveLabelOrigin(ChartLabel cl, Vector3 origin, float l2 = 0f, float l3 = 0f)
    {
        GameObject bar = GetIveLabelObject(cl);

        if (bar == null)
            return;

        // Only the first point is recomputed, through GetP1 from the bar's current transform; the
        // existing second and third offsets are kept.
        cl.OriginOffset = origin;

        // Local to Chart anchored
        StoreChartPosRot(Bar.transform);

        Vector3 p1 = GetP1(bar.transform, cl.OriginOffset);
        Vector3 p2 = cl.Point2Offset;
        Vector3 p3 = cl.Point3Offset;
        RestoreChartPosRot(Bar.transform);

        cl.SetPointOffset(p1, p2, p3);
    }

    public void UpdateAllIveLabelOrigin()
    {
        // Skipped while this component is inactive or disabled; otherwise each label is
        // re-anchored to its bar's current transform.
        if (!isActiveAndEnabled)
            return;

        foreach (var iveLabel in IveLabelCategories)
        {
            UpdateIveLabelOrigin(iveLabel, iveLabel.OriginOffset);
        }
    }

    /// <summary>
    /// The Point Offset is measured in local values of the chart, scale has to be multiplied with points offset to determine the correct offset
    /// </summary>
    public override void UpdateIveLabelPoint(ChartLabel cl, float l2, float l3)
    {
        // A null label is ignored. Point 1 is kept, and the label's own offset directions are
        // scaled by l2 and l3.
        if (cl == null)
            return;

        cl.GetOffsetDirection(out Vector3 dir, out Vector3 p2, out Vector3 p3);

        // Local to Chart anchored
        StoreChartPosRot(Bar.transform);
        Vector3 p1 = cl.Point1Offset;
        p2 = p2 * l2;
        p3 = p3 * l3;
        RestoreChartPosRot(Bar.transform);

        cl.SetPointOffset(p1, p2, p3);
    }

    public void UpdateColor(BelneTec.Category c)
    {
        if (c == null)
            return;
        // Updates both the bar material color and the legend label color for the category's
        // header.
        Bar.SetCategoryColor(c.Header, c.color);
        LegendLabelColor(c);
    }


    #region Animation Controls

    public void Stop()
    {
        // StopAllCoroutines halts every coroutine on this component, label scaling included;
        // StopAnimate then removes the chart's sliders.
        StopAllCoroutines();
        Bar.StopAnimate();
    }

    /// <summary>
    /// Running animation coroutine, kept so a new Play can stop it first; each animation clears it
    /// when it finishes.
    /// </summary>
    private IEnumerator animate;

    public enum AnimationMode
    {
        /// <summary>
        /// Animate from a single Y-Axis at the X-Axis without scaling Labels.
        /// </summary>
        Simple,
        /// <summary>
        /// Animate from a single Y-Axis at the X-Axis with scaling Labels.
        /// </summary>
        SimpleWithLabelScale,
        /// <summary>
        /// Animate DateIndex from lowest to highest or, if in range, from CurrentDateIndex.
        /// </summary>
        OverTime
    }
    /// <summary>
    /// Mode of the last started animation; EndAnimation uses it to decide how to finalize.
    /// </summary>
    public AnimationMode currentAnimation;

    /// <summary>
    /// Enables a possibility to react before an animation finishes.
    /// Use this to set the last value of current animation.
    /// </summary>
    /// <param name="setLastDate">Set to highest value of CurrentDateIndex. False sets lowest.</param>
    public void EndAnimation(bool setLastDate)
    {
        // Simple modes write the current date's values straight to the chart without legend
        // updates. OverTime jumps to the last or first date and updates the legend title and
        // values.
        switch (currentAnimation)
        {
            case AnimationMode.Simple:
            case AnimationMode.SimpleWithLabelScale:
                {
                    foreach (var value in Values)
                    {
                        if (value.Column.numeric.Count > CurrentDateIndex)
                            Bar.SetValue(value.Column.Category.Header, value.Group, value.Column.numeric[CurrentDateIndex]);
                    }
                }
                break;
            case AnimationMode.OverTime:
                {
                    int index = setLastDate ? MaxDateIndex : 0;
                    UpdateLegendTitle(index);
                    foreach (var value in Values)
                    {
                        if (value.Column.numeric.Count > index)
                        {
                            SetValue(value.Column, value.Group, index);
                        }
                    }
                }
                break;
        }
    }

    public IEnumerator Play(float duration, float labelInDuration, float labelOutDuration, AnimationMode mode)
    {
        ResetIveLabels();

        // A running animation is stopped before a new one starts, so this method runs only one at
        // a time.
        if (animate != null)
        {
            StopCoroutine(animate);
            animate = null;
        }

        switch (mode)
        {
            case AnimationMode.Simple:
                animate = Animate(duration);
                break;
            case AnimationMode.SimpleWithLabelScale:
                animate = Animate(duration, labelInDuration, labelOutDuration);
                break;
            case AnimationMode.OverTime:
                animate = AnimateOverTime(duration, labelInDuration, labelOutDuration);
                break;
            default:
                break;
        }

        // Unrecognized modes leave animate null, so nothing runs and currentAnimation keeps its
        // previous value.
        if (animate != null)
        {
            currentAnimation = mode;
            yield return StartCoroutine(animate);
        }
    }

    private IEnumerator AnimateOverTime(float duration, float labelInDuration, float labelOutDuration)
    {
        if (duration < 0)
        {
            yield break;
        }

        UpdateVerticalAxis(-1);
        yield return new WaitForFixedUpdate();

        // saving current IveLabel state
        if (IveLabel.Show)
        {
            IveLabelClearStored();
            int dateIndex = CurrentDateIndex;
            SetLastDate();
            StoreIveLabel(MaxDateIndex);
            SetDateIndex(dateIndex);
            StoreIveLabel(dateIndex);
            yield return StartCoroutine(ScaleIveLabel(labelOutDuration, dateIndex, false));
        }

        // for performance evaluation
        bool executedInTime = true;
        float estimatedMinDuration = duration;

        //This is used only as control variable of 'duration'
        int stepToTake = MaxDateIndex + 1;

        // Each date index is one step. Remaining time is split evenly over the remaining steps and
        // the measured step time is subtracted, so later steps absorb drift. Example: 10 s with
        // MaxDateIndex 4 gives 5 steps of 2 s; if the first takes 2.1 s, the rest share 7.9 s at
        // 1.975 s each.
        for (int index = 0; index <= MaxDateIndex; index++, stepToTake--)
        {
            UpdateLegendTitle(index);

            foreach (var value in Values)
            {
                if (value.Column.numeric.Count > index)
                {
                    SetValue(value.Column, value.Group, index);
                }
            }

            float stepRequestDuration = duration / stepToTake;
            float stepStartTime = Time.time;

            // Counts frame deltas until the request is met; a request of zero or less yields no
            // frame.
            for (float t = 0; t < stepRequestDuration; t += Time.deltaTime)
            {
                yield return null;
            }

            float stepDuration = Time.time - stepStartTime;

            // A step outlasted the whole remaining duration before the last step. Example:
            // remaining 0.5 s, step took 0.8 s at index 2 of 4, so the estimate grows by 0.8 * 2 +
            // 0.3 = 1.9 s.
            if (stepToTake > 1 && stepDuration > duration)
            {
                executedInTime = false;
                estimatedMinDuration += (stepDuration) * (MaxDateIndex - index);
                estimatedMinDuration += (stepDuration - duration);
            }

            duration -= stepDuration;
        }

        if (IveLabel.Show)
        {
            // Labels scale back in at the last date.
            yield return StartCoroutine(ScaleIveLabel(labelInDuration, MaxDateIndex, true));
        }

        animate = null;

        // The estimated minimum duration is reported only when some step overran.
        if (!executedInTime)
        {
            Engine.Message($"Estimated Min Duration at {IVE_Main.ForceRenderRate.Rate} fps = {estimatedMinDuration}");
        }
    }

    private IEnumerator Animate(float duration)
    {
        if (duration < 0)
        {
            yield break;
        }

        // Without label scaling: update the axis for the current date, wait one frame, start the
        // bar animation and wait its duration.
        UpdateVerticalAxis(CurrentDateIndex);
        yield return null;
        Bar.Animate(duration);
        yield return new WaitForSeconds(duration);

        animate = null;
    }

    private IEnumerator Animate(float duration, float labelInDuration, float labelOutDuration)
    {
        if (duration < 0)
        {
            yield break;
        }

        UpdateVerticalAxis(CurrentDateIndex);
        yield return null;

        // Labels are stored and scaled out before the bar animation and scaled back in after, all
        // at the current date index.
        if (IveLabel.Show)
        {
            IveLabelClearStored();
            StoreIveLabel(CurrentDateIndex);
            yield return StartCoroutine(ScaleIveLabel(labelOutDuration, CurrentDateIndex, false));
        }

        Bar.Animate(duration);
        yield return new WaitForSeconds(duration);

        if (IveLabel.Show)
        {
            yield return StartCoroutine(ScaleIveLabel(labelInDuration, CurrentDateIndex, true));
        }

        animate = null;
    }

    /// <summary>
    /// [0.0..1.0] handles time settings.
    /// </summary>
    /// <param name="time"></param>
    /// <param name="mode"></param>
    public void Play(float time, AnimationMode mode)
    {
        // Scrubs to a fraction of the animation. Simple modes set each current-date value to
        // (value - chart minimum) * time; value 50, minimum 10 and time 0.5 give 20. OverTime uses
        // index Mathf.RoundToInt(time * MaxDateIndex), which rounds halves to even, so time 0.5
        // with MaxDateIndex 5 gives 2.
        currentAnimation = mode;
        switch (mode)
        {
            case AnimationMode.Simple:
            case AnimationMode.SimpleWithLabelScale:
                {
                    double min = Bar.GetMinValue();
                    foreach (var value in Values)
                    {
                        if (value.Column.numeric.Count <= CurrentDateIndex)
                            continue;
                        double cValue = value.Column.numeric[CurrentDateIndex] - min;
                        Bar.SetValue(value.Column.Category.Header, value.Group, (float)cValue * time);
                    }
                }
                break;
            case AnimationMode.OverTime:
                {
                    ScaleIveLabel(0);
                    UpdateVerticalAxis(-1);

                    int index = Mathf.RoundToInt(time * MaxDateIndex);
                    UpdateLegendTitle(index);
                    foreach (var value in Values)
                    {
                        if (value.Column.numeric.Count > index)
                        {
                            SetValue(value.Column, value.Group, index);
                        }
                    }
                }
                break;
        }
    }

    protected override void SetValue()
    {
        // Applies the current date index to every tracked value with data, updating the legend
        // title and per-category text.
        UpdateLegendTitle();
        foreach (var value in Values)
        {
            if (value.Column.numeric.Count > CurrentDateIndex)
            {
                Bar.SetValue(value.Column.Category.Header, value.Group, value.Column.numeric[CurrentDateIndex]);
                LegendCategoryText(value.Column, CurrentDateIndex);
            }
        }
    }
    #endregion

    private void FixedUpdate()
    {
        // Runs every physics step, so labels follow their bars while values change.
        UpdateAllIveLabelOrigin();
    }
}
