/*
 * Makes a slider act as a rate control for an unbounded Value: while the thumb is held away from
 * zero, a loop adds the slider's current offset to Value at a fixed rate. Releasing the mouse
 * snaps the thumb back to zero and cancels the loop. A text field wrapped in FieldController shows
 * Value and can also set it directly, and both paths raise OnInfiniteSliderValueChanged.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using UnityEngine.UIElements;

public class InfiniteSliderController : IDisposable
{
    public float Value { get; protected set; }

    private readonly int frequency;
    private readonly Slider slider;
    private readonly FieldController valueField;

    private CancellationTokenSource cancellationTokenSource;

    private readonly string Format;
    private readonly int Accuracy;

    public event Action<float> OnInfiniteSliderValueChanged;

    public InfiniteSliderController(VisualElement element, float maxDelta, ushort eventsPerSecond = 10, int accuracy = 3)
    {
        Format = $"N{accuracy}";
        Accuracy = accuracy;

        cancellationTokenSource = new CancellationTokenSource();
        
        // Delay in milliseconds between steps, using integer division: 10 events per second gives
        // 100 ms, and 0 throws DivideByZeroException.
        frequency = 1000 / eventsPerSecond;
        
        valueField = new FieldController(element.Q<TextField>("value_field"), Accuracy);
        valueField.OnFieldChanged += (value) =>
        {
            Value = value;
            OnInfiniteSliderValueChanged?.Invoke(Value);
        };

        slider = element.Q<Slider>("infinite_slider");
        slider.lowValue = -maxDelta;
        slider.highValue = maxDelta;
        slider.SetValueWithoutNotify(0);
        slider.RegisterValueChangedCallback(evt =>
        {
            // The loop starts only on the change that moves the thumb off zero; further drags just
            // change the offset the running loop reads. With the thumb at 2 and a 100 ms delay,
            // Value grows by 2 per step, about 20 per second.
            if (evt.previousValue != 0)
                return;

            var token = cancellationTokenSource.Token;
            UniTask.RunOnThreadPool(async () =>
            {
                while(!token.IsCancellationRequested)
                {
                    // The slider and field belong to the UI, so each step returns to the main
                    // thread before touching them, then goes back to the thread pool for the
                    // delay.
                    await UniTask.SwitchToMainThread();
                    Value += slider.value;
                    valueField.SetValue(Value.ToString(Format));
                    OnInfiniteSliderValueChanged?.Invoke(Value);

                    await UniTask.SwitchToThreadPool();
                    // When the token is cancelled during this delay, the wait ends with an
                    // OperationCanceledException, which stops the loop.
                    await UniTask.Delay(frequency, cancellationToken: token);
                }
            });           
        });

        slider.Q("unity-drag-container").RegisterCallback<MouseUpEvent>(evt =>
        {
            slider.SetValueWithoutNotify(0);
            // The running loop keeps the token it captured, so cancelling stops it, and a fresh
            // source is then created for the next drag.
            cancellationTokenSource.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = new CancellationTokenSource();
        });
    }
    /// <summary>
    /// Sets Value and the displayed text; the method itself does not invoke
    /// OnInfiniteSliderValueChanged.
    /// </summary>
    public void SetSliderValue(float value)
    {
        Value = value;
        valueField.SetValue(value.ToString(Format));
    }
    public void Dispose()
    {
        cancellationTokenSource?.Dispose();
    }
}
