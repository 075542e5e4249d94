/*
 * Singleton MonoBehaviour that runs a recording session. It reads Settings from the
 * RecordingController window and prepares the screen, cursor and UI for capture. It then enables
 * and starts the single recorder component chosen by captureMode, and afterwards stops it and
 * restores the window, cursor and screensaver. Start and stop run as coroutines. Stopping is a
 * handshake: this class sets Stopping, then waits until the active recorder clears it. FFmpeg
 * error lines and nonzero exit codes trigger an error stop, and quitting is delayed until any
 * recording has been stopped.
 */
using Crosstales;
using LinearMixer;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Linq.Dynamic;
using UnityEngine;
using UnityEngine.Audio;
using static RecordingManager;

public class RecordingManager : MonoBehaviour
{
    public enum CaptureMode
    {
        FfmpegCapture,
        ScreenCapture,
        WindowsGameBar,
        RecorderController,
    }

    public enum SaveMode
    {
        MERGED,
        TRACKS,
        TRACKS_FRAMES,
    }

    public enum FrameRateMode
    {
        FREE,
        FROM_RENDER_RATE,
    }

    public enum SizeMode
    {
        FREE,
        FROM_WINDOW,
        FULLSCREEN,
    }

    /// <summary>
    /// Replaced wholesale by RecordingController.GetValues at startup and at every recording start.
    /// Init then overwrites framerate and size according to their modes.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public CaptureMode captureMode;
        public SaveMode saveMode;

        public bool cursor;
        public bool ui;

        public string audioDevice;
        public float audioDelay;
        public bool countDown;

        /// <summary>
        /// Only FROM_RENDER_RATE causes Init to overwrite framerate; FREE keeps the stored value.
        /// </summary>
        public FrameRateMode frameRateMode = FrameRateMode.FROM_RENDER_RATE;
        /// <summary>
        /// FROM_WINDOW and FULLSCREEN overwrite size in Init, and FREE and FULLSCREEN also resize
        /// the window to it.
        /// </summary>
        public SizeMode sizeMode = SizeMode.FROM_WINDOW;
        public int framerate = 30;
        public Vector2 size = new Vector2(1920, 1080);
        public int countDownSeconds = 3;
        public FFmpegCodec.PreferredEncoders videoEncoder = FFmpegCodec.PreferredEncoders.hevc_nvenc;
        public FFmpegCodec.Level quality = FFmpegCodec.Level.Medium;
        public FFmpegCodec.Level compression = FFmpegCodec.Level.Medium;
    }

    public AudioMixer MainMixer = default;

    [SerializeField]
    private UnityEngine.UIElements.PanelSettings panelSettings = default;

    public ScreenCapture_Recorder ScreenCapture_Recorder;
    public FFmpeg_Recorder FFmpeg_Recorder;
    public WindowsGameBar_Recorder GameBar_Recorder;

    public Settings CurrentSettings = new Settings();
    public Texture2D cursorTexture;
    private Texture2D blankCursor;

    private RecordingController recordingController;

    public AudioMixerGroup MasterGroup => GetGroup("Master");
    public AudioMixerGroup RecordingGroup => GetGroup("RecordingGroup");
    /// <summary>
    /// Returns the first group whose name matches, or null when none does.
    /// </summary>
    public AudioMixerGroup GetGroup(string name) => MainMixer.FindMatchingGroups(name).FirstOrDefault();
    /// <summary>
    /// Maps a gain from −20 to +20 dB onto a group named by a 10 dB band index, plus a linear
    /// volume for the remainder. The band is floor((gain+10)/10), giving indices −1 to 3, and the
    /// remainder always lies in [−10, 0) dB, so the volume falls between about 0.316 and just under
    /// 1. Example: 5 dB gives band 1, remainder −5 dB, volume 10^(−5/20) ≈ 0.562.
    /// </summary>
    public (AudioMixerGroup mixerGroup, float volume) GetGroup(float gainDb)
    {
        if (gainDb < -20f || gainDb > 20f) { throw new ArgumentOutOfRangeException(nameof(gainDb), "Gain must be between -20 and 20 dB"); }

        int bandIndex = Mathf.FloorToInt((gainDb + 10f) / 10f);
        float remainder = gainDb - (bandIndex * 10);

        float linearGain = Mathf.Pow(10f, remainder / 20f);

        AudioMixerGroup mixer = GetGroup(bandIndex.ToString());

        // If the band's group is missing, this falls back to RecordingGroup at unity volume and
        // drops the requested gain.
        if (mixer == null)  { return (RecordingGroup, 1f); }
        
        return (mixer, linearGain);
    }

    /// <summary>
    /// Rounds the stored float size to whole pixels; for example, 1919.6 becomes 1920.
    /// </summary>
    public Vector2Int Size => new Vector2Int(Mathf.RoundToInt(CurrentSettings.size.x), Mathf.RoundToInt(CurrentSettings.size.y));
    public string FfmpegPath => Path.Combine(Application.streamingAssetsPath, "ffmpeg", "ffmpeg.exe");
    /// <summary>
    /// The VSLRecordings folder sits beside the folder that Application.dataPath points to.
    /// </summary>
    public string RecordingFolder => Path.GetFullPath(Path.Combine(Application.dataPath, "../VSLRecordings"));
    /// <summary>
    /// Every read rescans the folder, so the number stays the same until a movie_N directory with
    /// that number exists.
    /// </summary>
    public string MoviePath => Path.Combine(RecordingFolder, $"{prefix}_{Wildcard()}");
    public static RecordingManager Instance { get; private set; }

    protected void Awake()
    {
        // A second instance destroys only this component, not its GameObject, and leaves Instance
        // pointing at the first.
        if (RecordingManager.Instance != null && RecordingManager.Instance != this) { Destroy(this); }
        else { RecordingManager.Instance = this; }
    }

    /// <summary>
    /// Runs as a coroutine so it can wait for the RecordingController window to report Started
    /// before reading its values.
    /// </summary>
    private IEnumerator Start()
    {
        Application.wantsToQuit += WantsToQuit;

        CreateBlankCursor();

        OnCountDownFinished += () => { Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto); };
        // Any FFmpeg error line, or any nonzero exit, requests an OnError stop. Outside a
        // recording, StopRecording returns at once.
        FFmpeg.OnProcessError += (string _) => aco();
        FFmpeg.OnProcessExit += (int code) => { if (code != 0) { aco(); } };

        Directory.CreateDirectory(RecordingFolder);

        // Recorders start disabled; InternalStartRecording enables one at a time.
        DiasableAll();

        recordingController = UIManager.GetWindowController<RecordingController>();
        yield return new WaitUntil(() => recordingController.Started);

        CurrentSettings = recordingController.GetValues();

        yield return null;
    }

    /// <summary>
    /// Stays false until QuittingCoroutine has finished stopping.
    /// </summary>
    bool ReadyToQuit;

    /// <summary>
    /// The first quit request is refused while QuittingCoroutine stops any recording. That
    /// coroutine then calls Application.Quit again, and this time the hook returns true.
    /// </summary>
    private bool WantsToQuit()
    {
        WindowsMessageBox.Close();
        UnityWindows.ResetStyle();

        StartCoroutine(QuittingCoroutine());
        return ReadyToQuit;
    }

    private IEnumerator QuittingCoroutine()
    {
        yield return StartCoroutine(InternalStoptRecording(RecordingState.Stopped));

        ReadyToQuit = true;
        Application.Quit();
    }

    /// <summary>
    /// A 16×16 fully transparent texture, set as a software cursor to hide the pointer during a
    /// countdown.
    /// </summary>
    private void CreateBlankCursor()
    {
        blankCursor = new Texture2D(16, 16, TextureFormat.RGBA32, false);
        Color transparent = new Color(0, 0, 0, 0);
        Color32[] pixels = new Color32[16 * 16];
        for (int i = 0; i < pixels.Length; i++) pixels[i] = transparent;
        blankCursor.SetPixels32(pixels);
        blankCursor.Apply();
    }
    public const string prefix = "movie";

    /// <summary>
    /// Returns one more than the highest N among subfolders named movie_N; for example, movie_3 and
    /// movie_7 give 8. Non-numeric names are skipped. An existing folder with no matches gives 1,
    /// while a missing folder is created and gives 0.
    /// </summary>
    private int Wildcard()
    {
        int number = 0;

        if (!Directory.Exists(RecordingFolder)) { Directory.CreateDirectory(RecordingFolder); return number; }

        string[] directories = Directory.GetDirectories(RecordingFolder);

        foreach (var folder in directories)
        {
            if (int.TryParse(Path.GetFileNameWithoutExtension(folder).Replace($"{prefix}_", ""), out int value))
            {
                if (value > number) { number = value; }
            }
        }

        return number + 1;
    }

    public bool Recording { get; protected set; } = false;
    public RecordingState CurrentRecordingState { get; protected set; } = RecordingState.None;


    public enum RecordingState
    {
        None,
        StartedFromTimeline,
        StartedFromInput,
        Finished,
        OnError,
        Stopped,
    }


    public void StartRecording(RecordingState state) { StartCoroutine(InternalStartRecording(state)); }
    private IEnumerator InternalStartRecording(RecordingState state)
    {
        // Ignored while already recording; it then waits until left Ctrl is released before going
        // on.
        if (Recording) yield break;

        while (isCtrlHeld) yield return null;

        CurrentRecordingState = state;

        PowerScreensaver.Instance.Off();
        Init();

        // Init may resize the window and move the UI. Waiting for the end of frame, and then for
        // the recorder window style, lets those changes take effect before capture starts.
        yield return new WaitForEndOfFrame();

        UnityWindows.SetRecorderStyle();
        yield return new WaitUntil(() => UnityWindows.IsRecorderStyleSet);

        Recording = true;
        switch (CurrentSettings.captureMode)
        {
            case CaptureMode.FfmpegCapture: FFmpeg_Recorder.enabled = true; FFmpeg_Recorder.StartRecording(); break;
            case CaptureMode.ScreenCapture: ScreenCapture_Recorder.enabled = true; ScreenCapture_Recorder.StartRecording(); break;
            case CaptureMode.WindowsGameBar: GameBar_Recorder.enabled = true; GameBar_Recorder.StartRecording(); break;
        }
    }

    public void StopRecording(RecordingState state) { StartCoroutine(InternalStoptRecording(state)); }
    public bool Stopping;
    /// <summary>
    /// Ignored when not recording or while a stop is in progress, so repeated error callbacks cause
    /// only one stop.
    /// </summary>
    private IEnumerator InternalStoptRecording(RecordingState state)
    {
        if (!Recording) { yield break; }
        if (Stopping)
        {
            yield break;
        }

        // The state is stored before the recorder stops, because ScreenCapture_Recorder reads it
        // to decide whether to encode.
        CurrentRecordingState = state;

        Stopping = true;
        UnityWindows.ResetStyle();

        switch (CurrentSettings.captureMode)
        {
            case CaptureMode.FfmpegCapture: FFmpeg_Recorder.StopRecording(); break;
            case CaptureMode.ScreenCapture: ScreenCapture_Recorder.StopRecording(); break;
            case CaptureMode.WindowsGameBar: GameBar_Recorder.StopRecording(); break;
        }

        // Resumes only once the recorder resets Stopping; ScreenCapture_Recorder does so
        // immediately on OnError.
        yield return new WaitUntil(() => !Stopping);

        Recording = false;
        PowerScreensaver.Instance.On();
        DiasableAll();
        // Undoes the UI move made by Init when ui is off.
        panelSettings.targetDisplay = 0;

        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

        // Only error stops show the message box and open the recording log.
        if (state == RecordingState.OnError)
        {
            WindowsMessageBox.Show("Registrazione fallita (vedi errori)", "Informazione", WindowsMessageBox.Type.IconInformation);
            FFmpeg.ShowRecordingLog();
        }
    }

    public void PlayMovie(string movieFile)
    {
        if (File.Exists(movieFile)) { System.Diagnostics.Process.Start(movieFile); }
    }

    public void OpenMovie()
    {
        var filters = new SFB.ExtensionFilter[] { new SFB.ExtensionFilter("Movie Files", "mp4") };

        string[] result = SFB.StandaloneFileBrowser.OpenFilePanel("Registrazioni effettuate", RecordingFolder, filters, false);

        // Only single selection is allowed, so just the first path is used, and an empty result
        // plays nothing.
        if (result.Count() > 0) { PlayMovie(result[0]); }
    }
    private void Init()
    {
        CurrentSettings = recordingController.GetValues();

        // A free render rate defaults to 30; otherwise the forced rate is rounded, for example
        // 59.94 to 60.
        if (CurrentSettings.frameRateMode == FrameRateMode.FROM_RENDER_RATE) { CurrentSettings.framerate = IVE_Main.ForceRenderRate.FreeRate ? 30 : Mathf.RoundToInt(IVE_Main.ForceRenderRate.Rate); }

        switch (CurrentSettings.sizeMode)
        {
            case SizeMode.FREE: SetResolution(); break;
            case SizeMode.FROM_WINDOW: CurrentSettings.size = new Vector2(Screen.width, Screen.height); break;
            // Takes the monitor's current resolution, then applies it through SetResolution.
            case SizeMode.FULLSCREEN: CurrentSettings.size = new Vector2(Screen.currentResolution.width, Screen.currentResolution.height); SetResolution(); break;
        }

        // Without ui, the UI panel is sent to display 1, off display 0.
        if (!CurrentSettings.ui) { panelSettings.targetDisplay = 1; }

        // The blank cursor is removed again by OnCountDownFinished or at stop.
        if (CurrentSettings.countDown) { Cursor.SetCursor(blankCursor, Vector2.zero, CursorMode.ForceSoftware); }
    }

    private void SetResolution() { UIManager.GetWindowController<ScreenResolutionController>().SetScreenResolution(Size); }

    public bool CountingDown { get; protected set; } = false;
    public Action OnCountDownFinished;
    /// <summary>
    /// Clamps seconds to 0–10 and shows one number per second; for example, 3 shows 3, 2, 1 over
    /// about three seconds, and 0 finishes at once. The original font size and display 0 are
    /// restored before OnCountDownFinished fires.
    /// </summary>
    public IEnumerator CountDown(int seconds)
    {
        CountingDown = true;
        panelSettings.targetDisplay = 1;
        seconds = Mathf.Clamp(seconds, 0, 10);
        int fontSize = Engine.canvas.fontSize;
        Engine.canvas.fontSize = 400;
        Engine.ShowLoading(true);
        while (seconds > 0)
        {
            Engine.canvas.text = seconds.ToString();
            yield return new WaitForSeconds(1);
            seconds -= 1;
        }
        Engine.ShowLoading(false);
        Engine.canvas.fontSize = fontSize;

        panelSettings.targetDisplay = 0;
        CountingDown = false;
        OnCountDownFinished?.Invoke();
    }
    private void DiasableAll()
    {
        ScreenCapture_Recorder.enabled = false;
        FFmpeg_Recorder.enabled = false;
        GameBar_Recorder.enabled = false;
    }

    /// <summary>
    /// Closes any open message box, such as MovieRecoding's wait box, then requests an error stop.
    /// </summary>
    private void aco()
    {
        WindowsMessageBox.Close();
        StopRecording(RecordingState.OnError);
    }


    private bool isCtrlHeld = false;
    private void Update()
    {
        // Refreshed every frame; InternalStartRecording also waits on this flag.
        isCtrlHeld = Input.GetKey(KeyCode.LeftControl);
        if (isCtrlHeld && Input.GetKeyDown(KeyCode.R))
        {
            if (Recording)
            {
                // A timeline-started recording stopped by hand is marked Stopped, and any other as
                // Finished. The timeline action is stopped as well.
                StopRecording(CurrentRecordingState == RecordingState.StartedFromTimeline ? RecordingState.Stopped : RecordingState.Finished);
                ActionManager.Instance.TimeLineAction.Stop();
            }
            else { StartRecording(RecordingState.StartedFromInput); }
        }

        // F1 and F2 switch the window style; F3 and Escape report the current screen size.
        if (Input.GetKeyDown(KeyCode.F1)) { UnityWindows.SetRecorderStyle(); }
        if (Input.GetKeyDown(KeyCode.F2)) { UnityWindows.ResetStyle(); }
        if (Input.GetKeyDown(KeyCode.F3)) { WindowsMessageBox.Wait($"{Screen.width}x{Screen.height}", "", 5); }
        if (Input.GetKeyDown(KeyCode.Escape)) { WindowsMessageBox.Show($"{Screen.width}x{Screen.height}", "Informazione", WindowsMessageBox.Type.IconInformation); }
    }
}
