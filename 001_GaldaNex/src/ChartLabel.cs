using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using BelneTec;
using TMPro;
using UnityEngine;

/// <summary>
/// IVE label of one chart category: three points joined by two lines, and a text at the third
/// point. Point 1 sits at Point1Offset on the value; point 2 is Point2Offset from point 1 and
/// point 3 is Point3Offset from point 2; the text is TextOffset from point 3. Positions can be
/// stored per date index, so an animation between dates moves the label from one to the other.
/// </summary>
public class ChartLabel : MonoBehaviour
{
    public string Header { get; protected set; } = "";
    public string Category = "";
    public int Index = -1;
    public float Value;
    public float Percentage;
    public float RoundedPercentage;
    public float Remainder;
    public DateTime Date = DateTime.Now;

    public Vector3 OriginOffset = Vector3.zero;
    public Vector3 LastOriginOffset = Vector3.zero;
    public Vector3 Point1Offset { get; protected set; } = Vector3.zero;
    public Vector3 Point2Offset { get; protected set; } = Vector3.zero;
    public Vector3 Point3Offset { get; protected set; } = Vector3.zero;
    public Vector3 TextOffset = Vector3.zero;

    public bool Animating { get; protected set; }

    private readonly Transform[] points = new Transform[3];
    private readonly LineRenderer[] lines = new LineRenderer[2];
    private TextMeshPro text;
    private readonly IveLabel iveLabel = new IveLabel();
    private bool storedShow;
    private readonly Dictionary<int, Vector3[]> storedPositions = new Dictionary<int, Vector3[]>();
    private Vector3[] animationFrom;
    private Vector3[] animationTo;

    /// <summary>
    /// Builds the points, lines and text, and places them from the parameters.
    /// </summary>
    public void Init(ChartLabelParameter parameter)
    {
        Header = parameter.header;
        Category = parameter.label;
        Value = parameter.floatValue;
        Date = parameter.dateValue;
        OriginOffset = LastOriginOffset = parameter.origin;

        for (int i = 0; i < points.Length; i++)
        {
            points[i] = new GameObject("Point" + (i + 1), typeof(MeshRenderer)).transform;
            points[i].SetParent(transform);
        }
        for (int i = 0; i < lines.Length; i++)
        {
            GameObject line = new GameObject("Line" + (i + 1));
            line.transform.SetParent(transform);
            lines[i] = line.AddComponent<LineRenderer>();
            lines[i].positionCount = 2;
        }
        GameObject label = new GameObject("Text", typeof(RectTransform));
        label.transform.SetParent(transform);
        text = label.AddComponent<TextMeshPro>();
        text.color = parameter.textColor;
        text.fontMaterial.SetColor("_UnderlayColor", parameter.underlayColor);

        PointColor(parameter.pointColor);
        LineColor(parameter.lineColor);
        SetPointOffset(parameter.p1pos, parameter.p2pos, parameter.p3pos);
        SetFromIveLabel(iveLabel);
    }

    /// <summary>
    /// A label built without a category (out of the data) has nothing to show.
    /// </summary>
    public bool Exist()
    {
        return Header.Length > 0 && text;
    }

    public void SetPointOffset(Vector3 p1, Vector3 p2, Vector3 p3)
    {
        Point1Offset = p1;
        Point2Offset = p2;
        Point3Offset = p3;
        UpdatePositions();
    }

    public void GetOffsetLenght(out float l2, out float l3)
    {
        l2 = Point2Offset.magnitude;
        l3 = Point3Offset.magnitude;
    }

    public void GetOffsetDirection(out Vector3 d1, out Vector3 d2, out Vector3 d3)
    {
        d1 = Point1Offset.normalized;
        d2 = Point2Offset.normalized;
        d3 = Point3Offset.normalized;
    }

    public void LineColor(Color color)
    {
        foreach (LineRenderer line in lines)
            if (line)
                line.startColor = line.endColor = color;
    }

    public void PointColor(Color color)
    {
        foreach (Transform point in points)
            if (point)
                point.GetComponent<MeshRenderer>().material.color = color;
    }

    public void StoreShow()
    {
        storedShow = gameObject.activeSelf;
    }

    public void RestoreShow()
    {
        gameObject.SetActive(storedShow);
    }

    /// <summary>
    /// Back to the origin, without offsets and hidden.
    /// </summary>
    public void Reset()
    {
        TextOffset = Vector3.zero;
        SetPointOffset(OriginOffset, Vector3.zero, Vector3.zero);
        transform.localScale = Vector3.one;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the parts the IVE label settings turn on and writes its text.
    /// </summary>
    public void SetFromIveLabel(IveLabel settings)
    {
        iveLabel.CopyFrom(settings);
        for (int i = 0; i < points.Length; i++)
        {
            if (!points[i]) continue;
            points[i].gameObject.SetActive(iveLabel.ShowElement[i]);
            points[i].localScale = Vector3.one * iveLabel.PointSize;
        }
        for (int i = 0; i < lines.Length; i++)
        {
            if (!lines[i]) continue;
            lines[i].gameObject.SetActive(iveLabel.ShowElement[points.Length + i]);
            lines[i].startWidth = lines[i].endWidth = iveLabel.LineThickness;
        }
        if (text)
            text.text = Text();
    }

    /// <summary>
    /// Prefix, value, percentage and date (as the settings add them) and suffix; the parts are
    /// joined by Interfix, or by a new line when the label wraps.
    /// </summary>
    private string Text()
    {
        List<string> parts = new List<string>();
        if (iveLabel.AddValue)
            parts.Add(Value.ToString(iveLabel.ValueFormat, CultureInfo.GetCultureInfo("it-IT")));
        if (iveLabel.AddPercentage)
            parts.Add(RoundedPercentage.ToString("0.00", CultureInfo.GetCultureInfo("it-IT")) + "%");
        if (iveLabel.AddDate)
            parts.Add(Date.ToString(iveLabel.DateFormat, CultureInfo.GetCultureInfo("it-IT")));
        string join = iveLabel.WrapLabel ? "\n" : iveLabel.Interfix;
        return iveLabel.Prefix + string.Join(join, parts) + iveLabel.Suffix;
    }

    private void UpdatePositions()
    {
        Vector3 p1 = Point1Offset;
        Vector3 p2 = p1 + Point2Offset;
        Vector3 p3 = p2 + Point3Offset;
        if (points[0])
        {
            points[0].localPosition = p1;
            points[1].localPosition = p2;
            points[2].localPosition = p3;
        }
        if (lines[0])
        {
            lines[0].SetPosition(0, p1);
            lines[0].SetPosition(1, p2);
            lines[1].SetPosition(0, p2);
            lines[1].SetPosition(1, p3);
        }
        if (text)
        {
            text.transform.localPosition = p3 + TextOffset;
            text.text = Text();
        }
    }

    #region Stored positions and animation

    public bool StoredPositionExist(int index)
    {
        return storedPositions.ContainsKey(index);
    }

    public void AddPosition(int index)
    {
        storedPositions[index] = new[] { Point1Offset, Point2Offset, Point3Offset, TextOffset };
    }

    /// <summary>
    /// The stored position becomes the target of the next animation step, from where the label is
    /// now.
    /// </summary>
    public void SetStoredPosition(int index)
    {
        if (!storedPositions.TryGetValue(index, out Vector3[] to))
            return;
        animationFrom = new[] { Point1Offset, Point2Offset, Point3Offset, TextOffset };
        animationTo = to;
    }

    public void ClearPosition()
    {
        storedPositions.Clear();
        animationFrom = animationTo = null;
    }

    /// <summary>
    /// time 0 is where the label was, 1 the stored target.
    /// </summary>
    public void AnimationStep(float time)
    {
        if (animationTo == null)
            return;
        TextOffset = Vector3.Lerp(animationFrom[3], animationTo[3], time);
        SetPointOffset(Vector3.Lerp(animationFrom[0], animationTo[0], time), Vector3.Lerp(animationFrom[1], animationTo[1], time), Vector3.Lerp(animationFrom[2], animationTo[2], time));
    }

    /// <summary>
    /// Grows the label in (or shrinks it out) over duration, at the stored position of index
    /// when there is one.
    /// </summary>
    public IEnumerator Animation(float duration, int index, bool animationIn)
    {
        Animating = true;
        if (StoredPositionExist(index))
        {
            SetStoredPosition(index);
            AnimationStep(1);
        }
        float time = 0;
        while (time < duration)
        {
            float t = time / duration;
            transform.localScale = Vector3.one * (animationIn ? t : 1 - t);
            time += Time.deltaTime;
            yield return null;
        }
        transform.localScale = animationIn ? Vector3.one : Vector3.zero;
        Animating = false;
    }

    #endregion
}
