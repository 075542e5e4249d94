using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenderHeads.Media.AVProLiveCamera;

public class IVE_Video : AVProLiveCamera
{
    #region PUBLIC_PROPERTIES
    /// <summary>
    /// Get if IVE_Video component is initialized or not
    /// </summary>
    public bool Initialized { get; protected set; }
    /// <summary>
    /// Get the last Result of this component functions, usually this is empty string, but if in some function initialization error appear
    /// a string resul will described the error type
    /// </summary>
    public string Result { get; protected set; } = "";
    #endregion

    #region PRIVATE_FIELDS
    private AVProLiveCameraMaterialApply materialApply;
    private MeshRenderer mesh;
    private Transform canvas, overlay;
    #endregion

    #region PUBLIC_FIELDS
    public int liveCamIndex = -1;
    #endregion

    #region PRIVATE_FIELDS
    private List<int> selectionDeviceIndex = new List<int>();
    #endregion

    #region PUBLIC_METHODS
    /// <summary>
    /// Initialize this component
    /// </summary>
    /// <param name="index">The start cam index</param>
    public bool Init(int index)
    {
        Result = "";
        if (AVProLiveCameraManager.Instance == null)
        {
            Result = "Could not find AVProLiveCameraManager component";
            return false;
        }

        // Getting all camera available except the ones to exclude
        List<string> cameras = new List<string>();
        selectionDeviceIndex.Clear();
        for (int i = 0; i < AVProLiveCameraManager.Instance.NumDevices; i++)
        {
            string cameraName = AVProLiveCameraManager.Instance.GetDevice(i).Name;
            if (!IVE_Main.ExcludeLiveCamera.Contains(cameraName))
            {
                cameras.Add(cameraName);
                selectionDeviceIndex.Add(i);
            }
        }
        
        // Assign canvas, video and material
        canvas = transform.Find("Canvas");
        if (canvas == null)
        {
            Result = "Could not find Canvas transform in VideoCanvas gameobject";
            return false;
        }

        overlay = transform.Find("Overlay");
        if (overlay == null)
        {
            Result = "Could not find Overlay transform in VideoCanvas gameobject";
            return false;
        }

        if (!canvas.TryGetComponent(out mesh))
        {
            Result = "Could not find MeshRenderer component in VideoCanvas/Canvas gameobject";
            return false;
        }

        if (!canvas.TryGetComponent(out materialApply))
        {
            Result = "Could not find AVProLiveCameraMaterialApply component in VideoCanvas/Canvas gameobject";
            return false;
        }

        // Creating unlit shader material
        Shader shader = Shader.Find("UI/Unlit/Transparent");
        // The same material goes to both the renderer and the camera's material applier, so the
        // frames land on the displayed surface.
        materialApply.Material = mesh.material = new Material(shader);

        Initialized = true;

        // Select the camera with the desired index
        return Set(index);
    }
    /// <summary>
    /// Set the camera with the desired index
    /// </summary>
    public bool Set(int index)
    {
        if (!Initialized)
        {
            Result = "IVE_Video non yet inizialized";
            return false;
        }
        if (AVProLiveCameraManager.Instance.NumDevices == 0)
        {
            Result = "Could not find AVProLiveCameraManager component";
            return false;
        }

        // Assign index and sttart capturing
        _modeSelection = SelectModeBy.Index;
        _videoInputSelection = SelectDeviceBy.Default;
        _deviceSelection = SelectDeviceBy.Index;
        _desiredModeIndex = 0;
        // The index is clamped to the full device count, excluded devices included;
        // selectionDeviceIndex is not consulted here.
        liveCamIndex = Mathf.Clamp(index, 0, AVProLiveCameraManager.Instance.NumDevices - 1);
        _desiredDeviceIndex = liveCamIndex;
        Begin();

        if (!Device.IsRunning)
        {
            Result = "[AVPro Live Camera] Device " + index.ToString() + " failed to start.";
            return false;
        }

        // Assign result
        name = "video_source_" + index.ToString();
        Result = Device.Name;
        return true;
    }
    /// <summary>
    /// Switch to the next LiveCam
    /// </summary>
    public bool Switch()
    {
        // Select next index or start over
        int index = liveCamIndex + 1;
        // Past the last device it wraps to 0.
        if (index >= AVProLiveCameraManager.Instance.NumDevices)
            index = 0;

        return Set(index);
    }
    /// <summary>
    /// Restart the current Live Cam
    /// </summary>
    public IEnumerator Restart()
    {
        // Waits a frame before starting the device again.
        yield return null;
        Begin();
    }
    /// <summary>
    /// Flip the X position of the live cam frame to update LiveCam view (on window focus for example)
    /// </summary>
    public void SetFocus()
    {
        if(Device != null)
        {
            // Toggling FlipX twice and forcing an update in between redraws the frame while
            // leaving the flip setting as it was.
            Device.FlipX = !Device.FlipX;   // flip x
            Device.Update(true);            // call update manually
            Device.FlipX = !Device.FlipX;   // restore value
        }
    }
    #endregion

    #region UNITY_CALLBACKS
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!Initialized)
            return;

        if (hasFocus)
            SetFocus();
    }
    #endregion
}
