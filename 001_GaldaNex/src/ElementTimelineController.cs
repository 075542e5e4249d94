using GaldaNex;

using System;

using UnityEngine;
using UnityEngine.UIElements;

using EventType = GaldaNex.EventType;

/// <summary>
/// One event of a timeline row: a block from its start time that is as long as its duration, with
/// the event type as its text. A click opens its settings, the small button removes it, and
/// dragging it moves its start.
/// </summary>
public class ElementTimelineController
{
    public int ID { get; private set; }
    public EventType Type { get; private set; }
    public float StartTime { get; private set; }
    public float Duration { get; private set; }
    public float EndTime => StartTime + Duration;

    public VisualElement Root { get; private set; }

    readonly Label label;
    readonly Button removeBtn;
    string suffix;

    public event Action<ElementTimelineController> OnClick;
    public event Action<ElementTimelineController> OnRemove;
    /// <summary>
    /// Raised on each move of a drag with the start it would have; the row decides whether it
    /// moves.
    /// </summary>
    public event Action<ElementTimelineController, float> OnDrag;
    public event Action<ElementTimelineController> OnBeginDrag;
    public event Action<ElementTimelineController> OnEndDrag;

    bool pressed;
    bool dragging;
    float pressX;
    float pressStart;

    public ElementTimelineController(string rowName, int id, EventType type, float start, float duration, string suffix)
    {
        ID = id;
        Root = new VisualElement();
        Root.AddToClassList("timeline-element");

        label = new Label();
        Root.Add(label);

        removeBtn = new Button { text = "x", tooltip = "Elimina l'evento" };
        removeBtn.RegisterCallback<ClickEvent>(evt =>
        {
            // The click must not reach the element, which would open the settings of a removed event.
            evt.StopPropagation();
            OnRemove?.Invoke(this);
        });
        Root.Add(removeBtn);

        Root.RegisterCallback<ClickEvent>(evt =>
        {
            if (!dragging)
            {
                OnClick?.Invoke(this);
            }
        });
        Root.RegisterCallback<PointerDownEvent>(evt =>
        {
            pressed = true;
            dragging = false;
            pressX = evt.position.x;
            pressStart = StartTime;
        });
        Root.RegisterCallback<PointerMoveEvent>(evt =>
        {
            if (!pressed)
            {
                return;
            }
            // A press becomes a drag only once the pointer moves, so a plain click never drags.
            if (!dragging)
            {
                dragging = true;
                OnBeginDrag?.Invoke(this);
            }
            float start = pressStart + (evt.position.x - pressX) / TimelineController.PixelsPerSecond;
            OnDrag?.Invoke(this, start < 0f ? 0f : start);
        });
        Root.RegisterCallback<PointerUpEvent>(evt =>
        {
            pressed = false;
            if (dragging)
            {
                OnEndDrag?.Invoke(this);
            }
        });
        Root.RegisterCallback<ClickEvent>(evt => dragging = false, TrickleDown.NoTrickleDown);

        Rename(rowName);
        Set(type, start, duration, suffix);
    }

    /// <summary>
    /// The element is named after its row and its id ("Object-Cube-0"), its remove button after it.
    /// </summary>
    public void Rename(string rowName)
    {
        Root.name = $"{rowName}-{ID}";
        label.name = Root.name + "-label";
        removeBtn.name = Root.name + "-remove";
    }

    /// <summary>
    /// Type, place and length of the block; the suffix (the performer type) follows the type in its
    /// text.
    /// </summary>
    public void Set(EventType type, float start, float duration, string suffix)
    {
        Type = type;
        this.suffix = suffix;
        SetShape(start, duration);
    }

    public void SetShape(float start, float duration)
    {
        StartTime = start;
        Duration = duration;
        Root.style.left = start * TimelineController.PixelsPerSecond;
        Root.style.width = duration * TimelineController.PixelsPerSecond;
        string name = Type == EventType.Undefined ? "?" : Type.ToString();
        label.text = string.IsNullOrEmpty(suffix) ? name : $"{name} {suffix}";
        if (string.IsNullOrEmpty(Root.tooltip) || Root.tooltip.StartsWith("Start "))
        {
            Root.tooltip = $"Start {start:F2} s, Duration {duration:F2} s";
        }
    }

    public void SetColor(Color color)
    {
        Root.style.backgroundColor = color;
    }

    public void SetTooltip(string text)
    {
        Root.tooltip = text;
    }

    /// <summary>
    /// True when the block from start for duration would cover part of this one. Blocks that only
    /// touch, and markers without length, overlap nothing.
    /// </summary>
    public bool Overlaps(float start, float duration)
    {
        return start < EndTime && StartTime < start + duration;
    }
}
