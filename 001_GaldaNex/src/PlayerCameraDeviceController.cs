/*
 * Lets the user pick and configure the performer's live camera source from the dropdowns and
 * toggles of a UI document, and pushes each choice to the shared Performer.Play player. Start
 * looks up the controls and registers their callbacks, so it must run before Initialize, which
 * fetches the current view's performer settings and fills the source list. Each change writes the
 * performer's camera settings, calls UpdateCamera to apply them, and rebuilds the resolution, FPS
 * and format lists from that device.
 */
using RenderHeads.Media.AVProLiveCamera;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class PlayerCameraDeviceController : UIBaseController<bool>
{
    //--------------------------------------------------------------
    [SerializeField]
    UIDocument document;
    [SerializeField]
    WindowController windowController;

    //--------------------------------------------------------------
    // 02 Settings
    public DropdownField SelectLiveCameraDrop;
    public DropdownField SelectResolutionDrop;
    public DropdownField FPSDrop;
    public DropdownField CameraFormatDrop;
    Toggle FlipHorizontalToggle;
    Toggle DeinterlaceToggle;

    //--------------------------------------------------------------
    GaldaNex.PerformerSettings performer;

    public override string Name => "PlayerCameraDevice";
    public override UIDocument Document => document;
    public override WindowController WindowController => windowController;

    //--------------------------------------------------------------
    void Start()
    {
        SelectLiveCameraDrop = document.rootVisualElement.Q<DropdownField>("select-live-camera-drop");
        SelectLiveCameraDrop.RegisterValueChangedCallback(evt =>
        {
            performer.camera.LiveCameraName = evt.newValue;
            // The source list holds silhouettes first, then devices, so this removes the
            // silhouette offset: with 2 silhouettes, choice 3 gives device index 1, while choice 0
            // gives -2.
            performer.camera.LiveCameraIndex = SelectLiveCameraDrop.index - Performer.Play.Silhouette.Count;
            UpdateCamera();
        });

        SelectResolutionDrop = document.rootVisualElement.Q<DropdownField>("select-resolution-drop");
        SelectResolutionDrop.RegisterValueChangedCallback(evt => OnSelectResolution(evt.newValue));

        FPSDrop = document.rootVisualElement.Q<DropdownField>("fps-drop");
        FPSDrop.RegisterValueChangedCallback(evt => OnSelectFPS(evt.newValue));

        CameraFormatDrop = document.rootVisualElement.Q<DropdownField>("camera-format-drop");
        CameraFormatDrop.RegisterValueChangedCallback(evt => 
        {
            performer.camera.Format = evt.newValue;
            UpdateCamera();
        });

        FlipHorizontalToggle = document.rootVisualElement.Q<Toggle>("flip-horizontal-toggle");
        FlipHorizontalToggle.RegisterValueChangedCallback(evt =>
        {
            performer.flip = evt.newValue;
            Performer.Play.Flip(evt.newValue);
        });

        DeinterlaceToggle = document.rootVisualElement.Q<Toggle>("deinterlace-toggle");
        DeinterlaceToggle.RegisterValueChangedCallback(evt =>
        {
            performer.camera.Deinterlace = evt.newValue;
            Performer.Play.Deinterlace(evt.newValue);
        });

        base.Start();
    }

    public override void Initialize(bool dummy = false)
    {
        // With no current view the method returns before the list is filled and performer stays
        // unset.
        GaldaNex.View view = IVE_Main.manager.GetCurrentView();
        if (view == null) return;
        performer = view.GetPerformer();

        // Group 02 Setting 카메라 장치 목록 초기화
        InitCameraList();
        // Adds the silhouette offset back, the inverse of the change callback, so a stored index
        // of 1 with 2 silhouettes selects choice 3.
        SelectLiveCameraDrop.index = performer.camera.LiveCameraIndex + Performer.Play.Silhouette.Count;
    }

    /// <summary>카메라 장치 목록 초기화</summary>
    void InitCameraList()
    {
        List<string> devices;

        SelectLiveCameraDrop.choices.Clear();

        // Silhouette names must come before device names, because the index arithmetic in Start
        // and Initialize depends on that order.
        for (int i = 0; i < Performer.Play.Silhouette.Count; i++)
        {
            SelectLiveCameraDrop.choices.Add(Performer.Play.Silhouette[i].name);
        }

        devices = Performer.Play.GetDeviceName();
        foreach (string device in devices)
        {
            SelectLiveCameraDrop.choices.Add(device);
        }

        InitCameraMode();
    }

    /// <summary>Live Camera 모드 초기화</summary>
    void InitCameraMode()
    {
        List<string> modes;

        // Syncs the settings with the running device before the lists are queried by name and
        // size.
        InitParameters(ref performer.camera);

        modes = Performer.Play.GetDeviceResolution(performer.camera.LiveCameraName);
        SelectResolutionDrop.choices.Clear();
        foreach (string mode in modes)
        {
            SelectResolutionDrop.choices.Add(mode);
        }
        // Values are set without notify so that filling the lists does not fire the change
        // callbacks, which would call UpdateCamera and come back here.
        if (modes.Count > 0)
            SelectResolutionDrop.SetValueWithoutNotify($"{performer.camera.Width}x{performer.camera.Height}");
        else
            SelectResolutionDrop.SetValueWithoutNotify("");

        // The FPS list depends on the width and height set above, and the format list below
        // depends on the frame rate, so this order must hold.
        modes = Performer.Play.GetDeviceFPS(performer.camera.LiveCameraName, performer.camera.Width, performer.camera.Height);
        FPSDrop.choices.Clear();
        foreach (string mode in modes)
        {
            FPSDrop.choices.Add(mode);
        }
        if (modes.Count > 0)
            FPSDrop.SetValueWithoutNotify(performer.camera.FrameRate.ToString("F2"));
        else
            FPSDrop.SetValueWithoutNotify("");

        modes = Performer.Play.GetDeviceFormat(performer.camera.LiveCameraName, performer.camera.Width, performer.camera.Height, performer.camera.FrameRate);
        CameraFormatDrop.choices.Clear();
        foreach (string mode in modes)
        {
            CameraFormatDrop.choices.Add(mode);
        }
        if (modes.Count > 0)
            CameraFormatDrop.SetValueWithoutNotify(performer.camera.Format);
        else
            CameraFormatDrop.SetValueWithoutNotify("");
    }

    /// <summary>Setting 값 초기화</summary>
    void InitParameters(ref GaldaNex.VirtualCamera vc)
    {
        // A negative index marks a silhouette choice, so the device sync and the description round
        // trip are skipped.
        if (vc.LiveCameraIndex < 0) return;
        AVProLiveCameraDevice device = Performer.Play.LiveCamera.Device;
        if (device != null)
        {
            vc.LiveCameraName = device.Name;
            vc.LiveCameraIndex = device.DeviceIndex;
            // Copies name, index and mode from the device that is actually open, which can differ
            // from what was requested.
            vc.LiveCameraMode = Performer.Play.LiveCamera._desiredModeIndex;
        }

        // Builds the description from the parameters and then parses it back into them.
        vc.Description = vc.GetDescriptionFromParameter();
        vc.GetParameterFromDescription();
    }

    /// <summary>카메라 모드 갱신</summary>
    void UpdateCamera()
    {
        // Applies the settings first, so the rebuilt lists reflect the device that was actually
        // applied.
        Performer.Play.SetLiveCamera(performer.camera, performer.flip);
        InitCameraMode();
    }

    /// <summary>Live Camera 해상도 설정</summary>
    void OnSelectResolution(string value)
    {
        // "1920x1080" gives width 1920 and height 1080; a value without 'x' is ignored, and a part
        // that fails to parse sets that size to 0.
        string[] elements = value.Trim().Split('x');
        if (elements.Length >= 2)
        {
            int.TryParse(elements[0].Trim(), out performer.camera.Width);
            int.TryParse(elements[1].Trim(), out performer.camera.Height);

            List<string> fps = Performer.Play.GetDeviceFPS(performer.camera.LiveCameraName, performer.camera.Width, performer.camera.Height);
            // The first FPS listed for the new size is taken, so the format lookup after
            // UpdateCamera uses a valid size and rate pair.
            if (fps.Count > 0)
                float.TryParse(fps[0], out performer.camera.FrameRate);

            UpdateCamera();
        }
    }

    /// <summary>Live Camera FPS 설정</summary>
    void OnSelectFPS(string value)
    {
        float.TryParse(value, out performer.camera.FrameRate);

        List<string> format = Performer.Play.GetDeviceFormat(performer.camera.LiveCameraName, performer.camera.Width, performer.camera.Height, performer.camera.FrameRate);
        // A new frame rate resets the format to the first one the device lists for that size and
        // rate.
        if (format.Count > 0) performer.camera.Format = format[0];

        UpdateCamera();
    }

    // Window가 닫힐 때 호출
    public override void Dispose()
    {
        // Holds no extra resources; the callbacks registered in Start are not removed here.
        base.Dispose();
    }
}
