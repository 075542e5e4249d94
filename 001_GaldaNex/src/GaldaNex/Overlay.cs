/*
 * Holds the text, style, fade and playback settings of one on-screen text overlay and pushes them
 * onto the UI elements of its OverlayTrack. Constructing with a track fills defaults in Init and
 * then runs SetOverlayStyle. That lets the background style the track, lays out the scroll view,
 * rotation and path spline, rebuilds the label and asks OverlayController to position the overlay.
 * Text flows from Text or the RSS feed through UpdateText into FormattedText and then into the
 * label. GetElements writes the settings as XML elements, while CopyFrom and Equals copy and
 * compare them, sharing the Track reference but keeping separate Background and Rss objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Color = UnityEngine.Color;


namespace GaldaNex
{
    public class Overlay
    {
        /// <summary>
        /// Leaves no track attached, so a Track has to be assigned before any method that touches
        /// the UI is called.
        /// </summary>
        public Overlay()
        {
        }

        public Overlay(OverlayTrack track)
        {
            Track = track;
            // Defaults must be in place before SetOverlayStyle, which reads them to style the
            // label and size the text area.
            Init();

            SetOverlayStyle();
        }

        public Overlay(Overlay other)
        {
            // Background and Rss are already fresh instances from the field initializers, so
            // CopyFrom fills them instead of sharing the other overlay's objects.
            CopyFrom(other);
        }

        /// <summary>
        /// FadeInTime, FadeOutTime and TextOffset are not set here and keep their field values.
        /// </summary>
        void Init()
        {
            Text = "Overlay Text";
            Spaces = 40;
            FontAsset = "Lato-Regular SDF";
            FontSize = 60;
            FontStyle = "Bold";
            LetterSpacing = 0;
            WordSpacing = 0;
            Color = new Color(0.8f, 0.8f, 0.8f);
            OutlineWidth = 1f;
            OutlineColor = new Color(0.1f, 0.1f, 0.1f);
            TextShadowColor = new Color(0.2f, 0.2f, 0.2f);
            TextShadowOffset = 3 * Vector2.one;
            TextShadowBlurRadius = 3f;
            TextAlign = "Left";
            IsRss = false;
            CenterOnBackground = true;
            Loop = false;
            Scroll = true;
            FadeElements = OverlayFadingElements.All;
            HideOnEnd = false;
            Playing = false;
        }

        /// <summary>
        /// Restores the layout, then overwrites the background image's pixels with those of
        /// OriginalImage and uploads them with Apply.
        /// </summary>
        public void Reset()
        {
            ResetPosition();
            // Unity's object truth test skips the restore when no image is assigned or it has been
            // destroyed.
            if (Background.Image)
            {
                Background.Image.SetPixels32(Background.OriginalImage.GetPixels32());
                Background.Image.Apply();
            }
        }

        public void UpdateText()
        {
            // In RSS mode the current URL is passed back in, so SetUrl sees no change and keeps
            // the existing reader.
            UpdateText(IsRss ? Rss.Url : Text);
        }

        public void UpdateText(string text)
        {
            // RSS mode leaves Text untouched and takes the feed text, padded with the same Spaces
            // width.
            if (IsRss)
            {
                Rss.SetUrl(text);
                FormattedText = Rss.Text(Spaces);
                return;
            }

            Text = text;

            FormattedText = TextWithSpaces(Text, Spaces);
        }

        /// <summary>
        /// Joins the non-empty lines into one string, padding each on the right to at least spaces
        /// characters so lines are separated by gaps. Example: "Hi\nYou" with spaces 4 gives "Hi
        /// You ", trimmed to "Hi  You"; a line already spaces long gets no gap before the next.
        /// </summary>
        string TextWithSpaces(string text, int spaces)
        {
            var result = "";

            // Blank lines, including the empty piece after a trailing newline, are dropped; an
            // empty text yields an empty result.
            var lines = text.Split("\n", StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < lines.Length; i++)
            {
                // Add a space to each line for each space
                result += lines[i].PadRight(spaces);
            }

            // Remove the spaces from the begining & end of the string
            return result.Trim();
        }

        public void Hide()
        {
            // Hides the overlay through the scroll view's parent element.
            Track.Parent.style.display = DisplayStyle.None;
        }

        public void Show()
        {
            // A soft-deleted track stays hidden until its flags are reset.
            if (Track.JustDeleted)
            {
                Hide();
                return;
            }

            Track.Parent.style.display = DisplayStyle.Flex;

            // The end rectangle and path preview appear only for a dynamic background; without a
            // background the rectangle and end rectangle are hidden while the text stays visible.
            if (Background.Show)
            {
                Track.EndRect.style.display = Track.DynamicPath.style.display =
                    Background.IsDynamic ? DisplayStyle.Flex : DisplayStyle.None;
                Track.Rect.style.display = DisplayStyle.Flex;
            }
            else
            {
                Track.Rect.style.display = Track.EndRect.style.display = DisplayStyle.None;
            }
        }

        /// <summary>
        /// Used when playback ends: hides when HideOnEnd is set, otherwise goes through Show so the
        /// background rules still apply.
        /// </summary>
        public void HideShowOnEnd()
        {
            if (HideOnEnd)
            {
                Hide();
                return;
            }

            Show();
        }

        /// <summary>
        /// Order matters: the background updates its dimensions before UpdatePosition reads them,
        /// and the controller positions the overlay only after the label text and style are in
        /// place.
        /// </summary>
        public void SetOverlayStyle()
        {
            Background.SetOverlayStyle(Track);
            UpdatePosition();
            UpdateLabel();
            OverlayController.Instance.Position(this);
        }

        /// <summary>
        /// Rebuilds FormattedText, then copies the style fields onto the label. A font name the
        /// controller cannot find, or a FontStyle string that does not parse as a
        /// UnityEngine.FontStyle name, leaves the previous setting in place.
        /// </summary>
        public void UpdateLabel()
        {
            UpdateText();
            Track.Label.text = FormattedText;

            var font = OverlayController.Instance.GetFontByName(FontAsset);
            if (font != null)
            {
                Track.Label.style.unityFontDefinition =
                    new StyleFontDefinition(font);
            }

            Track.Label.style.fontSize = FontSize;

            UnityEngine.FontStyle fontStyle;
            if (Enum.TryParse(FontStyle, true, out fontStyle))
            {
                Track.Label.style.unityFontStyleAndWeight = fontStyle;
            }

            Track.Label.style.letterSpacing = LetterSpacing;
            Track.Label.style.wordSpacing = WordSpacing;
            Track.Label.style.color = Color;

            Track.Label.style.unityTextOutlineWidth = OutlineWidth;
            Track.Label.style.unityTextOutlineColor = OutlineColor;

            var shadowColor = new TextShadow()
            {
                blurRadius = TextShadowBlurRadius,
                color = TextShadowColor,
                offset = TextShadowOffset
            };

            Track.Label.style.textShadow = new StyleTextShadow(shadowColor);

            // Matching ignores case; any value other than left, center or right leaves the
            // alignment as it was, and the vertical part is set to middle in each case.
            if (TextAlign.ToLower() == "left")
            {
                Track.Label.style.unityTextAlign = TextAnchor.MiddleLeft;
                return;
            }

            if (TextAlign.ToLower() == "center")
            {
                Track.Label.style.unityTextAlign = TextAnchor.MiddleCenter;
                return;
            }

            if (TextAlign.ToLower() == "right")
            {
                Track.Label.style.unityTextAlign = TextAnchor.MiddleRight;
            }
        }

        /// <summary>
        /// Reads the label's current style back into the fields, the reverse of UpdateLabel; it
        /// expects the label to have a font definition with a font asset.
        /// </summary>
        public void CopyFromLabelStyle()
        {
            FontAsset = Track.Label.style.unityFontDefinition.value.fontAsset.name;
            FontSize = Track.Label.style.fontSize.value.value;
            FontStyle = Track.Label.style.unityFontStyleAndWeight.ToString();

            LetterSpacing = Track.Label.style.letterSpacing.value.value;
            WordSpacing = Track.Label.style.wordSpacing.value.value;
            Color = Track.Label.style.color.value;

            OutlineWidth = Track.Label.style.unityTextOutlineWidth.value;
            OutlineColor = Track.Label.style.unityTextOutlineColor.value;

            TextShadowColor = Track.Label.style.textShadow.value.color;
            TextShadowOffset = Track.Label.style.textShadow.value.offset;
            TextShadowBlurRadius = Track.Label.style.textShadow.value.blurRadius;

            // The upper, middle and lower left anchors map to Left, the three center anchors to
            // Center and anything else to Right, so the vertical part is lost.
            if (Track.Label.style.unityTextAlign == TextAnchor.UpperLeft ||
                Track.Label.style.unityTextAlign == TextAnchor.MiddleLeft ||
                Track.Label.style.unityTextAlign == TextAnchor.LowerLeft)
            {
                TextAlign = "Left";
                return;
            }

            if (Track.Label.style.unityTextAlign == TextAnchor.UpperCenter ||
                Track.Label.style.unityTextAlign == TextAnchor.MiddleCenter ||
                Track.Label.style.unityTextAlign == TextAnchor.LowerCenter)
            {
                TextAlign = "Center";
                return;
            }

            TextAlign = "Right";
        }

        /// <summary>
        /// Moves the parent back to 0,0, lets the background recompute its position and image for
        /// the track, then reapplies the text area, rotation and spline.
        /// </summary>
        public void ResetPosition()
        {
            Track.Parent.style.left = 0;
            Track.Parent.style.top = 0;

            Background.UpdatePosition(Track);
            Background.UpdateImage(Track);
            UpdatePosition();
        }

        void UpdatePosition()
        {
            UpdateTextScrollView();
            UpdateRotation();
            UpdateSpline();
        }

        public void UpdateBorder()
        {
            Background.UpdateBorder(Track);
            UpdateTextScrollView();
        }

        public void UpdateRotation()
        {
            Rotation(Background.StartRotation);
            Track.EndRect.style.rotate = new Rotate(Background.EndRotation);
        }

        public void UpdateTextScrollView()
        {
            // The text area sits inside the background border on every side. Example: a background
            // at (50, 20) of 300×100 with BorderHeight 10 gives a text area at (60, 30) of 280×80.
            Track.TextScrollView.style.top = Background.CurrentDimension.yMin + Background.BorderHeight;
            Track.TextScrollView.style.left = Background.CurrentDimension.xMin + Background.BorderHeight;
            Track.TextScrollView.style.width = TextScrollViewWidth;
            Track.TextScrollView.style.height = TextScrollViewHeight;
        }

        public float TextScrollViewWidth => Background.CurrentDimension.width - 2 * Background.BorderHeight;
        public float TextScrollViewHeight => Background.CurrentDimension.height - 2 * Background.BorderHeight;

        /// <summary>
        /// Left, Top, Width and Height move the background rectangle and keep the text area inset
        /// by BorderHeight, matching UpdateTextScrollView.
        /// </summary>
        public void Left(float left)
        {
            Track.Rect.style.left = left;
            Track.TextScrollView.style.left = left + Background.BorderHeight;
        }

        public void Top(float top)
        {
            Track.Rect.style.top = top;
            Track.TextScrollView.style.top = top + Background.BorderHeight;
        }

        public void Width(float width)
        {
            Track.Rect.style.width = width;
            Track.TextScrollView.style.width = width + (-2) * Background.BorderHeight;
        }

        public void Height(float height)
        {
            Track.Rect.style.height = height;
            Track.TextScrollView.style.height = height + (-2) * Background.BorderHeight;
        }

        /// <summary>
        /// Rectangle and text area turn by the same angle.
        /// </summary>
        public void Rotation(float angle)
        {
            Track.Rect.style.rotate = new Rotate(angle);
            Track.TextScrollView.style.rotate = new Rotate(angle);
        }

        /// <summary>
        /// Places the overlay at parameter t on the path, 0 at the start and 1 at the end, and
        /// interpolates size and rotation linearly, writing the size back into CurrentDimension.
        /// Example: start width 200, end width 400, rotation 0 to 90 and t = 0.25 give width 250
        /// and angle 22.5.
        /// </summary>
        public void SplinePosition(float t)
        {
            var point = Track.Path.spline.GetPoint(t);
            Left(point.x);
            Top(point.y);

            var widthDelta = Background.EndDimension.width - Background.StartDimension.width;
            Background.CurrentDimension.width = Background.StartDimension.width + t * (widthDelta);
            Width(Background.CurrentDimension.width);

            var heightDelta = Background.EndDimension.height - Background.StartDimension.height;
            Background.CurrentDimension.height = Background.StartDimension.height + t * (heightDelta);
            Height(Background.CurrentDimension.height);

            var angleDelta = Background.EndRotation - Background.StartRotation;
            Rotation(Background.StartRotation + t * (angleDelta));
        }

        /// <summary>
        /// Rebuilds the three control points from the start and end corners, with the middle one
        /// placed by PathCurvature. Example: start (0, 0), end (100, 50) and curvature (0.5, 0.5)
        /// give a middle point (50, 25); curvature (0, 0) puts it at (0, 50).
        /// </summary>
        public void UpdateSpline()
        {
            float dx = Background.EndDimension.xMin - Background.StartDimension.xMin;
            float dy = Background.EndDimension.yMin - Background.StartDimension.yMin;

            Track.Path.Points[0] =
                new Place() { pos = new Vector2(Background.StartDimension.xMin, Background.StartDimension.yMin) };

            float x1 = Background.StartDimension.xMin + (dx * Background.PathCurvature.x);
            float y1 = Background.EndDimension.yMin - (dy * Background.PathCurvature.y);
            Track.Path.Points[1] = new Place() { pos = new Vector2(x1, y1) };
            Track.Path.Points[2] =
                new Place() { pos = new Vector2(Background.EndDimension.xMin, Background.EndDimension.yMin) };
            Track.Path.Update();
            // Repainting DynamicPath regenerates its content, which runs the track's DrawCanvas
            // with the new curve.
            Track.DynamicPath.MarkDirtyRepaint();
        }

        /// <summary>
        /// Emits elements in a fixed order: the background element, then OverlayRss in RSS mode,
        /// then OverlayText and OverlayFade. The text attribute is written only outside RSS mode
        /// and textOffset only when the text is not centered; colors and vectors are stored in
        /// their string form.
        /// </summary>
        public List<XElement> GetElements()
        {
            var result = new List<XElement>() { Background.GetElement() };

            var textElem = new XElement("OverlayText");

            if (IsRss)
            {
                result.Add(Rss.GetElement());
            }
            else
            {
                textElem.Add(new XAttribute("text", Text));
            }

            textElem.Add(new XAttribute("isRss", IsRss));
            textElem.Add(new XAttribute("scroll", Scroll));
            textElem.Add(new XAttribute("centerOnBackground", CenterOnBackground));

            if (!CenterOnBackground)
            {
                textElem.Add(new XAttribute("textOffset", TextOffset));
            }

            textElem.Add(new XAttribute("textAlign", TextAlign));
            textElem.Add(new XAttribute("spaces", Spaces));

            textElem.Add(new XAttribute("fontName", FontAsset));
            textElem.Add(new XAttribute("fontSize", FontSize));
            textElem.Add(new XAttribute("unityFontStyleAndWeight", FontStyle));

            textElem.Add(new XAttribute("letterSpacing", LetterSpacing));
            textElem.Add(new XAttribute("wordSpacing", WordSpacing));

            textElem.Add(new XAttribute("color", Color));

            textElem.Add(new XAttribute("unityTextOutlineWidth", OutlineWidth));
            textElem.Add(new XAttribute("unityTextOutlineColor", OutlineColor));

            textElem.Add(new XAttribute("textShadowColor", TextShadowColor));
            textElem.Add(new XAttribute("textShadowOffset", TextShadowOffset));
            textElem.Add(new XAttribute("textShadowBlurRadius", TextShadowBlurRadius));

            result.Add(textElem);

            var fadingElem = new XElement("OverlayFade");
            fadingElem.Add(new XAttribute("fadeElements", FadeElements));
            fadingElem.Add(new XAttribute("fadeInTime", FadeInTime));
            fadingElem.Add(new XAttribute("fadeOutTime", FadeOutTime));

            result.Add(fadingElem);

            return result;
        }

        /// <summary>
        /// Copies every saved setting and the style, shares the other's Track reference and copies
        /// Background and Rss values into this overlay's own instances; Playing and Stopped are not
        /// copied.
        /// </summary>
        public void CopyFrom(Overlay other)
        {
            IsRss = other.IsRss;
            Loop = other.Loop;
            FadeElements = other.FadeElements;
            FadeOutTime = other.FadeOutTime;
            FadeInTime = other.FadeInTime;

            Text = other.Text;
            HideOnEnd = other.HideOnEnd;
            Spaces = other.Spaces;
            TextOffset = other.TextOffset;
            CenterOnBackground = other.CenterOnBackground;

            FontAsset = other.FontAsset;
            FontSize = other.FontSize;
            FontStyle = other.FontStyle;
            LetterSpacing = other.LetterSpacing;
            WordSpacing = other.WordSpacing;
            Color = other.Color;
            OutlineWidth = other.OutlineWidth;
            OutlineColor = other.OutlineColor;
            TextShadowColor = other.TextShadowColor;
            TextShadowOffset = other.TextShadowOffset;
            TextShadowBlurRadius = other.TextShadowBlurRadius;
            Scroll = other.Scroll;
            TextAlign = other.TextAlign;

            Track = other.Track;

            Background.CopyFrom(other.Background);
            Rss.CopyFrom(other.Rss);

            // Must follow Rss.CopyFrom, since in RSS mode the formatted text comes from the copied
            // feed.
            UpdateText();
        }

        /// <summary>
        /// Compares the background first, then the scalar settings, then either the RSS settings or
        /// the plain text depending on IsRss, so Text differences are ignored in RSS mode.
        /// </summary>
        public override bool Equals(object obj)
        {
            var ovd = obj as Overlay;

            if (ovd == null)
            {
                return false;
            }

            if (!Background.Equals(ovd.Background))
            {
                return false;
            }

            if (IsRss != ovd.IsRss ||
                Spaces != ovd.Spaces ||
                Track.ZIndex != Track.OriginalZIndex ||
                Loop != ovd.Loop ||
                FadeOutTime != ovd.FadeOutTime ||
                FadeInTime != ovd.FadeInTime ||
                FadeElements != ovd.FadeElements ||
                HideOnEnd != ovd.HideOnEnd ||
                TextOffset != ovd.TextOffset ||
                CenterOnBackground != ovd.CenterOnBackground ||
                FontAsset != ovd.FontAsset ||
                FontSize != ovd.FontSize ||
                FontStyle != ovd.FontStyle ||
                LetterSpacing != ovd.LetterSpacing ||
                WordSpacing != ovd.WordSpacing ||
                Color != ovd.Color ||
                Scroll != ovd.Scroll ||
                TextAlign != ovd.TextAlign ||
                OutlineWidth != ovd.OutlineWidth ||
                OutlineColor != ovd.OutlineColor ||
                TextShadowColor != ovd.TextShadowColor ||
                TextShadowOffset != ovd.TextShadowOffset ||
                TextShadowBlurRadius != ovd.TextShadowBlurRadius)
            {
                return false;
            }

            if (IsRss)
            {
                if (!Rss.Equals(ovd.Rss))
                {
                    return false;
                }
            }
            else if (Text != ovd.Text)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // ------------------ PROPERTIES ------------------ //
        public string Text;
        /// <summary>
        /// Display string built by UpdateText and shown in the label.
        /// </summary>
        public string FormattedText;
        public string FontAsset;
        /// <summary>
        /// Parsed without regard to case into UnityEngine.FontStyle by UpdateLabel.
        /// </summary>
        public string FontStyle;
        /// <summary>
        /// Expected to be Left, Center or Right; see UpdateLabel.
        /// </summary>
        public string TextAlign;
        public float FontSize;
        public float LetterSpacing;
        public float WordSpacing;
        public float OutlineWidth;
        public float TextShadowBlurRadius;
        public Color Color;
        public Color OutlineColor;
        public Color TextShadowColor;
        public Vector2 TextShadowOffset;

        /// <summary>
        /// Saved only when CenterOnBackground is false.
        /// </summary>
        public Vector2Int TextOffset = Vector2Int.zero;
        /// <summary>
        /// Minimum width each text line is padded to before the lines are joined; also passed on to
        /// the RSS text.
        /// </summary>
        public int Spaces;

        public bool IsRss;
        /// <summary>
        /// Starts with an empty URL; SetUrl builds a new reader once a different URL arrives.
        /// </summary>
        public OverlayRss Rss = new OverlayRss("", "HH:mm", false, 1);
        public OverlayBackground Background = new OverlayBackground();
        public bool Scroll;
        public bool Loop;
        public bool CenterOnBackground;

        public bool HideOnEnd;

        public float FadeInTime;
        public float FadeOutTime;
        public OverlayFadingElements FadeElements;

        public OverlayTrack Track;
        public bool Playing;
        public bool Stopped;
    }
}
