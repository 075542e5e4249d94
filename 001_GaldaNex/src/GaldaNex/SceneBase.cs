/*
 * Holds one scene's runtime state: a root GameObject with named group children (View, Lights,
 * Object3D, Carousels, Chart, Spline, LoudnessGameObjects), lists of views, items, carousels and
 * lights, and an Environment. The name constructor finds or creates the root, binds or creates the
 * groups, and leaves the root inactive. Init then starts the environment and the video or
 * auto-play movie items. Carousel selection shares one carouselIndex with the static
 * IVE_Gesture.carousel: selection methods move the index, and SetCurrentCarousel points the
 * gesture target at that carousel's scroll. Find turns slash-separated path strings into
 * GameObjects, with a parent and a type label, and the renderer helpers build on it.
 */
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using Crest;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.Video;
using BelneTec;

namespace GaldaNex
{
    [System.Serializable]
    public class SceneBase
    {
        /// <summary>
        /// The scene name: it names the root GameObject, prefixes default view names, and keys the
        /// scene XML element and chart data lookups.
        /// </summary>
        public string id = "";
        public GameObject Go;
        public GameObject Views;
        public GameObject Lights;
        public GameObject Object3D;
        public GameObject Carousels;
        public GameObject Chart;
        public GameObject Spline;
        public GameObject LoudnessGameObjects;

        public List<Spline> Splines = new List<Spline>();
        public List<Timeline> Timelines = new List<Timeline>();
        public List<IVE_AnimatorManager> animationList = new List<IVE_AnimatorManager>();
        public List<IVE_Activate> activableList = new List<IVE_Activate>();
        public List<View> viewList = new List<View>();
        public List<Item> object3dList = new List<Item>();
        public List<Carousel> carouselList = new List<Carousel>();
        public List<IVE_Light> lightList = new List<IVE_Light>();

        public XElement voiceRootElement;

        public int currentView;
        /// <summary>
        /// Position in carouselList of the selected carousel, shared by every Get/Set/Next/Previous
        /// carousel method; Reset puts it back to 0.
        /// </summary>
        protected int carouselIndex = 0;
        /// <summary>
        /// -1 means no item is being edited; SetEditedItem stores FindIndex's result, so an unknown
        /// id also gives -1.
        /// </summary>
        public int editedItemIndex = -1;

        public Environment environment;

        /// <summary>
        /// Leaves every GameObject field null and environment unassigned; no groups are created.
        /// </summary>
        public SceneBase()
        {
        }

        public SceneBase(string name)
        {
            id = name;
            // GameObject.Find matches only active objects, so an inactive object with this name is
            // not returned here.
            Go = GameObject.Find(name);
            if (Go == null)
            {
                Go = new GameObject(name);
            }
            else
            {
                // Each group is looked up as a direct child by its fixed name; a missing one stays
                // null and SetChildren creates it.
                Views = FindGroup("View");
                Lights = FindGroup("Lights");
                Object3D = FindGroup("Object3D");
                Carousels = FindGroup("Carousels");
                Chart = FindGroup("Chart");
                Spline = FindGroup("Spline");
                LoudnessGameObjects = FindGroup("LoudnessGameObjects");
            }
            // Runs in both branches, so the groups exist and the root is inactive before the
            // Environment is built with this scene.
            SetChildren();
            environment = new Environment(this);
        }

        /// <summary>
        /// Starts the environment first, then initializes every item in object3dList and every item
        /// of every carousel.
        /// </summary>
        public void Init()
        {
            environment.Init();

            foreach (var item in object3dList)
            {
                InitItem(item);
            }
            foreach (var carousel in carouselList)
            {
                foreach (var item in carousel.itemList)
                {
                    InitItem(item);
                }
            }
        }

        /// <summary>
        /// Copies the live environment into the Environment object, writes its post-process layer
        /// and profile, then puts its XML under the scene element and saves the whole manager file.
        /// </summary>
        public void SaveEnvironment()
        {
            environment.SetFromEnv();
            environment.PostProcess.Layer.Write();
            environment.PostProcess.Profile.Write();
            XElement sceneElement = IVE_Main.manager.GetSceneElement(id);
            XElement environmentElement = sceneElement.Element("environment");
            if (environmentElement == null)
            {
                // With no existing environment element, the new one goes in as the first child of
                // the scene element; otherwise the old one is replaced in place.
                sceneElement.AddFirst(environment.GetElement());
            }
            else
            {
                environmentElement.ReplaceWith(environment.GetElement());
            }
            IVE_Main.manager.Save();
        }

        /// <summary>
        /// Transform.Find with a bare name searches only direct children of the root; returns null
        /// when the group is absent.
        /// </summary>
        private GameObject FindGroup(string groupName)
        {
            Transform t = Go.transform.Find(groupName);
            return t != null ? t.gameObject : null;
        }

        /// <summary>
        /// VIDEO items call Begin on their IVE_Video component and are skipped if it is missing;
        /// MOVIE items play only when playOnAwake is set; other types are left alone.
        /// </summary>
        private void InitItem(Item item)
        {
            if (item.type == ItemType.VIDEO)
            {
                if (!item.go.TryGetComponent(out IVE_Video video))
                {
                    return;
                }
                video.Begin();
            }
            else if (item.type == ItemType.MOVIE)
            {
                if (item.movie.playOnAwake)
                {
                    item.movie.Ive_Movie.PrepareAndPlay();
                }
            }
        }

        /// <summary>
        /// Destroys the group objects at once but keeps Go and all lists, which may still reference
        /// objects under the destroyed groups.
        /// </summary>
        public void Clear()
        {
            Object.DestroyImmediate(Views);
            Object.DestroyImmediate(Carousels);
            Object.DestroyImmediate(Object3D);
            Object.DestroyImmediate(Lights);
            Object.DestroyImmediate(Chart);
            Object.DestroyImmediate(Spline);
            Object.DestroyImmediate(LoudnessGameObjects);
        }

        /// <summary>
        /// Creates each missing group as a child of the root with its fixed name; does nothing if
        /// there is no root.
        /// </summary>
        void SetChildren()
        {
            if (Go == null)
            {
                return;
            }
            if (Views == null)
            {
                Views = new GameObject("View");
                Views.transform.SetParent(Go.transform);
            }
            if (Lights == null)
            {
                Lights = new GameObject("Lights");
                Lights.transform.SetParent(Go.transform);
            }
            if (Object3D == null)
            {
                Object3D = new GameObject("Object3D");
                Object3D.transform.SetParent(Go.transform);
            }
            if (Carousels == null)
            {
                Carousels = new GameObject("Carousels");
                Carousels.transform.SetParent(Go.transform);
            }
            if (Chart == null)
            {
                Chart = new GameObject("Chart");
                Chart.transform.SetParent(Go.transform);
            }
            if (Spline == null)
            {
                Spline = new GameObject("Spline");
                Spline.transform.SetParent(Go.transform);
            }
            if (LoudnessGameObjects == null)
            {
                LoudnessGameObjects = new GameObject("LoudnessGameObjects");
                LoudnessGameObjects.transform.SetParent(Go.transform);
            }
            // The scene is hidden until something activates the root.
            Go.SetActive(false);
        }

        /// <summary>
        /// Numbers from the current view count, e.g. id "Hall" with 2 views gives "Hall_3".
        /// </summary>
        public string ViewDefaultName()
        {
            return id + "_" + (viewList.Count + 1).ToString();
        }

        /// <summary>
        /// Copies the ComandiVocali.xml resource over voiceFile when the resource exists; the file
        /// is loaded into voiceRootElement either way, so without the resource an existing file at
        /// that path is used.
        /// </summary>
        public void CreateVoiceFile(string voiceFile)
        {
            TextAsset textAsset = Engine.xml.GetFromResource("ComandiVocali.xml");
            if (textAsset != null)
            {
                File.WriteAllBytes(voiceFile, textAsset.bytes);
            }
            voiceRootElement = Engine.xml.LoadXML(voiceFile, false);
        }

        /// <summary>
        /// Calls Attach(true) on the current gesture carousel before resetting the index to the
        /// first carousel; IVE_Gesture.carousel itself is not changed here.
        /// </summary>
        public void Reset()
        {
            CarouselAttach();
            carouselIndex = 0;
        }

        /// <summary>
        /// Configures and activates carousels, then makes the one at carouselIndex the gesture
        /// target.
        /// </summary>
        public void SetAllCarousel()
        {
            foreach (var carousel in carouselList)
            {
                // With no chart data every carousel is set up; otherwise carousels listed in the
                // chart options are skipped here.
                if (IVE_MainChart.ChartData == null || !IVE_MainChart.ChartData.Option.Carousels.Contains(carousel.id))
                {
                    // The back-link is set before configuring so that SetCurrentCarousel can
                    // return this Carousel from its wheel.
                    carousel.WheelCarousel.settingCarousel = carousel;
                    carousel.WheelCarousel.Set(carousel.GetCurrentConfig());
                    carousel.WheelCarousel.Scroll.SetConfig(carousel.currentConfig, carousel.GetCurrentConfig().amplitud);
                    carousel.WheelCarousel.Activate();
                }
            }

            SetCurrentCarousel();
        }

        /// <summary>
        /// Clears the gesture target first, so it stays null when there are no carousels; otherwise
        /// it becomes the selected wheel's Scroll and that wheel's settingCarousel is returned.
        /// </summary>
        public Carousel SetCurrentCarousel()
        {
            IVE_Gesture.carousel = null;
            var wheelCarousel = GetCurrentWheelCarousel();
            if (wheelCarousel == null)
            {
                return null;
            }
            IVE_Gesture.carousel = wheelCarousel.Scroll;
            return wheelCarousel.settingCarousel;
        }

        public void ViewCarousel(ViewType viewType)
        {
            // Null when there are no carousels or no gesture target; nothing is done then.
            var carousel = GetCurrentCarousel();
            if (carousel == null)
            {
                return;
            }
            // VIEW keeps the current view if it already lists the carousel, else picks the first
            // view whose first carousel is it, else the first view listing it anywhere, else
            // changes nothing.
            switch (viewType)
            {
                case ViewType.NONE:
                    break;
                case ViewType.VIEW:
                    View view = IVE_Main.manager.GetCurrentView();
                    if (view.carousels.Contains(carousel.id))
                    {
                        IVE_Main.manager.SetView(view.id);
                        break;
                    }
                    foreach (View item in viewList)
                    {
                        if (item.carousels.Count > 0 && item.carousels[0] == carousel.id)
                        {
                            IVE_Main.manager.SetView(item.id);
                            return;
                        }
                    }
                    foreach (View item in viewList)
                    {
                        if (item.carousels.Contains(carousel.id))
                        {
                            IVE_Main.manager.SetView(item.id);
                            return;
                        }
                    }
                    break;
                case ViewType.CAROUSEL:
                    Camera.main.transform.rotation = carousel.go.transform.rotation;
                    // The rotation is copied first, so forward is the carousel's forward: a
                    // carousel at (0,0,0) facing +Z puts the camera at (0,0,-5) looking at it.
                    Camera.main.transform.position = carousel.go.transform.position - Camera.main.transform.forward * 5.0f;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Null only for an empty list; otherwise the wheel at carouselIndex.
        /// </summary>
        public InfiniteWheel.Carousel GetCurrentWheelCarousel()
        {
            if (carouselList.Count == 0)
            {
                return null;
            }
            return carouselList[carouselIndex].WheelCarousel;
        }

        /// <summary>
        /// Also null when no gesture target is set, as after SetCarousel with an unknown name or
        /// index, so callers treat that as no selection.
        /// </summary>
        public Carousel GetCurrentCarousel()
        {
            if (carouselList.Count == 0)
            {
                return null;
            }

            if (IVE_Gesture.carousel == null)
            {
                return null;
            }
            return carouselList[carouselIndex];
        }

        /// <summary>
        /// Config of the carousel at carouselIndex, ignoring whether a gesture target is set.
        /// </summary>
        public CarouselConfig GetCurrentConfig()
        {
            if (carouselList.Count == 0)
            {
                return null;
            }

            return carouselList[carouselIndex].GetCurrentConfig();
        }

        /// <summary>
        /// No-op when nothing is selected for gestures.
        /// </summary>
        public void CarouselAttach()
        {
            if (IVE_Gesture.carousel == null)
            {
                return;
            }

            IVE_Gesture.carousel.Attach(true);
        }

        public Carousel SetCarousel(string name, bool attach = true)
        {
            // An unknown name gives FindIndex -1, which the index overload treats as out of range.
            return SetCarousel(carouselList.FindIndex(x => x.id == name), attach);
        }
        public Carousel SetCarousel(int index, bool attach = true)
        {
            if (attach) CarouselAttach();
            // An out-of-range index clears the gesture target and returns null but keeps the
            // previous carouselIndex.
            if (index < 0 || index >= carouselList.Count)
            {
                IVE_Gesture.carousel = null;
                return null;
            }
            carouselIndex = index;
            return SetCurrentCarousel();
        }
        public Carousel NextCarousel(bool attach = true)
        {
            if (attach) CarouselAttach();
            // Wraps to the start: with 3 carousels, index 2 becomes 0.
            carouselIndex++;
            if (carouselIndex >= carouselList.Count)
            {
                carouselIndex = 0;
            }
            return SetCurrentCarousel();
        }
        public Carousel PreviousCarousel(bool attach = true)
        {
            if (attach) CarouselAttach();
            // Wraps to the end: with 3 carousels, index 0 becomes 2; with none it becomes -1 and
            // SetCurrentCarousel returns null.
            carouselIndex--;
            if (carouselIndex < 0)
            {
                carouselIndex = carouselList.Count - 1;
            }
            return SetCurrentCarousel();
        }

        /// <summary>
        /// Matches a carousel's root object only, not its children; without a match the out value
        /// is a new empty Carousel, not null.
        /// </summary>
        public bool IsCarousel(GameObject go, out Carousel carousel)
        {
            carousel = new Carousel();
            foreach (var item in carouselList)
            {
                if (item.go == go)
                {
                    carousel = item;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// IsChildOf is true for the item object itself or any descendant; the first match in list
        /// order wins, and ids stay empty strings on failure.
        /// </summary>
        public bool IsCarouselItem(GameObject go, out string carouselId, out string itemId)
        {
            carouselId = "";
            itemId = "";
            foreach (var carousel in carouselList)
            {
                foreach (var item in carousel.itemList)
                {
                    if (go.transform.IsChildOf(item.go.transform))
                    {
                        carouselId = carousel.id;
                        itemId = item.id;
                        return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Null when nothing is selected or there are no items.
        /// </summary>
        public Item GetEditedItem()
        {
            if (editedItemIndex < 0 || object3dList.Count == 0)
            {
                return null;
            }

            return object3dList[editedItemIndex];
        }

        public Item SetEditedItem(string itemId)
        {
            editedItemIndex = object3dList.FindIndex(x => x.id == itemId);
            return GetEditedItem();
        }

        /// <summary>
        /// Returns a new list: all Object3D items, plus the current carousel's items only when a
        /// gesture target is set.
        /// </summary>
        public List<Item> GetAllItems()
        {
            var list = new List<Item>(object3dList);
            var carousel = GetCurrentCarousel();
            if (carousel != null)
            {
                foreach (var item in carousel.itemList)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /*
         * Piuttosto che scandire tutti gli oggetti 3D presenti nella scena, 
         * mi posso permettere di porre questo tipo di ricerca solo su ogg 3d 
         * specifici e della srtessa base come(view0, view1...)
        */
        public GameObject Find(string name, out GameObject parent, out string type)
        {
            // These defaults stand unless a branch changes them, so the camera result has type
            // "Camera" and no parent.
            parent = null;
            type = "Camera";

            if (name.ToLower() == "camera")
            {
                return Camera.main.gameObject;
            }
            // Strips at most one leading alternate separator and then one primary separator; where
            // both are '/', up to two leading slashes go.
            if (name[0] == Path.AltDirectorySeparatorChar)
            {
                name = name.Remove(0, 1);
            }
            if (name[0] == Path.DirectorySeparatorChar)
            {
                name = name.Remove(0, 1);
            }

            // Splits on either separator, e.g. "Object3D/Lamp/Shade" gives
            // ["Object3D","Lamp","Shade"].
            string[] split = name.Split(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

            //Performer
            if (split[0].ToLower().Equals("Performer".ToLower()))
            {
                // One segment returns the performer root with the current scene root as parent;
                // otherwise the second segment picks IMAGE, LIVECAMERA or MOVIE, any other value
                // gives DCK, and later segments are ignored.
                type = "Performer";
                if (split.Count() == 1)
                {
                    parent = IVE_Main.manager.GetCurrentScene().Go;
                    return Performer.Go;
                }

                parent = Performer.Go;
                if (split[1] == "IMAGE")
                {
                    return Performer.IMAGE.gameObject;
                }
                if (split[1] == "LIVECAMERA")
                {
                    return Performer.LIVECAMERA.gameObject;
                }
                if (split[1] == "MOVIE")
                {
                    return Performer.MOVIE.gameObject;
                }
                return Performer.DCK.gameObject;
            }

            //Object3D
            if (split[0].ToLower().Equals("Object3D".ToLower()))
            {
                // After dropping the group segment, split[0] is the item id and the rest is a
                // child path under it; e.g. "Object3D/Lamp/Shade" searches "Shade/" under item
                // Lamp, and the item root becomes parent.
                type = "Object3D";
                if (split.Length < 2)
                {
                    return null;
                }
                split = split.Skip(1).ToArray();
                var item = object3dList.Find(x => x.id == split[0]);
                if (item != null && item.go)
                {
                    GameObject gameObject = Find(item.go, split);
                    if (gameObject != null)
                    {
                        parent = item.go;
                        return gameObject;
                    }
                }
            }
            //Carousels
            else if (split[0].ToLower().Equals("Carousels".ToLower()))
            {
                type = "Carousels";
                if (split.Length < 2)
                {
                    return null;
                }
                split = split.Skip(1).ToArray();
                var carousel = carouselList.Find(x => x.id == split[0]);
                if (carousel != null && carousel.go)
                {
                    bool detached = carousel.WheelCarousel.Scroll.Detached;
                    // A detached item is put back under the carousel for the search so its path
                    // can be reached, then detached again by making it a root object.
                    if (detached) carousel.WheelCarousel.Scroll.DetachedItem.gameObject.transform.SetParent(carousel.go.transform);
                    GameObject gameObject = Find(carousel.go, split);
                    if (detached) carousel.WheelCarousel.Scroll.DetachedItem.gameObject.transform.SetParent(null);
                    if (gameObject != null)
                    {
                        // Below the carousel, parent is the item named by the second segment, or
                        // null if no item has that id; the carousel path alone makes the carousel
                        // its own parent.
                        if (split.Length > 1)
                        {
                            var item = carousel.itemList.Find(x => x.id == split[1]);
                            if (item != null)
                            {
                                parent = item.go;
                            }
                        }
                        else
                        {
                            parent = gameObject;
                        }
                        return gameObject;
                    }
                }
            }
            //Chart
            else if (split[0].ToLower().Equals("Chart".ToLower()))
            {
                type = "Chart";
                if (split.Length < 2)
                {
                    return null;
                }
                split = split.Skip(1).ToArray();
                // "None" means no chart target; otherwise the scene's chart data is searched by
                // this scene's id, trying a cluster name before a carousel id, and parent stays
                // null.
                if (split[0] == "None")
                {
                    return null;
                }
                var chartData = IVE_MainChart.ChartDataManager.ChartData.Find(x => x.Scene.id == id);
                if (chartData != null)
                {
                    Cluster cluster = chartData.Cluster.Find(x => x.Name == split[0]);
                    if (cluster != null)
                    {
                        return cluster.Go;
                    }
                    else
                    {
                        Carousel carousel = carouselList.Find(x => x.id == split[0]);
                        if (carousel != null)
                        {
                            return carousel.go;
                        }
                    }
                }
            }
            //Spline
            else if (split[0].ToLower().Equals("Spline".ToLower()))
            {
                type = "Spline";
                if (split.Length < 2)
                {
                    return null;
                }
                split = split.Skip(1).ToArray();
                // Only a direct child of the Spline group is searched, using just the first
                // segment; parent stays null.
                Transform transform = Spline.transform.Find(split[0]);
                if (transform != null)
                {
                    return transform.gameObject;
                }
            }
            else
            {
                // Any other first segment goes through the prefix-free lookup with type still
                // "Camera" and parent null.
                return OldFind(name);
            }

            // Reached when a group branch found no match.
            return null;
        }

        public GameObject OldFind(string name)
        {
            // The first segment is taken directly as an id: Object3D items are tried before
            // carousels.
            string[] split = name.Split(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            var item = object3dList.Find(x => x.id == split[0]);
            if (item != null)
            {
                GameObject gameObject = Find(item.go, split);
                if (gameObject != null)
                {
                    return gameObject;
                }
            }

            var carousel = carouselList.Find(x => x.id == split[0]);
            if (carousel != null)
            {
                GameObject gameObject = Find(carousel.go, split);
                if (gameObject != null)
                {
                    return gameObject;
                }
            }
            return null;
        }

        public GameObject Find(GameObject go, string[] split)
        {
            // split[0] is the owner's id, so a one-segment path returns the owner itself.
            if (split.Length == 1)
            {
                return go;
            }

            string current = "";
            for (int j = 1; j < split.Length; j++)
            {
                // The rest is joined with a trailing slash, e.g. ["Lamp","Shade","Bulb"] gives
                // "Shade/Bulb/", searched relative to go.
                current += split[j] + "/";
            }
            Transform transform = go.transform.Find(current);
            if (transform != null)
            {
                return transform.gameObject;
            }
            return null;
        }

        public (GameObject, Renderer) FindObjectAndRenderer(
            string objPath, string itemId, bool checkIfAlreadyApplied)
        {
            Renderer renderer = null;
            var gameObject = Find(objPath, out GameObject parent, out _);
            // A missing parent counts as failure, so results with a null parent (camera, chart,
            // spline, prefix-free paths, an unknown carousel item id) report an error even when an
            // object was found and returned.
            if (!gameObject || !parent)
            {
                Engine.ShowError($"Could not find GameObject {objPath} in Scene {id}");
                return (gameObject, renderer);
            }

            if (checkIfAlreadyApplied)
            {
                // When another item already uses this path, the renderer stays null so the caller
                // can tell the apply was refused.
                if (AlreadyApplied(objPath, itemId))
                {
                    return (gameObject, renderer);
                }
            }

            return (gameObject, FindRenderer(gameObject, objPath));
        }

        public Renderer FindRenderer(GameObject gameObject, string objPath = null)
        {
            // The error text uses the requested path when given, else the object's name.
            string name = objPath == null ? gameObject.name : objPath;

            if (!gameObject)
            {
                Engine.ShowError($"Could not find GameObject {name} in Scene {id}");
                return null;
            }

            // Only the object itself is checked, not its children; the error is shown but null is
            // still returned.
            var renderer = gameObject.GetComponent<Renderer>();
            if (!renderer)
            {
                Engine.ShowError($"Could not find Renderer component in GameObject {name} in Scene {id}");
            }
            return renderer;
        }

        /// <summary>
        /// Skips itemId itself, so reapplying the same item to its own target is not a conflict;
        /// only Object3D items are checked, and paths are compared as exact strings.
        /// </summary>
        public bool AlreadyApplied(string objPath, string itemId)
        {
            foreach (var o in object3dList)
            {
                if (o.id == itemId) continue;
                if (o.type == ItemType.IMAGE && o.image.objectToApplyPath == objPath && o.image.applyOnObject)
                {
                    Engine.Message($"Sull'oggetto {objPath} viene gia' applicata l'immagine {o.id}.{System.Environment.NewLine}Rimuovere prima l'immagine {o.id} se si vuole applicare l'elemento {itemId}.");
                    return true;
                }

                if (o.type == ItemType.MOVIE && o.movie.objectToApplyPath == objPath && o.movie.applyOnObject)
                {
                    Engine.Message($"Sull'oggetto {objPath} viene gia' applicato il movie {o.id}.{System.Environment.NewLine}Rimuovere prima il movie {o.id} se si vuole applicare l'elemento {itemId}.");
                    return true;
                }
            }
            return false;
        }

        public string RelativePath(GameObject item)
        {
            // The result is the item's full hierarchy path with as many leading characters removed
            // as the Object3D group's path has.
            string startPath = PelneRix.Shared.GetGameObjectPath(Object3D);
            string relativePath = PelneRix.Shared.GetGameObjectPath(item).Remove(0, startPath.Length);
            return relativePath;
        }

        public string ScenePath(GameObject item)
        {
            string relative = RelativePath(item);
            // Prefixing "Object3D" gives the form that Find's Object3D branch reads, when
            // hierarchy paths use '/' separators.
            return "Object3D" + relative;
        }
    }
}
