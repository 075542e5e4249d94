using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using ChartAndGraph;
using ChartAndGraph.DataSource;

/// <summary>
/// SI OCCUPA DI MOSTRARE E GESTIRE I GRAFICI A TORTA
/// </summary>
public class IVE_Pie : IVE_AnyChart
{
    public WorldSpacePieChart PieChart { get; protected set; }
    public PieAnimation Animation { get; protected set; }

    /// <summary>
    /// Insieme di prefab associati al grafico a torta (es. con animazioni etc..)
    /// </summary>
    public List<GameObject> Prefabs = new List<GameObject>();

    public Transform TextController { get; protected set; }

    Transform PiePrefab;
    Transform FixPositionPie;
    public List<PieInfo> Info = new List<PieInfo>();

    public void Init()
    {
        base.Init();
        Initialized = true;

        PiePrefab = transform.Find("Pie3D");
        // The layer named "BelneTec" must exist, otherwise NameToLayer gives -1 and assigning it
        // fails.
        PiePrefab.gameObject.layer = LayerMask.NameToLayer("BelneTec");
        PieChart = PiePrefab.GetComponent<WorldSpacePieChart>();
        PieChart.MeshSegements = 50;

        // Prefabs must hold at least one item, because index 0 is the default prefab.
        PieChart.Prefab = Prefabs[0];
        Animation = PiePrefab.GetComponent<PieAnimation>();
        itemLabels = PiePrefab.GetComponent<ItemLabels>();
        itemLabels.Seperation = 0.1f;
        itemLabels.Location.Breadth = 0;
        itemLabels.Location.Depth = -0.2f;
        itemLabels.FontSize = 8;
        itemLabels.FontSharpness = 3;
        itemLabels.Alignment = ChartLabelAlignment.Center;

        // Inizializzazione Variabili
        MeshSegements = PieChart.MeshSegements;
        StartAngle = PieChart.StartAngle;
        AngleSpan = PieChart.AngleSpan;
        SpacingAngle = PieChart.SpacingAngle;
        Radius = PieChart.Radius;
        TorusRadius = PieChart.TorusRadius;
        Extrusion = PieChart.Extrusion;
        InnerDepth = PieChart.InnerDepth;
        OuterDepth = PieChart.OuterDepth;
    }

    void GetChildren()
    {
        Info = new List<PieInfo>();
        TextController = PiePrefab.Find("textController");
        FixPositionPie = PiePrefab.Find("FixPositionPie");

        for (int x = 0; x < FixPositionPie.childCount; x++)
        {
            // Each child of FixPositionPie is expected to have a first child that carries a
            // PieInfo.
            PieInfo i = FixPositionPie.GetChild(x).GetChild(0).GetComponent<PieInfo>();
            Info.Add(i);
        }
    }

    /// <summary>
    /// Conta il numero di elementi della torta
    /// </summary>
    public int TotalCategories()
    {
        Transform t = PiePrefab.Find("FixPositionPie");
        if (!t)
            return 0;

        return t.childCount;
    }

    private int MeshSegements;
    public float StartAngle;
    public float AngleSpan;
    public float SpacingAngle;
    public float Radius;
    public float TorusRadius;
    public float Extrusion;
    public float InnerDepth;
    public float OuterDepth;


	/// <summary>
	/// Reports a change whenever any geometry field differs from the chart, and copies the new
	/// value so the same change is reported only once.
	/// </summary>
	protected override bool Changes()
	{
        bool hasChangedValue = base.Changes();

		if(MeshSegements != PieChart.MeshSegements)
		{
            MeshSegements = PieChart.MeshSegements;
            hasChangedValue = true;
		}

        if (StartAngle != PieChart.StartAngle)
        {
            StartAngle = PieChart.StartAngle;
            hasChangedValue = true;
        }

        if (AngleSpan != PieChart.AngleSpan)
        {
            AngleSpan = PieChart.AngleSpan;
            hasChangedValue = true;
        }

        if (SpacingAngle != PieChart.SpacingAngle)
        {
            SpacingAngle = PieChart.SpacingAngle;
            hasChangedValue = true;
        }

        if (Radius != PieChart.Radius)
        {
            Radius = PieChart.Radius;
            hasChangedValue = true;
        }

        if (TorusRadius != PieChart.TorusRadius)
        {
            TorusRadius = PieChart.TorusRadius;
            hasChangedValue = true;
        }

        if (Extrusion != PieChart.Extrusion)
        {
            Extrusion = PieChart.Extrusion;
            hasChangedValue = true;
        }

        if (InnerDepth != PieChart.InnerDepth)
        {
            InnerDepth = PieChart.InnerDepth;
            hasChangedValue = true;
        }

        if (OuterDepth != PieChart.OuterDepth)
        {
            OuterDepth = PieChart.OuterDepth;
            hasChangedValue = true;
        }
		

        return hasChangedValue;
	}

    public void Clear()
    {
        if(PieChart)
            PieChart.DataSource.Clear();
    }

    /// <summary>
    /// Imposta il prefab del grafico a torta scegliendolo tra quelli disprible nell'Iva nel quale è 
    /// presente l'array di prefab
    /// </summary>
    public void SetPrefab(int index)
    {
        if (index < 0 || index >= Prefabs.Count)
            return;

        PieChart.Prefab = Prefabs[index];
    }

    /// <summary>
    /// Aggiunge una categoria di dati al grafico a torta
    /// </summary>
    public bool AddCategory(string category, float value, Color color)
    {
        if (PieChart.DataSource.HasCategory(category))
            return false;

        // A separate material is made for each category so that setting its colour does not tint
        // the shared resource.
        UnityEngine.Object o = Resources.Load("PieMaterial");
        Material m = new Material(o as Material);
        m.color = color;

        PieChart.DataSource.AddCategory(category, m);
        PieChart.DataSource.SetValue(category, value);

        return true;
    }

    /// <summary>
    /// Rimuovi una categoria di dati dal grafico a torta
    /// </summary>
    public bool RemoveCategory(string category)
    {
        if (!PieChart.DataSource.HasCategory(category))
            return false;

        PieChart.DataSource.RemoveCategory(category);

        return true;
    }

    public void RenameCategory(string prevName, string newName)
    {
        // Rename errors are swallowed, so a missing or duplicate name leaves the data unchanged
        // without telling the caller.
        try { PieChart.DataSource.RenameCategory(prevName, newName); }
        catch (Exception) { }
    }

    /// <summary>
    /// Modifica il colore di una categoria specificando il nome della categoria (solo visualizzazione)
    /// </summary>
    public void SetCategoryColor(string category, Color color)
    {
        if (!PieChart.DataSource.HasCategory(category))
            return;

        // The category is read, edited and then written back, because the colour change takes
        // effect only through RestoreCategory.
        PieData.CategoryData cd = PieChart.DataSource.StoreCategory(category) as PieData.CategoryData;
        cd.Materials.Normal.color = color;
        PieChart.DataSource.RestoreCategory(category, cd);
    }

    /// <summary>
    /// Restituisce se esiste l'opportuna In base alla category
    /// </summary>
    PieInfo GetInfo(string category)
    {
        // The child references are looked up on each use, so slices added or removed since the
        // last lookup are found.
        GetChildren();

        return Info.Find(x => x.Category == category);
    }

    /// <summary>
    /// Restituisce la percentuale di una certa categoria
    /// </summary>
    public float GetCategoryPercentage(string category, int accuracy = 2)
    {
        PieInfo pie = GetInfo(category);

        if (pie == null)
            return 0;

        float offset = Mathf.Pow(10, accuracy);

        // The angle span is turned into a percentage (360° = 100%) and rounded. For example, 90°
        // with accuracy 2 gives 90/3.6 = 25.00.
        return Mathf.Round(pie.pieObject.AngleSpan / 3.6f * offset) / offset;
    }

    public float GetCategoryRadius(string category)
    {
        PieData.CategoryData cd = PieChart.DataSource.StoreCategory(category) as PieData.CategoryData;
        // The radius is scaled by the x scale of the object only, so a non-uniform scale is not
        // taken into account.
        return transform.localScale.x * PieChart.Radius * cd.RadiusScale;
    }

    public float GetCategoryTorusRadius(string category)
    {
        PieData.CategoryData cd = PieChart.DataSource.StoreCategory(category) as PieData.CategoryData;
        return transform.localScale.x * PieChart.TorusRadius * cd.RadiusScale;
    }

    /// <summary>
    /// Restituisce il centro della torta
    /// </summary>
    public Vector3 GetCenter()
    {
        if (!FixPositionPie)
            GetChildren();

        return FixPositionPie.position;
    }

    public Vector3 GetCategoryDirection(string category)
    {
        PieInfo pi = GetInfo(category);

        if (pi == null || pi.pieObject == null || pi.pieObject.ItemLabel == null)
            return Vector3.zero;

        // The direction is taken in the XY plane, from the centre to the item label, with z set to
        // zero.
        return new Vector3(pi.pieObject.ItemLabel.transform.position.x, pi.pieObject.ItemLabel.transform.position.y, 0) - GetCenter();
    }
}
