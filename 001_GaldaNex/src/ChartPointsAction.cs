/*
 * Edits the points of the chart's current InfoStand cluster through a window controller and
 * mirrors each edit onto the scene live. Start binds every controller event either to a direct
 * write on EditedPoint and its Font or to a handler. Open calls SetCluster, which copies the live
 * cluster into EditedCluster and fills the dropdowns; InitPointList then selects a point and
 * snapshots it into OriginalPoint. FixedUpdate copies EditedPoint onto its InfoStand object on
 * every physics step. ApplyChanges writes to the data table through Utils, and Reload rebuilds the
 * chart; the applyingChanges and reloading flags pause FixedUpdate and make AddPoint wait.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using UnityEngine;
using static IVE_MainChart;
using TMPro;
using BelneTec;
using SFB;

public class ChartPointsAction:BaseAction {
    
    /// <summary>
    /// Assigned in Start; every handler and FixedUpdate use it, so none of them may run before
    /// Start.
    /// </summary>
    ChartPointsController controller;
    
    /// <summary>
    /// Position reads this to choose between absolute offsets and offsets relative to the camera.
    /// </summary>
    public override bool GlobalCoordinate => controller.positionVectorController.GlobalCoordinate;
    /// <summary>
    /// The chart's live cluster, which SetCluster fetches; EditedCluster is a separate copy made
    /// from it.
    /// </summary>
    BelneTec.Cluster OriginalCluster;
    public BelneTec.Cluster EditedCluster { get; protected set; }
    /// <summary>
    /// A copied snapshot of the selected point, which Reset restores and Changes compares against;
    /// EditedPoint is the list entry itself.
    /// </summary>
    BelneTec.StandPoint OriginalPoint;
    public BelneTec.StandPoint EditedPoint { get; protected set; }
    /// <summary>
    /// Set after a left or right move; it makes ApplyChanges save every point in the new order and
    /// makes Changes report pending edits. A full reset or a successful apply clears it, and so
    /// does a removal that leaves one point.
    /// </summary>
    bool MoveLeftRight = false;
    /// <summary>
    /// The offset captured when switching to camera coordinates; Position adds the camera-axis
    /// displacement to it.
    /// </summary>
    Vector3 cameraCoordinateStartPos;
    /// <summary>
    /// Both flags pause FixedUpdate, and AddPoint waits until both are false.
    /// </summary>
    bool applyingChanges = false;
    bool reloading = false;
    
    void Start() {
        base.Start();
        
        controller = UIManager.GetWindowController<ChartPointsController>();
        
        InitWindowController(controller);
        
        controller.OnOpenFSBtn += OnImageBrowser;
        controller.OnAddPointBtn += () => StartCoroutine(AddPoint());
        controller.OnPointDrop += OnPointDrop;
        controller.OnClusterDrop += OnClusterDrop;
        // These handlers write straight into EditedPoint and assume a point is selected;
        // FixedUpdate later pushes the values onto the InfoStand.
        controller.OnDataColorChanged += (value) => EditedPoint.Color = value;
        controller.OnValueSlider += (value) => EditedPoint.Score = value;
        controller.OnResetBtn += Reset;
        controller.OnApplyBtn += ApplyChanges;
        controller.OnRemoveBtn += () => {
            if (WindowsMessageBox.Request("Vuoi rimuovere il punto " + EditedPoint.Title + "?", "Richiesta") == DialogResult.Yes) {
                Remove();
            }
        };
        
        controller.OnPositionChanged += Position;
        controller.OnCoordinateButtonClicked += OnCoordinateButtonClicked;
        
        controller.OnFontSizeSliderChanged += (value) => EditedPoint.Font.Size = value;
        controller.OnChartSpacingSliderChanged += (value) => EditedPoint.Font.CharacterSpacing = value;
        controller.OnWorldSpacingSliderChanged += (value) => EditedPoint.Font.WordSpacing = value;
        
        // All six style buttons share one call, and the style argument selects the flag; Font is
        // passed by ref, so it must be a field and not a property.
        controller.OnFontStyleBBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        controller.OnFontStyleIBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        controller.OnFontStyleUBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        controller.OnFontStyleSCBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        controller.OnFontStyleABBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        controller.OnFontStyleABLowerBtn += (style, value) => FontStyle(ref EditedPoint.Font, style, value);
        
        controller.OnFontPickerChanged += (value) => EditedPoint.Font.Color = value;
        // After the gradient is toggled, the four corner pickers are refreshed from the font's
        // gradient.
        controller.OnGradientToggleValueChanged += (value) => {
            EditedPoint.Font.EnableGradient(value);
            controller.SetGradient(EditedPoint.Font.VertexGradient);
        };
        
        controller.OnTopLeftGradientPickerChanged += (value) => EditedPoint.Font.VertexGradient.topLeft = value;
        controller.OnTopRightGradientPickerChanged += (value) => EditedPoint.Font.VertexGradient.topRight = value;
        controller.OnBottonLeftGradientPickerChanged += (value) => EditedPoint.Font.VertexGradient.bottomLeft = value;
        controller.OnBottonRightGradientPickerChanged += (value) => EditedPoint.Font.VertexGradient.bottomRight = value;
        
        controller.OnOutlineToggleValueChanged += (value) => EditedPoint.Font.OutlineOn = value;
        controller.OnOutlinePickerChanged += (value) => EditedPoint.Font.OutlineColor = value;
        controller.OnOutlineThicknessSliderChanged += (value) => EditedPoint.Font.OutlineThickness = value;
        
        controller.OnUnderlayToggleValueChanged += (value) => EditedPoint.Font.UnderlayOn = value;
        controller.OnUnderlayPickerChanged += (value) => EditedPoint.Font.UnderlayColor = value;
        controller.OnUnderlaySoftnessSliderChanged += (value) => EditedPoint.Font.UnderlaySoftness = value;
        
        // A negative index means the cluster did not move the point. Otherwise the list is rebuilt
        // with the moved point selected at its new index, and the new order stays in EditedCluster
        // until it is applied or reset.
        controller.OnMoveLeftBtn += () => {
            int index = EditedCluster.MoveStand(EditedPoint.Title, true);
            if (index >= 0) {
                MoveLeftRight = true;
                InitPointList(index);
            }
        };
        controller.OnMoveRightBtn += () => {
            int index = EditedCluster.MoveStand(EditedPoint.Title, false);
            if (index >= 0) {
                MoveLeftRight = true;
                InitPointList(index);
            }
        };
        
        // Hiding the window also closes the colour picker and disables this component, so
        // FixedUpdate stops.
        CloseWindowController.OnHideWindow += () => {
            UIManager.HideWindow<ColorPickerController>();
            enabled = false;
        };
    }    

    /// <summary>
    /// SetCluster returns -1 when validation fails, 0 for a cluster that is not of type InfoStand,
    /// and 1 when it is ready; only 1 opens the window.
    /// </summary>
    public override void Open() {
        int retVal = SetCluster(true);
        if (retVal < 0) { //Non esiste alcun cluster o non ci sono grafici
            return;
        } else if (retVal == 0) { //Il cluster non è di tipo InfoStand
            Engine.Message("Operazioni applicabili solo a cluster di tipo InfoStand");
            return;
        }
        
        UIManager.ShowWindow<ChartPointsController>(10, 50);
    }

    /// <summary>
    /// A full reset, which also undoes point moves by copying the whole cluster back.
    /// </summary>
    protected override void Reset() {
        InternalReset(true);
        Resetting = false;
    }

    /// <summary>
    /// With true, the cluster order is restored from OriginalCluster and positions are recomputed.
    /// In every case the point is restored from OriginalPoint and the controller is reinitialised
    /// with the stand's min and max values. When InitPointList calls it right after the snapshot,
    /// the copy changes nothing and only the UI is refreshed.
    /// </summary>
    void InternalReset(bool resetMoveLeftRight) {
        if (resetMoveLeftRight) {
            MoveLeftRight = false;
            EditedCluster.CopyFrom(OriginalCluster); //Reset posizioni
            EditedCluster.UpdatePosition(); //Se i punti non erano in ordine per tornare indietro deve risistemare di nuovo la posizione
        }
        
        if (EditedPoint == null) {
            return;
        }
        
        EditedPoint.CopyFrom(OriginalPoint);
        SetSubType(EditedPoint.SubType);
        adc = "Vuoi salvare le modifiche del punto " + EditedPoint?.Title + "?";
        
        // GetStand finds the scene object by title, so the restored title must match a stand.
        InfoStand infoStand = EditedCluster.GetStand(EditedPoint.Title);
        controller.InitValue(infoStand.StandFormat.MinValue, infoStand.StandFormat.MaxValue);
        controller.Initialize(EditedPoint);
    }
    
    /// <summary>
    /// Re-enables the component and clears EditedCluster first, so FixedUpdate skips while no valid
    /// cluster is set.
    /// </summary>
    public int SetCluster(bool showMessage) {
        enabled = true;
        EditedCluster = null;
        (bool result, ChartData chartData) = ValidateCluster(showMessage);
        if (result == false) {
            UIManager.HideWindow<ChartPointsController>();
            return -1;
        }

        OriginalCluster = chartData.GetCurrentCluster();
        
        if (OriginalCluster.Type != ClusterType.InfoStand) return 0;
        
        EditedCluster = new BelneTec.Cluster();
        EditedCluster.CopyFrom(OriginalCluster);
        
        controller.ClusterDrop.choices.Clear();
        controller.ClusterDrop.choices.Add("-----");
        // Only other InfoStand clusters are offered as subtype sources; the cluster being edited
        // is excluded.
        foreach (BelneTec.Cluster d in chartData.Cluster) {
            if (d.Type != ClusterType.InfoStand || EditedCluster.Name == d.Name) continue;           
            controller.ClusterDrop.choices.Add(d.Name);
        }
        
        // Index 0 is the "-----" entry, which means no subtype.
        controller.ClusterDrop.index = controller.SubTypesDrop.index = 0;
        
        InitPointList(0);

        return 1;
    }
    
    /// <summary>
    /// When the cluster has points, selected must be a valid index into EditedCluster.Point;
    /// AddPoint passes Count-1 to select the point it just appended.
    /// </summary>
    void InitPointList(int selected) {
        controller.PointDrop.choices.Clear();
        foreach (BelneTec.StandPoint b in EditedCluster.Point) {
            controller.PointDrop.choices.Add(b.TitleLine);
        }
        
        if (controller.PointDrop.choices.Count > 0) {
            EditedPoint = EditedCluster.Point[selected];
            controller.PointDrop.SetValueWithoutNotify(EditedPoint.TitleLine);
            OriginalPoint = new BelneTec.StandPoint();
            OriginalPoint.CopyFrom(EditedPoint);
            SetSubType(EditedPoint.SubType);
        } else {
            EditedPoint = null;
        }
        
        InternalReset(false);
    }
    
    /// <summary>
    /// An empty cluster name means the point has no subtype. Otherwise OnClusterDrop clears and
    /// refills SubTypesDrop, so the point value is set only after it runs.
    /// </summary>
    void SetSubType(SubType subtype) {
        if (subtype.cluster.Length>0) {
            controller.ClusterDrop.SetValueWithoutNotify(subtype.cluster);
            OnClusterDrop(subtype.cluster);
            controller.SubTypesDrop.value = subtype.point;
        }
        else {
            controller.ClusterDrop.index = 0;
            controller.SubTypesDrop.index = 0;
        }
    }
    
    /// <summary>
    /// Rebuilds the subtype choices from the named cluster. "-----" stays at index 0, so
    /// FixedUpdate's SubTypesDrop.index-1 gives -1 for no point and 0 for the first point.
    /// </summary>
    void OnClusterDrop(string name) {
        controller.SubTypesDrop.choices.Clear();
        controller.SubTypesDrop.choices.Add("-----");
        controller.SubTypesDrop.SetValueWithoutNotify("-----");
        
        (bool result, ChartData chartData) = ValidateCluster(false);
        if (result == false) {
            UIManager.HideWindow<ChartPointsController>();
            return;
        }

        BelneTec.Cluster c = chartData.GetClusterFromName(name);
        if (c == null) return;
        
        foreach (BelneTec.StandPoint b in c.Point) {
            controller.SubTypesDrop.choices.Add(b.TitleLine);
        }
    }
    
    /// <summary>
    /// Runs as a coroutine because it must wait until any apply or reload started by the save
    /// question has finished.
    /// </summary>
    IEnumerator AddPoint() {
        SaveQuestion(true);
        yield return new WaitWhile(() => applyingChanges || reloading);
        
        var newPoint = new BelneTec.StandPoint() {
            Title = DateTime.Now.ToString("dd/MM/yy H:mm:ss")
        };
        
        // The title is a timestamp to the second, and the comparison ignores case; a second add
        // within the same second therefore stops here.
        var find = EditedCluster.Point.Find(x => x.Title.ToUpper() == newPoint.Title.ToUpper());
        if (find != null) yield break; //Se esiste già un punto con quel nome lo blocco
        
        IVE_MainChart.ChartDataManager.AddInfoStand(newPoint, EditedCluster, IVE_MainChart.ChartDataManager.GetChartData());
        EditedCluster.Point.Add(newPoint);
        
        int currIndex = controller.PointDrop.index;
        
        // The new point is selected before ApplyChanges, so the apply saves it at its index.
        InitPointList(EditedCluster.Point.Count-1);
        
        // If ApplyChanges already started a reload because the subtype changed, a second Reload is
        // not started.
        if (ApplyChanges(false, out bool reloaded)) {
            if (!reloaded) {
                StartCoroutine(Reload());
            }
        } else {
            InfoStand infoStand = EditedCluster.Stands.Find(x => x.Title == EditedPoint.Title);
            EditedCluster.Stands.Remove(infoStand);
            EditedCluster.Point.Remove(EditedPoint);
            UnityEngine.Object.Destroy(infoStand.gameObject);
            InitPointList(currIndex);
        }
    }
    
    /// <summary>
    /// The dialog opens in the folder of the current image, or in the working directory when the
    /// point has none.
    /// </summary>
    void OnImageBrowser() {
        var link = EditedPoint.FromLink();
        var directory = link.Length > 0 ? Path.GetDirectoryName(link) : Directory.GetCurrentDirectory();
         
        var extensions = new[] {
            new ExtensionFilter("Image Files", Constants.ImageExt),
        };
         
        var path = StandaloneFileBrowser.OpenFilePanel("Choose an image", directory, extensions, false);
        if (path.Length > 0) {
            EditedPoint.ImageLink = new Uri(path[0]);
            EditedCluster.GetStand(EditedPoint.Title).SetImage(path[0]);
            controller.SetPathField(path[0]);
        } else {
            EditedPoint.ImageLink = new Uri("about:blank");
            EditedCluster.GetStand(EditedPoint.Title).SetImage("");
            controller.SetPathField("");
        }
    }

    /// <summary>
    /// The list entry itself becomes EditedPoint while OriginalPoint is a new copy, so Reset can
    /// restore the point until Apply.
    /// </summary>
    void OnPointDrop(string value) {
        SaveQuestion(true);
        // Points are matched by TitleLine, the same text InitPointList put in the dropdown.
        EditedPoint = EditedCluster.Point.Find(x => x.TitleLine == value);
        OriginalPoint = new BelneTec.StandPoint();
        OriginalPoint.CopyFrom(EditedPoint);
        SetSubType(EditedPoint.SubType);
        InternalReset(false);
    }

    /// <summary>
    /// Global mode shows the absolute offset. Camera mode captures the current offset as the origin
    /// and zeroes the fields, so what is typed afterwards is a displacement.
    /// </summary>
    void OnCoordinateButtonClicked(bool global) {
        if (global) {
            controller.positionVectorController.SetValue(EditedPoint.Offset);
        } else {
            cameraCoordinateStartPos = EditedPoint.Offset;
            controller.positionVectorController.SetValue(Vector3.zero);
        }
    }
    
    /// <summary>
    /// Example in camera mode: with a start of (1,0,0), an input of (0,2,0) and camera up equal to
    /// (0,1,0), the offset becomes (1,2,0).
    /// </summary>
    void Position(Vector3 value) {
        if (GlobalCoordinate) {
            EditedPoint.Offset = value;
        } else {
            Vector3 result = cameraCoordinateStartPos +
                         Camera.main.transform.right.normalized * value.x +
                         Camera.main.transform.up.normalized * value.y +
                         Camera.main.transform.forward.normalized * value.z;

            EditedPoint.Offset = result;
        }
    }
    
    void Remove() {
        // A cluster must keep at least one point.
        if (EditedCluster.Point.Count == 1) {
            Engine.Message("Non e' possibile rimuovere l'unico punto del grafico" + Environment.NewLine + "Eventualmente rimuovere tutto il grafico attraverso la voce di menu 'Edit Chart'");
            InternalReset(false);
            return;
        }
        ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();
        
        // The data-table row is found by the point's position in the list and is removed before
        // any scene object, so an error leaves the scene untouched.
        int index = EditedCluster.Point.FindIndex(x => x.Title == EditedPoint.Title);
        Utils.RemoveInfoStand(chartData.Option.DataTable, EditedCluster.Name, index);
        if (Utils.Error.Length > 0) {
            Engine.Message(Utils.Error);
            InternalReset(false);
            return;
        }

        InfoStand infoStand = EditedCluster.Stands.Find(x => x.Title == EditedPoint.Title);
        EditedCluster.Stands.Remove(infoStand);
        EditedCluster.Point.Remove(EditedPoint);
        OriginalCluster.Stands.Remove(infoStand);
        OriginalCluster.Point.Remove(EditedPoint);
        UnityEngine.Object.Destroy(infoStand.gameObject);
        
        // A point that was used as a subtype needs a chart reload.
        if (EditedPoint.SubType.Is()) {
            StartCoroutine(Reload());
        }
        InitPointList(0);
        
        if (EditedCluster.Point.Count == 1) {
            MoveLeftRight = false;
        }
        
        Engine.Message("Rimozione effettuata!");
    }

    protected override void ApplyChanges() {
        ApplyChanges(true, out _);
    }
    
    /// <summary>
    /// Returns false when the new title is taken or Utils reports an error, and in both cases both
    /// flags are cleared. reloaded tells the caller whether a Reload was started here.
    /// </summary>
    bool ApplyChanges(bool showMessage, out bool reloaded) {
        reloaded = false;
        applyingChanges = true;
        // Looked up by the original title, because the edited title may not be saved yet.
        int pointIndex = EditedCluster.Point.FindIndex(x => x.Title == OriginalPoint.Title);
        InfoStand infoStand = EditedCluster.GetStand(EditedPoint.Title);

        if (controller.TitleField.text != OriginalPoint.Title) {
            var find = EditedCluster.Point.Find(x => x.Title.ToUpper() == controller.TitleField.text.ToUpper());
            if (find != null) {
                Engine.Message("Esiste gia' un punto con il titolo " + controller.TitleField.text);
                controller.TitleField.SetValueWithoutNotify(infoStand.Title);
                applyingChanges = false;
                Saving = false;
                return false; //Cancello i cambiamenti e torno alla finestra principale
            }
            
            EditedPoint.Title = controller.TitleField.text;
            controller.UpdateRemoveLabel();
        }

        ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();
        // After a move, every point is saved in the new order; otherwise only the row at
        // pointIndex is saved.
        if (MoveLeftRight) {
            Utils.SaveAllInfoStand(chartData.Option.DataTable, EditedCluster.Name,EditedCluster.Point);
        } else {
            Utils.SaveInfoStand(chartData.Option.DataTable, EditedCluster.Name, pointIndex, EditedPoint);
        }

        if (Utils.Error.Length > 0) {
            Engine.Message(Utils.Error);
            InternalReset(false);
            applyingChanges = false;
            Saving = false;
            return false;
        }

        MoveLeftRight = false;

        // After a successful save, the scene object and the dropdown entry take the new title.
        if (controller.TitleField.text != OriginalPoint.Title) {
            infoStand.name = controller.TitleField.text; //per stare sicuri 
            infoStand.Title = controller.TitleField.text;
            controller.PointDrop.choices[controller.PointDrop.index] = controller.TitleField.text;
            controller.PointDrop.SetValueWithoutNotify(controller.TitleField.text);
        }
        
        // With the subtype unchanged, the snapshot is simply refreshed; otherwise Reload rebuilds
        // the chart and refreshes the snapshot when it finishes.
        if (EditedPoint.SubType.Equals(OriginalPoint.SubType)) {
            OriginalPoint.CopyFrom(EditedPoint);
        } else {
            reloaded = true;
            StartCoroutine(Reload());
        }
        
        if (showMessage) {
            Engine.Message("Modifiche Effettuate!");
        }

        applyingChanges = false;
        Saving = false;
        return true; //Applico i cambiamenti e torno alla finestra principale
    }
    
    /// <summary>
    /// Remembers the displayed content label, rebuilds the chart data, shows that content again at
    /// once, and then rebuilds the edit copy through SetCluster. The flag is held for the whole
    /// run.
    /// </summary>
    IEnumerator Reload() {
        reloading = true;
        ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();
        string content = chartData.CurrentContent.Label;
        yield return StartCoroutine(IVE_MainChart.ChartDataManager.Init());
        IVE_MainChart.ChartDataManager.FadeObjectsImmediate(content);
        SetCluster(true);
        OriginalPoint.CopyFrom(EditedPoint);
        reloading = false;
    }

    void SetTitle() {
        string windowsTitle = "Point " + EditedPoint.Title + " of Chart " + EditedCluster.Name;
        if (Changes()) {
            windowsTitle = "(*)" + windowsTitle;
        }
        controller.WindowController.SetTitleWindow(windowsTitle);
    }

    /// <summary>
    /// Reports unsaved edits: title text not yet applied, a point that differs from its snapshot,
    /// or a pending move.
    /// </summary>
    protected override bool Changes() {
        if (EditedPoint == null) {
            return false;
        }
        if (controller.TitleField.text != EditedPoint.Title) {
            return true;
        }

        if (!EditedPoint.Equals(OriginalPoint)) {
            return true;
        }

        if (MoveLeftRight) {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Copies the edited point onto its scene object, recomputes the cluster layout and replays the
    /// chart instantly.
    /// </summary>
    void UpdateInfoStand() {
        InfoStand infoStand = EditedCluster.GetStand(EditedPoint.Title);
        infoStand.SubType = EditedPoint.SubType;
        infoStand.Color = EditedPoint.Color;
        infoStand.ScoreText = EditedPoint.Score.ToString();
        infoStand.SetValue();
        infoStand.Font.CopyFrom(EditedPoint.Font);
        infoStand.UpdateFont();
        infoStand.Offset = EditedPoint.Offset;
        EditedCluster.UpdatePosition();
        
        IVE_MainChart.ChartDataManager.InstantPlay();
    }

    /// <summary>
    /// Runs every physics step while enabled, unless an apply or reload is in progress.
    /// </summary>
    void FixedUpdate() {
        if (CanUpdate == false) return;
        if (reloading || applyingChanges) return;

        if (EditedCluster == null || EditedCluster.Type != ClusterType.InfoStand) {
            return; //Se EditedCluster non è inizializzato o se non è di tipo InfoStand (Impossibile ma non si sa mai)
        }       
        
        if (EditedPoint != null) {
            // SubType is rebuilt from the dropdowns on every step. For example, cluster "X" with
            // subtype index 2 gives point index 1, and "-----" gives -1, so the dropdowns decide
            // the subtype while the window is open.
            int clusterIndex = IVE_MainChart.ChartDataManager.GetChartData().ClusterIndexFromName(controller.ClusterDrop.value);
            EditedPoint.SubType = new SubType(controller.ClusterDrop.value, controller.SubTypesDrop.value, clusterIndex, controller.SubTypesDrop.index-1);
            UpdateInfoStand();
            SetTitle();
        }
    }
    
}
