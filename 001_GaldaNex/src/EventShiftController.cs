/*
 * Runs a confirm/cancel dialog that collects a time shift from a slider running from -60 to 60,
 * plus eight checkbox flags. Start looks up the elements by name. The apply and cancel buttons
 * each hide the window and then raise their event with a Data snapshot built by GetResult.
 * Initialize puts the slider back to 0 and clears every toggle, so values left from an earlier use
 * do not carry into the next one.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System;

public class EventShiftController : UIBaseController<bool> {
    /// <summary>
    /// Snapshot passed to OnApplyButton and OnCancelButton. Condition always holds eight entries,
    /// matching the Condition toggles by index.
    /// </summary>
    public class Data {
        public bool Confirmed;
        public bool[] Condition = new bool[8];
        public float ShiftTime;
    }

    [SerializeField]
    private UIDocument document;
    [SerializeField]
    private WindowController windowController;


    private Button ApplyButton;
    private Button CancelButton;
    private Slider ShiftTime;
    /// <summary>
    /// Filled by index in Start from elements named condition_0 to condition_7, and GetResult reads
    /// them back in that same order.
    /// </summary>
    private readonly Toggle[] Condition = new Toggle[8];

    public override string Name => "EventManagement";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    public event Action<Data> OnApplyButton;
    public event Action<Data> OnCancelButton;
    private void Start()
    {
        //Button
        {
            ApplyButton = Document.rootVisualElement.Q<Button>("apply_btn");
            ApplyButton.RegisterCallback<ClickEvent>((evt) =>
            {
                // The window is hidden before subscribers run, so a handler that reopens or
                // reinitializes it acts after the hide.
                UIManager.HideWindow<EventShiftController>(this);
                OnApplyButton?.Invoke(GetResult(true));
            });
            CancelButton = Document.rootVisualElement.Q<Button>("cancel_btn");
            CancelButton.RegisterCallback<ClickEvent>((evt) =>
            {
                UIManager.HideWindow<EventShiftController>(this);
                OnCancelButton?.Invoke(GetResult(false));
            });
        }
        //Slider
        {
            ShiftTime = Document.rootVisualElement.Q<Slider>("shiftTime");
            // The range is set in code rather than taken from the layout, so the reported
            // ShiftTime stays within -60 to 60.
            ShiftTime.lowValue = -60;
            ShiftTime.highValue = 60;
        }

        //Toggle
        {
            Condition[0] = Document.rootVisualElement.Q<Toggle>("condition_0");
            Condition[1] = Document.rootVisualElement.Q<Toggle>("condition_1");
            Condition[2] = Document.rootVisualElement.Q<Toggle>("condition_2");
            Condition[3] = Document.rootVisualElement.Q<Toggle>("condition_3");
            Condition[4] = Document.rootVisualElement.Q<Toggle>("condition_4");
            Condition[5] = Document.rootVisualElement.Q<Toggle>("condition_5");
            Condition[6] = Document.rootVisualElement.Q<Toggle>("condition_6");
            Condition[7] = Document.rootVisualElement.Q<Toggle>("condition_7");

            foreach (Toggle toggle in Condition)
            {
                // Pushes each toggle's content to the end of its row. It also stops the element at
                // index 2 of the toggle's query results from growing and gives it a minimum width
                // of 50.
                VisualElement root = toggle;
                root.style.justifyContent = Justify.FlexEnd;
                VisualElement ve = root.Query().AtIndex(2);
                ve.style.flexGrow = 0;
                ve.style.minWidth = 50;
            }
        }
        base.Start();
    }
    public override void Initialize(bool data)
    {
        ShiftTime.value = 0f;
        foreach (Toggle condition in Condition)
        {
            condition.value = false;
        }
    }

    public override void Dispose() {
        OnApplyButton = null;
        OnCancelButton = null;
        base.Dispose();
    }
    /// <summary>
    /// Builds a new Data on each call. ShiftTime is copied in both cases, but the toggles are read
    /// only when confirmed. A cancel result therefore keeps all eight flags false from the array
    /// initializer.
    /// </summary>
    public Data GetResult(bool confirmed) {
        Data result = new Data {
            Confirmed = confirmed,
            ShiftTime = ShiftTime.value
        };
        if (!confirmed) { 
            return result; 
        }
        for (int i = 0; i < 8; i++)
        {
            result.Condition[i] = Condition[i].value;
        }
        return result;
    }
}
