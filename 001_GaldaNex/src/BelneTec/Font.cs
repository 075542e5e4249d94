/*
 * Text style settings for TextMeshPro labels: size, spacing, colours, outline, underlay, styles
 * and an optional vertex gradient. While the gradient is on, Color is forced to white and the real
 * colour is kept in lastColor, so turning the gradient off brings it back. CopyFrom and Equals
 * both follow that split.
 */
using System;
using TMPro;
using UnityEngine;

namespace BelneTec
{
    public class Font
    {
        /// <summary>
        /// Range only bounds the editor sliders; code can still assign any value.
        /// </summary>
        [Range(-10f, 40f)]
        public float CharacterSpacing;

        [Range(-10f, 40f)]
        public float WordSpacing;

        public bool GradientEnabled { get; protected set; }

        [Range(10f, 60f)]
        public int Size = 30;

        public Color Color = Color.white;
        public Color lastColor = Color.white;

        public bool OutlineOn;
        public Color OutlineColor = new Color(0, 0, 0, .5f);
        public float OutlineThickness = .1f;

        public bool UnderlayOn = true;
        public Color UnderlayColor = new Color(0, 0, 0, .5f);
        public float UnderlaySoftness = .7f;

        public VertexGradient VertexGradient;
        public FontStyles Styles;

        public Font() { }

        public Font(int size)
        {
            Size = size;
        }

        /// <summary>
        /// When turned on with no gradient set, all four corners are filled with the current Color,
        /// which is then saved and replaced by white; turning it off restores the saved colour.
        /// Calling it with true twice saves white.
        /// </summary>
        public void EnableGradient(bool mode)
        {
            GradientEnabled = mode;

            if (GradientEnabled)
            {
                // A default VertexGradient, with every corner zero, counts as unset.
                if (VertexGradient.Equals(new VertexGradient()))
                    VertexGradient = new VertexGradient(Color, Color, Color, Color);

                lastColor = Color;
                Color = Color.white;
            } else
                Color = lastColor;
        }

        public void CopyFrom(Font other)
        {
            Size = other.Size;
            CharacterSpacing = other.CharacterSpacing;
            WordSpacing = other.WordSpacing;
            // Both fields take the source's real colour (its lastColor while its gradient is on)
            // before EnableGradient runs, so a gradient-on copy stores that colour as the one to
            // restore later.
            lastColor = Color = other.GradientEnabled ? other.lastColor : other.Color;
            OutlineOn = other.OutlineOn;
            OutlineColor = other.OutlineColor;
            OutlineThickness = other.OutlineThickness;
            UnderlayOn = other.UnderlayOn;
            UnderlayColor = other.UnderlayColor;
            UnderlaySoftness = other.UnderlaySoftness;
            VertexGradient = other.VertexGradient;
            Styles = other.Styles;
            // Runs last so the gradient state and the Color and lastColor pair end up matching the
            // source.
            EnableGradient(other.GradientEnabled);
        }

        /// <summary>
        /// Color is compared only when the gradient is off and VertexGradient only when it is on;
        /// lastColor is never compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            Font other = obj as Font;
            if (other == null) return false;

            if (GradientEnabled != other.GradientEnabled) return false;
            if (CharacterSpacing != other.CharacterSpacing) return false;
            if (WordSpacing != other.WordSpacing) return false;
            if (!Styles.Equals(other.Styles)) return false;
            if (Size != other.Size) return false;
            if (OutlineOn != other.OutlineOn) return false;
            if (!OutlineColor.Equals(other.OutlineColor)) return false;
            if (OutlineThickness != other.OutlineThickness) return false;
            if (UnderlayOn != other.UnderlayOn) return false;
            if (!UnderlayColor.Equals(other.UnderlayColor)) return false;
            if (UnderlaySoftness != other.UnderlaySoftness) return false;

            if (GradientEnabled)
            {
                if (!VertexGradient.Equals(other.VertexGradient)) return false;
            } else
                if (!Color.Equals(other.Color)) return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
