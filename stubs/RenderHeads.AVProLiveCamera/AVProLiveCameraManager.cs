// Stand-in for RenderHeads.Media.AVProLiveCamera.AVProLiveCameraManager of the AVPro Live Camera asset:
// the list of capture devices. There are none, unless the setting IVE_LIVE_CAMERAS (an environment
// variable) names some, separated by ';'; each then has two modes, 1920x1080 at 25 fps and 1280x720 at 50 fps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RenderHeads.Media.AVProLiveCamera
{
    public class AVProLiveCameraManager : MonoBehaviour
    {
        static List<AVProLiveCameraDevice> devices;
        static string devicesSetting;

        public static AVProLiveCameraManager Instance { get; private set; }

        static List<AVProLiveCameraDevice> Devices
        {
            get
            {
                string setting = Environment.GetEnvironmentVariable("IVE_LIVE_CAMERAS") ?? "";
                if (devices == null || setting != devicesSetting)
                {
                    devicesSetting = setting;
                    devices = setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(name => name.Trim()).Where(name => name.Length > 0)
                        .Select((name, index) => new AVProLiveCameraDevice(name, index,
                            new AVProLiveCameraDeviceMode(1920, 1080, 25f, "YUY2"), new AVProLiveCameraDeviceMode(1280, 720, 50f, "YUY2")))
                        .ToList();
                }
                return devices;
            }
        }

        public int NumDevices => Devices.Count;

        public AVProLiveCameraDevice GetDevice(int index)
        {
            return index >= 0 && index < Devices.Count ? Devices[index] : null;
        }

        protected void Awake()
        {
            if (Instance == null)
                Instance = this;
        }

        protected void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}
