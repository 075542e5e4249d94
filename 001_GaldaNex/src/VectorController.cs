using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;
using static Constants;

/// <summary>
/// Editor of a Vector2 or Vector3 made of one text field per axis. Each axis label drags its value
/// with the left button and runs an infinite slide with the right one (VectorSlide_UIComponent).
/// The container holds, per axis, a Label "x_label" and a TextField "x_field" (y, z likewise); with
/// useDefaultContainer they are taken from the "Vector2" or "Vector3" template of UIManager.
/// </summary>
public class VectorController
{
    public enum VectorType
    {
        Vector2,
        Vector3
    }

    private readonly VectorType type;
    private readonly Dictionary<VectorElement, TextField> fields = new Dictionary<VectorElement, TextField>();
    private readonly Dictionary<VectorElement, VectorSlide_UIComponent> slides = new Dictionary<VectorElement, VectorSlide_UIComponent>();
    private readonly Button coordinateButton;

    /// <summary>
    /// Values wrap around between min and max instead of stopping there (rotations: 0 to 360).
    /// </summary>
    private readonly bool bypass;
    private Vector3 min = new Vector3(float.MinValue, float.MinValue, float.MinValue);
    private Vector3 max = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    private int accuracy = 3;

    /// <summary>
    /// Decimals shown in the fields.
    /// </summary>
    public int Accuracy
    {
        get { return accuracy; }
        set
        {
            accuracy = value;
            foreach (var slide in slides.Values)
            {
                slide.Accuracy = value;
            }
        }
    }

    /// <summary>
    /// True while an axis is sliding with the right button.
    /// </summary>
    public bool InfiniteSlider
    {
        get
        {
            foreach (var slide in slides.Values)
            {
                if (slide.infiniteStarted)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// True when the values are world coordinates, false when they are relative to the camera.
    /// The coordinate button switches it.
    /// </summary>
    public bool GlobalCoordinate { get; private set; } = true;

    public event Action<Vector3> OnVectorChanged;
    public event Action<bool> OnCoordinateButtonClicked;
    public event Action<Vector3> OnBeginSlider;
    public event Action<Vector3> OnEndSlider;

    /// <param name="useCoordinateButton">Adds a button that switches between global and camera coordinates</param>
    /// <param name="useReset">Adds a button that puts every axis back to 1 (scales)</param>
    /// <param name="clampMinAndMaxToByPass">Values wrap around between min and max, 0 and 360 by default (rotations)</param>
    /// <param name="useDefaultContainer">Fills the container from the Vector2/Vector3 template instead of using its own fields</param>
    public VectorController(VectorType type, VisualElement container, bool useCoordinateButton = false, bool useReset = false, bool clampMinAndMaxToByPass = false, bool useDefaultContainer = true)
    {
        this.type = type;
        bypass = clampMinAndMaxToByPass;
        if (bypass)
        {
            min = Vector3.zero;
            max = new Vector3(360, 360, 360);
        }

        if (useDefaultContainer)
        {
            VisualElement template = UIManager.GetTemplate(type.ToString());
            if (template != null)
            {
                container.Add(template);
            }
        }

        foreach (VectorElement element in Axes())
        {
            TextField field = container.Q<TextField>(element + "_field");
            Label label = container.Q<Label>(element + "_label");
            fields[element] = field;

            var slide = new VectorSlide_UIComponent(label, field, element) { Accuracy = accuracy };
            // The slides clamp only when the values do not wrap; wrapping is done on each change.
            if (!bypass)
            {
                slide.SetMin(Axis(min, element));
                slide.SetMax(Axis(max, element));
            }
            slide.OnBeginSlider += _ => OnBeginSlider?.Invoke(GetValue());
            slide.OnValueChanged += OnAxisChanged;
            slide.OnEndSlider += _ => OnEndSlider?.Invoke(GetValue());
            slides[element] = slide;

            field.RegisterValueChangedCallback(evt =>
            {
                if (!float.TryParse(evt.newValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out float value))
                {
                    field.SetValueWithoutNotify(evt.previousValue);
                    return;
                }
                SetAxis(element, value);
                OnVectorChanged?.Invoke(GetValue());
            });

            SetAxis(element, 0);
        }

        if (useCoordinateButton)
        {
            coordinateButton = new Button { name = "vector-coordinate_btn" };
            coordinateButton.RegisterCallback<ClickEvent>(evt =>
            {
                GlobalCoordinate = !GlobalCoordinate;
                UpdateCoordinateButton();
                OnCoordinateButtonClicked?.Invoke(GlobalCoordinate);
            });
            UpdateCoordinateButton();
            container.Add(coordinateButton);
        }

        if (useReset)
        {
            Button resetButton = new Button { name = "vector-reset_btn", text = "Reset" };
            resetButton.RegisterCallback<ClickEvent>(evt =>
            {
                SetValue(Vector3.one);
                OnVectorChanged?.Invoke(GetValue());
            });
            container.Add(resetButton);
        }
    }

    private IEnumerable<VectorElement> Axes()
    {
        yield return VectorElement.x;
        yield return VectorElement.y;
        if (type == VectorType.Vector3)
        {
            yield return VectorElement.z;
        }
    }

    private static float Axis(Vector3 vector, VectorElement element)
    {
        switch (element)
        {
            case VectorElement.x:
                return vector.x;
            case VectorElement.y:
                return vector.y;
            default:
                return vector.z;
        }
    }

    private void OnAxisChanged(VectorElement element)
    {
        if (bypass)
        {
            SetAxis(element, ReadAxis(element));
        }
        OnVectorChanged?.Invoke(GetValue());
    }

    private void UpdateCoordinateButton()
    {
        coordinateButton.text = GlobalCoordinate ? "Global" : "Camera";
    }

    private float ReadAxis(VectorElement element)
    {
        return float.TryParse(fields[element].value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out float value) ? value : 0f;
    }

    /// <summary>
    /// Shows the axis value clamped, or wrapped, to its range with Accuracy decimals.
    /// </summary>
    private void SetAxis(VectorElement element, float value)
    {
        float low = Axis(min, element);
        float high = Axis(max, element);
        if (bypass)
        {
            // With 0..360, 370 becomes 10 and -90 becomes 270.
            value = low + Mathf.Repeat(value - low, high - low);
        }
        else
        {
            value = Math.Clamp(value, low, high);
        }
        fields[element].SetValueWithoutNotify(value.ToString($"n{accuracy}"));
    }

    /// <summary>
    /// Shows the value without raising <see cref="OnVectorChanged"/>; a Vector2 editor ignores z.
    /// </summary>
    public void SetValue(Vector3 value)
    {
        foreach (VectorElement element in Axes())
        {
            SetAxis(element, Axis(value, element));
        }
    }

    public Vector3 GetValue()
    {
        float z = type == VectorType.Vector3 ? ReadAxis(VectorElement.z) : 0f;
        return new Vector3(ReadAxis(VectorElement.x), ReadAxis(VectorElement.y), z);
    }

    public void SetMin(float x, float y, float z)
    {
        min = new Vector3(x, y, z);
        UpdateRange();
    }

    public void SetMax(float x, float y, float z)
    {
        max = new Vector3(x, y, z);
        UpdateRange();
    }

    private void UpdateRange()
    {
        foreach (VectorElement element in Axes())
        {
            if (!bypass)
            {
                slides[element].SetMin(Axis(min, element));
                slides[element].SetMax(Axis(max, element));
            }
            SetAxis(element, ReadAxis(element));
        }
    }

    /// <summary>
    /// Back to global coordinates, without raising <see cref="OnCoordinateButtonClicked"/>.
    /// </summary>
    public void ResetGlobalCoordinate()
    {
        GlobalCoordinate = true;
        if (coordinateButton != null)
        {
            UpdateCoordinateButton();
        }
    }
}
