/*
 * Builds and drives 3D charts for each scene. Init reads each scene's "chart" XML settings and
 * data table, creates the graph, bar, pie or info-stand objects for every cluster, and stores one
 * ChartData per loaded scene. Scene changes arrive through OnChangeScene, which saves the label
 * shown in the scene being left and moves chartDataIndex to the new scene. Most other members read
 * the current entry through GetChartData and return early when it is null. The fade methods switch
 * the visible content (a cluster or a carousel) by scale or slide, and raise OnFadeObject. Play
 * and Simulate animate stand heights.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using GaldaNex;
using BelneTec;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Environment = System.Environment;

/// <summary>
/// Start must run before any method that calls SetCurrentChartData or UpdateTextController, because
/// those use the static TextController that Start looks up.
/// </summary>
public class ChartDataManager : MonoBehaviour
{
    /// <summary>
    /// OnInizialized starts out pointing at this empty method, so it can be invoked before any
    /// other handler is assigned.
    /// </summary>
    static void InizializedCallback()
    {

    }

    /// <summary>
    /// Init sets this to false on entry and to true only after every scene has been built, so it
    /// stays false for the whole coroutine.
    /// </summary>
    public bool Inizialized { get; protected set; } = false;
    /// <summary>
    /// Holds one entry per scene that loaded. Scenes whose settings parse to a negative result, or
    /// whose data table reports an error, are skipped. Positions in this list therefore need not
    /// match scene order, so lookups go by scene id.
    /// </summary>
    public List<ChartData> ChartData = new List<ChartData>();

    /// <summary>
    /// Reference maximum passed to InfoStand.SetHeight. GetAlive recomputes it before each use, and
    /// it falls back to 100 when there are no stands.
    /// </summary>
    private float RelativeMaxValue = 100;
    /// <summary>
    /// Position in ChartData of the current scene's entry, or -1 when the scene has none.
    /// GetChartData range-checks it, so a stale value yields null rather than an exception.
    /// </summary>
    private int chartDataIndex = -1;
    /// <summary>
    /// Pairs of scene id and the content label last shown in that scene. OnChangeScene adds a pair
    /// and updates it, and RenameScene rewrites its key.
    /// </summary>
    private List<(string,string)> sceneChartShowed = new List<(string, string)>();
    /// <summary>
    /// When true, ResetObjectTransform also deactivates objects it sets to zero scale. When false,
    /// it only ever activates them. ResetCluster forces it back to true.
    /// </summary>
    public bool disableOnScaleZero = true;

    public delegate void OnInizializedCallback();
    public static OnInizializedCallback OnInizialized = InizializedCallback;
    /// <summary>
    /// Shared 3D text renderer, found by object name in Start and used for each chart's Text3d
    /// option.
    /// </summary>
    public static SimpleHelveticaController TextController = null;

    // callback fade content
    public delegate void OnFadeCallback(string obj);
    /// <summary>
    /// Invoked with the label of the content being shown after a fade step, or "None" when nothing
    /// is shown.
    /// </summary>
    public OnFadeCallback OnFadeObject;

    /// <summary>
    /// Parameters for one half of a transition. FadeObjects skips the fade-out or fade-in half
    /// whose ToBeDone is false. FadeObjectsByPoint reads only Duration and Effect.
    /// </summary>
    public class Fading
    {
        public float Duration = 0;
        public FadeEffect Effect = FadeEffect.SCALE;
        public bool ToBeDone = true;

        public Fading()
        {

        }
        public Fading(float duration)
        {
            Duration = duration;
        }
        public Fading(float duration, FadeEffect effect)
        {
            Duration = duration;
            Effect = effect;
        }
        public Fading(float duration, FadeEffect effect, bool toBeDone)
        {
            Duration = duration;
            Effect = effect;
            ToBeDone = toBeDone;
        }
    }

    #region Load chart data

    /// <summary>
    /// The scene whose entry is current. It is assigned only by SetCurrentChartData.
    /// </summary>
    private GaldaNex.Scene CurrentScene = null;
    private void Start()
    {
        // Subscribes to scene changes; the manager then keeps ChartData in step with the active
        // scene.
        ManagerBase.OnSceneChanged += OnChangeScene;
        TextController = GameObject.Find("TextController").GetComponent<SimpleHelveticaController>();
    }

    /// <summary>
    /// Runs on each scene change. It first makes sure the new scene has a tracking pair. If the
    /// previous scene's objects are gone, it rebuilds everything. Otherwise, when the scene really
    /// differs, it hides the old chart, records the label that was shown, switches to the new scene
    /// and notifies the menu bar.
    /// </summary>
    private void OnChangeScene(Scene s)
    {
        // insert key of sceneCharShowed if doesn't exist
        if (sceneChartShowed.FindIndex(x => x.Item1 == s.id) < 0)
        {
            sceneChartShowed.Add((s.id, ""));
        }

        // A destroyed Unity object compares equal to null, so this detects that the previous
        // scene's objects no longer exist. The full Init coroutine then picks the current scene
        // itself, and the rest of this method is skipped.
        if (CurrentScene != null && CurrentScene.Go == null) 
        {
            StartCoroutine(Init());
            return;
        }


        // This is a reference comparison, so re-entering the same scene object leaves the current
        // chart untouched.
        if (CurrentScene != s)
        {
            ChartData Cd = GetChartData();
            if (Cd != null)
            {
                Cd.DisableAll(); // set all ChartData to disabled
            }
            // save current data
            if (CurrentScene != null)
            {
                int index = sceneChartShowed.FindIndex(x => x.Item1 == CurrentScene.id);
                // When the scene had no chart data, an empty label is stored in its pair.
                sceneChartShowed[index] = Cd == null ? (CurrentScene.id, "") : (CurrentScene.id, Cd.CurrentContent.Label);
            }
            // set current data
            SetCurrentChartData(s); // scene changed
            ActionManager.Instance.MenuBarAction.OnChartDataManagerInit();
        }
    }

    /// <summary>
    /// Only the key changes and the saved label is kept. If oldName is not tracked, nothing
    /// happens.
    /// </summary>
    public void RenameScene(string oldName, string newName)
    {
        int i = sceneChartShowed.FindIndex(x => x.Item1 == oldName);
        if (i >= 0)
            sceneChartShowed[i] = (newName, sceneChartShowed[i].Item2);
    }

    /// <summary>
    /// Must be started as a coroutine. It discards all previous entries, then builds each scene in
    /// turn and yields while chart prefabs load their data. When all scenes are built, it selects
    /// the current scene, notifies the menu bar and sets Inizialized.
    /// </summary>
    public IEnumerator Init()
    {
        Inizialized = false;
        foreach (ChartData cd in ChartData)
        {
            cd.Clear();
        }
        ChartData.Clear();

        // Set when any scene's settings report that the data table was moved (a positive
        // SetFromElement result). The project is then saved once at the end.
        bool dataTableMoved = false;

        foreach (GaldaNex.Scene IveScene in IVE_Main.manager.GetScenes())
        {
            ChartData Cd = new ChartData();

            //Parse settings if has it
            if (IVE_Main.manager.GetSceneElement(IveScene.id) is XElement scene)
            {
                XElement chart = scene.Element("chart");
                // A negative result drops the scene entirely, so it gets no ChartData entry.
                int setRes = Cd.Option.SetFromElement(chart);
                if (setRes < 0)
                    continue;
                if (setRes > 0)
                    dataTableMoved = true;
            }

            // With an empty DataTable no clusters are loaded from file, and Cd keeps whatever
            // cluster list it starts with.
            if (Cd.Option.DataTable.Length > 0)
            {
                Cd.Cluster = Utils.Load(Cd.Option.DataTable);
                // Utils reports load failure through its Error string, not an exception. On error
                // the message is shown and this scene is skipped.
                if (Utils.Error.Length > 0)
                {
                    Engine.Message(Utils.Error);
                    continue;
                }
            }

            Cd.Init(IveScene); //Declared After File Reading o it have a cortrect Option.DataTable

            // Info-stand clusters create one stand object per point. Graph, bar and pie clusters
            // load a prefab named after the chart type and yield until its data is read. Every
            // cluster is then positioned and passed through Scale.
            foreach (Cluster cluster in Cd.Cluster)
            {
                switch (cluster.Type)
                {
                    case DataSetType.InfoStand:
                        LoadInfoStand(cluster, Cd);
                        break;
                    case DataSetType.Graph:
                        yield return StartCoroutine(InstantiateChart<IVE_Graph>(cluster));
                        break;
                    case DataSetType.Bar:
                        yield return StartCoroutine(InstantiateChart<IVE_Bar>(cluster));
                        break;
                    case DataSetType.Pie:
                        yield return StartCoroutine(InstantiateChart<IVE_Pie>(cluster));
                        break;
                    default:
                        break;
                }
                cluster.SetPosition();
                // Scale with fadeOut true and zero duration deactivates the object and sets its
                // scale to zero. It does so only when GetChartData returns an entry at this
                // moment, since Scale returns at once otherwise.
                yield return StartCoroutine(Scale(cluster.Go.transform, cluster.Scale * Vector3.one, true, 0));
            }

            // The content list is built only after every cluster exists. The entry is then hidden
            // until its scene becomes current.
            Cd.InitContent();

            Cd.DisableAll(); // set all ChartData to disabled
            ChartData.Add(Cd);
        }
        // The current scene is chosen only once every scene is built, because SetCurrentChartData
        // searches ChartData by scene id.
        SetCurrentChartData(IVE_Main.manager.GetCurrentScene()); // start
        ActionManager.Instance.MenuBarAction.OnChartDataManagerInit();

        if (dataTableMoved)
        {
            IVE_Main.manager.Save();
        }

        Inizialized = true;
    }

    /// <summary>
    /// Creates one stand object for each point of an info-stand cluster.
    /// </summary>
    private void LoadInfoStand(Cluster cluster, ChartData Cd)
    {
        foreach (StandPoint sp in cluster.Point)
        {
            InstantiateInfoStand(sp, cluster, Cd);
        }
    }

    /// <summary>
    /// Instantiates the "InfoStand" resource for one point. It returns quietly if the resource does
    /// not instantiate or lacks IVE_Item. The item's id equals the flattened title, so two points
    /// with the same title get the same id. The position is the cluster position plus the point
    /// offset, and the scale is the cluster's uniform scale.
    /// </summary>
    public void InstantiateInfoStand(StandPoint point, Cluster cluster, ChartData Cd)
    {
        GameObject InfoStand = Instantiate(Resources.Load("InfoStand")) as GameObject;
        if (!InfoStand) return;
        IVE_Item InfoStandItem = InfoStand.GetComponent<IVE_Item>();
        if (!InfoStandItem) return;
        // All newline forms are flattened to spaces. Windows uses two characters and other
        // platforms one, so each character is also replaced on its own.
        InfoStand.name = point.Title.Replace(Environment.NewLine, " ").Replace('\r', ' ').Replace('\n', ' '); //Some environment may contains double Char (windows) or single char Environment.NewLine
        InfoStandItem.Item.go = InfoStand;
        InfoStandItem.Item.id = InfoStand.name;
        InfoStandItem.Item.place.pos = cluster.Position + point.Offset;
        InfoStandItem.Item.place.scale = cluster.Scale * Vector3.one;

        InfoStand IS = InfoStand.GetComponent<InfoStand>();
        if (IS)
        {
            // Hands the stand component to the cluster together with the chart's LookAtCamera
            // option.
            cluster.InitChart(IS, point, Cd.Option.LookAtCamera);
        }
    }

    /// <summary>
    /// Unlike InstantiateInfoStand, no item data is set and the object is not kept. The instance
    /// exists only for the InitChart call and is destroyed in the same frame.
    /// </summary>
    public void AddInfoStand(StandPoint point, Cluster cluster, ChartData Cd)
    {
        GameObject InfoStand = Instantiate(Resources.Load("InfoStand")) as GameObject;
        if (!InfoStand) return;

        InfoStand IS = InfoStand.GetComponent<InfoStand>();
        if (IS)
        {
            cluster.InitChart(IS, point, Cd.Option.LookAtCamera);
        }

        DestroyImmediate(InfoStand);
    }

    /// <summary>
    /// Loads the prefab whose resource name equals the type name; for example, IVE_Bar loads the
    /// "IVE_Bar" resource. Data is read and the chart built before the object is placed. It uses
    /// only the cluster's Y rotation, then is parented under the cluster object, and SetParent
    /// keeps its world pose.
    /// </summary>
    private IEnumerator InstantiateChart<T>(Cluster cluster)
    {
        // istantiate and get chart component
        GameObject BelneTec = Instantiate(Resources.Load(typeof(T).Name) as GameObject);

        // read csv file
        yield return StartCoroutine(LoadData<T>(cluster, BelneTec, true));

        // Position 
        BelneTec.transform.SetPositionAndRotation(cluster.Position, Quaternion.Euler(0, cluster.Rotation.y, 0));

        // Parent
        BelneTec.transform.SetParent(cluster.Go.transform);
    }

    /// <summary>
    /// Loads graph data passed as readCSV IEnumerator and set the graph as cluster type.
    /// </summary>
    /// <typeparam name="T"> type of the graph</typeparam>
    /// <param name="cluster"> data </param>
    /// <param name="parent"> container </param>
    /// <param name="readCSV"> IEnumerator param </param>
    /// <returns></returns>
    public IEnumerator LoadData<T>(BelneTec.Cluster cluster, GameObject parent, bool readCSV)
    {
        // T serves only as a name selector here. Any type other than the three chart types does
        // nothing. Each branch reads the CSV when asked, applies the cluster's categories, builds
        // the chart with the cluster title, then pushes label categories, cluster settings and
        // labels in that order.
        switch (typeof(T).Name)
        {
            // type of graph
            case "IVE_Graph":
                IVE_Graph_Manager graphManager = parent.GetComponentInChildren<IVE_Graph_Manager>();

                // load csv
                if (readCSV)
                    yield return StartCoroutine(ReadCSV(graphManager.Reader, cluster));

                // A true result means some matched column acts as the abscissa. Only the line
                // graph reacts to it, by formatting the axis as years.
                if (SetCategories(graphManager.Reader, cluster))
                    graphManager.AxisDateFormat = "yyyy";

                yield return StartCoroutine(graphManager.Create(cluster.Title));
                graphManager.UpdateClusterIveLabelCategories(cluster);

                graphManager.SetFromCluster(cluster, false);

                graphManager.IveLabelUpdate(cluster.IveLabel);
                
                break;

            case "IVE_Bar":
                IVE_Bar_Manager barManager = parent.GetComponentInChildren<IVE_Bar_Manager>();

                // load csv
                if (readCSV) 
                    yield return StartCoroutine(ReadCSV(barManager.Reader, cluster));

                SetCategories(barManager.Reader, cluster);

                yield return StartCoroutine(barManager.Create(cluster.Title));
                // Not yielded on, so label creation runs alongside the synchronous calls that
                // follow.
                StartCoroutine(barManager.CreateIveLabels());
                barManager.UpdateClusterIveLabelCategories(cluster);

                barManager.SetFromCluster(cluster, false);

                barManager.IveLabelUpdate(cluster.IveLabel);
                break;

            case "IVE_Pie":
                IVE_Pie_Manager pieManager = parent.GetComponentInChildren<IVE_Pie_Manager>();

                // load csv
                if (readCSV)
                    yield return StartCoroutine(ReadCSV(pieManager.Reader, cluster));

                SetCategories(pieManager.Reader, cluster);

                yield return StartCoroutine(pieManager.Create(cluster.Title));
                pieManager.UpdateClusterIveLabelCategories(cluster);

                pieManager.SetFromCluster(cluster, false);

                pieManager.IveLabelUpdate(cluster.IveLabel);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Sets the reader's abscissa header from the first legend category flagged as abscissa, or to
    /// an empty string when there is none. It copies the row step, then yields until the reader has
    /// fetched data from the cluster's link.
    /// </summary>
    private IEnumerator ReadCSV(CSVReader reader, Cluster cluster)
    {
        Category category = cluster.LegendCategories.Find(x => x.abscissa);
        // set Columns Header, load csv
        if (category == null)
            reader.AbscissaHeader = "";
        else
            reader.AbscissaHeader = category.Header;
        reader.RowStep = cluster.RowStep;
        yield return StartCoroutine(reader.DataFromUrl(cluster.FromLink()));
    }

    /// <summary>
    /// Hides the cluster title and resets every column to hidden and non-abscissa. Each column
    /// whose header matches a legend category then receives a deep copy of that category. Without
    /// an X column it stops there. Otherwise it fills per-row percentages for the shown FLOAT
    /// columns. It returns whether any matched column qualifies as abscissa.
    /// </summary>
    private bool SetCategories(CSVReader reader, Cluster cluster)
    {
        cluster.EnableTitle(false);

        foreach (CsvColumn col in reader.Current.Columns)
        {
            col.Category.abscissa = false;
            col.Category.show = false;
        }

        bool abscissaEnabled = false;
        foreach (Category cat in cluster.LegendCategories)
        {
            // Columns with no matching legend category keep the reset flags, so they stay hidden.
            CsvColumn col = reader.Current.Columns.Find(x => x.Header == cat.Header);
            if (col != null)
            {
                // A copy is stored, so later changes to the column's category do not touch the
                // cluster's legend list.
                col.Category = cat.DeepCopy();
                if (SetAbscissa(col))
                    abscissaEnabled = true;
            }
        }

        // Percentages need rows of the abscissa column, so without one they are not computed at
        // all.
        if (reader.XColumn < 0)
            return abscissaEnabled;

        // compute the sum or each abscissa row
        int abscissaCount = reader.Current.Columns[reader.XColumn].AbscissaCount();
        List<float> sums = new List<float>();
        // Adding a new float array of length abscissaCount fills the list with that many zeros,
        // ready for the sums.
        sums.AddRange(new float[abscissaCount]);
        for (int i = 0; i < abscissaCount; ++i)
        {
            foreach (CsvColumn col in reader.Current.Columns)
            {
                // Overall columns are left out of the total because they represent the whole, and
                // the Count check skips rows a shorter column lacks.
                if (col.Category.show && !col.Category.overall && col.numeric.Count > i)
                {
                    sums[i] += col.numeric[i];
                }
            }
        }

        // percentage case
        foreach (CsvColumn col in reader.Current.Columns)
        {
            if (col.Category.show && col.Type == CsvColumnType.FLOAT)
            {
                col.percentage = new List<float>();
                col.percentage.AddRange(new float[abscissaCount]);
                for (int i = 0; i < abscissaCount; ++i)
                {
                    // For example, shown values 30 and 10 in row 0 give a sum of 40, so their
                    // percentages are 75 and 25. An overall column always gets 100. A row whose
                    // sum is not positive gets -1.
                    if (col.Category.overall)
                    {
                        col.percentage[i] = 100;
                    }
                    else if (sums[i] > 0)
                    {
                        col.percentage[i] = col.numeric[i] * 100 / sums[i];
                    }
                    else
                    {
                        col.percentage[i] = -1;
                    }
                }
            }
        }

        return abscissaEnabled;
    }

    /// <summary>
    /// True only when the category is flagged as abscissa and the column's type can serve as one.
    /// It changes nothing.
    /// </summary>
    private bool SetAbscissa(CsvColumn col)
    {
        return col.Category.abscissa && col.IsAbscissaType;
    }

    #endregion

    /// <summary>
    /// The 3D text is cleared first, so a scene without chart data shows no text. The index is
    /// found by matching scene ids, and stays -1 when no entry matches.
    /// </summary>
    public void SetCurrentChartData(GaldaNex.Scene s)
    {
        TextController.Text("");

        CurrentScene = s;
        chartDataIndex = ChartData.FindIndex(x => x.Scene.id == CurrentScene.id);

        if (chartDataIndex < 0)
            return;

        UpdateTextController();
    }

    public void UpdateTextController()
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return;

        // The text is only re-set when it differs; the position, rotation and scale are applied on
        // every call.
        if (TextController.SimpleHelvetica.Text != Cd.Option.Text3d)
        {
            TextController.Text(Cd.Option.Text3d);
        }
        TextController.Position(Cd.Option.Text3dPlace.pos);
        TextController.Rotation(Cd.Option.Text3dPlace.rot);
        TextController.Scale(Cd.Option.Text3dPlace.scale);
    }

    public ChartData GetChartData()
    {
        if (chartDataIndex < 0 || chartDataIndex >= ChartData.Count)
            return null;
        return ChartData[chartDataIndex];
    }

    /// <summary>
    /// Same range check as GetChartData, returning the current entry's cluster list or null.
    /// </summary>
    public List<Cluster> GetChartCluster()
    {
        if (chartDataIndex < 0 || chartDataIndex >= ChartData.Count)
            return null;
        return ChartData[chartDataIndex].Cluster;
    }

    #region Fading functions

    /// <summary>
    /// Places the object and sets its scale. Unity's Vector3 == is approximate, so tiny scales
    /// count as zero. With disableOnScaleZero the object is active exactly when the scale is
    /// non-zero. Without it, a zero scale leaves the active state as it was.
    /// </summary>
    private void ResetObjectTransform(Transform t, Vector3 pos, Vector3 scale)
    {
        t.position = pos;
        t.localScale = scale;
        if (disableOnScaleZero)
        {
            if (scale == Vector3.zero)
                t.gameObject.SetActive(false);
            else
                t.gameObject.SetActive(true);
        }
        else
        {
            if (scale != Vector3.zero)
                t.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows a ranked slice of stands. The last and third-from-last space-separated words of the
    /// label are 1-based ranks; for example "X 3 to 5" shows the 3rd to 5th highest values.
    /// Candidates are the content's sub-type stands, or all stands, and every candidate is hidden
    /// first.
    /// </summary>
    private void SetRisingList(string listValue)
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return;

        Cluster cluster = Cd.GetCurrentCluster();
        List<InfoStand> alive;
        if (Cd.CurrentContent.isSubType)
        {
            alive = cluster.EnableSubType(Cd.CurrentContent.SubType);
            foreach (InfoStand s in alive)
                s.gameObject.SetActive(false);
        }
        else
        {
            cluster.EnableAll(false);
            alive = cluster.Stands;
        }
        // Sorting ascending and then reversing yields highest value first, so rank 1 is the
        // largest.
        alive = alive.OrderBy(o => o.Value).ToList();
        alive.Reverse();

        string[] range = listValue.Split(' ');
        int start = int.Parse(range[range.Length - 3]) - 1;
        int end = int.Parse(range[range.Length - 1]) - 1;
        for (int i = start; i <= end; ++i)
            alive[i].gameObject.SetActive(true);
    }

    /// <summary>
    /// Content labels come first, then carousel names, and "None" is always last. With no chart
    /// data the list is just "None". CurrentContentIndex and FadeNext rely on this order.
    /// </summary>
    public List<string> Content()
    {
        List<string> contents = new List<string>();
        ChartData Cd = GetChartData();
        if (Cd != null)
        {
            foreach (Content c in Cd.Content)
                contents.Add(c.Label);
            foreach (string c in Cd.Option.Carousels)
                contents.Add(c);
        }
        contents.Add("None");
        return contents;
    }
    public bool IsCarousel()
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return false;
        return Cd.Option.Carousels.Contains(Cd.CurrentContent.Label);
    }

    /// <summary>
    /// For example, with 3 contents and 2 carousels, "None" maps to 5 and the second carousel to 4.
    /// Carousel names are searched before contents, and contents are matched with ==. It returns -1
    /// when nothing matches.
    /// </summary>
    public int CurrentContentIndex()
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return -1;
        Content content = Cd.CurrentContent;
        if (content.Label == "None")
        {
            // The ordering is the one Content() returns: contents, then carousels, then "None".
            return Cd.Content.Count + Cd.Option.Carousels.Count;
        }
        int i;
        i = Cd.Option.Carousels.FindIndex(x => x == content.Label);
        if (i >= 0)
            return i + Cd.Content.Count;
        i = Cd.Content.FindIndex(x => x == content);
        if (i >= 0)
            return i;
        return -1;
    }

    /// <summary>
    /// Wraps to 0 after "None". With 3 contents and 2 carousels, index 5 gives 6, which exceeds 5
    /// and becomes 0. A current index of -1 also gives 0.
    /// </summary>
    public int NextContentIndex()
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return -1;

        int cci = CurrentContentIndex() + 1;
        if (cci > Cd.Content.Count + Cd.Option.Carousels.Count)
            cci = 0;
        return cci;
    }

    /// <summary>
    /// Only line-graph clusters with a graph manager are redrawn; bar and pie charts are only
    /// rescaled.
    /// </summary>
    private void ChartRedraw(Cluster cluster, IVE_Graph_Manager GraphManager)
    {
        if (cluster == null)
            return;

        if (cluster.Type == DataSetType.Graph && GraphManager != null)
            GraphManager.Redraw();
    }

    /// <summary>
    /// The out cluster is null whenever the method returns null.
    /// </summary>
    private GameObject CurrentClusterGameobject(out Cluster cluster)
    {
        cluster = null;
        ChartData Cd = GetChartData();
        if (Cd == null) return null;
        cluster = Cd.GetCurrentCluster();
        if (cluster == null) return null;

        return cluster.Go;
    }

    /// <summary>
    /// This also makes the given index current on the chart data. When it fails, the out cluster is
    /// a new empty Cluster rather than null, so callers can still read its fields.
    /// </summary>
    private GameObject ClusterIndexGameobject(int index, out Cluster cluster)
    {
        cluster = new Cluster();
        ChartData Cd = GetChartData();
        if (Cd == null) return null;
        if (!Cd.IsClusterIndex(index)) return null;
        Cd.SetClusterIndex(index);
        cluster = Cd.Cluster[index];
        return cluster.Go;
    }

    /// <summary>
    /// Makes the content with this exact label current, even if no cluster is found afterwards. An
    /// exact cluster name shows the whole cluster with offset and no extra slot space. Otherwise
    /// the first cluster whose name prefixes the label is used, with no offset, the option's slot
    /// extra space, and either a ranked slice or a sub-type.
    /// </summary>
    private Cluster SetClusterByName(string clusterName)
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return null;

        int contentIndex = Cd.Content.FindIndex(x => x.Label == clusterName);
        // Empty case
        if (contentIndex < 0)
            return null;

        // set new current cluster
        Cd.CurrentContent = Cd.Content[contentIndex];

        Cluster cluster = null;
        int clusterIndex = Cd.ClusterIndexFromName(clusterName);
        if (clusterIndex >= 0)
        {
            Cd.SetClusterIndex( clusterIndex );
            cluster = Cd.Cluster[clusterIndex];
            cluster.Rising = false;
            cluster.Offset = true;
            cluster.ExtraSpace = 0;
            cluster.EnableAll(true);
        }
        else
        {
            clusterIndex = Cd.Cluster.FindIndex(x => clusterName.StartsWith(x.Name));
            if (clusterIndex >= 0 )
            {
                Cd.SetClusterIndex(clusterIndex);
                cluster = Cd.Cluster[clusterIndex];
                cluster.Rising = Cd.CurrentContent.Rising;
                cluster.Offset = false;
                cluster.ExtraSpace = Cd.Option.SlotExtraSpace;
                if (cluster.Rising)
                {
                    SetRisingList(clusterName);
                }
                else if (Cd.CurrentContent.isSubType)
                {
                    cluster.EnableSubType(Cd.CurrentContent.SubType);
                }
            }
        }

        return cluster;
    }

    /// <summary>
    /// A fade-out zeroes the scale before deactivating; a fade-in activates before restoring the
    /// scale.
    /// </summary>
    private void ScaleImmediate(Transform scaleTransform, Vector3 size, bool fadeOut)
    {
        if (fadeOut)
        {
            scaleTransform.localScale = Vector3.zero;
            if (scaleTransform.gameObject.activeSelf)
                scaleTransform.gameObject.SetActive(false);
        }
        else
        {
            if (!scaleTransform.gameObject.activeSelf)
                scaleTransform.gameObject.SetActive(true);
            scaleTransform.localScale = size;
        }
    }

    /// <summary>
    /// Setting zero scale through ResetObjectTransform also deactivates the cluster while
    /// disableOnScaleZero is true.
    /// </summary>
    private void FadeOutImmediate()
    {
        GameObject cluster = CurrentClusterGameobject(out var c);

        if (cluster == null)
            return;

        // restore cluster
        ResetObjectTransform(cluster.transform, c.Position, Vector3.zero);
    }

    /// <summary>
    /// Selects the cluster at index as current, then restores its position and full uniform scale.
    /// </summary>
    private void FadeInImmediate(int index)
    {
        GameObject cluster = ClusterIndexGameobject(index, out var c);

        if (cluster == null)
            return;

        // restore cluster
        ResetObjectTransform(cluster.transform, c.Position, c.Scale * Vector3.one);
    }


    /// <summary>
    /// A null transform means the current cluster, and size is then ignored.
    /// </summary>
    private void FadeOutImmediate(Vector3 size, Transform transform = null)
    {
        if (transform == null) //cluster
        {
            FadeOutImmediate();
            return;
        }
        ScaleImmediate(transform, size, true);
    }

    /// <summary>
    /// A null transform means the cluster at index. Otherwise place must be given: the object is
    /// placed at its full size, and ScaleImmediate makes sure it is active.
    /// </summary>
    private void FadeInImmediate(Transform transform = null, Place place = null, int index = -1)
    {
        if (transform == null) //cluster
        {
            FadeInImmediate(index);
            return;
        }

        ResetObjectTransform(transform, place.pos, place.scale);
        ScaleImmediate(transform, place.scale, false);
    }

    /// <summary>
    /// Applies one normalized step (0 to 1) of a scale fade. For example, fading out with size 2 at
    /// time 0.25 gives scale 1.5. Fading out deactivates from time 1, and fading in activates once
    /// time is above 0. It does nothing when there is no current chart data.
    /// </summary>
    private void ScalePoint(Transform scaleTransform, Vector3 size, float time, bool fadeOut)
    {
        IVE_Graph_Manager GraphManager = scaleTransform.GetComponentInChildren<IVE_Graph_Manager>();

        ChartData Cd = GetChartData();
        if (Cd == null)
            return;

        Cluster cluster = Cd.GetCurrentCluster();


        if (fadeOut)
        {
            scaleTransform.localScale = size * (1.0f - time);

            ChartRedraw(cluster, GraphManager);

            if (time >= 1.0f)
                scaleTransform.gameObject.SetActive(false);
            else
                scaleTransform.gameObject.SetActive(true);
        }
        else
        {
            scaleTransform.localScale = size * time;

            ChartRedraw(cluster, GraphManager);

            if (time > 0)
                scaleTransform.gameObject.SetActive(true);
            else
                scaleTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Selects the cluster, resets it to its position at zero scale, then applies the step, so each
    /// call is independent of the previous one.
    /// </summary>
    private void ScaleInPoint(int index, float time)
    {
        GameObject cluster = ClusterIndexGameobject(index, out var c);

        if (cluster == null)
            return;

        // restore cluster
        ResetObjectTransform(cluster.transform, c.Position, Vector3.zero);

        ScalePoint(cluster.transform, c.Scale * Vector3.one, time, false);
    }

    /// <summary>
    /// Resets the cluster to its position at full scale before applying the step.
    /// </summary>
    private void ScaleOutPoint(float time)
    {
        GameObject cluster = CurrentClusterGameobject(out var c);

        if (cluster == null)
            return;

        // restore cluster
        ResetObjectTransform(cluster.transform, c.Position, c.Scale * Vector3.one);

        ScalePoint(cluster.transform, c.Scale * Vector3.one, time, true);
    }

    /// <summary>
    /// Moves along the current cluster's right or up axis, or the transform's own axes if there is
    /// no current cluster. slideSpace[0] is the distance for sliding in and slideSpace[1] for
    /// sliding out. An out step moves away from defaultPosition. An in step starts displaced the
    /// other way and reaches defaultPosition at time 1. Any effect not handled below leaves the
    /// object at defaultPosition.
    /// </summary>
    private void SlidePoint(Transform slideTransform, float time, Vector3 defaultPosition, Vector3 size, bool slideOut, FadeEffect fx, float[] slideSpace)
    {
        ChartData Cd = GetChartData();
        Cluster cluster = Cd?.GetCurrentCluster();
        Transform clusterTransform = cluster == null ? slideTransform : cluster.Go.transform;

        Vector3 target = Vector3.zero;
        int dir = slideOut ? 1 : -1;
        var slideSpaceIndex = slideOut ? 1 : 0;

        switch (fx)
        {
            case FadeEffect.SLIDE_RIGHT:
                target = slideSpace[slideSpaceIndex] * dir * clusterTransform.right;
                break;
            case FadeEffect.SLIDE_LEFT:
                target = slideSpace[slideSpaceIndex] * -dir * clusterTransform.right;
                break;
            case FadeEffect.SLIDE_UP:
                target = slideSpace[slideSpaceIndex] * dir * clusterTransform.up;
                break;
            case FadeEffect.SLIDE_DOWN:
                target = slideSpace[slideSpaceIndex] * -dir * clusterTransform.up;
                break;
        }

        // For example, SLIDE_UP out with slideSpace[1] = 3 at time 0.5 places the object 1.5 units
        // up. SLIDE_UP in with slideSpace[0] = 2 at time 0.5 places it 1 unit below its default,
        // rising as time grows.
        if (slideOut)
        {
            ResetObjectTransform(slideTransform, defaultPosition, size);
            slideTransform.position = defaultPosition + time * target;
            if (time >= 1.0f)
                slideTransform.gameObject.SetActive(false);
            else
                slideTransform.gameObject.SetActive(true);
        }
        else
        {
            ResetObjectTransform(slideTransform, defaultPosition + target, size);
            slideTransform.position = defaultPosition + (1.0f - time) * target;

            if (time > 0)
                slideTransform.gameObject.SetActive(true);
            else
                slideTransform.gameObject.SetActive(false);
        }
    }

    private void SlideInPoint(int index, float time, FadeEffect fx, float[] slideSpace)
    {
        GameObject cluster = ClusterIndexGameobject(index, out var c);

        if (cluster == null)
        {
            return;
        }

        SlidePoint(cluster.transform, time, c.Position, c.Scale * Vector3.one, false, fx, slideSpace);
    }

    private void SlideOutPoint(float time, FadeEffect fx, float[] slideSpace)
    {
        GameObject cluster = CurrentClusterGameobject(out var c);

        if (cluster == null)
            return;

        SlidePoint(cluster.transform, time, c.Position, c.Scale * Vector3.one, true, fx, slideSpace);
    }

    // fade In Point go up
    private void FadeInPoint(float time, float[] slideSpace, FadeEffect fx = FadeEffect.SCALE, Transform transform = null, Place place = null, int index = -1)
    {
        // A null transform means a cluster chosen by index; otherwise it is a carousel placed by
        // place.
        if (transform == null) // content
        {
            if (fx == FadeEffect.SCALE)
            {
                ScaleInPoint(index, time);
            }
            else
            {
                SlideInPoint(index, time, fx, slideSpace);
            }

            // callback fade In
            ClusterIndexGameobject(index, out var c);
            // The lookup is repeated only to get the cluster name for the callback. It also
            // re-selects the index, and an invalid index yields an empty Cluster.
            OnFadeObject?.Invoke(c.Name);
        }
        else // Carousel
        {
            // scale in carousel
            if (fx == FadeEffect.SCALE)
            {
                // Restoring the full place first also activates the object, so the later
                // scale-down shows it. At time 0 it is hidden instead.
                ResetObjectTransform(transform, place.pos, place.scale);
                if (time > 0)
                    transform.localScale = place.scale * time;
                else
                    transform.gameObject.SetActive(false);
            }
            else
            {
                SlidePoint(transform, time, place.pos, place.scale, false, fx, slideSpace);
            }

            // callback fade In
            OnFadeObject?.Invoke(transform.name);
        }
    }

    /// <summary>
    /// Mirrors FadeInPoint but raises no callback. The carousel is reset to full size, scaled by 1
    /// - time, and hidden once time reaches 1.
    /// </summary>
    private void FadeOutPoint(float time, float[] slideSpace, FadeEffect fx = FadeEffect.SCALE, Transform transform = null,  Place place = null, int index = -1)
    {
        if (transform == null)
        {
            if (fx == FadeEffect.SCALE)
            {
                ScaleOutPoint(time);
            }
            else
            {
                SlideOutPoint(time, fx,slideSpace);
            }
        }
        else
        {
            if (fx == FadeEffect.SCALE)
            {
                ResetObjectTransform(transform, place.pos, place.scale);
                if (time < 1)
                    transform.localScale = place.scale * (1 - time);
                else
                    transform.gameObject.SetActive(false);
            }
            else
            {
                SlidePoint(transform, time, place.pos, place.scale, true, fx, slideSpace);
            }
        }
    }



    /// <summary>
    /// For example, with a duration of 0.5 at 60 frames per second, t changes by about 0.033 per
    /// frame, so the animation lasts about 30 frames. A fade-out ends inactive at zero scale. A
    /// fade-in activates first, redraws graphs each frame, and ends at exactly size. It returns
    /// without change when there is no current chart data.
    /// </summary>
    private IEnumerator Scale(Transform scaleTransform, Vector3 size, bool fadeOut = true, float duration = 0)
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            yield break;

        IVE_Graph_Manager GraphManager = scaleTransform.GetComponentInChildren<IVE_Graph_Manager>();

        Cluster cluster = Cd.GetCurrentCluster();

        if (fadeOut)
        {
            if (duration > 0)
            {
                float t = 1;
                while (t >= 0)
                {
                    scaleTransform.localScale = size * t;
                    yield return null;
                    // The loop runs while t is at least 0, so the last drawn frame can be slightly
                    // above zero. The lines after the loop then force the final state.
                    t -= Time.deltaTime / duration;
                }
            }
            scaleTransform.gameObject.SetActive(false);
            scaleTransform.localScale = Vector3.zero;
        }
        else
        {
            if (duration > 0)
            {
                scaleTransform.localScale = size;
                if (!scaleTransform.gameObject.activeSelf)
                    scaleTransform.gameObject.SetActive(true);

                // Starting just above zero keeps the first frame's scale non-zero.
                float t = 0.0001f;
                while (t < 1.0f)
                {
                    scaleTransform.localScale = size * t;
                    yield return null;

                    ChartRedraw(cluster, GraphManager);

                    t += Time.deltaTime / duration;
                }
            }
            scaleTransform.localScale = size;
            if (!scaleTransform.gameObject.activeSelf)
                scaleTransform.gameObject.SetActive(true);

            ChartRedraw(cluster, GraphManager);
        }

        yield return null;
    }

    private IEnumerator ScaleOut(float duration = 0)
    {
        // Resets to full size first, so a cluster left partly scaled still fades from full.
        GameObject cluster = CurrentClusterGameobject(out var c);

        if (cluster == null)
            yield break;

        // restore cluster
        ResetObjectTransform(cluster.transform, c.Position, c.Scale * Vector3.one);

        yield return StartCoroutine(Scale(cluster.transform, c.Scale * Vector3.one, true, duration));
    }

    private IEnumerator ScaleIn(int index, float duration = 1.0f)
    {
        // Selects the cluster, starts it at zero scale, then grows it to its own scale. The
        // default duration is one second.
        GameObject cluster = ClusterIndexGameobject(index, out var c);

        if (cluster == null)
            yield break;

        // restore cluster
        ResetObjectTransform(cluster.transform, c.Position, Vector3.zero);
        yield return StartCoroutine(Scale(cluster.transform, c.Scale * Vector3.one, false, duration));
    }

    /// <summary>
    /// Slides a transform in or out along the current cluster's axes
    /// </summary>
    /// <param name="slideTransform"></param>
    /// <param name="defaultPosition"></param>
    /// <param name="size"></param>
    /// <param name="slideOut"></param>
    /// <param name="duration"></param>
    /// <param name="fx"></param>
    /// <param name="slidingSpace"></param>
    /// <returns></returns>
    private IEnumerator Slide(Transform slideTransform, Vector3 defaultPosition, Vector3 size, bool slideOut = true, float duration = 0, FadeEffect fx = FadeEffect.SLIDE_UP, float[] slidingSpace = null)
    {
        // When no sliding distances are passed and chart data exists, they come from the option's
        // in and out distances in that order.
        Cluster cluster = null;
        ChartData Cd = GetChartData();
        if (Cd != null)
        {
            cluster = Cd.GetCurrentCluster();
            if (slidingSpace == null)
                slidingSpace = new float[] { Cd.Option.EffectInSlidingSpace, Cd.Option.EffectOutSlidingSpace };
        }
        Transform clusterTransform = cluster == null ? slideTransform : cluster.Go.transform;

        Vector3 target = Vector3.zero;
        int dir = slideOut ? 1 : -1;
        var slideSpaceIndex = slideOut ? 1 : 0;

        switch (fx)
        {
            case FadeEffect.SLIDE_RIGHT:
                target = slidingSpace[slideSpaceIndex] * dir * clusterTransform.right;
                break;
            case FadeEffect.SLIDE_LEFT:
                target = slidingSpace[slideSpaceIndex] * -dir * clusterTransform.right;
                break;
            case FadeEffect.SLIDE_UP:
                target = slidingSpace[slideSpaceIndex] * dir * clusterTransform.up;
                break;
            case FadeEffect.SLIDE_DOWN:
                target = slidingSpace[slideSpaceIndex] * -dir * clusterTransform.up;
                break;
        }

        // Both directions finish by assigning the end position, so it is exact however frame time
        // divides the duration. A slide-out deactivates at the end. A slide-in activates at the
        // displaced start.
        if (slideOut)
        {
            ResetObjectTransform(slideTransform, defaultPosition, size);
            if (duration > 0)
            {
                float t = 0;
                while (t < 1)
                {
                    slideTransform.position = defaultPosition + t * target;
                    yield return null;
                    t += Time.deltaTime / duration;
                }
            }
            slideTransform.position = defaultPosition + target;
            slideTransform.gameObject.SetActive(false);
        }
        else
        {
            ResetObjectTransform(slideTransform, defaultPosition + target, size);
            slideTransform.gameObject.SetActive(true);
            if (duration > 0)
            {
                float t = 1;
                while (t >= 0)
                {
                    slideTransform.position = defaultPosition + t * target;
                    yield return null;
                    t -= Time.deltaTime / duration;
                }
            }
            slideTransform.position = defaultPosition;
        }
    }

    private IEnumerator SlideOut(Transform slideTransform, Vector3 defaultPosition, Vector3 size, float duration = 0, FadeEffect fx = FadeEffect.SLIDE_UP, float[] slidingSpace = null)
    {
        // Returns without doing anything when there is no transform.
        if (slideTransform == null)
            yield break;
        yield return StartCoroutine(Slide(slideTransform, defaultPosition, size, true, duration, fx, slidingSpace));
    }

    private IEnumerator SlideIn(Transform slideTransform, Vector3 defaultPosition, Vector3 size, float duration = 0, FadeEffect fx = FadeEffect.SLIDE_UP, float[] slidingSpace = null)
    {
        yield return StartCoroutine(Slide(slideTransform, defaultPosition, size, false, duration, fx, slidingSpace));
    }

    /// <summary>
    /// Slides the current cluster out from its stored position and scale.
    /// </summary>
    private IEnumerator SlideOut(float duration = 0, FadeEffect fx = FadeEffect.SLIDE_UP, float[] slidingSpace = null)
    {
        GameObject cluster = CurrentClusterGameobject(out var c);

        if (cluster == null)
            yield break;

        yield return StartCoroutine(Slide(cluster.transform, c.Position, c.Scale * Vector3.one, true, duration, fx, slidingSpace));
    }

    /// <summary>
    /// Selects the cluster at index and slides it in to its stored position.
    /// </summary>
    private IEnumerator SlideIn(int index, float duration = 0, FadeEffect fx = FadeEffect.SLIDE_UP, float[] slidingSpace = null)
    {
        GameObject cluster = ClusterIndexGameobject(index, out var c);

        if (cluster == null)
            yield break;

        yield return StartCoroutine(Slide(cluster.transform, c.Position, c.Scale * Vector3.one, false, duration, fx, slidingSpace));
    }

    /// <summary>
    /// A null transform targets the current cluster; otherwise it fades the given carousel
    /// transform using its place.
    /// </summary>
    private IEnumerator FadeOut(float duration, FadeEffect fx = FadeEffect.SCALE, Transform transform = null, Place place = null, float[] slidingSpace = null)
    {
        if (transform == null)
        {
            if (fx == FadeEffect.SCALE)
            {
                yield return StartCoroutine(ScaleOut(duration));
            }
            else
            {
                yield return StartCoroutine(SlideOut(duration, fx, slidingSpace));
            }
        }
        else
        {
            if (fx == FadeEffect.SCALE)
            {
                yield return StartCoroutine(Scale(transform, place.scale, true, duration));
            }
            else
            {
                yield return StartCoroutine(SlideOut(transform, place.pos, place.scale, duration, fx, slidingSpace));
            }
        }
    }

    /// <summary>
    /// type is the index of the cluster to show when no transform is given.
    /// </summary>
    private IEnumerator FadeIn(float duration, FadeEffect fx = FadeEffect.SCALE, Transform transform = null, Place place = null, int type = -1, float[] slidingSpace = null)
    {
        if (transform == null)
        {
            if (fx == FadeEffect.SCALE)
            {
                yield return StartCoroutine(ScaleIn(type, duration));
            }
            else
            {
                yield return StartCoroutine(SlideIn(type, duration, fx, slidingSpace));
            }
        }
        else
        {
            if (fx == FadeEffect.SCALE)
            {
                // The carousel is placed at full size before Scale, which restarts the fade-in
                // from near zero.
                ResetObjectTransform(transform, place.pos, place.scale);
                yield return StartCoroutine(Scale(transform, place.scale, false, duration));
            }
            else
            {
                yield return StartCoroutine(SlideIn(transform, place.pos, place.scale, duration, fx, slidingSpace));
            }
        }
    }
    #endregion
    /// <summary>
    /// Public interface to fade Objects. Uses value from chartData
    /// </summary>
    /// <param name="clusterName"></param>
    /// <returns></returns>
    public IEnumerator FadeObjects(string clusterName)
    {
        // Uses the chart options' fade times and effects, with both halves enabled.
        ChartData Gd = GetChartData();
        if (Gd == null)
            yield break;

        yield return StartCoroutine(FadeObjects(clusterName, new Fading(Gd.Option.FadeTimeIn,Gd.Option.FadeEffectIn),new Fading(Gd.Option.FadeTimeOut, Gd.Option.FadeEffectOut)));
    }

    /// <summary>
    /// The fade-out comes first: the current cluster if it is content, and the current carousel if
    /// its label is a carousel. For "None", or when fade-in is skipped, only CurrentContent
    /// changes. A carousel is activated, marked on screen and faded in. A chart cluster is
    /// selected, updated and faded in by its index, and this chart branch raises no OnFadeObject.
    /// </summary>
    public IEnumerator FadeObjects(string clusterName, Fading fadeIn, Fading fadeOut, float[] slidingSpace = null)
    {
        ChartData Gd = GetChartData();
        if (Gd == null)
            yield break;

        // skip if there is fade out
        if (fadeOut.ToBeDone)
        {
            if (Gd.Content.Contains(Gd.CurrentContent))
            {
                yield return StartCoroutine(FadeOut(fadeOut.Duration, fadeOut.Effect, null, null, slidingSpace));
            }
            if (Gd.Option.Carousels.Contains(Gd.CurrentContent.Label))
            {
                GaldaNex.Carousel carousel = IVE_Main.manager.GetCarouselById(Gd.Scene.id, Gd.CurrentContent.Label);
                if (carousel != null)
                {
                    yield return StartCoroutine(FadeOut(fadeOut.Duration, fadeOut.Effect, carousel.go.transform, carousel.GetCurrentConfig().place, slidingSpace));
                    carousel.go.SetActive(false);
                }
            }
        }

        // skip if there is no fade in or if it is LAST CONTENT
        if (!fadeIn.ToBeDone || clusterName == "None") // last index value
        {
            // Content is replaced even when the label names no content, so CurrentContentIndex
            // then reports -1 unless it is "None".
            Gd.CurrentContent = new Content(clusterName);

            // callback fade In
            OnFadeObject?.Invoke(clusterName);
            yield break;
        }

        if (Gd.Option.Carousels.Contains(clusterName)) // carousel
        {
            // check if carousel is saved
            GaldaNex.Carousel carousel = IVE_Main.manager.GetCarouselById(Gd.Scene.id, clusterName);
            // initialize carousel
            if (carousel != null)
            {
                carousel.go.SetActive(true);

                // carousel in On Screen
                IVE_Main.manager.GetCurrentScene().SetCarousel(carousel.id, true);

                // fade In Carousel
                yield return StartCoroutine(FadeIn(fadeIn.Duration, fadeIn.Effect, carousel.go.transform, carousel.GetCurrentConfig().place, slidingSpace: slidingSpace));
            }

            // settings new Content
            Gd.CurrentContent = new Content(clusterName);

            // callback fade In
            OnFadeObject?.Invoke(clusterName);
        }
        else // chart
        {
            Cluster cluster = SetClusterByName(clusterName);
            // CLUSTER None
            if (cluster == null)
                yield break;

            cluster.Update();

            // fade In 
            yield return StartCoroutine(FadeIn(fadeIn.Duration, fadeIn.Effect, type: Gd.ClusterIndex, slidingSpace: slidingSpace));

            cluster.UpdateText();
        }
    }

    /// <summary>
    /// Sets the transition to the state at time pointTime, in seconds. A negative pointTime jumps
    /// straight to the target. The fade-out covers 0 to the out duration, and the fade-in follows
    /// for the in duration. For example, with out 1 and in 2, pointTime 0.5 shows the fade-out half
    /// done and returns. pointTime 2 hides the old content and shows the new one half faded in.
    /// </summary>
    public void FadeObjectsByPoint(string clusterName,float pointTime, Fading fadingIn, Fading fadingOut, float[] slidingSpace)
    {
        ChartData Gd = GetChartData();
        if (Gd == null)
            return;

        if (pointTime < 0)
        {
            FadeObjectsImmediate(clusterName);
            OnFadeObject?.Invoke(clusterName);
            return;
        }

        if (pointTime <= fadingOut.Duration)
        {
            if (Gd.Content.Contains(Gd.CurrentContent))
            {
                if (fadingOut.Duration > 0)
                    FadeOutPoint(pointTime / fadingOut.Duration, slidingSpace, fadingOut.Effect);
                else
                    FadeOutImmediate(Vector3.zero);
            }

            if (Gd.Option.Carousels.Contains(Gd.CurrentContent.Label))
            {
                GaldaNex.Carousel carousel = IVE_Main.manager.GetCarouselById(Gd.Scene.id, Gd.CurrentContent.Label);
                if (carousel != null)
                {
                    if (fadingOut.Duration > 0)
                        FadeOutPoint(pointTime / fadingOut.Duration, slidingSpace, fadingOut.Effect, carousel.go.transform, carousel.GetCurrentConfig().place);
                    else
                        FadeOutImmediate(carousel.GetCurrentConfig().place.scale, carousel.go.transform);
                }
            }

            // At exactly the out duration the fade-out is drawn as complete, and the method
            // continues to a fade-in at progress 0.
            if (pointTime < fadingOut.Duration)
            {
                OnFadeObject?.Invoke(clusterName);
                return;
            }
        }
        else //Chart End
        {
            if (Gd.Content.Contains(Gd.CurrentContent))
            {
                FadeOutImmediate(Vector3.zero);
            }

            if (Gd.Option.Carousels.Contains(Gd.CurrentContent.Label))
            {
                GaldaNex.Carousel carousel = IVE_Main.manager.GetCarouselById(Gd.Scene.id, Gd.CurrentContent.Label);
                if (carousel != null)
                {
                    FadeOutImmediate(carousel.GetCurrentConfig().place.scale, carousel.go.transform);
                }
            }
        }

        if (clusterName == "None") //last cluster
        {
            Gd.CurrentContent = new Content(clusterName);
            OnFadeObject?.Invoke(clusterName);

            return;
        }
        // The previous cluster object is deactivated before any new content is chosen.
        GameObject lc = CurrentClusterGameobject(out var lcc);
        if (lc)
        {
            lc.SetActive(false);
        }

        // With no fade-in duration the method stops here, after hiding the outgoing content,
        // without selecting the new one.
        if (fadingIn.Duration <= 0)
            return;

        pointTime -= fadingOut.Duration;
        if (Gd.Option.Carousels.Contains(clusterName)) // carousel
        {
            GaldaNex.Carousel carousel = IVE_Main.manager.GetCarouselById(Gd.Scene.id, clusterName);
            // initialize carousel
            if (carousel != null)
            {
                carousel.go.SetActive(true);

                // carousel in On Screen
                IVE_Main.manager.GetCurrentScene().SetCarousel(carousel.id, true);

                // fade In Carousel
                if (fadingIn.Duration > 0)
                    FadeInPoint(pointTime / fadingIn.Duration, slidingSpace, fadingIn.Effect, carousel.go.transform, carousel.GetCurrentConfig().place);
                else
                    FadeInImmediate(carousel.go.transform);
            }

            // settings new Content
            Gd.CurrentContent = new Content(clusterName);

            // callback fade In
            OnFadeObject?.Invoke(clusterName);
        }
        else // chart
        {
            // Selecting by name also makes it the current content and current cluster before the
            // fade step reads Gd.ClusterIndex.
            Cluster cluster = SetClusterByName(clusterName);
            // CLUSTER None
            if (cluster == null)
                return;

            // fade In 
            if (fadingIn.Duration > 0)
                FadeInPoint(pointTime / fadingIn.Duration, slidingSpace, fadingIn.Effect, index: Gd.ClusterIndex);
            else
                FadeInImmediate();

            // callback fade In
            OnFadeObject?.Invoke(clusterName);

            cluster.UpdateText();
        }
    }

    /// <summary>
    /// Hides the current cluster and carousel and reports "None", but leaves CurrentContent
    /// unchanged.
    /// </summary>
    public void FadeOutObjectsImmediate()
    {
        ChartData Gd = GetChartData();
        if (Gd == null)
            return;

        if (Gd.Content.Contains(Gd.CurrentContent))
        {
            FadeOutImmediate(Vector3.zero);
        }
        if (Gd.Option.Carousels.Contains(Gd.CurrentContent.Label))
        {
            GaldaNex.Carousel carousel = IVE_Main.manager.GetCarouselById(Gd.Scene.id, Gd.CurrentContent.Label);
            if (carousel != null)
            {
                FadeOutImmediate(carousel.GetCurrentConfig().place.scale, carousel.go.transform);
                carousel.go.SetActive(false);
            }
        }

        // callback fade In
        OnFadeObject?.Invoke("None");
    }

    /// <summary>
    /// Always hides what is shown first, then shows clusterName at once. When the label is already
    /// current, it is re-shown in place. Otherwise carousels are also marked on screen in the
    /// scene, and CurrentContent is replaced.
    /// </summary>
    public void FadeObjectsImmediate(string clusterName)
    {
        ChartData Gd = GetChartData();
        if (Gd == null)
            return;

        FadeOutObjectsImmediate();

        // check if already present
        if (Gd.CurrentContent.Label == clusterName)
        {
            if (clusterName == "None") //last cluster
            {
                Gd.CurrentContent = new Content(clusterName);
            }
            else if (Gd.Option.Carousels.Contains(clusterName)) // carousel
            {
                // check if carousel is saved
                GaldaNex.Carousel carousel = IVE_Main.manager.GetCarouselById(Gd.Scene.id, clusterName);
                // fade In Carousel
                if (carousel != null)
                    FadeInImmediate(carousel.go.transform, carousel.GetCurrentConfig().place);
            }
            else // chart
            {
                SetClusterAndFadeIn(clusterName);
            }

            OnFadeObject?.Invoke(clusterName);
        }
        else
        {
            if (clusterName == "None") //last cluster
            {
                Gd.CurrentContent = new Content(clusterName);
                OnFadeObject?.Invoke(clusterName);
                return;
            }

            if (Gd.Option.Carousels.Contains(clusterName)) // carousel
            {
                // check if carousel is saved
                GaldaNex.Carousel carousel = IVE_Main.manager.GetCarouselById(Gd.Scene.id, clusterName);
                // initialize carousel
                if (carousel != null)
                {
                    carousel.go.SetActive(true);
                    // carousel in On Screen
                    IVE_Main.manager.GetCurrentScene().SetCarousel(carousel.id, true);

                    FadeInImmediate(carousel.go.transform, carousel.GetCurrentConfig().place);
                }
                // settings new Content
                Gd.CurrentContent = new Content( clusterName );
                // callback fade In
                OnFadeObject?.Invoke(clusterName);
            }
            else // chart
            {
                SetClusterAndFadeIn(clusterName);
                OnFadeObject?.Invoke(clusterName);
            }
        }
    }


    // set Object scale to 0 (start of introduction)
    public void ResetCluster()
    {
        ResetCluster(GetChartData());
    }
    /// <summary>
    /// disableOnScaleZero is reset even when there is no chart data. Every cluster object is
    /// deactivated before the current content is shown again at full size.
    /// </summary>
    public void ResetCluster(ChartData Cd)
    {
        disableOnScaleZero = true;

        if (Cd == null)
            return;

        foreach (Cluster cluster in Cd.Cluster)
        {
            cluster.Go.SetActive(false);
        }
        
        FadeObjectsImmediate(Cd.CurrentContent.Label);
    }
    // disable carousels
    public void ResetFading(FadeEffect fxOut = FadeEffect.SCALE)
    {
        // Hides every carousel of the current chart, re-shows the current content immediately,
        // then rotates the chart data.
        ChartData Cd = GetChartData();
        if (Cd == null)
            return;

        // disable carousel
        foreach (string lb in Cd.Option.Carousels)
        {
            GaldaNex.Carousel carousel = IVE_Main.manager.GetCarouselById(Cd.Scene?.id, lb);
            if (carousel != null)
            {
                FadeOutImmediate(carousel.GetCurrentConfig().place.scale, carousel.go.transform);
                carousel.go.SetActive(false);
            }
        }

        FadeObjectsImmediate(Cd.CurrentContent.Label);
        Cd.Rotate();
    }


    #region fade next nav functions
    /// <summary>
    /// Ignored while the menu bar is already showing a cluster. Otherwise the next label in Content
    /// order goes to the menu bar, which performs the display.
    /// </summary>
    public void FadeNext()
    {
        if (ActionManager.Instance.MenuBarAction.PlayingShowCluster)
            return;

        int cci = NextContentIndex();
        if (cci < 0)
            return;

        ActionManager.Instance.MenuBarAction.ShowCluster(Content()[cci]);
    }

    /// <summary>
    /// Immediate counterpart of the chart branch in FadeObjects: it selects, updates and shows the
    /// cluster, then updates its text.
    /// </summary>
    private void SetClusterAndFadeIn(string name)
    {
        Cluster cluster = SetClusterByName(name);
        // CLUSTER None
        if (cluster == null)
            return;

        cluster.Update();

        ChartData Cd = GetChartData();

        if (Cd != null)
            FadeInImmediate(index: Cd.ClusterIndex);

        cluster.UpdateText();
    }
    #endregion

    /// <summary>
    /// Resets every cluster of the current chart.
    /// </summary>
    public void Reset()
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return;

        foreach (Cluster cluster in Cd.Cluster)
        {
            cluster.Reset();
        }
    }

    /// <summary>
    /// With no chart data it returns an empty list and leaves the reference maximum at 100.
    /// </summary>
    private List<InfoStand> GetAlive()
    {
        RelativeMaxValue = 100.0f;
        List<InfoStand> alive = new List<InfoStand>();
        ChartData Cd = GetChartData();
        if (Cd == null)
            return alive;
        return GetAlive(Cd.GetCurrentCluster());
    }

    /// <summary>
    /// Sets RelativeMaxValue from the first stand's format, either its MaxValue or, when it is
    /// Relative, the largest of its MinValue and all stand values. For example, MinValue 0 and
    /// values 3, 7 and 5 give 7. It returns the cluster's own stand list.
    /// </summary>
    private List<InfoStand> GetAlive(Cluster cluster)
    {
        if (cluster == null)
            return new List<InfoStand>();

        RelativeMaxValue = 100.0f;
        if (cluster.Stands.Count == 0)
            return cluster.Stands;

        RelativeMaxValue = cluster.Stands[0].StandFormat.MaxValue;
        if (cluster.Stands[0].StandFormat.Relative)
        {
            RelativeMaxValue = cluster.Stands[0].StandFormat.MinValue;
            foreach (InfoStand s in cluster.Stands)
                RelativeMaxValue = Mathf.Max(RelativeMaxValue, s.Value);
        }
        return cluster.Stands;
    }

    #region play simulate related function

    public void InstantPlay()
    {
        ChartData Cd = GetChartData();
        if (Cd == null)
            return;
        InstantPlay(Cd.GetCurrentCluster());
    }

    /// <summary>
    /// Sets every stand to its final height at once.
    /// </summary>
    public void InstantPlay(Cluster cluster)
    {
        List<InfoStand> alive = GetAlive(cluster);
        if (alive.Count == 0)
            return;
        foreach (InfoStand s in alive)
            s.SetHeight(s.Value, RelativeMaxValue);
    }

    /// <summary>
    /// time runs from 0 to 1 between the first stand's MinValue and each value. For example,
    /// MinValue 0, value 8 and time 0.5 give height 4.
    /// </summary>
    public void InstantPlay(Cluster cluster, float time)
    {
        List<InfoStand> alive = GetAlive(cluster);
        if (alive.Count == 0)
            return;
        float MinValue = alive[0].StandFormat.MinValue;
        foreach (InfoStand s in alive)
            s.SetHeight(time * s.Value + (1 - time) * MinValue, RelativeMaxValue);
    }

    /// <summary>
    /// True from Play until the height animation coroutine completes; ResetScoreAfterSimulate waits
    /// on it.
    /// </summary>
    public bool Playing { get; protected set; } = false;
    public void Play()
    {
        // Chart data is read through IVE_MainChart.ChartDataManager, and the animation runs for
        // the option's AnimationTime.
        var Cd = IVE_MainChart.ChartDataManager.GetChartData();
        if (Cd == null)
            return;
        Playing = true;
        StartCoroutine(Play(Cd.Option.AnimationTime));
    }

    /// <summary>
    /// Holds the running height animation so that Stop can halt it and a new Play can replace it.
    /// </summary>
    private IEnumerator scorePlay = null;
    public IEnumerator Play(float duration)
    {
        Stop();
        scorePlay = ScorePlay(duration);
        yield return StartCoroutine(scorePlay);
        Playing = false;
    }

    public void Stop()
    {
        if(scorePlay != null) 
            StopCoroutine(scorePlay);
    }

    /// <summary>
    /// Animates all current stands from the first stand's MinValue to their values over duration,
    /// then sets exact final heights. It clears scorePlay at the end, and also at once when there
    /// are no stands.
    /// </summary>
    private IEnumerator ScorePlay(float duration)
    {
        List<InfoStand> alive = GetAlive();

        if (alive.Count == 0)
        {
            scorePlay = null;
            yield break;
        }

        if (duration > 0)
        {
            float MinValue = alive[0].StandFormat.MinValue;
            float t = 0;
            while (t < 1)
            {
                foreach (InfoStand s in alive)
                    s.SetHeight(t * s.Value + (1 - t) * MinValue, RelativeMaxValue);
                yield return null;
                t += Time.deltaTime / duration;
            }
        }
        foreach (InfoStand s in alive)
            s.SetHeight(s.Value, RelativeMaxValue);
        scorePlay = null;
    }

    /// <summary>
    /// Gives the current stands random scores and animates them. For percentage formats the scores
    /// are shares that sum to 100: each stand but the last draws from 0 to twice an even split of
    /// what remains, and the last takes the remainder. For example, with 4 stands the first draws
    /// up to 50, and a draw of 30 leaves 70 for the other three. Other formats draw each score
    /// within the stand's range.
    /// </summary>
    public void Simulate()
    {
        var Cd = IVE_MainChart.ChartDataManager.GetChartData();
        if (Cd == null)
            return;

        List<InfoStand> alive = Cd.GetCurrentStands();
        if (alive.Count == 0)
            return;

        if (alive[0].StandFormat.Percentage)
        {
            float MaxValue = 100.0f;
            float maxValue = MaxValue / alive.Count;
            for (int i = 0; i < alive.Count - 1; ++i)
            {
                alive[i].Reset();
                maxValue = MaxValue / (alive.Count - i);
                alive[i].Score = UnityEngine.Random.Range(0, maxValue * 2);
                MaxValue -= alive[i].Score;
            }
            alive[alive.Count - 1].Score = MaxValue;
        }
        else
        {
            foreach (InfoStand s in alive)
            {
                s.Reset();
                s.Score = UnityEngine.Random.Range(s.StandFormat.MinValue, s.StandFormat.MaxValue);
            }
        }
        Play();

        // Started after Play so it sees Playing as true and waits for the animation to finish.
        StartCoroutine(ResetScoreAfterSimulate());
    }

    /// <summary>
    /// Once the animation ends, the current cluster's scores are reset, leaving the stands at the
    /// simulated heights.
    /// </summary>
    private IEnumerator ResetScoreAfterSimulate()
    {
        yield return new WaitWhile(() => Playing);
        ChartData Cd = IVE_MainChart.ChartDataManager.GetChartData();
        if (Cd == null)
            yield break;

        Cd.GetCurrentCluster().ResetScore();
    }

    #endregion
}
