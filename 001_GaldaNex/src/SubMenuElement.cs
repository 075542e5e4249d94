using UnityEngine.Events;

/// <summary>
/// One row of a submenu, taken from a <see cref="Constants.SubElement"/>: Voice is the row id and
/// its text, Path the id path that the click reports.
/// </summary>
public class SubMenuElement
{
    public string Voice { get; }
    public string Path { get; }
    public bool IsDisabled { get; }
    public UnityEvent<Constants.SubElement> EventOnClick { get; }
    public bool IsCheckable { get; }
    public bool HasSubMenu { get; }
    public bool IsChecked { get; }

    public SubMenuElement(string voice, string path, bool isDisabled, UnityEvent<Constants.SubElement> eventOnClick, bool isCheckable, bool hasSubMenu, bool isChecked)
    {
        Voice = voice;
        Path = path;
        IsDisabled = isDisabled;
        EventOnClick = eventOnClick;
        IsCheckable = isCheckable;
        HasSubMenu = hasSubMenu;
        IsChecked = isChecked;
    }
}
