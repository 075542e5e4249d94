/*
 * Builds and drives a 3D line or box chart from column data and keeps its legend and value labels
 * in step with it. Create clears the chart, lets CreateGraph load the columns, size the vertical
 * axis and add one depth-stacked category per shown column, then builds the legend and one label
 * per category on the following frame. SetFromCluster copies a cluster's settings and re-applies
 * to the existing categories only those that differ. Each label sits at a data point whose world
 * position is worked out between StoreChartPosRot and RestoreChartPosRot on the graph transform.
 * Values, Columns, IveLabelCategories and CurrentDateIndex are state shared with the base class,
 * and Play, Animate and Stop coordinate through the animate coroutine field.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using ChartAndGraph;
using ChartAndGraph.DataSource;

/// <summary>
/// SI OCCUPA DI MOSTRARE E GESTIRE I GRAFICI
/// </summary>
public class IVE_Graph_Manager : IVE_AnyChart_Manager
{
    /// <summary>
    /// Checked against the cluster's setting in SetChartMode; when it differs, the new thickness is
    /// applied to every category in Values.
    /// </summary>
    [Range(0.01f, 1.0f)] public double LineThickness = 0.2;
    [Range(0.01f, 1.0f)] public double PointSize = 0.3;
    /// <summary>
    /// When SetChartMode finds a different type, the prefab of every existing category is swapped.
    /// </summary>
    public BelneTec.GraphCategoryType Type = BelneTec.GraphCategoryType.BOX_LINE;
    public IVE_Graph Graph;
    /// <summary>
    /// Read when categories are created: a curve gets 4 segments per curve, a straight line gets 1.
    /// </summary>
    public bool IsCurve;

    /// <summary>
    /// Profondità delle categorie del grafico
    /// </summary>
    [Range(0f, 2f)] public float Depth = 0.5f;

    /// <summary>
    /// Inizializzazioni dei dati collagati all'oggetto di Unity.
    /// </summary>
    new protected void Start()
    {
        base.Start();
        
        // The child named "3DGraph" must exist, because Find returns null for a missing child and
        // GetComponent would then throw.
        ItemLabel = transform.Find("3DGraph").GetComponent<ItemLabels>();
        Graph.Init();
        Graph.SetDepth(Depth);
        // Redraw is subscribed so that labels are moved again every time the chart redraws.
        Graph.GraphChart.OnRedraw.AddListener(Redraw);
        EnableLegend(ShowLegend);
    }

    public new void Clear()
    {
        base.Clear();
        Graph.Clear();
        // Resets the swap cursor so MoveCategory on a rebuilt chart starts from its first
        // category.
        moveCategoryIndex = 0;
    }

    public override void SetFromCluster(BelneTec.Cluster cluster, bool checkForEqual)
    {
        // With checkForEqual set, an identical cluster does nothing; without it, the settings are
        // re-applied even when nothing changed.
        if (checkForEqual && cluster.Equals(CurrentCluster))
            return;

        // CurrentCluster is updated first because SetChartMode reads the mode and settings from
        // it.
        CurrentCluster.CopyFrom(cluster);

        SetChartMode();
        base.SetFromCluster(cluster, checkForEqual);
    }

    private void SetChartMode()
    {
        ChartMode = CurrentCluster.GraphSetting.Mode;
        // Outside CUSTOM mode the settings come from a freshly constructed Cluster, so the chart
        // goes back to that object's defaults.
        BelneTec.Cluster cluster = new BelneTec.Cluster();

        if (ChartMode == BelneTec.SettingsMode.CUSTOM)
            cluster.CopyFrom(CurrentCluster);

        if (Type != cluster.GraphSetting.Type)
        {
            Type = cluster.GraphSetting.Type;
            foreach (CurrentValue c in Values)
                Graph.UpdatePrefab(c.Category, Type);
        }

        IsCurve = cluster.GraphSetting.IsCurve;

        if (LineThickness != cluster.GraphSetting.LineThickness)
        {
            LineThickness = cluster.GraphSetting.LineThickness;
            foreach (CurrentValue c in Values)
                Graph.SetCategoryLine(c.Category, LineThickness);
        }

        if (PointSize != cluster.GraphSetting.PointSize)
        {
            PointSize = cluster.GraphSetting.PointSize;
            foreach (CurrentValue c in Values)
                Graph.SetCategoryPoint(c.Category, PointSize);
        }

        // Categories are restacked at multiples of Depth in Values order; Depth 0.5 with three
        // categories gives depths 0, 0.5 and 1.0.
        if (Depth != cluster.GraphSetting.Depth)
        {
            Depth = cluster.GraphSetting.Depth;
            double depth = 0;

            foreach (CurrentValue c in Values)
            {
                Graph.SetCategoryDepth(c.Column.Category.Label, depth);
                depth += Depth;
            }

            // After the per-category depths change, the overall depth and position are updated and
            // Redraw moves the labels to match.
            Graph.SetDepth(Depth);
            Graph.SetLocalPosition();
            Redraw();
        }

        // Axis settings are copied on every call, whether or not they changed.
        Graph.CommonAxis = cluster.CommonAxis;
        Graph.HorizontalCurrent = cluster.Horizontal;
        Graph.VerticalCurrent = cluster.Vertical;
    }

    /// <summary>
    /// Aggiorna la posizione delle label che indicano la posizione corrente all'apertura del grafico all'ultimo 
    /// valore
    /// </summary>
    public void Redraw()
    {
        base.Redraw();

        // Labels are matched to columns by category label, and a label is moved only when the
        // abscissa reports IsAbscissaType.
        for (int i = 0; i < IveLabelCategories.Count; i++)
        {
            BelneTec.CsvColumn column = Columns.Find(x => x.Category.Label == IveLabelCategories[i].Category);

            if (column != null && Abscissa.IsAbscissaType)
                UpdateIveLabelPoint(IveLabelCategories[i], column.numeric[CurrentDateIndex]);
        }
    }

    /// <summary>
    /// A coroutine. The graph is built on the current frame and the legend and labels after one
    /// yield, on the next frame.
    /// </summary>
    public IEnumerator Create(string title = "")
    {
        Clear();
        CreateGraph();
        Title = title;
        yield return null;

        // The legend is placed at x -0.5 and at a height of 1 plus half the graph height.
        CreateLegend();

        //metto la legenda al centro
        ChartLegend.WorldPosition = new Vector3(-.5f, 1 + Graph.GetHeight() / 2, 0);
        CreateIveLabels();
    }

    public void CreateGraph()
    {
        // GetData fills Columns and Abscissa; with no abscissa nothing is built.
        GetData(BarChartMaterial);
        if (Abscissa == null)
            return;

        // Columns are sorted ascending by Size[1], the value SetAxisSize treats as a column's
        // maximum, so this order sets the depth order of the categories.
        Columns = Columns.OrderBy(x => x.Size[1]).ToList();
        SetAxisSize();
        CreateCategory();
    }

    private void SetAxisSize()
    {
        // The range covers shown columns only; columns [2,10] and [-1,6] give vOrigin -1 and vSize
        // 10.
        vOrigin = float.MaxValue;
        vSize = float.MinValue;
        int totColumns = 0;
        foreach (BelneTec.CsvColumn c in Columns)
        {
            if (c.Category.show)
            {
                vOrigin = Mathf.Min(vOrigin, c.Size[0]);
                vSize = Mathf.Max(vSize, c.Size[1]);
                totColumns++;
            }
        }

        // With no shown column the graph's data axes are not initialised.
        if (totColumns == 0)
            return;      

        // SetVerticalAxis may adjust both bounds and returns the unit step; the column count is
        // fixed at 5.
        SetVerticalAxis(out float unit, ref vSize, ref vOrigin);
        int columnNumber = 5;

        Graph.InitDataGraph(AxisDateFormat, vOrigin, vSize, unit, columnNumber);
    }

    void CreateCategory()
    {        
        // One settings object is shared by every AddCategory call, and only its Depth changes
        // between calls.
        BelneTec.GraphSetting gc = new BelneTec.GraphSetting() { Type = Type, IsCurve = IsCurve, SegmentsPerCurve = (IsCurve) ? 4 : 1, LineThickness = LineThickness, PointSize = PointSize };
        float depth = 0;

        foreach (BelneTec.CsvColumn c in Columns)
        {
            if (c.Category.show && c.numeric.Count > 0)
            {
                gc.Depth = depth;

                if (Graph.AddCategory(Abscissa, c, gc))
                {
                    // Depth advances only when AddCategory accepts the column, so a rejected
                    // column leaves no gap in the stack.
                    depth += Depth;
                    // The current value is the column's last number, and the column is deep-copied
                    // into the entry.
                    CurrentValue v = new CurrentValue { Category = c.Category.Label, Value = c.numeric[c.numeric.Count - 1], Column = c.DeepCopy() };

                    Values.Add(v);
                }
            }
        }

        Graph.SetLocalPosition();
    }

    /// <summary>
    /// Crea l'iveLabel nella posizione corrente
    /// </summary>
    private void CreateIveLabels()
    {
        // Labels start at the last date index; a negative index means no data, so no labels are
        // made.
        CurrentDateIndex = MaxDateIndex;

        if (CurrentDateIndex < 0)
            return;

        foreach (CurrentValue v in Values)
            IveLabelCategories.Add(CreateIveLabel(v.Column, CurrentDateIndex));

        EnableLables();
    }

    /// <summary>
    /// Crea le label posizionate da IveLabelParameter passata come parametro
    /// </summary>
    private ChartLabel CreateIveLabel(BelneTec.CsvColumn cc, int index)
    {
        // A negative index is clamped to 0; an index past the abscissa or the column returns a
        // label built from default parameters, not placed at a point.
        if (index < 0)
            index = 0;

        if (index >= Abscissa.AbscissaCount() || index >= cc.numeric.Count)
            return BelneTec.Utils.AddIveLabel(new BelneTec.ChartLabelParameter());

        // p1 is the data point, p2 an offset back along the graph's forward axis and p3 an offset
        // up, each of a standard length.
        StoreChartPosRot(Graph.transform);

        Vector3 p1 = GetPointWorldPos(cc.Category.Label, index, cc.numeric[index]);
        Vector3 p2 = -Graph.transform.forward * standardLabelLenght2;
        Vector3 p3 = Graph.transform.up * standardLabelLenght3;

        BelneTec.ChartLabelParameter cp = new BelneTec.ChartLabelParameter
        {
            header = cc.Category.Header,
            label = cc.Category.Label,
            pointColor = cc.Category.GetColor(),
            lineColor = cc.Category.GetColor(),
            p1pos = p1,
            p2pos = p2,
            p3pos = p3
        };

        cp.SetValues(Abscissa, index);
        ChartLabel ilp = BelneTec.Utils.AddIveLabel(cp);

        ilp.Index = index;
        SetIveLabelValue(ilp, index);

        ilp.transform.SetParent(transform);
        RestoreChartPosRot(Graph.transform);

        return ilp;
    }

    /// <summary>
    /// Aggiorna la posizione delle label all'indice passato
    /// </summary>
    private void SetIveLabelIndex(int index)
    {
        // Same clamping as CreateIveLabel, but an out-of-range index leaves every label where it
        // is.
        if (index < 0)
            index = 0;


        if (index >= Abscissa.AbscissaCount())
            return;

        StoreChartPosRot(Graph.transform);

        foreach (ChartLabel ilc in IveLabelCategories)
        {
            // Columns are matched by Header. A label whose header is missing from Columns stays
            // where it was.
            BelneTec.CsvColumn column = Columns.Find(x => x.Header == ilc.Header);

            // A label is also left in place when its column has no value at this index.
            if(column != null && index < column.numeric.Count)
            {
                Vector3 p1 = GetPointWorldPos(column.Category.Label, index, column.numeric[index]);
                Vector3 p2 = ilc.Point2Offset;
                Vector3 p3 = ilc.Point3Offset;

                ilc.SetPointOffset(p1, p2, p3);
            }            
        }

        RestoreChartPosRot(Graph.transform);
    }

    /// <summary>
    /// Resetta la posizione della ilc passata con parametro
    /// </summary>
    public override void SetDefaultIveLabel(ChartLabel cl)
    {
        // A label whose index is past the abscissa is left untouched.
        if (cl.Index >= Abscissa.AbscissaCount())
            return;

        // StoreShow and RestoreShow keep the label's visibility across Reset.
        cl.StoreShow();
        cl.Reset();
        cl.RestoreShow();
        cl.TextOffset = Vector3.zero;

        StoreChartPosRot(Graph.transform);
        Vector3 p1 = GetPointWorldPos(cl.Category, cl.Index, cl.Value);
        Vector3 p2 = -Graph.transform.forward * standardLabelLenght2;
        Vector3 p3 = Graph.transform.up * standardLabelLenght3;
        RestoreChartPosRot(Graph.transform);

        cl.SetPointOffset(p1, p2, p3);
    }   
 

    /// <summary>
    /// Each label goes back to its default geometry; the date is refreshed only if a column with
    /// its category label exists.
    /// </summary>
    public override void SetAllDefaultIveLabel()
    {
        for (int i = 0; i < IveLabelCategories.Count; i++)
        {
            ChartLabel ilc = IveLabelCategories[i];
            SetDefaultIveLabel(ilc);

            if (Columns.Find(x => x.Category.Label == ilc.Category) == null)
                continue;

            // The date is read from the time list at CurrentDateIndex.
            ilc.Date = Abscissa.time[CurrentDateIndex];

        }
    }

    /// <summary>
    /// Keeps the anchor point and both offset directions, and only rescales the second and third
    /// segments to l2 and l3.
    /// </summary>
    public override void UpdateIveLabelPoint(ChartLabel cl, float l2, float l3)
    {
        if (cl == null)
            return;

        cl.GetOffsetDirection(out Vector3 _, out Vector3 direction2, out Vector3 direction3);
        StoreChartPosRot(Graph.transform);
        Vector3 p1 = cl.Point1Offset;
        Vector3 p2 = direction2 * l2;
        Vector3 p3 = direction3 * l3;
        RestoreChartPosRot(Graph.transform);
        cl.SetPointOffset(p1, p2, p3);

    }

    /// <summary>
    /// Keeps the current segment lengths and directions and moves only the anchor to the given
    /// value at CurrentDateIndex.
    /// </summary>
    private void UpdateIveLabelPoint(ChartLabel cl, float value)
    {
        float l2, l3;

        cl.GetOffsetLenght(out l2, out l3);
        cl.GetOffsetDirection(out Vector3 _, out Vector3 direction2, out Vector3 direction3);
        StoreChartPosRot(Graph.transform);
        Vector3 p1 = GetPointWorldPos(cl.Category, CurrentDateIndex, value);
        Vector3 p2 = direction2 * l2;
        Vector3 p3 = direction3 * l3;
        RestoreChartPosRot(Graph.transform);

        // The label is detached from its parent while the offsets are set, and the same parent is
        // attached again afterwards.
        Transform parent = cl.transform.parent;

        cl.transform.parent = null;
        cl.SetPointOffset(p1, p2, p3);
        cl.transform.parent = parent;
    }

    /// <summary>
    /// Restituisce la posizione rispetto alla telecamera in base ai valori senza aver cambiato la posizione degli elementi
    /// </summary>
    private Vector3 GetPointWorldPos(string category, int index, float y)
    {
        Vector3 position;

        // The abscissa type picks the list that is indexed; any type other than TIME or FLOAT uses
        // the alphanumeric list.
        if (Abscissa.Type == BelneTec.CsvColumnType.TIME)
            position = Graph.GetPointWorldPos(category, Abscissa.time[index], y);
        else if (Abscissa.Type == BelneTec.CsvColumnType.FLOAT)
            position = Graph.GetPointWorldPos(category, Abscissa.numeric[index], y);
        else        
            position = Graph.GetPointWorldPos(category, Abscissa.alphanumeric[index], y);
        
        return position;
    }

    private int moveCategoryIndex = 0;

    public void MoveCategory()
    {
        if (Values.Count <= 0)
            return;

        // Swaps the depths of the category at the cursor and the next one, then advances the
        // cursor.
        int index = moveCategoryIndex + 1;

        if (index >= Values.Count)
            index = 0;

        double n = Graph.GetCategoryDepth(Values[moveCategoryIndex].Column.Category.Label);
        double m = Graph.GetCategoryDepth(Values[index].Column.Category.Label);

        Graph.SetCategoryDepth(Values[moveCategoryIndex].Column.Category.Label, m);
        Graph.SetCategoryDepth(Values[index].Column.Category.Label, n);

        moveCategoryIndex = index;

        // With three categories the cursor goes 0, 1, 2 and is reset to 0, so the calls swap pairs
        // (0,1), then (1,2), then (0,1) again.
        if (moveCategoryIndex == Values.Count - 1)
            moveCategoryIndex = 0;
    }

    /// <summary>
    /// callback chiamata dal grafico alla fine dell'animazione di ogni categoria
    /// </summary>
    private void AnimationCallback(string category, int index)
    {
        // Categories not found in Columns are ignored; otherwise the legend title and the category
        // text show the reached index.
        BelneTec.CsvColumn column = Columns.Find(x => x.Category.Label == category);

        if (column == null)
            return;

        UpdateLegendTitle(index);
        LegendCategoryText(column, index);
    }

    /// <summary>
    /// Holds the running Animate coroutine so that Stop can cancel it.
    /// </summary>
    IEnumerator animate;

    /// <summary>
    /// Avvia animazione grafico
    /// </summary>
    public IEnumerator Play(float duration, float labelInDuration, float labelOutDuration)
    {
        // Any running animation is stopped first, which also resets the labels and sets the
        // chart's end state.
        Stop();
        animate = Animate(duration, labelInDuration, labelOutDuration);
        yield return StartCoroutine(animate);
    }

    /// <summary>
    /// Passes the given time to the graph for every category in Values; EndAnimation makes the same
    /// call with 1.
    /// </summary>
    public void Play(float time)
    {
        List<string> categories = new List<string>();

        foreach (CurrentValue c in Values)
            categories.Add(c.Category);

        Graph.MainAnimationPoint(categories, time, AnimationCallback);
    }

    /// <summary>
    /// ferma animazione grafico
    /// </summary>
    public void Stop()
    {
        // Order: reset labels, stop the graph's own animation, cancel the coroutine, then apply
        // the end state.
        ResetIveLabels();
        Graph.StopAnimate();
        if (animate != null)
        {
            StopCoroutine(animate);
            animate = null;
        }

        EndAnimation();
    }

    public void EndAnimation()
    {
        List<string> categories = new List<string>();

        foreach (CurrentValue c in Values)
            categories.Add(c.Category);

        Graph.MainAnimationPoint(categories, 1, AnimationCallback);
    }

    public IEnumerator Animate(float duration, float scaleInDuration, float scaleOutDuration)
    {
        // Shown labels are stored at the current index and scaled out before the chart animates.
        if (IveLabel.Show)
        {
            IveLabelClearStored();
            StoreIveLabel(CurrentDateIndex);
            yield return StartCoroutine(ScaleIveLabel(scaleOutDuration, CurrentDateIndex, false));
        }

        List<string> categories = new List<string>();

        foreach (CurrentValue c in Values)
            categories.Add(c.Category);

        // A duration of 0 skips both the graph animation and its wait.
        if (duration > 0)
        {
            Graph.Animate(categories, duration, AnimationCallback);
            yield return new WaitForSeconds(duration);
        }

        if (IveLabel.Show)
            yield return StartCoroutine(ScaleIveLabel(scaleInDuration, CurrentDateIndex, true));


        // Cleared when the run finishes, so Stop does not try to cancel a finished coroutine.
        animate = null;
    }
    /// <summary>
    /// Aggiorna il colore di una categoria
    /// </summary>
    public void UpdateColor(BelneTec.Category c)
    {
        if (c == null)
            return;

        // A null category is ignored; otherwise both the chart and the legend get the new color.
        Graph.SetCategoryColor(c.Label, c.color);
        LegendLabelColor(c);
    }

    /// <summary>
    /// Passed to InitDataGraph as the date format for the axis.
    /// </summary>
    public string AxisDateFormat = "dd/MM/yyyy";

    /// <summary>
    /// Richiamo a chi detiene l'intefaccia di mostrare all'utente l'indice corrente delle categorie
    /// </summary>
    protected override void SetValue()
    {
        UpdateLegendTitle();

        foreach (CurrentValue v in Values)
        {
            // Only columns that have a value at CurrentDateIndex update their legend text; the
            // labels are then moved to that index.
            if (v.Column.numeric.Count > CurrentDateIndex)
                LegendCategoryText(v.Column, CurrentDateIndex);
        }

        SetIveLabelIndex(CurrentDateIndex);
    }
}
