/*
 * Drives a world-space pie chart from cluster and CSV column data, keeping its slices, its legend
 * and one callout label per category in step. Start prepares the Pie wrapper and subscribes Redraw
 * to the chart's redraw event. SetFromCluster applies the pie's shape settings, and the Create
 * coroutine fills the categories and then builds the legend and labels. Each label's anchor comes
 * from its category's direction and radius, and its segment directions are rotated by the change
 * in start angle since LastStartAngle. Playback either sweeps AngleSpan up to 360 or steps through
 * the date indices, and the animate field holds the running coroutine until it ends.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ChartAndGraph;
using UnityEngine;

public class IVE_Pie_Manager : IVE_AnyChart_Manager
{
    public IVE_Pie Pie;

    public WorldSpacePieChart PieChart { get; protected set; }

    /// <summary>
    /// Holds the coroutine started by Play, or null when no animation runs. Play and Stop stop it,
    /// and FixedUpdate skips the item-label toggle while it is set.
    /// </summary>
    IEnumerator animate;
    public enum AnimationMode { AngleSpan, OverTime };
    /// <summary>
    /// Mode of the last Play call. EndAnimation reads it to choose which final state to restore.
    /// </summary>
    public AnimationMode currentAnimation;

    public BelneTec.PieCategoryType Type = BelneTec.PieCategoryType.SMOOTH_EDGE;

    // The following is for updated parameters from editor
    public bool UpdateFromEditor;

    /// <summary>
    /// Start angle that label directions were last laid out against. GetOffsetDirection rotates by
    /// the difference between Pie.StartAngle and this value.
    /// </summary>
    public float LastStartAngle;

    /// <summary>
    /// Hides the base Start and calls it first. Pie.Init runs before itemLabels is read, and
    /// PieChart is taken only after SetPrefab has applied Type.
    /// </summary>
    protected new void Start()
    {
        base.Start();

        Pie.Init();
        ItemLabel = Pie.itemLabels;

        Pie.SetPrefab((int)Type);
        PieChart = Pie.PieChart;
        PieChart.OnRedraw.AddListener(Redraw);
    }

    public override void SetFromCluster(BelneTec.Cluster cluster, bool checkForEqual)
    {
        // The incoming cluster is copied into CurrentCluster before SetChartMode reads its
        // PieSetting. The base class is called only after that.
        if (checkForEqual && cluster.Equals(CurrentCluster))
            return;

        CurrentCluster.CopyFrom(cluster);
        SetChartMode();
        base.SetFromCluster(cluster, checkForEqual);
    }

    private void SetChartMode()
    {
        ChartMode = CurrentCluster.PieSetting.Mode;
        // A fresh PieSetting supplies the defaults, so only CUSTOM mode takes the cluster's own
        // settings.
        var ps = new BelneTec.PieSetting();
        if (ChartMode == BelneTec.SettingsMode.CUSTOM)
            ps.CopyFrom(CurrentCluster.PieSetting);

        // The prefab is swapped only when the requested type differs from the current one.
        if (Type != ps.Type) {
            Type = ps.Type;
            Pie.SetPrefab((int)Type);
        }

        // With UpdateFromEditor set, the chart's current angle is kept, so labels later rotate by
        // the change. For example, a chart at 30 with a setting of 90 keeps 30. Otherwise the new
        // rounded angle is stored, giving no rotation.
        LastStartAngle = UpdateFromEditor ? LastStartAngle = PieChart.StartAngle : LastStartAngle = Mathf.RoundToInt(ps.StartAngle);
        PieChart.StartAngle = Mathf.RoundToInt(ps.StartAngle);
        PieChart.Radius = ps.Radius;
        
        // Keeps the hole no larger than the pie: a radius of 2 with a torus radius of 3 becomes 2.
        if (ps.TorusRadius > PieChart.Radius)
            ps.TorusRadius = PieChart.Radius;

        PieChart.TorusRadius = ps.TorusRadius;
        PieChart.Extrusion = ps.Extrusion;
        PieChart.OuterDepth = ps.OuterDepth;
        PieChart.InnerDepth = ps.InnerDepth;
    }

    //----- Dynamically Adding & Removing Category -----//

    public void Clear()
    {
        base.Clear();

        Pie.Clear();
    }

    /// <summary>
    /// Coroutine that rebuilds everything. When categories were added, it waits until the pie
    /// reports as many categories as Values holds. The legend sits 0.8 above the pie radius, and
    /// the last date is selected at the end.
    /// </summary>
    public IEnumerator Create(string title = "")
    {
        Clear();

        var cols = CreateCategory();
        if (cols.Count > 0)
            yield return new WaitUntil(() => (Pie.TotalCategories() == Values.Count));

        Title = title;
        CreateLegend();
        ChartLegend.WorldPosition = new Vector3(0f, 0.8f + Pie.Radius, 0f);

        CreateIveLabels(cols);
        SetAllDefaultIveLabel();

        CurrentDateIndex = MaxDateIndex;
    }

    /// <summary>
    /// Editor-driven updates relayout the labels at once. Otherwise the relayout is deferred by one
    /// frame through RedrawDelay.
    /// </summary>
    protected new void Redraw()
    {
        base.Redraw();

        if (UpdateFromEditor) {
            RedrawAction();
            return;
        }

        StartCoroutine(RedrawDelay());
    }

    IEnumerator RedrawDelay()
    {
        yield return null;

        RedrawAction();
    }

    /// <summary>
    /// Reapplies each label's own OriginOffset, so anchors follow the current geometry while the
    /// segment lengths are kept.
    /// </summary>
    void RedrawAction()
    {
        foreach (var cl in IveLabelCategories) {
            UpdateIveLabelOrigin(cl, cl.OriginOffset);
        }
    }

    private void AddLegend(List<BelneTec.CsvColumn> cols)
    {
        foreach (var col in cols)
        {
            ChartLegend.AddLegend(col.Category.Header, col.Category.Label, col.Category.Label, col.Category.GetColor());
        }
    }

    /// <summary>
    /// Reloads data and returns an empty list when there are no chart points. Hidden columns and
    /// those without percentages are skipped. Each slice starts at its column's latest percentage,
    /// and a value is recorded only when Pie.AddCategory succeeds.
    /// </summary>
    private List<BelneTec.CsvColumn> CreateCategory()
    {
        var addedCols = new List<BelneTec.CsvColumn>();

        GetData();
        if (GetChartPoints() == 0)
            return addedCols;

        Pie.PieChart.DataSource.StartBatch();

        foreach (var col in Columns)
        {
            if (!col.Category.show || col.percentage.Count <= 0)
                continue;

            if (Pie.AddCategory(col.Category.Label, col.percentage.Last(), col.Category.GetColor()))
            {
                // DeepCopy stores a snapshot of the column with the value, so later edits to
                // Columns don't change it.
                var v = new CurrentValue { Category = col.Category.Label, Column = col.DeepCopy(), Value = col.percentage.Last() };
                Values.Add(v);
                addedCols.Add(col);
            }
        }

        Pie.PieChart.DataSource.EndBatch();

        return addedCols;
    }

    /// <summary>
    /// Adds new categories to the existing chart without clearing it, then creates legend entries
    /// and labels for just those columns.
    /// </summary>
    private void AddCategory()
    {
        var addedCols = CreateCategory();
        if (addedCols.Count == 0)
            return;

        AddLegend(addedCols);
        CreateIveLabels(addedCols);
    }

    /// <summary>
    /// Stops if the pie refuses the removal. Otherwise it drops the legend entry, the label found
    /// by header and the value, then regenerates the chart. After one frame, IveLabelRemainder runs
    /// for any labels that are left.
    /// </summary>
    private IEnumerator RemoveCategory(CurrentValue value)
    {
        if (!Pie.RemoveCategory(value.Category))
            yield break;

        ChartLegend.RemoveLegend(value.Column.Header);

        var cl = IveLabelCategories.Find(x => x.Header == value.Column.Header);
        if (cl != null)
        {
            IveLabelCategories.Remove(cl);
            DestroyImmediate(cl.gameObject);
        }

        Values.Remove(value);

        Pie.PieChart.GenerateChart();

        if (IveLabelCategories.Count == 0)
            yield break;

        yield return null;
        IveLabelRemainder();
    }

    public void RenameCategory(string prevName, string newName)
    {
        // Only the first label with the old name is renamed, because of the break. Below, every
        // matching value is renamed.
        foreach (var cl in IveLabelCategories)
        {
            if (cl.Category == prevName)
            {
                cl.Category = newName;
                break;
            }
        }

        for (int i = 0; i < Values.Count; i++)
        {
            var v = Values[i];
            if (v.Category == prevName)
            {
                v.Category = newName;
                v.Column.Category.Label = newName;
                // Assigned back into the list so the change holds even when CurrentValue is a
                // value type.
                Values[i] = v;
            }
        }

        ChartLegend.RenameCategory(prevName, newName);
        Pie.RenameCategory(prevName, newName);
    }

    private void CreateIveLabels(List<BelneTec.CsvColumn> cols)
    {
        // Item-label depth is zeroed and the chart regenerated while the labels are created. The
        // chart pose is stored and restored around creation, and the depth is restored at the end.
        float depthTemp = Pie.itemLabels.Location.Depth;
        Pie.itemLabels.Location.Depth = 0f;
        Pie.PieChart.GenerateChart();

        StoreChartPosRot(Pie.transform);

        foreach (var col in cols) {
            var cl = CreateIveLabel(col);
            IveLabelCategories.Add(cl);
        }

        RestoreChartPosRot(Pie.transform);

        IveLabelRemainder();

        Pie.itemLabels.Location.Depth = depthTemp;
    }

    /// <summary>
    /// Creates a label with the category's colours and the last abscissa values, shows the last
    /// numeric entry, and anchors it at the rim (origin y 1) under this object.
    /// </summary>
    private ChartLabel CreateIveLabel(BelneTec.CsvColumn cc)
    {
        var clp = new BelneTec.ChartLabelParameter { header = cc.Category.Header, label = cc.Category.Label, pointColor = cc.Category.GetColor(), lineColor = cc.Category.GetColor() };
        clp.SetLastValues(Abscissa);
        var cl = BelneTec.Utils.AddIveLabel(clp);

        SetIveLabelValue(cl, cc.numeric.Count - 1);

        cl.OriginOffset = new Vector3(0f, 1.0f, 0f);
        cl.transform.SetParent(transform);

        return cl;
    }

    //----- Activating IVE-Label -----//

    public override void UpdateClusterIveLabelCategories(BelneTec.Cluster cluster)
    {
        base.UpdateClusterIveLabelCategories(cluster);

        // After cluster label categories are applied, editor mode ends, so redraws are deferred
        // again and LastStartAngle follows the settings.
        UpdateFromEditor = false;
    }

    public override void SetAllDefaultIveLabel()
    {
        foreach (var cl in IveLabelCategories)
        {
            SetDefaultIveLabel(cl);
        }
    }

    /// <summary>
    /// Resets the label but keeps its visibility, then anchors it at the rim.
    /// </summary>
    public override void SetDefaultIveLabel(ChartLabel cl)
    {
        cl.StoreShow();
        cl.Reset();
        cl.RestoreShow();

        cl.OriginOffset.y = cl.LastOriginOffset.y = 1f;
        cl.TextOffset = Vector3.zero;

        StoreChartPosRot(Pie.transform);

        var dir = Pie.GetCategoryDirection(cl.Category);
        var l1 = Pie.GetCategoryRadius(cl.Category);
        // Example: extrusion 0.2 and radius 2 put p1 at 2.2 along the slice direction. The second
        // segment is a third of the radius (about 0.67) outward, and the third has zero length.
        var p1 = (PieChart.Extrusion + cl.OriginOffset.y * l1) * dir.normalized;
        var l2 = dir.normalized * l1 / 3f;
        var l3 = Vector3.zero;

        RestoreChartPosRot(Pie.transform);

        cl.SetPointOffset(p1, l2, l3);
    }

    /// <summary>
    /// Rotates an IVE-Label offset direction by the change of the pie's start angle.
    /// </summary>
    /// <param name="clDir">direction before rotation</param>
    /// <returns>the rotated, normalized direction</returns>
    private Vector3 GetOffsetDirection(Vector3 clDir)
    {
        // Rotates about z by the angle change. With a change of 90°, the direction (1,0,z) becomes
        // about (0,1,z), and the result is then normalized.
        float theta = (Pie.StartAngle - LastStartAngle) * Mathf.Deg2Rad;
        var newDir = new Vector3(clDir.x * Mathf.Cos(theta) - clDir.y * Mathf.Sin(theta), clDir.x * Mathf.Sin(theta) + clDir.y * Mathf.Cos(theta), clDir.z);
        return newDir.normalized;
    }

    /// <summary>
    /// Keeps the current anchor and rebuilds only the second and third segments from the given
    /// lengths and the rotated directions.
    /// </summary>
    public override void UpdateIveLabelPoint(ChartLabel cl, float l2, float l3)
    {
        if (cl == null)
            return;

        cl.GetOffsetDirection(out var p1, out var l2Dir, out var l3Dir);
        l2Dir = GetOffsetDirection(l2Dir);
        l3Dir = GetOffsetDirection(l3Dir);

        StoreChartPosRot(Pie.transform);

        var p1Offset = cl.Point1Offset;
        var l2Offset = l2Dir * l2;
        var l3Offset = l3Dir * l3;

        RestoreChartPosRot(Pie.transform);

        cl.SetPointOffset(p1Offset, l2Offset, l3Offset);
    }

    private void UpdateIveLabelOrigin(ChartLabel cl, Vector3 origin)
    {
        cl.GetOffsetLenght(out var l2, out var l3);
        UpdateIveLabelOrigin(cl, origin, l2, l3);
    }

    public override void UpdateIveLabelOrigin(ChartLabel cl, Vector3 origin, float l2, float l3)
    {
        if (cl == null)
            return;

        // calculate minimum origin value
        var catRadius = Pie.GetCategoryRadius(cl.Category);
        // The smallest allowed origin is the torus-to-radius ratio, so the anchor never sits in
        // the hole. A torus of 0.5 over a radius of 2 raises an origin of 0.1 to 0.25.
        var extRatio = Pie.GetCategoryTorusRadius(cl.Category) / catRadius;
        if (origin.y < extRatio)
            origin.y = extRatio;

        cl.OriginOffset = origin;

        cl.GetOffsetDirection(out var p1, out var l2Dir, out var l3Dir);
        l2Dir = GetOffsetDirection(l2Dir);
        l3Dir = GetOffsetDirection(l3Dir);

        StoreChartPosRot(Pie.transform);

        var pDir = Pie.GetCategoryDirection(cl.Category);
        var p1Offset = (PieChart.Extrusion + cl.OriginOffset.y * catRadius) * pDir.normalized;

        // An anchor inside the rim is moved to the front face, at minus half the outer depth
        // scaled by the z scale.
        if (cl.OriginOffset.y < 1f)
            p1Offset.z = -(Pie.PieChart.OuterDepth * Pie.transform.localScale.z) / 2f;

        Vector3 l2Offset;
        // Moving from the rim to inside sends the second segment straight along -z. Moving back to
        // the rim uses the p1 direction, and any other case uses the rotated direction.
        // LastOriginOffset is updated at the end so the next call can detect these crossings.
        if (cl.OriginOffset.y < 1f && Mathf.Approximately(cl.LastOriginOffset.y, 1f))
        {
            l2Offset = Vector3.zero;
            l2Offset.z -= l2;
        }
        else if (Mathf.Approximately(cl.OriginOffset.y, 1f) && cl.LastOriginOffset.y < 1f)
        {
            l2Offset = p1 * l2;
        }
        else
        {
            l2Offset = l2Dir * l2;
        }

        var l3Offset = l3Dir * l3;

        RestoreChartPosRot(Pie.transform);

        cl.SetPointOffset(p1Offset, l2Offset, l3Offset);
        cl.LastOriginOffset = cl.OriginOffset;
    }

    //----- Toggling Item-Label -----//

    private void ItemLabelsStatus()
    {
        // The text controller is toggled only when its active state differs from ShowItemLabels.
        if (Pie && Pie.TextController && Pie.TextController.gameObject.activeInHierarchy != ShowItemLabels)
            Pie.TextController.gameObject.SetActive(ShowItemLabels);
    }

    //----- Animate Methods -----//

    public IEnumerator Play(float duration, float labelInDuration, float labelOutDuration, AnimationMode mode)
    {
        if (animate != null)
        {
            StopCoroutine(animate);
            // An interrupted sweep had Redraw unsubscribed, so the labels are reset and Redraw
            // re-registered. Removing it first avoids adding a second copy.
            if (currentAnimation == AnimationMode.AngleSpan)
            {
                ResetIveLabels();
                PieChart.OnRedraw.RemoveListener(Redraw);
                PieChart.OnRedraw.AddListener(Redraw);
            }
            animate = null;
        }

        currentAnimation = mode;
        switch (currentAnimation)
        {
            case AnimationMode.AngleSpan:
                animate = AngleSpanAnimation(duration, labelInDuration, labelOutDuration);
                break;
            case AnimationMode.OverTime:
                animate = OverTimeAnimation(duration);
                break;
            default:
                break;
        }

        if (animate != null)
        {
            currentAnimation = mode;
            yield return StartCoroutine(animate);
        }
    }

    /// <summary>
    /// Scrubs to a normalized time. AngleSpan maps 0.5 to 180°. For OverTime with MaxDateIndex 4,
    /// 0.5 gives 2.5, and Mathf.RoundToInt rounds that to 2.
    /// </summary>
    public void Play(float time, AnimationMode mode)
    {
        currentAnimation = mode;
        switch (mode)
        {
            case AnimationMode.AngleSpan:
                Pie.PieChart.AngleSpan = Mathf.Lerp(0f, 360f, time);
                break;
            case AnimationMode.OverTime:
                int max = MaxDateIndex + 1;
                int index = Mathf.RoundToInt(time * max);
                SetDateIndex(index);
                break;
        }
    }

    /// <summary>
    /// Stops any running animation, then snaps to its final state through EndAnimation.
    /// </summary>
    public void Stop()
    {
        if (animate != null)
        {
            StopCoroutine(animate);
            if (currentAnimation == AnimationMode.AngleSpan)
            {
                ResetIveLabels();
                PieChart.OnRedraw.RemoveListener(Redraw);
                PieChart.OnRedraw.AddListener(Redraw);
            }
            animate = null;
        }

        EndAnimation();
    }

    public void EndAnimation()
    {
        switch (currentAnimation)
        {
            case AnimationMode.AngleSpan:
                Pie.PieChart.AngleSpan = 360f;
                break;
            case AnimationMode.OverTime:
                SetLastDate();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// A non-positive duration ends at once. Otherwise every date from 0 to MaxDateIndex is shown
    /// in turn. A duration of 4 with MaxDateIndex 4 shows 5 dates, 1 second each.
    /// </summary>
    IEnumerator OverTimeAnimation(float duration)
    {
        if (duration <= 0f)
        {
            animate = null;
            yield break;
        }

        SetFirstDate();

        for (int i = 0; i <= MaxDateIndex; i++)
        {
            SetDateIndex(i);

            // Each date waits duration divided by MaxDateIndex seconds; a single date (index 0)
            // waits the whole duration.
            yield return new WaitForSeconds(duration / Mathf.Max(1, MaxDateIndex));
        }

        animate = null;
    }

    /// <summary>
    /// Redraw is unsubscribed during the sweep. Shown labels scale out first, then the pie animates
    /// over spanDuration. Once AngleSpan reaches 360, the labels scale back in and Redraw is
    /// subscribed again.
    /// </summary>
    IEnumerator AngleSpanAnimation(float spanDuration, float labelInDuration, float labelOutDuration)
    {
        if (spanDuration <= 0f)
        {
            animate = null;
            yield break;
        }

        PieChart.OnRedraw.RemoveListener(Redraw);

        if (IveLabel.Show)
        {
            IveLabelClearStored();
            StoreIveLabel(CurrentDateIndex);
            yield return StartCoroutine(ScaleIveLabel(labelOutDuration, CurrentDateIndex, false));
        }

        Pie.PieChart.AngleSpan = 360f;
        Pie.Animation.AnimationTime = spanDuration;
        Pie.Animation.Animate();

        yield return new WaitWhile(() => Pie.PieChart.AngleSpan < 360f);

        if (IveLabel.Show)
        {
            yield return StartCoroutine(ScaleIveLabel(labelInDuration, CurrentDateIndex, true));
        }

        PieChart.OnRedraw.AddListener(Redraw);

        animate = null;
    }

    /// <summary>
    /// Pushes each category's percentage at CurrentDateIndex. Categories with too few entries keep
    /// their previous value.
    /// </summary>
    protected override void SetValue()
    {
        UpdateLegendTitle();

        foreach (var val in Values)
        {
            if (val.Column.percentage.Count > CurrentDateIndex)
            {
                Pie.PieChart.DataSource.SetValue(val.Column.Category.Label, val.Column.percentage[CurrentDateIndex]);
                LegendCategoryText(val.Column, CurrentDateIndex);
            }
        }
    }

    //----- Updating Values -----//

    public void UpdateColor(BelneTec.Category c)
    {
        if (c == null)
            return;

        Pie.SetCategoryColor(c.Label, c.color);
        LegendLabelColor(c);
    }

    /// <summary>
    /// Item-label visibility is left untouched while an animation runs.
    /// </summary>
    private void FixedUpdate()
    {
        if (animate != null)
            return;

        ItemLabelsStatus();
    }
}
