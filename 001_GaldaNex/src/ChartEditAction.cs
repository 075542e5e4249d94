/*
 * Edits one chart cluster of the current chart data through the ChartEditController window. Start
 * wires every UI event to a handler that writes straight into EditedCluster, except the data link,
 * which goes into the DataLink string. OriginalCluster holds a snapshot taken by SetCluster, and
 * Changes compares the two. FixedUpdate pushes the edited cluster into the scene and marks the
 * window title with (*) while it differs from the snapshot. ApplyChangesCoroutine checks and
 * propagates a rename, saves the cluster into the data table and reloads data when the link or row
 * step changed. RemoveCluster deletes the cluster and then selects whatever cluster is current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using BelneTec;

public class ChartEditAction : BaseAction
{
    ChartEditController controller;
    public override bool GlobalCoordinate
    {
        get { return controller.positionVectorController.GlobalCoordinate; }
    }

    /// <summary>
    /// EditedCluster is the cluster object taken from the chart data, so each handler write shows
    /// up on the live chart at once; OriginalCluster is a separate copy used to restore it and to
    /// detect changes.
    /// </summary>
    public Cluster EditedCluster { get; protected set; }
    Cluster OriginalCluster;
    IVE_Pie_Manager PieManager;
    IVE_Bar_Manager BarManager;
    IVE_Graph_Manager GraphManager;
    /// <summary>
    /// BaseManager points at whichever of the three typed managers matches the cluster type and
    /// stays null for any other type, so every use of it is guarded by a null test.
    /// </summary>
    IVE_AnyChart_Manager BaseManager;

    /// <summary>
    /// While set, FixedUpdate skips ChartUpdate and SetTitle, because the apply coroutine may
    /// replace EditedCluster or set it to null between frames.
    /// </summary>
    bool applyingChanges;

    /// <summary>
    /// DataLink is kept apart from EditedCluster and only turned into a Uri in
    /// ApplyChangesCoroutine, so typing in the field alone leaves the cluster untouched.
    /// </summary>
    string DataLink;
    /// <summary>
    /// Anchor for camera-relative position edits, captured when the coordinate button switches to
    /// local mode.
    /// </summary>
    Vector3 cameraCoordinateStartPos;

    void Start()
    {
        base.Start();
        controller = UIManager.GetWindowController<ChartEditController>();
        InitWindowController(controller);

        // The name is forced to upper case and written back without notifying, so the field shows
        // the upper-case text without raising this event again.
        controller.OnNameFieldChanged += (string value) => { EditedCluster.Name = value.ToUpper(); controller.NameField.SetValueWithoutNotify(EditedCluster.Name); };
        controller.OnTitleFieldChanged += (string value) => EditedCluster.Title = value;
        controller.OnDataLinkFieldChanged += (string value) => DataLink = value;
        controller.OnRowStepSliderChanged += (int value) => EditedCluster.RowStep = value;

        controller.Infostand.OnMinValueSliderChanged += (float value) => EditedCluster.StandFormat.MinValue = value;
        controller.Infostand.OnMaxValueSliderChanged += (float value) => EditedCluster.StandFormat.MaxValue = value;
        controller.Infostand.OnAccuracySliderChanged += (int value) => EditedCluster.StandFormat.Accuracy = value;
        controller.Infostand.OnRelativeToggleValueChanged += (bool value) => EditedCluster.StandFormat.Relative = value;
        controller.Infostand.OnPercentageToggleValueChanged += (bool value) => EditedCluster.StandFormat.Percentage = value;

        controller.OnPositionV3ValueChanged += Position;
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
        controller.OnRotationV3ValueChanged += (Vector3 value) => EditedCluster.Rotation = value;
        controller.OnScaleSliderChanged += (float value) => EditedCluster.Scale = value;
        controller.OnStepSliderChanged += (float value) => EditedCluster.StandFormat.Step = value;
        controller.OnEccentricitySliderChanged += (float value) => EditedCluster.StandFormat.Eccentricity = value;

        controller.OnFontSizeSliderChanged += (int value) => EditedCluster.Font.Size = value;
        controller.OnChartSpacingSliderChanged += (int value) => EditedCluster.Font.CharacterSpacing = value;
        controller.OnWorldSpacingSliderChanged += (int value) => EditedCluster.Font.WordSpacing = value;

        // The six style buttons share one handler and are told apart by the style argument; Font
        // is passed by reference so FontStyle can change the cluster's own font value.
        controller.OnFontStyleBBtn += (FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontStyleIBtn += (FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontStyleUBtn += (FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontStyleSCBtn += (FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontStyleABBtn += (FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);
        controller.OnFontStyleABLowerBtn += (FontStyles style, bool value) => FontStyle(ref EditedCluster.Font, style, value);

        controller.OnFontPickerChanged += (Color value) => EditedCluster.Font.Color = value;

        // After the gradient is toggled, the controller is given the current gradient so the four
        // corner pickers show its colours.
        controller.OnGradientToggleValueChanged += (bool value) => { EditedCluster.Font.EnableGradient(value); controller.SetGradient(EditedCluster.Font.VertexGradient); };
        controller.OnTopLeftGradientPickerChanged += (Color value) => EditedCluster.Font.VertexGradient.topLeft = value;
        controller.OnTopRightGradientPickerChanged += (Color value) => EditedCluster.Font.VertexGradient.topRight = value;
        controller.OnBottonLeftGradientPickerChanged += (Color value) => EditedCluster.Font.VertexGradient.bottomLeft = value;
        controller.OnBottonRightGradientPickerChanged += (Color value) => EditedCluster.Font.VertexGradient.bottomRight = value;

        controller.OnOutlineToggleValueChanged += (bool value) => EditedCluster.Font.OutlineOn = value;
        controller.OnOutlinePickerChanged += (Color value) => EditedCluster.Font.OutlineColor = value;
        controller.OnOutlineThicknessSliderChanged += (float value) => EditedCluster.Font.OutlineThickness = value;

        controller.OnUnderlayToggleValueChanged += (bool value) => EditedCluster.Font.UnderlayOn = value;
        controller.OnUnderlayPickerChanged += (Color value) => EditedCluster.Font.UnderlayColor = value;
        controller.OnUnderlaySoftnessSliderChanged += (float value) => EditedCluster.Font.UnderlaySoftness = value;

        controller.OnApplytBtn += ApplyChanges;
        controller.OnResetBtn += Reset;
        // The removal runs only after a Yes answer in a modal message box.
        controller.OnRemoveBtn += () =>
        {
            if (WindowsMessageBox.Request($"Vuoi rimuovere il grafico {EditedCluster.Name}?", "Richiesta") == System.Windows.Forms.DialogResult.Yes)
            {
                StartCoroutine(RemoveCluster());
            }
        };

        // Hiding the window also closes the colour picker and disables this component, which stops
        // FixedUpdate from touching the cluster.
        CloseWindowController.OnHideWindow += () =>
        {
            UIManager.HideWindow<ColorPickerController>();
            enabled = false;
        };

        // The prompt text is built once here; if no cluster is set yet, the null-conditional
        // leaves the name empty.
        adc = $"Vuoi salvare le modifiche del grafico {EditedCluster?.Name}?";
    }

    /// <summary>
    /// The component is enabled first; the window is shown only if SetCluster finds an editable
    /// cluster, and otherwise SetCluster hides it.
    /// </summary>
    public override void Open()
    {
        enabled = true;

        if (!SetCluster(true)) return;

        UIManager.ShowWindow<ChartEditController>(10, 50);
    }

    /// <summary>
    /// Restores EditedCluster in place from the snapshot, so the live object keeps its identity,
    /// then rereads the link, refreshes the controller and looks up the manager for the cluster
    /// type.
    /// </summary>
    protected override void Reset()
    {
        EditedCluster.CopyFrom(OriginalCluster);
        DataLink = EditedCluster.FromLink();
        controller.Initialize(EditedCluster);

        // Cleared first so that a type outside the switch leaves it null instead of keeping the
        // previous cluster's manager.
        BaseManager = null;
        switch (EditedCluster.Type)
        {
            case DataSetType.Graph:
                GraphManager = EditedCluster.Go.GetComponentInChildren<IVE_Graph_Manager>();
                BaseManager = GraphManager;
                break;
            case DataSetType.Bar:
                BarManager = EditedCluster.Go.GetComponentInChildren<IVE_Bar_Manager>();
                BaseManager = BarManager;
                break;
            case DataSetType.Pie:
                PieManager = EditedCluster.Go.GetComponentInChildren<IVE_Pie_Manager>();
                BaseManager = PieManager;
                break;
        }

        ChartUpdate();
        Resetting = false;
    }

    public bool SetCluster(bool showMessage)
    {
        // Both references are cleared first, so a failed validation leaves Changes returning false
        // and FixedUpdate idle.
        EditedCluster = OriginalCluster = null;
        var (canEdit, chartData) = ValidateCluster(showMessage);
        if (!canEdit)
        {
            UIManager.HideWindow<ChartEditController>();
            return false;
        }

        EditedCluster = chartData.GetCurrentCluster();

        // The snapshot has to exist before Reset, because Reset copies from it.
        OriginalCluster = new Cluster();
        OriginalCluster.CopyFrom(EditedCluster);

        Reset();

        return true;
    }

    protected override void ApplyChanges()
    {
        StartCoroutine(ApplyChangesCoroutine());
    }

    IEnumerator ApplyChangesCoroutine()
    {
        applyingChanges = true;
        bool needReload = false;

        // Gathers the timelines whose tracks are repointed, so that InitTimeline later rebuilds
        // only those.
        ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();
        List<GaldaNex.Timeline> timelineInitList = new List<GaldaNex.Timeline>();

        // la variabile del cluster è già modificata, perciò con uppercase verifico con la lista ma non nella editedcluster
        if (EditedCluster.Name != OriginalCluster.Name)
        {
            // The cluster itself is excluded by comparing GameObjects. Other names are upper-cased
            // before the comparison, because the edited name is already upper case.
            if (chartData.Cluster.Find(x => x.Go != EditedCluster.Go && x.Name.ToUpper() == EditedCluster.Name) != null)
            {
                // Every failure exit resets the edits and clears applyingChanges and Saving before
                // yield break; otherwise FixedUpdate would stay suspended.
                Engine.canvas.text = "";
                Engine.Message($"Esiste gia' un grafico di nome {EditedCluster.Name}");
                Reset();
                applyingChanges = false;
                Saving = false;
                yield break;
            }

            // The sheet in the data table is renamed first; a non-empty Utils.Error signals that
            // it failed.
            Utils.ChangeSheetName(chartData.Option.DataTable, OriginalCluster.Name, EditedCluster.Name);
            if (Utils.Error.Length > 0)
            {
                Engine.Message(Utils.Error);
                Reset();
                applyingChanges = false;
                Saving = false;
                yield break;
            }

            // cambio il media path delle timeline e degli spline
            var scene = IVE_Main.manager.GetCurrentScene();
            // Both paths and each track item use the alternate separator, so matching works
            // whichever separator was stored. Example: renaming SALES to REVENUE turns a track
            // item Chart\SALES\a.png into Chart/SALES/a.png, which is then written back as
            // Chart/REVENUE/a.png. Chart/SALES2 does not match.
            string oldMediaPath = $"Chart{Path.AltDirectorySeparatorChar}{OriginalCluster.Name}";
            string newMediaPath = $"Chart{Path.AltDirectorySeparatorChar}{EditedCluster.Name}";

            foreach (var item in scene.Timelines)
            {
                foreach (var track in item.Tracks)
                {
                    string item2 = track.Item.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    // Matches the chart folder itself or items under it; only the prefix is swapped.
                    if (item2 == oldMediaPath || item2.StartsWith(oldMediaPath + Path.AltDirectorySeparatorChar))
                    {
                        // The scene element for this timeline is looked up by id and handed back
                        // to the timeline once its track path has changed.
                        var element = IVE_Main.manager.GetCurrentSceneTimelineElement(item.id);
                        track.Item = newMediaPath + item2.Substring(oldMediaPath.Length);
                        timelineInitList.Add(item);
                        item.SetElement(element);
                    }
                }
            }

            foreach (var item in scene.Splines)
            {
                string item2 = item.item.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (item2 == oldMediaPath || item2.StartsWith(oldMediaPath + Path.AltDirectorySeparatorChar))
                {
                    item.item = newMediaPath + item2.Substring(oldMediaPath.Length);
                    // Splines are re-initialised against the scene after their path changes, then
                    // given their scene element.
                    item.Init(scene);

                    var element = IVE_Main.manager.GetCurrentSceneSplineElement(item.id);
                    item.SetElement(element);
                }
            }

            // The GameObject name follows the cluster name.
            EditedCluster.Go.name = OriginalCluster.Go.name = EditedCluster.Name;
        }

        EditedCluster.Title = EditedCluster.Title.Trim();
        if (BaseManager)
        {
            BaseManager.Title = EditedCluster.Title;
            BaseManager.UpdateLegendTitle();
        }

        // A non-empty link that is not an absolute http or https URI is treated as a file path and
        // made absolute with GetFullPath, which resolves a relative path against the working
        // directory.
        if (DataLink != null && DataLink.Length > 0)
        {
            if (!(Uri.TryCreate(DataLink, UriKind.Absolute, out Uri uriResult)
                && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps)))
            {
                DataLink = Path.GetFullPath(DataLink);
            }
        }
        else
        {
            DataLink = "";
        }

        bool needLoadData = false;
        // When the link differs from the cluster's current one, an empty link is stored as
        // about:blank. The change forces a full data Init further down.
        if (EditedCluster.FromLink() != DataLink)
        {
            if (DataLink == null || DataLink.Length == 0)
            {
                EditedCluster.DataLink = new Uri("about:blank");
            }
            else
            {
                EditedCluster.DataLink = new Uri(DataLink);
            }
            needLoadData = true;
        }

        // A row step change needs only this cluster's data reloaded, not a full Init.
        if (EditedCluster.RowStep != OriginalCluster.RowStep)
        {
            needReload = true;
        }

        // The cluster is written at ClusterIndex in the data table; a failure here resets and
        // exits like the rename checks.
        Utils.SaveCluster(chartData.Option.DataTable, chartData.ClusterIndex, EditedCluster);
        if (Utils.Error.Length > 0)
        {
            Engine.Message(Utils.Error);
            Reset();
            applyingChanges = false;
            Saving = false;
            yield break;
        }

        if (needLoadData)
        {
            // A full Init rebuilds the cluster objects, so EditedCluster is looked up again by
            // name. The snapshot is refreshed from it, or both become null if the name is no
            // longer found.
            yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());
            chartData = IVE_MainChart.ChartDataManager.GetChartData();
            EditedCluster = chartData.Cluster.Find(x => x.Name == EditedCluster.Name);
            if (EditedCluster != null)
                OriginalCluster.CopyFrom(EditedCluster);
            else
                OriginalCluster = null;
        }
        else
        {
            // For a rename without a reload, the content list and menu bar are refreshed so that
            // they show the new name.
            if (EditedCluster.Name != OriginalCluster.Name)
            {
                chartData.InitContent();
                ActionManager.Instance.MenuBarAction.OnChartDataManagerInit();
            }
            OriginalCluster.CopyFrom(EditedCluster);
        }

        // The scene is saved after the timeline and spline paths have changed, and only then are
        // the collected timelines rebuilt.
        IVE_Main.manager.Save();

        IVE_Timeline.Instance.InitTimeline(timelineInitList);

        if (needReload && EditedCluster != null)
        {
            yield return StartCoroutine(ReloadData(EditedCluster, true));
        }

        if (EditedCluster != null)
            ActionManager.Instance.MenuBarAction.ShowCluster(EditedCluster.Name);

        Engine.Message("Modifiche Effettuate!");
        applyingChanges = false;
        Saving = false;
    }

    /// <summary>
    /// Shows a wait message with no close button and yields one frame so it is drawn. It then loads
    /// data through the typed loader; the type and GameObject come from EditedCluster, and the data
    /// comes from the cluster argument.
    /// </summary>
    IEnumerator ReloadData(Cluster cluster, bool readCSV = false)
    {
        UIManager.ShowAndInitializeWindow<MessageController, MessageController.Data>(
            new MessageController.Data()
            {
                Text = "Operazione in corso ... Attendere prego!",
                ShowCloseButton = false
            });

        yield return null;

        switch (EditedCluster.Type)
        {
            case DataSetType.Graph:
                yield return StartCoroutine(IVE_MainChart.ChartDataManager.LoadData<IVE_Graph>(cluster, EditedCluster.Go, readCSV));
                break;
            case DataSetType.Bar:
                yield return StartCoroutine(IVE_MainChart.ChartDataManager.LoadData<IVE_Bar>(cluster, EditedCluster.Go, readCSV));
                break;
            case DataSetType.Pie:
                yield return StartCoroutine(IVE_MainChart.ChartDataManager.LoadData<IVE_Pie>(cluster, EditedCluster.Go, readCSV));
                break;
        }

        UIManager.HideWindow<MessageController>();

        yield return null;
    }

    /// <summary>
    /// Shows a wait text and yields a frame before removing the cluster from the data table. On
    /// success it clears both references before the full Init, so FixedUpdate skips them.
    /// SetCluster(false) then selects the new current cluster without a message, or hides the
    /// window.
    /// </summary>
    IEnumerator RemoveCluster()
    {
        Engine.canvas.text = "Operazione in corso ..." + Environment.NewLine + "... Attendere prego.";
        yield return null;

        Utils.RemoveCluster(IVE_MainChart.ChartDataManager.GetChartData().Option.DataTable, EditedCluster);
        if (Utils.Error.Length > 0)
        {
            Engine.canvas.text = "";
            Engine.Message(Utils.Error);
            yield break;
        }

        EditedCluster = OriginalCluster = null;

        yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());

        Engine.canvas.text = "";
        Engine.Message("Rimozione effettuata!");

        SetCluster(false);
    }

    /// <summary>
    /// Switching to local mode records the current position as the anchor and zeroes the field, so
    /// that later values become offsets along the camera axes.
    /// </summary>
    void OnCoordinateButtonClicked(bool global)
    {
        if (global)
        {
            controller.positionVectorController.SetValue(EditedCluster.Position);
        }
        else
        {
            cameraCoordinateStartPos = EditedCluster.Position;

            controller.positionVectorController.SetValue(Vector3.zero);
        }
    }

    /// <summary>
    /// In local mode the offset is always measured from the anchor, not added up over edits.
    /// Example: anchor (1,0,0), camera right (1,0,0), up (0,1,0), forward (0,0,1) and value (0,2,0)
    /// give position (1,2,0).
    /// </summary>
    void Position(Vector3 value)
    {
        if (GlobalCoordinate)
        {
            EditedCluster.Position = value;
        }
        else
        {
            Vector3 endPos = cameraCoordinateStartPos +
                             Camera.main.transform.right.normalized * value.x +
                             Camera.main.transform.up.normalized * value.y +
                             Camera.main.transform.forward.normalized * value.z;

            EditedCluster.Position = endPos;
        }
    }

    void SetTitle()
    {
        string title = EditedCluster.Name.Length > 0 ? $"Chart {EditedCluster.Name}" : "Chart";
        if (Changes()) title = $"(*){title}";
        controller.WindowController.SetTitleWindow(title);
    }

    /// <summary>
    /// Returns false when no cluster is set; otherwise the result depends on Cluster.Equals
    /// comparing against the snapshot.
    /// </summary>
    protected override bool Changes()
    {
        if (EditedCluster == null) return false;
        return !EditedCluster.Equals(OriginalCluster);
    }

    private void FixedUpdate()
    {
        if (!CanUpdate) return;
        if (!applyingChanges && EditedCluster != null)
        {
            ChartUpdate();
            SetTitle();
        }
    }

    /// <summary>
    /// Scale is applied uniformly to the parent of the manager's transform, and the legend title
    /// gets the cluster font. Both steps are skipped for Slide clusters and when no manager is
    /// found.
    /// </summary>
    void ChartUpdate()
    {
        EditedCluster.Update();
        if (EditedCluster.Type != DataSetType.Slide && BaseManager)
        {
            BaseManager.transform.parent.localScale = EditedCluster.Scale * Vector3.one;

            Utils.TMPstyle(BaseManager.ChartLegend.Title, EditedCluster.Font);
        }

        IVE_MainChart.ChartDataManager.InstantPlay();
    }
}
