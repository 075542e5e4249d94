// Stand-in for the RenderHeads.Media.AVProLiveCamera.AVProLiveCamera component of the AVPro Live Camera
// asset: which device and mode to open; Begin (also at Start) starts that device of the manager's list.
using UnityEngine;

namespace RenderHeads.Media.AVProLiveCamera
{
    public class AVProLiveCamera : MonoBehaviour
    {
        public enum SelectDeviceBy
        {
            Default,
            Name,
            Index
        }

        public enum SelectModeBy
        {
            Default,
            Resolution,
            Index
        }

        public SelectDeviceBy _deviceSelection = SelectDeviceBy.Default;
        public SelectModeBy _modeSelection = SelectModeBy.Default;
        public SelectDeviceBy _videoInputSelection = SelectDeviceBy.Default;
        public string _desiredDeviceName = "";
        public int _desiredDeviceIndex;
        public int _desiredModeIndex;
        public bool _flipX;

        public AVProLiveCameraDevice Device { get; private set; }

        /// <summary>What the device shows: blank, the size of the running mode.</summary>
        public Texture OutputTexture { get; private set; }

        /// <summary>As the component does when the scene starts: it opens the chosen device.</summary>
        protected void Start()
        {
            Begin();
        }

        public void Begin()
        {
            AVProLiveCameraManager manager = AVProLiveCameraManager.Instance;
            if (manager == null || manager.NumDevices == 0)
                return;
            Device?.Close();
            Device = null;
            switch (_deviceSelection)
            {
                case SelectDeviceBy.Index:
                    Device = manager.GetDevice(_desiredDeviceIndex);
                    break;
                case SelectDeviceBy.Name:
                    for (int i = 0; i < manager.NumDevices && Device == null; i++)
                    {
                        if (manager.GetDevice(i).Name == _desiredDeviceName)
                            Device = manager.GetDevice(i);
                    }
                    break;
                default:
                    Device = manager.GetDevice(0);
                    break;
            }
            if (Device == null)
                return;
            Device.FlipX = _flipX;
            Device.Start(_modeSelection == SelectModeBy.Index ? _desiredModeIndex : 0, -1);
            OutputTexture = new RenderTexture(Device.CurrentWidth, Device.CurrentHeight, 0);
        }
    }
}
