/*
 * Drives a UI Toolkit panel for adding, editing and replacing carousel items. Start looks up named
 * elements in the UIDocument, groups the three tab buttons into a TabController, and wraps the
 * vector inputs in VectorControllers. Each widget change is re-raised as one of this class's
 * public events, so outside code subscribes to events instead of touching widgets. ResetItem
 * pushes an item's values back into the widgets, and OnBackground/OnForeground switch which
 * controls are usable. Start must have run before Initialize, ResetItem, the mode methods or
 * InfiniteSlider, since all of them dereference fields that only Start assigns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using GaldaNex;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// The bool type argument matches the parameter of Initialize, which ignores it.
/// </summary>
public class FitoutCarouselItemController : UIBaseController<bool>
{
    #region Fields

    [SerializeField] UIDocument document;
    [SerializeField] WindowController windowController;
    /// <summary>
    /// Unlike the other vector controllers this one has no public property; it is reachable only
    /// through OnArcPathChanged and InfiniteSlider.
    /// </summary>
    VectorController arcPathV3Controller;

    Button AddItemTabBtn;
    Button EditItemTabBtn;
    Button ReplaceItemTabBtn;

    Button ClickItBtn;

    VisualElement OffsetPosition;
    VisualElement OffsetRotation;
    VisualElement OffsetScale;
    VisualElement ArcPathV3;

    Slider AnimationTimeSlider;

    Button ApplyBtn;
    Button ResetBtn;

    /// <summary>
    /// Holds the remove button's text as authored in the UXML and is used as a format string with
    /// the selected item name as argument 0; if the text were "Remove {0}", choosing "Lamp" would
    /// show "Remove Lamp".
    /// </summary>
    string RemoveItemBtnTemplate;
    #endregion

    #region API
    public override string Name => "FitoutCarouselItem";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    /// <summary>
    /// True when any of the six vector controllers reports InfiniteSlider. Every controller is null
    /// until Start has run, so calling this earlier throws a NullReferenceException.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return ItemRotationController.InfiniteSlider ||
            ItemScaleController.InfiniteSlider ||
            OffsetPositionController.InfiniteSlider ||
            OffsetRotationController.InfiniteSlider ||
            OffsetScaleController.InfiniteSlider ||
            arcPathV3Controller.InfiniteSlider;
    }

    public TabController TabController { get; private set; }

    /// <summary>
    /// A Func event returns only the last subscriber's result; with no subscriber the
    /// null-conditional call yields null, and ResetItem then shows a blank Item.
    /// </summary>
    public event Func<string, Item> OnItemSelected;

    public event Action OnClickItButton;

    public event Action<string> OnChangeIdFieldChanged;
    public event Action<string> OnChangeDescriptionFieldChanged;

    /// <summary>
    /// Arguments are the new slider value first, then the previous one.
    /// </summary>
    public event Action<int, int> OnCarouselPositionChanged;

    public event Action OnEditBookButton;
    public event Action<string> OnEditVideoInputDropChanged;
    public event Action<string> OnEditNdiInputDropChanged;


    public VectorController ItemRotationController { get; private set; }
    public event Action<Vector3> OnItemRotationChanged;

    public VectorController ItemScaleController { get; private set; }
    public event Action<Vector3> OnItemScaleChanged;
    public event Action<Vector3> OnItemScaleBegin;
    public event Action<Vector3> OnItemScaleEnd;

    public VectorController OffsetPositionController { get; private set; }
    public event Action<Vector3> OnOffsetPositionChanged;
    /// <summary>
    /// Forwards the toggle from the offset position controller's coordinate button, the only
    /// controller created with useCoordinateButton true.
    /// </summary>
    public event Action<bool> OnCoordinateButtonClicked;

    public VectorController OffsetRotationController { get; private set; }
    public event Action<Vector3> OnOffsetRotationChanged;

    public VectorController OffsetScaleController { get; private set; }
    public event Action<Vector3> OnOffsetScaleChanged;

    public event Action<Vector3> OnArcPathChanged;

    public event Action<float> OnAnimationTimeChanged;

    public event Action OnApplyButton;
    public event Action OnResetButton;

    public event Action OnRemoveItemButton;
    public VisualElement ItemSelectedContainer { get; private set; }

    public ItemFileBrowser_UI AddItem { get; private set; }

    public DropdownField SelectItemReplaceDrop { get; private set; }
    public ItemFileBrowser_UI ReplaceItem { get; private set; }
    public DropdownField SelectItemDrop { get; private set; }
    public TextField ChangeIdField { get; private set; }
    public TextField ChangeDescriptionField { get; private set; }
    public SliderInt CarouselPosSlider { get; private set; }
    public VisualElement ItemScale { get; private set; }
    public VisualElement ItemRotation { get; private set; }
    public DropdownField EditVideoInputDrop { get; private set; }
    public DropdownField EditNdiInputDrop { get; private set; }
    public Button EditBookBtn { get; private set; }
    public Button RemoveItemBtn { get; private set; }

    /// <summary>
    /// Clears the subscriber lists before base disposal so this controller no longer holds
    /// references to listeners.
    /// </summary>
    public override void Dispose()
    {
        OnItemSelected = null;
        OnClickItButton = null;
        OnChangeIdFieldChanged = null;
        OnChangeDescriptionFieldChanged = null;
        OnCarouselPositionChanged = null;
        OnEditBookButton = null;
        OnEditVideoInputDropChanged = null;
        OnEditNdiInputDropChanged = null;
        OnItemRotationChanged = null;
        OnItemScaleBegin = null;
        OnItemScaleChanged = null;
        OnItemScaleEnd = null;
        OnOffsetPositionChanged = null;
        OnOffsetRotationChanged = null;
        OnOffsetScaleChanged = null;
        OnArcPathChanged = null;
        OnAnimationTimeChanged = null;
        OnApplyButton = null;
        OnResetButton = null;
        OnRemoveItemButton = null;
        base.Dispose();
    }
    /// <summary>
    /// Set only at the very end of Start, after base.Start, so a true value means every widget
    /// field is assigned.
    /// </summary>
    public bool Started { get; protected set; }
    #endregion

    #region APP

    /// <summary>
    /// Queries every widget by name and wires it to its event. The lambdas read fields such as
    /// RemoveItemBtn that are assigned further down; this works because the callbacks only fire on
    /// user changes after Start returns.
    /// </summary>
    void Start()
    {
        AddItemTabBtn = document.rootVisualElement.Q<Button>("add-item_tab");
        EditItemTabBtn = document.rootVisualElement.Q<Button>("edit-item_tab");
        ReplaceItemTabBtn = document.rootVisualElement.Q<Button>("replace-item_tab");

        VisualElement addItemContainer = document.rootVisualElement.Q<VisualElement>("add-item-container");
        VisualElement editItemContainer = document.rootVisualElement.Q<VisualElement>("edit-item-container");
        VisualElement replaceItemContainer = document.rootVisualElement.Q<VisualElement>("replace-item-container");

        // Tab indices follow this order: 0 is add, 1 is edit, 2 is replace, which OnBackground and
        // OnForeground rely on.
        TabController = new TabController(
            (AddItemTabBtn, addItemContainer),
            (EditItemTabBtn, editItemContainer),
            (ReplaceItemTabBtn, replaceItemContainer)
            );


        // The add and replace containers each hold a template with the same name, so querying
        // inside each container picks that container's own copy.
        TemplateContainer addItemForm = addItemContainer.Q<TemplateContainer>("UXML_ItemFileBrowser");
        AddItem = new ItemFileBrowser_UI(addItemForm);

        ItemSelectedContainer = document.rootVisualElement.Q<VisualElement>("item-selected-container");
        SelectItemDrop = document.rootVisualElement.Q<DropdownField>("select-item_drop");
        // Starts with two fixed choices; the value "None" is what the callback below treats as no
        // selection.
        SelectItemDrop.choices = new List<string>() { "None", "Test item" };
        SelectItemDrop.RegisterValueChangedCallback(evt =>
        {
            // Empty or "None" (compared case-insensitively) hides the selected-item details; any
            // other value shows them.
            ItemSelectedContainer.style.display = string.IsNullOrEmpty(evt.newValue) || evt.newValue.ToLower() == "None".ToLower() ? DisplayStyle.None : DisplayStyle.Flex;
            RemoveItemBtn.text = string.Format(RemoveItemBtnTemplate, evt.newValue);
            // Whatever Item the listener returns is loaded into the widgets.
            ResetItem(OnItemSelected?.Invoke(evt.newValue));
        });

        ChangeIdField = document.rootVisualElement.Q<TextField>("change-id_field");
        ChangeIdField.RegisterValueChangedCallback(evt => OnChangeIdFieldChanged?.Invoke(evt.newValue));

        ChangeDescriptionField = document.rootVisualElement.Q<TextField>("change-description_field");
        ChangeDescriptionField.RegisterValueChangedCallback(evt => OnChangeDescriptionFieldChanged?.Invoke(evt.newValue));

        CarouselPosSlider = document.rootVisualElement.Q<SliderInt>("carousel-pos_slider");
        CarouselPosSlider.RegisterValueChangedCallback(evt => OnCarouselPositionChanged?.Invoke(evt.newValue, evt.previousValue));

        EditVideoInputDrop = document.rootVisualElement.Q<DropdownField>("edit-input_drop");
        EditVideoInputDrop.RegisterValueChangedCallback(evt => OnEditVideoInputDropChanged?.Invoke(evt.newValue));

        EditNdiInputDrop = document.rootVisualElement.Q<DropdownField>("ndi-input_drop");
        EditNdiInputDrop.RegisterValueChangedCallback(evt => OnEditNdiInputDropChanged?.Invoke(evt.newValue));

        ItemRotation = document.rootVisualElement.Q<VisualElement>("rotation_carousel");
        // Both rotation controllers pass clampMinAndMaxToByPass true, while the two scale
        // controllers instead enable their reset option.
        ItemRotationController = new VectorController(VectorController.VectorType.Vector3, ItemRotation, useCoordinateButton: false, useReset: false, clampMinAndMaxToByPass: true, useDefaultContainer: false);
        ItemRotationController.OnVectorChanged += vector => OnItemRotationChanged?.Invoke(vector);

        ItemScale = document.rootVisualElement.Q<VisualElement>("scale_v3");
        ItemScaleController = new VectorController(VectorController.VectorType.Vector3, ItemScale, useCoordinateButton: false, useReset: true, useDefaultContainer: false);
        ItemScaleController.OnVectorChanged += vector => OnItemScaleChanged?.Invoke(vector);
        ItemScaleController.OnBeginSlider += vector => OnItemScaleBegin?.Invoke(vector);
        ItemScaleController.OnEndSlider += vector => OnItemScaleEnd?.Invoke(vector);

        EditBookBtn = document.rootVisualElement.Q<Button>("edit-book_btn");
        EditBookBtn.RegisterCallback<ClickEvent>(evt => OnEditBookButton?.Invoke());

        ClickItBtn = document.rootVisualElement.Q<Button>("simulate-click_btn");
        ClickItBtn.RegisterCallback<ClickEvent>(evt => OnClickItButton?.Invoke());

        OffsetPosition = document.rootVisualElement.Q<VisualElement>("position_v3");
        OffsetPositionController = new VectorController(VectorController.VectorType.Vector3, OffsetPosition, useCoordinateButton: true, useReset: false, useDefaultContainer: false);
        OffsetPositionController.OnVectorChanged += vector => OnOffsetPositionChanged?.Invoke(vector);
        OffsetPositionController.OnCoordinateButtonClicked += cond => OnCoordinateButtonClicked?.Invoke(cond);


        OffsetRotation = document.rootVisualElement.Q<VisualElement>("rotation_v3");
        OffsetRotationController = new VectorController(VectorController.VectorType.Vector3, OffsetRotation, useCoordinateButton: false, useReset: false, clampMinAndMaxToByPass: true, useDefaultContainer: false);
        OffsetRotationController.OnVectorChanged += vector => OnOffsetRotationChanged?.Invoke(vector);

        OffsetScale = document.rootVisualElement.Q<VisualElement>("offset-scale_v3");
        OffsetScaleController = new VectorController(VectorController.VectorType.Vector3, OffsetScale, useCoordinateButton: false, useReset: true, useDefaultContainer: false);
        OffsetScaleController.OnVectorChanged += vector => OnOffsetScaleChanged?.Invoke(vector);
        // Shows two decimal places for the offset scale.
        OffsetScaleController.Accuracy = 2;
        // Only X gets a lower bound of 0.1; Y and Z get float.MinValue.
        OffsetScaleController.SetMin(0.1f, float.MinValue, float.MinValue);



        ArcPathV3 = document.rootVisualElement.Q<VisualElement>("arcpath_v3");
        arcPathV3Controller = new VectorController(VectorController.VectorType.Vector3, ArcPathV3, useCoordinateButton: false, useReset: false, useDefaultContainer: false);
        arcPathV3Controller.OnVectorChanged += vector => OnArcPathChanged?.Invoke(vector);

        AnimationTimeSlider = document.rootVisualElement.Q<Slider>("animation-time_slider");
        AnimationTimeSlider.RegisterValueChangedCallback(evt => OnAnimationTimeChanged?.Invoke(evt.newValue));

        ApplyBtn = document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>(evt => OnApplyButton?.Invoke());

        ResetBtn = document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt => OnResetButton?.Invoke());

        RemoveItemBtn = document.rootVisualElement.Q<Button>("remove-item_btn");
        RemoveItemBtn.RegisterCallback<ClickEvent>(evt => OnRemoveItemButton?.Invoke());
        // Read once here, before any selection has rewritten the button text, so the format
        // placeholder is still present.
        RemoveItemBtnTemplate = RemoveItemBtn.text;


        TemplateContainer replaceItemForm = replaceItemContainer.Q<TemplateContainer>("UXML_ItemFileBrowser");
        ReplaceItem = new ItemFileBrowser_UI(replaceItemForm);
        // Both file browsers come from the same template, so the replace copy is relabelled to
        // tell its action apart from adding.
        ReplaceItem.ActionButton.text = "Replace";

        SelectItemReplaceDrop = document.rootVisualElement.Q<DropdownField>("select_replace-item_drop");
        SelectItemReplaceDrop.RegisterValueChangedCallback(evt =>
        {
            // Unlike the select-item dropdown, this comparison with "None" is case-sensitive.
            if(string.IsNullOrEmpty(evt.newValue) || evt.newValue == "None")
            {
                ReplaceItem.Container.style.display = DisplayStyle.None;
                return;
            }

            ReplaceItem.Container.style.display = DisplayStyle.Flex;
            // Each real choice clears the replace form before it is shown.
            ReplaceItem.Reset();
        });

        // Called only after all fields are assigned, then Started is raised.
        base.Start();
        Started = true;
    }
    #endregion

    #region METHODS
    /// <summary>
    /// Ignores data. Clears both file browsers, returns to background mode and loads a blank item,
    /// giving one known starting state.
    /// </summary>
    public override void Initialize(bool data = false)
    {
        AddItem.Reset();
        ReplaceItem.Reset();

        OnBackground();
        ResetItem(null);
    }

    /// <summary>
    /// Loads an item into the widgets. Text fields, the animation slider and both dropdowns use
    /// SetValueWithoutNotify, so their change events do not fire here.
    /// </summary>
    public void ResetItem(Item item)
    {
        // A null item is replaced by a new Item so the widgets show its defaults; item.place and
        // the foreground are then read without null checks.
        item ??= new Item();
        Foreground f = item.foreground;

        ChangeIdField.SetValueWithoutNotify(item.id);
        // Ids are editable only for types other than VIDEO and NDI.
        ChangeIdField.isReadOnly = item.type == ItemType.VIDEO || item.type == ItemType.NDI;
        ChangeDescriptionField.SetValueWithoutNotify(item.description);
        ItemRotationController.SetValue(item.place.rot);
        ItemScaleController.SetValue(item.place.scale);
        OffsetPositionController.SetValue(f.offsetPos);
        // Applied after the offset position value on every load.
        OffsetPositionController.ResetGlobalCoordinate();
        OffsetRotationController.SetValue(f.offsetRot);
        OffsetScaleController.SetValue(f.offsetScale);
        arcPathV3Controller.SetValue(f.arc);
        AnimationTimeSlider.SetValueWithoutNotify(f.animationTime);

        // Uses the Unity object's bool conversion, which is false both for null and for a
        // destroyed object.
        if ((bool)item.go)
        {
            IVE_Video video = item.go.GetComponent<IVE_Video>();
            if(video is not null)
            {
                // Only items with an IVE_Video component update the video dropdown; otherwise it
                // keeps its previous value, hidden unless the type is VIDEO.
                EditVideoInputDrop.SetValueWithoutNotify(video.Result);
            }
        }
        // The NDI dropdown's value is the item id itself.
        EditNdiInputDrop.SetValueWithoutNotify(item.id);
        // Each type shows at most one type-specific control: VIDEO its video input, NDI its NDI
        // input, BOOK the edit-book button; other types show none.
        EditVideoInputDrop.style.display = item.type == ItemType.VIDEO ? DisplayStyle.Flex : DisplayStyle.None;
        EditNdiInputDrop.style.display = item.type == ItemType.NDI ? DisplayStyle.Flex : DisplayStyle.None;
        EditBookBtn.style.display = item.type == ItemType.BOOK ? DisplayStyle.Flex : DisplayStyle.None;
    }

    /// <summary>
    /// Item-level mode: re-enables the add tab and every item-level control, and hides the four
    /// offset groups. It mirrors OnForeground control for control.
    /// </summary>
    public void OnBackground()
    {
        TabController.EnableTab(0);
        RemoveItemBtn.SetEnabled(true);
        EditVideoInputDrop.SetEnabled(true);
        EditNdiInputDrop.SetEnabled(true);
        SelectItemDrop.SetEnabled(true);
        ChangeIdField.SetEnabled(true);
        ChangeDescriptionField.SetEnabled(true);
        CarouselPosSlider.SetEnabled(true);
        ItemRotation.SetEnabled(true);
        ItemScale.SetEnabled(true);
        EditBookBtn.SetEnabled(true);
        EnableForeground(false);
    }

    /// <summary>
    /// Foreground mode: opens the edit tab before disabling the add tab, locks the item-level
    /// controls so only the offset groups can change, then shows those groups.
    /// </summary>
    public void OnForeground()
    {
        TabController.OpenTab(1);
        TabController.DisableTab(0);
        RemoveItemBtn.SetEnabled(false);
        EditVideoInputDrop.SetEnabled(false);
        EditNdiInputDrop.SetEnabled(false);
        SelectItemDrop.SetEnabled(false);
        ChangeIdField.SetEnabled(false);
        ChangeDescriptionField.SetEnabled(false);
        CarouselPosSlider.SetEnabled(false);
        ItemRotation.SetEnabled(false);
        ItemScale.SetEnabled(false);
        EditBookBtn.SetEnabled(false);
        EnableForeground(true);
    }
    /// <summary>
    /// Changes only the display of the four offset groups; enabled states are left to OnBackground
    /// and OnForeground.
    /// </summary>
    public void EnableForeground(bool mode)
    {
        OffsetPosition.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        OffsetRotation.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        OffsetScale.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
        ArcPathV3.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }

    #endregion
}
