// Stand-in for RenderHeads.Media.AVProLiveCamera.AVProLiveCameraMaterialApply of the AVPro Live Camera
// asset: holds the material the camera's frames would be put on.
using UnityEngine;

namespace RenderHeads.Media.AVProLiveCamera
{
    public class AVProLiveCameraMaterialApply : MonoBehaviour
    {
        public Material Material { get; set; }
    }
}
