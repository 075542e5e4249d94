using System;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// Position, Euler rotation and scale of an object, kept apart from its Transform so that it
    /// can be saved, compared and applied again.
    /// </summary>
    [Serializable]
    public class Place
    {
        public Vector3 pos = Vector3.zero;
        public Vector3 rot = Vector3.zero;
        public Vector3 scale = Vector3.one;

        public Place()
        {
        }

        /// <summary>
        /// Nine values as written in an ObjectMove event: position, Euler rotation, scale. Missing
        /// values keep the defaults.
        /// </summary>
        public Place(float[] values)
        {
            if (values == null)
            {
                return;
            }
            if (values.Length >= 3)
            {
                pos = new Vector3(values[0], values[1], values[2]);
            }
            if (values.Length >= 6)
            {
                rot = new Vector3(values[3], values[4], values[5]);
            }
            if (values.Length >= 9)
            {
                scale = new Vector3(values[6], values[7], values[8]);
            }
        }

        /// <summary>
        /// Applies the place to the transform (local values).
        /// </summary>
        public void SetTransform(Transform transform)
        {
            if (transform == null)
            {
                return;
            }
            transform.localPosition = pos;
            transform.localEulerAngles = rot;
            transform.localScale = scale;
        }

        /// <summary>
        /// Reads the place from the transform: local position and rotation when local is set,
        /// world ones otherwise. The scale is always the local one.
        /// </summary>
        public void SetFrom(Transform transform, bool local = false)
        {
            if (transform == null)
            {
                return;
            }
            pos = local ? transform.localPosition : transform.position;
            rot = local ? transform.localEulerAngles : transform.eulerAngles;
            scale = transform.localScale;
        }

        public void CopyFrom(Place other)
        {
            if (other == null)
            {
                return;
            }
            pos = other.pos;
            rot = other.rot;
            scale = other.scale;
        }

        /// <summary>
        /// Writes the place as attributes of element: position only when pos is set, scale only
        /// when scale is set; the rotation is always written.
        /// </summary>
        public void GetElement(XElement element, bool pos, bool scale)
        {
            if (pos)
            {
                element.SetAttributeValue("position", this.pos.ToString("F3"));
            }
            element.SetAttributeValue("rotation", rot.ToString("F3"));
            if (scale)
            {
                element.SetAttributeValue("scale", this.scale.ToString("F3"));
            }
        }

        /// <summary>
        /// Reads the attributes written by GetElement; the missing ones keep their value.
        /// </summary>
        public void SetFromElement(XElement element)
        {
            if (element == null)
            {
                return;
            }
            pos = ReadVector(element, "position", pos);
            rot = ReadVector(element, "rotation", rot);
            scale = ReadVector(element, "scale", scale);
        }

        private static Vector3 ReadVector(XElement element, string name, Vector3 value)
        {
            var attribute = element.Attribute(name);
            if (attribute == null)
            {
                return value;
            }
            float[] v = (float[])Engine.setting.getValFromString("Vector", attribute.Value);
            if (v == null || v.Length < 3)
            {
                return value;
            }
            return new Vector3(v[0], v[1], v[2]);
        }

        public override bool Equals(object obj)
        {
            Place other = obj as Place;
            if (other == null)
            {
                return false;
            }
            return pos == other.pos && rot == other.rot && scale == other.scale;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
