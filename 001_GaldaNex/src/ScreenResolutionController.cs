/*
 * Builds and applies a choice of window sizes. Initialize joins a fixed list with the sizes the
 * screen reports and selects the current size. The Apply button parses the selected "WxH" text,
 * sets the screen mode and calls SetScreenResolution, which RecordingManager can also call
 * directly. Text and TryParse write and read the same "WxH" form.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Settings/Resolution window: the size of the program's window (or screen mode) chosen from a list
/// and applied. RecordingManager sets the size of a recording through SetScreenResolution too.
/// </summary>
public class ScreenResolutionController : UIBaseController<bool>
{
    [SerializeField] protected UIDocument document;
    public override string Name => "ScreenResolutionWindow";
    public override UIDocument Document => document;

    [SerializeField]
    protected WindowController windowController;
    public override WindowController WindowController { get { return windowController; } }

    // Risoluzioni proposte oltre a quelle dello schermo
    static readonly Vector2Int[] CommonResolutions =
    {
        new Vector2Int(1280, 720), new Vector2Int(1366, 768), new Vector2Int(1600, 900),
        new Vector2Int(1920, 1080), new Vector2Int(2560, 1440), new Vector2Int(3840, 2160)
    };

    DropdownField ResolutionDrop;
    Toggle FullScreenToggle;
    Label CurrentResolution;

    protected void Start()
    {
        ResolutionDrop = document.rootVisualElement.Q<DropdownField>("resolution_drop");
        FullScreenToggle = document.rootVisualElement.Q<Toggle>("fullscreen_toggle");
        CurrentResolution = document.rootVisualElement.Q<Label>("current-resolution_label");

        document.rootVisualElement.Q<Button>("apply_btn").RegisterCallback<ClickEvent>(evt =>
        {
            if (!TryParse(ResolutionDrop.value, out Vector2Int size))
            {
                Engine.Message("Risoluzione non valida: " + ResolutionDrop.value);
                return;
            }
            // The mode is set first because SetScreenResolution passes Screen.fullScreenMode on.
            Screen.fullScreenMode = FullScreenToggle.value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
            SetScreenResolution(size);
        });

        base.Start();
    }

    public override void Initialize(bool data = false)
    {
        // Distinct removes sizes that appear in both lists, and it also merges the entries that
        // Screen.resolutions reports at several refresh rates. Sizes are sorted by width, then
        // height, so 1280x720 comes before 1366x768.
        List<string> choices = CommonResolutions
            .Concat(Screen.resolutions.Select(r => new Vector2Int(r.width, r.height)))
            .Distinct()
            .OrderBy(r => r.x).ThenBy(r => r.y)
            .Select(Text)
            .ToList();
        ResolutionDrop.choices = choices;
        string current = Text(new Vector2Int(Screen.width, Screen.height));
        // When the current size is not in the list, such as a dragged 1000x700 window, the last
        // and widest entry is selected.
        ResolutionDrop.SetValueWithoutNotify(choices.Contains(current) ? current : choices.Last());
        FullScreenToggle.SetValueWithoutNotify(Screen.fullScreenMode != FullScreenMode.Windowed);
        ShowCurrent();
    }

    /// <summary>
    /// Gives the program's window that size, in the current screen mode.
    /// </summary>
    public void SetScreenResolution(Vector2Int size)
    {
        // A zero or negative width or height is ignored.
        if (size.x <= 0 || size.y <= 0)
            return;
        Screen.SetResolution(size.x, size.y, Screen.fullScreenMode);
        ShowCurrent();
    }

    void ShowCurrent()
    {
        if (CurrentResolution != null)
            CurrentResolution.text = "Risoluzione attuale " + Text(new Vector2Int(Screen.width, Screen.height));
    }

    static string Text(Vector2Int size) => size.x + "x" + size.y;

    static bool TryParse(string text, out Vector2Int size)
    {
        size = Vector2Int.zero;
        // "1920x1080" splits into two numbers. Text without exactly one "x", or with a part that
        // is not a number, fails and leaves size at zero.
        string[] parts = (text ?? "").Split('x');
        if (parts.Length != 2 || !int.TryParse(parts[0], out int w) || !int.TryParse(parts[1], out int h))
            return false;
        size = new Vector2Int(w, h);
        return true;
    }
}
