using GaldaNex;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UIElements;

using EventType = GaldaNex.EventType;

/// <summary>
/// Timeline window: new, open, rename, save, reset and delete of the edited timeline, its tracks
/// (a heading and a row of events each), the play toolbar and the tracker of the current time.
/// The rows are made in code; a double click on a row adds an event at the tracker, a click on an
/// event opens its settings. SplineController shows a spline in the same window.
/// </summary>
public class TimelineController : UIBaseController<ITimelineType>
{
    /// <summary>
    /// Width of one second on the rows.
    /// </summary>
    public const float PixelsPerSecond = 50f;
    /// <summary>
    /// The rows are never shorter than five minutes.
    /// </summary>
    const float MinTime = 300f;
    /// <summary>
    /// Length of an event added with a double click; its settings change it.
    /// </summary>
    const float NewElementDuration = 1f;

    /// <summary>
    /// The tracks that a format edits (TimeLineAction.IsEditableFormat).
    /// </summary>
    static readonly TrackType[] FormatTracks = { TrackType.Performer, TrackType.Movie, TrackType.Audio, TrackType.Overlay, TrackType.Book, TrackType.Slide };

    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private WindowController windowController;

    public override string Name => "Timeline";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    public PlayToolbarController ToolbarController { get; private set; }
    public bool Started { get; private set; }
    public DropdownField OpenDrop { get; private set; }
    public DropdownField AddDrop { get; private set; }
    public TextField TimelineName { get; private set; }

    protected Button NewBtn;
    protected Button SaveBtn;
    protected Button ResetBtn;
    protected Button ClearBtn;
    public VisualElement SplineEditContainer { get; protected set; }
    protected VisualElement AddTrackContainer;

    /// <summary>
    /// Headings and rows of the tracks, by type and item.
    /// </summary>
    protected readonly Dictionary<(TrackType, string), TrackTimelineController> Tracks = new Dictionary<(TrackType, string), TrackTimelineController>();
    protected readonly Dictionary<(TrackType, string), EventsRowTimelineController> Events = new Dictionary<(TrackType, string), EventsRowTimelineController>();

    VisualElement bodyWindow;
    VisualElement editContainer;
    VisualElement tracksContainer;
    VisualElement timeRuler;
    ScrollView scroller;
    Slider timeTracker;
    Label timeLabel;

    bool isFormat;
    /// <summary>
    /// Start of the dragged event before the drag, where an overlapping drop puts it back.
    /// </summary>
    float dragStart;

    public event Action OnNewBtn;
    public event Action<string> OnOpenDrop;
    public event Action OnSaveBtn;
    public event Action OnResetBtn;
    public event Action OnClearBtn;
    public event Action<string> OnTimelineNameChanged;
    public event Action<TrackType> OnAddTrack;
    public event Action<TrackType, string> OnTrackRemove;
    public event Action<TrackType, string, int, float, float> OnAddElement;
    public event Action<TrackType, string, int, float, float> OnAddElementOverlap;
    public event Action<TrackType, string, EventType, int> OnElementRemove;
    public event Action<TrackType, string, EventType, int> OnEventSettings;
    public event Action<TrackType, string, EventType, int, float, float> OnElementChanged;
    public event Action<TrackType, string, int> OnElementBeginDrag;
    public event Action<TrackType, string, int> OnElementEndDrag;
    public event Action OnFixOverlap;
    public event Action<float> OnTrackerMoving;
    public event Action<float> OnTimelineContainerClicked;

    /// <summary>
    /// The time of the tracker.
    /// </summary>
    public float CurrentTime => timeTracker.value;

    /// <summary>
    /// The length of the rows: a minute past the end of the last event, in whole minutes, and no
    /// less than five minutes.
    /// </summary>
    public float MaxTime
    {
        get
        {
            float end = 0f;
            foreach (var row in Events.Values)
            {
                end = Mathf.Max(end, row.EndTime());
            }
            return Mathf.Max(MinTime, 60f * Mathf.Ceil((end + 60f) / 60f));
        }
    }

    protected new void Start()
    {
        VisualElement root = Document.rootVisualElement;
        bodyWindow = root.Q<VisualElement>("BodyWindow");
        editContainer = root.Q<VisualElement>("timeline-edit-container");

        NewBtn = root.Q<Button>("new-btn");
        NewBtn.RegisterCallback<ClickEvent>(e => OnNewBtn?.Invoke());
        SaveBtn = root.Q<Button>("save-btn");
        SaveBtn.RegisterCallback<ClickEvent>(e => OnSaveBtn?.Invoke());
        ResetBtn = root.Q<Button>("reset-btn");
        ResetBtn.RegisterCallback<ClickEvent>(e => OnResetBtn?.Invoke());
        ClearBtn = root.Q<Button>("clear-btn");
        ClearBtn.RegisterCallback<ClickEvent>(e => OnClearBtn?.Invoke());
        NewBtn.tooltip = "Nuova Timeline";
        SaveBtn.tooltip = "Salva la Timeline corrente";
        ClearBtn.tooltip = "Elimina la Timeline corrente";
        ResetBtn.tooltip = "Elimina le modifiche della Timeline corrente";

        OpenDrop = root.Q<DropdownField>("open-drop");
        OpenDrop.RegisterValueChangedCallback(e => OnOpenDrop?.Invoke(e.newValue));

        TimelineName = root.Q<TextField>("timeline-name");
        TimelineName.RegisterValueChangedCallback(e => OnTimelineNameChanged?.Invoke(e.newValue));

        AddTrackContainer = root.Q<VisualElement>("add-track-container");
        AddDrop = AddTrackContainer.Q<DropdownField>("add-track-drop");
        AddDrop.RegisterValueChangedCallback(e =>
        {
            // The choice goes back to empty, so the same type can be added again.
            AddDrop.SetValueWithoutNotify("");
            if (Enum.TryParse(e.newValue, out TrackType type))
            {
                OnAddTrack?.Invoke(type);
            }
        });
        SetAsFormat(false);

        SplineEditContainer = root.Q<VisualElement>("spline-edit-container");
        SplineEditContainer.style.display = DisplayStyle.None;

        // The timeline records and measures its audio; the spline does neither. The tracker
        // stands for the play slider.
        bool timeline = !(this is SplineController);
        ToolbarController = new PlayToolbarController(root.Q<VisualElement>("play-toolbar"), hidePlaySlider: true, hideRecButton: !timeline, hideAudioButton: !timeline);

        timeLabel = root.Q<Label>("time-label");
        timeTracker = root.Q<Slider>("time-tracker");
        timeTracker.lowValue = 0f;
        timeTracker.RegisterValueChangedCallback(e =>
        {
            ShowTime();
            OnTrackerMoving?.Invoke(e.newValue);
        });

        scroller = root.Q<ScrollView>("timeline-scroller");
        timeRuler = root.Q<VisualElement>("time-ruler");
        timeRuler.RegisterCallback<ClickEvent>(e =>
        {
            SetCurrentTime((e.localPosition.x + scroller.scrollOffset.x) / PixelsPerSecond);
            OnTimelineContainerClicked?.Invoke(CurrentTime);
        });
        tracksContainer = root.Q<VisualElement>("tracks-container");

        EnableButtons(false);
        UpdateLength();
        SetCurrentTime(0f);

        base.Start();
        Started = true;
    }

    public override void Initialize(ITimelineType data)
    {
        if (data is not Timeline timeline)
        {
            return;
        }

        Clear();
        foreach (Track track in timeline.Tracks)
        {
            AddTrack(track.Type, track.Item);
            foreach (GaldaNex.Event evt in track.Events)
            {
                string suffix = evt.Type == EventType.Performer && evt.Performer != null ? evt.Performer.type.ToString() : null;
                AddElementToTrack(evt, suffix);
            }
        }
    }

    /// <summary>
    /// Moves the tracker, within the rows; <paramref name="show"/> scrolls the rows to it.
    /// </summary>
    public void SetCurrentTime(float time, bool show = false)
    {
        timeTracker.SetValueWithoutNotify(Mathf.Clamp(time, 0f, MaxTime));
        ShowTime();
        if (show)
        {
            UpdateTimeTrackerVisibility();
        }
    }

    void ShowTime()
    {
        timeLabel.text = $"{CurrentTime:F2} s";
    }

    /// <summary>
    /// Scrolls the rows so that the tracker is in view.
    /// </summary>
    public void UpdateTimeTrackerVisibility()
    {
        float x = CurrentTime * PixelsPerSecond;
        Vector2 offset = scroller.scrollOffset;
        float width = scroller.layout.width;
        if (x < offset.x || x > offset.x + width)
        {
            scroller.scrollOffset = new Vector2(Mathf.Max(0f, x - width / 2f), offset.y);
        }
    }

    public void ResetScroller()
    {
        scroller.scrollOffset = Vector2.zero;
    }

    public void UpdateOpenList(List<string> ids)
    {
        OpenDrop.choices = new List<string>(ids);
    }

    /// <summary>
    /// Save, reset, delete and the name work on an open timeline only.
    /// </summary>
    public void EnableButtons(bool enable)
    {
        SaveBtn.SetEnabled(enable);
        ResetBtn.SetEnabled(enable);
        ClearBtn.SetEnabled(enable);
        TimelineName.SetEnabled(enable);
    }

    /// <summary>
    /// A format adds only the tracks whose events a format edits.
    /// </summary>
    public void SetAsFormat(bool format)
    {
        isFormat = format;
        var choices = new List<string>();
        foreach (TrackType type in Enum.GetValues(typeof(TrackType)))
        {
            if (!isFormat || Array.IndexOf(FormatTracks, type) >= 0)
            {
                choices.Add(type.ToString());
            }
        }
        AddDrop.choices = choices;
        AddDrop.SetValueWithoutNotify("");
        TimelineName.label = isFormat ? "Format Name:" : "Timeline Name:";
    }

    /// <summary>
    /// The whole window but its bar; disabled while an event dialog is open.
    /// </summary>
    public void SetEnabled(bool enable)
    {
        bodyWindow.SetEnabled(enable);
    }

    /// <summary>
    /// While playing only the toolbar's pause and stop work.
    /// </summary>
    public void OnStartPlay()
    {
        ToolbarController.OnStartPlay();
        SetEditing(false);
    }

    public void OnEndPlay()
    {
        ToolbarController.OnEndPlay();
        SetEditing(true);
    }

    void SetEditing(bool enable)
    {
        editContainer.SetEnabled(enable);
        AddTrackContainer.SetEnabled(enable);
        tracksContainer.SetEnabled(enable);
        timeTracker.SetEnabled(enable);
    }

    #region Tracks

    /// <summary>
    /// Adds the heading and the row of a track, at <paramref name="index"/> or, with -1, last. A
    /// track that is there already is left as it is.
    /// </summary>
    public void AddTrack(TrackType type, string item, int index = -1)
    {
        var key = (type, item);
        if (Tracks.ContainsKey(key))
        {
            return;
        }

        var heading = new TrackTimelineController(type, item);
        heading.OnRemove += RemoveTrackByUser;
        if (this is SplineController spline)
        {
            heading.OnEdit += spline.CallOnTrackEdit;
        }
        var row = new EventsRowTimelineController(type, item);
        row.Root.RegisterCallback<ClickEvent>(e =>
        {
            if (e.clickCount == 2 && e.target == row.Root)
            {
                AddNewElement(row);
            }
        });

        var container = new VisualElement();
        container.AddToClassList("timeline-track");
        container.Add(heading.Root);
        container.Add(row.Root);
        if (index < 0 || index > tracksContainer.childCount)
        {
            tracksContainer.Add(container);
        }
        else
        {
            tracksContainer.Insert(index, container);
        }

        Tracks[key] = heading;
        Events[key] = row;

        // Each track gets its own hue: the heading lighter, the events darker.
        float hue = UnityEngine.Random.value;
        SetColors(type, item, new[] { Color.HSVToRGB(hue, 0.35f, 0.9f), Color.HSVToRGB(hue, 0.6f, 0.75f) });
    }

    /// <summary>
    /// Colours of a track: its heading, then its events.
    /// </summary>
    public void SetColors(TrackType type, string item, Color[] colors)
    {
        if (colors == null || colors.Length < 2 || !Tracks.TryGetValue((type, item), out var heading))
        {
            return;
        }
        heading.SetColor(colors[0]);
        Events[(type, item)].Color = colors[1];
    }

    /// <summary>
    /// Takes a track out of the view; gives its place among the tracks (-1 when it is not there)
    /// and its colours, so that it can be put back as it was.
    /// </summary>
    public (int, Color[]) RemoveTrack(TrackType type, string item)
    {
        if (!Tracks.TryGetValue((type, item), out var heading))
        {
            return (-1, null);
        }
        var row = Events[(type, item)];
        Color[] colors = { heading.Root.style.backgroundColor.value, row.Color };
        VisualElement container = heading.Root.parent;
        int index = tracksContainer.IndexOf(container);
        container.RemoveFromHierarchy();
        Tracks.Remove((type, item));
        Events.Remove((type, item));
        UpdateLength();
        return (index, colors);
    }

    void RemoveTrackByUser(TrackType type, string item)
    {
        if (RemoveTrack(type, item).Item1 >= 0)
        {
            OnTrackRemove?.Invoke(type, item);
        }
    }

    /// <summary>
    /// Gives a track another item (the overlays are numbered again after a removal).
    /// </summary>
    public void RenameItem(TrackType type, string item, string newItem)
    {
        if (item == newItem || !Tracks.TryGetValue((type, item), out var heading))
        {
            return;
        }
        var row = Events[(type, item)];
        Tracks.Remove((type, item));
        Events.Remove((type, item));
        heading.Rename(newItem);
        row.Rename(newItem);
        Tracks[(type, newItem)] = heading;
        Events[(type, newItem)] = row;
    }

    /// <summary>
    /// Empties the rows.
    /// </summary>
    public void Clear()
    {
        Tracks.Clear();
        Events.Clear();
        tracksContainer.Clear();
        UpdateLength();
    }

    #endregion

    #region Elements

    /// <summary>
    /// Draws an event of the timeline on the row of its track, under its EventIndex.
    /// </summary>
    public void AddElementToTrack(GaldaNex.Event evt, string suffix = null)
    {
        if (!Events.TryGetValue((evt.Track.Type, evt.Track.Item), out var row))
        {
            Debug.LogError($"Non trovo la traccia {evt.Track.Type} {evt.Track.Item}");
            return;
        }
        Register(row, row.Add(evt.EventIndex, evt.Type, evt.StartTime, evt.EndTime - evt.StartTime, suffix));
        UpdateLength();
    }

    /// <summary>
    /// A double click adds an event of no type yet at the tracker, unless it would cover another
    /// event of the row.
    /// </summary>
    void AddNewElement(EventsRowTimelineController row)
    {
        int id = row.NextId();
        float start = CurrentTime;
        if (row.Overlaps(start, NewElementDuration))
        {
            OnAddElementOverlap?.Invoke(row.Type, row.Item, id, start, NewElementDuration);
            return;
        }
        Register(row, row.Add(id, EventType.Undefined, start, NewElementDuration, null));
        UpdateLength();
        OnAddElement?.Invoke(row.Type, row.Item, id, start, NewElementDuration);
    }

    void Register(EventsRowTimelineController row, ElementTimelineController element)
    {
        element.OnClick += e => OnEventSettings?.Invoke(row.Type, row.Item, e.Type, e.ID);
        element.OnRemove += e =>
        {
            row.Remove(e.ID);
            UpdateLength();
            OnElementRemove?.Invoke(row.Type, row.Item, e.Type, e.ID);
        };
        element.OnBeginDrag += e =>
        {
            dragStart = e.StartTime;
            OnElementBeginDrag?.Invoke(row.Type, row.Item, e.ID);
        };
        element.OnDrag += (e, start) =>
        {
            e.SetShape(start, e.Duration);
            OnElementChanged?.Invoke(row.Type, row.Item, e.Type, e.ID, start, e.Duration);
        };
        element.OnEndDrag += e =>
        {
            // A drop over another event puts the dragged one back where it was.
            if (row.Overlaps(e.StartTime, e.Duration, e.ID))
            {
                e.SetShape(dragStart, e.Duration);
                OnFixOverlap?.Invoke();
            }
            UpdateLength();
            OnElementEndDrag?.Invoke(row.Type, row.Item, e.ID);
        };
    }

    /// <summary>
    /// Gives an event its type, start and length. False, and nothing changes, when the event is
    /// not there or would cover another event of the row.
    /// </summary>
    public bool EditTrackElement(TrackType type, string item, EventType eventType, int id, float start, float duration, string suffix = null)
    {
        if (!Events.TryGetValue((type, item), out var row))
        {
            return false;
        }
        var element = row.Find(id);
        if (element == null || row.Overlaps(start, duration, id))
        {
            return false;
        }
        element.Set(eventType, start, duration, suffix);
        UpdateLength();
        return true;
    }

    public void RemoveElement(TrackType type, string item, int id)
    {
        if (Events.TryGetValue((type, item), out var row) && row.Remove(id))
        {
            UpdateLength();
        }
    }

    #endregion

    /// <summary>
    /// The tracker reaches the end of the rows.
    /// </summary>
    void UpdateLength()
    {
        float max = MaxTime;
        timeTracker.highValue = max;
        tracksContainer.style.width = max * PixelsPerSecond;
    }

    public override void Dispose()
    {
        OnNewBtn = null;
        OnOpenDrop = null;
        OnSaveBtn = null;
        OnResetBtn = null;
        OnClearBtn = null;
        OnTimelineNameChanged = null;
        OnAddTrack = null;
        OnTrackRemove = null;
        OnAddElement = null;
        OnAddElementOverlap = null;
        OnElementRemove = null;
        OnEventSettings = null;
        OnElementChanged = null;
        OnElementBeginDrag = null;
        OnElementEndDrag = null;
        OnFixOverlap = null;
        OnTrackerMoving = null;
        OnTimelineContainerClicked = null;

        OpenDrop.SetValueWithoutNotify("");
        TimelineName.SetValueWithoutNotify("");
        EnableButtons(false);
        SetCurrentTime(0f);

        base.Dispose();
    }
}
