/*
 * Connects a performer settings window to the live performer: each window event updates the
 * working copy EditedPerformer and pushes the change to Performer.Play or the chroma-key manager.
 * Init subscribes all handlers and fills the image and camera lists. For live cameras,
 * UpdateCamera arranges for InitCameraMode to run once the camera has started, so the resolution,
 * frame-rate and format dropdowns reflect the actual device. UpdatePerformer loads a saved
 * performer into the working copy and applies it.
 */
using System;
using System.Linq;
using GaldaNex;
using static PerformerPlay;

public class BasePerformer
{
    public PerformerWindow Controller;
    /// <summary>
    /// Working copy edited by the window handlers; changes reach playback only through the
    /// SetPerformer calls.
    /// </summary>
    public PerformerSettings EditedPerformer = new PerformerSettings();
    public void Init(PerformerWindow performerWindow)
    {
        Controller = performerWindow;
        // Setting
        Controller.OnPerformerTypeDrop += (string value) =>
        {
            Performer.Play.VideoLoopAndPlay(false);
            if (Enum.TryParse(value, true, out EditedPerformer.type))
            {
                if (Performer.Play.TypeIsMovie(EditedPerformer.type))
                {
                    Controller.MovieFileBrowser.Initialize(EditedPerformer.moviePath);
                }
                UpdateCamera();
                Performer.Play.PlayAfterFraming();
                Performer.Play.ResetMovieSize();
            }
        };
        // Stores the chroma key id in the settings, registers it with the manager and applies the
        // value to the performer.
        Controller.OnChromaChanged += (value) =>
        {
            EditedPerformer.chromaKeyId.CopyFrom(value.Id);
            IVE_Main.manager.SetChromaKey(value.Id);
            Performer.SetChromaKey(value);
        };
        Controller.OnSelectImageDrop += () =>
        {
            EditedPerformer.imageIndex = Controller.SelectImageDrop.index;
            Performer.Play.SetPerformer(EditedPerformer);
        };
        Controller.MovieFileBrowser.OnOpenFile += (value) =>
        {
            EditedPerformer.moviePath = value;
            Performer.Play.SetPerformer(EditedPerformer);
        };
        Controller.OnSelectLiveCameraDrop += (value) =>
        {
            EditedPerformer.camera.LiveCameraName = value;
            EditedPerformer.camera.LiveCameraIndex = Controller.SelectLiveCameraDrop.index;
            UpdateCamera();
        };
        // Parses a "WxH" label, e.g. "1280x720" gives Width 1280 and Height 720 (a part that fails
        // to parse becomes 0). It then takes the first frame rate offered for that size and the
        // first format for that size and rate before applying.
        Controller.OnSelectResolutionDrop += (value) =>
        {
            string[] resolutions = value.Trim().Split('x');
            if (resolutions.Length >= 2)
            {
                int.TryParse(resolutions[0].Trim(), out EditedPerformer.camera.Width);
                int.TryParse(resolutions[1].Trim(), out EditedPerformer.camera.Height);

                var fpsList = Performer.Play.GetDeviceFPS(EditedPerformer.camera.LiveCameraName, EditedPerformer.camera.Width, EditedPerformer.camera.Height);
                if (fpsList.Count > 0) float.TryParse(fpsList[0], out EditedPerformer.camera.FrameRate);
                var formatList = Performer.Play.GetDeviceFormat(EditedPerformer.camera.LiveCameraName, EditedPerformer.camera.Width, EditedPerformer.camera.Height, EditedPerformer.camera.FrameRate);
                if (formatList.Count > 0) EditedPerformer.camera.Format = formatList[0];

                UpdateCamera();
            }
        };
        // The format is chosen again because the available formats depend on the frame rate as
        // well as the size.
        Controller.OnFPSDrop += (value) =>
        {
            float.TryParse(value, out EditedPerformer.camera.FrameRate);
            var formatList = Performer.Play.GetDeviceFormat(EditedPerformer.camera.LiveCameraName, EditedPerformer.camera.Width, EditedPerformer.camera.Height, EditedPerformer.camera.FrameRate);
            if (formatList.Count > 0) EditedPerformer.camera.Format = formatList[0];
            UpdateCamera();
        };
        Controller.OnCameraFormatDrop += (value) =>
        {
            EditedPerformer.camera.Format = value;
            UpdateCamera();
        };
        Controller.OnDeinterlaceToggle += (value) =>
        {
            EditedPerformer.camera.Deinterlace = value;
            Performer.Play.Deinterlace(value);
        };
        Controller.OnFlipHorizontalToggle += (value) =>
        {
            EditedPerformer.flip = value;
            Performer.Play.Flip(value);
        };
        Controller.OnMovieVolume += (value) =>
        {
            EditedPerformer.movieVolume = value;
        };
        Controller.OnMovieStartTime += (value) =>
        {
            EditedPerformer.movieStartTime = value;
        };
        Controller.OnHideOnEnd += (value) =>
        {
            EditedPerformer.hideOnEnd = value;
        };
        InitCameraList();
    }

    /// <summary>
    /// One-shot handler: it refreshes the dropdowns from the running device, then unsubscribes
    /// itself.
    /// </summary>
    void OnLiveCameraStarted()
    {
        InitCameraMode();
        Performer.Play.OnLiveCameraStarted -= OnLiveCameraStarted;
    }
    /// <summary>
    /// The working copy gets a copy of p, while p itself is sent to the performer. UpdateCamera
    /// then reapplies the copy with the flag set and hooks the live camera refresh.
    /// </summary>
    public void UpdatePerformer(PerformerSettings p)
    {
        EditedPerformer.CopyFrom(p);
        Performer.Play.SetPerformer(p);
        Performer.SetChromaKey(IVE_Main.manager.SetChromaKey(p.chromaKeyId));
        UpdateCamera();
    }
    /// <summary>
    /// For live camera types, subscribes the one-shot start handler before applying, so the
    /// dropdowns refresh once the camera is running.
    /// </summary>
    public void UpdateCamera()
    {
        if (Performer.Play.TypeIsLiveCamera(EditedPerformer.type))
        {
            Performer.Play.OnLiveCameraStarted += OnLiveCameraStarted;
        }
        Performer.Play.SetPerformer(EditedPerformer, true);
    }
    void InitCameraList()
    {
        Controller.SelectImageDrop.choices.Clear();
        for (int i = 0; i < Performer.Play.Silhouette.Count; i++) Controller.SelectImageDrop.choices.Add(Performer.Play.Silhouette[i].name);
        Controller.SelectLiveCameraDrop.choices.Clear();
        foreach (var value in Performer.Play.GetDeviceName()) Controller.SelectLiveCameraDrop.choices.Add(value);
        InitCameraMode();
    }
    /// <summary>
    /// Does nothing unless the performer is a live camera. Each dropdown is refilled from the
    /// device and set without notify so no handler fires. The saved value is selected if the device
    /// offers it, otherwise the first choice, or an empty string if there are none.
    /// </summary>
    public void InitCameraMode()
    {
        if (!Performer.Play.TypeIsLiveCamera(EditedPerformer.type)) return;
        InitParameters(ref EditedPerformer.camera);

        Controller.SelectLiveCameraDrop.SetValueWithoutNotify(EditedPerformer.camera.LiveCameraName);
        var resolutions = Performer.Play.GetDeviceResolution(EditedPerformer.camera.LiveCameraName);
        Controller.SelectResolutionDrop.choices.Clear();
        foreach (var value in resolutions) Controller.SelectResolutionDrop.choices.Add(value);
        var resolution = $"{EditedPerformer.camera.Width}x{EditedPerformer.camera.Height}";
        if (resolutions.Count > 0)
        {
            if (resolutions.Contains(resolution)) Controller.SelectResolutionDrop.SetValueWithoutNotify(resolution);
            else Controller.SelectResolutionDrop.SetValueWithoutNotify(resolutions[0]);
        }
        else Controller.SelectResolutionDrop.SetValueWithoutNotify(string.Empty);

        var fpsList = Performer.Play.GetDeviceFPS(EditedPerformer.camera.LiveCameraName);
        Controller.FPSDrop.choices.Clear();
        foreach (var value in fpsList) Controller.FPSDrop.choices.Add(value);
        // Two decimals match the FPS list strings, e.g. 29.97 gives "29.97" and 30 gives "30.00".
        var fps = EditedPerformer.camera.FrameRate.ToString("F2");// F2 => XX.xx
        if (fpsList.Count > 0)
        {
            if (fpsList.Contains(fps)) Controller.FPSDrop.SetValueWithoutNotify(fps);
            else Controller.FPSDrop.SetValueWithoutNotify(fpsList[0]);
        }
        else Controller.FPSDrop.SetValueWithoutNotify(string.Empty);

        var formatList = Performer.Play.GetDeviceFormat(EditedPerformer.camera.LiveCameraName);
        Controller.CameraFormatDrop.choices.Clear();
        foreach (var value in formatList) Controller.CameraFormatDrop.choices.Add(value);
        if (formatList.Count > 0)
        {
            if (formatList.Contains(EditedPerformer.camera.Format)) Controller.CameraFormatDrop.SetValueWithoutNotify(EditedPerformer.camera.Format);
            else Controller.CameraFormatDrop.SetValueWithoutNotify(formatList[0]);
        }
        else Controller.CameraFormatDrop.SetValueWithoutNotify(string.Empty);

    }
    /// <summary>
    /// Overwrites the camera fields with the device's current mode when a device exists; otherwise
    /// the stored values stay. Either way, the description is rebuilt from the parameters and then
    /// parsed back into them.
    /// </summary>
    void InitParameters(ref VirtualCamera vc)
    {
        var device = Performer.Play.LiveCamera.Device;
        if (device != null)
        {
            vc.LiveCameraName = device.Name;
            vc.LiveCameraIndex = device.DeviceIndex;
            vc.Width = device.CurrentWidth;
            vc.Height = device.CurrentHeight;
            vc.FrameRate = device.CurrentFrameRate;
            vc.Format = device.CurrentDeviceFormat;
            vc.LiveCameraMode = Performer.Play.GetDeviceMode(vc);
        }
        vc.Description = vc.GetDescriptionFromParameter();
        vc.GetParameterFromDescription();
    }
}
