/*
 * Turns horizontal mouse drags on one UI element into numeric edits of a text field tied to a
 * vector element. A left-button drag sets the value to the number read at press time plus an
 * offset proportional to how far the cursor has moved since the press. A right-button drag instead
 * starts a timed loop that keeps adding a rate proportional to that distance until the button is
 * released. Both modes share the start position, mouse capture and the begin, changed and end
 * events. Both write through SetValue, which clamps to min and max and updates the text without
 * raising change notifications.
 */
using static Constants;
using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.UIElements;

public class VectorSlide_UIComponent
{
    private VisualElement _clickable;
    private TextField _field;

    private float _oldValue;
    private float _startPosition;
    private float min;
    private float max;

    //mouse cap
    private bool isClicked;

    private float deltaValue;
    private float actualValue;

    private readonly int frequency;
    private CancellationTokenSource cancellationTokenSource;
    private VectorElement _vectorElement;

    public bool infiniteStarted { get; protected set; }
    public event Action<VectorElement> OnBeginSlider;
    public event Action<VectorElement> OnValueChanged;
    public event Action<VectorElement> OnEndSlider;


    public int Accuracy = 3;

    public VectorSlide_UIComponent(VisualElement clickable, TextField field,VectorElement vectorElement, ushort eventsPerSecond = 30)
    {
        _clickable = clickable;
        _field = field;
        min = float.MinValue;
        max = float.MaxValue;
        _vectorElement = vectorElement;
        // Milliseconds between loop ticks, from integer division: the default 30 events per second
        // gives 1000 / 30 = 33 ms, and an eventsPerSecond of zero throws DivideByZeroException.
        this.frequency = 1000 / eventsPerSecond;
        cancellationTokenSource = new CancellationTokenSource();
        // Every press, move and release reaches both handlers of its kind, so each handler checks
        // the button or its own flags and returns when the event is not its own.
        _clickable.RegisterCallback<MouseDownEvent>(OnLeftMouseDown);
        _clickable.RegisterCallback<MouseDownEvent>(OnRightMouseDown);
        _clickable.RegisterCallback<MouseMoveEvent>(OnLeftMouseMove);
        _clickable.RegisterCallback<MouseMoveEvent>(OnRightMouseMove);
        _clickable.RegisterCallback<MouseUpEvent>(OnLeftMouseUp);
        _clickable.RegisterCallback<MouseUpEvent>(OnRightMouseUp);
        
    }

    #region acceleration

    /// <summary>
    /// Each tick moves to the main thread before touching the field and raising events, then goes
    /// back to the thread pool for the delay. Cancelling the token ends the loop either at the loop
    /// check or inside the delay.
    /// </summary>
    private async UniTask StartInfiniteSlide(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {

            await UniTask.SwitchToMainThread();
            if (deltaValue != 0)
            {
                actualValue += deltaValue;
                actualValue = Math.Clamp(actualValue, min, max);
                SetValue(actualValue);
                OnValueChanged?.Invoke(_vectorElement);
            }
            await UniTask.SwitchToThreadPool();
            await UniTask.Delay(frequency,cancellationToken : token);
        }
    }

    #endregion

    #region Methods

    private void OnRightMouseDown(MouseDownEvent evt)
    {
        if (evt.button != (int)MouseButton.RightMouse)
            return;

        MouseCaptureController.CaptureMouse(_clickable); // Force to stay clicked
        infiniteStarted = true;
        _startPosition = Input.mousePosition.x;
        if (!float.TryParse(_field.value, out actualValue))
            actualValue = 0f;

        OnBeginSlider?.Invoke(_vectorElement);
        UniTask.RunOnThreadPool(()=> StartInfiniteSlide(cancellationTokenSource.Token));
    }

    private void OnRightMouseMove(MouseMoveEvent evt)
    {
        if (!infiniteStarted)
        {
            return;
        }

        // The distance from the press point is a rate per tick, not an offset: 100 px to the right
        // adds 0.3 every 33 ms at the default rate, roughly 9 per second.
        deltaValue = (Input.mousePosition.x - _startPosition) * 3e-3f;
    }


    public void OnRightMouseUp(MouseUpEvent evt)
    {
        if (!infiniteStarted)
        {
            return;
        }

        infiniteStarted = false;
        deltaValue = 0;
        MouseCaptureController.ReleaseMouse(_clickable);
        // The cancelled source cannot be reused, so a fresh one is created for the next
        // right-button press to hand to its loop.
        cancellationTokenSource.Cancel();
        cancellationTokenSource?.Dispose();
        cancellationTokenSource = new CancellationTokenSource();
        OnEndSlider?.Invoke(_vectorElement);
    }



    public void OnLeftMouseDown(MouseDownEvent evt)
    {
        if (evt.button != (int)MouseButton.LeftMouse)
            return;

        // A second left press while this drag still holds capture is swallowed instead of
        // restarting the drag from a new point.
        if (isClicked && MouseCaptureController.HasMouseCapture(_clickable))
        {
            evt.StopImmediatePropagation();
            return;
        }

        infiniteStarted = true;
        _startPosition = Input.mousePosition.x;
        if(!float.TryParse(_field.value, out _oldValue))
             _oldValue = 0;
        OnBeginSlider?.Invoke(_vectorElement);
        MouseCaptureController.CaptureMouse(_clickable); // Force to stay clicked
        isClicked = true;
        evt.StopImmediatePropagation();
    }


    public void OnLeftMouseMove(MouseMoveEvent evt)
    {
        if (isClicked && MouseCaptureController.HasMouseCapture(_clickable))
        {
            // This local shadows the field, so left drags never feed the right-button loop; 50 px
            // to the right sets the value to _oldValue + 0.5.
            float deltaValue = (Input.mousePosition.x - _startPosition) * 1.0e-2f;

            if (deltaValue != 0)
            {
                SetValue(_oldValue + deltaValue);
                OnValueChanged?.Invoke(_vectorElement);
            }

            evt.StopImmediatePropagation();
        }
    }

    public void OnLeftMouseUp(MouseUpEvent evt)
    {
        if (!isClicked || !MouseCaptureController.HasMouseCapture(_clickable))
            return;

        MouseCaptureController.ReleaseMouse(_clickable);
        infiniteStarted = false;
        isClicked = false;
        
        // Re-reads the field, so the next left drag starts from the clamped value that is now
        // shown.
        if(!float.TryParse(_field.value, out _oldValue))
            _oldValue = 0;

        evt.StopImmediatePropagation();
        OnEndSlider?.Invoke(_vectorElement);
    }

    /// <summary>
    /// Only later SetValue calls use the new bound; text already in the field is not re-clamped.
    /// </summary>
    public void SetMin(float min) => this.min = min;

    public void SetMax(float max) => this.max = max;

    /// <summary>
    /// Accuracy is the number of decimal places in the "n" format, which also adds group
    /// separators: 1234.5 with Accuracy 3 shows as "1,234.500" in cultures that use commas.
    /// </summary>
    public void SetValue(float value) => _field.SetValueWithoutNotify(Math.Clamp(value, min, max).ToString($"n{Accuracy}"));

    #endregion
}
