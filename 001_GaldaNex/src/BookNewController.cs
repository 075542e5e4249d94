/*
 * Provides the book editing window. Start looks up named elements in the UIDocument and turns each
 * value change or click into a C# event, so a separate listener holds the book logic. Start also
 * creates a VectorController for scale editing. Because Start assigns every control, Initialize
 * and UpdateLabels can only run after it. Initialize fills the controls from a Data snapshot
 * without raising events, and UpdateLabels shows or hides the paper buttons according to which
 * page indices are non-negative. Dispose clears all subscribers before the base cleanup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class BookNewController : UIBaseController<BookNewController.Data>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;
    public event Action<string> OnAddSceneDropChanged;
    public event Action<string> OnAddCarouselDropChanged;
    public event Action<string> OnAddBookIdFieldChanged;
    public event Action OnPreviousPaperBtn;
    public event Action OnNextPaperBtn;
    public event Action OnAddPaperBtn;
    public event Action OnRemovePaperBtn;
    public event Action OnAddImageP2Btn;
    public event Action OnAddImageP3Btn;
    public event Action<Vector2> OnScaleV2Changed;
    public DropdownField AddSceneDrop { get; protected set; }
    public DropdownField AddCarouselDrop { get; protected set; }
    private TextField BookIdField;
    private Label CurrentPaperLabel;
    private string CurrentPaperLabelTemplate;
    private Button PreviousPaperBtn;
    private Button NextPaperBtn;
    private Button AddPaperBtn;
    private Button RemovePaperBtn;
    private Button AddImageP2Btn;
    private Button AddImageP3Btn;
    private VisualElement ScaleV2;
    private VectorController scaleVectorController;
    public Data CurrentData { get; protected set; }
    public override string Name => "BookNew";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    /// <summary>
    /// Reports the scale controller's setting, so this needs Start to have created
    /// scaleVectorController first.
    /// </summary>
    protected override bool InfiniteSlider()
    {
        return scaleVectorController.InfiniteSlider;
    }

    /// <summary>
    /// Nulling each event drops every subscriber, so listeners stop receiving calls and are no
    /// longer referenced from here.
    /// </summary>
    public override void Dispose()
    {
        OnAddSceneDropChanged = null;
        OnAddCarouselDropChanged = null;
        OnAddBookIdFieldChanged = null;
        OnPreviousPaperBtn = null;
        OnNextPaperBtn = null;
        OnAddPaperBtn = null;
        OnRemovePaperBtn = null;
        OnAddImageP2Btn = null;
        OnAddImageP3Btn = null;
        OnScaleV2Changed = null;
        base.Dispose();
    }

    private void Start()
    {
        //add scene dropdown
        AddSceneDrop = Document.rootVisualElement.Q<DropdownField>("add-scene_drop");
        AddSceneDrop.RegisterValueChangedCallback((evt) => 
        {
            OnAddSceneDropChanged?.Invoke(evt.newValue);
        });
        //carousel dropdown
        AddCarouselDrop = Document.rootVisualElement.Q<DropdownField>("add-carousel_drop");
        AddCarouselDrop.RegisterValueChangedCallback((evt) => 
        {
            OnAddCarouselDropChanged?.Invoke(evt.newValue);
        });
        //set bookId text
        BookIdField = Document.rootVisualElement.Q<TextField>("bookid_field");
        BookIdField.RegisterValueChangedCallback((evt) =>
        {
            OnAddBookIdFieldChanged?.Invoke(evt.newValue);
        });
        //current paper label
        CurrentPaperLabel = Document.rootVisualElement.Q<Label>("current-paper_label");
        CurrentPaperLabelTemplate = CurrentPaperLabel.text;
        //paper navigation buttons
        PreviousPaperBtn = Document.rootVisualElement.Q<Button>("previous-paper_btn");
        PreviousPaperBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnPreviousPaperBtn?.Invoke();
        });
        NextPaperBtn = Document.rootVisualElement.Q<Button>("next-paper_btn");
        NextPaperBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnNextPaperBtn?.Invoke();
        });
        //paper modification buttons
        AddPaperBtn = Document.rootVisualElement.Q<Button>("add-paper_btn");
        AddPaperBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnAddPaperBtn?.Invoke();
        });
        RemovePaperBtn = Document.rootVisualElement.Q<Button>("remove-paper_btn");
        RemovePaperBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnRemovePaperBtn?.Invoke();
        });
        //add image buttons
        AddImageP2Btn = Document.rootVisualElement.Q<Button>("add-image-p2_btn");
        AddImageP2Btn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnAddImageP2Btn?.Invoke();
        });
        AddImageP3Btn = Document.rootVisualElement.Q<Button>("add-image-p3_btn");
        AddImageP3Btn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnAddImageP3Btn?.Invoke();
        });
        //set scale
        ScaleV2 = Document.rootVisualElement.Q<VisualElement>("scale_v2");
        // Scale is edited as a two-component vector, and each change is forwarded as a Vector2
        // through OnScaleV2Changed.
        scaleVectorController = new VectorController(VectorController.VectorType.Vector2, ScaleV2, false, true, false, false);
        scaleVectorController.OnVectorChanged += (vector) =>
        {
            OnScaleV2Changed?.Invoke(vector);
        };

        // Runs after all elements are bound, so base logic sees fully assigned controls.
        base.Start();
    }

    /// <summary>
    /// Every value here is set without notify, so filling the window never fires the change events.
    /// Each dropdown gets "None" as its first choice, e.g. scenes ["A","B"] gives ["None","A","B"],
    /// and both selections are reset to "None".
    /// </summary>
    public override void Initialize(Data data)
    {
        BookIdField.SetValueWithoutNotify(data.bookId);
        AddSceneDrop.choices.Clear();
        AddSceneDrop.choices.Add("None");
        foreach (var item in data.scenes)
        {
            AddSceneDrop.choices.Add(item);
        }
        AddCarouselDrop.choices.Clear();
        AddCarouselDrop.choices.Add("None");
        foreach (var item in data.carousels)
        {
            AddCarouselDrop.choices.Add(item);
        }
        AddSceneDrop.SetValueWithoutNotify("None");
        AddCarouselDrop.SetValueWithoutNotify("None");
        scaleVectorController.SetValue(data.scale);
        UpdateLabels(data);
    }

    /// <summary>
    /// A negative page index hides the matching button. For example, frontPage 3 and rearPage 4
    /// give "Remove Current Paper (Page 3 and Page 4)", but if either index is -1 the remove button
    /// is hidden. The data passed in is kept as CurrentData at the end.
    /// </summary>
    public void UpdateLabels(Data data)
    {
        CurrentPaperLabel.text = $"CurrentPaper: {data.currentPaper} of {data.numOfPapers}";
        if(data.frontPage >= 0 && data.rearPage >= 0)
        {
            RemovePaperBtn.text = $"Remove Current Paper (Page {data.frontPage} and Page {data.rearPage})";
            RemovePaperBtn.style.display = DisplayStyle.Flex;
        }
        else
        {
            RemovePaperBtn.style.display = DisplayStyle.None;
        }
        if(data.p2Page >= 0)
        {
            AddImageP2Btn.text = $"Add Image to Page {data.p2Page}";
            AddImageP2Btn.style.display = DisplayStyle.Flex;
        }
        else
        {
            AddImageP2Btn.style.display = DisplayStyle.None;
        }
        if(data.p3Page >= 0)
        {
            AddImageP3Btn.text = $"Add Image to Page {data.p3Page}";
            AddImageP3Btn.style.display = DisplayStyle.Flex;
        }
        else
        {
            AddImageP3Btn.style.display = DisplayStyle.None;
        }
        CurrentData = data;
    }

    /// <summary>
    /// Shows or hides both dropdowns together; they are never toggled separately here.
    /// </summary>
    public void ShowSceneCarouselDrop(bool mode)
    {
        if (mode)
        {
            AddSceneDrop.style.display = DisplayStyle.Flex;
            AddCarouselDrop.style.display = DisplayStyle.Flex;
        }
        else
        {
            AddSceneDrop.style.display = DisplayStyle.None;
            AddCarouselDrop.style.display = DisplayStyle.None;
        }
    }

    /// <summary>
    /// Page fields default to -1, so a fresh Data hides the remove button and both add-image
    /// buttons.
    /// </summary>
    public class Data
    {
        public int currentPaper = 0;
        public int numOfPapers = 0;
        public string bookId = "";
        public List<string> scenes = new List<string>();
        public List<string> carousels = new List<string>();
        public int frontPage = -1;
        public int rearPage = -1;
        public int p2Page = -1;
        public int p3Page = -1;
        /// <summary>
        /// Stored as Vector3 and passed to SetValue, although the scale editor is set up as
        /// Vector2.
        /// </summary>
        public Vector3 scale = Vector3.one;
    }
}
