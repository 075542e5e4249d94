/*
 * Turns a UI container holding a text field and a button into a file picker. The base class takes
 * the container's first TextField, that field's first Label and the container's first Button,
 * makes the field's text wrap, and enlarges and bolds the text while the pointer is over it. The
 * derived class opens a native open-file dialog from the button, filtered by extension and
 * starting in the folder last chosen. It shows the picked path through Initialize and then raises
 * OnOpenFile.
 */
using SFB;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;

public class BaseFileBrowser_UI
{
    public TextField TextField { get; protected set; }
    public Button Button { get; protected set; }
    public VisualElement Container { get; protected set; }
    /// <summary>
    /// Set by Initialize from the chosen file and passed to the dialog as its starting folder.
    /// </summary>
    public string Directory { get; protected set; } = "";
    public string Text => TextField.text;

    private TextElement TextElement;
    private FontStyle TextFontStyle;
    private Label Label;

    public BaseFileBrowser_UI(VisualElement container)
    {
        Container = container;
        TextField = Container.Query<TextField>().First();
        Label = TextField.Query<Label>().First();
        Button = Container.Query<Button>().First();
        GetTextElement();
        TextField.style.flexShrink = 1;

        // The style saved here is restored on mouse out, and the font size goes up and then down
        // by one, so the two events must pair (12 becomes 13, then 12 again).
        TextElement.RegisterCallback<MouseOverEvent>((evt) => {
            TextFontStyle = TextElement.resolvedStyle.unityFontStyleAndWeight;
            TextElement.style.fontSize = TextElement.resolvedStyle.fontSize + 1;
            TextElement.style.unityFontStyleAndWeight = FontStyle.Bold;
        });

        TextElement.RegisterCallback<MouseOutEvent>((evt) => {
            TextElement.style.fontSize = TextElement.resolvedStyle.fontSize - 1;
            TextElement.style.unityFontStyleAndWeight = TextFontStyle;
        });
    }

    private void GetTextElement()
    {
        // Last() takes the last TextElement found under the field; normal white space and auto
        // height let a long path wrap onto more lines.
        TextElement = TextField.Query<TextElement>().Last();
        TextElement.style.unityTextAlign = TextAnchor.UpperLeft;
        TextElement.style.whiteSpace = WhiteSpace.Normal;
        TextElement.style.height = Length.Auto();
        TextElement.style.width = 1;
    }

    public void Initialize(string file)
    {
        // If GetDirectoryName throws, the error is swallowed, Directory keeps its previous value
        // and the text is still updated.
        try
        {
            Directory = Path.GetDirectoryName(file);
        }
        catch { }
        // On a platform whose separator is a backslash, C:\a\b.txt is shown as C:/a/b.txt; no
        // change callback fires.
        TextField.SetValueWithoutNotify(file.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
    }

    public void Enable(bool mode)
    {
        TextField.SetEnabled(mode);
        Button.SetEnabled(mode);
    }
}
public class FileBrowser_UI : BaseFileBrowser_UI
{
    public Action<string> OnOpenFile;

    public FileBrowser_UI(VisualElement container, string title, string filterName, string extension) : base(container)
    {
        // Each constructor differs only in whether the filter holds one extension or several.
        RegisterCallback(title, new ExtensionFilter(filterName, extension));
    }

    public FileBrowser_UI(VisualElement container, string title, string filterName, string[] extensions) : base(container)
    {
        RegisterCallback(title, new ExtensionFilter(filterName, extensions));
    }

    private void RegisterCallback(string title, ExtensionFilter filter)
    {
        Button.RegisterCallback<ClickEvent>((evt) =>
        {
            //Open the file panel
            string[] path = StandaloneFileBrowser.OpenFilePanel(title, Directory, new[] { filter }, false);

            //if the panel was cancelled, do nothing
            if (path.Length == 0)
                return;

            // Multiselect is false, so only the first path matters.
            Initialize(path[0]);

            OnOpenFile?.Invoke(path[0]);
        });
    }
} 
