/*
 * Connects a UI Toolkit scene-editing panel to C# events, so other code can react to the buttons,
 * the name field and the scene dropdown without touching the visual tree. Start looks up each
 * element by name, registers a callback on it and forwards each click or new value to the matching
 * event. A dropdown change also calls Initialize, which copies the selected scene name into the
 * remove button's label and the name field. Dispose clears every subscriber before the base
 * disposal runs.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class FitoutEditSceneController : UIBaseController<bool>
{
    public override string Name => "FitoutEditScene";

    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    private Button AddNewSceneBtn;
    private Button NextSceneBtn;
    private Button ApplyBtn;
    private Button ResetBtn;
    private Button RemoveSceneBtn;
    private string RemoveSceneBtnTemplate;
    private TextField SceneNameField;

    public DropdownField SelectSceneDrop { get; private set; }

    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    void Start()
    {
        // Each lookup uses the element name from the document, so renaming an element in the
        // layout means changing its string here too.
        AddNewSceneBtn = Document.rootVisualElement.Q<Button>("add-scene_btn");
        AddNewSceneBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnAddSceneBtn?.Invoke();
        });

        NextSceneBtn = Document.rootVisualElement.Q<Button>("next-scene_btn");
        NextSceneBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnNextSceneBtn?.Invoke();
        });

        ApplyBtn = Document.rootVisualElement.Q<Button>("apply_btn");
        ApplyBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnApplyBtn?.Invoke();
        });

        ResetBtn = Document.rootVisualElement.Q<Button>("reset_btn");
        ResetBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnResetBtn?.Invoke();
        });

        RemoveSceneBtn = Document.rootVisualElement.Q<Button>("remove-scene_btn");
        RemoveSceneBtn.RegisterCallback<ClickEvent>(evt =>
        {
            OnRemoveSceneBtn?.Invoke();
        });

        // Keeps the button's text as the document first set it, before Initialize replaces the
        // label.
        RemoveSceneBtnTemplate = RemoveSceneBtn.text;

        SceneNameField = document.rootVisualElement.Q<TextField>("scene-name_field");
        SceneNameField.RegisterValueChangedCallback(evt =>
        {
            OnNameChanged?.Invoke(evt.newValue);
        });

        SelectSceneDrop = Document.rootVisualElement.Q<DropdownField>("select-scene_btn");
        SelectSceneDrop.RegisterValueChangedCallback(evt =>
        {
            OnSceneChanged?.Invoke(evt.newValue);
            // Initialize runs after OnSceneChanged, so its handlers still see the previous name in
            // the field. It then sets SceneNameField.value with notification, so choosing
            // "Kitchen" sets the label to "Remove scene - Kitchen" and also raises
            // OnNameChanged("Kitchen") when the field held a different value.
            Initialize();
        });

        // When a Drag Operation is going to start, bring the UIDocument on top.
        windowController.DraggableController.OnBringOnTop += () => UIManager.BringOnTop(this);

        base.Start();
    }

    public event Action OnAddSceneBtn;
    public event Action<string> OnSceneChanged;
    public event Action<string> OnNameChanged;
    public event Action OnNextSceneBtn;
    public event Action OnApplyBtn;
    public event Action OnResetBtn;
    public event Action OnRemoveSceneBtn;

    public override void Dispose()
    {
        // Assigning null to the events from inside the class drops all subscribers, so they are no
        // longer referenced from this controller.
        OnAddSceneBtn = null;
        OnSceneChanged = null;
        OnNameChanged = null;
        OnNextSceneBtn = null;
        OnApplyBtn = null;
        OnResetBtn = null;
        OnRemoveSceneBtn = null;

        base.Dispose();
    }

    /// <summary>
    /// The bool argument is ignored; the displayed values come only from the dropdown's current
    /// selection.
    /// </summary>
    public override void Initialize(bool data = false)
    {
        RemoveSceneBtn.text = $"Remove scene - {SelectSceneDrop.value}";
        SceneNameField.value = SelectSceneDrop.value;
    }
}
