/*
 * Queues message, error, request and wait windows and shows them one after another in a single UI
 * Toolkit window. Each public entry point builds or takes a Data record and appends it to a static
 * list. Once per frame, Update removes the head record and starts a coroutine. That coroutine
 * waits until the window reports hidden, then asks UIManager to show the window and initialize it
 * with the record. Initialize applies the record to the label, progress bar, yes/no container and
 * window frame, using elements that Start looks up, so Start must have run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class MessageController : UIBaseController<MessageController.Data>
{
    /// <summary>
    /// One queued window; the field defaults give a 300 by 200 window titled "Message" with a close
    /// button, no yes/no buttons and no progress bar.
    /// </summary>
    public class Data
    {
        public string Title = "Message";
        public string Text;
        public bool ShowProgressBar;
        public bool ShowCloseButton = true;
        public bool ShowYesNoButton = false;
        public Vector2 Size = new Vector2(300, 200);
        public TextAnchor Align = TextAnchor.UpperLeft;
    }

    /// <summary>
    /// Pending records in arrival order; static, so every MessageController shares it, and only
    /// Update removes entries.
    /// </summary>
    static readonly List<Data> MessageList = new List<Data>();

    [SerializeField]
    protected UIDocument document;

    public override string Name
    {
        get { return "MessageWindow"; }
    }

    public override UIDocument Document
    {
        get { return document; }
    }

    [SerializeField]
    protected WindowController windowController;
    public override WindowController WindowController
    {
        get { return windowController; }
    }

    public static MessageController Instance { get; private set; }

    /// <summary>
    /// Restored on every Initialize, so a font size changed while one message is open does not
    /// carry over to the next.
    /// </summary>
    private readonly float originalFontSize = 14f;

    VisualElement buttonContainer;

    Button Yes, No;
    Label messageLabel;
    ProgressBar progressBar;

    private void Awake()
    {
        // Keeps one instance: a later duplicate destroys only this component, not its GameObject,
        // and Instance keeps pointing at the first.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    protected void Start()
    {
        this.WindowController.CollapseController.EnableCollapseButton(false);
        this.WindowController.CollapseController.ShowCollapseButton(false);
        base.Start();

        messageLabel = document.rootVisualElement.Q<Label>("Message");
        messageLabel.hierarchy.parent.style.width = Length.Percent(100);

        progressBar = document.rootVisualElement.Q<ProgressBar>("ProgressBar");

        buttonContainer = document.rootVisualElement.Q<VisualElement>("button_container");

        /// User Interact
        Yes = buttonContainer.Q<Button>("yes_btn");
        // The window is hidden before the callback runs; because ConfirmCallback is static, the
        // callback invoked is whichever delegate the last Request stored.
        Yes.RegisterCallback<ClickEvent>(evt =>
        {
            UIManager.HideWindow<MessageController>();
            ConfirmCallback?.Invoke(true);
        });

        No = buttonContainer.Q<Button>("no_btn");
        No.RegisterCallback<ClickEvent>(evt =>
        {
            UIManager.HideWindow<MessageController>();
            ConfirmCallback?.Invoke(false);
        });
        /// End
    }

    public override void Initialize(Data data)
    {
        // Setting window
        windowController.CloseWindowController.ShowCloseButton(data.ShowCloseButton);

        // Setting element
        buttonContainer.style.display = data.ShowYesNoButton ? DisplayStyle.Flex : DisplayStyle.None;
        progressBar.style.display = data.ShowProgressBar ? DisplayStyle.Flex : DisplayStyle.None;
        messageLabel.text = data.Text;
        messageLabel.style.unityTextAlign = data.Align;
        messageLabel.style.fontSize = originalFontSize;

        // Setting widpw
        this.WindowController.SetTitleWindow(data.Title);
        this.WindowController.Size = data.Size;

    }

    public void Close()
    {
        UIManager.HideWindow<MessageController>();
    }

    public void SetText(string text) { messageLabel.text = text; }

    public void AddText(string text) { messageLabel.text += text; }

    /// <summary>
    /// Takes a fraction: 0.25 sets the bar value to 25 and formats the title with "P" as a
    /// percentage such as "25.00 %", whose exact form depends on the current culture.
    /// </summary>
    public void ProgressBar(float value)
    {
        progressBar.value = value * 100;
        progressBar.title = value.ToString("P");
    }

    public void ShowProgressBar(bool mode)
    {
        progressBar.style.display = mode ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public void Error(Data data)
    {
        enabled = true;
        MessageList.Add(data);
    }
    /// <summary>
    /// Builds a record with the default title and size and adds it to the shared list directly.
    /// </summary>
    public void Error(string text)
    {
        Data message = new Data()
        {
            Text = text,
            ShowCloseButton = true
        };
        MessageList.Add(message);
    }

    public void Error(string text, Vector2 size, string title = "Error!", TextAnchor align = TextAnchor.UpperLeft)
    {
        Data message = new Data()
        {
            Title = title,
            Text = text,
            Size = size,
            Align = align,
            ShowCloseButton = true
        };
        Error(message);
    }

    public void Message(Data data)
    {
        enabled = true;
        MessageList.Add(data);
    }

    public void Message(string text)
    {
        Data message = new Data()
        {
            Text = text,
        };
        Message(message);
    }

    public void Message(string text, Vector2 size, string title = "Message", TextAnchor align = TextAnchor.UpperLeft)
    {
        Data message = new Data()
        {
            Title = title,
            Text = text,
            Size = size,
            Align = align,
        };
        Message(message);
    }



    public static System.Action<bool> ConfirmCallback;
    /// <summary>
    /// Replaces the single static callback when the request is queued, not when it is shown; with
    /// two requests pending, both button answers go to the one queued last.
    /// </summary>
    public void Request(Data data, System.Action<bool> confirmCallback)
    {
        ConfirmCallback = confirmCallback;

        enabled = true;
        MessageList.Add(data);
    }

    /// <summary>
    /// Request windows hide the close button and show yes/no, so the user answers through a button.
    /// </summary>
    public void Request(string text, System.Action<bool> confirmCallback)
    {
        Data message = new Data()
        {
            Title = "Request",
            Text = text,
            ShowCloseButton = false,
            ShowYesNoButton = true
        };
        Request(message, confirmCallback);
    }

    public void Request(string text, System.Action<bool> confirmCallback, Vector2 size, string title = "Request", TextAnchor align = TextAnchor.UpperLeft)
    {
        Data message = new Data()
        {
            Title = title,
            Text = text,
            ShowCloseButton = false,
            ShowYesNoButton = true,
            Size = size,
            Align = align
        };
        Request(message, confirmCallback);
    }

    public void WaitFor(Data data)
    {
        // Turns the close button off on the caller's own Data object, so the user cannot dismiss a
        // wait window and it is removed by calling Close.
        data.ShowCloseButton = false;
        enabled = true;
        MessageList.Add(data);
    }

    public void WaitFor(string text)
    {
        Data message = new Data()
        {
            Text = text,
            ShowCloseButton = false,
        };
        WaitFor(message);
    }

    public void WaitFor(string text, Vector2 size, string title = "Message", TextAnchor align = TextAnchor.UpperLeft)
    {
        Data message = new Data()
        {
            Title = title,
            Text = text,
            Size = size,
            Align = align,
            ShowCloseButton = false,
        };
        WaitFor(message);
    }

    /// <summary>
    /// Each null yield waits one frame, so this ends after three frames; it does nothing unless a
    /// caller runs it as a coroutine.
    /// </summary>
    public IEnumerator Waiting()
    {
        for (int i = 0; i < 3; i++)
            yield return null;
    }

    /// <summary>
    /// Takes at most one record per frame; each record gets its own coroutine, so several records
    /// can be waiting on IsWindowHide at the same time.
    /// </summary>
    private void Update()
    {
        if (MessageList.Count > 0)
        {
            StartCoroutine(OpenWindow(MessageList[0]));
            MessageList.RemoveAt(0);
        }
    }

    private IEnumerator OpenWindow(Data data)
    {
        // IsWindowHide comes from the base class; waiting on it keeps a new record from replacing
        // a window that is still on screen.
        yield return new WaitUntil(() => IsWindowHide); // Wait until window hide before open again
        UIManager.ShowAndInitializeWindow<MessageController, Data>(data, true);
    }
}
