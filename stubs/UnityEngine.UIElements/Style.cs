// Stand-in for IStyle (VisualElement.style, the inline style set from code or the UXML style attribute)
// and IResolvedStyle (VisualElement.resolvedStyle: the inline values, the defaults, and the stand-in's
// plain layout for sizes and positions). Data only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// In this stub IStyle is a sealed class that stores values, while in Unity it is an interface.
    /// Each property is kept in the dictionary under its own name. Assigning a value whose keyword
    /// is Null removes the entry, so the property reads back as Null, the same as one that was
    /// never set.
    /// </summary>
    public sealed class IStyle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>A property that was never set (or set to StyleKeyword.Null) reads as StyleKeyword.Null.</summary>
        T Get<T>([CallerMemberName] string property = null)
        {
            return values.TryGetValue(property, out var v) ? (T)v : (T)Activator.CreateInstance(typeof(T), StyleKeyword.Null);
        }

        void Set<T>(T value, [CallerMemberName] string property = null)
        {
            if ((StyleKeyword)typeof(T).GetProperty("keyword").GetValue(value) == StyleKeyword.Null) values.Remove(property);
            else values[property] = value;
        }

        public StyleEnum<DisplayStyle> display { get => Get<StyleEnum<DisplayStyle>>(); set => Set(value); }
        public StyleEnum<Visibility> visibility { get => Get<StyleEnum<Visibility>>(); set => Set(value); }
        public StyleEnum<FlexDirection> flexDirection { get => Get<StyleEnum<FlexDirection>>(); set => Set(value); }
        public StyleEnum<Justify> justifyContent { get => Get<StyleEnum<Justify>>(); set => Set(value); }
        public StyleEnum<Align> alignItems { get => Get<StyleEnum<Align>>(); set => Set(value); }
        public StyleEnum<Align> alignContent { get => Get<StyleEnum<Align>>(); set => Set(value); }
        public StyleEnum<Align> alignSelf { get => Get<StyleEnum<Align>>(); set => Set(value); }
        public StyleEnum<WhiteSpace> whiteSpace { get => Get<StyleEnum<WhiteSpace>>(); set => Set(value); }
        public StyleEnum<TextAnchor> unityTextAlign { get => Get<StyleEnum<TextAnchor>>(); set => Set(value); }
        public StyleEnum<FontStyle> unityFontStyleAndWeight { get => Get<StyleEnum<FontStyle>>(); set => Set(value); }
        public StyleFontDefinition unityFontDefinition { get => Get<StyleFontDefinition>(); set => Set(value); }

        public StyleLength width { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength height { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength minWidth { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength minHeight { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength left { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength top { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength paddingLeft { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength paddingRight { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength paddingTop { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength paddingBottom { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength marginBottom { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength fontSize { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength letterSpacing { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength wordSpacing { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength borderBottomLeftRadius { get => Get<StyleLength>(); set => Set(value); }
        public StyleLength borderBottomRightRadius { get => Get<StyleLength>(); set => Set(value); }

        public StyleFloat flexGrow { get => Get<StyleFloat>(); set => Set(value); }
        public StyleFloat flexShrink { get => Get<StyleFloat>(); set => Set(value); }
        public StyleFloat borderLeftWidth { get => Get<StyleFloat>(); set => Set(value); }
        public StyleFloat borderRightWidth { get => Get<StyleFloat>(); set => Set(value); }
        public StyleFloat borderTopWidth { get => Get<StyleFloat>(); set => Set(value); }
        public StyleFloat borderBottomWidth { get => Get<StyleFloat>(); set => Set(value); }
        public StyleFloat unityTextOutlineWidth { get => Get<StyleFloat>(); set => Set(value); }

        public StyleColor color { get => Get<StyleColor>(); set => Set(value); }
        public StyleColor backgroundColor { get => Get<StyleColor>(); set => Set(value); }
        public StyleColor borderLeftColor { get => Get<StyleColor>(); set => Set(value); }
        public StyleColor borderRightColor { get => Get<StyleColor>(); set => Set(value); }
        public StyleColor borderTopColor { get => Get<StyleColor>(); set => Set(value); }
        public StyleColor borderBottomColor { get => Get<StyleColor>(); set => Set(value); }
        public StyleColor unityBackgroundImageTintColor { get => Get<StyleColor>(); set => Set(value); }
        public StyleColor unityTextOutlineColor { get => Get<StyleColor>(); set => Set(value); }

        public StyleBackground backgroundImage { get => Get<StyleBackground>(); set => Set(value); }
        public StyleBackgroundPosition backgroundPositionX { get => Get<StyleBackgroundPosition>(); set => Set(value); }
        public StyleBackgroundPosition backgroundPositionY { get => Get<StyleBackgroundPosition>(); set => Set(value); }
        public StyleBackgroundSize backgroundSize { get => Get<StyleBackgroundSize>(); set => Set(value); }
        public StyleRotate rotate { get => Get<StyleRotate>(); set => Set(value); }
        public StyleTextShadow textShadow { get => Get<StyleTextShadow>(); set => Set(value); }

        /// <summary>Reads the declarations of a UXML <c>style</c> attribute that the stand-in keeps (display, visibility, sizes, flex-grow).</summary>
        internal void Parse(string css)
        {
            foreach (var declaration in css.Split(';'))
            {
                var pair = declaration.Split(new[] { ':' }, 2);
                if (pair.Length < 2) continue;
                var key = pair[0].Trim().ToLowerInvariant();
                var text = pair[1].Trim().ToLowerInvariant();
                switch (key)
                {
                    case "display": display = text == "none" ? DisplayStyle.None : DisplayStyle.Flex; break;
                    case "visibility": visibility = text == "hidden" ? Visibility.Hidden : Visibility.Visible; break;
                    case "width": width = ParseLength(text); break;
                    case "height": height = ParseLength(text); break;
                    case "left": left = ParseLength(text); break;
                    case "top": top = ParseLength(text); break;
                    case "flex-grow":
                        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var grow)) flexGrow = grow;
                        break;
                }
            }
        }

        static StyleLength ParseLength(string text)
        {
            if (text == "auto") return StyleKeyword.Auto;
            bool percent = text.EndsWith("%");
            var number = text.TrimEnd('%').Replace("px", "");
            if (!float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) return StyleKeyword.Null;
            return new Length(v, percent ? LengthUnit.Percent : LengthUnit.Pixel);
        }
    }

    /// <summary>The values in effect: inline style over the defaults, sizes from the stand-in's layout.</summary>
    public sealed class IResolvedStyle
    {
        readonly VisualElement element;

        internal IResolvedStyle(VisualElement element) { this.element = element; }

        IStyle style => element.style;

        public float width => element.layout.width;
        public float height => element.layout.height;
        public float left => element.layout.x;
        public float top => element.layout.y;
        /// <summary>
        /// Resolved values here come only from the inline style and fixed fallbacks. No stylesheet
        /// rule takes part, and inherited properties such as color and font size never come from
        /// the parent. In Unity's resolvedStyle, both stylesheet rules and inheritance feed in.
        /// </summary>
        public DisplayStyle display => style.display.keyword == StyleKeyword.Undefined ? style.display.value : DisplayStyle.Flex;
        public Visibility visibility => style.visibility.keyword == StyleKeyword.Undefined ? style.visibility.value : Visibility.Visible;
        public Color backgroundColor => style.backgroundColor.keyword == StyleKeyword.Undefined ? style.backgroundColor.value : Color.clear;
        public Color color => style.color.keyword == StyleKeyword.Undefined ? style.color.value : Color.black;
        public float fontSize => style.fontSize.keyword == StyleKeyword.Undefined ? style.fontSize.value.value : 12;
        public FontStyle unityFontStyleAndWeight => style.unityFontStyleAndWeight.keyword == StyleKeyword.Undefined ? style.unityFontStyleAndWeight.value : FontStyle.Normal;
        public float unityTextOutlineWidth => style.unityTextOutlineWidth.keyword == StyleKeyword.Undefined ? style.unityTextOutlineWidth.value : 0;
    }
}
