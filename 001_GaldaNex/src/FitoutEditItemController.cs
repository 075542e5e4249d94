/*
 * Drives a UI Toolkit panel for adding scene items and editing the selected one. Start looks up
 * named elements in the UIDocument, builds the tab, file-browser, image and vector helpers, and
 * turns each control's change or click into one of the public events that owners subscribe to.
 * Data goes the other way through Initialize, ResetItem and UpdateSelectedItem, which push an
 * item's values into the controls, mostly without raising those events. Start must run first,
 * because every other method uses fields that only Start assigns; Started turns true once it has
 * finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The bool type argument is the data type that Initialize takes, and this panel ignores the value.
/// </summary>
public class FitoutEditItemController : UIBaseController<bool>
{
    // PUBLIC
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;
    public override string Name => "FitoutEditItem";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;


    /// <summary>
    /// True when any of the three vector editors reports an infinite slider; the controllers it
    /// reads are created in Start.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return rotationV3Controller.InfiniteSlider || positionV3Controller.InfiniteSlider ||
               scaleV3Controller.InfiniteSlider;
    }


    // UI ELEMENTS
    private Button AddItemTabBtn;
    private Button EditItemTabBtn;
    private VisualElement ItemSelectedContainer;
    private TextField ChangeIdField;
    private TextField ChangeDescriptionField;
    private VisualElement MovieContainer;
    private Button MovieSettingsBtn;
    private Button EditBookBtn;
    private VisualElement PositionV3;
    private VisualElement RotationV3;
    private VisualElement ScaleV3;
    private Button ApplyBtn;
    private Button ResetBtn;
    private Button RemoveItemBtn;
    /// <summary>
    /// The button's text as loaded from the UXML, kept in Start and later used as a composite
    /// format string whose only argument is the selected item name.
    /// </summary>
    private string RemoveItemBtnTemplate;
    private Button DuplicateItemBtn;
    private string DuplicateItemBtnTemplate;
    /// <summary>
    /// Found in the add-item container, but Start moves it into the item file browser's container.
    /// </summary>
    public Toggle CameraToggle { get; private set; }

    public DropdownField SelectItemDrop { get; private set; } // Select_Item_Drop
    public DropdownField EditVideoInputDrop { get; private set; }
    public DropdownField EditNdiInputDrop { get; private set; }
    public FileBrowser_UI MovieFileBrowser { get; private set; }
    public Slider MovieStartTime { get; private set; }
    public ImageController ImageController { get; private set; }
    private Label PlaceLabel;
    public Toggle FreezeToggle { get; private set; }

    // PERSONALES
    public TabController tabController { get; private set; }
    public VectorController positionV3Controller { get; private set; }
    public VectorController rotationV3Controller { get; private set; }
    public VectorController scaleV3Controller { get; private set; }
    public ItemFileBrowser_UI AddItem { get; private set; }


    // EVENTS
    public event Action<bool> OnCameraValueChanged;
    /// <summary>
    /// The item returned by the handler is not used by the invocation in Start.
    /// </summary>
    public event Func<string, GaldaNex.Item> OnItemSelected;
    public event Action<string> OnChangeIdFieldChanged;
    public event Action<string> OnChangeDescriptionFieldChanged;
    public event Action<string> OnEditVideoInputDropChanged;
    public event Action<string> OnEditNdiInputDropChanged;
    public event Action<string> OnMoviePathSelected;
    public event Action<float> OnMovieStartTime;
    public event Action OnMovieSettingsButton;
    public event Action OnEditBookButton;
    public event Action<bool> OnFreezeValueChanged;
    public event Action<Vector3> OnPositionChanged;
    public event Action<Vector3> OnRotationChanged;
    public event Action<Vector3> OnScaleChanged;
    public event Action OnApplyButton;
    public event Action OnResetButton;
    public event Action OnRemoveItemButton;
    public event Action OnDuplicateItemButton;
    public event Action<bool> OnCoordinateButtonClicked;

    /// <summary>
    /// Drops the handlers of the listed events, then disposes the image controller before the base
    /// class.
    /// </summary>
    public override void Dispose()
    {
        OnCameraValueChanged = null;
        OnItemSelected = null;
        OnChangeIdFieldChanged = null;
        OnChangeDescriptionFieldChanged = null;
        OnEditVideoInputDropChanged = null;
        OnEditNdiInputDropChanged = null;
        OnMoviePathSelected = null;
        OnMovieStartTime = null;
        OnMovieSettingsButton = null;
        OnFreezeValueChanged = null;
        OnPositionChanged = null;
        OnRotationChanged = null;
        OnScaleChanged = null;
        OnApplyButton = null;
        OnResetButton = null;
        OnRemoveItemButton = null;
        OnDuplicateItemButton = null;
        OnCoordinateButtonClicked = null;
        ImageController.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Set only after base.Start has returned, so other code can check it before touching the
    /// controls.
    /// </summary>
    public bool Started { get; protected set; }

    private void Start()
    {
        /* init tabs and containers */
        AddItemTabBtn = document.rootVisualElement.Q<Button>("add-item_tab");
        EditItemTabBtn = document.rootVisualElement.Q<Button>("edit-item_tab");

        var AddItemContainer = document.rootVisualElement.Q<VisualElement>("add-item-container");
        var EditItemContainer = document.rootVisualElement.Q<VisualElement>("edit-item-container");
        // Each tab button is paired with the container it shows.
        tabController = new TabController((AddItemTabBtn, AddItemContainer), (EditItemTabBtn, EditItemContainer));


        /* Add Item Tab */
        var itemFileBrowserDocument = AddItemContainer.Q<TemplateContainer>("UXML_ItemFileBrowser");
        AddItem = new ItemFileBrowser_UI(itemFileBrowserDocument);
        CameraToggle = AddItemContainer.Q<Toggle>("camera_check");
        CameraToggle.RegisterValueChangedCallback(evt => OnCameraValueChanged?.Invoke(evt.newValue));
        // Inserting at childCount - 1 places the toggle just before the browser container's last
        // child, and reparents it out of the add-item container.
        AddItem.Container.Insert(AddItem.Container.childCount - 1, CameraToggle);

        ItemSelectedContainer = document.rootVisualElement.Q<VisualElement>("item-selected-container");

        SelectItemDrop = document.rootVisualElement.Q<DropdownField>("select-item_drop");

        // "None" is the value that UpdateSelectedContainer treats as no selection.
        SelectItemDrop.choices = new List<string>() { "None", "Test item" };
        // On a user change, the remove and duplicate labels and the container are refreshed first,
        // and listeners are then told the new name.
        SelectItemDrop.RegisterValueChangedCallback(evt =>
        {
            UpdateSelectedContainer();
            OnItemSelected?.Invoke(evt.newValue);
        });

        ChangeIdField = document.rootVisualElement.Q<TextField>("change-id_field");
        ChangeIdField.RegisterValueChangedCallback(evt => OnChangeIdFieldChanged?.Invoke(evt.newValue));

        ChangeDescriptionField = document.rootVisualElement.Q<TextField>("change-description_field");
        ChangeDescriptionField.RegisterValueChangedCallback(evt => OnChangeDescriptionFieldChanged?.Invoke(evt.newValue));


        /* Edit Item Tab */
        EditVideoInputDrop = document.rootVisualElement.Q<DropdownField>("edit-input_drop");
        EditVideoInputDrop.RegisterValueChangedCallback(evt => OnEditVideoInputDropChanged?.Invoke(evt.newValue));

        EditNdiInputDrop = document.rootVisualElement.Q<DropdownField>("ndi-input_drop");
        EditNdiInputDrop.RegisterValueChangedCallback(evt => OnEditNdiInputDropChanged?.Invoke(evt.newValue));

        MovieContainer = document.rootVisualElement.Q<VisualElement>("movie-container");
        var movieFileBrowserContainer = MovieContainer.Q<VisualElement>("movie-path-container");
        
        MovieFileBrowser =
            new FileBrowser_UI(movieFileBrowserContainer, "Choose an movie", "Movie Files", Constants.VideoExt);
        MovieFileBrowser.OnOpenFile += file => OnMoviePathSelected?.Invoke(file);



        MovieStartTime = MovieContainer.Q<Slider>("movie-start-time");
        MovieStartTime.RegisterValueChangedCallback(evt => OnMovieStartTime?.Invoke(evt.newValue));

        MovieSettingsBtn = MovieContainer.Q<Button>("movie-settings_btn");
        MovieSettingsBtn.RegisterCallback<ClickEvent>(evt => OnMovieSettingsButton?.Invoke());

        // The image template is looked up across the whole document, and the panel's Name is
        // passed to its controller.
        var j = document.rootVisualElement.Q<TemplateContainer>("ImageDocument");
        ImageController = new ImageController(j, Name);
        // Lets the image controller's apply-on-object switch drive the freeze toggle, just as the
        // movie and image branches of ResetItem do.
        ImageController.OnImageOnObjectToggle += ShowFreezeToggle;
        ImageController.DisplayPath(false);

        EditBookBtn = document.rootVisualElement.Q<Button>("edit-book_btn");
        EditBookBtn.RegisterCallback<ClickEvent>(evt => OnEditBookButton?.Invoke());

        FreezeToggle = document.rootVisualElement.Q<Toggle>("freeze_check");
        FreezeToggle.RegisterValueChangedCallback(evt => OnFreezeValueChanged?.Invoke(evt.newValue));


        PlaceLabel = document.rootVisualElement.Q<Label>("place_label");

        PositionV3 = document.rootVisualElement.Q<VisualElement>("position_v3");
        positionV3Controller = new VectorController(VectorController.VectorType.Vector3, PositionV3);
        positionV3Controller.OnVectorChanged += vector => OnPositionChanged?.Invoke(vector);
        // Only the position editor forwards coordinate button clicks.
        positionV3Controller.OnCoordinateButtonClicked += value => OnCoordinateButtonClicked?.Invoke(value);

        RotationV3 = document.rootVisualElement.Q<VisualElement>("rotation_v3");
        rotationV3Controller = new VectorController(VectorController.VectorType.Vector3, RotationV3, false, false, true);
        rotationV3Controller.OnVectorChanged += vector => OnRotationChanged?.Invoke(vector);

        ScaleV3 = document.rootVisualElement.Q<VisualElement>("scale_v3");
        scaleV3Controller = new VectorController(VectorController.VectorType.Vector3, ScaleV3, false, true);
        scaleV3Controller.OnVectorChanged += vector => OnScaleChanged?.Invoke(vector);

        ApplyBtn = document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>(evt => OnApplyButton?.Invoke());

        ResetBtn = document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt => OnResetButton?.Invoke());

        RemoveItemBtn = document.rootVisualElement.Q<Button>("remove-item_btn");
        RemoveItemBtn.RegisterCallback<ClickEvent>(evt => OnRemoveItemButton?.Invoke());
        // Captured before UpdateSelectedContainer first rewrites the text, so the unformatted
        // pattern is kept.
        RemoveItemBtnTemplate = RemoveItemBtn.text;

        DuplicateItemBtn = document.rootVisualElement.Q<Button>("duplicate-item_btn");
        DuplicateItemBtn.RegisterCallback<ClickEvent>(evt => OnDuplicateItemButton?.Invoke());
        DuplicateItemBtnTemplate = DuplicateItemBtn.text;



        // base.Start runs only after every field above has been assigned.
        base.Start();
        Started = true;
    }

    /// <summary>
    /// Clears the add-item browser, checks the camera toggle, and shows a blank default item
    /// through ResetItem(null).
    /// </summary>
    public override void Initialize(bool data = false)
    {
        AddItem.Reset();
        CameraToggle.value = true;
        ResetItem(null);
    }

    /// <summary>
    /// A null item is replaced by a new default Item, so the controls show that item's default
    /// values.
    /// </summary>
    public void ResetItem(GaldaNex.Item item)
    {
        if (item == null)
        {
            item = new GaldaNex.Item();
        }

        ChangeIdField.value = item.id;
        // The id can be edited for every item type except VIDEO and NDI.
        ChangeIdField.isReadOnly = (item.type == GaldaNex.ItemType.VIDEO || item.type == GaldaNex.ItemType.NDI) ;
        ChangeDescriptionField.value = item.description;
        // The freeze toggle starts visible and unchecked; the MOVIE and IMAGE branches below may
        // then check and hide it. Assigning value raises OnFreezeValueChanged when the value
        // actually changes.
        FreezeToggle.style.display = DisplayStyle.Flex;
        FreezeToggle.value = false;
        positionV3Controller.ResetGlobalCoordinate();
        positionV3Controller.SetValue(item.place.pos);
        rotationV3Controller.SetValue(item.place.rot);
        scaleV3Controller.SetValue(item.place.scale);

        // The image panel is hidden for every item and shown again only in the IMAGE branch.
        ImageController.Hide();
        if (item.type == GaldaNex.ItemType.MOVIE)
        {
            MovieFileBrowser.Initialize(item.path);
            // Sets the start time without raising OnMovieStartTime, so loading an item does not
            // report it as a user edit: 0 before the range, so the range change raises no event,
            // and the start time after it, so the previous movie's length does not clamp it.
            MovieStartTime.SetValueWithoutNotify(0);
            // A MOVIE item must have a GameObject carrying IVE_Movie, whose Length becomes the
            // slider maximum.
            var m = item.go.GetComponent<IVE_Movie>();
            MovieStartTime.highValue = (float)m.Length;
            MovieStartTime.SetValueWithoutNotify((float)item.movie.movieStartTime);
            // Inside this branch the type test always holds, so the value equals
            // item.movie.applyOnObject.
            bool showFreezeToggle = item.type == GaldaNex.ItemType.MOVIE && item.movie.applyOnObject;
            ShowFreezeToggle(showFreezeToggle);
        }
        else if (item.type == GaldaNex.ItemType.IMAGE)
        {
            ImageController.Show();
            ImageController.Initialize(item.image);
            ShowFreezeToggle(item.image.applyOnObject);
        }

        // Unity's bool conversion is false for a missing or destroyed GameObject. If no IVE_Video
        // is found, the dropdown keeps its previous value.
        if (item.go)
        {
            var go = item.go.GetComponent<IVE_Video>();
            if (go!=null)
            {
                EditVideoInputDrop.SetValueWithoutNotify(go.Result);
            }
        }
        // The NDI dropdown is keyed by the item's id.
        EditNdiInputDrop.SetValueWithoutNotify(item.id);

        // Only the controls for the item's type are shown. For example, a BOOK item shows the
        // edit-book button and hides the video, NDI and movie controls.
        EditVideoInputDrop.style.display = item.type == GaldaNex.ItemType.VIDEO ? DisplayStyle.Flex : DisplayStyle.None;
        EditNdiInputDrop.style.display = item.type == GaldaNex.ItemType.NDI ? DisplayStyle.Flex : DisplayStyle.None;

        MovieContainer.style.display = item.type == GaldaNex.ItemType.MOVIE ? DisplayStyle.Flex :DisplayStyle.None;
        EditBookBtn.style.display = item.type == GaldaNex.ItemType.BOOK ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Shows or hides the place label and the three vector editors together.
    /// </summary>
    public void ShowPlace(bool mode)
    {
        PositionV3.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        RotationV3.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        ScaleV3.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        PlaceLabel.style.display= mode ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Shows or hides the remove and duplicate buttons together.
    /// </summary>
    public void ShowButtons(bool mode)
    {
        RemoveItemBtn.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        DuplicateItemBtn.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Sets the selection from code. SetValueWithoutNotify keeps OnItemSelected from firing, so the
    /// label and container refresh that the dropdown callback would normally do is run here
    /// directly.
    /// </summary>
    public void UpdateSelectedItem(string itemSelected)
    {
        SelectItemDrop.SetValueWithoutNotify(itemSelected);

        UpdateSelectedContainer();
    }

    private void UpdateSelectedContainer()
    {
        // For example, with the text "Remove {0}" and the selection "Chair", the label becomes
        // "Remove Chair".
        RemoveItemBtn.text = string.Format(RemoveItemBtnTemplate, SelectItemDrop.value);
        DuplicateItemBtn.text = string.Format(DuplicateItemBtnTemplate, SelectItemDrop.value);
        // Hidden when the value is null or empty, or equals "None" in any letter case, such as
        // "none" or "NONE".
        ItemSelectedContainer.style.display =
            string.IsNullOrEmpty(SelectItemDrop.value) || SelectItemDrop.value.ToLower() == "None".ToLower()
                ? DisplayStyle.None
                : DisplayStyle.Flex;
    }

    /// <summary>
    /// The logic is inverted: true checks the toggle and hides it, and false unchecks it and shows
    /// it. Because value is assigned directly, OnFreezeValueChanged fires whenever the state
    /// changes.
    /// </summary>
    private void ShowFreezeToggle(bool mode)
    {
        FreezeToggle.value = mode;
        FreezeToggle.style.display = mode ? DisplayStyle.None : DisplayStyle.Flex;
    }
}
