// Stand-in for the style value types of UnityEngine.UIElements: the keyword and enums, Length, the
// Style* holders (a value or a keyword) and the plain values they hold (Background, Rotate, TextShadow,
// FontDefinition, BackgroundPosition, BackgroundSize). Data only: nothing is drawn.
using System;

namespace UnityEngine.UIElements
{
    public enum StyleKeyword
    {
        Undefined = 0,
        Null = 1,
        Auto = 2,
        None = 3,
        Initial = 4
    }

    public enum DisplayStyle { Flex = 0, None = 1 }
    public enum Visibility { Visible = 0, Hidden = 1 }
    public enum Justify { FlexStart = 0, Center = 1, FlexEnd = 2, SpaceBetween = 3, SpaceAround = 4, SpaceEvenly = 5 }
    public enum Align { Auto = 0, FlexStart = 1, Center = 2, FlexEnd = 3, Stretch = 4 }
    public enum FlexDirection { Column = 0, ColumnReverse = 1, Row = 2, RowReverse = 3 }
    public enum WhiteSpace { Normal = 0, NoWrap = 1 }
    public enum LengthUnit { Pixel = 0, Percent = 1 }
    public enum BackgroundPositionKeyword { Center = 0, Top = 1, Bottom = 2, Left = 3, Right = 4 }
    public enum BackgroundSizeType { Length = 0, Cover = 1, Contain = 2 }

    public struct Length : IEquatable<Length>
    {
        bool auto;

        public Length(float value, LengthUnit unit = LengthUnit.Pixel)
        {
            this.value = value;
            this.unit = unit;
            auto = false;
        }

        public float value { get; set; }
        public LengthUnit unit { get; set; }

        public static Length Auto() => new Length { auto = true };
        public static Length Percent(float value) => new Length(value, LengthUnit.Percent);
        public bool IsAuto() => auto;

        public static implicit operator Length(float value) => new Length(value);
        public static bool operator ==(Length a, Length b) => a.Equals(b);
        public static bool operator !=(Length a, Length b) => !a.Equals(b);
        public bool Equals(Length other) => auto == other.auto && value == other.value && unit == other.unit;
        public override bool Equals(object obj) => obj is Length l && Equals(l);
        public override int GetHashCode() => value.GetHashCode() ^ (int)unit;
        public override string ToString() => auto ? "auto" : unit == LengthUnit.Percent ? value + "%" : value + "px";
    }

    public struct StyleLength : IEquatable<StyleLength>
    {
        public StyleLength(float v) : this(new Length(v)) { }
        public StyleLength(Length v) { value = v; keyword = v.IsAuto() ? StyleKeyword.Auto : StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public Length value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleLength(float v) => new StyleLength(v);
        public static implicit operator StyleLength(Length v) => new StyleLength(v);
        public static implicit operator StyleLength(StyleKeyword k) => new StyleLength(k);
        public static bool operator ==(StyleLength a, StyleLength b) => a.Equals(b);
        public static bool operator !=(StyleLength a, StyleLength b) => !a.Equals(b);
        public bool Equals(StyleLength other) => keyword == other.keyword && value == other.value;
        public override bool Equals(object obj) => obj is StyleLength s && Equals(s);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    /// <summary>
    /// This stub has no == or != operators and no implicit conversion from StyleKeyword, though
    /// Unity's StyleFloat has both. Here a keyword can only be given through the StyleKeyword
    /// constructor.
    /// </summary>
    public struct StyleFloat : IEquatable<StyleFloat>
    {
        public StyleFloat(float v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { value = 0; this.keyword = keyword; }

        public float value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleFloat(float v) => new StyleFloat(v);
        public bool Equals(StyleFloat other) => keyword == other.keyword && value == other.value;
        public override bool Equals(object obj) => obj is StyleFloat s && Equals(s);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleColor : IEquatable<StyleColor>
    {
        public StyleColor(Color v) { value = v; keyword = StyleKeyword.Undefined; }
        /// <summary>
        /// This stub has no implicit conversion from StyleKeyword, unlike Unity's StyleColor, so
        /// this constructor is the only way to give a keyword.
        /// </summary>
        public StyleColor(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public Color value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleColor(Color v) => new StyleColor(v);
        public static bool operator ==(StyleColor a, StyleColor b) => a.Equals(b);
        public static bool operator !=(StyleColor a, StyleColor b) => !a.Equals(b);
        public bool Equals(StyleColor other) => keyword == other.keyword && value == other.value;
        public override bool Equals(object obj) => obj is StyleColor s && Equals(s);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    public struct StyleEnum<T> : IEquatable<StyleEnum<T>> where T : struct, IConvertible
    {
        public StyleEnum(T v) { value = v; keyword = StyleKeyword.Undefined; }
        /// <summary>
        /// This stub has no implicit conversion from StyleKeyword, unlike Unity's StyleEnum, so
        /// this constructor is the only way to give a keyword.
        /// </summary>
        public StyleEnum(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public T value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T>(v);
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) => a.Equals(b);
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) => !a.Equals(b);
        public bool Equals(StyleEnum<T> other) => keyword == other.keyword && value.Equals(other.value);
        public override bool Equals(object obj) => obj is StyleEnum<T> s && Equals(s);
        public override int GetHashCode() => value.GetHashCode() ^ (int)keyword;
        public override string ToString() => keyword == StyleKeyword.Undefined ? value.ToString() : keyword.ToString();
    }

    /// <summary>A background image: a texture or nothing.</summary>
    public struct Background : IEquatable<Background>
    {
        public Texture2D texture { get; set; }

        public static Background FromTexture2D(Texture2D t) => new Background { texture = t };
        public bool Equals(Background other) => ReferenceEquals(texture, other.texture);
        public override bool Equals(object obj) => obj is Background b && Equals(b);
        public override int GetHashCode() => texture == null ? 0 : texture.GetHashCode();
    }

    /// <summary>
    /// This stub has no equality members and no implicit conversion from Background, though Unity's
    /// StyleBackground has them. Comparing two values here with Equals falls back to the default
    /// field-by-field struct comparison.
    /// </summary>
    public struct StyleBackground
    {
        public StyleBackground(Background v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackground(Texture2D v) : this(Background.FromTexture2D(v)) { }
        public StyleBackground(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public Background value { get; set; }
        public StyleKeyword keyword { get; set; }
        public static implicit operator StyleBackground(Texture2D v) => new StyleBackground(v);
    }

    public struct BackgroundPosition
    {
        public BackgroundPosition(BackgroundPositionKeyword keyword) : this(keyword, new Length(0)) { }

        public BackgroundPosition(BackgroundPositionKeyword keyword, Length offset)
        {
            this.keyword = keyword;
            this.offset = offset;
        }

        public BackgroundPositionKeyword keyword { get; set; }
        public Length offset { get; set; }
    }

    public struct StyleBackgroundPosition
    {
        public StyleBackgroundPosition(BackgroundPosition v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackgroundPosition(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public BackgroundPosition value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleBackgroundPosition(BackgroundPosition v) => new StyleBackgroundPosition(v);
    }

    public struct BackgroundSize
    {
        public BackgroundSize(Length x, Length y)
        {
            sizeType = BackgroundSizeType.Length;
            this.x = x;
            this.y = y;
        }

        public BackgroundSize(BackgroundSizeType sizeType)
        {
            this.sizeType = sizeType;
            x = Length.Auto();
            y = Length.Auto();
        }

        public BackgroundSizeType sizeType { get; set; }
        public Length x { get; set; }
        public Length y { get; set; }
    }

    public struct StyleBackgroundSize
    {
        public StyleBackgroundSize(BackgroundSize v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleBackgroundSize(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public BackgroundSize value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleBackgroundSize(BackgroundSize v) => new StyleBackgroundSize(v);
    }

    /// <summary>A rotation in degrees.</summary>
    public struct Rotate
    {
        public Rotate(float angle) { this.angle = angle; }

        /// <summary>
        /// Here the angle is a plain float of degrees. In Unity, Rotate holds an Angle value and
        /// also has an axis.
        /// </summary>
        public float angle { get; set; }
    }

    public struct StyleRotate
    {
        public StyleRotate(Rotate v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleRotate(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public Rotate value { get; set; }
        public StyleKeyword keyword { get; set; }

        public static implicit operator StyleRotate(Rotate v) => new StyleRotate(v);
    }

    public struct TextShadow
    {
        public Vector2 offset { get; set; }
        public float blurRadius { get; set; }
        public Color color { get; set; }
    }

    public struct StyleTextShadow
    {
        public StyleTextShadow(TextShadow v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleTextShadow(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public TextShadow value { get; set; }
        public StyleKeyword keyword { get; set; }
    }

    /// <summary>The font of a text: a font asset.</summary>
    public struct FontDefinition
    {
        public TextCore.Text.FontAsset fontAsset { get; set; }
    }

    public struct StyleFontDefinition
    {
        public StyleFontDefinition(FontDefinition v) { value = v; keyword = StyleKeyword.Undefined; }
        public StyleFontDefinition(TextCore.Text.FontAsset f) : this(new FontDefinition { fontAsset = f }) { }
        public StyleFontDefinition(StyleKeyword keyword) { value = default; this.keyword = keyword; }

        public FontDefinition value { get; set; }
        public StyleKeyword keyword { get; set; }
    }
}
