/*
 * Holds the settings for one overlay's background (start and end rectangles, rotation, fill
 * colour, border, optional image) and writes them onto an OverlayTrack's UI Toolkit elements.
 * SetImage loads a file into two private texture copies. GetElement serializes the settings to
 * XML. CopyFrom and Equals copy or compare the settings field by field. SetOverlayStyle runs the
 * four Update methods in turn, and each one can also be called alone after a single setting
 * changes.
 */
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace GaldaNex
{
    public class OverlayBackground
    {
        public bool IsDynamic, Show;
        public Rect StartDimension, EndDimension, CurrentDimension;
        public float StartRotation, EndRotation;
        public Color Color;
        public Color BorderColor;
        public int BorderHeight;
        public string ImagePath;
        public Texture2D Image, OriginalImage;
        public bool ImageBackground;
        public bool CenterImageOnBackground;
        public Rect ImageDimension;
        public BackgroundSizeType ImageSizeType = BackgroundSizeType.Contain;
        public Vector2 PathCurvature = Vector2.zero;
        /// <summary>
        /// The defaults give a visible, non-dynamic, semi-transparent grey rectangle at x 0, y 980,
        /// 1920 wide and 80 high, with no border and no image. They also replace the zero curvature
        /// from the field initializer with 0.5 on both axes.
        /// </summary>
        public OverlayBackground()
        {
            IsDynamic = false;
            Show = true;
            PathCurvature = new Vector2(0.5f, 0.5f);
            StartDimension = EndDimension = CurrentDimension = new Rect(0, 980, 1920, 80);
            StartRotation = EndRotation = 0;
            Color = new Color(0.4f, 0.4f, 0.4f, 0.8f);
            BorderColor = new Color(0.2f, 0.2f, 0.2f, 1f);
            BorderHeight = 0;
            ImageBackground = false;
            ImagePath = "";
            CenterImageOnBackground = true;
            ImageSizeType = BackgroundSizeType.Contain;
            ImageDimension = new Rect(0, 0, 512, 512);
        }

        /// <summary>
        /// The path is tried as given first and then as resolved by the loader. If neither exists,
        /// the method logs the file and the track and timeline ids and returns, and every image
        /// field keeps its old value. trackId and timelineId are used only in that message.
        /// </summary>
        public void SetImage(string path, string trackId = "", string timelineId = "")
        {
            if (!System.IO.File.Exists(path))
            {
                var tryPath = IVE_Main.IVE_Loader.GetPath(path);
                if (!System.IO.File.Exists(tryPath))
                {
                    Debug.LogError("Non trovo il file:" + System.Environment.NewLine + path + System.Environment.NewLine + "della traccia " + trackId + " della Timeline " + timelineId);
                    return;
                }
                else
                    path = tryPath;
            }
            ImagePath = path;

            Texture2D tmpImage = IVE_Main.IVE_Loader.LoadImage(path);
            tmpImage.hideFlags = HideFlags.HideAndDontSave;

            // The source pixels are copied into two separate ARGB32 textures without mipmaps.
            // Image and OriginalImage are therefore independent textures, and neither one is the
            // loaded texture.
            OriginalImage = new Texture2D(tmpImage.width, tmpImage.height, TextureFormat.ARGB32, false);
            OriginalImage.SetPixels32(tmpImage.GetPixels32());
            OriginalImage.Apply();

            Image = new Texture2D(tmpImage.width, tmpImage.height, TextureFormat.ARGB32, false);
            Image.SetPixels32(tmpImage.GetPixels32());
            Image.Apply();
            // The loaded texture is only the source of the two copies.
            Object.Destroy(tmpImage);

            // Only the size is taken from the picture. The x and y offsets already in
            // ImageDimension are kept for UpdateImagePosition.
            ImageDimension.width = Image.width;
            ImageDimension.height = Image.height;
        }

        /// <summary>
        /// Optional attributes are written only when they mean something. pathCurvature,
        /// endDimension and endRotation need IsDynamic. The border needs a BorderHeight above zero.
        /// The image attributes need ImageBackground. CurrentDimension and the textures are never
        /// written, and the image path is stored in the form returned by IVE_Main.RelativePath.
        /// </summary>
        public XElement GetElement()
        {
            var elements = new XElement("OverlayBackground");
            elements.Add(new XAttribute("show", Show));
            elements.Add(new XAttribute("isDynamic", IsDynamic));
            if(IsDynamic)
                elements.Add(new XAttribute("pathCurvature", PathCurvature));
            elements.Add(new XAttribute("startDimension", StartDimension));
            elements.Add(new XAttribute("startRotation", StartRotation));
            if (IsDynamic)
            {
                elements.Add(new XAttribute("endDimension", EndDimension));
                elements.Add(new XAttribute("endRotation", EndRotation));
            }
            elements.Add(new XAttribute("color", Color));
            if (BorderHeight > 0)
            {
                elements.Add(new XAttribute("borderHeight", BorderHeight));
                elements.Add(new XAttribute("borderColor", BorderColor));
            }

            elements.Add(new XAttribute("imageBackground", ImageBackground));
            if (ImageBackground)
            {
                elements.Add(new XAttribute("image", IVE_Main.RelativePath(ImagePath)));
                elements.Add(new XAttribute("centerImage", CenterImageOnBackground));
                elements.Add(new XAttribute("sizeType", ImageSizeType));
                elements.Add(new XAttribute("imageDimension", ImageDimension));
            }

            return elements;
        }

        /// <summary>
        /// The value fields are copied, but Image and OriginalImage are copied as references.
        /// Afterwards both objects point to the same Texture2D instances, so destroying or editing
        /// a texture through one object affects the other.
        /// </summary>
        public void CopyFrom(OverlayBackground other)
        {
            Show = other.Show;
            IsDynamic = other.IsDynamic;
            PathCurvature = other.PathCurvature;
            StartDimension = other.StartDimension;
            EndDimension = other.EndDimension;
            StartRotation = other.StartRotation;
            EndRotation = other.EndRotation;
            CurrentDimension = other.CurrentDimension;
            Color = other.Color;
            BorderHeight = other.BorderHeight;
            BorderColor = other.BorderColor;
            ImagePath = other.ImagePath;
            Image = other.Image;
            OriginalImage = other.OriginalImage;
            ImageBackground = other.ImageBackground;
            CenterImageOnBackground = other.CenterImageOnBackground;
            ImageSizeType = other.ImageSizeType;
            ImageDimension = other.ImageDimension;
        }

        /// <summary>
        /// CurrentDimension and the texture objects are not compared. ImagePath counts only while
        /// ImageBackground is on, so two backgrounds with the image turned off and different paths
        /// are still equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            OverlayBackground other = (obj as OverlayBackground);
            if (other == null) return false;
            if (StartDimension != other.StartDimension || Show != other.Show || IsDynamic != other.IsDynamic || PathCurvature != other.PathCurvature || EndDimension != other.EndDimension || StartRotation != other.StartRotation ||
                EndRotation != other.EndRotation || Color != other.Color || BorderHeight != other.BorderHeight || BorderColor != other.BorderColor || CenterImageOnBackground != other.CenterImageOnBackground || ImageSizeType != other.ImageSizeType || ImageDimension != other.ImageDimension || ImageBackground != other.ImageBackground)
                return false;
            if (ImageBackground && ImagePath != other.ImagePath) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// UpdateImage comes last because, when an image is shown, it sets the background position
        /// and size on the same Rect element.
        /// </summary>
        public void SetOverlayStyle(OverlayTrack track)
        {
            UpdatePosition(track);
            UpdateColor(track);
            UpdateBorder(track);
            UpdateImage(track);
        }

        /// <summary>
        /// Start values go to track.Rect and end values to track.EndRect. CurrentDimension is then
        /// reset to a copy of the start rectangle, so any in-between value is discarded.
        /// </summary>
        public void UpdatePosition(OverlayTrack track)
        {
            track.Rect.style.top = StartDimension.yMin;
            track.Rect.style.left = StartDimension.xMin;
            track.Rect.style.width = StartDimension.width;
            track.Rect.style.height = StartDimension.height;
            track.EndRect.style.top = EndDimension.yMin;
            track.EndRect.style.left = EndDimension.xMin;
            track.EndRect.style.width = EndDimension.width;
            track.EndRect.style.height = EndDimension.height;
            CurrentDimension = new Rect(StartDimension);
        }

        public void UpdateColor(OverlayTrack track)
        {
            track.Rect.style.backgroundColor = Color;
        }

        public void UpdateBorder(OverlayTrack track)
        {
            // BorderHeight is used as the width of all four sides, so 0 removes the border
            // completely.
            track.Rect.style.borderBottomWidth = track.Rect.style.borderLeftWidth = track.Rect.style.borderRightWidth = track.Rect.style.borderTopWidth = BorderHeight;
            track.Rect.style.borderBottomColor = track.Rect.style.borderLeftColor = track.Rect.style.borderRightColor = track.Rect.style.borderTopColor = BorderColor;
        }

        public void UpdateImage(OverlayTrack track)
        {
            // Image is tested through Unity's object truth check, so a null or destroyed texture
            // clears the background image even while ImageBackground is true.
            if (ImageBackground && Image)
            {
                track.Rect.style.backgroundImage = new StyleBackground(Image);
                UpdateImageSize(track);
                UpdateImagePosition(track);
            }
            else
            {
                track.Rect.style.backgroundImage = (Texture2D)null;
            }
        }

        public void UpdateImageSize(OverlayTrack track)
        {
            // Length gives an exact pixel size from ImageDimension's width and height. Any other
            // size type (such as Contain or Cover) is passed through as a keyword, and the image
            // is first centred on both axes.
            if (ImageSizeType == BackgroundSizeType.Length)
            {
                track.Rect.style.backgroundSize = new BackgroundSize(new Length(ImageDimension.width, LengthUnit.Pixel),new Length(ImageDimension.height, LengthUnit.Pixel));
            }
            else
            {
                track.Rect.style.backgroundPositionX = new BackgroundPosition(BackgroundPositionKeyword.Center);
                track.Rect.style.backgroundPositionY = new BackgroundPosition(BackgroundPositionKeyword.Center);
                track.Rect.style.backgroundSize = new BackgroundSize(ImageSizeType);
            }
        }
        public void UpdateImagePosition(OverlayTrack track)
        {
            // This runs after UpdateImageSize inside UpdateImage, so it decides the final
            // position. For example, with CenterImageOnBackground off and ImageDimension at x 20,
            // y 30, the image sits 20 pixels from the left edge and 30 from the top, even when a
            // keyword size type had centred it a moment earlier.
            if (CenterImageOnBackground)
            {
                track.Rect.style.backgroundPositionX = new BackgroundPosition(BackgroundPositionKeyword.Center);
                track.Rect.style.backgroundPositionY = new BackgroundPosition(BackgroundPositionKeyword.Center);
                return;
            }
            track.Rect.style.backgroundPositionX = new BackgroundPosition(BackgroundPositionKeyword.Left, ImageDimension.x);
            track.Rect.style.backgroundPositionY = new BackgroundPosition(BackgroundPositionKeyword.Top, ImageDimension.y);
        }
    }
}
