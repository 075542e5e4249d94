using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Numeric text field: a typed value is rounded to the accuracy and reported; text that is not a
/// number is put back to the last value.
/// </summary>
public class FieldController
{
    private readonly TextField field;
    private readonly int accuracy;

    public event Action<float> OnFieldChanged;

    public FieldController(TextField field, int accuracy)
    {
        this.field = field;
        this.accuracy = accuracy;
        this.field.RegisterValueChangedCallback(OnValueChanged);
    }

    private void OnValueChanged(ChangeEvent<string> evt)
    {
        if (!float.TryParse(evt.newValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out float value))
        {
            field.SetValueWithoutNotify(evt.previousValue);
            return;
        }

        // With accuracy 3, 1.23456 becomes 1.235 and is shown as "1.235".
        value = (float)Math.Round(value, accuracy);
        field.SetValueWithoutNotify(value.ToString($"N{accuracy}"));
        OnFieldChanged?.Invoke(value);
    }

    /// <summary>
    /// Shows the text without raising <see cref="OnFieldChanged"/>.
    /// </summary>
    public void SetValue(string text)
    {
        field.SetValueWithoutNotify(text);
    }
}
