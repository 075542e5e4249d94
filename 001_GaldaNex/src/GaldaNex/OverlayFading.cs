/*
 * Defines an enum with three fade states for overlays: None, FadeOn and FadeOff.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using SimpleJSON;


namespace GaldaNex
{
    public enum OverlayFading
    {
        None, FadeOn, FadeOff
    }
}
