/*
 * Holds the numeric settings of a stand. StandFormat gives the value range, decimals, percentage
 * and relative flags, spacing and eccentricity, and StandParameters pairs a format with a list of
 * values. StandParameters writes itself to a parameters XML element and reads one back using the
 * same attribute names, and both classes copy and compare field by field.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace BelneTec
{
    public class StandParameters
    {
        public StandFormat Format = new StandFormat();
        public List<float> Values = new List<float>();

        public StandParameters() { }

        /// <summary>
        /// Values are joined with commas in the invariant culture, so 1.5 and 2 become "1.5,2"
        /// whatever the machine's locale. The other attributes use XAttribute's own conversion, and
        /// Step and Eccentricity are not written.
        /// </summary>
        public XElement GetElement()
        {
            XElement input = new XElement("parameters");
            input.Add(new XAttribute("values", string.Join(",", Values.Select(v => v.ToString(CultureInfo.InvariantCulture)).ToArray())));
            input.Add(new XAttribute("relative", Format.Relative));
            input.Add(new XAttribute("min", Format.MinValue));
            input.Add(new XAttribute("max", Format.MaxValue));
            input.Add(new XAttribute("accuracy", Format.Accuracy));
            input.Add(new XAttribute("percentage", Format.Percentage));

            return input;
        }

        /// <summary>
        /// Expects the element that contains a parameters child, not the parameters element
        /// GetElement returns. Values is cleared before that child is looked up, so a missing child
        /// leaves Values empty while Format keeps its old settings. Each absent attribute also
        /// leaves its field unchanged.
        /// </summary>
        public void SetFromElement(XElement e)
        {
            if (e == null) return;
            Values.Clear();

            XElement tmp = e.Element("parameters");
            if (tmp == null) return;

            XAttribute att = tmp.Attribute("values");

            if (att != null)
            {
                // The values string is parsed by the engine setting's Vector conversion and cast
                // to float[].
                float[] numbers = (float[])Engine.setting.getValFromString("Vector", att.Value);
                for (int i = 0; i < numbers.Length; i++)
                    Values.Add(numbers[i]);
            }
            att = tmp.Attribute("relative");
            if (att != null)
                Format.Relative = SettingManager.ConvertToBool(att.Value);

            att = tmp.Attribute("min");
            if (att != null)
                Format.MinValue = SettingManager.ConvertToFloat(att.Value);

            att = tmp.Attribute("max");
            if (att != null)
                Format.MaxValue = SettingManager.ConvertToFloat(att.Value);

            att = tmp.Attribute("accuracy");
            if (att != null)
                Format.Accuracy = SettingManager.ConvertToInt(att.Value);

            att = tmp.Attribute("percentage");
            if (att != null)
                Format.Percentage = SettingManager.ConvertToBool(att.Value);
        }

        public void CopyFrom(StandParameters other)
        {
            Format.CopyFrom(other.Format);
            // A new list, so later edits to either side's values don't reach the other.
            Values = new List<float>(other.Values);
        }

        public override bool Equals(object obj)
        {
            StandParameters other = obj as StandParameters;
            if (other == null) return false;

            if (Values.Count != other.Values.Count) return false;
            // Values are compared in order, so the same numbers in a different order count as
            // unequal.
            for (int i = 0; i < Values.Count; i++)
                if (!Values[i].Equals(other.Values[i])) return false;
            if (!Format.Equals(other.Format)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class StandFormat
    {
        public float MaxValue = 100;
        public float MinValue;

        [Range(0, 6)]
        public int Accuracy;
        public bool Percentage;
        public bool Relative;

        /// <summary>
        /// Spacing between stands in Cluster.UpdatePosition; a value of 0 or less there falls back
        /// to 2 × Scale.
        /// </summary>
        public float Step = 2f;
        [Range(0, 1)]
        public float Eccentricity;

        public void CopyFrom(StandFormat other)
        {
            MaxValue = other.MaxValue;
            MinValue = other.MinValue;
            Accuracy = other.Accuracy;
            Percentage = other.Percentage;
            Relative = other.Relative;
            Eccentricity = other.Eccentricity;
            Step = other.Step;
        }

        public override bool Equals(object obj)
        {
            StandFormat other = obj as StandFormat;
            if (other == null) return false;

            if (!Step.Equals(other.Step)) return false;
            if (!MaxValue.Equals(other.MaxValue)) return false;
            if (!MinValue.Equals(other.MinValue)) return false;
            if (!Accuracy.Equals(other.Accuracy)) return false;
            if (!Percentage.Equals(other.Percentage)) return false;
            if (!Relative.Equals(other.Relative)) return false;
            if (!Eccentricity.Equals(other.Eccentricity)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
