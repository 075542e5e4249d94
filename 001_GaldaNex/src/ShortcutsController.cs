/*
 * Start finds the shortcuts ScrollView, and Initialize needs it, so Start must run first. Each
 * call to Initialize empties the list and adds one row per pair from Shortcuts, with a key label
 * and an action label. Key reads a single KeyCode setting with a fallback. Keys joins every key
 * the settings give for an id. Until Engine.HasStarted, the fallback name or the bare id is shown
 * instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Settings/Shortcuts window: the keys of the program and what they do. The keys that the settings
/// file can change are read from it; the others are fixed in the code.
/// </summary>
public class ShortcutsController : UIBaseController<bool>
{
    [SerializeField] protected UIDocument document;
    public override string Name => "ShortcutsWindow";
    public override UIDocument Document => document;

    [SerializeField]
    protected WindowController windowController;
    public override WindowController WindowController { get { return windowController; } }

    ScrollView ShortcutsList;

    protected void Start()
    {
        // The lookup happens before base.Start.
        ShortcutsList = document.rootVisualElement.Q<ScrollView>("shortcuts-list");
        base.Start();
    }

    /// <summary>
    /// The data argument is not used. Clearing first means repeated calls do not add duplicate
    /// rows.
    /// </summary>
    public override void Initialize(bool data = false)
    {
        ShortcutsList.Clear();
        foreach ((string keys, string action) in Shortcuts())
        {
            VisualElement row = new VisualElement { name = "shortcut-row" };
            // A row direction puts the key to the left of its action.
            row.style.flexDirection = FlexDirection.Row;
            row.Add(new Label(keys) { name = "shortcut-key" });
            row.Add(new Label(action) { name = "shortcut-action" });
            ShortcutsList.Add(row);
        }
    }

    /// <summary>
    /// Each pair is (keys text, action text). The list is built anew on every call, so changed
    /// settings appear at the next Initialize.
    /// </summary>
    static List<(string, string)> Shortcuts()
    {
        return new List<(string, string)>
        {
            (Key("MouseInteraction", KeyCode.Tab) + " (tenere premuto)", "Interazione con il mouse sugli oggetti"),
            (Key("CarouselNext", KeyCode.LeftArrow), "Carousel: elemento successivo"),
            (Key("CarouselPrevious", KeyCode.RightArrow), "Carousel: elemento precedente"),
            (Key("EnableTransformGizmos", KeyCode.T), "Mostra/nasconde i gizmo dell'oggetto selezionato"),
            (Key("IncreaseTransformGizmos", KeyCode.PageUp) + " / " + Key("DecreaseTransformGizmos", KeyCode.PageDown), "Ingrandisce/riduce i gizmo"),
            (Key("IncreaseCameraSpline", KeyCode.KeypadPlus) + " / " + Key("DecreaseCameraSpline", KeyCode.KeypadMinus), "Risoluzione della camera della spline"),
            (Keys("S"), "Scena successiva"),
            (Keys("V"), "Vista successiva"),
            (Keys("C"), "Configurazione successiva del carousel"),
            (Keys("M"), "Mostra/nasconde menu e toolbar"),
            (Keys("F"), "Frame rate live"),
            ("LeftCtrl + R", "Avvia/ferma la registrazione"),
            ("RightCtrl + Return", "Timeline a tutto schermo"),
        };
    }

    // The keys that the setting Keyboard maps to the message Keyboard(id), which IVE_Main.Interazione
    // handles; id itself before the settings are read.
    static string Keys(string id)
    {
        if (!Engine.HasStarted)
            return id;
        // With two keys, say A and B, the text reads "A / B".
        return string.Join(" / ", Engine.setting.getSettingEvents("Keyboard", "Keyboard", id));
    }

    static string Key(string id, KeyCode fallback)
    {
        // The key starts as the fallback. After the engine starts, getKeyCodeVal receives it by
        // ref and may overwrite it.
        KeyCode key = fallback;
        if (Engine.HasStarted)
            Engine.setting.getKeyCodeVal(id, ref key);
        // The enum name is shown, so KeyCode.PageUp becomes "PageUp".
        return key.ToString();
    }
}
