/*
 * Turns the generic timeline into a spline editor in which each spline has one track holding one
 * marker per control point, placed at that point's time. Circular or closed splines get one more
 * marker at the full duration, and it is labelled as point 1 again. Start looks up the spline
 * widgets, forwards their input through the public events and sets the tooltips. Initialize
 * rebuilds the track for a given spline, and UpdateSplineTime and UpdatePointTime move existing
 * markers after timings change. Rows are found by the key that GetItem builds, so every method has
 * to derive it the same way.
 */
using GaldaNex;

using System;

using UnityEngine.UIElements;


public class SplineController : TimelineController
{
    protected Button PathOptionBtn;

    public override string Name => "Spline";

    /// <summary>
    /// These events are raised by the button, the toggle and CallOnTrackEdit. Dispose sets them to
    /// null, which removes every subscriber.
    /// </summary>
    public event Action OnPathOption;
    public event Action OnTrackEdit;
    public event Action<bool> OnShowSpline;

    public Toggle ShowSplineToggle { get; protected set; }


    protected void Start()
    {
        base.Start();

        PathOptionBtn = SplineEditContainer.Q<Button>("path-option-btn");
        PathOptionBtn.RegisterCallback<ClickEvent>(e => OnPathOption?.Invoke());

        ShowSplineToggle = SplineEditContainer.Q<Toggle>("spline-show-toggle");
        ShowSplineToggle.RegisterValueChangedCallback(e => OnShowSpline?.Invoke(e.newValue));

        AddTrackContainer.style.display = DisplayStyle.None;
        SplineEditContainer.style.display = DisplayStyle.Flex;
        SplineEditContainer.SetEnabled(false);
        PathOptionBtn.tooltip = "Opzioni Spline Path";
        NewBtn.tooltip = "Nuova Spline";
        SaveBtn.tooltip = "Salva la Spline corrente";
        ClearBtn.tooltip = "Elimina la Spline corrente";
        ResetBtn.tooltip = "Elimina le modifiche della Spline corrente";
        TimelineName.label = "Spline Name:";
    }

    /// <summary>
    /// Both track arguments are ignored; the method only raises OnTrackEdit.
    /// </summary>
    public void CallOnTrackEdit(TrackType a, string __) => OnTrackEdit?.Invoke();
    public override void Initialize(ITimelineType spline)
    {
        AddTrackContainer.style.display = DisplayStyle.None;
        SplineEditContainer.style.display = DisplayStyle.Flex;

        // When the input is not a Spline, the containers are still switched, but the existing
        // tracks are left as they are.
        if (spline is not Spline SplineType) return;

        Clear();

        TimelineName.SetValueWithoutNotify(SplineType.id);
        // Editing is enabled only when the spline's Obj casts to true.
        SplineEditContainer.SetEnabled((bool)SplineType.Obj);

        string item = GetItem(SplineType);
        AddTrack(TrackType.Spline, item);
        Tracks[(TrackType.Spline, item)].SetEditIcon();

        // This Track only carries the type and item that identify the row the markers go into.
        Track newTrack = new Track() {
            Type = TrackType.Spline,
            Item = item
        };
        for (int i = 0; i < SplineType.Points.Count; i++) {
            float time = SplineType.PointTime(i);
            AddElementToTrack(new Event {
                Track = newTrack,
                Type = EventType.Spline,
                StartTime = time,
                EndTime = time
            }, null);
        }
        // Example: a closed spline with 4 points gets 5 markers, and the fifth sits at the
        // duration.
        if (SplineType.pathType is SplinePath.Circle || SplineType.closed) {
            AddElementToTrack(new Event {
                Track = newTrack,
                Type = EventType.Spline,
                StartTime = SplineType.duration,
                EndTime = SplineType.duration
            }, null);
        }

        UpdateTooltip(SplineType);
    }

    public void UpdateSplineTime(Spline spline)
    {
        string item = GetItem(spline);
        for (int i = 0; i < spline.Points.Count; i++) {
            EditTrackElement(TrackType.Spline, item, EventType.Spline, i, spline.PointTime(i), 0, null);
        }
        // Circular or closed paths move the extra marker here to the current duration.
        if (spline.pathType == SplinePath.Circle || spline.closed) {
            // The extra marker comes after the point markers, so its index equals the point count
            // (4 for a 4-point spline).
            EditTrackElement(TrackType.Spline, item, EventType.Spline, spline.Points.Count, spline.duration, 0, null);
        }

        UpdateTooltip(spline);
    }

    public void UpdatePointTime(Spline spline, int pointIndex)
    {
        string item = GetItem(spline);
        // Example: a normalized time of 0.5 on a spline lasting 10 places the marker at 5.
        float time = spline.NormalizedTime[pointIndex] * spline.duration;
        EditTrackElement(TrackType.Spline, item, EventType.Spline, pointIndex, time, 0, null);

        UpdateTooltip(spline);
    }

    private void UpdateTooltip(Spline spline)
    {
        EventsRowTimelineController row = GetRow(spline);
        if (row is null) return;

        // Labels are 1-based, so element ID 0 reads "Point 1".
        foreach (var element in row.Elements)
            element.SetTooltip($"Point {element.ID + 1}");

        if (spline.pathType is SplinePath.Circle || spline.closed) {
            // The last marker on a looping spline marks the return to the start, so it takes the
            // first point's label.
            row.Elements[^1].SetTooltip("Point 1");
        }
    }

    private EventsRowTimelineController GetRow(Spline spline)
    {
        string item = GetItem(spline);
        Events.TryGetValue((TrackType.Spline, item), out var row);
        return row;
    }

    /// <summary>
    /// The key combines the item with the path type, so the same item with a different path type is
    /// stored in a separate row.
    /// </summary>
    private string GetItem(Spline spline) => $"{spline.item} {spline.pathType}";

    public override void Dispose()
    {
        OnPathOption = null;
        OnTrackEdit = null;
        OnShowSpline = null;

        base.Dispose();
    }
}
