/*
 * Builds the recording settings panel from a UI Toolkit document: Start looks up each named
 * control, fills dropdowns from the RecordingManager and FFmpegCodec enums, and wires change
 * callbacks that show, hide or enable dependent controls. It then assigns default values so that
 * those callbacks lay out the panel. A coroutine fills the encoder, quality and compression lists
 * later, once FFmpegCodec.Started is true. Each time the close controller raises OnShowWindow, the
 * audio device list is rebuilt from Microphone.devices. GetValues reads the controls back into a
 * RecordingManager.Settings and relies on the fields Start assigns, which Started reports as done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class RecordingController : UIBaseController<bool>
{
    [SerializeField] private UIDocument document;
    [SerializeField] private WindowController windowController;

    private DropdownField audioDevice;

    private DropdownField captureMode;
    private DropdownField saveMode, frameRateMode, sizeMode, encoder, quality, compression;

    private SliderInt framerate, width, height, countDownSeconds;

    private Slider audioDelay;

    private Toggle ui;
    private Toggle cursor;
    private Toggle countDown;
    private Toggle showAdvanced;
    private Label defaultAudioDevice;
    private Label encoderLabel;

    private VisualElement advanced;

    public override UIDocument Document => document;
    public override string Name => "RecordingWindow";
    public override WindowController WindowController => windowController;
    /// <summary>
    /// Set to true only as the last step of Start, after every control field has been assigned and
    /// every callback registered.
    /// </summary>
    public bool Started { get; private set; } = false;

    protected void Start()
    {
        base.Start();

        framerate = Document.rootVisualElement.Q<SliderInt>("framerate");
        // Initial values here use SetValueWithoutNotify, so no change callback runs while the
        // panel is still being wired.
        framerate.SetValueWithoutNotify(30);
        width = Document.rootVisualElement.Q<SliderInt>("width");
        height = Document.rootVisualElement.Q<SliderInt>("height");
        width.SetValueWithoutNotify((int)1920);
        height.SetValueWithoutNotify((int)1080);
        // Forces even dimensions by stepping odd values down by one. Writing .value re-raises this
        // callback, but the new value is even, so the chain stops after one round: 1081 becomes
        // 1080.
        width.RegisterValueChangedCallback(evt =>
        {
            if (evt.newValue %2 != 0)
            {
                width.value = evt.newValue - 1;
            }
        });
        height.RegisterValueChangedCallback(evt =>
        {
            if (evt.newValue %2 != 0)
            {
                height.value = evt.newValue - 1;
            }
        });
        ui = Document.rootVisualElement.Q<Toggle>("ui");
        // This callback reads the cursor field, which is only assigned a few lines below. That is
        // harmless because the SetValueWithoutNotify just after this does not invoke the callback.
        // The cursor toggle is shown and checked only while ui is on; turning ui off hides and
        // clears it.
        ui.RegisterValueChangedCallback(evt => 
        {
            if (evt.newValue)
            {
                cursor.style.display = DisplayStyle.Flex;
                cursor.SetValueWithoutNotify(true);
            }
            else
            {
                cursor.style.display = DisplayStyle.None;
                cursor.SetValueWithoutNotify(false);
            }
        });
        ui.SetValueWithoutNotify(false);
        cursor = Document.rootVisualElement.Q<Toggle>("cursor");
        cursor.SetValueWithoutNotify(false);
        cursor.style.display = DisplayStyle.None;

        countDownSeconds = Document.rootVisualElement.Q<SliderInt>("countDownSeconds");
        countDownSeconds.SetValueWithoutNotify(3);
        countDownSeconds.style.display = DisplayStyle.None;
        countDown = Document.rootVisualElement.Q<Toggle>("countDown");
        countDown.SetValueWithoutNotify(false);
        countDown.RegisterValueChangedCallback(evt => 
        {
            countDownSeconds.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;
        });

        captureMode = Document.rootVisualElement.Q<DropdownField>("captureMode");
        // The choices are built from the CaptureMode names, leaving out RecorderController.
        captureMode.choices.Clear();
        foreach (string mode in Enum.GetNames(typeof(RecordingManager.CaptureMode)))
        {
            // Questo menu non ha più senso
            if (mode != RecordingManager.CaptureMode.RecorderController.ToString())
            {
                captureMode.choices.Add(mode);
            }
        }
        // The captureMode, frameRateMode and sizeMode callbacks run when the defaults are assigned
        // further down, which sets their initial visibility.
        captureMode.RegisterValueChangedCallback(OnCaptureModeChanghed);
        
        saveMode = Document.rootVisualElement.Q<DropdownField>("saveMode");
        saveMode.choices.Clear();
        foreach (var mode in Enum.GetValues(typeof(RecordingManager.SaveMode)))
        {
            saveMode.choices.Add(mode.ToString());
        }

        frameRateMode = Document.rootVisualElement.Q<DropdownField>("frameRateMode");
        frameRateMode.choices.Clear();
        foreach (var mode in Enum.GetValues(typeof(RecordingManager.FrameRateMode)))
        {
            frameRateMode.choices.Add(mode.ToString());
        }
        frameRateMode.RegisterValueChangedCallback(evt => 
        {
            if (Enum.TryParse<RecordingManager.FrameRateMode>(evt.newValue, out var result))
            {
                // The framerate slider is shown only for FrameRateMode.FREE. Values that fail to
                // parse leave the visibility unchanged.
                framerate.style.display = result == RecordingManager.FrameRateMode.FREE ? DisplayStyle.Flex : DisplayStyle.None;
            }
        });

        sizeMode = Document.rootVisualElement.Q<DropdownField>("sizeMode");
        sizeMode.choices.Clear();
        foreach (var mode in Enum.GetValues(typeof(RecordingManager.SizeMode)))
        {
            sizeMode.choices.Add(mode.ToString());
        }
        sizeMode.RegisterValueChangedCallback(evt => 
        {
            if (Enum.TryParse<RecordingManager.SizeMode>(evt.newValue, out var result))
            {
                // Width and height are shown together, only for SizeMode.FREE.
                width.style.display = height.style.display = result == RecordingManager.SizeMode.FREE ? DisplayStyle.Flex : DisplayStyle.None;
            }
        });

        var list = GetAudioDevices();
        defaultAudioDevice = Document.rootVisualElement.Q<Label>("defaultAudioDevice");
        // The first device reported by Microphone.devices is treated as the default. With no
        // devices, the label and the selection are both an empty string.
        defaultAudioDevice.text = list.Count > 0 ? list[0] : "";
        audioDevice = Document.rootVisualElement.Q<DropdownField>("audioDevice");
        audioDevice.choices.Clear();
        audioDevice.choices.Add(defaultAudioDevice.text);
        audioDevice.value = defaultAudioDevice.text;
        // The device dropdown and the label's parent container start hidden.
        audioDevice.style.display = defaultAudioDevice.parent.style.display = DisplayStyle.None;

        audioDelay = Document.rootVisualElement.Q<Slider>("audioDelay");

        advanced = Document.rootVisualElement.Q<VisualElement>("advanced");
        showAdvanced = Document.rootVisualElement.Q<Toggle>("showAdvanced");
        // showAdvanced is disabled by OnCaptureModeChanghed for WindowsGameBar and
        // RecorderController, so the advanced section can only be opened in the Ffmpeg and Screen
        // modes.
        showAdvanced.RegisterValueChangedCallback(evt => advanced.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None);
        encoderLabel = advanced.Q<Label>("encoderLabel");
        encoder = advanced.Q<DropdownField>("encoder");
        quality = advanced.Q<DropdownField>("quality");
        compression = advanced.Q<DropdownField>("compression");

        // Valori di default
        captureMode.value = RecordingManager.CaptureMode.FfmpegCapture.ToString();
        // These assignments use .value, so each registered callback fires. FfmpegCapture strips
        // TRACKS_FRAMES from saveMode before MERGED is chosen, FROM_RENDER_RATE hides framerate,
        // and FROM_WINDOW hides width and height.
        saveMode.value = RecordingManager.SaveMode.MERGED.ToString();
        frameRateMode.value = RecordingManager.FrameRateMode.FROM_RENDER_RATE.ToString();
        sizeMode.value = RecordingManager.SizeMode.FROM_WINDOW.ToString();
        audioDelay.value = (float)0;

        // This runs asynchronously because the encoder data only exists after FFmpegCodec.Started
        // becomes true.
        StartCoroutine(Advanced());

        windowController.CloseWindowController.OnShowWindow += CloseWindowController_OnShowWindow;

        Started = true;
    }

    /// <summary>
    /// Unparseable names are ignored. For a valid mode, the advanced panel is first collapsed and
    /// locked. Because SetValueWithoutNotify skips the showAdvanced callback, the panel is hidden
    /// directly. Each branch then re-enables what that mode supports.
    /// </summary>
    private void OnCaptureModeChanghed(ChangeEvent<string> evt)
    {
        if (Enum.TryParse<RecordingManager.CaptureMode>(evt.newValue, out var result))
        {
            // resetto il pannello avanzato
            showAdvanced.SetValueWithoutNotify(false);

            // disabilito tutto
            showAdvanced.SetEnabled(false);
            advanced.style.display = DisplayStyle.None;

            if (result == RecordingManager.CaptureMode.ScreenCapture)
            {
                saveMode.SetEnabled(true);
                // The Contains check keeps repeated switches to ScreenCapture from adding
                // TRACKS_FRAMES twice.
                if (!saveMode.choices.Contains(RecordingManager.SaveMode.TRACKS_FRAMES.ToString()))
                {
                    saveMode.choices.Add(RecordingManager.SaveMode.TRACKS_FRAMES.ToString());
                }

                showAdvanced.SetEnabled(true);
                audioDelay.SetEnabled(true);
            } 
            else if (result == RecordingManager.CaptureMode.FfmpegCapture)
            {
                saveMode.SetEnabled(true);
                saveMode.choices.Remove(RecordingManager.SaveMode.TRACKS_FRAMES.ToString());
                // If TRACKS_FRAMES was selected, the selection moves to MERGED, because
                // TRACKS_FRAMES was just removed from the list.
                if (saveMode.value == RecordingManager.SaveMode.TRACKS_FRAMES.ToString()) saveMode.value = RecordingManager.SaveMode.MERGED.ToString();

                showAdvanced.SetEnabled(true);
                audioDelay.SetEnabled(true);
            }
            else if (result == RecordingManager.CaptureMode.WindowsGameBar)
            {
                // This mode forces MERGED and disables both the save mode and the audio delay.
                // showAdvanced stays disabled from the reset above.
                saveMode.value = RecordingManager.SaveMode.MERGED.ToString();
                saveMode.SetEnabled(false);
                advanced.style.display = DisplayStyle.None;
                audioDelay.SetEnabled(false);
            }
            else if (result == RecordingManager.CaptureMode.RecorderController)
            {
                saveMode.value = RecordingManager.SaveMode.MERGED.ToString();
                saveMode.SetEnabled(false);
                advanced.style.display = DisplayStyle.None;
                audioDelay.SetEnabled(false);
            }
        }
    }

    IEnumerator Advanced()
    {
        // Yields once per frame until FFmpegCodec.Started is true, then fills the three advanced
        // lists.
        yield return new WaitUntil(() => FFmpegCodec.Started);

        encoder.choices.Clear();
        quality.choices.Clear();
        compression.choices.Clear();

        // When there are no encoders, the lists stay empty and GetValues will parse empty strings
        // for them.
        if (FFmpegCodec.Encoders.Count == 0) {
            Debug.LogError("Non trovo alcune encoder per generare filmati!");
        } else { 
            foreach (var encoderValue in FFmpegCodec.Encoders)
            {
                encoder.choices.Add(encoderValue.CodecName);
            }
            encoder.RegisterValueChangedCallback(evt => 
            {
                var el = FFmpegCodec.Encoders.Find(x => x.CodecName == evt.newValue);
                if (el != null)
                {
                    encoderLabel.text = $"{el.CodecType} encoder: {el.CodecDescription}";
                }
                else
                {
                    encoderLabel.text = $"No encoder found with name {evt.newValue}";
                }
            });
            // The change handler is registered before this assignment, so encoderLabel shows the
            // description of the first encoder right away.
            encoder.value = FFmpegCodec.Encoders[0].CodecName;

            foreach (FFmpegCodec.Level level in Enum.GetValues(typeof(FFmpegCodec.Level)))
            {
                quality.choices.Add(level.ToString());
                compression.choices.Add(level.ToString());
            }
            // Quality and compression share the Level enum as their choices and both start at
            // Medium.
            quality.value = compression.value = FFmpegCodec.Level.Medium.ToString();
        }

        // Setting .value runs the showAdvanced callback, which hides the panel. The explicit hide
        // below also covers the case where the value was already false and no event fires.
        showAdvanced.value = false;
        advanced.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Rebuilds the device choices each time the window is shown. The previous selection is kept if
    /// that device still exists. Otherwise the selection falls back to the first device, or to an
    /// empty string when none are present.
    /// </summary>
    private void CloseWindowController_OnShowWindow()
    {
        var actual = audioDevice.value;

        var list = GetAudioDevices();
        defaultAudioDevice.text = list.Count > 0 ? list[0] : "";
        

        audioDevice.choices.Clear();
        foreach (var value in list)
        {
            audioDevice.choices.Add(value.ToString());
        }

        if (list.Contains(actual))
        {
            audioDevice.value = actual;
        }
        else
        {
            audioDevice.value = defaultAudioDevice.text;
        }
    }

    public override void Initialize(bool data)
    {
    }

    public RecordingManager.Settings GetValues()
    {
        RecordingManager.Settings values = new RecordingManager.Settings()
        {
            size = new Vector2(width.value, height.value),
            framerate = framerate.value,
            cursor = cursor.value,
            ui = ui.value,
            countDown = countDown.value,
            countDownSeconds = countDownSeconds.value,
            audioDelay = audioDelay.value,
            audioDevice = audioDevice.value
        };

        // Enum.TryParse writes the enum's default value on failure. An encoder name that is not a
        // PreferredEncoders member, or the quality and compression values left empty when no
        // encoders were found, therefore give defaults without any error.
        Enum.TryParse<FFmpegCodec.PreferredEncoders>(encoder.value, out values.videoEncoder);
        Enum.TryParse<FFmpegCodec.Level>(quality.value, out values.quality);
        Enum.TryParse<FFmpegCodec.Level>(compression.value, out values.compression);
        // Unlike the encoder fields, the mode fields fall back to the same defaults Start assigns.
        // For example, an empty captureMode value yields FfmpegCapture.
        if (!Enum.TryParse<RecordingManager.CaptureMode>(captureMode.value, out values.captureMode))
        {
            values.captureMode = RecordingManager.CaptureMode.FfmpegCapture;
        }
        if (!Enum.TryParse<RecordingManager.SaveMode>(saveMode.value, out values.saveMode))
        {
            values.saveMode = RecordingManager.SaveMode.MERGED;
        }
        if (!Enum.TryParse<RecordingManager.FrameRateMode>(frameRateMode.value, out values.frameRateMode))
        {
            values.frameRateMode = RecordingManager.FrameRateMode.FROM_RENDER_RATE;
        }
        if (!Enum.TryParse<RecordingManager.SizeMode>(sizeMode.value, out values.sizeMode))
        {
            values.sizeMode = RecordingManager.SizeMode.FROM_WINDOW;
        }
        return values;
    }

    /// <summary>
    /// Copies Microphone.devices into a new list, so callers can use Count and Contains on it.
    /// </summary>
    private List<string> GetAudioDevices()
    {
        List<string> list = new List<string>();
        foreach (string device in Microphone.devices)
        {
            list.Add(device);
        }
        return list;
    }
}
