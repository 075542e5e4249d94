/*
 * Holds shared constants: the version string the about window shows, asset paths, icon resource
 * names, a manual link, group names, layer names and accepted media extensions, plus serializable
 * menu data types and enums.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public static class Constants
{
    #region STRING
    /// <summary>
    /// AboutController appends this to the license_version label's text.
    /// </summary>
    public const string Version = "3.0";
    public const string CompanyName = "Brilenor";
    #region PATH

    public const string ScenesAssetPath = "Assets/IVE/Scenes";
    public const string LicenseScenePath = "Assets/IVE/Scenes/LicenseValidation.unity";

    #endregion

    #region ICONS

    public const string IVE_EDITOR_ICON = "ICO EDITOR 128";
    public const string IVE_PLAYER_ICON = "ICO PLAYER 128";
    public const string IVE_LOGO = "VSLIGHT O2 4K";

    #endregion

    #region LINKS

    public const string ManualeUtente = "https://licensing.vendor.example/manuals/1/Versione%202.10/VIRTUAL%20SET%20LIGHT%202.1%20-%20Manuale%20Utente.pdf";

    #endregion

    public const string Scenes = "Scenes";
    public const string Scene = "Scene";
    public const string View = "View";
    public const string Lights = "Lights";
    public const string Object3D = "Object3D";
    public const string Carousels = "Carousels";
    public const string Chart = "Chart";
    public const string Spline = "Spline";
    public const string OverlayPath = "Overlay Path";
    public const string Performer = "Performer";
    public const string TimelineGameObjects = "TimelineGameObjects";
    public const string LoudnessGameObjects = "LoudnessGameObjects";
    public const string MovieTracks = "MovieTracks";
    public const string AudioTracks = "AudioTracks";
    public const string None = "None";
    public const string Custom = "Custom";
    public const string Default = "Default";

    #endregion

    #region PROPERTY
    public static readonly string[] Layers = { "IVE_Item", "BelneTec", "IVE_Spline" };
    /// <summary>
    /// Entries are lowercase with no leading dot; an extension must be in the same form to match.
    /// </summary>
    public static readonly string[] ImageExt = { "psd", "tiff", "jpg", "tga", "png", "gif", "bmp", "iff", "pict" };
    public static readonly string[] VideoExt = { "asf", "avi", "dv", "m4v", "mov", "mp4", "mpg", "mpeg", "ogv", "vp8", "webm", "wmv" };
    public static readonly string[] AudioExt = { "mp3", "wav", "aif", "ogg" };

    /// <summary>
    /// Serializable so fields of this parameterless UnityEvent type show up in the Inspector.
    /// </summary>
    [Serializable]
    public class OnClickEvent : UnityEvent { }

    /// <summary>
    /// A top-level menu entry whose subElements are its submenu items.
    /// </summary>
    [Serializable]
    public struct Element
    {
        public string id;
        public string path;
        public bool isDisabled;
        // Sub menu
        public SubElement[] subElements;
    }

    /// <summary>
    /// eventOnClick takes a SubElement, and since it is a struct, whatever is passed is a copy, so
    /// changes to isChecked inside a listener don't reach the stored item.
    /// </summary>
    [Serializable]
    public struct SubElement
    {
        public string id;
        public string path;
        public bool isDisabled;
        public bool isCheckable;
        public bool hasSubMenu;
        public bool isChecked;
        public UnityEvent<SubElement> eventOnClick;
    }

    #region GRID BASED MENU

    public enum Product
    {
        IVE_EDITOR,
        IVE_PLAYER
    }

    public enum WindowType
    {
        NORMAL,
        COLOR,
        TIMELINE
    }

    public enum MarginOverlap
    {
        LEFT,
        RIGHT,
        COMPLETE,
        NONE
    }

    /// <summary>
    /// none comes first, so the default value of this enum means no axis.
    /// </summary>
    public enum VectorElement
    {
        none,
        x,
        y,
        z
    }

    #endregion
    #endregion
}
