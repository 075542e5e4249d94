/*
 * Keeps a TextField showing a number limited to [min, max] and formatted with outputFormat, and
 * stores the last parsed number for Value.
 */
using System;
using UnityEngine.UIElements;
public class NumericFieldController
{
    private readonly TextField field;
    private readonly string outputFormat;
    private readonly float min;
    private readonly float max;

    public float Value => value;

    private float value;

    public NumericFieldController(TextField field, string outputFormat = "#0.00", float min = float.MinValue, float max = float.MaxValue)
    {
        this.field = field;
        this.outputFormat = outputFormat;
        this.min = min;
        this.max = max;
        this.field.RegisterValueChangedCallback(OnFieldValueChanged);
    }
    private void OnFieldValueChanged(ChangeEvent<string> evt)
    {
        // Writing field.value below raises this event again; the reformatted text formats to
        // itself, so the second pass writes the same string and the cycle stops. For example, with
        // max 10, typing "12" becomes "10.00".
        if (string.IsNullOrEmpty(evt.newValue) ||
            evt.previousValue == evt.newValue)
        {
            return;
        }

        TextField field = evt.currentTarget as TextField;
        // A lone sign is kept only when the field was empty and min is negative, so a negative
        // number can be started; any other unparseable text reverts to previousValue.
        string outputText =
            evt.newValue switch
            {
                "-" or "+" => evt.previousValue == ""
                    ? min >=0 ? evt.previousValue : evt.newValue
                    : evt.previousValue,
                _ => float.TryParse(evt.newValue, out value)
                ? Math.Clamp(value, min, max).ToString(outputFormat)
                : evt.previousValue
            };

        field.value = outputText;
    }
    /// <summary>
    /// Clamps and stores the value, then shows it without raising the change callback.
    /// </summary>
    public void SetFieldValue(float fps)
    {
        value = Math.Clamp(fps, min, max);
        field.SetValueWithoutNotify(value.ToString(outputFormat));
    }
}
