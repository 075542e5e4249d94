using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// An image shown on a material of an object of the scene: the image of an IMAGE item, of an
    /// ImageApply event or of a slide set.
    /// </summary>
    [Serializable]
    public class Image : ApplyOn
    {
        /// <summary>
        /// Image file, relative to the environment file.
        /// </summary>
        public string Path = "";
        /// <summary>
        /// Id of the item the image belongs to; null for event images.
        /// </summary>
        public string ItemId;
        public bool IsEvent;
        /// <summary>
        /// Event images are always shown on their object.
        /// </summary>
        public bool forceApplyOnObject;
        /// <summary>
        /// The texture is taken from the IMAGE item's own quad, not read from Path.
        /// </summary>
        public bool ImageFrom3dObject;

        private Texture texture;

        protected override Texture ApplyTexture => texture;

        public void SetTexture(Texture value)
        {
            texture = value;
            UpdateProperties();
        }

        /// <summary>
        /// Binds the image of an item to the object it is shown on.
        /// </summary>
        public void CreateImageOnObject(Scene scene, string itemId)
        {
            ItemId = itemId;
            if (texture == null)
            {
                LoadTexture();
            }
            if (applyOnObject)
            {
                FindObject(scene, itemId);
            }
        }

        /// <summary>
        /// Takes the texture from the quad of the IMAGE item.
        /// </summary>
        public void SetIveItem(GameObject itemObject)
        {
            var renderer = itemObject ? itemObject.GetComponent<Renderer>() : null;
            if (renderer && renderer.sharedMaterial)
            {
                texture = renderer.sharedMaterial.mainTexture;
                ImageFrom3dObject = true;
            }
        }

        /// <summary>
        /// Binds the image of an event, read from the track item, to the object its settings name.
        /// </summary>
        public void CreateEvent(Scene scene, string trackItem)
        {
            ItemId = null;
            Path = trackItem;
            if (IsEvent)
            {
                applyOnObject = forceApplyOnObject = true;
            }
            LoadTexture();
            FindObject(scene, null);
        }

        /// <summary>
        /// Changes the image file, showing the new image where the old one was shown.
        /// </summary>
        public void Reset(Scene scene, string file)
        {
            Path = IVE_Main.RelativePath(file);
            ImageFrom3dObject = false;
            LoadTexture();
            if (IsApplied)
            {
                UpdateProperties();
            }
        }

        private void LoadTexture()
        {
            if (ImageFrom3dObject || string.IsNullOrEmpty(Path) || IVE_Main.IVE_Loader == null)
            {
                return;
            }
            var file = IVE_Main.IVE_Loader.GetPath(Path);
            if (File.Exists(file))
            {
                texture = IVE_Main.IVE_Loader.LoadImage(file);
            }
        }

        public List<XAttribute> GetAttributes(bool withPath)
        {
            var attributes = new List<XAttribute>();
            if (withPath)
            {
                attributes.Add(new XAttribute("path", Path ?? ""));
            }
            attributes.AddRange(GetApplyOnAttributes());
            return attributes;
        }

        public override void SetFromElement(XElement element)
        {
            base.SetFromElement(element);
            var a = element.Attribute("path");
            if (a != null) Path = a.Value;
        }

        public void CopyFrom(Image other)
        {
            if (other == null)
            {
                return;
            }
            CopyApplyOnFrom(other);
            Path = other.Path;
            ItemId = other.ItemId;
            IsEvent = other.IsEvent;
            forceApplyOnObject = other.forceApplyOnObject;
            ImageFrom3dObject = other.ImageFrom3dObject;
            texture = other.texture;
        }

        public override bool Equals(object obj)
        {
            Image other = obj as Image;
            return other != null && ApplyOnEquals(other) && Path == other.Path;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
