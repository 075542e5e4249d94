using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UIElements;

public class VoiceCommandController : UIBaseController<bool>
{
    [SerializeField]
    protected UIDocument document;
    [SerializeField]
    protected WindowController windowController;


    private VisualElement Container;


    private Label microphone;
    private Label file;

    private GaldaNex.Scene currentScene;

    public override string Name => "VoiceCommandWindow";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;


    /// <summary>
    /// Start is a coroutine that waits until IVE_Main reports it is initialized, and only then
    /// looks up the labels and the command container and runs base.Start. Initialize dereferences
    /// those labels, so it must not run before this finishes.
    /// </summary>
    protected IEnumerator Start()
    {
        yield return new WaitUntil(() => IVE_Main.Initialized);

        microphone = document.rootVisualElement.Q<Label>("microphone-label");
        file = document.rootVisualElement.Q<Label>("file-label");

        Label template = document.rootVisualElement.Q<Label>("template-section");
        Container = document.rootVisualElement.Q<VisualElement>("command-container");

        base.Start();
    }

    /// <summary>
    /// Rebuilds the command list from VoiceRecognition.Phrases. Each phrase becomes a section
    /// header plus one row holding one column per rule: the rule name in yellow bold, then each of
    /// its alternatives in white.
    /// </summary>
    private void UpdateContainer()
    {
        Container.Clear();

        for (int count = 0; count < VoiceRecognition.Phrases.Count; count++)
        {
            VoiceRecognition.Phrase phrase = VoiceRecognition.Phrases[count];

            // Skips a phrase whose last rule has no alternatives, or only one empty alternative.
            // For example, a last slot of ["", ...] with two entries is still shown, but [""]
            // alone is not.
            if (phrase.items[phrase.items.Count - 1].Count != 0 && !(phrase.items[phrase.items.Count - 1].Count == 1 && phrase.items[phrase.items.Count - 1][0].Length == 0))
            {
                Container.Add(GetSection(phrase.rules));

                VisualElement line = new VisualElement()
                {
                    style =
                    {
                        flexDirection = FlexDirection.Row,
                        justifyContent = Justify.SpaceBetween,
                        alignContent = Align.Stretch
                    }
                };

                for (int i = 0; i < phrase.rules.Count; i++)
                {
                    VisualElement column = new VisualElement();
                    Label label = new Label(phrase.rules[i])
                    {
                        style =
                        {
                            color = Color.yellow,
                            unityFontStyleAndWeight = FontStyle.Bold
                        }
                    };
                    column.Add(label);

                    // items is indexed by rule position, so items[i] must exist for every rule.
                    // Empty alternatives show as dashes, and the others are trimmed.
                    for (int j = 0; j < phrase.items[i].Count; j++)
                    {
                        label = new Label(phrase.items[i][j].Length == 0 ? "----" : phrase.items[i][j].Trim())
                        {
                            style =
                            {
                                color = Color.white,
                                marginBottom = 0,
                                paddingBottom = 0
                            }
                        };
                        column.Add(label);
                    }

                    line.Add(column);
                }

                Container.Add(line);
            }
        }
    }

    /// <summary>
    /// Picks a header by which marker rule the phrase contains. The checks are independent, so a
    /// later match overwrites an earlier one, and with no match the header has no text and only its
    /// border shows.
    /// </summary>
    private Label GetSection(List<string> rules)
    {
        Label section = new Label()
        {
            style =
            {
                color = Color.white,
                borderBottomColor = Color.white,
                borderBottomWidth = 1,
                paddingTop = 8
            }
        };

        if (rules.Contains("OggettoScena"))
            section.text = "Sezione Scena-Vista";
        if (rules.Contains("OggettoCarousel"))
            section.text = "Sezione Carousel";
        if (rules.Contains("OggettoStrumento"))
            section.text = "Sezione Strumenti";
        if (rules.Contains("OggettoAnimazione"))
            section.text = "Sezione Animazioni";

        return section;
    }


    /// <summary>
    /// Reports the first microphone Unity lists, or that none is active, and the grammar file path.
    /// It then rebuilds the command list and records the current scene so FixedUpdate can detect a
    /// change.
    /// </summary>
    public override void Initialize(bool data = false)
    {
        if (Microphone.devices.Length > 0)
            microphone.text = "Microfono attivo: " + Microphone.devices[0];
        else
            microphone.text = "Microfono non attivo";

        file.text = "File: " + VoiceRecognition.GrammarPath;

        UpdateContainer();

        currentScene = IVE_Main.manager.GetCurrentScene();
    }

    /// <summary>
    /// While the window is shown, a change of the current scene away from the one recorded in
    /// Initialize hides this window.
    /// </summary>
    void FixedUpdate()
    {
        if (!this.WindowController.CloseWindowController.IsWindowHide && currentScene != IVE_Main.manager.GetCurrentScene())
            UIManager.HideWindow<VoiceCommandController>();
    }
}
