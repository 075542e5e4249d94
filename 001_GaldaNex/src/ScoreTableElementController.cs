/*
 * Builds one score table row in code: a container in row direction holding a text field and a
 * label. The field shows a number formatted with Accuracy decimals, and every edit is turned back
 * into a float, shown again in that format and passed to OnChangingScoreTableField.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ScoreTableElementController
{
    public VisualElement VisualElement => ScoreTableElementContainer;

    private string ScoreTableElementString;

    [Range(0, 6)]
    public int Accuracy = 2;

    private VisualElement ScoreTableElementContainer = new VisualElement();
    private TextField ScoreTableElementField = new TextField();
    private Label ScoreTableElementLabel = new Label();

    public event Action<float> OnChangingScoreTableField;

    public ScoreTableElementController(string label, float value)
    {
        ScoreTableElementContainer.style.flexDirection = FlexDirection.Row;

        ScoreTableElementContainer.AddToClassList("ScoreTableElementContainer");
        ScoreTableElementField.AddToClassList("ScoreTableElementField");
        ScoreTableElementField.name = "score-table-field";
        ScoreTableElementLabel.AddToClassList("ScoreTableElementLabel");

        ScoreTableElementContainer.Add(ScoreTableElementField);
        ScoreTableElementContainer.Add(ScoreTableElementLabel);

        ScoreTableElementLabel.text = label;

        // "N2" adds group separators and rounds, so in an en-US culture 1234.5 is shown as
        // "1,234.50".
        ScoreTableElementField.SetValueWithoutNotify(value.ToString(string.Format("N{0}", Accuracy)));

        ScoreTableElementField.RegisterValueChangedCallback((evt) =>
        {
            TextToFloat(evt.newValue);
        });
    }

    /// <summary>
    /// The value comes from UIManager.TextToFloat with the current Accuracy. The field is rewritten
    /// without notify so that reformatting does not fire this callback again, and then subscribers
    /// get the parsed value.
    /// </summary>
    private void TextToFloat(string text)
    {
        float value = UIManager.TextToFloat(text, Accuracy);

        ScoreTableElementField.SetValueWithoutNotify(value.ToString(string.Format("N{0}", Accuracy)));

        OnChangingScoreTableField?.Invoke(value);
    }
}
