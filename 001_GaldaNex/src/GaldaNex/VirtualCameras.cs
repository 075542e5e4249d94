/*
 * Serializable settings records. CustomFxMaterials pairs an int id with a Material and a material
 * index. VirtualCamera stores a live device choice and its video mode, and uses Performer.Play to
 * convert between the device/mode indexes, a description string, and width, height, frame rate and
 * format.
 */
using UnityEngine;
using System;

#pragma warning disable IDE1006, IDE0051, IDE0060

namespace GaldaNex
{
    [Serializable]
    public class CustomFxMaterials
    {
        public int instanceId;
        public Material material;
        public int materialIndex;
    }

    [Serializable]
    public class VirtualCamera {
        // IVE properties
        public string LiveCameraName = "";
        public int LiveCameraIndex = 0;
        public int LiveCameraMode = 0;
        public bool Deinterlace = false;

        // Video properties
        public int Width;
        public int Height;
        public string Format = "";
        public float FrameRate;
        public string Description = "";

        /// <summary>
        /// Asks Performer.Play for the text of the current device and mode. The result is returned
        /// and not stored in Description.
        /// </summary>
        public string GetDescriptionFromParameter() {
            return Performer.Play.GetDeviceDescription(LiveCameraIndex, LiveCameraMode);
        }

        /// <summary>
        /// Fills Width, Height, FrameRate and Format from Description through out parameters.
        /// </summary>
        public void GetParameterFromDescription() {
            Performer.Play.GetParameterFromDescription (Description, out Width, out Height, out FrameRate, out Format);
        }
        /// <summary>
        /// The reverse lookup: the stored video fields choose LiveCameraMode.
        /// </summary>
        public void GetModeFromParameter() {
            LiveCameraMode = Performer.Play.GetModeFromParameter(Width, Height, FrameRate, Format);
        }

        public void CopyFrom(VirtualCamera other) {
            // A null source leaves every field unchanged.
            if (other == null) {
                return;
            }

            LiveCameraName = other.LiveCameraName;
            LiveCameraIndex = other.LiveCameraIndex;
            LiveCameraMode = other.LiveCameraMode;
            Deinterlace = other.Deinterlace;

            Width = other.Width;
            Height = other.Height;
            FrameRate = other.FrameRate;
            Format = other.Format;
            Description = other.Description;
        }

        // override Object methods
        public override bool Equals(object obj)
        {
            VirtualCamera vc = obj as VirtualCamera;

            if (vc == null)
            {
                return false;
            }

            // All nine fields must match, and FrameRate is compared as an exact float.
            if (
                LiveCameraName != vc.LiveCameraName ||
                LiveCameraIndex != vc.LiveCameraIndex ||
                LiveCameraMode != vc.LiveCameraMode ||
                Deinterlace != vc.Deinterlace ||
                Width != vc.Width ||
                Height != vc.Height ||
                FrameRate != vc.FrameRate ||
                Format != vc.Format ||
                Description != vc.Description)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode() { return base.GetHashCode(); }
    }
}
