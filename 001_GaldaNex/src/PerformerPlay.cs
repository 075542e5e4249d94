/*
 * Drives a single on-screen performer that shows either a still image, a video file or a live
 * capture device, each either on its plain renderer or through a Deckard chroma-key plane. Init
 * wires renderers, materials and AVPro capture components from the shared Performer transforms and
 * has to run before the other members touch them. SetPerformer is the main entry: it compares the
 * requested settings with CurrentSettings, hides every renderer, then sets up an image, starts a
 * movie coroutine or starts the live-camera coroutine chain, and finally copies the settings.
 * Device and mode queries turn AVPro capture modes into strings for selection lists and parse them
 * back. Fade and move coroutines step alpha and position once per fixed update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Nexweron.Core.MSK;

using UnityEngine.UI;
using RenderHeads.Media.AVProLiveCamera;
using System.IO;

using UnityEngine.Video;
using System.Linq;
using UnityEngine.Audio;

/// <summary>
/// MonoBehaviour that keeps one performerType and switches the image, movie, live-camera and
/// Deckard renderers to match it.
/// </summary>
public class PerformerPlay : MonoBehaviour
{
    public AVProLiveCamera LiveCamera;
    public AVProLiveCameraManager LiveCameraManager;
    /// <summary>
    /// Device and mode last configured by FinalizeLiveCamera; -1 marks "nothing cached", which
    /// forces the next FinalizeLiveCamera call to call Begin again.
    /// </summary>
    int webcamIndex;
    int webcamMode;

    /// <summary>
    /// Per-renderer crop materials taken in Init; SetChromaKey writes the _Top/_Bottom/_Left/_Right
    /// values of a mask key into them.
    /// </summary>
    Material liveCameraCrop;
    Material videoPlayerCrop;

    public VideoPlayer videoPlayer;
    MeshRenderer imageRenderer;
    MeshRenderer liveCameraRenderer;
    MeshRenderer movieTypeRenderer;
    DeckardChromaKey deckardChromaKey;
    Material deckardColorCorrection;
    /// <summary>
    /// Set by SetPerformerType when switching into a live-camera type from any other type; it
    /// routes the next SetLiveCamera call through DirtyLiveCamera.
    /// </summary>
    bool liveCameraIsDirty = false;

    public enum FadeMode { IN, OUT }
    public enum PerformerType { IMAGE, MOVIE, LIVECAMERA, DCK_MOVIE, DCK_LIVECAMERA }
    PerformerType performerType = PerformerType.LIVECAMERA;

    /// <summary>
    /// The three predicates group the five types: the DCK variants count both as their base kind
    /// and as Deckard types.
    /// </summary>
    public bool TypeIsLiveCamera(PerformerType type) { return type == PerformerType.LIVECAMERA || type == PerformerType.DCK_LIVECAMERA; }
    public bool TypeIsMovie(PerformerType type) { return type == PerformerType.MOVIE || type == PerformerType.DCK_MOVIE; }
    public bool TypeIsDck(PerformerType type) { return type == PerformerType.DCK_MOVIE || type == PerformerType.DCK_LIVECAMERA; }

    public event System.Action OnLiveCameraStarted;


    /// <summary>
    /// Copies of renderer state, refreshed by FixedUpdate; writing them has no effect on the
    /// renderers.
    /// </summary>
    public bool MovieRenderer;
    public bool DkcMovieRenderer;
    public bool LiveCameraEnabled;

    /// <summary>
    /// Holds the running SetMovie enumerator so VideoPlayer_errorReceived can stop exactly that
    /// coroutine.
    /// </summary>
    IEnumerator SetMovieCoroutine;
    MSKController LiveCameraMSKController;
    MSKController MovieMSKController;

    /// <summary>
    /// Materials indexed by PerformerSettings.imageIndex; SetImage ignores indices outside this
    /// list.
    /// </summary>
    public List<Material> Silhouette = new List<Material>();

    /// <summary>
    /// Initialice a Performer class avoiding a dependance between
    /// Avpro Components and scene loading.
    /// Call it when loadings finish.
    /// </summary>
    public void Init()
    {
        // Both AVPro components are found under Performer.AVProComponent at call time, which
        // overwrites anything assigned in the inspector.
        LiveCamera = Performer.AVProComponent.GetComponentInChildren<AVProLiveCamera>();
        LiveCameraManager = Performer.AVProComponent.GetComponentInChildren<AVProLiveCameraManager>();

        LiveCameraMSKController = new MSKController(Performer.LiveCameraMSKController);
        MovieMSKController = new MSKController(Performer.MovieMSKController);

        imageRenderer = Performer.IMAGE.GetComponent<MeshRenderer>();
        liveCameraRenderer = Performer.LIVECAMERA.GetComponentInChildren<MeshRenderer>();
        // Renderer.material hands back this renderer's own material instance, so crop values
        // written later affect only the live-camera renderer.
        liveCameraCrop = liveCameraRenderer.material;
        deckardChromaKey = Performer.DCK.GetComponentInChildren<DeckardChromaKey>();
        // Stays null when the chain has no pass with this name. SetChromaKey and SetAlpha check
        // for that.
        deckardColorCorrection = deckardChromaKey.filterPasses.FirstOrDefault(x => x.name == "ColorCorrection");

        // Looping stays off until VideoLoopAndPlay(true) turns it on; audio goes through an
        // AudioSource so SetPerformer can route it to a mixer group.
        videoPlayer.isLooping = false;
        videoPlayer.skipOnDrop = true;
        videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;

        movieTypeRenderer = Performer.MOVIE.GetComponentInChildren<MeshRenderer>();
        videoPlayerCrop = movieTypeRenderer.material;

        performerType = PerformerType.LIVECAMERA;
        // Set before SetImage so the -1 in CurrentSettings cannot equal a real image index; a
        // later SetPerformer for an image is then not skipped as already current.
        CurrentSettings.imageIndex = -1;
        SetImage(0, false);

        // Index-based selection makes Begin use the _desiredDeviceIndex and _desiredModeIndex
        // values written just before each Begin call.
        LiveCamera._deviceSelection = AVProLiveCamera.SelectDeviceBy.Index;
        LiveCamera._modeSelection = AVProLiveCamera.SelectModeBy.Index;
        LiveCamera._videoInputSelection = AVProLiveCamera.SelectDeviceBy.Default;
    }

    /// <summary>
    /// Replaced by a fresh default in the reset paths and otherwise updated in place through
    /// CopyFrom at the end of SetPerformer.
    /// </summary>
    public GaldaNex.PerformerSettings CurrentSettings { get; protected set; } = new GaldaNex.PerformerSettings();

    /// <summary>
    /// Turns the performer to face the main camera around the vertical axis only: pitch and roll
    /// are zeroed after LookAt. The renderer check returns early until Init has run.
    /// </summary>
    private void FixedUpdate()
    {
        transform.LookAt(Camera.main.transform);
        transform.eulerAngles = new Vector3(0, transform.rotation.eulerAngles.y, 0);
        if (movieTypeRenderer == null)
        {
            return;
        }
        LiveCameraEnabled = liveCameraRenderer.enabled;
        MovieRenderer = movieTypeRenderer.enabled;
        DkcMovieRenderer = (deckardChromaKey.projectionPlane).gameObject.activeSelf;
    }

    /// <summary>
    /// On regaining focus the capture device's flip is toggled, pushed with Update(true) and
    /// toggled back. The net FlipX is unchanged, but the device is made to apply an update.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            if (LiveCamera != null)
            {
                if (LiveCamera.Device != null)
                {
                    LiveCamera.Device.FlipX = !LiveCamera.Device.FlipX;
                    LiveCamera.Device.Update(true);
                    LiveCamera.Device.FlipX = !LiveCamera.Device.FlipX;
                }

            }
        }
    }

    /// <summary>
    /// Only a movie in progress is paused; live-camera and image performers are left as they are
    /// when the component is disabled.
    /// </summary>
    private void OnDisable()
    {
        if (performerType == PerformerType.MOVIE)
        {
            if (videoPlayer.isActiveAndEnabled)
            {
                videoPlayer.Pause();
            }
        }
        else if (performerType == PerformerType.DCK_MOVIE)
        {
            if (deckardChromaKey != null && deckardChromaKey.inputVideo != null && deckardChromaKey.inputVideo.isActiveAndEnabled)
            {
                deckardChromaKey.inputVideo.Pause();
            }
        }
    }

    /// <summary>
    /// Image and movie types are mirrored by the sign of their transform's X scale; live-camera
    /// types use the capture component's _flipX, so the transforms stay unsigned for them.
    /// </summary>
    public void Flip(bool mode)
    {
        switch (performerType)
        {
            case PerformerType.IMAGE:
                FlipImage(mode, Performer.IMAGE);
                break;
            case PerformerType.MOVIE:
                FlipImage(mode, Performer.MOVIE);
                break;
            case PerformerType.DCK_MOVIE:
                FlipImage(mode, Performer.DCK);
                break;
            case PerformerType.LIVECAMERA:
            case PerformerType.DCK_LIVECAMERA:
                LiveCamera._flipX = mode;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Mirrors Flip: reads back whichever flag Flip writes for the current type, so callers can
    /// call Flip only when the state differs.
    /// </summary>
    private bool Flipped()
    {
        switch (performerType)
        {
            case PerformerType.IMAGE:
                return Performer.IMAGE.localScale.x < 0;
            case PerformerType.MOVIE:
                return Performer.MOVIE.localScale.x < 0;
            case PerformerType.DCK_MOVIE:
                return Performer.DCK.localScale.x < 0;
            case PerformerType.LIVECAMERA:
            case PerformerType.DCK_LIVECAMERA:
                return LiveCamera._flipX;
            default:
                return false;
        }
    }

    /// <summary>
    /// Uses absolute values so repeated calls are idempotent. Example: X scale 2 becomes -2 with
    /// mode true, stays -2 on a second call, and returns to 2 with mode false.
    /// </summary>
    void FlipImage(bool mode, Transform t)
    {
        var scale = t.localScale;
        scale.x = mode ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
        t.localScale = scale;
    }

    /// <summary>
    /// Only plain LIVECAMERA is handled; DCK_LIVECAMERA returns here too. A running device is
    /// closed and restarted with Start(-1, -1) after the change.
    /// </summary>
    public void Deinterlace(bool mode)
    {
        if (performerType != PerformerType.LIVECAMERA)
        {
            return;
        }

        if (LiveCamera.Device.Deinterlace == mode)
            return;

        LiveCamera.Device.Deinterlace = mode;
        if (LiveCamera.Device.IsRunning == true)
        {
            LiveCamera.Device.Close();
            LiveCamera.Device.Start(-1, -1);
        }
    }

    /// <summary>
    /// Names listed in IVE_Main.ExcludeLiveCamera are skipped, so a name's position in this list
    /// can differ from its device index. Callers pass names back, and GetDeviceIndex resolves them.
    /// </summary>
    public List<string> GetDeviceName()
    {
        List<string> result = new List<string>();

        if (AVProLiveCameraManager.Instance == null)
        {
            return result;
        }

        for (int i = 0; i < AVProLiveCameraManager.Instance.NumDevices; ++i)
        {
            var deviceName = AVProLiveCameraManager.Instance.GetDevice(i).Name;
            if (IVE_Main.ExcludeLiveCamera.Contains(deviceName))
            {
                continue;
            }
            result.Add(deviceName);
        }
        return result;
    }

    public List<string> GetDeviceResolution(string deviceName)
    {
        return GetDeviceResolution(GetDeviceIndex(deviceName));
    }

    /// <summary>
    /// Lists each distinct "WxH" in mode order. Example: modes 1920x1080@30, 1920x1080@60 and
    /// 1280x720@30 give ["1920x1080", "1280x720"]. An unknown device or missing manager gives an
    /// empty list.
    /// </summary>
    List<string> GetDeviceResolution(int deviceIndex)
    {
        List<string> result = new List<string>();

        if (AVProLiveCameraManager.Instance == null)
        {
            return result;
        }

        if ((deviceIndex < 0) || (deviceIndex >= AVProLiveCameraManager.Instance.NumDevices))
        {
            return result;
        }

        AVProLiveCameraDevice device = AVProLiveCameraManager.Instance.GetDevice(deviceIndex);

        for (int m = 0; m < device.NumModes; m++)
        {
            AVProLiveCameraDeviceMode mode = device.GetMode(m);
            string resTex = string.Format("{0}x{1}", mode.Width, mode.Height);
            if (!result.Contains(resTex))
            {
                result.Add(resTex);
            }
        }

        return result;
    }

    public List<string> GetDeviceFPS(string deviceName)
    {
        return GetDeviceFPS(GetDeviceIndex(deviceName));
    }

    public List<string> GetDeviceFPS(string deviceName, int width, int height)
    {
        return GetDeviceFPS(GetDeviceIndex(deviceName), width, height);
    }

    /// <summary>
    /// With no resolution given, the device's current width and height select which modes' rates
    /// are listed.
    /// </summary>
    List<string> GetDeviceFPS(int deviceIndex)
    {
        List<string> result = new List<string>();

        if (AVProLiveCameraManager.Instance == null)
        {
            return result;
        }

        if ((deviceIndex < 0) || (deviceIndex >= AVProLiveCameraManager.Instance.NumDevices))
        {
            return result;
        }

        AVProLiveCameraDevice device = AVProLiveCameraManager.Instance.GetDevice(deviceIndex);
        return GetDeviceFPS(deviceIndex, device.CurrentWidth, device.CurrentHeight);
    }

    /// <summary>
    /// Returns the distinct frame rates, formatted with two decimals, of the modes whose size
    /// equals width x height. Example: 29.97 and 30 give "29.97" and "30.00".
    /// </summary>
    List<string> GetDeviceFPS(int deviceIndex, int width, int height)
    {
        List<string> result = new List<string>();

        if (AVProLiveCameraManager.Instance == null)
        {
            return result;
        }

        if ((deviceIndex < 0) || (deviceIndex >= AVProLiveCameraManager.Instance.NumDevices))
        {
            return result;
        }

        AVProLiveCameraDevice device = AVProLiveCameraManager.Instance.GetDevice(deviceIndex);

        for (int m = 0; m < device.NumModes; m++)
        {
            string resTex = string.Format("{0}x{1}", width, height);
            AVProLiveCameraDeviceMode mode = device.GetMode(m);
            string resMod = string.Format("{0}x{1}", mode.Width, mode.Height);
            if (resMod == resTex)
            {
                string fpsMode = string.Format("{0}", mode.FPS.ToString("F2"));
                if (!result.Contains(fpsMode))
                {
                    result.Add(fpsMode);
                }
            }
        }

        return result;
    }

    public List<string> GetDeviceFormat(string deviceName)
    {
        return GetDeviceFormat(GetDeviceIndex(deviceName));
    }

    public List<string> GetDeviceFormat(string deviceName, int width, int height, float frameRate)
    {
        return GetDeviceFormat(GetDeviceIndex(deviceName), width, height, frameRate);
    }

    /// <summary>
    /// With no parameters given, the device's current size and frame rate are used as the filter.
    /// </summary>
    List<string> GetDeviceFormat(int deviceIndex)
    {
        List<string> result = new List<string>();

        if (AVProLiveCameraManager.Instance == null)
        {
            return result;
        }

        if ((deviceIndex < 0) || (deviceIndex >= AVProLiveCameraManager.Instance.NumDevices))
        {
            return result;
        }

        AVProLiveCameraDevice device = AVProLiveCameraManager.Instance.GetDevice(deviceIndex);
        return GetDeviceFormat(deviceIndex, device.CurrentWidth, device.CurrentHeight, device.CurrentFrameRate);
    }

    /// <summary>
    /// A mode matches when size and frame rate, both rounded to two decimals, give the same
    /// "WxH@fps" text, so 29.999 and 30.0 both match "30.00". Each distinct format of the matching
    /// modes is listed once.
    /// </summary>
    List<string> GetDeviceFormat(int deviceIndex, int width, int height, float frameRate)
    {
        List<string> result = new List<string>();

        if (AVProLiveCameraManager.Instance == null)
        {
            return result;
        }

        if ((deviceIndex < 0) || (deviceIndex >= AVProLiveCameraManager.Instance.NumDevices))
        {
            return result;
        }

        AVProLiveCameraDevice device = AVProLiveCameraManager.Instance.GetDevice(deviceIndex);

        for (int m = 0; m < device.NumModes; m++)
        {
            string resTex = string.Format("{0}x{1}@{2}", width, height, frameRate.ToString("F2"));
            AVProLiveCameraDeviceMode mode = device.GetMode(m);
            string resMod = string.Format("{0}x{1}@{2}", mode.Width, mode.Height, mode.FPS.ToString("F2"));
            if (resMod == resTex)
            {
                string fmtMod = string.Format("{0}", mode.Format);
                if (!result.Contains(fmtMod))
                {
                    result.Add(fmtMod);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Produces "WxH @ fps hz [format]", the layout that GetParameterFromDescription parses back;
    /// out-of-range indices or a missing manager give an empty string.
    /// </summary>
    public string GetDeviceDescription(int deviceIndex, int deviceMode)
    {
        if (AVProLiveCameraManager.Instance == null)
        {
            return "";
        }

        if ((deviceIndex < 0) || (deviceIndex >= AVProLiveCameraManager.Instance.NumDevices))
        {
            return "";
        }

        AVProLiveCameraDevice device = AVProLiveCameraManager.Instance.GetDevice(deviceIndex);

        if ((deviceMode < 0) || (deviceMode >= device.NumModes))
        {
            return "";
        }

        AVProLiveCameraDeviceMode mode = device.GetMode(deviceMode);
        return string.Format("{0}x{1} @ {2}hz [{3}]", mode.Width, mode.Height, mode.FPS.ToString("F2"), mode.Format);
    }

    /// <summary>
    /// Parses the GetDeviceDescription layout in three splits. Example: "1920x1080 @ 30.00hz [ABC]"
    /// splits on 'x' into "1920" and "1080 @ 30.00hz [ABC]", then on '@' into "1080" and "30.00hz
    /// [ABC]", then on "hz" into "30.00" and "[ABC]", giving 1920, 1080, 30 and "ABC".
    /// </summary>
    public void GetParameterFromDescription(string descr, out int width, out int height, out float fps, out string format)
    {
        // All outputs are zeroed first, so a string that stops early leaves the remaining fields
        // at 0 or "", and a failed TryParse also leaves 0.
        width = height = 0;
        fps = 0f;
        format = "";

        string[] array = descr.Trim().Split('x');
        if (array.Length < 2)
        {
            return;
        }
        // TryParse uses the current culture, like the "F2" formatting that built the text, so a
        // description built and parsed on the same machine agrees on the decimal separator.
        int.TryParse(array[0].Trim(), out width);

        array = array[1].Trim().Split('@');
        if (array.Length < 2)
        {
            return;
        }
        int.TryParse(array[0].Trim(), out height);

        array = array[1].Trim().Split(new string[] { "hz" }, System.StringSplitOptions.None);
        if (array.Length < 2)
        {
            return;
        }
        float.TryParse(array[0].Trim(), out fps);

        format = array[1].Trim().Replace("[", "").Replace("]", "").Trim();
    }

    /// <summary>
    /// Writes the parsed values straight into the VirtualCamera's fields through out arguments.
    /// </summary>
    public void GetParameterFromDescription(GaldaNex.VirtualCamera vc)
    {
        GetParameterFromDescription(vc.Description, out vc.Width, out vc.Height, out vc.FrameRate, out vc.Format);
    }

    /// <summary>
    /// Rebuilds the description from the stored device and mode indices, then parses it back into
    /// the size, rate and format fields; invalid indices reset those fields to 0 and "".
    /// </summary>
    public void GetParameterFromMode(GaldaNex.VirtualCamera vc)
    {
        vc.Description = GetDeviceDescription(vc.LiveCameraIndex, vc.LiveCameraMode);
        GetParameterFromDescription(vc);
    }

    /// <summary>
    /// Scans every device in turn and returns the mode index of the first matching mode found on
    /// any of them; which device matched is not returned. Frame rates are compared after
    /// two-decimal formatting.
    /// </summary>
    public int GetModeFromParameter(int width, int height, float frameRate, string format)
    {
        for (int d = 0; d < AVProLiveCameraManager.Instance.NumDevices; d++)
        {
            AVProLiveCameraDevice device = AVProLiveCameraManager.Instance.GetDevice(d);
            for (int m = 0; m < device.NumModes; m++)
            {
                AVProLiveCameraDeviceMode mode = device.GetMode(m);

                if (mode.Width != width)
                {
                    continue;
                }
                if (mode.Height != height)
                {
                    continue;
                }
                if (mode.FPS.ToString("F2") != frameRate.ToString("F2"))
                {
                    continue;
                }
                if (mode.Format != format)
                {
                    continue;
                }
                return m;
            }
        }

        return -1;
    }

    /// <summary>
    /// Exact, case-sensitive name match; the first device with that name wins, and -1 means none.
    /// </summary>
    int GetDeviceIndex(string deviceName)
    {
        for (int d = 0; d < AVProLiveCameraManager.Instance.NumDevices; d++)
        {
            if (AVProLiveCameraManager.Instance.GetDevice(d).Name == deviceName)
            {
                return d;
            }
        }
        return -1;
    }

    /// <summary>
    /// Resolves the device by vc.LiveCameraName, then returns the first mode matching vc's width,
    /// height, two-decimal frame rate and format. It returns -1 for a null vc, an unknown name or
    /// no match.
    /// </summary>
    public int GetDeviceMode(GaldaNex.VirtualCamera vc)
    {
        if (vc == null)
        {
            return -1;
        }
        int index = GetDeviceIndex(vc.LiveCameraName);
        if (index < 0)
        {
            return -1;
        }
        
        AVProLiveCameraDevice device = AVProLiveCameraManager.Instance.GetDevice(index);
        if (device == null)
        {
            return -1;
        }

        for (int m = 0; m < device.NumModes; m++)
        {
            AVProLiveCameraDeviceMode mode = device.GetMode(m);

            if (mode.Width != vc.Width)
            {
                continue;
            }
            if (mode.Height != vc.Height)
            {
                continue;
            }
            if(mode.FPS.ToString("F2") != vc.FrameRate.ToString("F2"))
            {
                continue;
            }
            if(mode.Format != vc.Format)
            {
                continue;
            }
            return m;
        }

        return -1;
    }

    /// <summary>
    /// Reads the plain movie renderer only; the Deckard plane used by DCK_MOVIE is not reflected
    /// here.
    /// </summary>
    public bool MovieRendererEnabled
    {
        get { return movieTypeRenderer.enabled; }
    }


    /// <summary>
    /// Clamps before seeking. Example: with maxTime 10, -2 becomes 0 and 12 becomes 10.
    /// </summary>
    public IEnumerator SetTime(double time, double maxTime)
    {
        if (time < 0) { time = 0; }
        if (time > maxTime) { time = maxTime; }
        yield return StartCoroutine(SetTime(time));
    }

    public IEnumerator SetTime(double time)
    {
        yield return StartCoroutine(SetTime(videoPlayer, time));
    }

    /// <summary>
    /// Seeking is applied only once the player is prepared, so an unprepared player is prepared
    /// first and the caller's yield waits for both.
    /// </summary>
    IEnumerator SetTime(VideoPlayer v, double time)
    {
        if (!v.isPrepared)
        {
            yield return StartCoroutine(Prepare());
        }
        v.time = time;
    }

    /// <summary>
    /// WaitUntil polls isPrepared every frame with no time limit.
    /// </summary>
    IEnumerator Prepare()
    {
        videoPlayer.Prepare();
        yield return new WaitUntil(() => videoPlayer.isPrepared);
    }


    /// <summary>
    /// Waits two frames before applying the loop/play state.
    /// </summary>
    public IEnumerator DelayedVideoLoopAndPlay(bool activate)
    {
        yield return null;
        yield return null;
        VideoLoopAndPlay(activate);
    }

    /// <summary>
    /// Ignored for image and live-camera types. Activating turns looping on and starts playback
    /// only if it is not already playing; deactivating turns looping off and pauses.
    /// </summary>
    public void VideoLoopAndPlay(bool activate)
    {
        if (!TypeIsMovie(performerType))
        {
            return;
        }

        if (activate)
        {
            videoPlayer.isLooping = true;
            if (!videoPlayer.isPlaying)
            { videoPlayer.Play(); }

        }
        else
        {
            videoPlayer.isLooping = false;
            videoPlayer.Pause();
        }
    }

    public void PlayAfterFraming()
    {
        StartCoroutine(PlayAfterFramingCoroutine());
    }

    /// <summary>
    /// Waits for any single-frame redraw started by Frame to finish, then two more frames, and then
    /// starts looping playback through the Performer.Play instance.
    /// </summary>
    IEnumerator PlayAfterFramingCoroutine()
    {
        yield return new WaitWhile(() => Framing);
        yield return null;
        yield return null;
        Performer.Play.VideoLoopAndPlay(true);
    }


    /// <summary>
    /// Clears the current settings and movie URL before reapplying the current view's performer, so
    /// SetPerformer cannot treat it as already current and skip it.
    /// </summary>
    public void ResetPerformer()
    {
        ResetPerformerType();
        SetCurrentViewPerformer();
    }

    public void SetCurrentViewPerformer()
    {
        var view = IVE_Main.manager.GetCurrentView();
        if (view == null)
        {
            return;
        }
        // A negative performerIndex means the view has no performer: settings are reset and every
        // renderer is hidden.
        if (view.performerIndex < 0)
        {
            CurrentSettings = new GaldaNex.PerformerSettings();
            performerType = PerformerType.IMAGE;
            HidePerformer();
            return;
        }
        SetPerformer(view.GetPerformer());
    }

    public void EnableMovieRenderer(bool mode)
    {
        movieTypeRenderer.enabled = mode;
    }

    /// <summary>
    /// The Deckard plane is shown or hidden by activating its GameObject, not by toggling a
    /// renderer.
    /// </summary>
    private void EnableDkcMovieRenderer(bool mode)
    {
        (deckardChromaKey.projectionPlane).gameObject.SetActive(mode);
    }

    public void EnableLiveCamera(bool mode)
    {
        liveCameraRenderer.enabled = mode;
    }

    public void EnableAllMovieRenderer(bool mode)
    {
        EnableMovieRenderer(mode);
        EnableDkcMovieRenderer(mode);
    }

    /// <summary>
    /// No-op for types other than MOVIE and DCK_MOVIE; exactly one of the two movie outputs is left
    /// visible.
    /// </summary>
    public void EnableMovieByType()
    {
        if (performerType == PerformerType.MOVIE)
        {
            EnableMovieRenderer(true);
            EnableDkcMovieRenderer(false);
        }
        else if (performerType == PerformerType.DCK_MOVIE)
        {
            EnableMovieRenderer(false);
            EnableDkcMovieRenderer(true);
        }
    }

    /// <summary>
    /// No-op for types other than LIVECAMERA and DCK_LIVECAMERA; the live-camera renderer and the
    /// Deckard plane are made mutually exclusive.
    /// </summary>
    public void EnableLiveCameraByType()
    {
        if (performerType == PerformerType.LIVECAMERA)
        {
            EnableLiveCamera(true);
            EnableDkcMovieRenderer(false);
        }
        else if (performerType == PerformerType.DCK_LIVECAMERA)
        {
            EnableLiveCamera(false);
            EnableDkcMovieRenderer(true);
        }
    }

    /// <summary>
    /// Reports the output that the current type would use. IMAGE falls to the default and always
    /// reports false, even when the image renderer is on.
    /// </summary>
    public bool Enabled()
    {
        switch (performerType)
        {
            case PerformerType.LIVECAMERA:
                return liveCameraRenderer.enabled;
            case PerformerType.MOVIE:
                return movieTypeRenderer.enabled;
            case PerformerType.DCK_MOVIE:
            case PerformerType.DCK_LIVECAMERA:
                return deckardChromaKey.projectionPlane.gameObject.activeSelf;
            default:
                return false;
        }
    }

    public void HidePerformer()
    {
        imageRenderer.enabled = false;
        EnableMovieRenderer(false);
        EnableDkcMovieRenderer(false);
        EnableLiveCamera(false);
    }

    public void ShowPerformer()
    {
        ShowPerformer(performerType);
    }

    /// <summary>
    /// Stores the type, then lets the two ...ByType helpers pick the visible outputs. Each helper
    /// ignores types it does not own, so only the matching output ends up shown.
    /// </summary>
    public void ShowPerformer(PerformerType type)
    {
        performerType = type;
        imageRenderer.enabled = type == PerformerType.IMAGE;
        EnableMovieByType();
        EnableLiveCameraByType();
    }

    void ResetPerformerType()
    {
        CurrentSettings = new GaldaNex.PerformerSettings();
        performerType = PerformerType.IMAGE;
        EnableAllMovieRenderer(false);
        // Clearing the URL makes the next SetMovie see a different URL and reload the file.
        videoPlayer.url = string.Empty;
    }

    /// <summary>
    /// A movie whose settings are not marked prepared never counts as current, so SetPerformer
    /// reloads it. Otherwise type, image index, movie path and camera must all match.
    /// </summary>
    bool IsCurrentSettings(GaldaNex.PerformerSettings p)
    {
        if (TypeIsMovie(p.type))
        {
            if (p.moviePrepared == false)
            {
                return false;
            }
        }
        return p.type == CurrentSettings.type && p.imageIndex == CurrentSettings.imageIndex && p.MoviePathEquals(CurrentSettings.moviePath) && p.camera.Equals(CurrentSettings.camera);
    }

    /// <summary>
    /// True from the point a movie load is started until SetMovie finishes or a player error stops
    /// it.
    /// </summary>
    public bool SettingMovie { get; protected set; }
    public void SetPerformer(GaldaNex.PerformerSettings settings = null, bool pause = false, bool enableVideo = true)
    {
        // Nothing is applied while the GameObject is inactive, because the coroutines started
        // below need an active object to run.
        if (!gameObject.activeSelf || settings == null)
        {
            return;
        }

        var sc = IVE_Main.manager.GetCurrentScene();
        SettingMovie = false;
        // Already-current settings only have visibility refreshed and any fade cancelled; no
        // reload, device restart or chroma-key update happens.
        if (IsCurrentSettings(settings))
        {
            if (TypeIsMovie(settings.type))
            {
                if (enableVideo)
                {
                    EnableMovieByType();
                }
                else
                {
                    EnableAllMovieRenderer(false);
                }
            }
            else
            {
                ShowPerformer(settings.type);
            }
            ResetFade();
            return;
        }
        // Every output is hidden before the switch, so only the branch taken below turns one back
        // on.
        HidePerformer();
        switch (settings.type)
        {
            case PerformerType.IMAGE:
                SetImage(settings.imageIndex, settings.flip);
                ShowPerformer(settings.type);
                break;
            case PerformerType.MOVIE:
            case PerformerType.DCK_MOVIE:
                SetPerformerAndChromaKey(settings);
                var url = settings.moviePath;
                if (File.Exists(url))
                {
                    // When the scene provides a loudness object for this file, its AudioSource
                    // gets the mixer group for movieGain and the movie's volume. Otherwise the
                    // environment audio source plays track 0.
                    var goAudio = sc.GetLoudnessGameobject(url);
                    if (goAudio != null)
                    {
                        var audioSource = goAudio.GetComponent<AudioSource>();
                        AudioMixerGroup audioMixer = RecordingManager.Instance.GetGroup(settings.movieGain).Item1;
                        audioSource.outputAudioMixerGroup = audioMixer;
                        audioSource.volume = settings.movieVolume;
                        videoPlayer.SetTargetAudioSource(0, audioSource);
                    }
                    else
                    { videoPlayer.SetTargetAudioSource(0, IVE_Main.EnvironmentAudioSource); }
                    SettingMovie = true;
                    // The enumerator is kept so the error handler can stop this exact coroutine.
                    SetMovieCoroutine = SetMovie(url, settings.flip, pause, enableVideo);
                    StartCoroutine(SetMovieCoroutine);
                }
                else
                {
                    // A missing file leaves both movie outputs hidden, but CurrentSettings is
                    // still updated below.
                    EnableAllMovieRenderer(false);
                }
                break;
            case PerformerType.LIVECAMERA:
            case PerformerType.DCK_LIVECAMERA:
                SetPerformerAndChromaKey(settings);
                SetLiveCamera(settings.camera, settings.flip);
                break;
            default:
                break;
        }
        // Copied after the coroutines have only started, so CurrentSettings describes the request
        // even while the movie or camera is still loading.
        CurrentSettings.CopyFrom(settings);
        
    }

    /// <summary>
    /// The type is set first because SetChromaKey branches on performerType; the key is then
    /// selected by id in the manager and read back to be applied.
    /// </summary>
    private void SetPerformerAndChromaKey(GaldaNex.PerformerSettings settings)
    {
        SetPerformerType(settings.type);
        IVE_Main.manager.SetChromaKey(settings.chromaKeyId);
        SetChromaKey(IVE_Main.manager.GetChromaKey());
    }

    void SetPerformerType(PerformerType type)
    {
        if (TypeIsMovie(type))
        {
            videoPlayer.Pause();
        }

        // The running device is stopped before any new live-camera setup. The dirty flag is
        // computed before performerType is overwritten. Example: IMAGE to LIVECAMERA sets it true;
        // LIVECAMERA to DCK_LIVECAMERA sets it false.
        if (TypeIsLiveCamera(type))
        {
            if (LiveCamera.Device != null)
            {
                LiveCamera.Device.Stop();
            }
            liveCameraIsDirty = !TypeIsLiveCamera(performerType);
        }
        performerType = type;
        ResetFade();
    }

    /// <summary>
    /// Out-of-range indices leave the current image untouched.
    /// </summary>
    private void SetImage(int index, bool flip)
    {
        if (index < 0 || index >= Silhouette.Count)
            return;
        imageRenderer.material = Silhouette[index];
        // The scale follows the texture's pixel size and replaces any previous mirroring, so the
        // flip check runs afterwards.
        Performer.IMAGE.localScale = Performer.ScaleFromSize(imageRenderer.material.mainTexture.width,
                                                     imageRenderer.material.mainTexture.height);

        SetPerformerType(PerformerType.IMAGE);

        if (flip != Flipped())
        {
            Flip(flip);
        }
    }

    /// <summary>
    /// Deckard's input is pointed at the video player before loading. Both movie outputs stay
    /// hidden until loading ends, and the error handler is subscribed only for the load.
    /// </summary>
    IEnumerator SetMovie(string url, bool flip, bool pause = false, bool enableVideo = true)
    {
        deckardChromaKey.sourceType = DeckardChromaKey.SourceType.InputVideo;
        deckardChromaKey.inputVideo = videoPlayer;
        EnableAllMovieRenderer(false);
        videoPlayer.errorReceived += VideoPlayer_errorReceived;
        // A reload happens only for a new URL or an unprepared player; a prepared player with the
        // same URL is reused as is.
        if (url != videoPlayer.url)
        {
            videoPlayer.url = url;
            yield return StartCoroutine(PlayMovie());
        }
        else if (!videoPlayer.isPrepared)
        {
            yield return StartCoroutine(PlayMovie());
        }
        videoPlayer.errorReceived -= VideoPlayer_errorReceived;

        if (pause)
        {
            videoPlayer.Pause();
        }

        // Checked after PlayMovie, because ResetMovieSize inside it rewrites the MOVIE and DCK
        // scales and would remove any mirroring set earlier.
        if (flip != Flipped())
        {
            Flip(flip);
        }

        if (enableVideo)
        {
            EnableMovieByType();
        }

        SettingMovie = false;
    }

    /// <summary>
    /// Stops the loading coroutine before it can reach its own unsubscribe, so this handler
    /// unsubscribes itself. The movie output for the current type is shown, and SettingMovie is
    /// cleared.
    /// </summary>
    private void VideoPlayer_errorReceived(VideoPlayer source, string message)
    {
        Debug.LogError($"VideoPlayer_errorReceived\n{message}");
        StopCoroutine(SetMovieCoroutine);
        EnableMovieByType();
        SettingMovie = false;
        videoPlayer.errorReceived -= VideoPlayer_errorReceived;
    }

    /// <summary>
    /// Play also starts preparation; the size is reset once the player knows the video's
    /// dimensions.
    /// </summary>
    IEnumerator PlayMovie()
    {
        videoPlayer.Play();
        yield return new WaitUntil(() => videoPlayer.isPrepared);
        ResetMovieSize();
    }

    /// <summary>
    /// Movies get an aspect-only scale. Example: 1920x1080 gives 1.777…, passed as
    /// ScaleFromSize(1.777…, 1); a height of 0 falls back to 1. Live cameras pass the device's
    /// pixel size. The DCK transform gets the same scale either way.
    /// </summary>
    public void ResetMovieSize()
    {
        if (TypeIsMovie(performerType))
        {
            float residue = videoPlayer.height > 0 ? ((float)videoPlayer.width / (float)videoPlayer.height) : 1;
            Performer.MOVIE.localScale = Performer.DCK.localScale = Performer.ScaleFromSize(residue, 1);
        }
        else if (TypeIsLiveCamera(performerType))
        {
            Performer.LIVECAMERA.localScale = Performer.DCK.localScale = Performer.ScaleFromSize(LiveCamera.Device.CurrentWidth, LiveCamera.Device.CurrentHeight);
        }
    }

    /// <summary>
    /// Prefers the device whose name matches vc.LiveCameraName and falls back to the stored index
    /// when no name matches.
    /// </summary>
    public void SetLiveCamera(GaldaNex.VirtualCamera vc, bool flip)
    {
        HidePerformer();

        if (AVProLiveCameraManager.Instance == null)
        { return; }

        for (int d = 0; d < AVProLiveCameraManager.Instance.NumDevices; d++)
        {
            if (AVProLiveCameraManager.Instance.GetDevice(d).Name == vc.LiveCameraName)
            {
                SetLiveCamera(d, flip, vc);
                return;
            }
        }
        SetLiveCamera(vc.LiveCameraIndex, flip, vc);
    }

    /// <summary>
    /// Clamps the index into range. Example: with 2 devices, -3 becomes 0 and 5 becomes 1. A
    /// missing mode match falls back to mode 0.
    /// </summary>
    private void SetLiveCamera(int index, bool flip, GaldaNex.VirtualCamera vc = null)
    {
        if (LiveCameraManager.NumDevices == 0)
        {
            return;
        }

        if (index < 0)
        {
            index = 0;
        }
        if (LiveCameraManager.NumDevices <= index)
        {
            index = LiveCameraManager.NumDevices - 1;
        }

        int mode = GetDeviceMode(vc);
        if (mode < 0)
        {
            mode = 0;
        }

        if (liveCameraIsDirty)
        {
            StartCoroutine(DirtyLiveCamera(index, mode, flip, vc));
        }
        else
        {
            StartCoroutine(FinalizeLiveCamera(index, mode, flip, vc));
        }
    }

    /// <summary>
    /// With no device yet, the cache is cleared and setup goes straight to FinalizeLiveCamera.
    /// </summary>
    IEnumerator DirtyLiveCamera(int index, int mode, bool flip, GaldaNex.VirtualCamera vc)
    {
        if (LiveCamera.Device == null)
        {
            webcamIndex = -1;
            webcamMode = -1;
            StartCoroutine(FinalizeLiveCamera(index, mode, flip, vc));
            yield break;
        }
        // When the previous device has several modes, it is first begun in a different mode than
        // the target: the last mode when the target is 0, otherwise mode 0. Example: 4 modes and
        // target 0 use mode 3; target 2 uses mode 0. The device is then stopped after it runs. The
        // cleared cache and the changed _desiredModeIndex make FinalizeLiveCamera call Begin
        // again.
        if (LiveCamera.Device.NumModes > 1)
        {
            LiveCamera._desiredDeviceIndex = index;
            LiveCamera._desiredModeIndex = (mode == 0) ? LiveCamera.Device.NumModes - 1 : 0;
            LiveCamera.Begin();
            liveCameraIsDirty = false;

            webcamIndex = -1;
            webcamMode = -1;

            yield return null;
            yield return new WaitUntil(() => LiveCamera.Device.IsRunning);
            LiveCamera.Device.Stop();
        }
        StartCoroutine(FinalizeLiveCamera(index, mode, flip, vc));
    }

    /// <summary>
    /// A repeat of the cached device and mode only restarts the device. Otherwise the mode is
    /// clamped to the device's range (3 modes and mode 5 give 2) and the pair is cached.
    /// </summary>
    IEnumerator FinalizeLiveCamera(int index, int mode, bool flip, GaldaNex.VirtualCamera vc)
    {
        if (webcamIndex == index && webcamMode == mode)
        {
            LiveCamera.Device.Start(-1, -1);
            yield return StartCoroutine(LiveCameraWaitOnStart());
            LiveCameraStarted(flip, vc);
            yield break;
        }

        AVProLiveCameraDevice device = AVProLiveCameraManager.Instance.GetDevice(index);
        if (device.NumModes <= mode)
        {
            mode = device.NumModes - 1;
        }

        webcamIndex = index;
        webcamMode = mode;

        // Begin is called only when there is no running device or the requested device or mode
        // differs; an identical running configuration is kept.
        if (LiveCamera.Device == null || !LiveCamera.Device.IsRunning
            || LiveCamera._desiredDeviceIndex != webcamIndex
            || LiveCamera._desiredModeIndex != webcamMode)
        {
            LiveCamera._desiredDeviceIndex = index;
            LiveCamera._desiredModeIndex = mode;
            LiveCamera.Begin();
            yield return StartCoroutine(LiveCameraWaitOnStart());
        }
        LiveCameraStarted(flip, vc);
    }

    /// <summary>
    /// Waits for the device to run, then for about five frame periods at its current frame rate.
    /// </summary>
    IEnumerator LiveCameraWaitOnStart()
    {
        yield return new WaitUntil(() => LiveCamera.Device.IsRunning);
        yield return new WaitForSeconds(5 / LiveCamera.Device.CurrentFrameRate);
    }

    /// <summary>
    /// Ends the live-camera chain. Deinterlace and flip come from the camera settings, and the size
    /// follows the device resolution. Deckard reads the capture output texture. The matching output
    /// is shown, and only then is OnLiveCameraStarted raised.
    /// </summary>
    void LiveCameraStarted(bool flip, GaldaNex.VirtualCamera vc)
    {
        if (vc != null)
        {
            Deinterlace(vc.Deinterlace);
        }

        if (flip != Flipped())
        {
            Flip(flip);
        }
        ResetMovieSize();
        deckardChromaKey.sourceType = DeckardChromaKey.SourceType.InputRenderTexture;
        deckardChromaKey.rtTextureInput = LiveCamera.OutputTexture;


        EnableLiveCameraByType();
        OnLiveCameraStarted?.Invoke();
    }


    /// <summary>
    /// Only the live-camera mask chain's chroma component is toggled; the movie chain and Deckard
    /// are unaffected.
    /// </summary>
    public void EnableChromaKey(bool mode)
    {
        LiveCameraMSKController.ckag.enabled = mode;
    }

    public void SwitchChromaKey()
    {
        SetChromaKey(IVE_Main.manager.SwitchChromaKey());
    }

    /// <summary>
    /// Image performers and null keys are ignored. Mask keys go to the MSK filter chain and crop
    /// material of the current kind, and nothing on the Deckard material changes.
    /// </summary>
    public void SetChromaKey(GaldaNex.ChromaKey chromaKey)
    {
        if (performerType == PerformerType.IMAGE)
            return;

        if (chromaKey == null)
        {
            return;
        }

        if (chromaKey.Id.IsMask)
        {
            if (TypeIsLiveCamera(performerType))
            {
                LiveCameraMSKController.Set(chromaKey);

                liveCameraCrop.SetFloat("_Top", chromaKey.Crop.Top);
                liveCameraCrop.SetFloat("_Bottom", chromaKey.Crop.Bottom);
                liveCameraCrop.SetFloat("_Left", chromaKey.Crop.Left);
                liveCameraCrop.SetFloat("_Right", chromaKey.Crop.Right);
            }

            else if (TypeIsMovie(performerType))
            {
                MovieMSKController.Set(chromaKey);

                videoPlayerCrop.SetFloat("_Top", chromaKey.Crop.Top);
                videoPlayerCrop.SetFloat("_Bottom", chromaKey.Crop.Bottom);
                videoPlayerCrop.SetFloat("_Left", chromaKey.Crop.Left);
                videoPlayerCrop.SetFloat("_Right", chromaKey.Crop.Right);

                // A paused movie would not show the new key, so Frame plays and re-pauses it to
                // redraw the same frame.
                if (videoPlayer.isPaused)
                {
                    StartCoroutine(Frame());
                }
            }
            return;
        }

        // Non-mask keys write every advanced setting into the Deckard chroma material, including
        // its own crop values.
        deckardChromaKey.chromaMat.SetColor("_KeyColor", chromaKey.AdvancedSettings.KeyColor);
        deckardChromaKey.chromaMat.SetFloat("_PreCorrectGamma", chromaKey.AdvancedSettings.PreCorrectGamma);

        deckardChromaKey.chromaMat.SetVector("_Threshold", chromaKey.AdvancedSettings.Threshold);
        deckardChromaKey.chromaMat.SetVector("_ThresholdL", chromaKey.AdvancedSettings.ThresholdL);
        deckardChromaKey.chromaMat.SetVector("_SoftTransition", chromaKey.AdvancedSettings.SoftTransition);
        deckardChromaKey.chromaMat.SetFloat("_MaskPower", chromaKey.AdvancedSettings.MaskPower);

        deckardChromaKey.chromaMat.SetFloat("_despillChroma", chromaKey.AdvancedSettings.DespillChroma);
        deckardChromaKey.chromaMat.SetFloat("_despillLuma", chromaKey.AdvancedSettings.DespillLuma);
        deckardChromaKey.chromaMat.SetFloat("_DespillComposite", chromaKey.AdvancedSettings.CompositeDespill);
        deckardChromaKey.chromaMat.SetFloat("_DespillLumaComposite", chromaKey.AdvancedSettings.CompositeLumaDespill);
        deckardChromaKey.chromaMat.SetFloat("_GreenCastRemove", chromaKey.AdvancedSettings.GreenCastRemove);
        deckardChromaKey.chromaMat.SetFloat("_Border", chromaKey.AdvancedSettings.BorderDefocus);
        deckardChromaKey.chromaMat.SetFloat("_Cleanup", chromaKey.AdvancedSettings.CleanupMask);
        deckardChromaKey.chromaMat.SetFloat("_Range", chromaKey.AdvancedSettings.CleanupRange);




        //// Avanzadas

        deckardChromaKey.chromaMat.SetFloat("_Gamma", chromaKey.AdvancedSettings.Gamma);
        deckardChromaKey.chromaMat.SetFloat("_whiteBallance", chromaKey.AdvancedSettings.WhiteBalance);
        deckardChromaKey.chromaMat.SetFloat("_tint", chromaKey.AdvancedSettings.Tint);

        deckardChromaKey.chromaMat.SetFloat("_TransitionPosition", chromaKey.AdvancedSettings.TransitionPosition);
        deckardChromaKey.chromaMat.SetFloat("_TransitionFalloff", chromaKey.AdvancedSettings.TransitionFalloff);

        deckardChromaKey.chromaMat.SetInt("_iterations", chromaKey.AdvancedSettings.Iterations);
        deckardChromaKey.chromaMat.SetFloat("_ColorInfluence", chromaKey.AdvancedSettings.ColorInfluence);
        deckardChromaKey.chromaMat.SetFloat("_NormalScale", chromaKey.AdvancedSettings.NormalScale);

        deckardChromaKey.chromaMat.SetColor("_BaseColor", chromaKey.AdvancedSettings.BaseColor);
        deckardChromaKey.chromaMat.SetColor("_EmissiveColor", chromaKey.AdvancedSettings.EmissiveColor);
        deckardChromaKey.chromaMat.SetFloat("_Smoothness", chromaKey.AdvancedSettings.Smoothness);
        deckardChromaKey.chromaMat.SetFloat("_Metallic", chromaKey.AdvancedSettings.Metallic);

        deckardChromaKey.chromaMat.SetFloat("_cropTop", chromaKey.Crop.Top);
        deckardChromaKey.chromaMat.SetFloat("_cropBottom", chromaKey.Crop.Bottom);
        deckardChromaKey.chromaMat.SetFloat("_cropLeft", chromaKey.Crop.Left);
        deckardChromaKey.chromaMat.SetFloat("_cropRight", chromaKey.Crop.Right);


        // The color-correction pass exists only when Init found a pass named ColorCorrection;
        // without it these values are not applied.
        if (deckardColorCorrection != null)
        {
            deckardColorCorrection.SetFloat("_midpoint", chromaKey.AdvancedSettings.MidPoint);
            deckardColorCorrection.SetFloat("_Contrast", chromaKey.AdvancedSettings.Contrast);
            deckardColorCorrection.SetFloat("_Saturation", chromaKey.AdvancedSettings.Saturation);
            deckardColorCorrection.SetFloat("_Shadows", chromaKey.AdvancedSettings.Shadows);
            deckardColorCorrection.SetFloat("_Highligts", chromaKey.AdvancedSettings.Highlights);
            deckardColorCorrection.SetFloat("_LuminanceBased", chromaKey.AdvancedSettings.LuminanceBased);
        }
        // A live camera may not have an output texture yet, so the Deckard input is set when one
        // appears.
        if (TypeIsLiveCamera(performerType))
        {
            StartCoroutine(WaitForLiveCamera());
        }
    }

    IEnumerator WaitForLiveCamera()
    {
        yield return new WaitWhile(() => LiveCamera.OutputTexture == null);
        deckardChromaKey.sourceType = DeckardChromaKey.SourceType.InputRenderTexture;
        deckardChromaKey.rtTextureInput = LiveCamera.OutputTexture;
    }
    
    public bool Framing { get; protected set; }
    /// <summary>
    /// Remembers the frame index, plays for one frame so the player renders, then pauses and
    /// restores the index. Framing marks this window for PlayAfterFramingCoroutine.
    /// </summary>
    IEnumerator Frame()
    {
        Framing = true;
        var f = videoPlayer.frame;
        videoPlayer.Play();
        yield return null;
        videoPlayer.Pause(); 
        videoPlayer.frame = f;
        Framing = false;
    }

    Coroutine ItemMovement;
    /// <summary>
    /// Resets alpha to fully opaque before moving. The coroutine handle is stored so StopMove can
    /// stop it.
    /// </summary>
    public void MoveTo(Vector3 pos, float _timeToMove, CameraMovement.MovementInterpolation interpolation = CameraMovement.MovementInterpolation.Linear)
    {
        ResetFade();
        ItemMovement = StartCoroutine(MoveTo(transform, pos, _timeToMove, interpolation));
    }

    public void StopMove()
    {
        if(ItemMovement != null)
        {
            StopCoroutine(ItemMovement);
        }
    }

    /// <summary>
    /// t grows by fixedDeltaTime / _timeToMove on each fixed step, and the curve maps t to the
    /// interpolant. Example: at t = 0.5, Smoothstep gives 0.5 and Sinerp gives about 0.707. If the
    /// last step overshoots (0.02 / 0.03 gives 0.667, then 1.333), Vector3.Lerp clamps the
    /// interpolant to 1, so the object ends on the target.
    /// </summary>
    IEnumerator MoveTo(Transform origin, Vector3 pos, float _timeToMove, CameraMovement.MovementInterpolation interpolation = CameraMovement.MovementInterpolation.Linear)
    {
        Vector3 startPos = origin.position;
        Vector3 endPos = pos;
        float Interpolant = 0;
        float t = 0;

        while (t < 1f)
        {
            t += Time.fixedDeltaTime / _timeToMove;
            switch (interpolation)
            {
                case CameraMovement.MovementInterpolation.Linear:
                    Interpolant = t;
                    break;
                case CameraMovement.MovementInterpolation.Sinerp:
                    Interpolant = Mathf.Sin(t * Mathf.PI * 0.5f);
                    break;
                case CameraMovement.MovementInterpolation.Coserp:
                    Interpolant = 1 - Mathf.Cos(t * Mathf.PI * 0.5f);
                    break;
                case CameraMovement.MovementInterpolation.Exponential:
                    Interpolant = t * t;
                    break;
                case CameraMovement.MovementInterpolation.Smoothstep:
                    Interpolant = t * t * (3 - 2 * t);
                    break;
                case CameraMovement.MovementInterpolation.Smootherstep:
                    Interpolant = t * t * t * (t * (6f * t - 15f) + 10);
                    break;
            }
            origin.position = Vector3.Lerp(startPos, endPos, Interpolant);
            yield return new WaitForFixedUpdate();
        }
    }

    public bool Fading { get; protected set; }

    /// <summary>
    /// DCK_LIVECAMERA takes the live-camera branch and fades through the MSK HSBC base color.
    /// DCK_MOVIE fades only when the color-correction pass exists.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        if (TypeIsLiveCamera(performerType))
        {
            LiveCameraMSKController.hsbc.baseColor = new Color(1, 1, 1, alpha);
        }
        else if (performerType == PerformerType.IMAGE)
        {
            imageRenderer.material.SetColor("_Color", new Color(1, 1, 1, alpha));
        }
        else if (performerType == PerformerType.MOVIE)
        {
            movieTypeRenderer.material.SetFloat("_Alpha", alpha);
        }
        else if (performerType == PerformerType.DCK_MOVIE && deckardColorCorrection != null)
        {
            deckardColorCorrection.SetFloat("_Alpha", alpha);
        }
    }

    /// <summary>
    /// A zero or negative duration sets full opacity at once; otherwise alpha starts at 0 and Fade
    /// raises it.
    /// </summary>
    public void FadeIn(float _timeToFade)
    {
        fadingMode = FadeMode.IN;
        if (_timeToFade > 0f)
        {
            SetAlpha(0f);
            ItemFade = StartCoroutine(Fade(_timeToFade));
        }
        else
        {
            SetAlpha(1f);
        }
    }

    /// <summary>
    /// A zero or negative duration hides the performer at once; otherwise alpha starts at 1 and
    /// Fade lowers it.
    /// </summary>
    public void FadeOut(float _timeToFade)
    {
        fadingMode = FadeMode.OUT;
        if (_timeToFade > 0f)
        {
            SetAlpha(1f);
            ItemFade = StartCoroutine(Fade(_timeToFade));
        }
        else
        {
            SetAlpha(0f);
        }
    }

    Coroutine ItemFade;

    /// <summary>
    /// Clears Fading and stops the stored fade coroutine, leaving alpha wherever the fade had
    /// reached.
    /// </summary>
    public void StopFade()
    {
        Fading = false;
        if (ItemFade == null)
        {
            return;
        }
        StopCoroutine(ItemFade);
        if (Fading)
        {
            if (fadingMode == FadeMode.IN)
            {
                SetAlpha(0f);
            }
            else
            {
                SetAlpha(1f);
            }
        }
        ItemFade = null;
    }

    /// <summary>
    /// Stops any running fade, then forces full opacity whether or not a fade was running.
    /// </summary>
    public void ResetFade()
    {
        if (Fading)
        {
            StopFade();
        }
        SetAlpha(1f);
    }


    /// <summary>
    /// Read on every Fade step, so it decides the direction for the whole fade.
    /// </summary>
    FadeMode fadingMode;

    /// <summary>
    /// With a fixedDeltaTime of 0.02 and a duration of 1, alpha changes by 0.02 on each of 50 fixed
    /// steps; Fading is cleared after the last one.
    /// </summary>
    IEnumerator Fade(float _timeToFade)
    {
        Fading = true;
        float t = 0f;
        while (t < 1f)
        {
            t += (Time.fixedDeltaTime / _timeToFade);
            if (fadingMode == FadeMode.IN)
            {
                SetAlpha(t);
            }
            else
            {
                SetAlpha(1f - t);
            }
            yield return new WaitForFixedUpdate();
        }
        Fading = false;
    }

    /// <summary>
    /// Holds the four MSK filter components found on one parent transform, one instance for the
    /// live camera and one for the movie. Set copies a key's BaseSettings into them.
    /// </summary>
    class MSKController
    {
        public FilterHSBC hsbc;
        public ChromaKey_Alpha_General ckag;
        public Blur_General bg;
        public MaskAlpha_Expert mae;

        public MSKController(Transform parent)
        {
            ckag = parent.GetComponent<ChromaKey_Alpha_General>();
            bg = parent.GetComponent<Blur_General>();
            mae = parent.GetComponent<MaskAlpha_Expert>();
            hsbc = parent.GetComponent<FilterHSBC>();
        }

        /// <summary>
        /// Copies key thresholds, blur, alpha edge and HSBC adjustments from the key's
        /// BaseSettings; other key data is not used here.
        /// </summary>
        public void Set(GaldaNex.ChromaKey chromaKey)
        {
            ckag.dChroma = chromaKey.BaseSettings.dChroma;
            ckag.dChromaT = chromaKey.BaseSettings.dChromaT;
            ckag.dLuma = chromaKey.BaseSettings.dLuma;
            ckag.dLumaT = chromaKey.BaseSettings.dLumaT;
            bg.blurX = chromaKey.BaseSettings.blurX;
            bg.blurY = chromaKey.BaseSettings.blurY;
            bg.blurIterations = chromaKey.BaseSettings.blurIterations;
            mae.alphaEdge = chromaKey.BaseSettings.alphaEdge;
            mae.alphaPow = chromaKey.BaseSettings.alphaPow;

            hsbc.hue = chromaKey.BaseSettings.hue;
            hsbc.saturation = chromaKey.BaseSettings.saturation;
            hsbc.brightness = chromaKey.BaseSettings.brightness;
            hsbc.contrast = chromaKey.BaseSettings.contrast;
        }
    }
}
