/*
 * Holds a chroma key preset and moves it between memory and XML. The constructor reads a ChromaKey
 * element, whose Type and Name come from ChromaKeyId, with Base and Crop children and an advanced
 * part read by AdvancedChromaKey; GetElement writes the same shape back. Base fields are read,
 * written, copied and compared by reflection over the public fields of Base, while the crop values
 * are handled one by one. CopyFrom fills the existing objects rather than replacing them, and
 * equality splits into the Id check and SameSettings.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace GaldaNex
{
    /// <summary>
    /// A chroma key preset: its id, the settings of the BASE (mask filter) key, those of the
    /// ADVANCED key and the crop of the performer image. User presets are saved as ChromaKey
    /// elements at the root of the environment file.
    /// </summary>
    [Serializable]
    public class ChromaKey
    {
        /// <summary>
        /// Every public field here is handled by reflection in this file, so a field added here is
        /// read, saved, copied and compared with no more code; it must be an int or a float, since
        /// any other type is given a float when read.
        /// </summary>
        [Serializable]
        public class Base
        {
            public float dChroma = 0.5f;
            public float dChromaT = 0.1f;
            public float dLuma = 0.5f;
            public float dLumaT = 0.1f;
            public float blurX = 0f;
            public float blurY = 0f;
            public int blurIterations = 1;
            public float alphaEdge = 0f;
            public float alphaPow = 1f;
            public int hue = 0;
            public float saturation = 1f;
            public float brightness = 0f;
            public float contrast = 1f;
        }

        /// <summary>
        /// Unlike Base, these four fields are listed by name in the constructor, GetElement,
        /// CopyFrom and SameSettings, so a new field needs all four.
        /// </summary>
        [Serializable]
        public class CropSettings
        {
            public float Top;
            public float Bottom;
            public float Left;
            public float Right;
        }

        public ChromaKeyId Id = new ChromaKeyId();
        public Base BaseSettings = new Base();
        public AdvancedChromaKey AdvancedSettings = new AdvancedChromaKey();
        public CropSettings Crop = new CropSettings();

        public ChromaKey()
        {
        }

        /// <summary>
        /// Reads a ChromaKey element written by GetElement; what is missing keeps the defaults.
        /// </summary>
        public ChromaKey(XElement element)
        {
            Id = new ChromaKeyId(element);
            XElement e = element.Element("Base");
            if (e != null)
            {
                // Example: a Base element with dChroma="0.4" and blurIterations="2" sets dChroma
                // to 0.4 through ConvertToFloat and blurIterations to 2 through ConvertToInt;
                // dLuma has no attribute and stays 0.5.
                foreach (var field in typeof(Base).GetFields())
                {
                    var attribute = e.Attribute(field.Name);
                    if (attribute == null)
                    {
                        continue;
                    }
                    if (field.FieldType == typeof(int))
                    {
                        field.SetValue(BaseSettings, SettingManager.ConvertToInt(attribute.Value));
                    }
                    else
                    {
                        field.SetValue(BaseSettings, SettingManager.ConvertToFloat(attribute.Value));
                    }
                }
            }
            // Given the whole ChromaKey element, not a child, so AdvancedChromaKey finds its own
            // part; this replaces the default object.
            AdvancedSettings = new AdvancedChromaKey(element);
            e = element.Element("Crop");
            if (e != null)
            {
                // A Crop element without one of these attributes sets that side to 0.
                Crop.Top = SettingManager.ConvertToFloat((string)e.Attribute("Top") ?? "0");
                Crop.Bottom = SettingManager.ConvertToFloat((string)e.Attribute("Bottom") ?? "0");
                Crop.Left = SettingManager.ConvertToFloat((string)e.Attribute("Left") ?? "0");
                Crop.Right = SettingManager.ConvertToFloat((string)e.Attribute("Right") ?? "0");
            }
        }

        public XElement GetElement()
        {
            XElement element = Id.GetElement();
            XElement e = new XElement("Base");
            foreach (var field in typeof(Base).GetFields())
            {
                // The invariant culture keeps the decimal point, so 0.5f is written as 0.5
                // whatever the system locale.
                e.Add(new XAttribute(field.Name, Convert.ToString(field.GetValue(BaseSettings), CultureInfo.InvariantCulture)));
            }
            element.Add(e);
            element.Add(AdvancedSettings.GetElement());
            element.Add(new XElement("Crop",
                new XAttribute("Top", Crop.Top.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Bottom", Crop.Bottom.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Left", Crop.Left.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("Right", Crop.Right.ToString(CultureInfo.InvariantCulture))));
            return element;
        }

        public void CopyFrom(ChromaKey other)
        {
            if (other == null)
            {
                return;
            }
            Id.CopyFrom(other.Id);
            foreach (var field in typeof(Base).GetFields())
            {
                // Copies each field value into the existing BaseSettings, so references to that
                // object held elsewhere see the new values.
                field.SetValue(BaseSettings, field.GetValue(other.BaseSettings));
            }
            AdvancedSettings.CopyFrom(other.AdvancedSettings);
            Crop.Top = other.Crop.Top;
            Crop.Bottom = other.Crop.Bottom;
            Crop.Left = other.Crop.Left;
            Crop.Right = other.Crop.Right;
        }

        /// <summary>
        /// Same type and settings, another name.
        /// </summary>
        public bool EqualsButName(ChromaKey other)
        {
            // True only when the names differ, so a preset compared with itself or with a
            // same-named copy gives false.
            return other != null && other.Id.Name != Id.Name && SameSettings(other);
        }

        /// <summary>
        /// Same type and settings, whatever the name.
        /// </summary>
        bool SameSettings(ChromaKey other)
        {
            if (other == null || other.Id.Type != Id.Type)
            {
                return false;
            }
            foreach (var field in typeof(Base).GetFields())
            {
                // Floats are compared exactly, so 0.1f and 0.1000001f count as different settings.
                if (!field.GetValue(BaseSettings).Equals(field.GetValue(other.BaseSettings)))
                {
                    return false;
                }
            }
            return AdvancedSettings.Equals(other.AdvancedSettings) && Crop.Top == other.Crop.Top &&
                Crop.Bottom == other.Crop.Bottom && Crop.Left == other.Crop.Left && Crop.Right == other.Crop.Right;
        }

        public override bool Equals(object obj)
        {
            ChromaKey other = obj as ChromaKey;
            // Id.Equals already requires the same type and name, so SameSettings adds only the
            // comparison of the values.
            return other != null && Id.Equals(other.Id) && SameSettings(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
