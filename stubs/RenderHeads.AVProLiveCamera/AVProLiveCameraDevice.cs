// Stand-in for RenderHeads.Media.AVProLiveCamera.AVProLiveCameraDevice and AVProLiveCameraDeviceMode of
// the AVPro Live Camera asset: a named capture device with its modes; started, it runs in the chosen
// mode (no frames are captured).
using System.Collections.Generic;

namespace RenderHeads.Media.AVProLiveCamera
{
    public class AVProLiveCameraDeviceMode
    {
        public AVProLiveCameraDeviceMode(int width, int height, float fps, string format)
        {
            Width = width;
            Height = height;
            FPS = fps;
            Format = format;
        }

        public int Width { get; }
        public int Height { get; }
        public float FPS { get; }
        public string Format { get; }
    }

    public class AVProLiveCameraDevice
    {
        readonly List<AVProLiveCameraDeviceMode> modes;
        AVProLiveCameraDeviceMode current;

        public AVProLiveCameraDevice(string name, int index, params AVProLiveCameraDeviceMode[] modes)
        {
            Name = name;
            DeviceIndex = index;
            this.modes = new List<AVProLiveCameraDeviceMode>(modes);
            current = this.modes.Count > 0 ? this.modes[0] : null;
        }

        public string Name { get; }
        public int DeviceIndex { get; }
        public int NumModes => modes.Count;
        public bool IsRunning { get; private set; }
        public bool FlipX { get; set; }
        public bool Deinterlace { get; set; }
        public int CurrentWidth => current?.Width ?? 0;
        public int CurrentHeight => current?.Height ?? 0;
        public float CurrentFrameRate => current?.FPS ?? 0f;
        public string CurrentDeviceFormat => current?.Format ?? "";

        public AVProLiveCameraDeviceMode GetMode(int index)
        {
            return index >= 0 && index < modes.Count ? modes[index] : null;
        }

        /// <summary>Runs the device in that mode (-1: the mode it had); the video input is not used here.</summary>
        public bool Start(int modeIndex, int videoInputIndex = -1)
        {
            if (modes.Count == 0)
                return false;
            if (modeIndex >= 0)
                current = modes[System.Math.Min(modeIndex, modes.Count - 1)];
            IsRunning = true;
            return true;
        }

        public void Stop()
        {
            IsRunning = false;
        }

        public void Close()
        {
            IsRunning = false;
        }

        /// <summary>Would take the latest frame; there is none.</summary>
        public void Update(bool force)
        {
        }
    }
}
