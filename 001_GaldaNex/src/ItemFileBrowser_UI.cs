using RenderHeads.Media.AVProLiveCamera;
using SFB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.UIElements;

/// <summary>
/// Form of the "ItemFileBrowser" template that describes a new item: its type, the file or folder
/// (path field and browse button, which come first so the base class binds them), the capture
/// device for VIDEO, the source for NDI, its id and description, and the action button, which is
/// the last child. The id follows the chosen file, device or source and can be changed.
/// </summary>
public class ItemFileBrowser_UI : BaseFileBrowser_UI
{
    /// <summary>
    /// The types an item can be added as; NONE and URL cannot be loaded.
    /// </summary>
    static readonly List<string> ItemTypes = new List<string>
    {
        GaldaNex.ItemType.DATABASE.ToString(),
        GaldaNex.ItemType.IMAGE.ToString(),
        GaldaNex.ItemType.MOVIE.ToString(),
        GaldaNex.ItemType.BOOK.ToString(),
        GaldaNex.ItemType.VIDEO.ToString(),
        GaldaNex.ItemType.NDI.ToString()
    };

    private readonly DropdownField TypeDrop;
    private readonly TextField IdField;
    private readonly TextField DescriptionField;

    public DropdownField VideoInputDrop { get; private set; }
    public DropdownField NdiSourceDrop { get; private set; }
    public Button ActionButton { get; private set; }

    /// <summary>
    /// Device index of each entry of VideoInputDrop; excluded cameras are not listed.
    /// </summary>
    private readonly List<int> videoDeviceIndex = new List<int>();

    public event Action OnActionButton;

    public ItemFileBrowser_UI(TemplateContainer container) : base(container)
    {
        TypeDrop = Container.Q<DropdownField>("item-type_drop");
        IdField = Container.Q<TextField>("item-id_field");
        DescriptionField = Container.Q<TextField>("item-description_field");
        VideoInputDrop = Container.Q<DropdownField>("video-input_drop");
        NdiSourceDrop = Container.Q<DropdownField>("ndi-source_drop");
        ActionButton = Container.Q<Button>("item-action_btn");

        TypeDrop.choices = new List<string>(ItemTypes);
        TypeDrop.RegisterValueChangedCallback(evt => ShowTypeFields());

        Button.RegisterCallback<ClickEvent>(evt => Browse());

        VideoInputDrop.RegisterValueChangedCallback(evt => IdField.value = evt.newValue);
        NdiSourceDrop.RegisterValueChangedCallback(evt => IdField.value = evt.newValue);

        ActionButton.RegisterCallback<ClickEvent>(evt => OnActionButton?.Invoke());

        Reset();
    }

    private GaldaNex.ItemType SelectedType
    {
        get
        {
            return Enum.TryParse(TypeDrop.value, out GaldaNex.ItemType type) ? type : GaldaNex.ItemType.NONE;
        }
    }

    /// <summary>
    /// Files and folders are browsed for the types loaded from disk; devices and sources are
    /// chosen from their lists.
    /// </summary>
    private void ShowTypeFields()
    {
        GaldaNex.ItemType type = SelectedType;
        bool fromDevice = type == GaldaNex.ItemType.VIDEO || type == GaldaNex.ItemType.NDI;

        TextField.style.display = fromDevice ? DisplayStyle.None : DisplayStyle.Flex;
        Button.style.display = fromDevice ? DisplayStyle.None : DisplayStyle.Flex;
        VideoInputDrop.style.display = type == GaldaNex.ItemType.VIDEO ? DisplayStyle.Flex : DisplayStyle.None;
        NdiSourceDrop.style.display = type == GaldaNex.ItemType.NDI ? DisplayStyle.Flex : DisplayStyle.None;
        // The id of a device or a source is its name, the one shown first included.
        IdField.isReadOnly = fromDevice;
        if (fromDevice)
        {
            IdField.value = (type == GaldaNex.ItemType.VIDEO ? VideoInputDrop.value : NdiSourceDrop.value) ?? "";
        }
    }

    private void Browse()
    {
        GaldaNex.ItemType type = SelectedType;
        string[] paths;
        switch (type)
        {
            case GaldaNex.ItemType.DATABASE:
                // An object is a folder holding <name>.xml and its resources.
                paths = StandaloneFileBrowser.OpenFolderPanel("Select an object folder", Directory, false);
                break;
            case GaldaNex.ItemType.IMAGE:
                paths = StandaloneFileBrowser.OpenFilePanel("Select an image", Directory, new[] { new ExtensionFilter("Image", Constants.ImageExt) }, false);
                break;
            case GaldaNex.ItemType.MOVIE:
                paths = StandaloneFileBrowser.OpenFilePanel("Select a movie", Directory, new[] { new ExtensionFilter("Movie", Constants.VideoExt) }, false);
                break;
            case GaldaNex.ItemType.BOOK:
                paths = StandaloneFileBrowser.OpenFilePanel("Select a book", Directory, new[] { new ExtensionFilter("Book", "xml") }, false);
                break;
            default:
                return;
        }

        if (paths == null || paths.Length == 0 || string.IsNullOrEmpty(paths[0]))
        {
            return;
        }

        Initialize(paths[0]);
        // "d:/movies/intro.mp4" gives the id "intro", the folder "d:/objects/Chair" gives "Chair".
        IdField.value = type == GaldaNex.ItemType.DATABASE
            ? Path.GetFileName(paths[0].TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
            : Path.GetFileNameWithoutExtension(paths[0]);
    }

    /// <summary>
    /// Back to an empty DATABASE item.
    /// </summary>
    public void Reset()
    {
        TypeDrop.SetValueWithoutNotify(GaldaNex.ItemType.DATABASE.ToString());
        TextField.SetValueWithoutNotify("");
        IdField.SetValueWithoutNotify("");
        DescriptionField.SetValueWithoutNotify("");
        ShowTypeFields();
    }

    /// <summary>
    /// The item described by the form. For VIDEO the path is the capture device index, for NDI the
    /// source name.
    /// </summary>
    public GaldaNex.Item GetItem()
    {
        GaldaNex.Item item = new GaldaNex.Item();
        item.type = SelectedType;
        item.id = IdField.value.Trim();
        item.description = DescriptionField.value;
        switch (item.type)
        {
            case GaldaNex.ItemType.VIDEO:
                item.path = VideoInputDrop.index >= 0 && VideoInputDrop.index < videoDeviceIndex.Count
                    ? videoDeviceIndex[VideoInputDrop.index].ToString()
                    : "";
                break;
            case GaldaNex.ItemType.NDI:
                item.path = NdiSourceDrop.value ?? "";
                break;
            default:
                item.path = TextField.value;
                break;
        }
        return item;
    }

    /// <summary>
    /// Tells the user what is missing: an id, and a path, device or source.
    /// </summary>
    public bool AreFieldsFilled(GaldaNex.Item item)
    {
        if (string.IsNullOrEmpty(item.path))
        {
            switch (item.type)
            {
                case GaldaNex.ItemType.VIDEO:
                    Engine.Message("Selezionare un dispositivo video");
                    break;
                case GaldaNex.ItemType.NDI:
                    Engine.Message("Selezionare una sorgente NDI");
                    break;
                default:
                    Engine.Message("Selezionare un file");
                    break;
            }
            return false;
        }

        if (string.IsNullOrEmpty(item.id))
        {
            Engine.Message("Inserire un id per l'item");
            return false;
        }

        return true;
    }

    private List<string> VideoDevices()
    {
        videoDeviceIndex.Clear();
        List<string> names = new List<string>();
        if (AVProLiveCameraManager.Instance == null)
        {
            return names;
        }

        for (int i = 0; i < AVProLiveCameraManager.Instance.NumDevices; i++)
        {
            string name = AVProLiveCameraManager.Instance.GetDevice(i).Name;
            if (!IVE_Main.ExcludeLiveCamera.Contains(name))
            {
                names.Add(name);
                videoDeviceIndex.Add(i);
            }
        }
        return names;
    }

    private static List<string> NdiSources()
    {
        return Klak.Ndi.NdiFinder.sourceNames.ToList();
    }

    private static void SetChoices(DropdownField drop, List<string> choices)
    {
        drop.choices = choices;
        if (!choices.Contains(drop.value))
        {
            drop.SetValueWithoutNotify(choices.Count > 0 ? choices[0] : null);
        }
    }

    /// <summary>
    /// Device index of the entry at this position of VideoInputDrop (or of a list copied from it).
    /// </summary>
    public int VideoDeviceIndex(int index) => index >= 0 && index < videoDeviceIndex.Count ? videoDeviceIndex[index] : index;

    public void InitVideoList()
    {
        SetChoices(VideoInputDrop, VideoDevices());
    }

    public void InitNdiList()
    {
        SetChoices(NdiSourceDrop, NdiSources());
    }

    /// <summary>
    /// Refreshes the list; true when the devices changed.
    /// </summary>
    public bool UpdateVideoList()
    {
        List<string> devices = VideoDevices();
        if (devices.SequenceEqual(VideoInputDrop.choices))
        {
            return false;
        }

        SetChoices(VideoInputDrop, devices);
        return true;
    }

    /// <summary>
    /// Refreshes the list; true when the sources changed.
    /// </summary>
    public bool UpdateNdiList()
    {
        List<string> sources = NdiSources();
        if (sources.SequenceEqual(NdiSourceDrop.choices))
        {
            return false;
        }

        SetChoices(NdiSourceDrop, sources);
        return true;
    }
}
