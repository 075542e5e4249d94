using GaldaNex;

using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UIElements;

using EventType = GaldaNex.EventType;

/// <summary>
/// The row of a TimelineController that holds the events of one track (type plus item), in the
/// order they were added. A double click on the row adds an event at the time of the tracker.
/// </summary>
public class EventsRowTimelineController
{
    public TrackType Type { get; private set; }
    public string Item { get; private set; }
    public VisualElement Root { get; private set; }

    public List<ElementTimelineController> Elements { get; } = new List<ElementTimelineController>();

    /// <summary>
    /// The colour of the row's events.
    /// </summary>
    public Color Color
    {
        get => color;
        set
        {
            color = value;
            foreach (var element in Elements)
            {
                element.SetColor(value);
            }
        }
    }
    Color color = Color.gray;

    public EventsRowTimelineController(TrackType type, string item)
    {
        Type = type;
        Item = item;
        Root = new VisualElement { name = RowName(type, item) };
        Root.AddToClassList("timeline-events-row");
    }

    /// <summary>
    /// The name of the row's element; its events and buttons are named after it.
    /// </summary>
    public static string RowName(TrackType type, string item) => $"{type}-{item}".Replace(' ', '_');

    public void Rename(string item)
    {
        Item = item;
        Root.name = RowName(Type, item);
        foreach (var element in Elements)
        {
            element.Rename(Root.name);
        }
    }

    /// <summary>
    /// The next free id: one more than the highest on the row, 0 on an empty row.
    /// </summary>
    public int NextId()
    {
        int id = 0;
        foreach (var element in Elements)
        {
            if (element.ID >= id)
            {
                id = element.ID + 1;
            }
        }
        return id;
    }

    public ElementTimelineController Find(int id) => Elements.Find(x => x.ID == id);

    /// <summary>
    /// An id already on the row is not used twice: the element gets the next free one.
    /// </summary>
    public ElementTimelineController Add(int id, EventType type, float start, float duration, string suffix)
    {
        if (Find(id) != null)
        {
            id = NextId();
        }
        var element = new ElementTimelineController(Root.name, id, type, start, duration, suffix);
        element.SetColor(color);
        Elements.Add(element);
        Root.Add(element.Root);
        return element;
    }

    public bool Remove(int id)
    {
        var element = Find(id);
        if (element == null)
        {
            return false;
        }
        Elements.Remove(element);
        element.Root.RemoveFromHierarchy();
        return true;
    }

    /// <summary>
    /// True when an event other than <paramref name="exceptId"/> covers part of the block.
    /// </summary>
    public bool Overlaps(float start, float duration, int exceptId = -1)
    {
        foreach (var element in Elements)
        {
            if (element.ID != exceptId && element.Overlaps(start, duration))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The end of the last event on the row.
    /// </summary>
    public float EndTime()
    {
        float end = 0f;
        foreach (var element in Elements)
        {
            if (element.EndTime > end)
            {
                end = element.EndTime;
            }
        }
        return end;
    }
}
