/*
 * Base Unity component that turns the columns of a CSV reader into chart series, a legend and
 * floating per-category labels. GetData copies and filters the reader's columns into Columns, and
 * DataOrder first puts the abscissa in ascending order. VerticalAxisDimension and SetVerticalAxis
 * turn the value range into rounded axis bounds. SetFromCluster applies a cluster's title, legend,
 * label and item-label settings, and CreateLegend builds the legend from Values. Moving
 * CurrentDateIndex through the Set*Date methods ends in SetValueAndLabel, which calls the virtual
 * SetValue and refreshes label values and rounded percentages.
 */
using BelneTec;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class IVE_AnyChart_Manager : MonoBehaviour
{
    public CSVReader         Reader;
    public bool              ShowItemLabels;
    public string Title          = "";
    public string ChartLegendTitle = "";
    public bool   ShowLegend     = true;
    public List<ChartLabel> IveLabelCategories { get; protected set; } = new List<ChartLabel>();
    public IveLabel IveLabel      = new IveLabel();
    /// <summary>
    /// standardLabelLenght1 is never assigned, so it keeps the float default of zero.
    /// </summary>
    protected readonly float standardLabelLenght1;
    protected readonly float standardLabelLenght2 = 0.5f;
    protected readonly float standardLabelLenght3 = 0.3f;
    protected CsvColumn     Abscissa;
    protected SettingsMode   ChartMode;
    public ChartLegend       ChartLegend;
    protected ChartAndGraph.ItemLabels    ItemLabel;
    public ChartLabel CurrentIveLabelCategory;
    public float      AnimationDuration           = 2f;
    public float      ScaleInIveLabelsDuration    = 1f;
    public float      ScaleOutIveLabelsDuration   = 1f;
    protected List<CsvColumn> Columns     = new List<CsvColumn>();
    protected List<CurrentValue> Values = new List<CurrentValue>();
    public    Cluster                           CurrentCluster { get; protected set; } = new Cluster();
    /// <summary>
    /// Sentinels for an empty range: any real maximum beats MinValue and any real minimum beats
    /// MaxValue; Clear restores both.
    /// </summary>
    protected float        vSize                = Single.MinValue;
    protected float        vOrigin              = Single.MaxValue;
    /// <summary>
    /// Point index used by the last VerticalAxisDimension call; -1 means the range covered all
    /// points.
    /// </summary>
    protected int         lastVeticalAxisIndex = -1;
    /// <summary>
    /// Saved by StoreChartPosRot and put back by RestoreChartPosRot, so the two calls must come in
    /// pairs.
    /// </summary>
    private Vector3      ChartPosition;
    private Quaternion   ChartRotation;
    protected Material    BarChartMaterial;
    protected void Start()
    {
        BarChartMaterial = Resources.Load("BarChartMaterial") as Material;
        ChartLegendTitle = "<?cluster>: <?abscissa>";
    }

    /// <summary>
    /// Pairs a column with the value currently shown for it; legend and label code find entries by
    /// column header.
    /// </summary>
    protected class CurrentValue
    {
        public float Value;
        public CsvColumn Column;
        public string Group = "";
        public string Category = "";
    }

    /// <summary>
    /// Destroys the legend and every label object and empties Values, but leaves Columns and
    /// Abscissa as they are.
    /// </summary>
    protected void Clear()
    {
        if(ChartLegend)
            DestroyImmediate(ChartLegend.gameObject);

        foreach(var v in IveLabelCategories)
            DestroyImmediate(v.gameObject);
        IveLabelCategories.Clear();
        
        Values.Clear();

        vSize   = Single.MinValue;
        vOrigin = Single.MaxValue;
    }

    /// <summary>
    /// Takes the maximum and minimum over shown numeric columns. With index below zero it uses each
    /// column's Size range, where Size[0] is the low end and Size[1] the high end; otherwise it
    /// uses only the value at that point, skipping columns too short to have it. If no column
    /// qualifies, max stays at MinValue, so SetVerticalAxis returns a step of zero.
    /// </summary>
    protected void VerticalAxisDimension(out float vUPD, out float verticalSize, out float verticalOrigin, int index = -1)
    {
        float    max = Single.MinValue;
        float    min = Single.MaxValue;
        foreach(CsvColumn col in Columns)
        {
            if(col.Category.show && col.numeric.Count > 0 )
            {
                if(index < 0)
                {
                    max = Mathf.Max(max, col.Size[1]);
                    min = Mathf.Min(min, col.Size[0]);
                }
                else if(index < col.numeric.Count)
                {
                    max = Mathf.Max(max, col.numeric[index]);
                    min = Mathf.Min(min, col.numeric[index]);
                }
            }
        }
        verticalSize   = max;
        verticalOrigin = min;

        SetVerticalAxis(out vUPD, ref verticalSize, ref verticalOrigin);
        lastVeticalAxisIndex = index;
    }

    /// <summary>
    /// The parameters shadow the vSize and vOrigin fields, so only the caller's variables change. A
    /// non-positive size yields a step of zero and leaves both bounds untouched.
    /// </summary>
    protected void SetVerticalAxis(out float vUPD, ref float vSize, ref float vOrigin)
    {
        if(vSize <= 0)
        {
            vUPD = 0;
            return;
        }

        float r;
        // A non-negative origin snaps to zero. A negative one rounds down to the next multiple of
        // its power of ten; for example, -23 gives r = 10 and -23 + 3 - 10 = -30.
        if(vOrigin >= 0)
            vOrigin = 0;
        else
        {
            r = Mathf.Pow(10, Mathf.Floor(Mathf.Log(-vOrigin, 10)));
            vOrigin = (vOrigin + (-vOrigin % r) - r);
        }

        // The size rounds up to the next multiple of its power of ten and always gains one step,
        // even when it is already a multiple. For example, 87 gives 80 + 10 = 90, and adding the
        // origin's magnitude 30 gives 120.
        r = Mathf.Pow(10, Mathf.Floor(Mathf.Log(vSize, 10)));
        vSize = (vSize - (vSize % r) + r);
        vSize += Mathf.Abs(vOrigin);

        // value is the number of r-sized steps. In the example, 120 / 10 = 12, which is at least
        // 6, and 120 % 20 = 0, so the step is 20. A range of 15 with origin 3 gives size 20 and
        // value 2, so the step is 5.
        float value = vSize / r;
        if(value >= 6)
        {
            if((vSize % (r * 2)) > 0)
                vSize += r;
            vUPD = (r * 2);
            return;
        }

        if(value <= 2)
        {
            vUPD = (r / 2);
            return;
        }

        vUPD = r;
    }

    public virtual void UpdateVerticalAxis(int index){}

    protected void StoreChartPosRot(Transform chart)
    {
        // Moves the chart to the world origin with no rotation and remembers the old placement.
        ChartPosition = chart.position; ;
        ChartRotation = chart.rotation;
        chart.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
    }

    protected void RestoreChartPosRot(Transform chart)
    {
        chart.SetPositionAndRotation(ChartPosition, ChartRotation);
    }

    /// <summary>
    /// Joins the values of every EQUAL-filter column with ", ". The final Substring drops the
    /// trailing separator, and the result is empty when there are no such filters.
    /// </summary>
    protected string GetFilter()
    {
        var filters = Reader.Current.Columns.FindAll(x => x.Category.filterOperator == FilterOperator.EQUAL );
        string filter = "";
        foreach(var f in filters)
            filter += f.Category.filterValue + ", ";

        if(filter.Length < 2)
            return filter;
        
        return filter.Substring(0, filter.Length - 2);
    }

    /// <summary>
    /// Builds Columns from the reader, keeping only abscissa, shown or filtered columns, and
    /// returns a caption. The caption is the last filter value or, without filters, the first shown
    /// column's label. It returns early with an empty caption when the reader has no columns or
    /// there are no chart points.
    /// </summary>
    protected string GetData(Material material = null)
    {
        string filterValue = "";
        Columns = new List<CsvColumn>();
        Abscissa = null;

        if(Reader.Current.Columns.Count == 0)
            return filterValue;

        DataOrder();
        foreach(CsvColumn C in Reader.Current.Columns)
        {
            if(C.Category.abscissa == true || C.Category.show == true || C.Category.filterOperator != FilterOperator.NONE )
            {
                // The chart works on the copies DeepCopy returns, and Abscissa points at the copy
                // rather than at the reader's column.
                CsvColumn col = C.DeepCopy();
                Columns.Add(col);
                if(C.Category.abscissa)
                    Abscissa = col;
            }
        }

        if(GetChartPoints() == 0)
            return filterValue;

        // The abscissa supplies the horizontal positions, so it is hidden as a data series.
        Abscissa.Category.show = false;
        // Intersects the selected point indexes of the abscissa with those of every filter column.
        // For example, abscissa {0,1,2,3} and a filter selecting {1,2,5} leave {1,2}.
        List<int> indexes = new List<int>(Abscissa.selected);
        foreach(CsvColumn col in Columns)
        {
            if(col.Category.filterOperator != FilterOperator.NONE )
            {
                filterValue = col.Category.filterValue;
                col.FilterBy();
                List<int> currIndex = new List<int>();
                foreach(var i in col.selected)
                {
                    if(indexes.Contains(i) == true)
                        currIndex.Add(i);
                }
                indexes = new List<int>(currIndex);
            }
        }

        Abscissa.FilterBy(indexes);

        // Initialize the data series
        foreach(CsvColumn col in Columns)
        {
            if(col.Category.show == false)
                continue;

            if(filterValue.Length == 0)
                filterValue = col.Category.Label;

            col.FilterBy(indexes);
            // A colour with zero alpha counts as unset, so Utils.GetColor supplies one.
            Color color = col.Category.color.a == 0 ? Utils.GetColor() : col.Category.color;
            if(material != null)
                col.Category.SetMaterial(material, color);
            else
                col.Category.SetColor(color);

            // CalcSize runs after FilterBy, so the size reflects only the filtered points that
            // VerticalAxisDimension later reads.
            col.CalcSize();
        }

        return filterValue;
    }

    /// <summary>
    /// If the abscissa's last entry comes before its first, the time, numeric and alphanumeric
    /// lists of every reader column are reversed together, so rows stay aligned and the chart runs
    /// in ascending order.
    /// </summary>
    private void DataOrder()
    {
        var mainData = Reader.Current.Columns.Find(x => x.Category.abscissa);

        if(mainData == null || mainData.IsAbscissaType == false)
            return;

        if(mainData.Type == CsvColumnType.TIME)
        {
            if(mainData.time.Count == 0 || mainData.time[mainData.time.Count - 1] >= mainData.time[0])
                return;
        }

        if(mainData.Type == CsvColumnType.FLOAT)
        {
            if(mainData.numeric.Count == 0 || mainData.numeric[mainData.numeric.Count - 1] >= mainData.numeric[0])
                return;
        }

        if(mainData.Type == CsvColumnType.STRING)
        {
            if(mainData.alphanumeric.Count == 0 || string.Compare(mainData.alphanumeric[mainData.alphanumeric.Count - 1], mainData.alphanumeric[0]) > 0)
                return;
        }

        foreach(CsvColumn col in Reader.Current.Columns)
        {
            col.time.Reverse();
            col.numeric.Reverse();
            col.alphanumeric.Reverse();
        }
    }

    /// <summary>
    /// Returns zero when no columns were kept or no abscissa column exists, which lets GetData stop
    /// before it touches Abscissa.
    /// </summary>
    protected int GetChartPoints()
    {
        if(Columns.Count == 0 || Abscissa == null)
            return 0;

        return Abscissa.AbscissaCount();
    }

    protected virtual void EnableLables()
    {
        EnableItemLabels(ShowItemLabels);
        EnableIveLabels();
    }

    protected void CreateLegend()
    {
        // Entries are added only for an abscissa-type abscissa, using the last point, so the
        // legend first shows the final values.
        ChartLegend  = Utils.AddLegend();

        int index = -1;
        if(Abscissa != null && Abscissa.IsAbscissaType == true)
            index = Abscissa.AbscissaCount() - 1;

        if(index >= 0)
        {
            foreach(var v in Values)
                ChartLegend.AddLegend(v.Column.Category.Header, v.Column.Category.Label, GetLegendCategoryText(v.Column, index, ChartLegend.ShowValue, ChartLegend.ShowPercentage), v.Column.Category.GetColor(), new Color());
        }

        // The rotation is copied before parenting so the legend matches this chart's orientation.
        ChartLegend.transform.rotation = transform.rotation;
        ChartLegend.transform.SetParent(transform);
        Utils.TMPstyle(ChartLegend.Title, new BelneTec.Font());
        ChartLegend.gameObject.SetActive(ShowLegend);
        UpdateLegendTitle();
    }

    /// <summary>
    /// Value display wins over percentage. If the chosen list is too short for the index, only the
    /// label is returned. Numbers use it-IT formatting, so 1234 shows as "Sales: 1.234" and 12.5 as
    /// "12,50%".
    /// </summary>
    protected string GetLegendCategoryText(CsvColumn cc, int index, bool showValue, bool showPercentage)
    {
        if(index < 0)
            return cc.Category.Label;

        if(showValue == true)
            showPercentage = false;

        if(showValue == true && cc.numeric.Count <= index)
            return cc.Category.Label;

        if(showPercentage == true && cc.percentage.Count <= index)
            return cc.Category.Label;

        string text = cc.Category.Label;
        if(showValue == true)
            text += ": " + cc.numeric[index].ToString("N0", CultureInfo.CreateSpecificCulture("it-IT"));
        if(showPercentage == true)
            text += ": " + cc.percentage[index].ToString("N2", CultureInfo.CreateSpecificCulture("it-IT")) + "%";

        return text;
    }

    protected void LegendCategoryText(CsvColumn cc, int index)
    {
        if(ChartLegend)
            ChartLegend.CategoryText(cc.Category.Header, GetLegendCategoryText(cc, index, ChartLegend.ShowValue, ChartLegend.ShowPercentage));
    }

    /// <summary>
    /// Uses the current date index, so the title follows the date navigation.
    /// </summary>
    public void UpdateLegendTitle()
    {
        UpdateLegendTitle(CurrentDateIndex);
    }

    public void UpdateLegendTitle(int index)
    {
        if(ChartLegend == null) return;

        // The plain Title is used when there is no usable abscissa or the index is outside the
        // points.
        if(Abscissa == null || Abscissa.IsAbscissaType == false || index < 0)
        {
            ChartLegend.Title.text = Title;
            return;
        }

        if(index >= Abscissa.AbscissaCount())
        {
            ChartLegend.Title.text = Title;
            return;
        }

        var cultureinfo = CultureInfo.CreateSpecificCulture("it-IT");
        string abscissaString;
        if(Abscissa.Type == CsvColumnType.TIME)
            abscissaString = Abscissa.time[index].ToString(ChartLegend.AbscissaFormat, cultureinfo);
        else if(Abscissa.Type == CsvColumnType.FLOAT)
            abscissaString = Abscissa.numeric[index].ToString(ChartLegend.AbscissaFormat, cultureinfo);
        else
            abscissaString = Abscissa.alphanumeric[index];

        // Fills the template, whose default from Start is "<?cluster>: <?abscissa>"; a literal
        // backslash-n in the template becomes a real line break.
        ChartLegend.Title.text = ChartLegendTitle
            .Replace(@"\n", Environment.NewLine)
            .Replace("<?cluster>", Title)
            .Replace("<?filter>", GetFilter())
            .Replace("<?abscissa>", abscissaString);
    }

    /// <summary>
    /// Expects ChartLegend to be set. A label with the same header also gets the new line and point
    /// colour.
    /// </summary>
    protected void LegendLabelColor(Category c)
    {
        ChartLegend.CategoryColor(c.Header, c.color, new Color());

        ChartLabel icc = IveLabelCategories.Find(x => x.Header == c.Header);
        if(icc != null)
        {
            icc.LineColor(c.color);
            icc.PointColor(c.color);
        }
    }

    protected void EnableLegend(bool enable = true)
    {
        if(ChartLegend && ChartLegend.gameObject) ChartLegend.gameObject.SetActive(enable);
    }

    public void UpdateCurrentCluster(Cluster cluster)
    {
        CurrentCluster.CopyFrom(cluster);
    }

    /// <summary>
    /// In CUSTOM mode this copies each live label's line lengths and point offsets back into the
    /// cluster's matching category, the reverse of what ResetIveLabels2 reads.
    /// </summary>
    public virtual void UpdateClusterIveLabelCategories(Cluster cluster)
    {
        if(cluster.IveLabel.Mode == SettingsMode.CUSTOM)
        {
            foreach(var cl in IveLabelCategories)
            {
                var ic = cluster.IveLabelCategories.Find(x => x.Header == cl.Header);
                if(ic != null)
                {
                    cl.GetOffsetLenght(out ic.LineLenght2, out ic.LineLenght3);
                    ic.Point1Offset = cl.Point1Offset;
                    ic.Point2Offset = cl.Point2Offset;
                    ic.Point3Offset = cl.Point3Offset;
                }
            }
        }
    }

    /// <summary>
    /// The order matters: the cluster is copied first because later steps and ResetIveLabels2 read
    /// CurrentCluster. Non-CUSTOM legend modes fall back to a default Legend. Label texts use the
    /// last point, so Abscissa must be set whenever Values has entries.
    /// </summary>
    public virtual void SetFromCluster(Cluster cluster, bool checkForEqual)
    {
        UpdateCurrentCluster(cluster);
        Title = cluster.Title;
        Legend cl = new Legend();
        if(cluster.Legend.Mode == SettingsMode.CUSTOM)
            cl.CopyFrom(cluster.Legend);
        if(cl.Title.Length > 0)
            ChartLegendTitle = cl.Title;
        if(ChartLegend)
        {
            Utils.TMPstyle(ChartLegend.Title, cluster.Font);
            ChartLegend.AbscissaFormat       = cl.AbscissaFormat;
            ChartLegend.ShowValue            = cl.ShowValue;
            ChartLegend.ShowPercentage       = cl.ShowPercentage;
            ChartLegend.FontDecrease         = cl.FontDecrease; 
            ChartLegend.WorldPos             = cl.WorldPos;
            ChartLegend.LookAtCamera         = cl.LookAtCamera;
            ChartLegend.ScreenPosition       = cl.ScreenPosition;
            ChartLegend.OffsetPosition       = cl.OffsetPosition;
            ChartLegend.Scale(cl.Scale);
            ChartLegend.MainHorizontalSpacing   = cl.MainHorizontalSpacing;
            ChartLegend.LegendHorizontalSpacing = cl.LegendHorizontalSpacing;
            ChartLegend.LegendVerticalSpacing   = cl.LegendVerticalSpacing;
        }

        ShowLegend = cl.Show;
        EnableLegend(ShowLegend);
        UpdateLegendTitle();

        foreach(var lc in cluster.LegendCategories)
        {
            if(lc.abscissa)
                continue;

            var v = Values.Find(x => x.Column.Category.Header == lc.Header);
            if(v != null)
            {
                v.Column.Category.Label = lc.Label;
                int index = Abscissa.AbscissaCount() - 1;
                LegendCategoryText(v.Column, index);
            }
        }

        // When checkForEqual is set and the label settings are unchanged, labels are not rebuilt.
        // Otherwise non-CUSTOM modes keep only the Show flag.
        if(!(checkForEqual && IveLabel.Equals(cluster.IveLabel)))
        {
            IveLabel = new IveLabel();
            if(cluster.IveLabel.Mode == SettingsMode.CUSTOM)
                IveLabel.CopyFrom(cluster.IveLabel);
            else
                IveLabel.Show = cluster.IveLabel.Show;

            ResetIveLabels();
        }

        ShowItemLabels = cluster.ItemLabel.Show;

        if(cluster.ItemLabel.Mode == SettingsMode.CUSTOM)
            UpdateItemLabels(cluster.ItemLabel);
        else
        {
            // Non-CUSTOM mode uses the defaults of an ItemLabel built for the cluster's chart
            // type, keeping only its Show flag.
            var il = new ItemLabel(cluster.Type){ Show = cluster.ItemLabel.Show };
            UpdateItemLabels(il);
        }

        EnableLables();
    }

    /// <summary>
    /// Writes each column's current colour into the cluster's legend category with the same header,
    /// so the cluster can keep colours that GetData generated.
    /// </summary>
    public void ColumnColor(Cluster cluster)
    {
        foreach(var col in Columns)
        {
            var clCol = cluster.LegendCategories.Find(x => x.Header == col.Header);
            if(clCol != null)
                clCol.SetColor(col.Category.GetColor());
        }
    }

    public void Redraw()
    {
        OnRedrawItemLabels();
    }

    /// <summary>
    /// No null check here, unlike the other item-label methods, so ItemLabel must already be
    /// assigned.
    /// </summary>
    protected void UpdateItemLabels(ItemLabel itemLabel)
    {
        ItemLabel.Alignment = itemLabel.Alignment;
        ItemLabel.Seperation = itemLabel.Seperation;
        ItemLabel.Location = new ChartAndGraph.ChartOrientedSize(itemLabel.Breadth, itemLabel.Depth);
        ItemLabel.TextFormat.Suffix = itemLabel.Suffix;
        ItemLabel.TextFormat.Prefix = itemLabel.Prefix;
        ItemLabel.TextFormat.CustomFormat = itemLabel.Format;
        ItemLabel.FontSize = itemLabel.Font.Size;
    }

    protected void OnRedrawItemLabels()
    {
        if(ItemLabel == null) return;

        BelneTec.Font font = CurrentCluster.ItemLabel.Font;
        FontStyle fs = FontStyle.Normal;
        // Maps TextMeshPro style flags to a UnityEngine FontStyle; bold plus italic becomes
        // BoldAndItalic.
        if(font.Styles.HasFlag(TMPro.FontStyles.Bold) && font.Styles.HasFlag(TMPro.FontStyles.Italic))
            fs = FontStyle.BoldAndItalic;
        else if(font.Styles.HasFlag(TMPro.FontStyles.Bold))
            fs = FontStyle.Bold;
        else if(font.Styles.HasFlag(TMPro.FontStyles.Italic))
            fs = FontStyle.Italic;

        var texts = ItemLabel.GetComponentsInChildren<Text>(true);
        foreach(Text text in texts)
        {
            // Only children whose names start with "ItemLabelText" are restyled, and they get
            // twice the configured font size.
            if(text.name.StartsWith("ItemLabelText"))
            {
                text.color = font.Color;
                text.fontStyle = fs;
                text.fontSize = font.Size * 2;
            }
        }

        var shadows = ItemLabel.GetComponentsInChildren<Shadow>(true);
        foreach(var shadow in shadows)
        {
            if(shadow.name.StartsWith("ItemLabelText"))
            {
                // With underlay off, the shadow becomes fully transparent instead of being
                // disabled.
                if(font.UnderlayOn)
                    shadow.effectColor = font.UnderlayColor;
                else
                    shadow.effectColor = new Color(1, 1, 1, 0);
            }
        }
    }

    protected void EnableItemLabels(bool mode)
    {
        if(ItemLabel == null) return;

        var texts = ItemLabel.GetComponentsInChildren<Text>(true);
        foreach(Text text in texts)
        {
            if(text.name.StartsWith("ItemLabelText"))
                text.GetComponent<Text>().enabled = mode;
        }
    }

    public void ResetIveLabels()
    {
        ResetIveLabels1();
        ResetIveLabels2();
    }

    /// <summary>
    /// Temporarily applies the cluster's own scale, then waits a frame before each step so the
    /// rescaling has settled before label positions are recomputed, and finally restores the
    /// previous scale.
    /// </summary>
    public IEnumerator ResetIveLabelsCoroutine()
    {
        Vector3 scale = CurrentCluster.Go.transform.localScale;

        CurrentCluster.Go.transform.localScale = CurrentCluster.Scale * Vector3.one;
        yield return null;

        ResetIveLabels1();
        yield return null;

        ResetIveLabels2();

        CurrentCluster.Go.transform.localScale = scale;
    }

    /// <summary>
    /// Sets every label's local scale to one so the offsets in the second step are applied
    /// unscaled.
    /// </summary>
    private void ResetIveLabels1()
    {
        foreach(var cl in IveLabelCategories)
            cl.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Labels whose Exist check fails are skipped. Stored positions are cleared and then rebuilt by
    /// ScaleIveLabel(1f) for the current date, so older per-date positions do not survive a reset.
    /// </summary>
    private void ResetIveLabels2()
    {
        foreach(var cl in IveLabelCategories)
        {
            if(cl.Exist() == false)
                continue;

            var ic = CurrentCluster.IveLabelCategories.Find(x => x.Header == cl.Header);
            if(ic != null)
            {
                UpdateIveLabelOrigin(cl, ic.Point1Offset, ic.LineLenght2, ic.LineLenght3);
                UpdateIveLabelPoint(cl, ic.LineLenght2, ic.LineLenght3);
                cl.SetPointOffset(cl.Point1Offset, ic.Point2Offset, ic.Point3Offset);
                cl.TextOffset = ic.TextOffset;
            }
        }
        IveLabelClearStored();
        ScaleIveLabel(1f);
        SetIveLabelValue();
    }

    public virtual void SetAllDefaultIveLabel() {}
    public virtual void SetDefaultIveLabel(ChartLabel cl) {}

    public virtual void UpdateIveLabelOrigin(ChartLabel cl, Vector3 origin, float l2, float l3)
    {
    }

    public virtual void UpdateIveLabelPoint(ChartLabel cl, float l2, float l3)
    {
    }

    /// <summary>
    /// Keeps x and z in -0.5..0.5 and y in 0..1; for example, (0.8, -0.2, 0.1) becomes (0.5, 0,
    /// 0.1).
    /// </summary>
    public Vector3 ClampIveLabelOriginOffset(Vector3 v)
    {
        return new Vector3(Mathf.Clamp(v.x, -0.5f, 0.5f), Mathf.Clamp01(v.y), Mathf.Clamp(v.z, -0.5f, 0.5f));
    }

    protected void EnableIveLabels(bool mode)
    {
        foreach(var cl in IveLabelCategories)
        {
            if(cl && cl.gameObject)
                cl.gameObject.SetActive(mode);
        }
    }

    /// <summary>
    /// Unlike the overload with a mode parameter, this follows IveLabel.Show. The null checks skip
    /// labels whose objects are already destroyed.
    /// </summary>
    public void EnableIveLabels()
    {
        foreach(var cl in IveLabelCategories)
        {
            if(cl && cl.gameObject)
                cl.gameObject.SetActive(IveLabel.Show);
        }
    }

    /// <summary>
    /// Updates every label first, because the remainder correction needs all rounded percentages.
    /// </summary>
    protected void SetIveLabelValue()
    {
        foreach(var cl in IveLabelCategories)
            SetIveLabelValue(cl, CurrentDateIndex);

        IveLabelRemainder();
    }

    /// <summary>
    /// A graph manager uses each label's own point index instead of the current date. The
    /// percentage is rounded to two decimals and the difference kept; for example, 33.3333 gives
    /// 33.33 with a remainder of 0.0033.
    /// </summary>
    protected void SetIveLabelValue(ChartLabel cl, int index)
    {
        if(GetType() == typeof(IVE_Graph_Manager))
            index = cl.Index;

        if(index < 0)
            return;

        CurrentValue v = Values.Find(x => x.Column.Header == cl.Header);
        if(index < v.Column.numeric.Count)
            cl.Value = v.Column.numeric[index];
        if(index < v.Column.percentage.Count)
        {
            cl.Percentage = v.Column.percentage[index];
            cl.RoundedPercentage = Mathf.Round(cl.Percentage * 100f) / 100f;
            cl.Remainder = cl.Percentage - cl.RoundedPercentage;
        }
    }

    /// <summary>
    /// The exact float comparison with 100 decides whether any correction runs.
    /// </summary>
    protected void IveLabelRemainder()
    {
        float percentage = 0f;
        foreach(var cl in IveLabelCategories)
            percentage += cl.RoundedPercentage;

        if(percentage != 100f)
            RemainderCalc(percentage);
    }

    /// <summary>
    /// count is how many 0.01 steps the rounded sum is off. For example, three labels at 33.33 sum
    /// to 99.99, so count = 1, and one label with a positive remainder is raised to 33.34, making
    /// the total 100.
    /// </summary>
    protected void RemainderCalc(float percentage)
    {
        int count = Mathf.RoundToInt(Mathf.Abs(percentage * 100f - 10000f));

        List<ChartLabel> selectedCLs = new List<ChartLabel>();
        foreach(var cl in IveLabelCategories)
        {
            if(percentage < 100f && cl.Remainder > 0f)
            {
                // Up to count candidates are collected and kept sorted by remainder. Once the list
                // is full, a later label only replaces entry zero when it beats that entry's
                // remainder.
                if(selectedCLs.Count < count)
                {
                    selectedCLs.Add(cl);
                    selectedCLs = selectedCLs.OrderByDescending(x => x.Remainder).ToList();
                }
                else
                {
                    if(cl.Remainder > selectedCLs[0].Remainder)
                        selectedCLs[0] = cl;
                }
            }

            if(percentage > 100f && cl.Remainder < 0)
            {
                if(selectedCLs.Count < count)
                {
                    selectedCLs.Add(cl);
                    selectedCLs = selectedCLs.OrderBy(x => x.Remainder).ToList();
                }
                else
                {
                    if(cl.Remainder < selectedCLs[0].Remainder)
                        selectedCLs[0] = cl;
                }
            }
        }

        foreach(var cl in selectedCLs)
        {
            if(percentage < 100f)
                cl.RoundedPercentage += 0.01f;
            else
                cl.RoundedPercentage -= 0.01f;

            // The remainder is recomputed so it matches the adjusted rounded value.
            cl.Remainder = cl.Percentage - cl.RoundedPercentage;
        }
    }

    /// <summary>
    /// Index into the abscissa points; MaxDateIndex is the last point, or -1 without an abscissa.
    /// </summary>
    public int   CurrentDateIndex { get; protected set; }
    public int MaxDateIndex
    {
        get
        {
            if(Abscissa != null)
                return (Abscissa.AbscissaCount() - 1);

            return -1;
        }
    }

    /// <summary>
    /// Finds the point that matches the text and moves there. If the text does not parse or nothing
    /// matches, the current index stays as it was.
    /// </summary>
    public void SetDate(string value)
    {
        if(Abscissa.Type == CsvColumnType.FLOAT)
        {
            if(Single.TryParse(value, out float date))
            {
                int cIndex = Abscissa.numeric.FindIndex(x => x == date);
                if(cIndex >= 0)
                {
                    // For numbers, the index is a position among the selected points, so it
                    // matches the filtered series.
                    int index = Abscissa.selected.FindIndex(x => Abscissa.numeric[x] == date);
                    if(index >= 0) 
                    { 
                        SetDateIndex(index);
                        return;
                    }
                }
            }
        }
        else if(Abscissa.Type == CsvColumnType.TIME)
        {
            // Dates are parsed with it-IT rules, so day comes before month, and are compared by
            // short date only, which ignores the time of day.
            if(DateTime.TryParse(value, CultureInfo.GetCultureInfo("it-IT"), DateTimeStyles.None, out DateTime date))
            {
                int cIndex = Abscissa.time.FindIndex(x => x.ToShortDateString() == date.ToShortDateString());
                if(cIndex >= 0)
                { 
                    SetDateIndex(cIndex);
                    return;
                }
            }
        }
        else
        {
            int cIndex = Abscissa.alphanumeric.FindIndex(x => x == value);
            if(cIndex >= 0)
            {
                SetDateIndex(cIndex);
                return;
            }
        }
    }

    public string GetDate(int index)
    {
        if(index < 0 || index > MaxDateIndex)
            return "";

        // Numbers are looked up through the selected indexes, while times are formatted as
        // d/M/yyyy.
        if(Abscissa.Type == CsvColumnType.FLOAT)
            return Abscissa.numeric[Abscissa.selected[index]].ToString();
        else if(Abscissa.Type == CsvColumnType.TIME)
            return Abscissa.time[index].ToString("d/M/yyyy");
        
        return Abscissa.alphanumeric[index];
    }

    public string GetCurrentDate()
    {
        return GetDate(CurrentDateIndex);
    }

    /// <summary>
    /// Asking for the current index again does nothing. Other indexes are clamped to
    /// 0..MaxDateIndex before the value and labels refresh.
    /// </summary>
    public void SetDateIndex(int index)
    {
        if(index == CurrentDateIndex)
            return;

        if(MaxDateIndex < 0)
            return;

        CurrentDateIndex = Mathf.Clamp(index, 0, MaxDateIndex);
        SetValueAndLabel();
    }

    public void SetFirstDate()
    {
        if(MaxDateIndex < 0)
            return;

        CurrentDateIndex = 0;
        SetValueAndLabel();
    }

    public void SetLastDate()
    {
        if(MaxDateIndex < 0)
            return;

        CurrentDateIndex = MaxDateIndex;
        SetValueAndLabel();
    }

    /// <summary>
    /// Clamps at the last point, so repeated calls stay on the final date.
    /// </summary>
    public void SetNextDate()
    {
        CurrentDateIndex++;
        if(CurrentDateIndex >= MaxDateIndex)
            CurrentDateIndex = MaxDateIndex;

        SetValueAndLabel();
    }

    public void SetPreviousDate()
    {
        CurrentDateIndex--;
        if(CurrentDateIndex <= 0)
            CurrentDateIndex = 0;

        SetValueAndLabel();
    }

    public void SetValueAndLabel()
    {
        SetValue();
        SetIveLabelValue();
    }

    protected virtual void SetValue() { }


    /// <summary>
    /// Starts every label's animation at once, then yields until each one has stopped animating.
    /// </summary>
    protected IEnumerator ScaleIveLabel(float duration, int index, bool animationIn)
    {
        foreach(var cl in IveLabelCategories)
            StartCoroutine(cl.Animation(duration, index, animationIn));

        foreach(ChartLabel cl in IveLabelCategories)
            yield return new WaitWhile(() => cl.Animating);
    }

    /// <summary>
    /// A position for the current date is stored only when some label lacks one. It is then applied
    /// before the animation step.
    /// </summary>
    public void ScaleIveLabel(float time)
    {
        if(StoredPositionExist(CurrentDateIndex) == false)
            StoreIveLabel(CurrentDateIndex);

        SetStoredPosition(CurrentDateIndex);
        foreach(ChartLabel cl in IveLabelCategories)
            cl.AnimationStep(time);
    }

    /// <summary>
    /// True when every label has a stored position for the index; an empty label list also gives
    /// true.
    /// </summary>
    public bool StoredPositionExist(int index)
    {
        bool result = true;
        foreach(ChartLabel cl in IveLabelCategories)
            result = result && cl.StoredPositionExist(index);

        return result;
    }

    public void StoreIveLabel(int index)
    {
        foreach(ChartLabel cl in IveLabelCategories)
            cl.AddPosition(index);
    }

    public void SetStoredPosition(int index)
    {
        foreach(ChartLabel cl in IveLabelCategories)
            cl.SetStoredPosition(index);
    }

    public void IveLabelClearStored()
    {
        foreach(ChartLabel cl in IveLabelCategories)
            cl.ClearPosition();
    }

    public void IveLabelUpdate(IveLabel ivelabel)
    {
        foreach(ChartLabel cl in IveLabelCategories)
            cl.SetFromIveLabel(ivelabel);
    }
}
