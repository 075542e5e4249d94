using System;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// One configuration of a carousel: the place of the wheel, its amplitude and the item shown
    /// first. index is the wheel configuration it belongs to. Saved as a config element of the
    /// carousel.
    /// </summary>
    [Serializable]
    public class CarouselConfig
    {
        public int index;
        public Place place = new Place();
        public Vector3 amplitud = Vector3.one;
        public int startingItem;
        /// <summary>
        /// The carousel whose list holds the configuration.
        /// </summary>
        public Carousel carousel;

        public CarouselConfig()
        {
        }

        public CarouselConfig(XElement element)
        {
            index = SettingManager.ConvertToInt((string)element.Attribute("index") ?? "0");
            startingItem = SettingManager.ConvertToInt((string)element.Attribute("startingItem") ?? "0");
            var a = element.Attribute("amplitud");
            if (a != null)
            {
                float[] v = (float[])Engine.setting.getValFromString("Vector", a.Value);
                if (v.Length >= 3) amplitud = new Vector3(v[0], v[1], v[2]);
            }
            place.SetFromElement(element);
        }

        /// <summary>
        /// Stores the configuration into the carousel's list, in place of the one with the same
        /// index.
        /// </summary>
        public void Set()
        {
            if (carousel == null)
            {
                return;
            }
            var config = carousel.GetConfig(index);
            if (config == null)
            {
                carousel.configList.Add(Clone());
            }
            else if (config != this)
            {
                config.CopyFrom(this);
            }
        }

        public void CopyFrom(CarouselConfig other)
        {
            if (other == null)
            {
                return;
            }
            index = other.index;
            place.CopyFrom(other.place);
            amplitud = other.amplitud;
            startingItem = other.startingItem;
            carousel = other.carousel;
        }

        public CarouselConfig Clone()
        {
            var config = new CarouselConfig();
            config.CopyFrom(this);
            return config;
        }

        public XElement GetElement()
        {
            XElement element = new XElement("config");
            element.Add(new XAttribute("index", index));
            element.Add(new XAttribute("startingItem", startingItem));
            element.Add(new XAttribute("amplitud", amplitud.ToString("F3")));
            place.GetElement(element, true, true);
            return element;
        }

        public override bool Equals(object obj)
        {
            CarouselConfig other = obj as CarouselConfig;
            return other != null && index == other.index && place.Equals(other.place) && amplitud == other.amplitud &&
                startingItem == other.startingItem;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
