/*
 * Provides the add-chart window. Start looks up named elements in the UIDocument and forwards
 * their changes and clicks as C# events for a listener to act on. When the chart type is
 * "carousel", the carousel selector and remove button are shown and the name field is hidden; any
 * other type reverses this. Initialize clears both text fields and forces the non-carousel layout.
 * Dispose clears all subscribers before base cleanup.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ChartAddController : UIBaseController<bool>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;
    private Button AddChartBtn;
    private Button RemoveChartBtn;
    public event Action<string> OnChartTypeDropChanged;
    public event Action<string> OnSelectCarouselDropChanged;
    public event Action<string> OnChartNameFieldChanged;
    public event Action<string> OnChartTitleFieldChanged;
    public event Action OnAddChartBtn;
    public event Action OnRemoveChartBtn;
    public DropdownField ChartTypeDrop { get; protected set; }
    public DropdownField SelectCarouselDrop { get; protected set; }
    public TextField ChartNameField { get; protected set; }
    public TextField ChartTitleField { get; protected set; }
    public override string Name => "ChartAdd";

    public override UIDocument Document => document;

    public override WindowController WindowController => windowController;

    public override void Dispose()
    {
        OnChartTypeDropChanged = null;
        OnSelectCarouselDropChanged = null;
        OnChartNameFieldChanged = null;
        OnChartTitleFieldChanged = null;
        OnAddChartBtn = null;
        OnRemoveChartBtn = null;
        base.Dispose();
    }
    
    private void Start()
    {
        //chart types dropfield
        ChartTypeDrop = Document.rootVisualElement.Q<DropdownField>("chart-type_drop");
        ChartTypeDrop.RegisterValueChangedCallback((evt) =>
        {
            OnChartTypeDropChanged?.Invoke(evt.newValue);
            // These three checks lowercase the value, so "Carousel" and "carousel" both switch to
            // carousel layout. RenameAddChartBtn, below, compares case-sensitively.
            ChartNameField.style.display = evt.newValue.ToLower() == "carousel" ? DisplayStyle.None : DisplayStyle.Flex;
            SelectCarouselDrop.style.display = evt.newValue.ToLower() == "carousel" ? DisplayStyle.Flex : DisplayStyle.None;
            RemoveChartBtn.style.display = evt.newValue.ToLower() == "carousel" ? DisplayStyle.Flex : DisplayStyle.None;
            // Runs after the event and the layout change, so the button text matches the new
            // selection.
            RenameAddChartBtn(evt.newValue);
        });
        //select carousel
        SelectCarouselDrop = Document.rootVisualElement.Q<DropdownField>("select-carousel_drop");
        SelectCarouselDrop.RegisterValueChangedCallback((evt) =>
        {
            OnSelectCarouselDropChanged?.Invoke(evt.newValue);
            // Passes the selected carousel's value, not the chart type, so the add button text
            // follows the exact-match rule in RenameAddChartBtn.
            RenameAddChartBtn(evt.newValue);
        });
        //chart name field
        ChartNameField = Document.rootVisualElement.Q<TextField>("chart-name_field");
        ChartNameField.RegisterValueChangedCallback((evt) =>
        {
            OnChartNameFieldChanged?.Invoke(evt.newValue);
        });
        //chart title field
        ChartTitleField = Document.rootVisualElement.Q<TextField>("chart-title_field");
        ChartTitleField.RegisterValueChangedCallback((evt) =>
        {
            OnChartTitleFieldChanged?.Invoke(evt.newValue);
        });
        //buttons
        AddChartBtn = Document.rootVisualElement.Q<Button>("add-chart_btn");
        AddChartBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnAddChartBtn?.Invoke();
        });
        RemoveChartBtn = Document.rootVisualElement.Q<Button>("remove-chart_btn");
        RemoveChartBtn.RegisterCallback<ClickEvent>((evt) =>
        {
            OnRemoveChartBtn?.Invoke();
        });
        // Called last so base setup runs with every control already assigned.
        base.Start();
    }

    /// <summary>
    /// Leaves ChartTypeDrop's value unchanged. The add button text follows that current value,
    /// while the layout is forced to the non-carousel form.
    /// </summary>
    public override void Initialize(bool data = false)
    {
        ChartNameField.SetValueWithoutNotify("");
        ChartTitleField.SetValueWithoutNotify("");
        RenameAddChartBtn(ChartTypeDrop.value);
        ChartNameField.style.display = DisplayStyle.Flex;
        RemoveChartBtn.style.display = DisplayStyle.None;
        SelectCarouselDrop.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Only the exact string "Carousel" gives the carousel text; any other value, including
    /// "carousel", gives "Add New Chart". The remove button text is the same on every call.
    /// </summary>
    private void RenameAddChartBtn(string chartType)//carousel else
    {
        AddChartBtn.text = chartType == "Carousel" ?
            "Add selected Carousel to Data" :
            "Add New Chart";
        RemoveChartBtn.text = "Remove selected Carousel from Data";
    }
}
