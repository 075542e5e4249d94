using System;
using System.Xml.Linq;

namespace GaldaNex
{
    /// <summary>
    /// Identifies a chroma key preset by its type and name; performers and performer events refer
    /// to a preset through it.
    /// </summary>
    [Serializable]
    public class ChromaKeyId
    {
        public ChromaKeyType Type = ChromaKeyType.BASE;
        public string Name = "Default";

        /// <summary>
        /// The built-in presets are named "Default" and cannot be renamed or removed.
        /// </summary>
        public bool IsDefault => Name == "Default";
        /// <summary>
        /// BASE keys work through the mask filters, ADVANCED ones through the Deckard material.
        /// </summary>
        public bool IsMask => Type == ChromaKeyType.BASE;
        public string Description => $"{Type} {Name}";

        public ChromaKeyId()
        {
        }

        public ChromaKeyId(ChromaKeyType type, string name)
        {
            Type = type;
            Name = name;
        }

        /// <summary>
        /// Reads the Type and Name attributes of a ChromaKey element; a missing or wrong attribute
        /// keeps the default.
        /// </summary>
        public ChromaKeyId(XElement element)
        {
            var attribute = element.Attribute("Type");
            if (attribute != null)
            {
                Enum.TryParse(attribute.Value, true, out Type);
            }
            attribute = element.Attribute("Name");
            if (attribute != null)
            {
                Name = attribute.Value;
            }
        }

        public bool ItsMe(ChromaKeyType type, string name)
        {
            return Type == type && Name == name;
        }

        public void CopyFrom(ChromaKeyId other)
        {
            if (other == null)
            {
                return;
            }
            Type = other.Type;
            Name = other.Name;
        }

        public XElement GetElement()
        {
            XElement element = new XElement("ChromaKey");
            element.Add(new XAttribute("Type", Type.ToString()));
            element.Add(new XAttribute("Name", Name));
            return element;
        }

        public override bool Equals(object obj)
        {
            ChromaKeyId other = obj as ChromaKeyId;
            return other != null && ItsMe(other.Type, other.Name);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
