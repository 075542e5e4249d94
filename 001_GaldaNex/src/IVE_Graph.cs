/*
 * Wraps a world-space 3D graph chart from the ChartAndGraph library. It locates the chart on a
 * child transform, sets up axis ranges and date labels, and turns a pair of CSV columns into a
 * chart category drawn as a line, a fill or dots. Category styling edits a snapshot:
 * StoreCategory, change fields, then RestoreCategory. A reveal animation runs two coroutines side
 * by side: one switches dot meshes on index by index, and the other lowers a "_DissolveScale"
 * shader value on line and fill materials while reporting per-category progress.
 * MainAnimationPoint sets the same state for a given fraction. Init must run first, because every
 * other member reads Prefab and GraphChart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using ChartAndGraph;
using UnityEngine;

public class IVE_Graph : IVE_AnyChart
{
	public WorldSpaceGraphChart GraphChart { get; protected set; }

	/// <summary>
	/// The prefabs are chosen by GraphCategoryType in AddCategory, SetPrefab and UpdatePrefab.
	/// GetMaterials also reads the names of the three line prefabs and both fill prefabs, so those
	/// fields must be assigned before any animation runs.
	/// </summary>
	public PathGenerator BOX_LINE;
	public PathGenerator CYLINDER_LINE;
	public PathGenerator FLAT_LINE;
	public PathGenerator RENDERER_LINE;
	public GameObject ROUNDED_DOT;
	public GameObject BOXED_DOT;

	public FillPathGenerator FILL;
	public FillPathGenerator DENSE_FILL;

	/// <summary>
	/// Spacing between categories along z in chart-local units, set by SetDepth and multiplied out
	/// in GetDepth.
	/// </summary>
	private float Depth = 0;
	/// <summary>
	/// Handles to the running coroutines so that StopAnimate can stop them. Each coroutine sets its
	/// own handle back to null when it finishes normally.
	/// </summary>
	private IEnumerator animating = null;
	private IEnumerator animatingPoint = null;

	new public void Init()
	{
		base.Init();
		// Prefab must be a direct child named "3DGraph" that carries a WorldSpaceGraphChart.
		// Without it, the following lines have nothing to act on.
		Prefab = transform.Find("3DGraph");
		// Puts the chart on the "BelneTec" layer. If that layer is not defined, NameToLayer
		// returns -1 and assigning it fails.
		Prefab.gameObject.layer = LayerMask.NameToLayer("BelneTec");
		GraphChart = Prefab.GetComponent<WorldSpaceGraphChart>();
	}

	public void InitDataGraph(string format, float vOrigin, float vSize, float vUPD, int hDivision)
    {
		// The base class receives vUPD; the remaining setup here configures only this chart's data
		// source and x axis.
		InitDataChart(vUPD);

		// The lambda captures format. Dates are formatted with the Italian culture, so month and
		// day names follow it whatever the device locale is.
		GraphChart.CustomDateTimeFormat = (DateTime date) => { return date.ToString(format, CultureInfo.CreateSpecificCulture("it-IT")); };
		// The vertical range is fixed: vOrigin 0 with vSize 100 shows values from 0 to 100. The
		// horizontal range follows the data.
		GraphChart.DataSource.AutomaticVerticallView = false;
		GraphChart.DataSource.VerticalViewOrigin = vOrigin;
		GraphChart.DataSource.VerticalViewSize = vSize;
		GraphChart.DataSource.AutomaticHorizontalView = true;

		HorizontalAxis XAxis = Prefab.GetComponent<HorizontalAxis>();
		// FixedAmount with Total = hDivision draws exactly hDivision main divisions across the x
		// axis, with no subdivisions between them.
		XAxis.MainDivisions.Messure = ChartDivisionInfo.DivisionMessure.FixedAmount;
		XAxis.MainDivisions.Total = hDivision;
		XAxis.SubDivisions.Total = 0;

		// DateTimeReadable makes x labels go through the CustomDateTimeFormat set above.
		XAxis.Format = AxisFormat.DateTimeReadable;
	}

	public void AxisDateFormat(string format)
	{
		// Replaces only the label formatter; axis ranges and divisions are left as they were.
		GraphChart.CustomDateTimeFormat = (DateTime date) => { return date.ToString(format, CultureInfo.CreateSpecificCulture("it-IT")); };
	}

	public void Clear()
	{
        // Unity's object check: false when the chart component is missing or destroyed, so Clear
        // does nothing then.
        if (GraphChart)
        {
			GraphChart.DataSource.Clear();
		}
	}

	/// <summary>
	/// Uses only this object's and the chart child's x scale: 2 and 0.5 give 1. Parent scale is not
	/// included.
	/// </summary>
	public float GetScale() { return transform.localScale.x * Prefab.localScale.x; }
	public float GetHeight() { return GetScale() * GraphChart.HeightRatio; }
	public float GetWidth() { return GetScale() * GraphChart.WidthRatio; }

    /// <summary>
    /// Converts depth into chart-local z: depth 2 with a Prefab z scale of 0.5 stores 1.
    /// </summary>
    public void SetDepth(float depth) { Depth = depth * Prefab.localScale.z; }
	/// <summary>
	/// Total depth is spacing × (categories − 1). With spacing 1 and 3 categories the result is 2;
	/// with one category it is 0.
	/// </summary>
	public float GetDepth() { return Depth * (GraphChart.DataSource.TotalCategories - 1); }
	/// <summary>
	/// Centres the chart on this transform. Width 10, height 4 and depth 2 place it at (−5, −2,
	/// −1). Because depth depends on the category count, call this after categories change.
	/// </summary>
	public void SetLocalPosition() { Prefab.transform.localPosition = new Vector3(-GetWidth() / 2, -GetHeight() / 2, -GetDepth() / 2); }

	public bool AddCategory(BelneTec.CsvColumn X, BelneTec.CsvColumn Y, BelneTec.GraphSetting setting)
	{
		// The category is named after the Y column's label. A name that already exists, or a
		// NULL-typed column, returns false without touching the chart.
		string name = Y.Category.Label;
		if (GraphChart.DataSource.HasCategory(name))
			return false;
		if (X.Type == BelneTec.CsvColumnType.NULL || Y.Type == BelneTec.CsvColumnType.NULL)
			return false;

		// The batch makes the chart rebuild once at EndBatch rather than after every added point.
		GraphChart.DataSource.StartBatch();
		MaterialTiling tiloingScale = new MaterialTiling(false, 1f);
		// The type decides which prefab slot is filled. Line types pass a line prefab, FILL passes
		// only a fill prefab, and dot types pass only a dot prefab. Any other type creates the
		// category with none of them. All three slots get the same material.
		switch (setting.Type)
		{
			case BelneTec.GraphCategoryType.BOX_LINE:
				GraphChart.DataSource.AddCategory3DGraph(name, BOX_LINE, Y.Category.material, setting.LineThickness, tiloingScale, null, Y.Category.material, setting.StretchFill, null, Y.Category.material, setting.PointSize, (float)setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
				break;
            case BelneTec.GraphCategoryType.CYLINDER_LINE:
                GraphChart.DataSource.AddCategory3DGraph(name, CYLINDER_LINE, Y.Category.material, setting.LineThickness, tiloingScale, null, Y.Category.material, setting.StretchFill, null, Y.Category.material, setting.PointSize, (float)setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
            case BelneTec.GraphCategoryType.FLAT_LINE:
                GraphChart.DataSource.AddCategory3DGraph(name, FLAT_LINE, Y.Category.material, setting.LineThickness, tiloingScale, null, Y.Category.material, setting.StretchFill, null, Y.Category.material, setting.PointSize, (float)setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
            case BelneTec.GraphCategoryType.FILL:
				GraphChart.DataSource.AddCategory3DGraph(name, null, Y.Category.material, setting.LineThickness, tiloingScale, FILL, Y.Category.material, setting.StretchFill, null, Y.Category.material, setting.PointSize, (float)setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
            case BelneTec.GraphCategoryType.ROUNDED_DOT:
				GraphChart.DataSource.AddCategory3DGraph(name, null, Y.Category.material, setting.LineThickness, tiloingScale, null, Y.Category.material, setting.StretchFill, ROUNDED_DOT, Y.Category.material, setting.PointSize, (float)setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
            case BelneTec.GraphCategoryType.BOXED_DOT:
				GraphChart.DataSource.AddCategory3DGraph(name, null, Y.Category.material, setting.LineThickness, tiloingScale, null, Y.Category.material, setting.StretchFill, BOXED_DOT, Y.Category.material, setting.PointSize, (float)setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
                break;
			default:
				GraphChart.DataSource.AddCategory3DGraph(name, null, Y.Category.material, setting.LineThickness, tiloingScale, null, Y.Category.material, setting.StretchFill, null, Y.Category.material, setting.PointSize, (float)setting.Depth, setting.IsCurve, setting.SegmentsPerCurve);
				break;
		}

		// Picks the overload whose list types match the two column types, reading time, numeric or
		// alphanumeric from each column. The method still returns true whatever that overload
		// adds.
		switch (X.Type)
		{
			case BelneTec.CsvColumnType.TIME:
				switch (Y.Type)
				{
					case BelneTec.CsvColumnType.TIME:
						AddCategory(name, X.time, Y.time, setting.IsCurve);
						break;
					case BelneTec.CsvColumnType.FLOAT:
						AddCategory(name, X.time, Y.numeric, setting.IsCurve);
						break;
					case BelneTec.CsvColumnType.STRING:
						AddCategory(name, X.time, Y.alphanumeric, setting.IsCurve);
						break;
					default:
						break;
				}
				break;
			case BelneTec.CsvColumnType.FLOAT:
				switch (Y.Type)
				{
					case BelneTec.CsvColumnType.TIME:
						AddCategory(name, X.numeric, Y.time, setting.IsCurve);
						break;
					case BelneTec.CsvColumnType.FLOAT:
						AddCategory(name, X.numeric, Y.numeric, setting.IsCurve);
						break;
					case BelneTec.CsvColumnType.STRING:
						AddCategory(name, X.numeric, Y.alphanumeric, setting.IsCurve);
						break;
					default:
						break;
				}
				break;
			case BelneTec.CsvColumnType.STRING:
				switch (Y.Type)
				{
					case BelneTec.CsvColumnType.TIME:
						AddCategory(name, X.alphanumeric, Y.time, setting.IsCurve);
						break;
					case BelneTec.CsvColumnType.FLOAT:
						AddCategory(name, X.alphanumeric, Y.numeric, setting.IsCurve);
						break;
					case BelneTec.CsvColumnType.STRING:
						AddCategory(name, X.alphanumeric, Y.alphanumeric, setting.IsCurve);
						break;
					default:
						break;
				}
				break;
			default:
				break;
		}

		GraphChart.DataSource.EndBatch();

		return true;
	}

	private void AddCategory(string category, List<DateTime> X, List<DateTime> Y, bool isCurve)
	{
		// The plain path clears the category and adds one point per index, turning dates into
		// chart values. Y needs at least X.Count entries.
		if (!isCurve)
		{
			GraphChart.DataSource.ClearCategory(category);

			for (int i = 0; i < X.Count; i++)
			{
				double x = ChartDateUtility.DateToValue(X[i]);
				double y = ChartDateUtility.DateToValue(Y[i]);
				GraphChart.DataSource.AddPointToCategory(category, x, y);
			}
		}
		else
		{
			// The curve path starts a Bezier category at the first pair, adds a linear segment to
			// each following point, then smooths the whole category. It reads X[0] and Y[0], so
			// both lists need at least one entry.
			GraphChart.DataSource.ClearAndMakeBezierCurve(category);

			double initialX = ChartDateUtility.DateToValue(X[0]);
			DateTime initialY = Y[0];
			GraphChart.DataSource.SetCurveInitialPoint(category, initialX, initialY);

			for (int i = 1; i < X.Count; i++)
			{
				double x = ChartDateUtility.DateToValue(X[i]);
				double y = ChartDateUtility.DateToValue(Y[i]);
				DoubleVector2 linear = new DoubleVector2(x, y);

				GraphChart.DataSource.AddLinearCurveToCategory(category, linear);
			}

			GraphChart.DataSource.MakeCurveCategorySmooth(category);
		}
	}

	private void AddCategory(string category, List<DateTime> X, List<float> Y, bool isCurve)
	{
		// Same two paths as the DateTime overload above, with Y values used directly as doubles.
		if (!isCurve)
		{
			GraphChart.DataSource.ClearCategory(category);

			for (int i = 0; i < X.Count; i++)
			{
				double x = ChartDateUtility.DateToValue(X[i]);
				double y = Y[i];
				GraphChart.DataSource.AddPointToCategory(category, x, y);
			}
		}
		else
		{
			GraphChart.DataSource.ClearAndMakeBezierCurve(category);

			double initialX = ChartDateUtility.DateToValue(X[0]);
			double initialY = Y[0];
			GraphChart.DataSource.SetCurveInitialPoint(category, initialX, initialY);

			for (int i = 1; i < X.Count; i++)
			{
				double x = ChartDateUtility.DateToValue(X[i]);
				double y = Y[i];
				DoubleVector2 linear = new DoubleVector2(x, y);

				GraphChart.DataSource.AddLinearCurveToCategory(category, linear);
			}

			GraphChart.DataSource.MakeCurveCategorySmooth(category);
		}
	}

	private void AddCategory(string category, List<DateTime> X, List<string> Y, bool isCurve)
    {

	}

	private void AddCategory(string category, List<float> X, List<float> Y, bool isCurve)
	{

	}

	private void AddCategory(string category, List<float> X, List<DateTime> Y, bool isCurve)
	{

	}

	private void AddCategory(string category, List<float> X, List<string> Y, bool isCurve)
	{

	}

	private void AddCategory(string category, List<string> X, List<float> Y, bool isCurve)
	{

	}

	private void AddCategory(string category, List<string> X, List<DateTime> Y, bool isCurve)
	{

	}

	private void AddCategory(string category, List<string> X, List<string> Y, bool isCurve)
	{

	}

	public double GetCategoryDepth(string category)
	{
		// Reads the depth from the category's data snapshot. An unknown name makes the cast's
		// result null.
		return (GraphChart.DataSource.StoreCategory(category) as GraphData.CategoryData).Depth;
	}

	public void SetCategoryDepth(string category, double depth)
	{
		GraphChart.DataSource.Set3DCategoryDepth(category, depth);
	}

	public void SetCategoryColor(string category, Color color)
	{
		// Unknown categories are skipped. The fill, line and point materials all get the same
		// colour before the snapshot is restored.
		if (!GraphChart.DataSource.HasCategory(category))
			return;

		var style = GraphChart.DataSource.StoreCategory(category) as GraphData.CategoryData;
		style.FillMaterial.color = style.LineMaterial.color = style.PointMaterial.color = color;
		GraphChart.DataSource.RestoreCategory(category, style);
	}

	/// <summary>
	/// Unlike SetCategoryColor, there is no existence check. RaiseDataChanged makes the chart
	/// rebuild so the new thickness appears.
	/// </summary>
	public void SetCategoryLine(string category, double size)
	{
		var style = GraphChart.DataSource.StoreCategory(category) as GraphData.CategoryData;
		style.LineThickness = size;
		GraphChart.DataSource.RestoreCategory(category, style);
		GraphChart.DataSource.RaiseDataChanged();
	}

	/// <summary>
	/// Same round trip as SetCategoryLine, for point size.
	/// </summary>
	public void SetCategoryPoint(string category, double size)
	{
		var style = GraphChart.DataSource.StoreCategory(category) as GraphData.CategoryData;
		style.PointSize = size;
		GraphChart.DataSource.RestoreCategory(category, style);
        GraphChart.DataSource.RaiseDataChanged();
    }

	public bool RemoveCategory(string category)
	{
		return GraphChart.DataSource.RemoveCategory(category);
	}

	/// <summary>
	/// Any exception from the library rename ends the method and leaves the children untouched. On
	/// success, children of Prefab named after the old category are renamed, so GetPoints still
	/// finds them by name.
	/// </summary>
	public void RenameCategory(string prevName, string newName)
	{
		try
		{
			GraphChart.DataSource.RenameCategory(prevName, newName);
		}
		catch (Exception)
		{
			return;
		}

		for (int i = 0; i < Prefab.childCount; i++)
		{
			Transform point = Prefab.GetChild(i);
			if (point.name != prevName)
				continue;
			point.name = newName;
		}
	}

	public void SetCategoryEnabled(string category, bool enabled)
	{
		GraphChart.DataSource.SetCategoryEnabled(category, enabled);
	}

	public void SwitchCategoryEnabled(string category)
	{
		if (GraphChart.DataSource.isCategoryEnabled(category))
			SetCategoryEnabled(category, false);
		else
			SetCategoryEnabled(category, true);
	}

	/// <summary>
	/// Stopping first means only one pair of animation coroutines runs at a time. The callback
	/// receives a category name and a point index.
	/// </summary>
	public void Animate(List<string> category, float duration, Action<string, int> callback = null)
	{
		StopAnimate();
		animating = MainAnimation(category, duration, callback);
		StartCoroutine(animating);
	}

	public void StopAnimate()
	{
		if (animatingPoint != null)
		{
			StopCoroutine(animatingPoint);
			animatingPoint = null;
		}
        if (animating != null)
        {
			StopCoroutine(animating);
			animating = null;
		}
	}

	IEnumerator MainAnimation(List<string> category, float duration, Action<string, int> callback = null)
	{
		// Starts the dot reveal. GetPoints hides all dot meshes before it begins.
		animatingPoint = AnimatePoint(GetPoints(category), duration);
		StartCoroutine(animatingPoint);

		yield return null;

		// Each frame sets the dissolve value from 1 down towards 0 over duration seconds. With
		// duration 2 at 60 fps, that is about 120 frames. The loop ends once time drops below 0.
		float time = 1f;
		while (time >= 0f)
		{
			foreach (var material in GetMaterials())
			{
				material.SetFloat("_DissolveScale", time);
			}
			foreach (var c in category)
            {
				int points = GraphChart.DataSource.GetPointCount(c);
				// Reports the point reached. With time 0.25 and 9 points, the index is round(0.75
				// × 8) = 6.
				callback?.Invoke(c, Mathf.RoundToInt((1 - time) * (points - 1)));
            }

			yield return null;
			time -= Time.deltaTime / duration;
		}

		animating = null;
	}

	/// <summary>
	/// Holds one category's dot renderers in child order, which sets the order in which they are
	/// revealed.
	/// </summary>
	private class PointMesh
    {
		public string category;
		public List<MeshRenderer> meshList = new List<MeshRenderer>();

		public PointMesh(string c)
        {
			category = c;
		}
    }

	/// <summary>
	/// Collects children named after the category that have a MeshRenderer, and deactivates each
	/// one so the reveal can switch them back on. Calling this hides those dots.
	/// </summary>
	private PointMesh GetPoints(string category)
    {
		PointMesh result = new PointMesh(category);
		for (int i = 0; i < Prefab.childCount; i++)
		{
			Transform child = Prefab.GetChild(i);
			if (child.name != category)
				continue;
			MeshRenderer renderer = child.GetComponent<MeshRenderer>();
			if (renderer)
            {
				renderer.gameObject.SetActive(false);
				result.meshList.Add(renderer);
            }
		}

		return result;
    }

	/// <summary>
	/// Only categories with a dot prefab are included. Each snapshot is restored after its prefab
	/// is read.
	/// </summary>
	private List<PointMesh> GetPoints(List<string> category)
	{
		List<PointMesh> result = new List<PointMesh>();
		foreach (var c in category)
        {
			GraphData.CategoryData d = GraphChart.DataSource.StoreCategory(c) as GraphData.CategoryData;
			if (d.DotPrefab != null)
			{
				result.Add(GetPoints(c));
			}
			GraphChart.DataSource.RestoreCategory(c, d);
		}

		return result;
	}

	private List<Material> GetMaterials()
    {
		List<string> names = new List<string>();
		names.Add(BOX_LINE.name);
		names.Add(CYLINDER_LINE.name);
		names.Add(FLAT_LINE.name);
		names.Add(FILL.name);
		names.Add(DENSE_FILL.name);

		List<Material> result = new List<Material>();
		// Chart children are matched by prefab name once Unity's "(Clone)" suffix is removed.
		// Renderer.material returns a per-renderer instance, so the dissolve value applies to
		// these renderers.
		foreach (Transform child in GraphChart.transform)
		{
			string name = child.name.Replace("(Clone)", "");
			if (names.Contains(name))
            {
				result.Add(child.GetComponent<Renderer>().material);
            }
		}

		return result;
	}

	IEnumerator AnimatePoint(List<PointMesh> points, float duration)
	{
		// With no dot categories, the coroutine ends at once and leaves animatingPoint set.
		if (points.Count == 0)
			yield break;

		int maxMesh = 0;
		foreach (var p in points)
			maxMesh = Mathf.Max(maxMesh, p.meshList.Count);

		// The duration is split over the longest dot list. Duration 2 with 10 dots gives 0.2 s per
		// step, and the 0.93 factor waits 0.186 s. The wait uses real time, so Time.timeScale does
		// not affect it, unlike the dissolve loop.
		float timeForPoint = duration / maxMesh;

		for (int i = 0; i < maxMesh; i++)
		{
			// Step i shows the i-th dot of every category that has one.
			foreach (var p in points)
			{
				if (p.meshList.Count > i)
				{
					p.meshList[i].gameObject.SetActive(true);
				}
			}

			yield return new WaitForSecondsRealtime(timeForPoint * 0.93f);
		}

		animatingPoint = null;
	}

	private void AnimatePointPoint(List<PointMesh> points, float time)
    {
		if (points.Count == 0)
			return;

		int maxMesh = 0;
		foreach (var p in points)
			maxMesh = Mathf.Max(maxMesh, p.meshList.Count);

		// Shows the first round(time × longest) dots of each category. Time 0.5 with 7 dots gives
		// round(3.5) = 4. Dots past that stay hidden, because GetPoints hid them all first.
		int activeMesh = Mathf.RoundToInt(time * maxMesh);

		for (int i = 0; i < activeMesh; i++)
		{
			foreach (var p in points)
			{
				if (p.meshList.Count > i)
				{
					p.meshList[i].gameObject.SetActive(true);
				}
			}
		}
    }

	/// <summary>
	/// Sets the animation state directly for a fraction from 0 to 1. This matches MainAnimation at
	/// the same progress: dissolve is 1 − time, and the callback index is round(time × (points −
	/// 1)).
	/// </summary>
	public void MainAnimationPoint(List<string> category, float time, Action<string, int> callback)
    {
		AnimatePointPoint(GetPoints(category), time);

		foreach (var c in category)
        {
			int points = GraphChart.DataSource.GetPointCount(c);
			callback?.Invoke(c, Mathf.RoundToInt(time * (points - 1)));
        }
		
		List<Material> materials = GetMaterials();
		foreach (var material in materials)
		{
			material.SetFloat("_DissolveScale", 1f - time);
		}
	}

	public void SetPrefab(string category, BelneTec.GraphCategoryType type)
	{
		// Edits the snapshot so the category keeps exactly one kind of prefab. For NULL or
		// unlisted types, the prefabs stay as they were, but the snapshot is still restored and a
		// change is raised.
		GraphData.CategoryData category_data = GraphChart.DataSource.StoreCategory(category) as GraphData.CategoryData;
		switch (type)
		{
			case BelneTec.GraphCategoryType.BOX_LINE:
				category_data.LinePrefab = BOX_LINE;
				category_data.FillPrefab = null;
				category_data.DotPrefab = null;
				break;
			case BelneTec.GraphCategoryType.CYLINDER_LINE:
				category_data.LinePrefab = CYLINDER_LINE;
				category_data.FillPrefab = null;
				category_data.DotPrefab = null;
				break;
			case BelneTec.GraphCategoryType.FLAT_LINE:
				category_data.LinePrefab = FLAT_LINE;
				category_data.FillPrefab = null;
				category_data.DotPrefab = null;
				break;
			case BelneTec.GraphCategoryType.FILL:
				category_data.FillPrefab = FILL;
				category_data.LinePrefab = null;
				category_data.DotPrefab = null;
				break;
			case BelneTec.GraphCategoryType.ROUNDED_DOT:
				category_data.DotPrefab = ROUNDED_DOT;
				category_data.FillPrefab = null;
				category_data.LinePrefab = null;
				break;
			case BelneTec.GraphCategoryType.BOXED_DOT:
				category_data.DotPrefab = BOXED_DOT;
				category_data.FillPrefab = null;
				category_data.LinePrefab = null;
				break;
			default:
				break;
		}
		GraphChart.DataSource.RestoreCategory(category, category_data);
		GraphChart.DataSource.RaiseDataChanged();
	}

	public void UpdatePrefab(string category, BelneTec.GraphCategoryType type)
    {
		// Chooses the same prefab per type as SetPrefab, applied through Set3DCategoryPrefabs
		// instead of a snapshot. NULL changes nothing.
		switch (type)
		{
			case BelneTec.GraphCategoryType.NULL:
				break;
			case BelneTec.GraphCategoryType.BOX_LINE:
				GraphChart.DataSource.Set3DCategoryPrefabs(category, BOX_LINE, null, null);
				break;
			case BelneTec.GraphCategoryType.CYLINDER_LINE:
				GraphChart.DataSource.Set3DCategoryPrefabs(category, CYLINDER_LINE, null, null);
				break;
			case BelneTec.GraphCategoryType.FLAT_LINE:
				GraphChart.DataSource.Set3DCategoryPrefabs(category, FLAT_LINE, null, null);
				break;
			case BelneTec.GraphCategoryType.FILL:
				GraphChart.DataSource.Set3DCategoryPrefabs(category, null, FILL, null);
				break;
			case BelneTec.GraphCategoryType.ROUNDED_DOT:
				GraphChart.DataSource.Set3DCategoryPrefabs(category, null, null, ROUNDED_DOT);
				break;
			case BelneTec.GraphCategoryType.BOXED_DOT:
				GraphChart.DataSource.Set3DCategoryPrefabs(category, null, null, BOXED_DOT);
				break;
			default:
				break;
		}
	}

	public Vector3 GetPointWorldPos(string category, DateTime x, float y)
	{
		// Converts the date to a chart value with the same utility used when the points were
		// added.
		return GetPointWorldPos(category, ChartDateUtility.DateToValue(x), y);
	}
	public Vector3 GetPointWorldPos(string category, string x, float y)
	{
		return GetPointWorldPos(category, 0, y);
	}
	public Vector3 GetPointWorldPos(string category, double x, float y)
	{
		Vector3 position;
		// The chart's world-space point is divided by the parent's scale on each axis, so parent
		// scale 2 halves every coordinate. This is skipped when there is no parent or the parent
		// scale is exactly zero.
		GraphChart.PointToWorldSpace(out position, x, y, category);
		if (transform.parent && transform.parent.localScale != Vector3.zero) position = Vector3.Scale(position, new Vector3(1 / transform.parent.localScale.x, 1 / transform.parent.localScale.y, 1 / transform.parent.localScale.z));
		return position;
	}
}
