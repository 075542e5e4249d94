/*
 * Links a GaldaNex.Carousel settings object to its scene object and to that object's wheel
 * components. The constructor creates or finds the object and wires the scroll, controller and
 * editor together. Load then reparents each item's object under the carousel, registers it in
 * Controller.items and stores its position in item.carouselControllerIndex. Activate and Set apply
 * the stored configurations. GetSelectedItem uses the stored index to map the wheel's selection
 * back to a settings item.
 */
using UnityEngine;
using System;
using GaldaNex;
using System.Collections.Generic;

namespace InfiniteWheel
{
    /// <summary>
    /// Binds an GaldaNex.Carousel to its GameObject. Failures are collected in `error` instead
    /// of thrown. The constructor stops at the first missing piece, so the fields after it stay
    /// null.
    /// </summary>
    public class Carousel
    {
        public InfiniteWheelController Controller;
        public IVE_InfiniteWheelScroll Scroll;
        public CarouselEditor Editor;
        public GameObject Go;
        public GaldaNex.Carousel settingCarousel;

        public string error { get; protected set; } = "";

        public Carousel(GaldaNex.Carousel c, Transform parent)
        {
            error = "";
            if (c == null)
            {
                Error("Null GaldaNex.Carousel");
                return;
            }
            if (c.go == null)
                c.go = UnityEngine.Object.Instantiate(Resources.Load("Carousel", typeof(GameObject)), parent) as GameObject;

            settingCarousel = c;
            Go = settingCarousel.go;
            if (Go == null)
            {
                Error("Could not find Carousel GameObject");
                return;
            }
            Go.name = settingCarousel.id;
            if (!Go.TryGetComponent(out Controller))
            {
                Error("Could not find InfiniteWheelController component in Carousel GameObject");
                return;
            }
            if (!Go.TryGetComponent(out Scroll))
            {
                Error("Could not find IVE_InfiniteWheelScroll component in Carousel GameObject");
                return;
            }
            // Item scaling is turned off in every wheel configuration before the first one is
            // applied with SetConfig(0).
            foreach (var config in Scroll.WheelConfig)
            {
                config.enableItemScale = false;
            }
            Scroll.SetConfig(0);

            if (!Go.TryGetComponent(out Editor))
            {
                Error("Could not find CarouselEditor component in Carousel GameObject");
                return;
            }
            // The child named InfiniteWheelItem becomes the scroll's placeholder item and is
            // hidden. The editor receives the scroll but starts disabled, so mouse drags do not
            // change the amplitude until something enables it.
            Scroll.VoidItem = Go.transform.Find("InfiniteWheelItem").GetComponent<InfiniteWheelItem>();
            Scroll.VoidItem.gameObject.SetActive(false);
            Editor.scroll = Scroll;
            Editor.enabled = false;
        }

        void Error(string msg)
        {
            // Messages are appended one per line. An empty error string means nothing has failed
            // since the last reset.
            error += msg + System.Environment.NewLine;
        }

        /// <summary>
        /// This expects a constructor that succeeded, because it uses Go and Scroll directly. Video
        /// items start playing only if their object has already been loaded.
        /// </summary>
        public void Activate()
        {
            Go.SetActive(true);
            InitConfig();
            foreach (var item in settingCarousel.itemList)
                if (item.type == ItemType.VIDEO && item.go != null)
                    item.go.GetComponent<IVE_Video>().Begin();
        }

        public void Set(GaldaNex.CarouselConfig config)
        {
            Go.transform.SetPositionAndRotation(config.place.pos, Quaternion.Euler(config.place.rot));
            Go.transform.localScale = config.place.scale;
            Scroll.SetAmplitud(config.amplitud);
        }

        /// <summary>
        /// Every wheel configuration index without a stored config gets a clone of the first stored
        /// config, or of a new default one, with that index and that wheel's own amplitude. For
        /// example, with three wheel configs and only index 0 stored, clones for indexes 1 and 2
        /// are added. The current config is then applied to the transform and the scroll.
        /// </summary>
        private void InitConfig()
        {
            CarouselConfig defConfig = (settingCarousel.configList.Count > 0) ? settingCarousel.configList[0] : new CarouselConfig();
            for (int i = 0; i < Scroll.WheelConfig.Count; i++)
            {
                if (settingCarousel.GetConfig(i) == null)
                {
                    GaldaNex.CarouselConfig c = defConfig.Clone();
                    c.index = i;
                    c.amplitud = new Vector3(Scroll.WheelConfig[i].amplitud_x, Scroll.WheelConfig[i].amplitud_y, Scroll.WheelConfig[i].amplitud_z);
                    settingCarousel.configList.Add(c);
                }
            }

            var current = settingCarousel.GetCurrentConfig();
            if (current != null)
            {
                Go.transform.SetPositionAndRotation(current.place.pos, Quaternion.Euler(current.place.rot));
                Go.transform.localScale = current.place.scale;
                Scroll.SetConfig(current.index, current.amplitud);
            }
        }


        public Item GetSelectedItem()
        {
            var i = Scroll.GetSelectedIndex();
            // Returns null when no item holds the scroll's selected index.
            return settingCarousel.itemList.Find(x => x.carouselControllerIndex == i);
        }

        public void RemoveItem(string id)
        {
            // Controller items are matched by GameObject name. Load names item objects by their
            // id, so the id finds both the list entry and the child transform to destroy.
            var item = Controller.items.Find(x => x.name == id);
            if (item == null)
                return;
            Controller.items.Remove(item);
            Controller.Init();
            var tr = Go.transform.Find(id);
            if (tr != null)
                UnityEngine.Object.Destroy(tr.gameObject);
            this.Set(settingCarousel.GetCurrentConfig());
        }

        public void Load(int insertIndex = -1)
        {
            if (settingCarousel == null)
                return;
            Controller.Init();
            // The reset also clears any messages left by the constructor.
            error = "";

            foreach (var item in settingCarousel.itemList)
            {
                try
                {
                    // Items already in the controller, matched by name, are skipped so that Load
                    // can be called again to add only new items. If the lookup throws, the
                    // exception is logged and the item is loaded anyway.
                    if (Controller.items.FindIndex(x => x.name == item.id) >= 0)
                        continue;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.Log(e);
                }

                // The index is reset to -1 before loading, so an item that fails to load, and
                // every URL item, is left with -1 and no wheel entry.
                item.carouselControllerIndex = -1;
                switch (item.type)
                {
                    case ItemType.DATABASE:
                    case ItemType.IMAGE:
                    case ItemType.MOVIE:
                    case ItemType.VIDEO:
                    case ItemType.NDI:
                        LoadMedia(item, insertIndex);
                        break;
                    case ItemType.BOOK:
                        LoadBook(item, insertIndex);
                        break;
                    case ItemType.URL:
                        break;
                }
            }
            Controller.Init();
            this.Set(settingCarousel.GetCurrentConfig());
        }

        private void LoadBook(Item item, int insertIndex = -1)
        {
            var book = IVE_Main.IVE_Loader.LoadBook(item, false);
            if (book == null || item.go == null)
            {
                Error(item.error);
                return;
            }
            book.interactable = false;
            AddItem(item, insertIndex);
        }

        private void LoadMedia(Item item, int insertIndex = -1)
        {
            // An object that already exists is reused. The loader is called only when there is
            // none, and a load that still produces no object records the item's own error.
            if (item.go == null)
                IVE_Main.IVE_Loader.Load(item, null);

            if (item.go == null)
            {
                Error(item.error);
                return;
            }
            AddItem(item, insertIndex);
            var a = item.go.GetComponent<Animation>();
            if (a)
                a.playAutomatically = false;
        }

        private void AddItem(Item item, int insertIndex=-1)
        {
            // SetParent keeps the world transform by default, which would change localScale under
            // a scaled carousel. Restoring the saved value keeps the item's own local scale.
            var beforeParent = item.go.transform.localScale;
            item.go.transform.SetParent(Go.transform);
            item.go.transform.localScale = beforeParent;

            if (insertIndex < 0)
                Controller.items.Add(item.go.GetComponent<InfiniteWheelItem>());
            else
            {
                // Existing indexes at or above the insertion point move up by one to match the
                // list shift. For example, items at 0, 1 and 2 with an insert at 1 become 0, 2 and
                // 3, and the new item takes index 1. The new item is skipped because Load has
                // already set its index to -1.
                foreach (var it in settingCarousel.itemList)
                    if (it.carouselControllerIndex >= insertIndex)
                        it.carouselControllerIndex++;
                Controller.items.Insert(insertIndex, item.go.GetComponent<InfiniteWheelItem>());
            }
            item.carouselControllerIndex = insertIndex < 0 ? Controller.items.Count - 1 : insertIndex;
        }
    }
}
