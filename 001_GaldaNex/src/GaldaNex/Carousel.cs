using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// A carousel of a scene: its items and configurations, and the wheel (InfiniteWheel.Carousel)
    /// that shows them. Saved as a carousel element of the scene's Carousels element.
    /// </summary>
    [Serializable]
    public class Carousel
    {
        public string id = "";
        public GameObject go;
        public List<Item> itemList = new List<Item>();
        public List<CarouselConfig> configList = new List<CarouselConfig>();
        public int currentConfig;
        public int editedItemIndex = -1;
        public InfiniteWheel.Carousel WheelCarousel;

        public Carousel()
        {
        }

        public Carousel(XElement element)
        {
            id = (string)element.Attribute("id") ?? "";
            currentConfig = SettingManager.ConvertToInt((string)element.Attribute("currentConfig") ?? "0");
            foreach (var e in element.Elements("item"))
            {
                itemList.Add(new Item(e, ParentType.CAROUSEL));
            }
            foreach (var e in element.Elements("config"))
            {
                var config = new CarouselConfig(e) { carousel = this };
                // A later element with the same index replaces the earlier one.
                configList.RemoveAll(x => x.index == config.index);
                configList.Add(config);
            }
        }

        /// <summary>
        /// Builds the wheel under parent; what goes wrong is shown as an error.
        /// </summary>
        public void Init(Transform parent)
        {
            WheelCarousel = new InfiniteWheel.Carousel(this, parent);
            if (WheelCarousel.error.Length > 0)
            {
                Engine.ShowError($"Carousel {id}:{System.Environment.NewLine}{WheelCarousel.error}");
            }
        }

        public CarouselConfig GetConfig(int index)
        {
            return configList.Find(x => x.index == index);
        }

        /// <summary>
        /// The current configuration, or the first one when the current index has none.
        /// </summary>
        public CarouselConfig GetCurrentConfig()
        {
            var config = GetConfig(currentConfig);
            if (config == null && configList.Count > 0)
            {
                config = configList[0];
            }
            return config;
        }

        public void SetCurrentConfig(int index)
        {
            currentConfig = index;
        }

        /// <summary>
        /// Places every configuration 5 units in front of the camera, upright and turned as the
        /// camera; a carousel without configurations gets one.
        /// </summary>
        public void SetConfigPosFrom(Camera camera)
        {
            if (configList.Count == 0)
            {
                configList.Add(new CarouselConfig { carousel = this });
            }
            foreach (var config in configList)
            {
                config.place.pos = camera.transform.position + camera.transform.forward * 5f;
                config.place.rot = new Vector3(0, camera.transform.eulerAngles.y, 0);
            }
            if (go != null)
            {
                GetCurrentConfig().place.SetTransform(go.transform);
            }
        }

        public Item GetEditedItem()
        {
            if (editedItemIndex < 0 || editedItemIndex >= itemList.Count)
            {
                return null;
            }
            return itemList[editedItemIndex];
        }

        public Item SetEditedItem(string itemId)
        {
            editedItemIndex = itemList.FindIndex(x => x.id == itemId);
            return GetEditedItem();
        }

        /// <summary>
        /// The item the wheel has selected and its animation.
        /// </summary>
        public void GetCurrentItem(out Item item, out IVE_Animation animation)
        {
            item = WheelCarousel?.GetSelectedItem();
            animation = item != null && item.go != null ? item.go.GetComponent<IVE_Animation>() : null;
        }

        /// <summary>
        /// Puts the wheel back on its current configuration and starting item, attaching the
        /// detached item first when attach is set.
        /// </summary>
        public void Reset(bool attach = true)
        {
            if (WheelCarousel == null || WheelCarousel.Scroll == null)
            {
                return;
            }
            if (attach && WheelCarousel.Scroll.Detached)
            {
                WheelCarousel.Scroll.Attach(true);
            }
            var config = GetCurrentConfig();
            if (config == null)
            {
                return;
            }
            WheelCarousel.Set(config);
            if (config.startingItem >= 0 && config.startingItem < itemList.Count)
            {
                WheelCarousel.Scroll.SetObject(itemList[config.startingItem].id);
            }
        }

        public XElement GetElement()
        {
            XElement element = new XElement("carousel");
            element.Add(new XAttribute("id", id));
            element.Add(new XAttribute("currentConfig", currentConfig));
            foreach (var item in itemList)
            {
                element.Add(item.GetElement());
            }
            foreach (var config in configList)
            {
                element.Add(config.GetElement());
            }
            return element;
        }
    }
}
