/*
 * Captures a Unity object's name, asset path and material shader name for JSON storage, and turns
 * it into a one-asset AssetBundleBuild named after the object.
 */
using System;
using UnityEditor;
using UnityEngine;
using Newtonsoft.Json;

namespace PelneRix
{
    [Serializable]
    public class RLE_Value
    {
        public RLE_Value()
        {
        }

        [JsonIgnore]
        public bool CanPrepareAsset => AssetPath.Length > 0 && !IsResource;

        public RLE_Value(UnityEngine.Object obj)
        {
            if (obj == null) return;
            Name = obj.name;
            Path = AssetPath = AssetDatabase.GetAssetPath(obj);
            // Flagged as resource when the path lacks the object name but contains "resource" in
            // any case; such paths then get "/Name" appended. For example,
            // "Assets/Resources/atlas.png" with name "Icon" becomes
            // "Assets/Resources/atlas.png/Icon" and is flagged.
            IsResource = !Path.Contains(Name) && Path.Contains("resource", StringComparison.OrdinalIgnoreCase);
            if (!Path.Contains(Name)) Path = Path + "/" + Name;

            if (obj is Material mat)
                ShaderName = mat.shader.name;
        }


        public bool IsResource;
        public string Name = "";
        public string ShaderName = "";
        public string Path = "";
        public string AssetPath = "";

        public AssetBundleBuild PrepareAsset() => new()
        {
            assetBundleName = Name,
            assetNames = new[] { AssetPath }
        };
    }
}
