/*
 * Stores the chart legend's options, copies all fifteen of them from another legend, and compares
 * two legends on the same fifteen fields.
 */
using UnityEngine;

namespace BelneTec
{
    /// <summary>
    /// The chart's legend: title, what each row shows, where it stands (in the world, or on the
    /// screen at ScreenPosition) and its spacing. Read only in CUSTOM mode.
    /// </summary>
    public class Legend
    {
        public bool Show = true;
        /// <summary>
        /// Starts at DEFAULT, the enum's first member.
        /// </summary>
        public SettingsMode Mode;
        public string Title = "";
        /// <summary>
        /// A custom .NET date format of two-digit day and month and four-digit year, where '/'
        /// stands for the culture's date separator.
        /// </summary>
        public string AbscissaFormat = "dd/MM/yyyy";
        public bool ShowValue = true;
        public bool ShowPercentage;
        public float FontDecrease = 1.2f;
        public bool WorldPos = true;
        public bool LookAtCamera;
        public float Scale = 1f;
        public Vector3 ScreenPosition = new Vector3(960, 1000, 0);
        public Vector3 OffsetPosition = Vector3.zero;
        public float MainHorizontalSpacing = 18f;
        public float LegendHorizontalSpacing = 5f;
        public float LegendVerticalSpacing = 5f;

        /// <summary>
        /// Overwrites every field with the value from other, and a null other throws
        /// NullReferenceException at the first read; the Vector3 fields are structs, so they are
        /// copied by value.
        /// </summary>
        public void CopyFrom(Legend other)
        {
            Show = other.Show;
            Mode = other.Mode;
            Title = other.Title;
            AbscissaFormat = other.AbscissaFormat;
            ShowValue = other.ShowValue;
            ShowPercentage = other.ShowPercentage;
            FontDecrease = other.FontDecrease;
            WorldPos = other.WorldPos;
            LookAtCamera = other.LookAtCamera;
            Scale = other.Scale;
            ScreenPosition = other.ScreenPosition;
            OffsetPosition = other.OffsetPosition;
            MainHorizontalSpacing = other.MainHorizontalSpacing;
            LegendHorizontalSpacing = other.LegendHorizontalSpacing;
            LegendVerticalSpacing = other.LegendVerticalSpacing;
        }

        public override bool Equals(object obj)
        {
            Legend other = obj as Legend;
            if (other == null) return false;

            if (Show != other.Show) return false;
            if (Mode != other.Mode) return false;
            // Title and AbscissaFormat are compared as ordinal strings, so case matters.
            if (Title != other.Title) return false;
            if (AbscissaFormat != other.AbscissaFormat) return false;
            if (ShowValue != other.ShowValue) return false;
            if (ShowPercentage != other.ShowPercentage) return false;
            // Floats such as FontDecrease and Scale are compared exactly, unlike the two vectors,
            // which Utils matches within 0.0001 per component: Scale 1 and 1.00001 differ, while
            // ScreenPosition (960, 1000, 0) and (960.00005, 1000, 0) do not.
            if (!FontDecrease.Equals(other.FontDecrease)) return false;
            if (WorldPos != other.WorldPos) return false;
            if (LookAtCamera != other.LookAtCamera) return false;
            if (!Scale.Equals(other.Scale)) return false;
            if (!Utils.Vector3Equals(ScreenPosition, other.ScreenPosition)) return false;
            if (!Utils.Vector3Equals(OffsetPosition, other.OffsetPosition)) return false;
            if (!MainHorizontalSpacing.Equals(other.MainHorizontalSpacing)) return false;
            if (!LegendHorizontalSpacing.Equals(other.LegendHorizontalSpacing)) return false;
            if (!LegendVerticalSpacing.Equals(other.LegendVerticalSpacing)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
