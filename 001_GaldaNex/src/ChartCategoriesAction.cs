/*
 * Lets a user edit the chart settings and data categories of the selected Graph, Bar or Pie
 * cluster. OriginalCluster is the saved state and EditedCluster a working copy. Window events
 * write into the copy, and FixedUpdate pushes it to the chart's manager whenever the manager's
 * current cluster no longer equals it. Changes that alter which columns feed the chart (show,
 * abscissa, overall, filters) start ReloadData. ReloadData reloads the data, writes the cluster
 * into the chart data and calls SetCluster again to rebuild the editing state. Saving writes
 * EditedCluster to the data table and copies it into OriginalCluster, while discarding puts the
 * chart back to OriginalCluster.
 */
using AwesomeCharts;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Video;
using TMPro;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Concurrent;
using UnityEngine.Rendering.PostProcessing;
using BezierSolution;
using Application = UnityEngine.Application;
using Rect = UnityEngine.Rect;
using Klak.Ndi;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Color = UnityEngine.Color;
using UnityEngine.UI;
using static IVE_MainChart;
using Cursor = UnityEngine.Cursor;
using Image = UnityEngine.UI.Image;
using System.Linq.Expressions;

public class ChartCategoriesAction : BaseAction
{
    /// <summary>
    /// Window controller found in Start; every handler below reads or writes its widgets.
    /// </summary>
    private ChartCategoriesController controller;
    /// <summary>
    /// Saved state of the cluster, taken from the chart data by SetCluster; edits are compared
    /// against it and discard restores it.
    /// </summary>
    private BelneTec.Cluster OriginalCluster;
    /// <summary>
    /// Working copy that every window handler writes into. It is null between the reset at the
    /// start of SetCluster and a successful validation, and FixedUpdate and Changes skip their work
    /// while it is null.
    /// </summary>
    private BelneTec.Cluster EditedCluster;
    /// <summary>
    /// Deep copies of the CSV reader's columns whose type is not NONE, rebuilt by GetCSVColumns;
    /// SetCurrentCategory looks the selected column up here.
    /// </summary>
    private List<BelneTec.CsvColumn> EditedColumns = new List<BelneTec.CsvColumn>();
    /// <summary>
    /// Second, untouched set of deep copies; discarding copies it back into EditedColumns before a
    /// reload.
    /// </summary>
    private List<BelneTec.CsvColumn> OriginalColumns = new List<BelneTec.CsvColumn>();
    /// <summary>
    /// GetManagers assigns only the manager that matches the cluster type; the others keep whatever
    /// they held before.
    /// </summary>
    private IVE_Pie_Manager PieManager;
    private IVE_Bar_Manager BarManager;
    private IVE_Graph_Manager GraphManager;
    /// <summary>
    /// Points at whichever type-specific manager GetManagers picked, for calls common to all three
    /// chart types.
    /// </summary>
    private IVE_AnyChart_Manager BaseManager;
    /// <summary>
    /// Column chosen in the data column dropdown, or null when no column header matches the
    /// dropdown value.
    /// </summary>
    private BelneTec.CsvColumn CurrentReaderColumn;
    /// <summary>
    /// Either the matching entry in EditedCluster.LegendCategories or, when the column is not in
    /// the legend yet, the column's own Category object.
    /// </summary>
    private BelneTec.Category CurrentReaderCategory;
    private BelneTec.IveLabelCategory CurrentIveLabelCategory;
    /// <summary>
    /// True while ReloadData runs, so that FixedUpdate does not push the half-reloaded cluster to
    /// the chart.
    /// </summary>
    private bool reloadingData = false;

    /// <summary>
    /// Subscribes a handler to each window event. Most handlers only store the value in
    /// EditedCluster, and the chart changes on the next FixedUpdate. The legend scale, date index,
    /// date value, category toggles, filter and buttons act at once.
    /// </summary>
    void Start()
    {
        base.Start();

        controller = UIManager.GetWindowController<ChartCategoriesController>();

        InitWindowController(controller);

        // The setting mode is parsed case-insensitively (ignoreCase true); a string that names no
        // SettingsMode member throws ArgumentException.
        controller.OnChartOptionsSettingDrop += delegate (string value)
        {
            switch (EditedCluster.Type)
            {                
                case BelneTec.DataSetType.Graph:
                    EditedCluster.GraphSetting.Mode = (BelneTec.SettingsMode)Enum.Parse(typeof(BelneTec.SettingsMode), value, true);
                    break;
                case BelneTec.DataSetType.Bar:
                    EditedCluster.BarSetting.Mode = (BelneTec.SettingsMode)Enum.Parse(typeof(BelneTec.SettingsMode), value, true);
                    break;
                case BelneTec.DataSetType.Pie:
                    EditedCluster.PieSetting.Mode = (BelneTec.SettingsMode)Enum.Parse(typeof(BelneTec.SettingsMode), value, true);
                    break;
                default:
                    break;
            }            
        };

        // Unlike the mode dropdowns, the chart type is parsed case-sensitively, so the dropdown
        // text must match the enum member name exactly.
        controller.OnChartTypeDrop += delegate (string value)
        {
            switch (EditedCluster.Type)
            {
                case BelneTec.DataSetType.Graph:
                    EditedCluster.GraphSetting.Type = (BelneTec.GraphCategoryType)Enum.Parse(typeof(BelneTec.GraphCategoryType), value);
                    break;
                case BelneTec.DataSetType.Bar:
                    EditedCluster.BarSetting.Type = (BelneTec.BarCategoryType)Enum.Parse(typeof(BelneTec.BarCategoryType), value);
                    break;
                case BelneTec.DataSetType.Pie:
                    EditedCluster.PieSetting.Type = (BelneTec.PieCategoryType)Enum.Parse(typeof(BelneTec.PieCategoryType), value);
                    break;
                default:
                    break;
            }
        };

        controller.OnLineThicknessSlider += delegate (float value)
        {
            EditedCluster.GraphSetting.LineThickness = value;                
        };

        controller.OnPointSizeSlider += delegate (float value)
        {
            EditedCluster.GraphSetting.PointSize = value;
        };

        controller.OnIsCurveToggle += delegate (bool value)
        {
            EditedCluster.GraphSetting.IsCurve = value;
        };

        controller.OnDepthSlider += delegate (float value)
        {
            EditedCluster.GraphSetting.Depth = value;
        };

        controller.OnShowGroupToggle += delegate (bool value)
        {
            EditedCluster.BarSetting.ShowGroupLabels = value;
        };

        controller.OnShowCategoryToggle += delegate (bool value)
        {
            EditedCluster.BarSetting.ShowCategoryLabels = value;
        };

        controller.OnChartHeightSlider += delegate (float value)
        {
            EditedCluster.BarSetting.Height = value;
        };

        controller.OnAxisBreadthSlider += delegate (float value)
        {
            EditedCluster.BarSetting.AxisSeperation.Breadth = value;
        };

        controller.OnAxisDepthSlider += delegate (float value)
        {
            EditedCluster.BarSetting.AxisSeperation.Depth = value;
        };

        controller.OnBarBreadthSlider += delegate (float value)
        {
            EditedCluster.BarSetting.BarSeperation.Breadth = value;
        };

        controller.OnBarDepthSlider += delegate (float value)
        {
            EditedCluster.BarSetting.BarSeperation.Depth = value;
        };

        controller.OnGroupBreadthSlider += delegate (float value)
        {
            EditedCluster.BarSetting.GroupSeperation.Breadth = value;
        };

        controller.OnGroupDepthSlider += delegate (float value)
        {
            EditedCluster.BarSetting.GroupSeperation.Depth = value;
        };

        controller.OnBarSizeBreadthSlider += delegate (float value)
        {
            EditedCluster.BarSetting.BarSize.Breadth = value;
        };

        controller.OnBarSizeDepthSlider += delegate (float value)
        {
            EditedCluster.BarSetting.BarSize.Depth = value;
        };

        // Pie-only geometry values; they reach the chart through UpdateChart on the next
        // FixedUpdate.
        controller.OnStartAngleSlider += delegate (float value)
        {
            EditedCluster.PieSetting.StartAngle = value;
        };

        controller.OnRadiusSlider += delegate (float value)
        {
            EditedCluster.PieSetting.Radius = value;
        };

        controller.OnTorusRadiusSlider += delegate (float value)
        {
            EditedCluster.PieSetting.TorusRadius = value;
        };

        controller.OnExtrusionSlider += delegate (float value)
        {
            EditedCluster.PieSetting.Extrusion = value;
        };

        controller.OnOuterSlider += delegate (float value)
        {
            EditedCluster.PieSetting.OuterDepth = value;
        };

        controller.OnInnerSlider += delegate (float value)
        {
            EditedCluster.PieSetting.InnerDepth = value;
        };

        controller.OnLegendSettingDrop += delegate (string value)
        {
            EditedCluster.Legend.Mode = (BelneTec.SettingsMode)Enum.Parse(typeof(BelneTec.SettingsMode), value, true);
        };

        controller.OnTitleField += delegate (string value)
        {
            EditedCluster.Legend.Title = value;
        };

        controller.OnShowLegendToggle += delegate (bool value)
        {
            EditedCluster.Legend.Show = value;
        };

        controller.OnLegendShowValueToggle += delegate (bool value)
        {
            EditedCluster.Legend.ShowValue = value;
        };

        controller.OnLegendShowPercentageToggle += delegate (bool value)
        {
            EditedCluster.Legend.ShowPercentage = value;
        };

        controller.OnFontDecreaseSlider += delegate (float value)
        {
            EditedCluster.Legend.FontDecrease = value;
        };

        controller.OnLegendWorldPositionToggle += delegate (bool value)
        {
            EditedCluster.Legend.WorldPos = value;
        };

        controller.OnLegendLookCameraToggle += delegate (bool value)
        {
            EditedCluster.Legend.LookAtCamera = value;
        };

        // The scale is also applied directly to the live legend, so it changes at once instead of
        // waiting for FixedUpdate.
        controller.OnScaleSlider += delegate (float value)
        {
            EditedCluster.Legend.Scale = value;
            BaseManager.ChartLegend.Scale(value);
        };

        controller.OnMainHorizontalSlider += delegate (float value)
        {
            EditedCluster.Legend.MainHorizontalSpacing = value;
        };

        controller.OnHorizontalSlider += delegate (float value)
        {
            EditedCluster.Legend.LegendHorizontalSpacing = value;
        };

        controller.OnVerticalSlider += delegate (float value)
        {
            EditedCluster.Legend.LegendVerticalSpacing = value;
        };

        controller.OnScreenPositionChanged += delegate (Vector2 value)
        {
            EditedCluster.Legend.ScreenPosition = value;
        };

        controller.OnOffsetPositionChanged += delegate (Vector3 value)
        {
            EditedCluster.Legend.OffsetPosition = value;
        };

        controller.OnIveSettingDrop += delegate (string value)
        {
            EditedCluster.IveLabel.Mode = (BelneTec.SettingsMode)Enum.Parse(typeof(BelneTec.SettingsMode), value, true);
        };

        controller.OnShowIveLabelsToggle += delegate (bool value)
        {
            EditedCluster.IveLabel.Show = value;
        };

        controller.OnIveShowValueToggle += delegate (bool value)
        {
            EditedCluster.IveLabel.AddValue = value;
        };

        controller.OnIveShowPercentageToggle += delegate (bool value)
        {
            EditedCluster.IveLabel.AddPercentage = value;
        };

        controller.OnIveShowDateToggle += delegate (bool value)
        {
            EditedCluster.IveLabel.AddDate = value;
        };

        controller.OnIveWrapLabelToggle += delegate (bool value)
        {
            EditedCluster.IveLabel.WrapLabel = value;
        };

        controller.OnIvePrefixField += delegate (string value)
        {
            EditedCluster.IveLabel.Prefix = value;
        };
        controller.OnIveInterfixField += delegate (string value)
        {
            EditedCluster.IveLabel.Interfix = value;
        };

        controller.OnIveSuffixField += delegate (string value)
        {
            EditedCluster.IveLabel.Suffix = value;
        };

        controller.OnIveValueFormatField += delegate (string value)
        {
            EditedCluster.IveLabel.ValueFormat = value;
        };
        controller.OnIveDateFormatField += delegate (string value)
        {
            EditedCluster.IveLabel.DateFormat = value;
        };

        controller.OnIvePointSizeSlider += delegate (float value)
        {
            EditedCluster.IveLabel.PointSize = value;
        };

        controller.OnIveLineThicknessSlider += delegate (float value)
        {
            EditedCluster.IveLabel.LineThickness = value;
        };

        // ShowElement holds five flags: indexes 0 to 2 for the three label points and 3 and 4 for
        // the two label lines.
        controller.OnIvePoint1Toggle += delegate (bool value)
        {
            EditedCluster.IveLabel.ShowElement[0] = value;
        };

        controller.OnIvePoint2Toggle += delegate (bool value)
        {
            EditedCluster.IveLabel.ShowElement[1] = value;
        };

        controller.OnIvePoint3Toggle += delegate (bool value)
        {
            EditedCluster.IveLabel.ShowElement[2] = value;
        };

        controller.OnIveLine1Toggle += delegate (bool value)
        {
            EditedCluster.IveLabel.ShowElement[3] = value;
        };

        controller.OnIveLine2Toggle += delegate (bool value)
        {
            EditedCluster.IveLabel.ShowElement[4] = value;
        };

        // Keeps a format only for FLOAT and TIME columns of the selected data column; any other
        // column type clears both the stored format and the field.
        controller.OnAbscissaFormatField += delegate (string format)
        {
            // Formatting is tried with the it-IT culture.
            System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.GetCultureInfo("it-IT");

            // For a FLOAT column the format is checked against the current date field value. If
            // that text does not parse as a float, the format is stored unchecked.
            if (CurrentReaderColumn.Type == BelneTec.CsvColumnType.FLOAT)
            {
                try
                {
                    float value;
                    // The string produced is discarded; the call only serves to raise
                    // FormatException for an invalid format string.
                    if (float.TryParse(controller.DateValueField.value, out value))
                        value.ToString(format, cultureInfo);
                }
                catch (FormatException)
                {
                    EditedCluster.Legend.AbscissaFormat = "";
                    controller.AbscissaFormatField.SetValueWithoutNotify("");
                    return;
                }
            }
            else if (CurrentReaderColumn.Type != BelneTec.CsvColumnType.TIME)
            {
                // Reached for column types other than FLOAT and TIME; a TIME column keeps the
                // typed format without any check.
                EditedCluster.Legend.AbscissaFormat = "";
                controller.AbscissaFormatField.SetValueWithoutNotify("");
                return;
            }

            // Stored only when no branch above returned.
            EditedCluster.Legend.AbscissaFormat = format;
        };

        controller.OnShowItemLabelsToggle += delegate (bool value)
        {
            EditedCluster.ItemLabel.Show = value;
        };

        controller.OnItemSettingDrop += delegate (string value)
        {
            EditedCluster.ItemLabel.Mode = (BelneTec.SettingsMode)Enum.Parse(typeof(BelneTec.SettingsMode), value, true);
        };

        controller.OnItemAlignmentDrop += delegate (string value)
        {
            EditedCluster.ItemLabel.Alignment = (ChartAndGraph.ChartLabelAlignment)Enum.Parse(typeof(ChartAndGraph.ChartLabelAlignment), value, true);
        };

        controller.OnItemSeparationSlider += delegate (float value)
        {
            EditedCluster.ItemLabel.Seperation = value;
        };

        controller.OnItemBreadthSlider += delegate (float value)
        {
            EditedCluster.ItemLabel.Breadth = value;
        };

        controller.OnItemDepthSlider += delegate (float value)
        {
            EditedCluster.ItemLabel.Depth = value;
        };

        controller.OnItemPrefixField += delegate (string value)
        {
            EditedCluster.ItemLabel.Prefix = value;
        };

        controller.OnItemSuffixField += delegate (string value)
        {
            EditedCluster.ItemLabel.Suffix = value;
        };

        controller.OnItemFormatField += delegate (string value)
        {
            EditedCluster.ItemLabel.Format = value;
        };

        // Moving the slider sets the manager's date index and writes the matching date into the
        // text field without raising its event, so the two widgets do not call each other back.
        controller.OnDateIndexSlider += delegate (int value)
        {
            BaseManager.SetDateIndex(value);
            // Bar charts also redraw their vertical axis for the chosen index.
            controller.DateValueField.SetValueWithoutNotify(BaseManager.GetDate(value));
            if (EditedCluster.Type == BelneTec.DataSetType.Bar)
            {
                BarManager.UpdateVerticalAxis(value);
            }
        };

        // The typed date goes to the manager, and the slider is then set to whatever index the
        // manager settled on.
        controller.OnDateValueField += delegate (string value)
        {
            BaseManager.SetDate(value);
            controller.DateIndexSlider.SetValueWithoutNotify(BaseManager.CurrentDateIndex);
            if (EditedCluster.Type == BelneTec.DataSetType.Bar)
            {
                BarManager.UpdateVerticalAxis(BaseManager.CurrentDateIndex);
            }
        };

        // Choosing another column reloads the current category and label widgets; the value
        // argument is not used, because SetCurrentCategory reads the dropdown itself.
        controller.OnDataColumnDrop += delegate (string value)
        {
            SetCurrentCategory();
        };

        // Both the show and the abscissa toggle can add or remove legend entries and always start
        // a data reload.
        controller.OnColumnAbscissaToggle += CategoryAbscissaChanged;

        controller.OnColumnShowToggle += CategoryShowChanged;

        controller.OnColumnOverallToggle += CategoryOverallChanged;

        // Only the operator is stored here; the data is not filtered until the apply filter button
        // is pressed.
        controller.OnFilterDrop += delegate (string value)
        {
            CurrentReaderCategory.filterOperator = (BelneTec.FilterOperator)Enum.Parse(typeof(BelneTec.FilterOperator), value, true);
        };

        // The filter value is stored first. The reload runs only if NeedReload finds a difference.
        controller.OnApplyFilterBtn += delegate {
            // GetFilter's text replaces the category's filter value before NeedReload compares it
            // with the original.
            CurrentReaderCategory.filterValue = controller.GetFilter();
            if (NeedReload())
                StartCoroutine(ReloadData(EditedCluster));           
        };

        // The colour goes to the current category; UpdateChart passes this category to UpdateColor
        // on the next FixedUpdate.
        controller.OnCategoryDataPickerChanged += delegate (Color value)
        {
            CurrentReaderCategory.SetColor(value);
        };

        controller.OnLegendField += delegate (string value)
        {
            CurrentReaderCategory.Label = value;
        };

        controller.OnDefaultIveLabel += ResetToDefaultIveLabel;

        controller.OnApplyBtn += ApplyChanges;

        controller.OnResetBtn += CheckIfNeedReload;

        // When the window closes, the colour picker is hidden and Bar and Pie/Graph charts go back
        // to their last date index. Disabling the component stops FixedUpdate until SetCluster
        // enables it again.
        CloseWindowController.OnHideWindow += delegate ()
        {
            UIManager.HideWindow<ColorPickerController>();

            if (BarManager)
                BarManager.UpdateVerticalAxis(BarManager.MaxDateIndex);

            if (BaseManager)
                BaseManager.SetDateIndex(BaseManager.MaxDateIndex);

            enabled = false;
        };
    }

    /// <summary>
    /// Opens the editor only after SetCluster accepts the cluster and its DataLink is set and
    /// absolute; every failure shows a message and leaves the window closed.
    /// </summary>
    public override void Open()
    {
        int result = SetCluster(false, true);

        // A negative result means validation failed, and SetCluster has already hidden the window.
        if (result < 0)
            return;

        // A zero result means the cluster is not a Graph, Bar or Pie.
        if (result == 0)
        {
            Engine.Message("Operazioni applicabili solo a cluster di tipo Graph, Bar o Pie");
            return;
        }

        if (EditedCluster.DataLink == null)
        {
            Engine.Message("Non e' stato ancora definita la sorgente dei dati per il grafico " + EditedCluster.Name + Environment.NewLine +
                 "Inizializzare il campo DataLink della window ChartEdit");
            return;
        }

        // A relative URI counts as no usable data source; the message includes the current
        // DataLink value.
        if (!EditedCluster.DataLink.IsAbsoluteUri)
        {
            Engine.Message("Non trovo la sorgente dei dati per il grafico " + EditedCluster.Name + Environment.NewLine +
                 "L'attuale valore, del campo DataLink della window ChartEdit, e'" + string.Format("{0}{1}", Environment.NewLine, EditedCluster.DataLink));
            return;
        }

        // The window is shown at (10, 50) and then filled from EditedCluster.
        UIManager.ShowWindow<ChartCategoriesController>(10, 50);
        controller.Initialize(EditedCluster);
    }

    /// <summary>
    /// Handles the answer to the save question. Yes saves through ApplyChangesCoroutine. Any other
    /// answer puts the chart back to OriginalCluster, reloading the data when NeedReload sees
    /// category changes and otherwise only reapplying the settings.
    /// </summary>
    protected override void SaveChanges(System.Windows.Forms.DialogResult button)
    {
        if (button == System.Windows.Forms.DialogResult.Yes)
        {
            StartCoroutine(ApplyChangesCoroutine());
        }
        else
        {
            // Tells the Pie manager that updates no longer come from the editor before the
            // original is restored.
            if (PieManager)
                PieManager.UpdateFromEditor = false;

            // Category differences change which data is loaded, so a settings reapply alone would
            // leave the chart showing the edited columns.
            if (NeedReload())
            {
                // Column copies are restored from OriginalColumns so the edited flags on the
                // reader copies are dropped too.
                EditedColumns.Clear();

                foreach (BelneTec.CsvColumn item in OriginalColumns)
                {
                    EditedColumns.Add(item.DeepCopy());
                }

                // readCSV is true here, unlike the other reloads, so the data is read from the CSV
                // again.
                StartCoroutine(ReloadData(OriginalCluster, true));
            }
            else {
                // No data change: reapplying the original settings with false as the second
                // argument is enough.
                switch (OriginalCluster.Type)
                {
                    case BelneTec.DataSetType.Graph:
                        GraphManager.SetFromCluster(OriginalCluster, false);
                        break;
                    case BelneTec.DataSetType.Bar:
                        BarManager.SetFromCluster(OriginalCluster, false);
                        break;
                    case BelneTec.DataSetType.Pie:
                        PieManager.SetFromCluster(OriginalCluster, false);
                        break;
                    default:
                        break;
                }
            }            
        }

        // Camera movement is turned back on whichever answer was given.
        Engine.cameraMovement.enabled = true;

        // A pending quit goes ahead only after the save or discard work has been started.
        if (wantsToQuit)
        {
            StartCoroutine(QuitDelay());
        }
    }

    /// <summary>
    /// Loads the current cluster from the chart data and rebuilds the editing state. It returns -1
    /// when validation fails, 0 for a cluster type other than Graph, Bar or Pie, and 1 on success.
    /// ReloadData calls it after every reload, and Open calls it first.
    /// </summary>
    public int SetCluster(bool checkForChanges, bool showMessage)
    {
        // Enables the component so FixedUpdate runs again after the window was hidden.
        enabled = true;

        // With checkForChanges, pending edits trigger the save question before the clusters are
        // replaced.
        if (checkForChanges && Changes())
        {
            SaveQuestion();
        }

        // Both clusters are cleared first, so on failure Changes reports no edits and FixedUpdate
        // does nothing.
        EditedCluster = OriginalCluster = null;

        (bool valid, BelneTec.ChartData chartData) = ValidateCluster(showMessage);

        if (!valid)
        {
            UIManager.HideWindow<ChartCategoriesController>();
            return -1;
        }

        // OriginalCluster holds the object returned by GetCurrentCluster.
        OriginalCluster = chartData.GetCurrentCluster();

        if (OriginalCluster.Type != BelneTec.DataSetType.Graph && OriginalCluster.Type != BelneTec.DataSetType.Bar && OriginalCluster.Type != BelneTec.DataSetType.Pie)
        {
            return 0;
        }

        // Managers must be found before anything below uses BaseManager.
        GetManagers();

        // Lets the manager apply the column colours of the original cluster.
        BaseManager.ColumnColor(OriginalCluster);

        // For each live label, the line lengths are read back into the original cluster's label
        // settings with the same header and rounded to three decimals. A label with no matching
        // header is skipped.
        foreach (ChartLabel item in BaseManager.IveLabelCategories)
        {
            CurrentIveLabelCategory = OriginalCluster.IveLabelCategories.Find(x => x.Header == item.Header);

            if (CurrentIveLabelCategory != null)
            {
                item.GetOffsetLenght(out CurrentIveLabelCategory.LineLenght2, out CurrentIveLabelCategory.LineLenght3);

                CurrentIveLabelCategory.LineLenght2 = BelneTec.Utils.Round(CurrentIveLabelCategory.LineLenght2, 3);
                CurrentIveLabelCategory.LineLenght3 = BelneTec.Utils.Round(CurrentIveLabelCategory.LineLenght3, 3);
            }
        }

        // EditedCluster is a new object filled from the original, so edits never touch
        // OriginalCluster until a save copies them back.
        EditedCluster = new BelneTec.Cluster();

        EditedCluster.CopyFrom(OriginalCluster);

        controller.DataColumnDrop.choices = GetCSVColumns();

        controller.DataColumnDrop.index = 0;

        // The window's category widgets are first filled from the manager, before Reset selects a
        // specific column's category.
        controller.SetCategory(BaseManager);

        // Reset copies the original again, selects the category for the dropdown's first column
        // and refreshes the window or chart.
        Reset();       

        return 1;
    }

    /// <summary>
    /// Rebuilds both column lists from the chart's CSVReader and returns their headers for the
    /// dropdown. It also sets the date slider range to 0 to MaxDateIndex and shows the manager's
    /// current date.
    /// </summary>
    private List<string> GetCSVColumns()
    {
        // New lists, not Clear, so copies handed out earlier are left as they were.
        EditedColumns = new List<BelneTec.CsvColumn>();

        OriginalColumns = new List<BelneTec.CsvColumn>();

        List<string> c = new List<string>();

        // The CSVReader is looked up under the cluster's GameObject; without one the dropdown ends
        // up empty.
        CSVReader csv = EditedCluster.Go.GetComponentInChildren<CSVReader>();

        if (csv)
            foreach (BelneTec.CsvColumn item in csv.Current.Columns)
            {
                // Columns of type NONE are left out of the dropdown and both lists. Every other
                // column gets two separate deep copies, one per list.
                if(item.Type != BelneTec.CsvColumnType.NONE)
                {
                    EditedColumns.Add(item.DeepCopy());

                    OriginalColumns.Add(item.DeepCopy());

                    c.Add(item.Header);
                }                
            }

        controller.DataColumnDrop.choices = c;

        controller.DataColumnDrop.index = 0;

        // The slider spans every date index of the loaded data, e.g. MaxDateIndex 11 gives 0 to
        // 11.
        controller.DateIndexSlider.lowValue = 0;
        controller.DateIndexSlider.highValue = BaseManager.MaxDateIndex;
        controller.DateIndexSlider.SetValueWithoutNotify(BaseManager.CurrentDateIndex);
        controller.DateValueField.SetValueWithoutNotify(BaseManager.GetCurrentDate());

        return c;
    }

    /// <summary>
    /// Picks the manager component under the cluster's GameObject that matches its type and also
    /// stores it in BaseManager. An unknown type leaves both untouched.
    /// </summary>
    private void GetManagers()
    {
        switch (OriginalCluster.Type)
        {
            default:
                break;
            case BelneTec.DataSetType.Graph:
                GraphManager = OriginalCluster.Go.GetComponentInChildren<IVE_Graph_Manager>();
                BaseManager = GraphManager;
                break;
            case BelneTec.DataSetType.Bar:
                BarManager = OriginalCluster.Go.GetComponentInChildren<IVE_Bar_Manager>();
                BaseManager = BarManager;
                break;
            case BelneTec.DataSetType.Pie:
                PieManager = OriginalCluster.Go.GetComponentInChildren<IVE_Pie_Manager>();
                BaseManager = PieManager;
                break;
        }
    }

    /// <summary>
    /// Builds the window title from the cluster name, e.g. name Sales gives Chart Sales, or just
    /// Chart for an empty name.
    /// </summary>
    private void SetTitle()
    {
        string title = EditedCluster.Name.Length > 0 ? "Chart " + EditedCluster.Name : "Chart";

        // "(*)" in front of the title marks unsaved edits; FixedUpdate calls this every step, so
        // the mark follows Changes.
        if (Changes())
            title = "(*)" + title;

        controller.WindowController.SetTitleWindow(title);

        // The save question text is rebuilt with the current cluster name.
        adc = "Vuoi salvare le modifiche del grafico " + EditedCluster.Name + "?";       
    }

    /// <summary>
    /// Discards the working copy by copying OriginalCluster over it, then refreshes the category
    /// widgets and either the chart or the window.
    /// </summary>
    protected override void Reset()
    {
        EditedCluster.CopyFrom(OriginalCluster);

        // Without a GameObject there is no chart to refresh, and Resetting stays as it was.
        if (!EditedCluster.Go)
            return;

        SetCurrentCategory();

        // With the window hidden, the chart is updated directly. Otherwise the window is refilled,
        // and FixedUpdate pushes the copy to the chart.
        if (controller.IsWindowHide)
            UpdateChart();
        else                    
            controller.Initialize(EditedCluster);

        Resetting = false;
    }

    /// <summary>
    /// Resolves the column, legend category and label category for the dropdown's current header,
    /// fills the window with them and aligns the live label with the stored offsets. It stops early
    /// when there is no matching column or label category.
    /// </summary>
    private void SetCurrentCategory()
    {
        CurrentReaderCategory = null;
        CurrentIveLabelCategory = null;

        // Matches by header text, so two columns with the same header resolve to the first one.
        CurrentReaderColumn = EditedColumns.Find(x => x.Header == controller.DataColumnDrop.value);            

        if (CurrentReaderColumn == null)
            return;

        // A column already in the legend is edited through its legend entry.
        CurrentReaderCategory = EditedCluster.LegendCategories.Find(x => x.Header == CurrentReaderColumn.Header);

        // A column not yet in the legend is edited through its own Category, which the show and
        // abscissa handlers add to the legend later.
        if (CurrentReaderCategory == null)
        {
            CurrentReaderCategory = CurrentReaderColumn.Category;
        }

        controller.SetCategory(CurrentReaderCategory);

        CurrentIveLabelCategory = EditedCluster.IveLabelCategories.Find(x => x.Header == CurrentReaderColumn.Header);

        if(CurrentIveLabelCategory == null)
        {
            return;
        }

        // The live label with the same header becomes the manager's current label, and the
        // editor's Point2 and Point3 offsets are applied to it. Its own Point1 offset is kept.
        BaseManager.CurrentIveLabelCategory = BaseManager.IveLabelCategories.Find(x => x.Header == CurrentIveLabelCategory.Header);

        if (BaseManager.CurrentIveLabelCategory != null)
        {            
            BaseManager.CurrentIveLabelCategory.SetPointOffset(BaseManager.CurrentIveLabelCategory.Point1Offset, CurrentIveLabelCategory.Point2Offset, CurrentIveLabelCategory.Point3Offset);
            // Line lengths are then read back from the label, because they follow from the new
            // offsets.
            BaseManager.CurrentIveLabelCategory.GetOffsetLenght(out CurrentIveLabelCategory.LineLenght2, out CurrentIveLabelCategory.LineLenght3);                        
            StartCoroutine(BaseManager.ResetIveLabelsCoroutine());
        }

        // The widgets are filled even when no live label matched, from the stored category values.
        SetWidgetFromCurrentIveLabelCategory();
    }

    /// <summary>
    /// Rounds every offset and line length of the current label category to three decimals and
    /// shows them in the window. Example: 0.12349 becomes 0.123.
    /// </summary>
    private void SetWidgetFromCurrentIveLabelCategory()
    {
        if (CurrentIveLabelCategory == null)
            return;

        CurrentIveLabelCategory.Point1Offset = BelneTec.Utils.Round(CurrentIveLabelCategory.Point1Offset, 3);
        CurrentIveLabelCategory.Point2Offset = BelneTec.Utils.Round(CurrentIveLabelCategory.Point2Offset, 3);
        CurrentIveLabelCategory.Point3Offset = BelneTec.Utils.Round(CurrentIveLabelCategory.Point3Offset, 3);
        CurrentIveLabelCategory.TextOffset = BelneTec.Utils.Round(CurrentIveLabelCategory.TextOffset, 3);
        CurrentIveLabelCategory.LineLenght2 = BelneTec.Utils.Round(CurrentIveLabelCategory.LineLenght2, 3);
        CurrentIveLabelCategory.LineLenght3 = BelneTec.Utils.Round(CurrentIveLabelCategory.LineLenght3, 3);
        controller.SetCategory(CurrentIveLabelCategory);
    }

    /// <summary>
    /// Called each FixedUpdate. It compares the label widgets with the stored label category and
    /// pushes any difference to the live label. After each change it reads the label back, rounds
    /// the values and updates the cluster, so the same difference is not seen again on the next
    /// step.
    /// </summary>
    private void SetCurrentIveLabelCategoryFromWidget()
    {
        if (CurrentIveLabelCategory == null)
            return;

        if (BaseManager.CurrentIveLabelCategory == null)
            return;

        // The text offset is copied to both the live label and the stored category every step,
        // without a comparison.
        BaseManager.CurrentIveLabelCategory.TextOffset = CurrentIveLabelCategory.TextOffset = controller.categoryOffsetVectorController.GetValue();

        // A changed first point moves the label origin on Bar and Pie charts; Graph charts have no
        // origin update here but still reread the label.
        if (!BelneTec.Utils.Vector3Equals(CurrentIveLabelCategory.Point1Offset, controller.categoryP1OffsetVectorController.GetValue()))
        {
            switch (EditedCluster.Type)
            {
                case BelneTec.DataSetType.Bar:
                    BarManager.UpdateIveLabelOrigin(BaseManager.CurrentIveLabelCategory, controller.categoryP1OffsetVectorController.GetValue());
                    break;
                case BelneTec.DataSetType.Pie:
                    // Pie charts also take the two line lengths from the sliders when the origin
                    // moves.
                    PieManager.UpdateIveLabelOrigin(BaseManager.CurrentIveLabelCategory, controller.categoryP1OffsetVectorController.GetValue(), controller.Line2Slider.value, controller.Line3Slider.value);
                    break;
                default:
                    break;
            }

            SetCurrentIveLabelCategoryFromBaseManager();

            SetWidgetFromCurrentIveLabelCategory();

            BaseManager.UpdateCurrentCluster(EditedCluster);
        }


        // The line length sliders are compared with exact float equality. The stored values are
        // rounded to three decimals on every resync, so they match the values the widgets were
        // filled with.
        if (CurrentIveLabelCategory.LineLenght2 != controller.Line2Slider.value || CurrentIveLabelCategory.LineLenght3 != controller.Line3Slider.value)
        {
            switch (EditedCluster.Type)
            {
                case BelneTec.DataSetType.Graph:
                    GraphManager.UpdateIveLabelPoint(BaseManager.CurrentIveLabelCategory, controller.Line2Slider.value, controller.Line3Slider.value);
                    break;
                case BelneTec.DataSetType.Bar:
                    BarManager.UpdateIveLabelPoint(BaseManager.CurrentIveLabelCategory, controller.Line2Slider.value, controller.Line3Slider.value);
                    break;
                case BelneTec.DataSetType.Pie:
                    PieManager.UpdateIveLabelPoint(BaseManager.CurrentIveLabelCategory, controller.Line2Slider.value, controller.Line3Slider.value);
                    break;
                default:
                    break;
            }

            SetCurrentIveLabelCategoryFromBaseManager();

            SetWidgetFromCurrentIveLabelCategory();
            BaseManager.UpdateCurrentCluster(EditedCluster);
        }

        // Second and third point offsets are written straight into the stored category. The live
        // label gets them with its own first point kept, and its line lengths are then read back.
        if (!BelneTec.Utils.Vector3Equals(CurrentIveLabelCategory.Point2Offset, controller.categoryP2OffsetVectorController.GetValue()) ||
            !BelneTec.Utils.Vector3Equals(CurrentIveLabelCategory.Point3Offset, controller.categoryP3OffsetVectorController.GetValue()))
        {
            CurrentIveLabelCategory.Point2Offset = controller.categoryP2OffsetVectorController.GetValue();
            CurrentIveLabelCategory.Point3Offset = controller.categoryP3OffsetVectorController.GetValue();

            BaseManager.CurrentIveLabelCategory.SetPointOffset(BaseManager.CurrentIveLabelCategory.Point1Offset, CurrentIveLabelCategory.Point2Offset, CurrentIveLabelCategory.Point3Offset);
            BaseManager.CurrentIveLabelCategory.GetOffsetLenght(out CurrentIveLabelCategory.LineLenght2, out CurrentIveLabelCategory.LineLenght3);

            SetWidgetFromCurrentIveLabelCategory();
            BaseManager.UpdateCurrentCluster(EditedCluster);
        }
    }

    /// <summary>
    /// Copies the live label's text offset, point offsets and line lengths into the stored label
    /// category. The stored Point1Offset takes the label's OriginOffset.
    /// </summary>
    private void SetCurrentIveLabelCategoryFromBaseManager()
    {
        if (CurrentIveLabelCategory == null || BaseManager.CurrentIveLabelCategory == null)
            return;

        CurrentIveLabelCategory.TextOffset = BaseManager.CurrentIveLabelCategory.TextOffset;

        CurrentIveLabelCategory.Point1Offset = BaseManager.CurrentIveLabelCategory.OriginOffset;
        CurrentIveLabelCategory.Point2Offset = BaseManager.CurrentIveLabelCategory.Point2Offset;
        CurrentIveLabelCategory.Point3Offset = BaseManager.CurrentIveLabelCategory.Point3Offset;

        BaseManager.CurrentIveLabelCategory.GetOffsetLenght(out CurrentIveLabelCategory.LineLenght2, out CurrentIveLabelCategory.LineLenght3);
    }

    /// <summary>
    /// Lets the type-specific manager restore its default layout for the current label. The result
    /// is then copied into the cluster, the stored category and the widgets, in that order.
    /// </summary>
    private void ResetToDefaultIveLabel()
    {
        if (BaseManager.CurrentIveLabelCategory == null)
            return;

        switch (EditedCluster.Type)
        {
            case BelneTec.DataSetType.Graph:
                GraphManager.SetDefaultIveLabel(GraphManager.CurrentIveLabelCategory);
                break;
            case BelneTec.DataSetType.Bar:
                BarManager.SetDefaultIveLabel(BarManager.CurrentIveLabelCategory);
                break;
            case BelneTec.DataSetType.Pie:
                PieManager.SetDefaultIveLabel(PieManager.CurrentIveLabelCategory);
                break;
            default:
                break;
        }

        BaseManager.UpdateCurrentCluster(EditedCluster);
        SetCurrentIveLabelCategoryFromBaseManager();
        SetWidgetFromCurrentIveLabelCategory();
    }

    /// <summary>
    /// Writes EditedCluster into the chart data's table at the current cluster index, then reports
    /// the result. On error the edits are reset. On success OriginalCluster takes the edited
    /// values, so Changes reports nothing until the next edit.
    /// </summary>
    private IEnumerator ApplyChangesCoroutine()
    {
        BelneTec.ChartData data = IVE_MainChart.ChartDataManager.GetChartData();

        if (data != null)
        {
            // Without chart data nothing is saved, but the error check below still runs.
            BelneTec.Utils.SaveCluster(data.Option.DataTable, data.ClusterIndex, EditedCluster);
        }

        // Utils.Error carries the save error text; any non-empty text counts as failure, and the
        // message shows it.
        if (BelneTec.Utils.Error.Length > 0)
        {
            Engine.Message(BelneTec.Utils.Error);
            Reset();
            Saving = false;
            yield break;
        }
        else
            OriginalCluster.CopyFrom(EditedCluster);

        Engine.Message("Modifiche Effettuate!");

        Saving = false;
        yield break;
    }

    /// <summary>
    /// Saving runs as a coroutine, so ApplyChanges returns before the result message appears.
    /// </summary>
    protected override void ApplyChanges()
    {
        StartCoroutine(ApplyChangesCoroutine());
    }

    /// <summary>
    /// Reset button: when category changes need it, the data is reloaded from the original cluster;
    /// otherwise the settings are only copied back.
    /// </summary>
    private void CheckIfNeedReload()
    {
        if (NeedReload())
        {
            // The original values are copied into EditedCluster first, because ReloadData reloads
            // whichever cluster it is given.
            EditedCluster.CopyFrom(OriginalCluster);
            StartCoroutine(ReloadData(EditedCluster));
        }
        else
            Reset();
    }

    /// <summary>
    /// Adds the current column to the legend when it is shown and removes it when it is neither
    /// shown nor the abscissa, then reloads the data. Text (STRING) columns cannot be shown; the
    /// toggle is turned back off without raising its event.
    /// </summary>
    private void CategoryShowChanged(bool on)
    {
        if (on && CurrentReaderColumn.Type == BelneTec.CsvColumnType.STRING)
        {
            Engine.Message("La colonna che si vuole mostrate (" + CurrentReaderColumn.Header + ") e' di tipo alfanumerico" + Environment.NewLine +
                "Si possono mostrare solo colonne di tipo numerico o di tipo data");

            controller.ColumnShowToggle.SetValueWithoutNotify(false);
            // The flag is set on both the category being edited and the column's own category,
            // which can be the same object.
            CurrentReaderCategory.show = CurrentReaderColumn.Category.show = false;
            return;
        }

        CurrentReaderCategory.show = CurrentReaderColumn.Category.show = on;

        // Legend and label lists are indexed in pairs: each add below appends to both and each
        // removal uses the same index in both.
        int index = EditedCluster.LegendCategories.FindIndex(x => x.Header == CurrentReaderCategory.Header);

        if (CurrentReaderCategory.show && index < 0)
        {
            // Fully transparent black counts as no colour yet, so Utils.GetColor supplies one
            // before the category enters the legend.
            if (CurrentReaderCategory.GetColor() == new Color(0, 0, 0, 0))
            {
                CurrentReaderCategory.SetColor(BelneTec.Utils.GetColor());
            }

            // A deep copy goes into the legend, with a new label category carrying only the
            // header; e.g. showing column Price appends a copy of its category and a label for
            // Price.
            EditedCluster.LegendCategories.Add(CurrentReaderCategory.DeepCopy());
            EditedCluster.IveLabelCategories.Add(new BelneTec.IveLabelCategory() { Header = CurrentReaderCategory.Header });
        }
        else if (!CurrentReaderCategory.show && !CurrentReaderCategory.abscissa && index >= 0)
        {
            // Removal happens only if the category is not the abscissa either, so hiding the
            // abscissa column keeps its entry.
            EditedCluster.LegendCategories.RemoveAt(index);
            EditedCluster.IveLabelCategories.RemoveAt(index);
        }

        // Every change reloads the data, even when the legend list was left unchanged.
        StartCoroutine(ReloadData(EditedCluster));
    }

    /// <summary>
    /// Marks or unmarks the current column as the x-axis category, then reloads the data. At most
    /// one legend category may be the abscissa, and the column must accept that role.
    /// </summary>
    private void CategoryAbscissaChanged(bool on)
    {
        // The flag is set on the column's category and on the edited category before the checks,
        // and each refusal below clears the edited one again.
        CurrentReaderColumn.Category.abscissa = CurrentReaderCategory.abscissa = on;

        int index = EditedCluster.LegendCategories.FindIndex(x => x.Header == CurrentReaderCategory.Header);

        if (CurrentReaderCategory.abscissa && index < 0)
        {
            // The current category is not in the legend yet (index below zero), so any match here
            // is another column already acting as abscissa.
            BelneTec.Category c = EditedCluster.LegendCategories.Find(x => x.abscissa);

            if (c != null)
            {
                Engine.Message("Risulta gia' presente una categoria ascissa (" + c.Header + ")" + Environment.NewLine +
                    "Non e' possible aggiungerne un'altra.");

                CurrentReaderCategory.abscissa = false;
                controller.ColumnAbscissaToggle.SetValueWithoutNotify(false);

                return;
            }

            if (!CurrentReaderColumn.IsAbscissaType)
            {
                Engine.Message("La categoria scelta (" + CurrentReaderCategory.Header + ")" + string.Format("{0}Non puo' essere di tipo ascissa in quanto il suo formato e' {1}",
                    Environment.NewLine, CurrentReaderColumn.Type));
                CurrentReaderCategory.abscissa = false;
                controller.ColumnAbscissaToggle.SetValueWithoutNotify(false);
                return;
            }

            // A TIME abscissa gets a date-style legend title and the format dd/MM/yyyy. Any other
            // type puts the column header in the title and clears the format; the <?...> tokens
            // stay in the title as written.
            if (CurrentReaderColumn.Type == BelneTec.CsvColumnType.TIME)
            {
                BaseManager.ChartLegendTitle = "<?cluster>: situazione al\n<?abscissa>";
                EditedCluster.Legend.AbscissaFormat = "dd/MM/yyyy";
            }
            else
            {
                BaseManager.ChartLegendTitle = "<?cluster>:\n" + CurrentReaderCategory.Header + " <?abscissa>";
                EditedCluster.Legend.AbscissaFormat = "";
            }

            // The new abscissa joins the legend and label lists together, like a shown column.
            EditedCluster.LegendCategories.Add(CurrentReaderCategory.DeepCopy());
            EditedCluster.IveLabelCategories.Add(new BelneTec.IveLabelCategory() { Header = CurrentReaderCategory.Header });
        }
        else if (!CurrentReaderCategory.abscissa && !CurrentReaderCategory.show && index >= 0)
        {
            // Entries are removed only when the category is neither abscissa nor shown.
            EditedCluster.LegendCategories.RemoveAt(index);
            EditedCluster.IveLabelCategories.RemoveAt(index);
        }

        StartCoroutine(ReloadData(EditedCluster));
    }

    /// <summary>
    /// Sets the overall flag of the current category and reloads the data. Text (STRING) columns
    /// are refused when switched on.
    /// </summary>
    private void CategoryOverallChanged(bool on)
    {
        if (on && CurrentReaderColumn.Type == BelneTec.CsvColumnType.STRING)
        {
            Engine.Message("La colonna che si vuole mostrate (" + CurrentReaderColumn.Header + ") e' di tipo alfanumerico" + Environment.NewLine +
                "Si possono mostrare solo colonne di tipo numerico o di tipo data");

            controller.ColumnShowToggle.SetValueWithoutNotify(false);
            CurrentReaderCategory.show = CurrentReaderColumn.Category.show = false;
            return;
        }

        // Only the edited category gets the flag; the column's own category is not changed here.
        CurrentReaderCategory.overall = on;

        StartCoroutine(ReloadData(EditedCluster));
    }

    /// <summary>
    /// Decides whether edits change which data is loaded. It returns true when a new legend
    /// category is shown or is the abscissa, or an existing one differs from the original in
    /// abscissa, show, filter operator or filter value. Colour or label changes alone return false.
    /// </summary>
    private bool NeedReload()
    {
        bool reload = false;

        foreach (BelneTec.Category edited in EditedCluster.LegendCategories)
        {
            // Categories are matched by header between the two clusters.
            BelneTec.Category original = OriginalCluster.LegendCategories.Find(x => x.Header == edited.Header);

            if (original == null)
            {
                if (edited.abscissa || edited.show)
                    reload = true;
            }
            else if (edited.abscissa != original.abscissa || edited.show != original.show || edited.filterOperator != original.filterOperator || edited.filterValue != original.filterValue)
            {
                // NeedReload is read-only. The original category keeps its saved values so that
                // revert and discard can restore them.
                reload = true;
            }

        }

        // The loop does not stop at the first difference, but the result is the same.
        return reload;
    }

    /// <summary>
    /// Reloads the chart data for the given cluster while a blocking message is shown, then writes
    /// that cluster into the chart data and rebuilds the editing state through SetCluster. readCSV
    /// is passed to LoadData and is true only for the discard path.
    /// </summary>
    private IEnumerator ReloadData(BelneTec.Cluster cluster, bool readCSV = false)
    {
        // Set before the first yield, so FixedUpdate stays paused for the whole reload.
        reloadingData = true;

        // With no abscissa left in the legend, every reader column loses its abscissa flag and the
        // chart is cleared before loading.
        if (EditedCluster.LegendCategories.Find(x => x.abscissa) == null)
        {
            foreach (BelneTec.CsvColumn cc in BaseManager.Reader.Current.Columns)
                cc.Category.abscissa = false;

            switch (EditedCluster.Type)
            {
                case BelneTec.DataSetType.Graph:
                    GraphManager.Clear();
                    break;
                case BelneTec.DataSetType.Bar:
                    BarManager.Clear();
                    break;
                case BelneTec.DataSetType.Pie:
                    PieManager.Clear();
                    break;
                default:
                    break;
            }
        }

        // The message window has no close button, so the user has to wait for the reload.
        UIManager.ShowAndInitializeWindow<MessageController, MessageController.Data>(new MessageController.Data() { Text = "Operazione in corso ... Attendere prego!", ShowCloseButton = false });

        // Waits one frame so the message is drawn before the loading work starts.
        yield return null;

        // The chart type picks the LoadData type argument, and the reload waits for that coroutine
        // to finish. For any other type nothing is loaded.
        switch (EditedCluster.Type)
        {
            case BelneTec.DataSetType.Graph:
                yield return StartCoroutine(IVE_MainChart.ChartDataManager.LoadData<IVE_Graph>(cluster, EditedCluster.Go, readCSV));
                break;
            case BelneTec.DataSetType.Bar:
                yield return StartCoroutine(IVE_MainChart.ChartDataManager.LoadData<IVE_Bar>(cluster, EditedCluster.Go, readCSV));
                break;
            case BelneTec.DataSetType.Pie:
                yield return StartCoroutine(IVE_MainChart.ChartDataManager.LoadData<IVE_Pie>(cluster, EditedCluster.Go, readCSV));
                break;
        }

        // The date widgets follow the index the manager holds after loading, without raising their
        // events.
        controller.DateIndexSlider.SetValueWithoutNotify(BaseManager.CurrentDateIndex);
        controller.DateValueField.SetValueWithoutNotify(BaseManager.GetDate(BaseManager.CurrentDateIndex));

        BelneTec.ChartData data = IVE_MainChart.ChartDataManager.GetChartData();

        // The reloaded cluster's values are written into the chart data's current cluster, which
        // SetCluster then reads.
        if (data != null)
        {
            data.GetCurrentCluster().CopyFrom(cluster);            
        }

        // Without the change check or messages, so a reload never asks to save and never reports a
        // cluster type.
        SetCluster(false, false);

        UIManager.HideWindow<MessageController>();

        // Cleared last, so FixedUpdate resumes only once the state has been rebuilt.
        reloadingData = false;
    }

    /// <summary>
    /// Reports unsaved edits: a cluster-level difference, a legend category missing from or unequal
    /// to the original, or a different number of legend categories.
    /// </summary>
    protected override bool Changes()
    {
        // No cluster loaded means nothing to save.
        if (EditedCluster == null)
            return false;

        if (!EditedCluster.Equals(OriginalCluster))
        {
            return true;
        }

        // Counts edited categories that matched the original, to catch removed categories.
        // Example: original A and B, edited A gives 1, not 2, so it returns true.
        int i = 0;

        foreach (BelneTec.Category edited in EditedCluster.LegendCategories)
        {
            BelneTec.Category original = OriginalCluster.LegendCategories.Find(x => x.Header == edited.Header);
            if (original == null)
                return true;

            if (!edited.Equals(original))
                return true;

            i++;
        }

        if (i != OriginalCluster.LegendCategories.Count)
            return true;

        return false;
    }

    /// <summary>
    /// Each physics step, while updates are allowed and no reload is running, keeps the labels and
    /// the chart in line with EditedCluster.
    /// </summary>
    void FixedUpdate()
    {
        if (!CanUpdate) return;

        if (reloadingData)
            return;

        if (EditedCluster == null)
            return;

        // Label settings are passed to the manager every step, before the widget values are read.
        BaseManager.IveLabelUpdate(EditedCluster.IveLabel);

        // Label offsets and line lengths typed into the window reach the live label here, whether
        // or not the cluster differs.
        SetCurrentIveLabelCategoryFromWidget();

        // The manager's current cluster is the last state pushed to the chart; when it equals the
        // edited one, only the title is refreshed.
        if (BaseManager.CurrentCluster.Equals(EditedCluster))
        {
            SetTitle();
            return;
        }

        // A difference is pushed to the chart and copied into the manager's cluster, so the next
        // step sees them as equal and skips the update.
        UpdateChart();

        BaseManager.CurrentCluster.CopyFrom(EditedCluster);

        SetTitle();        
    }

    /// <summary>
    /// Applies EditedCluster to the chart: first the show flags for legend, item labels and labels,
    /// then the type-specific settings with true as the second argument, and the current category's
    /// colour.
    /// </summary>
    private void UpdateChart()
    {
        BaseManager.ShowLegend = EditedCluster.Legend.Show;
        BaseManager.ShowItemLabels = EditedCluster.ItemLabel.Show;
        BaseManager.IveLabel.Show = EditedCluster.IveLabel.Show;

        switch (EditedCluster.Type)
        {
            default:
                break;
            case BelneTec.DataSetType.Graph:
                GraphManager.SetFromCluster(EditedCluster, true);
                GraphManager.UpdateColor(CurrentReaderCategory);
                break;
            case BelneTec.DataSetType.Bar:
                BarManager.SetFromCluster(EditedCluster, true);
                BarManager.UpdateColor(CurrentReaderCategory);
                break;
            case BelneTec.DataSetType.Pie:
                // The Pie manager is flagged as updated from the editor before its settings are
                // set; discarding in SaveChanges clears the flag.
                PieManager.UpdateFromEditor = true;
                PieManager.SetFromCluster(EditedCluster, true);
                PieManager.UpdateColor(CurrentReaderCategory);
                break;
        }                
    }
}
