/*
 * Binds a UI Toolkit panel to the overlay of one timeline event, so that editing a control writes
 * straight into that overlay and redraws it. The constructor looks up every control by name and
 * registers callbacks that write into CurrentOverlay, mostly through the OverlayController
 * singleton. Many callbacks also copy the value to every overlay in CurrentEvent.Format.Group.
 * Initialize must run before any control is touched: it sets CurrentEvent and CurrentOverlay,
 * snapshots the overlay for Reset, and loads the controls silently. Rectangle geometry edits are
 * clamped to OverlayController.Instance.Resolution and raise OnUpdateTimeline so the owner can
 * redraw.
 */
using GaldaNex;
using SFB;
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Event = GaldaNex.Event;
public class TimelineDialogOverlayController
{
    private readonly TextField TextContent;
    private readonly TextField RssUrl;
    private readonly TextField RssDateFormat;
    private readonly Toggle Loop;
    private readonly Toggle ScrollText;
    private readonly Toggle HideOnEnd;
    private readonly Toggle CenterOnRect;
    private readonly Toggle RssShowAll;
    private readonly Toggle ShowRect;
    private readonly Toggle IsDynamic;
    private readonly Toggle ImageBackground;
    private readonly Toggle ImageCenterOnRect;
    private readonly SliderInt Spaces;
    private readonly SliderInt TopOffset;
    private readonly SliderInt RssShowNumbers;
    private readonly SliderInt RectStartHeight;
    private readonly SliderInt RectStartWidth;
    private readonly SliderInt RectStartLeft;
    private readonly SliderInt RectStartTop;
    private readonly SliderInt RectEndHeight;
    private readonly SliderInt RectEndWidth;
    private readonly SliderInt RectEndLeft;
    private readonly SliderInt RectEndTop;
    private readonly SliderInt BorderHeight;
    private readonly SliderInt LeftOffset;
    private readonly SliderInt ImageTopOffset;
    private readonly SliderInt ImageLeftOffset;
    private readonly SliderInt ImageWidth;
    private readonly SliderInt ImageHeight;
    private readonly Slider PathCurvatureX;
    private readonly Slider PathCurvatureY;
    private readonly Slider StartRotation;
    private readonly Slider EndRotation;
    private readonly Slider FadeInTime;
    private readonly Slider FadeOutTime;
    private readonly VisualElement Container;
    private readonly VisualElement TextContanier;
    private readonly VisualElement RssContainer;
    private readonly VisualElement RectContainer;
    private readonly VisualElement RectColorPicker;
    private readonly VisualElement RectColorBox;
    private readonly VisualElement BorderColorBox;
    private readonly Button FontEditorButton;
    private readonly Button ImageOriginalSize;
    private readonly RadioButtonGroup IsRss;
    private readonly VisualElement GlobalContainer;
    private readonly VisualElement HideTextOnFormat;
    private readonly VisualElement AllButShow;
    private readonly VisualElement StartSettings;
    private readonly VisualElement EndSettings;
    private readonly VisualElement ColorBorderImage;
    private readonly VisualElement ImageContainer;
    private readonly DropdownField FadeElements;
    private readonly DropdownField BackgroundSize;
    private readonly FileBrowser_UI ImageFileBrowser;

    /// <summary>
    /// The overlay being edited; every callback reads or writes it without a null check, except the
    /// IsRss callback.
    /// </summary>
    private Overlay CurrentOverlay;
    /// <summary>
    /// Copy taken in Initialize through the Overlay copy constructor; Reset restores CurrentOverlay
    /// from it, which discards every edit made since Initialize.
    /// </summary>
    private Overlay OriginalOverlay;
    private bool IsFormat;
    /// <summary>
    /// Event whose Format.Group lists the overlays that receive the same settings as CurrentOverlay
    /// in the shared text, spacing, offset and background callbacks.
    /// </summary>
    private Event CurrentEvent;
    /// <summary>
    /// Raised after rectangle geometry changes, either from the OnRect* helpers or from
    /// "set-end-as-start", so subscribers can redraw the timeline.
    /// </summary>
    public event System.Action OnUpdateTimeline;
    /// <summary>
    /// Only forwarded from the "set-as-end-of-previous" button; this class does no work for it
    /// beyond raising it.
    /// </summary>
    public event System.Action OnSetStartAsEndOfPrevious;
    public event System.Action OnBringToFront;
    public event System.Action OnSendToBack;

    /// <summary>
    /// Builds the panel from the template; the lambdas capture this, so controls assigned later in
    /// the constructor, such as LeftOffset or AllButShow, are already set by the time a user event
    /// fires.
    /// </summary>
    public TimelineDialogOverlayController(TemplateContainer template)
    {
        Container = template.Q("overlay-container");
        #region GLOBAL
        GlobalContainer = Container.Q("global-container");
        IsRss = GlobalContainer.Q<RadioButtonGroup>("Type");
        // Radio index 1 means RSS and any other index means plain text; the result toggles between
        // the RSS fields and the text field and re-renders the overlay text.
        IsRss.RegisterValueChangedCallback(evt =>
        {
            if (CurrentOverlay != null)
            {
                CurrentOverlay.IsRss = evt.newValue == 1;
                RssDisplay();
                OverlayController.Instance.Text(CurrentOverlay);
            }
        });
        GlobalContainer.Q<Button>("bring-to-front").clicked += () => { OnBringToFront?.Invoke(); };
        GlobalContainer.Q<Button>("send-to-back").clicked += () => { OnSendToBack?.Invoke(); };
        FadeInTime = GlobalContainer.Q<Slider>("FadeInTime");
        FadeInTime.RegisterValueChangedCallback(evt => { CurrentOverlay.FadeInTime = evt.newValue; });
        FadeOutTime = GlobalContainer.Q<Slider>("FadeOutTime");
        FadeOutTime.RegisterValueChangedCallback(evt => { CurrentOverlay.FadeOutTime = evt.newValue; });
        FadeElements = GlobalContainer.Q<DropdownField>("FadeElements");
        // Enum.TryParse assigns the out field even on failure, so an unrecognised dropdown string
        // leaves FadeElements at the enum's default value.
        FadeElements.RegisterValueChangedCallback(evt => { Enum.TryParse(evt.newValue, out CurrentOverlay.FadeElements); });
        HideOnEnd = GlobalContainer.Q<Toggle>("HideOnEnd");
        HideOnEnd.RegisterValueChangedCallback(evt => { CurrentOverlay.HideOnEnd = evt.newValue; });
        #endregion

        #region TEXT
        TextContanier = Container.Q("text-container");
        HideTextOnFormat = TextContanier.Q("HideTextOnFormat");
        TextContent = TextContanier.Q<TextField>("overlay-text");
        TextContent.RegisterValueChangedCallback(evt =>
        {
            // Normalises line breaks to the escaped form: any literal backslash-n first becomes a
            // real newline, then every newline becomes the two-character sequence. For example,
            // typed "a", newline, "b" is stored as a\nb. TextInit reverses this for display.
            string newValue = evt.newValue.Replace("\\n", "\n").Replace("\n", "\\n");
            OverlayController.Instance.Text(CurrentOverlay, newValue);
            // The same escaped text is pushed to every grouped overlay through UpdateText, while
            // CurrentOverlay goes through OverlayController.Text.
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.UpdateText(newValue);
            }
        });
        Loop = TextContanier.Q<Toggle>("Loop");
        Loop.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Loop = evt.newValue;
            // Turning Loop on only shows an informational message through Engine.Message; turning
            // it off shows nothing.
            if (evt.newValue) Engine.Message("Impostando il Loop ad ON, verranno ignorati eventuali altri eventi successivi, all'interno della traccia.");
        });
        ScrollText = TextContanier.Q<Toggle>("ScrollText");
        ScrollText.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Scroll = evt.newValue;
            // The left offset is meaningless while text scrolls or is centred on the background,
            // so the slider is hidden if either toggle is on.
            LeftOffset.style.display = (evt.newValue || CenterOnRect.value) ? DisplayStyle.None : DisplayStyle.Flex;
            OverlayController.Instance.ShowAndPosition(CurrentOverlay);
        });
        Spaces = TextContanier.Q<SliderInt>("overlay-spaces");
        Spaces.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Spaces = evt.newValue;
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.Spaces = evt.newValue;
            }
            OverlayController.Instance.Text(CurrentOverlay);
        });
        TopOffset = TextContanier.Q<SliderInt>("TopOffset");
        TopOffset.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.TextOffset.y = evt.newValue;
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.TextOffset.y = evt.newValue;
            }
            OverlayController.Instance.LabelTop(CurrentOverlay);
        });
        LeftOffset = TextContanier.Q<SliderInt>("LeftOffset");
        LeftOffset.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.TextOffset.x = evt.newValue;
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.TextOffset.x = evt.newValue;
            }
            OverlayController.Instance.LabelLeft(CurrentOverlay);
        });
        CenterOnRect = TextContanier.Q<Toggle>("bottom-from-rect");
        // This also fires from TextInit, because that method assigns .value rather than setting it
        // silently. That keeps the TopOffset and LeftOffset visibility in line with the loaded
        // overlay and re-applies the flag to the group.
        CenterOnRect.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.CenterOnBackground = evt.newValue;
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.CenterOnBackground = evt.newValue;
            }
            // Centring decides the vertical position, so TopOffset is hidden; LeftOffset is also
            // hidden when scrolling is on, matching the ScrollText callback.
            TopOffset.style.display = evt.newValue ? DisplayStyle.None : DisplayStyle.Flex;
            LeftOffset.style.display = (evt.newValue || ScrollText.value) ? DisplayStyle.None : DisplayStyle.Flex;
            OverlayController.Instance.ShowAndPosition(CurrentOverlay);
        });
        FontEditorButton = TextContanier.Q<Button>("font-editor");
        FontEditorButton.clicked += () =>
        {
            OverlayController.Instance.ShowFontEditor(CurrentOverlay);
        };
        #endregion

        #region RSS
        RssContainer = Container.Q("rss-container");
        RssUrl = RssContainer.Q<TextField>("rss-url");
        // The URL is passed as the text argument of OverlayController.Text; it is not stored on
        // CurrentOverlay.Rss here.
        RssUrl.RegisterValueChangedCallback(evt =>
        {
            OverlayController.Instance.Text(CurrentOverlay, evt.newValue);
        });
        RssDateFormat = RssContainer.Q<TextField>("rss-dateformat");
        RssDateFormat.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Rss.DateFormat = evt.newValue;
            OverlayController.Instance.Text(CurrentOverlay);
        });
        RssShowAll = RssContainer.Q<Toggle>("all-item");
        RssShowAll.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Rss.ShowAll = evt.newValue;
            OverlayController.Instance.Text(CurrentOverlay);
            // With ShowAll on, the item-count slider has no effect and is hidden.
            RssShowNumbers.style.display = evt.newValue ? DisplayStyle.None : DisplayStyle.Flex;
        });
        RssShowNumbers = RssContainer.Q<SliderInt>("rss-numbers");
        RssShowNumbers.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Rss.ShowNumbers = evt.newValue;
            OverlayController.Instance.Text(CurrentOverlay);
        });
        #endregion

        #region COLOR & IMAGE
        RectContainer = Container.Q("rect-container");
        ShowRect = RectContainer.Q<Toggle>("Show");
        // Writes the flag to the overlay and group, redraws through Show(), and shows or hides the
        // rest of the background controls (AllButShow and ColorBorderImage) to match.
        ShowRect.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.Show = evt.newValue;
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.Background.Show = evt.newValue;
            }
            CurrentOverlay.Show();
            AllButShow.style.display = ColorBorderImage.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
        });
        AllButShow = RectContainer.Q("AllButShow");

        ColorBorderImage = Container.Q("ColorBorderImage");
        IsDynamic = RectContainer.Q<Toggle>("IsDynamic");
        // A dynamic background forces scrolling on. Assigning ScrollText.value, not setting it
        // silently, runs the ScrollText callback, which stores Scroll, hides LeftOffset and
        // repositions the overlay.
        IsDynamic.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.IsDynamic = evt.newValue;
            if (evt.newValue && !CurrentOverlay.Scroll)
            {
                ScrollText.value = true;
            }
            DisplayEndSettings();
        });
        PathCurvatureX = RectContainer.Q<Slider>("PathCurvatureX");
        PathCurvatureX.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.PathCurvature.x = evt.newValue;
            // The curvature feeds the spline between the start and end rectangles, so the spline
            // is rebuilt after each axis change.
            CurrentOverlay.UpdateSpline();
        });
        PathCurvatureY = RectContainer.Q<Slider>("PathCurvatureY");
        PathCurvatureY.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.PathCurvature.y = evt.newValue;
            CurrentOverlay.UpdateSpline();
        });

        StartSettings = RectContainer.Q("StartSettings");
        StartSettings.Q<Button>("set-as-end-of-previous").clicked += () =>
        {
            OnSetStartAsEndOfPrevious?.Invoke();
        };
        RectStartWidth = StartSettings.Q<SliderInt>("rect-start-width");
        RectStartWidth.RegisterValueChangedCallback(evt =>
        {
            // The start-rectangle helpers pass startRect true, so after repositioning they also
            // realign the text label through LabelLeft or LabelTop; the end-rectangle calls
            // further down leave the label alone.
            OnRectWidth(evt.newValue, ref CurrentOverlay.Background.StartDimension, RectStartWidth, true);
        });
        RectStartHeight = StartSettings.Q<SliderInt>("rect-start-height");
        RectStartHeight.RegisterValueChangedCallback(evt =>
        {
            OnRectHeight(evt.newValue, ref CurrentOverlay.Background.StartDimension, RectStartHeight, true);
        });
        RectStartLeft = StartSettings.Q<SliderInt>("rect-start-left");
        RectStartLeft.RegisterValueChangedCallback(evt =>
        {
            OnRectLeft(evt.newValue, ref CurrentOverlay.Background.StartDimension, RectStartLeft, true);
        });
        RectStartTop = StartSettings.Q<SliderInt>("rect-start-top");
        RectStartTop.RegisterValueChangedCallback(evt =>
        {
            OnRectTop(evt.newValue, ref CurrentOverlay.Background.StartDimension, RectStartTop, true);
        });
        StartRotation = StartSettings.Q<Slider>("start-rotation");
        StartRotation.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.StartRotation = evt.newValue;
            // Start rotation goes through Overlay.Rotation, while end rotation further down is
            // written directly onto the track's EndRect style.
            CurrentOverlay.Rotation(evt.newValue);
        });

        EndSettings = RectContainer.Q("EndSettings");
        EndSettings.Q<Button>("set-end-as-start").clicked += () =>
        {
            // new Rect(Rect) copies the struct, so later edits to EndDimension do not alter
            // StartDimension; BackgroundInit then reloads the sliders silently to show the copied
            // values.
            CurrentOverlay.Background.EndDimension = new Rect(CurrentOverlay.Background.StartDimension);
            CurrentOverlay.Background.EndRotation = CurrentOverlay.Background.StartRotation;
            BackgroundInit(CurrentOverlay.Background);
            CurrentOverlay.ResetPosition();
            OnUpdateTimeline?.Invoke();
        };
        RectEndWidth = EndSettings.Q<SliderInt>("rect-end-width");
        RectEndWidth.RegisterValueChangedCallback(evt =>
        {
            OnRectWidth(evt.newValue, ref CurrentOverlay.Background.EndDimension, RectEndWidth);
        });
        RectEndHeight = EndSettings.Q<SliderInt>("rect-end-height");
        RectEndHeight.RegisterValueChangedCallback(evt =>
        {
            OnRectHeight(evt.newValue, ref CurrentOverlay.Background.EndDimension, RectEndHeight);
        });
        RectEndLeft = EndSettings.Q<SliderInt>("rect-end-left");
        RectEndLeft.RegisterValueChangedCallback(evt =>
        {
            OnRectLeft(evt.newValue, ref CurrentOverlay.Background.EndDimension, RectEndLeft);
        });
        RectEndTop = EndSettings.Q<SliderInt>("rect-end-top");
        RectEndTop.RegisterValueChangedCallback(evt =>
        {
            OnRectTop(evt.newValue, ref CurrentOverlay.Background.EndDimension, RectEndTop);
        });
        EndRotation = EndSettings.Q<Slider>("end-rotation");
        EndRotation.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.EndRotation = evt.newValue;
            CurrentOverlay.Track.EndRect.style.rotate = new StyleRotate(new Rotate(evt.newValue));
        });

        RectColorPicker = ColorBorderImage.Q("Color");
        RectColorBox = RectColorPicker.Q("ColorBox");
        RectColorBox.RegisterCallback<MouseDownEvent>(evt =>
        {
            // Opens the shared colour picker seeded with the swatch's current colour; the swatch,
            // overlay, track colours and group are updated only inside the picker's callback.
            UIManager.OnColorPickerBtn(RectColorBox.style.backgroundColor.value, color =>
            {
                RectColorBox.style.backgroundColor = color;
                CurrentOverlay.Background.Color = color;
                // UpdateColor repaints the track elements of CurrentOverlay only; grouped overlays
                // get the colour value but are not repainted here.
                CurrentOverlay.Background.UpdateColor(CurrentOverlay.Track);
                foreach (var item in CurrentEvent.Format.Group)
                {
                    item.Overlay.Background.Color = color;
                }
            });
        });
        var BorderColorPicker = ColorBorderImage.Q("BorderColor");
        BorderColorBox = BorderColorPicker.Q("ColorBox");
        BorderColorBox.RegisterCallback<MouseDownEvent>(evt =>
        {
            UIManager.OnColorPickerBtn(BorderColorBox.style.backgroundColor.value, color =>
            {
                BorderColorBox.style.backgroundColor = color;
                CurrentOverlay.Background.BorderColor = color;
                CurrentOverlay.Background.UpdateColor(CurrentOverlay.Track);
                foreach (var item in CurrentEvent.Format.Group)
                {
                    item.Overlay.Background.BorderColor = color;
                }
            });
        });
        BorderHeight = ColorBorderImage.Q<SliderInt>("border-height");
        BorderHeight.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.BorderHeight = evt.newValue;
            // The border is redrawn for CurrentOverlay before the height is copied to the group.
            CurrentOverlay.UpdateBorder();
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.Background.BorderHeight = evt.newValue;
            }
        });
        ImageBackground = ColorBorderImage.Q<Toggle>("image-toggle");
        ImageBackground.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.ImageBackground = evt.newValue;
            // BackgroundDisplay reads ImageBackground.value, which already holds the new state
            // when this callback runs, so the image panel and track image follow the toggle.
            BackgroundDisplay();
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.Background.ImageBackground = evt.newValue;
            }
        });
        ImageContainer = ColorBorderImage.Q("image-container");
        ImageCenterOnRect = ImageContainer.Q<Toggle>("center-on-rect");
        ImageCenterOnRect.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.CenterImageOnBackground = evt.newValue;
            ImageTopOffset.style.display = evt.newValue ? DisplayStyle.None : DisplayStyle.Flex;
            ImageLeftOffset.style.display = (evt.newValue || ScrollText.value) ? DisplayStyle.None : DisplayStyle.Flex;
            // When centring an image with explicit (Length) sizing, the offset sliders are
            // silently set to the centred position on a 1920×1080 frame. For a width of 800, the
            // left offset is (1920 - 800) / 2 = 560. These callbacks do not run, so
            // ImageDimension.x and y are not written here.
            if (evt.newValue && CurrentOverlay.Background.ImageSizeType == BackgroundSizeType.Length)
            {
                // Integer division truncates: an odd remainder such as 1920 - 801 = 1119 gives
                // 559.
                ImageLeftOffset.SetValueWithoutNotify((1920 - (int)CurrentOverlay.Background.ImageDimension.width) / 2);
                ImageTopOffset.SetValueWithoutNotify((1080 - (int)CurrentOverlay.Background.ImageDimension.height) / 2);
            }
            CurrentOverlay.Background.UpdateImagePosition(CurrentOverlay.Track);
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.Background.CenterImageOnBackground = evt.newValue;
            }
        });
        ImageTopOffset = ImageContainer.Q<SliderInt>("TopOffset");
        ImageTopOffset.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.ImageDimension.y = evt.newValue;
            CurrentOverlay.Background.UpdateImagePosition(CurrentOverlay.Track);
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.Background.ImageDimension.y = evt.newValue;
            }
        });
        ImageLeftOffset = ImageContainer.Q<SliderInt>("LeftOffset");
        ImageLeftOffset.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.ImageDimension.x = evt.newValue;
            CurrentOverlay.Background.UpdateImagePosition(CurrentOverlay.Track);
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.Background.ImageDimension.x = evt.newValue;
            }
        });
        BackgroundSize = ImageContainer.Q<DropdownField>("BackgroundSize");
        BackgroundSize.RegisterValueChangedCallback(evt =>
        {
            // On a successful parse the image is resized; on failure TryParse still writes the
            // enum default into ImageSizeType, but nothing is redrawn or copied to the group.
            if (Enum.TryParse(evt.newValue, out CurrentOverlay.Background.ImageSizeType))
            {
                CurrentOverlay.Background.UpdateImageSize(CurrentOverlay.Track);
                // Width and height sliders only make sense for Length sizing, so they are hidden
                // for other size types.
                ImageWidth.style.display = ImageHeight.style.display = CurrentOverlay.Background.ImageSizeType == BackgroundSizeType.Length ? DisplayStyle.Flex : DisplayStyle.None;
                foreach (var item in CurrentEvent.Format.Group)
                {
                    item.Overlay.Background.ImageSizeType = CurrentOverlay.Background.ImageSizeType;
                }
            }
        });
        ImageWidth = ImageContainer.Q<SliderInt>("image-width");
        ImageWidth.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.ImageDimension.width = evt.newValue;
            // While the image is centred, the left offset slider silently follows the new width.
            // For a width of 1000 it shows (1920 - 1000) / 2 = 460.
            if (CurrentOverlay.Background.CenterImageOnBackground)
            {
                ImageLeftOffset.SetValueWithoutNotify((1920 - evt.newValue) / 2);
            }
            // Size is applied before position, so the position calculation sees the new
            // dimensions.
            CurrentOverlay.Background.UpdateImageSize(CurrentOverlay.Track);
            CurrentOverlay.Background.UpdateImagePosition(CurrentOverlay.Track);
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.Background.ImageDimension.width = evt.newValue;
            }
        });
        ImageHeight = ImageContainer.Q<SliderInt>("image-height");
        ImageHeight.RegisterValueChangedCallback(evt =>
        {
            CurrentOverlay.Background.ImageDimension.height = evt.newValue;
            if (CurrentOverlay.Background.CenterImageOnBackground)
            {
                ImageTopOffset.SetValueWithoutNotify((1080 - evt.newValue) / 2);
            }
            CurrentOverlay.Background.UpdateImageSize(CurrentOverlay.Track);
            CurrentOverlay.Background.UpdateImagePosition(CurrentOverlay.Track);
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.Background.ImageDimension.height = evt.newValue;
            }
        });
        VisualElement ImagePathBrowser = ImageContainer.Q("image-path-container");
        // The file browser is limited to Constants.ImageExt; its OnOpenFile handler is the only
        // place that changes ImagePath.
        ImageFileBrowser = new FileBrowser_UI(ImagePathBrowser, "Choose an image", "Image files", Constants.ImageExt);
        ImageFileBrowser.OnOpenFile += (file) =>
        {
            CurrentOverlay.Background.ImagePath = file;
            CurrentOverlay.Background.SetImage(file);
            // SetImage runs first so ImageDimension holds the loaded image's size. Assigning the
            // sliders' .value runs the width and height callbacks, which resize and reposition the
            // image and copy the size to the group.
            ImageWidth.value = (int)CurrentOverlay.Background.ImageDimension.width;
            ImageHeight.value = (int)CurrentOverlay.Background.ImageDimension.height;
            DisplayBackgroundImage(true);
            foreach (var item in CurrentEvent.Format.Group)
            {
                item.Overlay.Background.ImagePath = file;
            }
        };
        ImageOriginalSize = ImageContainer.Q<Button>("image-original-size");
        ImageOriginalSize.RegisterCallback<ClickEvent>(evt =>
        {
            Texture2D texImage = CurrentOverlay.Background.Image;
            // Texture2D's implicit bool conversion is false when no image is loaded, so the button
            // then does nothing. Otherwise it routes the texture's pixel size through the width
            // and height callbacks.
            if (texImage)
            {
                ImageWidth.value = texImage.width;
                ImageHeight.value = texImage.height;
            }
        });        
        #endregion

        TextContanier.style.display = DisplayStyle.Flex;
        // Forces every text control visible as a base state; RssDisplay and the ScrollText and
        // CenterOnRect callbacks later hide individual controls.
        TopOffset.style.display = LeftOffset.style.display = TextContent.style.display = Loop.style.display = ScrollText.style.display = CenterOnRect.style.display = Spaces.style.display = FontEditorButton.style.display = DisplayStyle.Flex;

        // The panel starts hidden until Initialize shows it through TextContanierDisplay.
        DisplayNone();
    }

    /// <summary>
    /// Loads the event into the panel. Values are applied with SetValueWithoutNotify so loading
    /// does not run callbacks or write back into the overlay or its group. CenterOnRect in TextInit
    /// is the one control that does run its callback. When isFormat is true, the global, RSS,
    /// rectangle, colour/image and HideTextOnFormat sections are hidden after initialisation and
    /// the position is not reset.
    /// </summary>
    public void Initialize(Event _event, bool isFormat)
    {
        CurrentEvent = _event;
        CurrentOverlay = _event.Overlay;
        // Snapshot is taken before anything is written, so Reset returns to the state the event
        // had on entry.
        OriginalOverlay = new Overlay(CurrentOverlay);
        IsFormat = isFormat;

        IsRss.SetValueWithoutNotify(_event.Overlay.IsRss ? 1 : 0);
        Loop.SetValueWithoutNotify(_event.Overlay.Loop);
        HideOnEnd.SetValueWithoutNotify(_event.Overlay.HideOnEnd);
        ScrollText.SetValueWithoutNotify(_event.Overlay.Scroll);
        TopOffset.SetValueWithoutNotify(_event.Overlay.TextOffset.y);
        LeftOffset.SetValueWithoutNotify(_event.Overlay.TextOffset.x);
        FadeElements.SetValueWithoutNotify(_event.Overlay.FadeElements.ToString());
        FadeInTime.SetValueWithoutNotify(_event.Overlay.FadeInTime);
        FadeOutTime.SetValueWithoutNotify(_event.Overlay.FadeOutTime);

        GlobalContainer.style.display = DisplayStyle.Flex;

        TextContanierDisplay();
        TextInit(_event.Overlay);
        RssInit(_event.Overlay.Rss);
        BackgroundInit(_event.Overlay.Background);
        // Show() runs after BackgroundInit, so the overlay is drawn with the loaded background
        // settings.
        CurrentOverlay.Show();
        if (isFormat)
        {
            GlobalContainer.style.display = DisplayStyle.None;
            RssContainer.style.display = RectContainer.style.display = HideTextOnFormat.style.display = ColorBorderImage.style.display = DisplayStyle.None;
        }
        else
        {
            HideTextOnFormat.style.display = DisplayStyle.Flex;
            // Only non-format overlays have their position recomputed from the background
            // rectangles.
            CurrentOverlay.ResetPosition();
        }
    }

    public void Reset()
    {
        // Restores values from the snapshot, re-applies the style, and hides the background rect
        // and dynamic path on the track.
        CurrentOverlay.CopyFrom(OriginalOverlay);
        CurrentOverlay.SetOverlayStyle();
        CurrentOverlay.Track.Rect.style.display = CurrentOverlay.Track.DynamicPath.style.display = DisplayStyle.None;
    }

    private void TextContanierDisplay()
    {
        Container.style.display = DisplayStyle.Flex;
        RectContainer.style.display = DisplayStyle.Flex;
    }

    private void TextInit(Overlay overlay)
    {
        OverlayController.Instance.LabelTop(overlay);
        // Turns stored escape sequences back into real newlines for editing; the TextContent
        // callback converts them back.
        TextContent.SetValueWithoutNotify(overlay.Text.Replace("\\n", "\n"));
        CenterOnRect.value = overlay.CenterOnBackground;
        Spaces.SetValueWithoutNotify(overlay.Spaces);
    }

    private void RssInit(OverlayRss rss)
    {
        RssUrl.SetValueWithoutNotify(rss.Url);
        RssDateFormat.SetValueWithoutNotify(rss.DateFormat);
        RssShowAll.SetValueWithoutNotify(rss.ShowAll);
        // The upper bound comes from the feed reader's item count and is set before the value, so
        // the slider's range matches the current feed.
        RssShowNumbers.highValue = rss.Reader.NumItems();
        RssShowNumbers.SetValueWithoutNotify(rss.ShowNumbers);
        RssDisplay();
    }

    /// <summary>
    /// Public so the "set-end-as-start" button can reload the sliders after copying the rectangle.
    /// Every value is applied silently; the visibility of the controls and track elements is then
    /// worked out from the loaded state.
    /// </summary>
    public void BackgroundInit(OverlayBackground rect)
    {
        ShowRect.SetValueWithoutNotify(rect.Show);
        IsDynamic.SetValueWithoutNotify(rect.IsDynamic);
        PathCurvatureX.SetValueWithoutNotify(rect.PathCurvature.x);
        PathCurvatureY.SetValueWithoutNotify(rect.PathCurvature.y);
        RectStartWidth.SetValueWithoutNotify((int)rect.StartDimension.width);
        RectStartHeight.SetValueWithoutNotify((int)rect.StartDimension.height);
        // yMin and xMin are the rectangle's top and left edges, matching what OnRectTop and
        // OnRectLeft write.
        RectStartTop.SetValueWithoutNotify((int)rect.StartDimension.yMin);
        RectStartLeft.SetValueWithoutNotify((int)rect.StartDimension.xMin);
        RectEndWidth.SetValueWithoutNotify((int)rect.EndDimension.width);
        RectEndHeight.SetValueWithoutNotify((int)rect.EndDimension.height);
        RectEndTop.SetValueWithoutNotify((int)rect.EndDimension.yMin);
        RectEndLeft.SetValueWithoutNotify((int)rect.EndDimension.xMin);
        StartRotation.SetValueWithoutNotify(rect.StartRotation);
        EndRotation.SetValueWithoutNotify(rect.EndRotation);
        RectColorBox.style.backgroundColor = rect.Color;
        BorderColorBox.style.backgroundColor = rect.BorderColor;
        BorderHeight.SetValueWithoutNotify(rect.BorderHeight);
        ImageBackground.SetValueWithoutNotify(rect.ImageBackground);
        // The file browser shows the stored path only when image background is enabled, and an
        // empty path otherwise.
        ImageFileBrowser.Initialize(rect.ImageBackground ? rect.ImagePath : "");

        BackgroundSize.SetValueWithoutNotify(rect.ImageSizeType.ToString());
        ImageCenterOnRect.SetValueWithoutNotify(rect.CenterImageOnBackground);
        ImageLeftOffset.SetValueWithoutNotify((int)rect.ImageDimension.x);
        ImageTopOffset.SetValueWithoutNotify((int)rect.ImageDimension.y);
        ImageWidth.SetValueWithoutNotify((int)rect.ImageDimension.width);
        ImageHeight.SetValueWithoutNotify((int)rect.ImageDimension.height);

        AllButShow.style.display = ColorBorderImage.style.display = rect.Show ? DisplayStyle.Flex : DisplayStyle.None;
        // This reads CurrentOverlay.Background rather than the rect parameter; in every call shown
        // here they are the same object.
        ImageWidth.style.display = ImageHeight.style.display = CurrentOverlay.Background.ImageSizeType == BackgroundSizeType.Length ? DisplayStyle.Flex : DisplayStyle.None;
        BackgroundDisplay();
    }

    private void RssDisplay()
    {
        RssContainer.style.display = CurrentOverlay.IsRss ? DisplayStyle.Flex : DisplayStyle.None;
        TextContent.style.display = CurrentOverlay.IsRss ? DisplayStyle.None : DisplayStyle.Flex;
    }

    /// <summary>
    /// Applies three visibility rules in order: the end-rectangle controls follow IsDynamic, the
    /// image panel follows the image toggle, and the track's background image is set or cleared to
    /// match.
    /// </summary>
    private void BackgroundDisplay()
    {
        DisplayEndSettings();
        ImageContainer.style.display = ImageBackground.value ? DisplayStyle.Flex : DisplayStyle.None;
        DisplayBackgroundImage(ImageBackground.value);
    }
    private void DisplayBackgroundImage(bool mode)
    {
        if (mode)
        {
            // Wraps the current Background.Image texture; this may be null if no image was loaded.
            CurrentOverlay.Track.Rect.style.backgroundImage = new StyleBackground(CurrentOverlay.Background.Image);
        }
        else
        {
            // The cast to Texture2D selects the StyleBackground conversion from a texture, so a
            // null texture clears the image.
            CurrentOverlay.Track.Rect.style.backgroundImage = (Texture2D)null;
        }
    }

    private void DisplayEndSettings()
    {
        // The end-rectangle panel, the end rect and the dynamic path on the track are shown only
        // while IsDynamic is on.
        EndSettings.style.display = CurrentOverlay.Track.EndRect.style.display = CurrentOverlay.Track.DynamicPath.style.display = IsDynamic.value ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Clamps the width so the right edge stays within the horizontal resolution, then repositions.
    /// For example, with a resolution width of 1920, xMin 1800 and a requested width 300, the sum
    /// 2100 is too large, so the width becomes 120 and the slider is corrected silently. Only the
    /// right edge is checked here.
    /// </summary>
    private void OnRectWidth(int newValue, ref Rect dimension, SliderInt slider, bool startRect = false)
    {
        int value = newValue;
        if (value + dimension.xMin > OverlayController.Instance.Resolution.x)
        {
            value = (int)(OverlayController.Instance.Resolution.x - dimension.xMin);
            slider.SetValueWithoutNotify(value);
        }
        dimension.width = value;
        OnRectLeft(startRect);
    }
    /// <summary>
    /// Same clamp on the vertical axis: the bottom edge (yMin + height) is kept within the vertical
    /// resolution, and the slider is corrected silently when clamped.
    /// </summary>
    private void OnRectHeight(int newValue, ref Rect dimension, SliderInt slider, bool startRect = false)
    {
        int value = newValue;
        if (value + dimension.yMin > OverlayController.Instance.Resolution.y)
        {
            value = (int)(OverlayController.Instance.Resolution.y - dimension.yMin);
            slider.SetValueWithoutNotify(value);
        }
        dimension.height = value;
        OnRectTop(startRect);
    }
    /// <summary>
    /// Moves the rectangle vertically. The top is capped at the vertical resolution plus the
    /// height, and a negative top may go no further than the height. For example, with a height of
    /// 100, a requested -150 becomes -100.
    /// </summary>
    private void OnRectTop(int newValue, ref Rect dimension, SliderInt slider, bool startRect = false)
    {
        int value = newValue;
        float height = dimension.height;
        if (value > OverlayController.Instance.Resolution.y + height)
        {
            value = (int)(OverlayController.Instance.Resolution.y + height);
            slider.SetValueWithoutNotify(value);
        }
        if (value < 0 && -value > height)
        {
            value = -(int)height;
            slider.SetValueWithoutNotify(value);
        }
        // Setting yMin on a Rect keeps yMax fixed and changes the height, so the saved height is
        // restored to turn the edit into a move. With y=100 and h=200, setting yMin to 150 gives
        // h=150; restoring 200 puts the bottom at 350.
        dimension.yMin = value;
        dimension.height = height;
        // Calls the one-argument overload, which repositions the overlay and raises
        // OnUpdateTimeline; it does not call this method again.
        OnRectTop(startRect);
    }
    /// <summary>
    /// Horizontal counterpart of OnRectTop: the left edge is capped at the horizontal resolution
    /// plus the width, and a negative left edge is limited to minus the width.
    /// </summary>
    private void OnRectLeft(int newValue, ref Rect dimension, SliderInt slider, bool startRect = false)
    {
        int value = newValue;
        float width = dimension.width;
        if (value > OverlayController.Instance.Resolution.x + width)
        {
            value = (int)(OverlayController.Instance.Resolution.x + width);
            slider.SetValueWithoutNotify(value);
        }
        if (value < 0 && -value > width)
        {
            value = -(int)width;
            slider.SetValueWithoutNotify(value);
        }
        // As with yMin, assigning xMin changes the width while keeping xMax, so the width is put
        // back afterwards to move the rectangle without resizing it.
        dimension.xMin = value;
        dimension.width = width;
        OnRectLeft(startRect);
    }
    /// <summary>
    /// Shared tail of the horizontal edits: recompute the position from the rectangles, notify the
    /// timeline, and realign the label's left edge only for start-rectangle edits.
    /// </summary>
    private void OnRectLeft(bool startRect)
    {
        CurrentOverlay.ResetPosition();
        OnUpdateTimeline?.Invoke();
        if (startRect) OverlayController.Instance.LabelLeft(CurrentOverlay);
    }
    /// <summary>
    /// Vertical counterpart: the label's top is realigned only for start-rectangle edits, since the
    /// label follows the start rectangle.
    /// </summary>
    private void OnRectTop(bool startRect)
    {
        CurrentOverlay.ResetPosition();
        OnUpdateTimeline?.Invoke();
        if (startRect) OverlayController.Instance.LabelTop(CurrentOverlay);
    }

    /// <summary>
    /// Only hides the panel; callbacks stay registered and the current overlay references are kept.
    /// </summary>
    public void Dispose()
    {
        DisplayNone();
    }

    public void DisplayNone()
    {
        Container.style.display = DisplayStyle.None;
    }
}
