/*
 * Drives a UI Toolkit panel for editing slide and page-turning timeline events. The constructor
 * finds its controls by name and wires their callbacks; Initialize then loads one event into them
 * and shows only the controls that event type uses. Image paths live as text fields in Paths, made
 * of two fixed rows plus rows appended or removed at the end, and callers read values back through
 * GetPaths, GetGoTo and GetPlay. The two timing sliders are kept tied to the total duration, so
 * pages × flip time + (pages − 1) × gap equals it. Picking a target object goes through the
 * selection window, whose callback updates the event's Image and raises OnObjectToApplySelected.
 */
using Cysharp.Threading.Tasks;
using GaldaNex;
using static IVE_Sliding;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using static Engine;
using static IVE_Sliding.Slide;
using Event = GaldaNex.Event;
using EventType = GaldaNex.EventType;
using Image = GaldaNex.Image;

public class SlideController
{
    /// <summary>
    /// Holds the path of the object the image is applied to; ShowHideApplyOn shows the apply-on
    /// options only when this text is non-empty.
    /// </summary>
    public Label SelectedObjectLabel { get; private set; }
    public event Action<Image> OnObjectToApplySelected;
    public ApplyOnController ApplyOnController { get; private set; }

    /// <summary>
    /// Path text fields in display order. It stays empty until Initialize registers the two fixed
    /// rows; AddFileBrowser appends the rest, and GetPaths and PathsNumber read from here.
    /// </summary>
    private readonly List<TextField> Paths = new List<TextField>();
    private readonly VisualElement Container, PathContainer, ApplyToObjectContainer, GoToFrameContainer;
    private readonly ScrollView PathScrollView;
    private readonly Button AddPathButton, RemovePathButton;
    private readonly VisualTreeAsset FileBrowser;
    private readonly DropdownField Direction, GoToFrame;
    public Slider TimeBetweenPages, FlipPageTime;
    public SliderInt GoToFrameIndex;
    private readonly Toggle GoToFrameToggle;
    public readonly DropdownField Layout;
    private readonly Button ChangeObjectBtn;
    private readonly string MainWindow;
    private readonly IveSelectionWindowController selectionWindowController;

    /// <summary>
    /// Set by Initialize and used by the selection callback, so Initialize must run before the
    /// object button is clicked.
    /// </summary>
    private Scene CurrentScene = null;
    private SlideSetEvent CurrentSlideSetEvent = null;
    private TemplateContainer ApplyOnTemplate;
    private TrackType CurrentTrackType;


    public SlideController(TemplateContainer template, VisualTreeAsset fileBrowser, string mainWindow = null)
    {
        FileBrowser = fileBrowser;

        MainWindow = mainWindow;
        selectionWindowController = UIManager.GetWindowController<IveSelectionWindowController>();

        template.style.display = DisplayStyle.Flex;
        Container = template.Q<VisualElement>("Container");

        PathContainer = Container.Q<VisualElement>("Paths-Container");
        PathScrollView = PathContainer.Q<ScrollView>("Path-ScrollView");

        // Wraps the rows already present in the scroll view; their text fields join Paths only in
        // Initialize.
        foreach (VisualElement ve in PathScrollView.Children())
        {
            new FileBrowser_UI(ve, "Choose an image", "Image Files", Constants.ImageExt);
        }

        AddPathButton = PathContainer.Q<Button>("add-path");
        AddPathButton.RegisterCallback<ClickEvent>((e) => { AddFileBrowser(); });

        RemovePathButton = PathContainer.Q<Button>("remove-path");
        RemovePathButton.RegisterCallback<ClickEvent>((e) =>
        {
            // The first two rows are fixed and never removed. The last row's field is also dropped
            // from Paths so GetPaths stops returning it.
            if (PathScrollView.childCount > 2)
            {
                TextField last_path = PathScrollView.Children().Last().Query<TextField>().First();
                Paths.Remove(last_path);
                PathScrollView.RemoveAt(PathScrollView.childCount - 1);
            }
        });

        Layout = Container.Q<DropdownField>("layout");
        Direction = Container.Q<DropdownField>("direction");
        FlipPageTime = Container.Q<Slider>("flipPageTime");
        // Each slider says which one changed, so UpdateTimes keeps the edited value and recomputes
        // the other.
        FlipPageTime.RegisterValueChangedCallback((evt) => { UpdateTimes(true); });
        TimeBetweenPages = Container.Q<Slider>("timeBetweenPages");
        TimeBetweenPages.RegisterValueChangedCallback((evt) => { UpdateTimes(false); });

        GoToFrameContainer = Container.Q<VisualElement>("gotoframe_container");
        GoToFrameToggle = GoToFrameContainer.Q<Toggle>("gotoframe_toggle");
        GoToFrameToggle.RegisterValueChangedCallback((_) => { ShowHideGoToFrame(); });
        GoToFrame = GoToFrameContainer.Q<DropdownField>("gotoframe");
        GoToFrameIndex = GoToFrameContainer.Q<SliderInt>("gotoframeindex");

        ApplyToObjectContainer = Container.Q<VisualElement>("apply-image-to-object");
        ChangeObjectBtn = ApplyToObjectContainer.Q<Button>("image-on_btn");
        ChangeObjectBtn.RegisterCallback<ClickEvent>((e) => { OnSelectObjectToApply(); });
        SelectedObjectLabel = ApplyToObjectContainer.Q<Label>("selected-obj_label");

        ApplyOnTemplate = Container.Q<TemplateContainer>("ApplyOnDocument");
        ApplyOnController = new ApplyOnController(ApplyOnTemplate);
        // Hides the apply-on options that this panel does not use.
        ApplyOnController.Tile.style.display = DisplayStyle.None;
        ApplyOnController.Offset.style.display = DisplayStyle.None;
        ApplyOnController.FlipHorizontalToggle.style.display = DisplayStyle.None;
        ApplyOnController.FlipVerticalToggle.style.display = DisplayStyle.None;
        ApplyOnController.Color_Box.style.display = DisplayStyle.None;

        // END //
        Show();
    }

    /// <summary>
    /// Loads an event into the controls. With isFormat on a Book track, the path list is shown
    /// whatever the event type.
    /// </summary>
    public void Initialize(Event data, bool isFormat)
    {
        CurrentScene = IVE_Main.manager.GetCurrentScene();
        CurrentSlideSetEvent = data.SlideSetEvent;

        ApplyOnController.Initialize(CurrentSlideSetEvent.Image);
        SelectedObjectLabel.text = CurrentSlideSetEvent.Image.objectToApplyPath;

        // Paths //
        while (PathScrollView.childCount > 2)
        {
            // Trims back to the two fixed rows, so rows left from a previously loaded event don't
            // pile up.
            PathScrollView.RemoveAt(PathScrollView.childCount - 1);
        }

        var fileBrowsers = PathScrollView.Children().ToList();

        Paths.Clear();

        // Registers the two fixed rows. Their text is set only when FilePaths has an entry at that
        // index.
        for (int i = 0; i < 2; i++)
        {
            AddPath(CurrentSlideSetEvent.FilePaths, fileBrowsers, i);
        }

        for (int i = 2; i < CurrentSlideSetEvent.FilePaths.Count; i++)
        {
            // Extra paths get new rows, with the platform separator swapped for the alternate one
            // (on Windows '\' becomes '/').
            AddFileBrowser().TextField.SetValueWithoutNotify(CurrentSlideSetEvent.FilePaths[i].
                Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }
        // End //
        

        Layout.SetValueWithoutNotify(CurrentSlideSetEvent.Slide.CurrentLayout.ToString());
        Direction.SetValueWithoutNotify(data.SlideEvent.PlayDirection.ToString());
        GoToFrame.SetValueWithoutNotify(data.SlideEvent.OrdinalPage.ToString());
        GoToFrameIndex.SetValueWithoutNotify(data.SlideEvent.PageNumber);

        CurrentTrackType = data.Track.Type;
        // Sets the page count that the timing math uses: NumFrames − 1 of the track's first
        // SlideSet event for Slide tracks, or the paper count for Book tracks. For other track
        // types the previous high value stays. This must come before SetTimeHighValue.
        if(CurrentTrackType == TrackType.Slide)
        {
            Event e = data.Track.FirstEvent(EventType.SlideSet);
            if (e != null)
                GoToFrameIndex.highValue = e.SlideSetEvent.Slide.NumFrames - 1;
        }
        else if (CurrentTrackType == TrackType.Book)
        {
            AutoFlip af = data.GetFlipBook;
            if (af != null)
                GoToFrameIndex.highValue = af.ControledBook.papers.Count;
        }
        GoToFrameToggle.SetValueWithoutNotify(data.SlideEvent.PageToggle);

        // Order matters: slider ranges come first, then the stored gap, then the flip time derived
        // from that gap and the duration.
        SetTimeHighValue(data.Duration);

        TimeBetweenPages.SetValueWithoutNotify(data.SlideEvent.TimeBetweenPages);
        UpdateFlipPageTime(data.Duration);

        // END //
        Show();
        ShowHideApplyOn();

        // Shows the controls for each event type. An unlisted type leaves the earlier display
        // states as they were.
        switch (data.Type)
        {
            case EventType.SlideSet:

                PathContainer.style.display = ApplyToObjectContainer.style.display = DisplayStyle.Flex;
                Layout.style.display = DisplayStyle.Flex;
                FlipPageTime.style.display = TimeBetweenPages.style.display = 
                    Direction.style.display = GoToFrameContainer.style.display = GoToFrame.style.display = 
                    GoToFrameIndex.style.display = DisplayStyle.None;

                break;

            case EventType.GoToPage:

                PathContainer.style.display = ApplyToObjectContainer.style.display = DisplayStyle.None;
                ApplyOnController.Hide();
                GoToFrameContainer.style.display = GoToFrame.style.display = GoToFrameIndex.style.display = DisplayStyle.Flex;
                FlipPageTime.style.display = TimeBetweenPages.style.display = Layout.style.display = 
                    Direction.style.display = DisplayStyle.None;


                break;

            case EventType.NextPage: case EventType.PreviousPage:

                PathContainer.style.display = ApplyToObjectContainer.style.display = DisplayStyle.None;
                ApplyOnController.Hide();
                FlipPageTime.style.display = TimeBetweenPages.style.display =
                    Direction.style.display = GoToFrame.style.display = GoToFrameIndex.style.display = 
                    Layout.style.display = GoToFrameContainer.style.display = DisplayStyle.None;
                break;

            case EventType.PlayPages:

                PathContainer.style.display = ApplyToObjectContainer.style.display = DisplayStyle.None;
                ApplyOnController.Hide();
                FlipPageTime.style.display = TimeBetweenPages.style.display =
                    Direction.style.display = DisplayStyle.Flex;
                GoToFrameIndex.style.display = GoToFrameContainer.style.display = GoToFrame.style.display =
                    Layout.style.display = DisplayStyle.None;
                break;
        }
        if(isFormat && CurrentTrackType == TrackType.Book)
        {
            PathContainer.style.display = DisplayStyle.Flex;
        }
        // Runs last, so the toggle's choice replaces whatever the switch set for GoToFrame and
        // GoToFrameIndex; one of the two is always visible afterwards.
        ShowHideGoToFrame();
    }

    /// <summary>
    /// Applies one display mode to the main field groups at once; the path rows themselves are not
    /// touched.
    /// </summary>
    public void ShowFields(DisplayStyle mode)
    {
        AddPathButton.style.display = mode;
        RemovePathButton.style.display = mode;
        Layout.style.display = mode;
        Direction.style.display = mode;
        FlipPageTime.style.display = mode;
        TimeBetweenPages.style.display = mode;
        GoToFrameContainer.style.display = mode;
        ApplyToObjectContainer.style.display = mode;
        ApplyOnTemplate.style.display = mode;
    }

    // Path // 
    private void AddPath(List<string> paths, List<VisualElement> fileBrowsers, int index)
    {
        // Takes the first TextField inside the row and registers it at the next position in Paths.
        TextField txt = fileBrowsers[index].Query<TextField>().First();
        Paths.Add(txt);

        if (paths.Count > index)
        {
            txt.SetValueWithoutNotify(paths[index].Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }
    }

    private FileBrowser_UI AddFileBrowser()
    {
        // Creates a new row from the template, registers its field in Paths and appends it to the
        // scroll view. The wrapper is returned so the caller can fill in the text.
        TemplateContainer fileBrowser = FileBrowser.Instantiate();
        fileBrowser.style.paddingLeft = fileBrowser.style.paddingRight = 4;

        FileBrowser_UI f = new FileBrowser_UI(fileBrowser, "Choose an image", "Image Files", Constants.ImageExt);
        Paths.Add(f.TextField);

        PathScrollView.Add(fileBrowser);

        return f;
    }

    public List<string> GetPaths()
    {
        List<string> paths = new List<string>();

        foreach (TextField txt in Paths)
        {
            // Empty fields are skipped, so the result can be shorter than Paths and indices don't
            // match the rows.
            if (!string.IsNullOrEmpty(txt.text))
            {
                paths.Add(txt.text);
            }
        }

        return paths;
    }

    public int PathsNumber()
    {
        int n = 0;

        foreach (TextField txt in Paths)
        {
            // Counts the same non-empty fields that GetPaths returns.
            if (txt.text.Length > 0)
            {
                n++;
            }
        }
        return n;
    }

    // End //

    public void GetGoTo(SlideEvent slideEvent)
    {
        slideEvent.PageToggle = GoToFrameToggle.value;
        // Writes into the event passed in. If the dropdown text doesn't parse, TryParse sets the
        // enum to its default value.
        Enum.TryParse(GoToFrame.value, out slideEvent.OrdinalPage);
        slideEvent.PageNumber = GoToFrameIndex.value;
    }

    public void GetPlay(SlideEvent slideEvent)
    {
        Enum.TryParse(Direction.value, out slideEvent.PlayDirection);
        slideEvent.TimeBetweenPages = TimeBetweenPages.value;
    }

    /// <summary>
    /// Page count used by every timing formula; it is the frame slider's high value, not a separate
    /// setting.
    /// </summary>
    private int PageNumbers { get { return GoToFrameIndex.highValue; } }

    public void SetTimeHighValue(float max)
    {
        // Example: duration 10 with 5 pages gives a gap maximum of 10/4 = 2.5 and a flip maximum
        // of 10/5 = 2. With one page or fewer, the gap maximum is 0.
        TimeBetweenPages.highValue = (PageNumbers > 1) ? max / (PageNumbers - 1) : 0;

        // Flip time is recomputed from the current gap before its range is set, and then the gap
        // is recomputed from that flip time.
        UpdateFlipPageTime(max);

        FlipPageTime.highValue = max / PageNumbers;

        UpdateTimeBetweenPages(max);
    }

    private void UpdateTimeBetweenPages(float max)
    {
        // With one page or fewer there is no gap between pages, so the whole duration is used.
        float new_val = max;

        if (PageNumbers > 1)
        {
            // X timeBetweenPages + X * FlipPageTime = Max Duration // 
            new_val = (max - (FlipPageTime.value * PageNumbers)) / (PageNumbers - 1);
        }

        // Example: duration 10, 5 pages, flip 1 gives (10 − 5)/4 = 1.25.
        TimeBetweenPages.SetValueWithoutNotify(new_val);
    }

    private void UpdateFlipPageTime(float max)
    {
        // X flipPageTime + (X - 1) * TimeBetweenPages = Max Duration //
        // XFPT = MD - (X-1) TBP //
        // X = (MD - (X-1)TBP)/FPT //
        float new_val = (max - (TimeBetweenPages.value * (PageNumbers - 1))) / PageNumbers;

        FlipPageTime.SetValueWithoutNotify(new_val);
    }

    private void UpdateTimes(bool flipPageTimeChanged)
    {
        // The duration is read live from the timeline dialog's slider, not from the event.
        float max = UIManager.GetWindowController<TimelineDialogController>().DurationSlider.value;

        if (flipPageTimeChanged)
        {
            // Caps the flip time so that all flips fit in the duration. Example: duration 10, 5
            // pages, flip 3 gives 15 > 10, so the flip becomes 2 and the gap becomes (10 − 10)/4 =
            // 0.
            if(FlipPageTime.value * GoToFrameIndex.highValue > max)
            {
                FlipPageTime.SetValueWithoutNotify(max / GoToFrameIndex.highValue);
            }

            UpdateTimeBetweenPages(max);
        }
        else
        {
            // Caps the gap the same way. Example: duration 10, 5 pages, gap 3 gives 12 > 10, so
            // the gap becomes 2.5 and the flip becomes (10 − 10)/5 = 0.
            if (TimeBetweenPages.value * (GoToFrameIndex.highValue - 1) > max)
            {
                TimeBetweenPages.SetValueWithoutNotify(max / (GoToFrameIndex.highValue - 1));
            }

            UpdateFlipPageTime(max);
        }
    }

    private void ShowHideGoToFrame()
    {
        // Toggle on shows the ordinal-page dropdown; toggle off shows the numeric page slider.
        if (GoToFrameToggle.value)
        {
            GoToFrame.style.display = DisplayStyle.Flex;
            GoToFrameIndex.style.display = DisplayStyle.None;
        }
        else
        {
            GoToFrame.style.display = DisplayStyle.None;
            GoToFrameIndex.style.display = DisplayStyle.Flex;
        }
    }

    private void ShowHideApplyOn()
    {
        if (SelectedObjectLabel.text.Length > 0)
            ApplyOnController.Show();
        else
            ApplyOnController.Hide();
    }

    // Controller // 
    public void Dispose()
    {
        // Releases the selection window and the apply-on panel, drops all subscribers, then hides
        // the panel.
        selectionWindowController.Dispose();

        ApplyOnController.Dispose();

        OnObjectToApplySelected = null;
        Hide();
    }

    public void Show() => Container.style.display = DisplayStyle.Flex;
    public void Hide() => Container.style.display = DisplayStyle.None;

    // Selection - Object to apply callback //
    private void OnSelectObjectToApply()
    {
        // The callback is registered before the window opens, and the list is limited to IMAGE
        // items. With MainWindow set, the window opens beside it; otherwise it opens on its own.
        selectionWindowController.AssignCallback(OnSelectedObjectToApply);
        selectionWindowController.InitializeRenderers(CurrentScene, new List<ItemType> { ItemType.IMAGE }, false);
        selectionWindowController.WindowController.SetTitleWindow("Select an objet to apply on");

        if (MainWindow != null) UIManager.ShowBySideWindow(MainWindow, "IveSelectionWindow");
        else UIManager.ShowWindow<IveSelectionWindowController>(selectionWindowController);
    }
    // End //

    // Selection - Start Method //
    private void OnSelectedObjectToApply(GameObject objectToApply, string path)
    {
        // Picking the object that already carries this image only shows a message and changes
        // nothing.
        if (CurrentSlideSetEvent.Image.ItIsMe(objectToApply, path))
        {
            Message($"Sull'oggetto {path} viene gia' applicata questa immagine.");
            return;
        }

        // If an item with the same ItemId is already applied on that path, the pick is ignored
        // without a message.
        if (CurrentSlideSetEvent.Image.ItemId != null
            && CurrentScene.AlreadyApplied(path, CurrentSlideSetEvent.Image.ItemId))
        {
            return;
        }

        Renderer renderer = CurrentScene.FindRenderer(objectToApply, path);
        // Unity's bool conversion makes this false for a missing or destroyed renderer, and then
        // nothing changes.
        if (renderer)
        {
            // Detaches the image from its previous object before retargeting. ResetMaterialIndex
            // gets the last material index and runs without being awaited.
            CurrentSlideSetEvent.Image.RemoveFromObject();
            ApplyOnController.ResetMaterialIndex(renderer.materials.Length - 1).Forget();
            SelectedObjectLabel.text = path;
            SelectedObjectLabel.text = CurrentSlideSetEvent.Image.objectToApplyPath = path;

            CurrentSlideSetEvent.Image.applyOnObject = true;
            // The material index goes back to 0 for the new object.
            CurrentSlideSetEvent.Image.materialIndex = 0;

            ShowHideApplyOn();
            CurrentSlideSetEvent.Image.Initialize(objectToApply, renderer);

            // Subscribers are notified only after the image has been initialized on the new
            // renderer.
            OnObjectToApplySelected?.Invoke(CurrentSlideSetEvent.Image);
        }
    }
}
