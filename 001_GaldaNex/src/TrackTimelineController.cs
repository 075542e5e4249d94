using GaldaNex;

using System;

using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The heading of a track in a TimelineController: its type and item, a button that removes the
/// track and, shown by SetEditIcon, a button that edits it.
/// </summary>
public class TrackTimelineController
{
    public TrackType Type { get; private set; }
    public string Item { get; private set; }
    public VisualElement Root { get; private set; }

    readonly Label label;
    readonly Button removeBtn;
    readonly Button editBtn;

    public event Action<TrackType, string> OnRemove;
    public event Action<TrackType, string> OnEdit;

    public TrackTimelineController(TrackType type, string item)
    {
        Type = type;
        Root = new VisualElement();
        Root.AddToClassList("timeline-track-heading");

        label = new Label();
        Root.Add(label);

        editBtn = new Button { text = "Edit", tooltip = "Modifica la traccia" };
        editBtn.RegisterCallback<ClickEvent>(evt => OnEdit?.Invoke(Type, Item));
        editBtn.style.display = DisplayStyle.None;
        Root.Add(editBtn);

        removeBtn = new Button { text = "x", tooltip = "Elimina la traccia" };
        removeBtn.RegisterCallback<ClickEvent>(evt => OnRemove?.Invoke(Type, Item));
        Root.Add(removeBtn);

        Rename(item);
    }

    /// <summary>
    /// The heading shows "Type: item"; its buttons are named after the row ("Object-Cube-remove").
    /// </summary>
    public void Rename(string item)
    {
        Item = item;
        string rowName = EventsRowTimelineController.RowName(Type, item);
        Root.name = rowName + "-track";
        label.name = rowName + "-track-label";
        label.text = $"{Type}: {item}";
        editBtn.name = rowName + "-edit";
        removeBtn.name = rowName + "-remove";
    }

    /// <summary>
    /// A track that is edited as a whole (the spline) shows the edit button instead of the remove
    /// one.
    /// </summary>
    public void SetColor(Color color)
    {
        Root.style.backgroundColor = color;
    }

    public void SetEditIcon()
    {
        editBtn.style.display = DisplayStyle.Flex;
        removeBtn.style.display = DisplayStyle.None;
    }
}
