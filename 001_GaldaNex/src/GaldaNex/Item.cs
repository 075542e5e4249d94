using System;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// An object of a scene or of a carousel: a book, movie, image, database object, live camera
    /// or NDI source. path is kept relative to the environment file (for VIDEO it holds the device
    /// index, for NDI the source name). Saved as an item element.
    /// </summary>
    [Serializable]
    public class Item
    {
        public string id = "";
        public ItemType type = ItemType.NONE;
        public ParentType parentType = ParentType.OBJECT3D;
        public string path = "";
        public string description = "";
        public Place place = new Place();
        public Movie movie = new Movie();
        public Image image = new Image();
        public Foreground foreground = new Foreground();
        /// <summary>
        /// Aspect of the media (width over height on x), multiplied into the scale of the object.
        /// </summary>
        public Vector3 Ratio = Vector3.one;
        public Vector3 colliderSize = Vector3.zero;
        public int carouselControllerIndex = -1;
        public GameObject go;
        /// <summary>
        /// Why the item could not be loaded; empty when it loaded.
        /// </summary>
        public string error = "";

        public Item()
        {
        }

        /// <summary>
        /// Reads an item element written by GetElement.
        /// </summary>
        public Item(XElement element, ParentType parentType)
        {
            this.parentType = parentType;
            id = (string)element.Attribute("id") ?? "";
            Enum.TryParse((string)element.Attribute("type") ?? "", true, out type);
            path = (string)element.Attribute("path") ?? "";
            description = (string)element.Attribute("description") ?? "";
            place.SetFromElement(element);
            var e = element.Element("movie");
            if (e != null)
            {
                movie.SetFromElement(e);
            }
            e = element.Element("image");
            if (e != null)
            {
                image.SetFromElement(e);
            }
            image.Path = path;
            e = element.Element("foreground");
            if (e != null)
            {
                float[] v = (float[])Engine.setting.getValFromString("Vector", (string)e.Attribute("offsetPos") ?? "");
                if (v.Length >= 3) foreground.offsetPos = new Vector3(v[0], v[1], v[2]);
                v = (float[])Engine.setting.getValFromString("Vector", (string)e.Attribute("offsetRot") ?? "");
                if (v.Length >= 3) foreground.offsetRot = new Vector3(v[0], v[1], v[2]);
                v = (float[])Engine.setting.getValFromString("Vector", (string)e.Attribute("offsetScale") ?? "");
                if (v.Length >= 3) foreground.offsetScale = new Vector3(v[0], v[1], v[2]);
                v = (float[])Engine.setting.getValFromString("Vector", (string)e.Attribute("arc") ?? "");
                if (v.Length >= 3) foreground.arc = new Vector3(v[0], v[1], v[2]);
                var a = e.Attribute("animationTime");
                if (a != null) foreground.animationTime = SettingManager.ConvertToFloat(a.Value);
            }
        }

        /// <summary>
        /// The item element; the foreground settings are written for carousel items.
        /// </summary>
        public XElement GetElement(bool foreground = true)
        {
            XElement element = new XElement("item");
            element.Add(new XAttribute("id", id));
            element.Add(new XAttribute("type", type.ToString()));
            element.Add(new XAttribute("path", path ?? ""));
            if (!string.IsNullOrEmpty(description))
            {
                element.Add(new XAttribute("description", description));
            }
            place.GetElement(element, true, true);
            if (type == ItemType.MOVIE)
            {
                element.Add(new XElement("movie", movie.GetAttributes()));
            }
            else if (type == ItemType.IMAGE)
            {
                element.Add(new XElement("image", image.GetAttributes(false)));
            }
            if (foreground)
            {
                element.Add(new XElement("foreground",
                    new XAttribute("offsetPos", this.foreground.offsetPos.ToString("F3")),
                    new XAttribute("offsetRot", this.foreground.offsetRot.ToString("F3")),
                    new XAttribute("offsetScale", this.foreground.offsetScale.ToString("F3")),
                    new XAttribute("arc", this.foreground.arc.ToString("F3")),
                    new XAttribute("animationTime", this.foreground.animationTime.ToString(System.Globalization.CultureInfo.InvariantCulture))));
            }
            return element;
        }

        /// <summary>
        /// Copies the settings; the GameObject is shared only when go is set.
        /// </summary>
        public void CopyFrom(Item other, bool go = true)
        {
            if (other == null)
            {
                return;
            }
            id = other.id;
            type = other.type;
            parentType = other.parentType;
            path = other.path;
            description = other.description;
            place.CopyFrom(other.place);
            movie.CopyFrom(other.movie);
            image.CopyFrom(other.image);
            foreground.CopyFrom(other.foreground);
            Ratio = other.Ratio;
            colliderSize = other.colliderSize;
            carouselControllerIndex = other.carouselControllerIndex;
            error = other.error;
            if (go)
            {
                this.go = other.go;
            }
        }

        public void InitGo(GameObject gameObject)
        {
            go = gameObject;
            if (go != null)
            {
                go.name = id;
            }
        }

        /// <summary>
        /// Puts the object at its place, with the scale times the ratio of its media.
        /// </summary>
        public void Place()
        {
            if (go == null)
            {
                return;
            }
            place.SetTransform(go.transform);
            SetLocalScale();
        }

        public void Reset()
        {
            Place();
        }

        public Vector3 GetLocalScale()
        {
            return Vector3.Scale(place.scale, Ratio);
        }

        public void SetLocalScale()
        {
            if (go != null)
            {
                go.transform.localScale = GetLocalScale();
            }
        }

        /// <summary>
        /// Places the item 3 units in front of the main camera, facing the same way.
        /// </summary>
        public void PlaceOnCameraFront()
        {
            var camera = Camera.main;
            if (camera == null)
            {
                return;
            }
            place.pos = camera.transform.position + camera.transform.forward * 3f;
            place.rot = camera.transform.eulerAngles;
            Place();
        }

        /// <summary>
        /// Makes the path relative to the environment file when it names a file or folder.
        /// </summary>
        public void SetRelativePath()
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(IVE_Main.IveSceneManager))
            {
                return;
            }
            var full = IVE_Main.manager.GetFullPath(path);
            if (File.Exists(full) || Directory.Exists(full))
            {
                path = IVE_Main.RelativePath(full);
            }
        }

        public string GetDirectory()
        {
            return System.IO.Path.GetDirectoryName(IVE_Main.manager.GetFullPath(path));
        }

        public string GetDirectoryName()
        {
            return System.IO.Path.GetFileName(GetDirectory());
        }

        public bool ItsMe(string id, ItemType type, string path)
        {
            return this.id == id && this.type == type && IVE_Main.manager.GetFullPath(this.path) == IVE_Main.manager.GetFullPath(path);
        }

        public string Description()
        {
            return $"Item: {id}{System.Environment.NewLine}Tipo: {type}{System.Environment.NewLine}Path: {path}";
        }

        public override bool Equals(object obj)
        {
            Item other = obj as Item;
            if (other == null)
            {
                return false;
            }
            return id == other.id && type == other.type && parentType == other.parentType && path == other.path &&
                description == other.description && place.Equals(other.place) && movie.Equals(other.movie) &&
                image.Equals(other.image) && foreground.Equals(other.foreground) && Ratio == other.Ratio;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
