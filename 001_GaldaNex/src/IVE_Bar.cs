/*
 * Wraps a world-space bar chart found under a child named Bar3D. It keeps a map from caller-facing
 * headers to the chart's category labels, so values, colors, removals and bar lookups can be
 * addressed by header. Init must run first: it resolves the chart and its label and animation
 * components, then empties the data. Changes compares the chart's group and category counts and
 * spacing with cached copies and, when any differ, shifts Bar3D back by half of each extent.
 * Width, height and depth come from the chart's spacing settings times the combined y scale.
 */
using ChartAndGraph;
using System.Collections.Generic;
using UnityEngine;

public class IVE_Bar : IVE_AnyChart
{
    /// <summary>
    /// Candidate bar prefabs; SetPrefab assigns one of these to the chart according to the bar
    /// category type.
    /// </summary>
    public GameObject CircleBar;
    public GameObject HardEdgeBar;
    public GameObject SmoothBar;

    public WorldSpaceBarChart BarChart { get; protected set; }
    private BarAnimation barAnimation;
    private CategoryLabels categoryLabels;
    private GroupLabels groupLabels;

    /// <summary>
    /// Maps a caller's header to the category label used inside the chart. AddCategory fills it,
    /// and every header-based method resolves through it first, doing nothing or returning null or
    /// false for an unknown header.
    /// </summary>
    public Dictionary<string, string> CategoryHeader = new Dictionary<string, string>();

    public void Init()
    {
        base.Init();
        // Every later component lookup and the centering offset depend on a child named Bar3D
        // existing under this transform.
        Prefab = transform.Find("Bar3D");
        Prefab.gameObject.layer = LayerMask.NameToLayer("BelneTec");

        BarChart = Prefab.GetComponent<WorldSpaceBarChart>();

        barAnimation = Prefab.GetComponent<BarAnimation>();
        itemLabels = Prefab.GetComponent<ItemLabels>();
        categoryLabels = Prefab.GetComponent<CategoryLabels>();
        groupLabels = Prefab.GetComponent<GroupLabels>();
        // Clear runs after BarChart is assigned, so the chart's categories and groups are emptied
        // as well as the header map.
        Clear();
    }

    /// <summary>
    /// Cached copies of the chart's counts and spacing from the last Changes call. They start at
    /// zero, so the first call with any non-zero setting counts as a change.
    /// </summary>
    private int TotalGroups;
    private int TotalCategories;
    private float AxisSeperationBreadth;
    private float AxisSeperationDepth;
    private float BarSizeBreadth;
    private float BarSizeDepth;
    private float BarSeperationBreadth;
    private float GroupSeperationDepth;

    /// <summary>
    /// Returns true if the base reports a change or any cached value differs from the chart. Every
    /// differing field is refreshed, and Bar3D is repositioned once however many differ.
    /// </summary>
    protected override bool Changes()
    {
        bool ret = base.Changes();

        bool change = false;
        if (TotalGroups != BarChart.DataSource.TotalGroups)
        {
            TotalGroups = BarChart.DataSource.TotalGroups;
            change = true;
        }

        if (TotalCategories != BarChart.DataSource.TotalCategories)
        {
            TotalCategories = BarChart.DataSource.TotalCategories;
            change = true;
        }

        if (AxisSeperationBreadth != BarChart.axisSeperation.Breadth)
        {
            AxisSeperationBreadth = BarChart.axisSeperation.Breadth;
            change = true;
        }

        if (AxisSeperationDepth != BarChart.axisSeperation.Depth)
        {
            AxisSeperationDepth = BarChart.axisSeperation.Depth;
            change = true;
        }

        if (BarSizeBreadth != BarChart.BarSize.Breadth)
        {
            BarSizeBreadth = BarChart.BarSize.Breadth;
            change = true;
        }

        if (BarSizeDepth != BarChart.BarSize.Depth)
        {
            BarSizeDepth = BarChart.BarSize.Depth;
            change = true;
        }

        if (BarSeperationBreadth != BarChart.BarSeperation.Breadth)
        {
            BarSeperationBreadth = BarChart.BarSeperation.Breadth;
            change = true;
        }

        if (GroupSeperationDepth != BarChart.GroupSeperation.Depth)
        {
            GroupSeperationDepth = BarChart.GroupSeperation.Depth;
            change = true;
        }

        if (change)
        {
            SetLocalPosition();
        }

        return ret || change;
    }

    /// <summary>
    /// Cached BarInfo components of the generated bars, inactive ones included; entries can become
    /// null when bars are destroyed.
    /// </summary>
    private BarInfo[] barInfo;

    /// <summary>
    /// Rescans when the cache holds fewer live entries than categories times groups. Example: 3
    /// categories and 2 groups need 6; if only 4 cached entries are non-null, the children are
    /// scanned again. A cache with enough live entries is kept.
    /// </summary>
    private void ValidateInfo()
    {
        int needed = BarChart.DataSource.TotalCategories * BarChart.DataSource.TotalGroups;
        int have = 0;

        if (barInfo == null)
        {
            barInfo = Prefab.GetComponentsInChildren<BarInfo>(true);
        }

        foreach (var info in barInfo)
        {
            // Destroyed Unity objects compare equal to null, so only surviving bars are counted.
            if (info == null)
                continue;

            have++;
        }

        if (Prefab && have < needed)
        {
            barInfo = Prefab.GetComponentsInChildren<BarInfo>(true);
        }
    }

    /// <summary>
    /// Resolves the header to its category, then searches linearly for the bar whose group and
    /// category both match. Returns null for an unknown header or when no generated bar matches.
    /// </summary>
    public GameObject GetBar(string group, string header)
    {
        if (!CategoryHeader.ContainsKey(header))
        {
            return null;
        }
        string category = CategoryHeader[header];
        ValidateInfo();

        foreach (var info in barInfo)
        {
            if (info == null)
                continue;

            if (info.BarObject.Group == group && info.BarObject.Category == category)
            {
                return info.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// In all three Hide methods, true disables the label component and false enables it; a missing
    /// component is ignored.
    /// </summary>
    public void HideGroup(bool mode = true)
    {
        if (groupLabels)
            groupLabels.enabled = !mode;
    }

    public void HideCategory(bool mode = true)
    {
        if (categoryLabels)
            categoryLabels.enabled = !mode;
    }

    public void HideItem(bool mode = true)
    {
        if (itemLabels)
            itemLabels.enabled = !mode;
    }

    /// <summary>
    /// Sets axis divisions through the base, then turns off automatic range so the chart keeps
    /// exactly the given max and min.
    /// </summary>
    public void InitDataGraph(float vUPD, float max, float min)
    {
        InitDataChart(vUPD);

        BarChart.DataSource.AutomaticMaxValue = false;
        BarChart.DataSource.MaxValue = max;
        BarChart.DataSource.MinValue = min;
    }

    /// <summary>
    /// Unlike InitDataGraph, this sets the vertical division size in data units directly and leaves
    /// AutomaticMaxValue as it is.
    /// </summary>
    public void UpdateDataGraph(float vUPD, float max, float min)
    {
        if (VerticalAxis)
        {
            VerticalAxis.MainDivisions.Messure = ChartDivisionInfo.DivisionMessure.DataUnits;
            VerticalAxis.MainDivisions.UnitsPerDivision = vUPD;
        }

        BarChart.DataSource.MaxValue = max;
        BarChart.DataSource.MinValue = min;
    }

    public float GetScale()
    {
        // Combined y scale of this object and Bar3D, applied to all three extents.
        return transform.localScale.y * Prefab.localScale.y;
    }

    public float GetHeight()
    {
        return GetScale() * BarChart.HeightRatio;
    }

    public float GetWidth()
    {
        // Example: axis separation 1, bar size 2, bar separation 3 and 4 categories give 1*2 + 2 +
        // 3*3 = 13, times GetScale. With no categories the separation term is subtracted once.
        return GetScale() * (BarChart.axisSeperation.Breadth * 2 + BarChart.BarSize.Breadth +
            BarChart.BarSeperation.Breadth * (BarChart.DataSource.TotalCategories - 1));
    }

    public float GetDepth()
    {
        // Same pattern along depth, with groups in place of categories and group separation in
        // place of bar separation.
        return GetScale() * (BarChart.axisSeperation.Depth * 2 + BarChart.BarSize.Depth +
            BarChart.GroupSeperation.Depth * (BarChart.DataSource.TotalGroups - 1));
    }

    public Vector3 GetWorldCenter()
    {
        return transform.position + GetLocalCenter();
    }

    public Vector3 GetLocalCenter()
    {
        // X holds half the width, Y half the height and Z half the depth, in the same order as
        // SetLocalPosition.
        return new Vector3(GetWidth() / 2, GetHeight() / 2, GetDepth() / 2);
    }

    /// <summary>
    /// Moves Bar3D back by half of each extent; Changes calls this whenever a value feeding the
    /// extents changes.
    /// </summary>
    private void SetLocalPosition()
    {
        Prefab.transform.localPosition = new Vector3(-GetWidth() / 2, -GetHeight() / 2, -GetDepth() / 2);
    }

    public void Clear()
    {
        // BarChart is null before Init assigns it, so in that case only the header map and the
        // move cursors are reset.
        if (BarChart)
        {
            BarChart.DataSource.ClearCategories();
            BarChart.DataSource.ClearGroups();
        }
        CategoryHeader.Clear();
        moveCategoryIndex = moveGroupIndex = 0;
    }

    public void AddGroup(string group)
    {
        BarChart.DataSource.AddGroup(group);
    }

    public void RemoveGroup(string group)
    {
        BarChart.DataSource.RemoveGroup(group);
    }

    /// <summary>
    /// Position of the category that the next MoveCategory call shifts one place forward.
    /// </summary>
    private int moveCategoryIndex = 0;
    /// <summary>
    /// Trace with 3 categories: the first call moves index 0 to 1 and sets the cursor to 1. The
    /// second moves index 1 to 2; the cursor becomes 2, the last index, so it resets to 0 and never
    /// rests on the last index.
    /// </summary>
    public void MoveCategory()
    {
        if (BarChart.DataSource.TotalCategories <= 0)
            return;

        int idx = moveCategoryIndex + 1;
        if (idx >= BarChart.DataSource.TotalCategories)
        {
            idx = 0;
        }
        BarChart.DataSource.MoveCategory(
            BarChart.DataSource.GetCategoryName(moveCategoryIndex),
            idx
            );
        moveCategoryIndex = idx;

        if (moveCategoryIndex == BarChart.DataSource.TotalCategories - 1) moveCategoryIndex = 0;
    }

    private int moveGroupIndex = 0;
    /// <summary>
    /// Same rotation as MoveCategory, applied to groups with its own cursor.
    /// </summary>
    public void MoveGroup()
    {
        if (BarChart.DataSource.TotalGroups <= 0)
            return;

        int idx = moveGroupIndex + 1;
        if (idx >= BarChart.DataSource.TotalGroups)
        {
            idx = 0;
        }

        BarChart.DataSource.MoveGroup(
            BarChart.DataSource.GetGroupName(moveGroupIndex),
            idx
            );
        moveGroupIndex = idx;

        if (moveGroupIndex == BarChart.DataSource.TotalGroups - 1) moveGroupIndex = 0;
    }


    public bool AddCategory(string header, string label, Material material)
    {
        // The duplicate check covers only the chart label; a label already present returns false
        // and leaves the map unchanged.
        if (BarChart.DataSource.HasCategory(label))
        {
            return false;
        }

        BarChart.DataSource.AddCategory(label, material);
        CategoryHeader.Add(header, label);
        return true;
    }

    /// <summary>
    /// Removes from chart and map only when both the header and its category exist; otherwise
    /// returns false and changes nothing.
    /// </summary>
    public bool RemoveCategory(string header)
    {
        if (!CategoryHeader.ContainsKey(header))
        {
            return false;
        }

        string category = CategoryHeader[header];
        if (!BarChart.DataSource.HasCategory(category))
        {
            return false;
        }

        BarChart.DataSource.RemoveCategory(category);
        CategoryHeader.Remove(header);
        return true;
    }

    /// <summary>
    /// Unknown headers are ignored; the group is passed to the data source without a check.
    /// </summary>
    public void SetValue(string header, string group, float value)
    {
        if (!CategoryHeader.ContainsKey(header))
            return;

        string category = CategoryHeader[header];
        BarChart.DataSource.SetValue(category, group, value);
    }

    /// <summary>
    /// Hands the duration to BarAnimation and starts it; the call does not wait for the animation
    /// to finish.
    /// </summary>
    public void Animate(float duration)
    {
        barAnimation.AnimationTime = duration;
        barAnimation.Animate();
    }

    /// <summary>
    /// Removes the slider for every category and group pair of the chart that BarAnimation drives,
    /// reading names by index on each iteration.
    /// </summary>
    public void StopAnimate()
    {
        for (int c = 0; c < barAnimation.barChart.DataSource.TotalCategories; c++)
        {
            for (int g = 0; g < barAnimation.barChart.DataSource.TotalGroups; g++)
            {
                string cName = barAnimation.barChart.DataSource.GetCategoryName(c);
                string gName = barAnimation.barChart.DataSource.GetGroupName(g);

                barAnimation.barChart.DataSource.RemoveSlider(cName, gName);
            }
        }
    }

    public double GetMinValue()
    {
        // Falls back to 0 when the animation component has no chart.
        if (barAnimation.barChart != null)
            return barAnimation.barChart.DataSource.GetMinValue();

        return 0;
    }

    public void SetPrefab(BelneTec.BarCategoryType type)
    {
        // Types outside the three handled cases leave the current bar prefab unchanged.
        switch (type)
        {
            case BelneTec.BarCategoryType.CIRCLE:
                BarChart.BarPrefab = CircleBar;
                break;
            case BelneTec.BarCategoryType.HARD:
                BarChart.BarPrefab = HardEdgeBar;
                break;
            case BelneTec.BarCategoryType.SMOOTH:
                BarChart.BarPrefab = SmoothBar;
                break;
        }
    }

    public void SetCategoryColor(string header, Color color)
    {
        if (!CategoryHeader.ContainsKey(header))
            return;

        string category = CategoryHeader[header];
        if (!BarChart.DataSource.HasCategory(category))
            return;

        // The material is read, its normal color changed and written back with SetMaterial, so the
        // chart receives the new color.
        ChartDynamicMaterial mat = BarChart.DataSource.GetMaterial(category);
        mat.Normal.color = color;
        BarChart.DataSource.SetMaterial(category, mat);
    }

    /// <summary>
    /// Returns chart category labels in chart order, not headers.
    /// </summary>
    public List<string> Categories()
    {
        List<string> l = new List<string>();
        for (int c = 0; c < BarChart.DataSource.TotalCategories; c++)
        {
            l.Add(BarChart.DataSource.GetCategoryName(c));
        }
        return l;
    }

    /// <summary>
    /// Renames the chart category and repoints every header that mapped to the old label, iterating
    /// a copy of the keys so values can be reassigned inside the loop. Any exception is swallowed;
    /// if the chart rename throws, the map is left untouched.
    /// </summary>
    public void RenameCategory(string prevName, string newName)
    {
        try
        {
            BarChart.DataSource.RenameCategory(prevName, newName);
            foreach (var key in new List<string>(CategoryHeader.Keys))
            {
                if (CategoryHeader[key] == prevName)
                    CategoryHeader[key] = newName;
            }
        }
        catch (System.Exception)
        {
        }

    }
}
