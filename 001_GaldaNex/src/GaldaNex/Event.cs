/*
 * An Event is one entry on a timeline track. It holds its type, its timing and the payload objects
 * that each type uses: movie, image, slides, performer, overlay, chart managers, carousel and
 * stand parameters. GetElement turns the event into an XML "event" element, and the type decides
 * which attributes and children are written. CopyFrom and Equals work over roughly the same set of
 * fields, while ItIsMe tells events apart only by track and index. The info-stand helpers find the
 * chart cluster linked to Object3d and push scores and formats into it. The custom-FX part caches
 * material slots under Object3d in three parallel lists, and SetOriginalMaterial or
 * SetDissolveMaterial swaps renderers between them after ValidateMaterials has realigned the
 * cache.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Linq;
using System;
using UnityEngine.UI;

namespace GaldaNex
{
    [Serializable]
    public class Event
    {
        // comun
        public EventType Type = EventType.ObjectHide;
        /// <summary>
        /// Path-like item reference; SimpleItemName keeps only its last segment.
        /// </summary>
        public string TrackItem = "";
        /// <summary>
        /// Duration is not written by GetElement (only start_time and end_time are) and is not
        /// compared in Equals, but Center depends on it.
        /// </summary>
        public float Duration;
        // movie, object
        public string Component = "";        // movie.player.source
        public string Field = "";            // source
        /// <summary>
        /// Generic string slots whose meaning depends on Type. Value is read as a bool for
        /// CameraMove, as an int by CarouselStepByValue, and as an FX_Materials name by the
        /// custom-FX material code.
        /// </summary>
        public string Value = "";            // 01.avi
        // spline
        public Spline Spline = new Spline();
        // carousel attached
        public Carousel Carousel = new Carousel();
        // movie, presenter, object
        public PerformerSettings Performer = new PerformerSettings();
        // activation
        public IVE_Activate Activable = new IVE_Activate(null);
        // stand parameters
        public BelneTec.StandParameters StandParameters = new BelneTec.StandParameters();

        /// <summary>
        /// Image, SlideEvent, SlideSetEvent, StandParameters, Performer and Movie are created here
        /// because CopyFrom copies into these existing instances and Equals calls several of them
        /// without null checks, so they must stay non-null.
        /// </summary>
        public Scene Scene = new Scene();
        public View View = new View();
        public Movie Movie = new Movie();
        public Image Image = new Image();
        public IVE_Sliding.SlideEvent SlideEvent = new IVE_Sliding.SlideEvent();
        public IVE_Sliding.SlideSetEvent SlideSetEvent = new IVE_Sliding.SlideSetEvent();
       
        // Performer time
        public float PerformerFadeIn;
        public float PerformerFadeOut;

        /// <summary>
        /// Not created by default; GetElement for Overlay events and OverlayInLoopMode read it
        /// directly, so overlay events need it set.
        /// </summary>
        public Overlay Overlay;
        public Item carouselItem;
        public IVE_Animation carouselAnimation;
        public bool attachWithoutDetached;
        /// <summary>
        /// GetChartManager tests the three chart managers through Unity's object-to-bool
        /// conversion, which is false both for null and for destroyed objects.
        /// </summary>
        public IVE_AnimatorManager Animation;
        public IVE_Pie_Manager PieManager;
        public IVE_Bar_Manager BarManager;
        public IVE_Graph_Manager GraphManager;
        public bool InitialChartIveLabelState;
        public int InitialChartIndex;
        
        /// <summary>
        /// Scene object behind the event; Item(), GetCluster, the book helpers and all material
        /// swapping read it.
        /// </summary>
        public GameObject Object3d;

        // tiempo de timeline
        public float StartTime;
        public float EndTime;
        /// <summary>
        /// Midpoint of the event, e.g. StartTime 4 and Duration 2 give 5.
        /// </summary>
        public float Center => StartTime + Duration / 2.0f;

        public EventPlayingState PlayingState = EventPlayingState.WaitingForPlay;

        // estado inicial del evento
        public bool InitialState;
        /// <summary>
        /// Only Format.CanBeEdited is serialized (as editInFormat), copied and compared.
        /// </summary>
        public EventFormat Format = new EventFormat();
        public Place InitialPlace = new Place();

        // Dirty at event creation in settings and
        // attach channel to performer or dragging event in timeline
        // call event SetInitialState After timeline Seek
        public bool Dirty;

        // Used for time settings
        public int EventIndex;
        /// <summary>
        /// Owning track; GetElement, Identifier, ItIsMe, OverlayInLoopMode and GetSlide dereference
        /// it, so it must be assigned before any of them run.
        /// </summary>
        public Track Track;

        // Used in timeline
        public System.Collections.IEnumerator Coroutine;
        public bool CoroutineRunning;   // remarcar que está en Coroutine en run para que lo puedan parar

        /// <summary>
        /// Returns the Item held by an IVE_Item component on Object3d, or null when there is no
        /// object or no such component.
        /// </summary>
        public Item Item()
        {
            if (Object3d == null) return null;

            IVE_Item iveItem;
            if (Object3d.TryGetComponent(out iveItem) == false) return null;
            return iveItem.Item;
        }

        public string SimpleItemName()
        {
            // Splits on both '/' and the platform separator and drops empty pieces, so
            // "clips/intro/" gives "intro" and " a\b.avi " gives "b.avi" after the trim.
            var url = TrackItem.Split(new char[] { System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            if (url.Length == 0) return "";
            return url[url.Length - 1].Trim();
        }

        /// <summary>
        /// Builds the XML for the event: type first, then times, then type-specific attributes or
        /// children, then editInFormat when the timeline allows it.
        /// </summary>
        public XElement GetElement()
        {
            XElement e = new XElement("event");
            e.Add(new XAttribute("type", Type.ToString()));
            // Times are written with two decimals in invariant culture, so 12.3 becomes "12.30"
            // even where the locale uses a decimal comma.
            ElementTime(ref e);

            switch (Type)
            {
                case EventType.ObjectHide:
                    break;
                case EventType.ObjectShow:
                    break;
                case EventType.CameraMove:
                    // The value attribute is written only when SettingManager.ConvertToBool
                    // accepts Value as true; field is always written.
                    if (SettingManager.ConvertToBool(Value))
                        e.Add(new XAttribute("value", Value));
                    e.Add(new XAttribute("field", Field));
                    break;
                case EventType.CameraZoomIn:
                    break;
                case EventType.CameraZoomOut:
                    break;
                case EventType.MoviePlay:
                    // Movie attributes are added straight onto the event element, not into a child
                    // element.
                    var atributes = Movie.GetAttributes();
                    foreach (var at in atributes)
                        e.Add(at);
                    break;
                case EventType.MoviePause:
                    break;
                case EventType.MovieToggle:
                    break;
                case EventType.MovieStop:
                    break;
                case EventType.MovieStep:
                    break;
                case EventType.ImageApply:
                    // Image attributes are requested with true here and with false for SlideSet
                    // below.
                    var atributesImage = Image.GetAttributes(true);
                    foreach (var at in atributesImage)
                        e.Add(at);
                    break;
                case EventType.ImageReset:
                    break;
                case EventType.ObjectMove:
                    e.Add(new XAttribute("field", Field));
                    e.Add(new XAttribute("value", Value));
                    break;
                case EventType.CarouselScroll:
                    e.Add(new XAttribute("field", Field));
                    e.Add(new XAttribute("value", Value));
                    break;
                case EventType.CarouselScrollTo:
                    e.Add(new XAttribute("value", Value));
                    break;
                case EventType.CarouselSet:
                    e.Add(new XAttribute("value", Value));
                    break;
                case EventType.CarouselDetach:
                    break;
                case EventType.CarouselAttach:
                    break;
                case EventType.CustomFX:
                    e.Add(new XAttribute("component", Component));
                    e.Add(new XAttribute("field", Field));
                    e.Add(new XAttribute("value", Value));
                    break;
                case EventType.SlideSet:
                    // Each slide file path becomes its own "image" child holding the path passed
                    // through IVE_Main.RelativePath, followed by the layout and image attributes.
                    foreach (var im in SlideSetEvent.FilePaths)
                    {
                        e.Add(new XElement("image", IVE_Main.RelativePath(im)));
                    }
                    e.Add(new XAttribute("layout", SlideSetEvent.Layout));
                    var atributesImage2 = SlideSetEvent.Image.GetAttributes(false);
                    foreach (var at in atributesImage2)
                        e.Add(at);
                    break;
                case EventType.SlideUnset:
                    break;
                case EventType.GoToPage:
                    // Both modes write the same "page" attribute, taking OrdinalPage when
                    // PageToggle is set and PageNumber otherwise.
                    if (SlideEvent.PageToggle == true)
                    {
                        e.Add(new XAttribute("page", SlideEvent.OrdinalPage));
                    }
                    else
                    {
                        e.Add(new XAttribute("page", SlideEvent.PageNumber));
                    }
                    break;
                case EventType.NextPage:
                    break;
                case EventType.PreviousPage:
                    break;
                case EventType.PlayPages:
                    e.Add(new XAttribute("direction", SlideEvent.PlayDirection));
                    e.Add(new XAttribute("timeBetweenPages", SlideEvent.TimeBetweenPages));
                    break;
                case EventType.Performer:
                    // Reuses the atributes variable declared in the MoviePlay section; C# switch
                    // sections share one scope, and it is assigned here before use.
                    atributes = Performer.GetAttributes();
                    foreach (var at in atributes)
                        e.Add(at);
                    // Fade times and the chroma-key element are written only for movie or
                    // live-camera performers.
                    if (Performer.TypeIsMovie || Performer.TypeIsLiveCamera)
                    {
                        e.Add(new XAttribute("fadein", PerformerFadeIn));
                        e.Add(new XAttribute("fadeout", PerformerFadeOut));
                        e.Add(Performer.chromaKeyId.GetElement());
                    }
                    break;
                case EventType.ChartSet:
                    break;
                case EventType.ChartSwitch:
                    e.Add(new XAttribute("component", Component));
                    e.Add(new XAttribute("field", Field));
                    e.Add(new XAttribute("value", Value));
                    break;
                case EventType.ChartAnimation:
                    // When Object3d maps to an InfoStand cluster, the stand parameters element
                    // replaces the component, field and value attributes.
                    BelneTec.Cluster cluster = GetCluster();
                    if (cluster != null && cluster.Type == BelneTec.ClusterType.InfoStand)
                        e.Add(StandParameters.GetElement());
                    else
                    {
                        e.Add(new XAttribute("component", Component));
                        e.Add(new XAttribute("field", Field));
                        e.Add(new XAttribute("value", Value));
                    }
                    break;
                case EventType.ChartIndex:
                    e.Add(new XAttribute("field", Field));
                    e.Add(new XAttribute("value", Value));
                    break;
                case EventType.ChartShowLabel:
                    e.Add(new XAttribute("value", Value));
                    break;
                case EventType.Overlay:
                    // Overlay is dereferenced without a check, so an Overlay event without an
                    // Overlay object throws here.
                    e.Add(new XAttribute("loop", Overlay.Loop));
                    e.Add(new XAttribute("hideOnEnd", Overlay.HideOnEnd));
                    var elements = Overlay.GetElements();
                    foreach (var el in elements)
                        e.Add(el);
                    break;
            }

            // Asks the ActionManager singleton whether this track type and event type allow format
            // editing, so it uses Track.Type.
            if (ActionManager.Instance.TimeLineAction.IsEditableFormat(Track.Type, Type))
            {
                e.Add(new XAttribute("editInFormat", Format.CanBeEdited));
            }
            
            return e;
        }

        private void ElementTime(ref XElement e)
        {
            // Both times use the "0.00" format with invariant culture, matching the rounding shown
            // for ElementTime's caller.
            e.Add(new XAttribute("start_time", StartTime.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
            e.Add(new XAttribute("end_time", EndTime.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
        }

        public string Identifier
        {
            // Built from track type, track item and index, e.g. index 3 gives a string ending in "
            // - 3"; content fields play no part.
            get { return string.Format("{0} - {1} - {2}", Track.Type, Track.Item, EventIndex); }
        }

        /// <summary>
        /// Identity check by track type, track item and EventIndex only, unlike Equals, which
        /// compares content; it dereferences e.Track and this.Track.
        /// </summary>
        public bool ItIsMe(Event e)
        {
            return e.Track.Type == this.Track.Type
                && e.Track.Item == this.Track.Item
                && e.EventIndex == EventIndex;

        }

        /// <summary>
        /// Movie, StandParameters, Image, SlideEvent, SlideSetEvent and Performer are copied into
        /// this event's own instances, and Overlay is cloned through its constructor. Carousel,
        /// Spline, Scene and View are classes assigned by reference, so both events then share
        /// them. Track, PlayingState, Dirty, coroutine state, attachWithoutDetached and the
        /// material caches are left unchanged.
        /// </summary>
        public void CopyFrom(Event other)
        {
            Type = other.Type;
            Duration = other.Duration;
            TrackItem = other.TrackItem;
            Component = other.Component;
            Field = other.Field;
            Value = other.Value;
            Carousel = other.Carousel;
            Activable = other.Activable;
            Animation = other.Animation;
            BarManager = other.BarManager;
            GraphManager = other.GraphManager;
            PieManager = other.PieManager;
            InitialChartIndex = other.InitialChartIndex;
            InitialChartIveLabelState = other.InitialChartIveLabelState;
            Object3d = other.Object3d;
            Scene = other.Scene;
            View = other.View;
            Movie.CopyFrom(other.Movie);
            StandParameters.CopyFrom(other.StandParameters);
            Spline = other.Spline;
            Overlay = other.Overlay != null ? new Overlay(other.Overlay) : null;
            Image.CopyFrom(other.Image);
            SlideEvent.CopyFrom(other.SlideEvent);
            SlideSetEvent.CopyFrom(other.SlideSetEvent);
            StartTime = other.StartTime;
            EndTime = other.EndTime;
            InitialState = other.InitialState;
            InitialPlace = other.InitialPlace;
            carouselItem = other.carouselItem;
            carouselAnimation = other.carouselAnimation;
            Performer.CopyFrom(other.Performer);
            PerformerFadeIn = other.PerformerFadeIn;
            PerformerFadeOut = other.PerformerFadeOut;
            Format.CanBeEdited = other.Format.CanBeEdited;
            EventIndex = other.EventIndex;
        }

        /// <summary>
        /// Content comparison: times and fades use Mathf.Approximately, and most reference members
        /// are compared by id or gameObject, only when this event's member is non-null. Duration,
        /// EventIndex and Track are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Event;

            if (other == null) return false;

            if (Type != other.Type ||
                (!Mathf.Approximately(StartTime, other.StartTime)) ||
                (!Mathf.Approximately(EndTime, other.EndTime)) ||
                TrackItem != other.TrackItem ||
                Component != other.Component ||
                Field != other.Field ||
                Value != other.Value ||
                (Spline != null && Spline.id != other.Spline.id) ||
                (Carousel != null && Carousel.id != other.Carousel.id) ||
                (Activable != null && Activable.g != other.Activable.g) ||
                (BarManager != null && BarManager.gameObject != other.BarManager.gameObject) ||
                (GraphManager != null && GraphManager.gameObject != other.GraphManager.gameObject) ||
                (PieManager != null && PieManager.gameObject != other.PieManager.gameObject) ||
                (Animation != null && Animation.gameObject != other.Animation.gameObject) ||
                (Object3d != null && Object3d != other.Object3d) ||
                (Scene != null && Scene.id != other.Scene.id) ||
                (Movie != null && !Movie.Equals(other.Movie)) ||
                !Image.Equals(other.Image) ||
                !SlideEvent.Equals(other.SlideEvent) ||
                !SlideSetEvent.Equals(other.SlideSetEvent) ||
                !StandParameters.Equals(other.StandParameters) ||
                (Overlay != null && !Overlay.Equals(other.Overlay)) ||
                !Performer.Equals(other.Performer) ||
                !Mathf.Approximately(PerformerFadeIn, other.PerformerFadeIn) ||
                !Mathf.Approximately(PerformerFadeOut, other.PerformerFadeOut) ||
                (View != null && View.id != other.View.id) ||
                Format.CanBeEdited != other.Format.CanBeEdited
                )
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the first chart manager found, in the order bar, graph, pie, so an event with
        /// several set always yields the bar manager.
        /// </summary>
        public IVE_AnyChart_Manager GetChartManager()
        {
            if (BarManager)
                return BarManager;

            if (GraphManager)
                return GraphManager;

            if (PieManager)
                return PieManager;

            return null;
        }

        /// <summary>
        /// Null when there is no object or no chart data loaded; otherwise the cluster that
        /// ChartData links to Object3d.
        /// </summary>
        public BelneTec.Cluster GetCluster()
        {
            if (Object3d == null) return null;
            if (IVE_MainChart.ChartData == null) return null;
            return IVE_MainChart.ChartData.GetClusterFromGameObject(Object3d);
        }

        /// <summary>
        /// Resets the linked cluster if there is one; the event type is not checked.
        /// </summary>
        public void ResetInfoStandScore()
        {
            var cluster = GetCluster();
            if (cluster == null) return;
            cluster.Reset();
        }

        /// <summary>
        /// Applies this event's stored scores to an InfoStand cluster, only for ChartAnimation
        /// events.
        /// </summary>
        public void SetInfoStandScore()
        {
            var cluster = GetCluster();
            if (cluster == null) return;
            if (cluster.Type != BelneTec.ClusterType.InfoStand
                || Type != EventType.ChartAnimation)
                return;

            // With no stored values yet, the stand format is first taken from the cluster so that
            // UpdateInfoStand pushes the cluster's own format back.
            if(StandParameters.Values.Count == 0)
            {
                StandParameters.Format.CopyFrom(cluster.StandFormat);
            }

            // Missing scores are filled from the cluster's points and appended, e.g. 3 stands and
            // 1 stored value: stand 0 uses Values[0], stands 1 and 2 read Point[1] and Point[2],
            // and Values grows to 3.
            for (int i = 0; i < cluster.Stands.Count; i++)
            {
                float score;
                if (StandParameters.Values.Count > i)
                {
                    score = StandParameters.Values[i];
                }
                else
                {
                    score = cluster.Point[i].Score;
                    StandParameters.Values.Add(score);
                }

                cluster.Stands[i].Score = score;
            }

            UpdateInfoStand();
        }

        /// <summary>
        /// Copies this event's stand format onto every stand and replays the cluster at once
        /// through ChartDataManager.InstantPlay; unlike SetInfoStandScore it does not check the
        /// event type.
        /// </summary>
        public void UpdateInfoStand()
        {
            var cluster = GetCluster();
            if (cluster == null) return;
            if (cluster.Type != BelneTec.ClusterType.InfoStand)
                return;

            //actualizar la animación
            foreach (var stand in cluster.Stands)
            {
                stand.StandFormat.CopyFrom(StandParameters.Format);
            }

            IVE_MainChart.ChartDataManager.InstantPlay(cluster);
        }

        /// <summary>
        /// True only when an activation target exists and reports itself valid.
        /// </summary>
        public bool IsActivable => Activable != null && Activable.IsValid();

        public bool IsCarousel()
        {
            // Requires both the carousel and its WheelCarousel, then checks for one of the five
            // carousel event types.
            if (Carousel == null || Carousel.WheelCarousel == null) return false;
            return
                Type == EventType.CarouselSet ||
                Type == EventType.CarouselScroll ||
                Type == EventType.CarouselScrollTo ||
                Type == EventType.CarouselDetach ||
                Type == EventType.CarouselAttach;
        }

        public bool IsChart
        {
            get
            {
                return
                    Type == GaldaNex.EventType.ChartAnimation ||
                    Type == GaldaNex.EventType.ChartSet ||
                    Type == GaldaNex.EventType.ChartSwitch ||
                    Type == GaldaNex.EventType.ChartIndex ||
                    Type == GaldaNex.EventType.ChartShowLabel;
            }
        }

        public bool IsSlide
        {
            get
            {
                return
                     Type == GaldaNex.EventType.SlideSet ||
                     Type == GaldaNex.EventType.GoToPage ||
                     Type == GaldaNex.EventType.SlideUnset ||
                     Type == GaldaNex.EventType.NextPage ||
                     Type == GaldaNex.EventType.PreviousPage ||
                     Type == GaldaNex.EventType.PlayPages;
            }
        }

        public bool IsOverlay
        {
            get
            {
                return Type == EventType.Overlay;
            }
        }
        public Event OverlayInLoopMode()
        {
            // Returns the first event in track list order that is a looping overlay starting
            // strictly before this one, which is not necessarily the closest one; null when there
            // is none.
            return Track.Events.Find(x => x.IsOverlay && x.Overlay.Loop && x.StartTime < this.StartTime);
        }

        public int CarouselStepByValue()
        {
            // Steps below 1 are raised to 1 and Value is rewritten to "1" as a side effect, e.g.
            // "0" or "-2" yield 1, while "3" stays 3.
            var step = SettingManager.ConvertToInt(Value);
            if (step <= 1)
            {
                Value = "1";
                step = 1;
            }

            return step;
        }

        public IVE_Sliding.Slide GetSlide =>
            Track.FirstEvent(EventType.SlideSet)?.SlideSetEvent.Slide;

        /// <summary>
        /// Book and auto-flip components are looked up on Object3d each time these properties are
        /// read.
        /// </summary>
        public IVE_BookPro GetBook => IVE_Main.BookUtils.GetBook(Object3d);
        public AutoFlip GetFlipBook => IVE_Main.BookUtils.GetAutoFlip(Object3d);

        //fx material
        public enum FX_Materials
        {
            /// <summary>
            /// Names are matched against Value without regard to case. The "Dissolve" and "Reverse"
            /// prefixes drive the IsFx checks, and SetFxDissolve loads a Resources material by the
            /// name with "Reverse" removed.
            /// </summary>
            Standard,
            Dissolve,
            DissolveStandard,
            DissolveStandardFade,
            DissolveUnlit,
            DissolveUnlitFade,
            DissolveChroma, // CHROMA KEY WITH COLORBLEND
            ReverseDissolve,
            ReverseDissolveStandard,
            ReverseDissolveStandardFade,
            ReverseDissolveUnlit,
            ReverseDissolveUnlitFade,
            ReverseDissolveChroma // CHROMA KEY WITH COLORBLEND
        }
        
        /// <summary>
        /// Parallel caches where entry k in every list describes the same slot: renderers in
        /// GetComponentsInChildren order with each material slot, then RawImages. For example,
        /// renderer A with 2 materials, renderer B with 1 and one RawImage give A0, A1, B0, raw0.
        /// </summary>
        List<CustomFxMaterials> OriginalMaterials = new List<CustomFxMaterials>();
        public List<CustomFxMaterials> CurrentMaterials = new List<CustomFxMaterials>();
        public List<CustomFxMaterials> DissolveMaterials = new List<CustomFxMaterials>();
        public bool SeekCompleted = true;
        /// <summary>
        /// Rebuilds all three caches from the current hierarchy. Object3d must be non-null here.
        /// Originals and current entries start on the same Material, and dissolve entries are built
        /// from it using the Value in place at this moment.
        /// </summary>
        public void InitMaterials()
        {
            var rends = Object3d.GetComponentsInChildren<Renderer>();
            var raws = Object3d.GetComponentsInChildren<RawImage>();
            OriginalMaterials = new List<CustomFxMaterials>();
            CurrentMaterials = new List<CustomFxMaterials>();
            DissolveMaterials = new List<CustomFxMaterials>();
            foreach (var rend in rends)
            {
                // Reading Renderer.materials makes Unity create per-renderer material instances,
                // so the cached originals are those instances, not the shared assets.
                for (var i = 0; i < rend.materials.Length; i++)
                {
                    OriginalMaterials.Add(new CustomFxMaterials()
                    {
                        instanceId = rend.GetInstanceID(),
                        material = rend.materials[i],
                        materialIndex = i
                    });

                    CurrentMaterials.Add(new CustomFxMaterials()
                    {
                        instanceId = rend.GetInstanceID(),
                        material = rend.materials[i],
                        materialIndex = i
                    });

                    DissolveMaterials.Add(new CustomFxMaterials()
                    {
                        instanceId = rend.GetInstanceID(),
                        material = SetFxDissolve(rend.materials[i]),
                        materialIndex = i
                    });
                }
            }

            foreach (var raw in raws)
            {
                OriginalMaterials.Add(new CustomFxMaterials()
                {
                    instanceId = raw.GetInstanceID(),
                    material = raw.material,
                    materialIndex = 0
                });

                CurrentMaterials.Add(new CustomFxMaterials()
                {
                    instanceId = raw.GetInstanceID(),
                    material = raw.material,
                    materialIndex = 0
                });

                DissolveMaterials.Add(new CustomFxMaterials()
                {
                    instanceId = raw.GetInstanceID(),
                    material = SetFxDissolve(raw.material),
                    materialIndex = 0
                });
            }
        }

        /// <summary>
        /// Counts the slots in the same order InitMaterials uses; if the count differs from the
        /// cache, everything is rebuilt.
        /// </summary>
        private void UpdateMaterials()
        {
            int materialCount = 0;
            Renderer[] rends = Object3d.GetComponentsInChildren<Renderer>();

            foreach (var rend in rends)
            {
                materialCount += rend.materials.Length;
            }

            var raws = Object3d.GetComponentsInChildren<RawImage>();

            foreach (var raw in raws)
            {
                materialCount++;
            }

            if (OriginalMaterials.Count != materialCount)
            {
                InitMaterials();
                return;
            }

            // With equal counts, each entry is re-tagged in place with its current instance id and
            // slot, which keeps originals when renderers were recreated with the same material
            // layout.
            var materialItemIndex = 0;
            for (var i = 0; i < rends.Length; i++)
            {
                for (var j = 0; j < rends[i].materials.Length; j++)
                {
                    RefreshSlot(rends[i].GetInstanceID(), rends[i].materials[j], j);
                }
            }

            for (var i = 0; i < raws.Length; i++)
            {
                RefreshSlot(raws[i].GetInstanceID(), raws[i].material, 0);
            }

            // Local helper that advances the shared materialItemIndex across both loops, so the
            // slot order must match InitMaterials exactly.
            void RefreshSlot(int instanceId, Material material, int slot)
            {
                // An original that became null, for example because it was destroyed, is replaced
                // by the live material and its dissolve version is rebuilt.
                if (OriginalMaterials[materialItemIndex].material == null)
                {
                    OriginalMaterials[materialItemIndex].material = material;
                    DissolveMaterials[materialItemIndex].material =
                        SetFxDissolve(OriginalMaterials[materialItemIndex].material);
                }

                OriginalMaterials[materialItemIndex].instanceId =
                    DissolveMaterials[materialItemIndex].instanceId =
                        CurrentMaterials[materialItemIndex].instanceId = instanceId;
                OriginalMaterials[materialItemIndex].materialIndex =
                    DissolveMaterials[materialItemIndex].materialIndex =
                        CurrentMaterials[materialItemIndex].materialIndex = slot;
                // The current entry is reset to the original for every slot.
                CurrentMaterials[materialItemIndex].material = OriginalMaterials[materialItemIndex].material;
                materialItemIndex++;
            }
        }

        /// <summary>
        /// Returns false when there is no object or Value is not an FX_Materials name. On the first
        /// slot whose original lookup returns null, it realigns the caches through UpdateMaterials;
        /// every other path returns true.
        /// </summary>
        private bool ValidateMaterials()
        {
            if (Object3d == null)
                return false;

            if (IsFxMaterial() == false)
                return false;

            var rends = Object3d.GetComponentsInChildren<Renderer>();
            foreach (var rend in rends)
            {
                for (var i = 0; i < rend.materials.Length; i++)
                {
                    var m = GetOriginalMaterial(rend.GetInstanceID(), i);
                    if (m == null)
                    {
                        UpdateMaterials();
                        return true;
                    }
                }
            }

            var raws = Object3d.GetComponentsInChildren<RawImage>();
            foreach (var raw in raws)
            {
                var m = GetOriginalMaterial(raw.GetInstanceID(), 0);
                if (m == null)
                {
                    UpdateMaterials();
                    return true;
                }
            }

            return true;
        }

        public bool IsFxMaterial()
        {
            // Enum.TryParse also accepts numeric text, so a Value of "3" counts as an FX name
            // (DissolveStandardFade).
            return Enum.TryParse(Value, true, out FX_Materials fx);
        }

        public bool IsFxStandardMaterial()
        {
            return Enum.TryParse(Value, true, out FX_Materials fx) && fx == FX_Materials.Standard;
        }

        public bool IsFxDissolveMaterial()
        {
            // E.g. "dissolveunlit" parses to DissolveUnlit and returns true; ReverseDissolve and
            // Standard return false.
            return Enum.TryParse(Value, true, out FX_Materials fx) && fx.ToString().StartsWith("Dissolve");
        }

        public bool IsFxReverseDissolveMaterial()
        {
            // Only the five Reverse names match; their dissolve counterparts do not.
            return Enum.TryParse(Value, true, out FX_Materials fx) && fx.ToString().StartsWith("Reverse");
        }

        /// <summary>
        /// Builds a new FX material that carries over the look of the original. Color falls back to
        /// white, and each float and texture falls back to 0 or null when the original lacks the
        /// property.
        /// </summary>
        private Material SetFxDissolve(Material original)
        {
            Texture bumpMap = null;
            Texture albedo = null;
            Texture metallicMap = null;

            var color = original.HasProperty("_Color") ? original.GetColor("_Color") : new Color(1f, 1f, 1f, 1f);
            float gloss;

            // Gloss comes from _GlossMapScale when either smoothness-map keyword is on, and from
            // _Glossiness otherwise.
            if (original.IsKeywordEnabled("_METALLICGLOSSMAP"))
            {
                gloss = original.HasProperty("_GlossMapScale") ? original.GetFloat("_GlossMapScale") : 0f;
            }
            //Para poder usar los mismos Noise Textures de silhuettes en el material dissolveStandard
            else if (original.IsKeywordEnabled("_SMOOTHNESS_TEXTURE_ALBEDO_CHANNEL_A"))
            {
                gloss = original.HasProperty("_GlossMapScale") ? original.GetFloat("_GlossMapScale") : 0f;
            }
            else
            {
                gloss = original.HasProperty("_Glossiness") ? original.GetFloat("_Glossiness") : 0f;
            }

            var metallic = original.HasProperty("_Metallic") ? original.GetFloat("_Metallic") : 0f;
            var highlights = original.HasProperty("_SpecularHighlights") ? original.GetFloat("_SpecularHighlights") : 0f;

            if (original.HasProperty("_BumpMap"))
                bumpMap = original.GetTexture("_BumpMap");
            if (original.HasProperty("_MainTex"))
                albedo = original.GetTexture("_MainTex");
            if (original.HasProperty("_MetallicGlossMap"))
                metallicMap = original.GetTexture("_MetallicGlossMap");

            // The "Dissolve" resource is the base. Wrapping it in new Material leaves the loaded
            // asset itself unmodified by the Set calls below.
            Material material = new Material(Resources.Load("Dissolve") as Material);

            if (Enum.TryParse(Value, true, out FX_Materials fx))
            {
                // A non-Standard name selects a resource named after it without "Reverse", e.g.
                // ReverseDissolveUnlit loads "DissolveUnlit" and ReverseDissolve loads "Dissolve";
                // Standard or an unparsable Value keeps the base.
                if (fx != FX_Materials.Standard)
                {
                    string fxPath = fx.ToString();
                    if (fxPath.StartsWith("Reverse"))
                    {
                        //Reverse Chars removal
                        fxPath = fxPath.Replace("Reverse", "");
                    }
                    material = new Material(Resources.Load(fxPath) as Material);
                }
            }

            material.SetTexture("_BumpMap", bumpMap);
            material.SetTexture("_MainTex", albedo);
            material.SetTexture("_MetallicGlossMap", metallicMap);
            material.SetColor("_Color", color);
            material.SetFloat("_Glossiness", gloss);
            material.SetFloat("_Metallic", metallic);

            // Any positive highlights value turns specular highlights fully on (1) and clears the
            // off keyword; otherwise they are forced off.
            if (highlights > 0f)
            {
                material.DisableKeyword("_SPECULARHIGHLIGHTS_OFF");
                material.SetFloat("_SpecularHighlights", 1.0f);
            }
            else
            {
                material.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
                material.SetFloat("_SpecularHighlights", 0.0f);
            }
            // also look for shader keywords
            var keywords = original.shaderKeywords;
            // Keywords are copied after the highlight switch, so a keyword enabled on the original
            // stays enabled even if the switch above disabled it.
            foreach (var keyword in keywords)
                material.EnableKeyword(keyword);

            // Keeps the original render queue so draw order does not change when materials are
            // swapped.
            material.renderQueue = original.renderQueue;

            return material;
        }

        private Material GetOriginalMaterial(int instanceId, int materialIndex)
        {
            // Lookup by renderer or RawImage instance id plus slot; returns null both when no
            // entry matches and when the matched entry's material is null.
            var m = OriginalMaterials.Find(x => x.instanceId == instanceId && x.materialIndex == materialIndex);
            if (m != null)
                return m.material;
            return null;
        }

        private Material GetDissolveMaterial(int instanceId, int materialIndex)
        {
            // Same lookup as GetOriginalMaterial, against the dissolve cache.
            var m = DissolveMaterials.Find(x => x.instanceId == instanceId && x.materialIndex == materialIndex);
            if (m != null)
                return m.material;
            return null;
        }

        private List<Material> GetMaterials()
        {
            // Collects the materials now assigned, in the same slot order as the caches.
            List<Material> materials = new List<Material>();

            var rends = Object3d.GetComponentsInChildren<Renderer>();
            foreach (var rend in rends)
            {
                foreach (var material in rend.materials)
                    materials.Add(material);
            }

            var raws = Object3d.GetComponentsInChildren<RawImage>();
            foreach (var raw in raws)
            {
                materials.Add(raw.material);
            }

            return materials;
        }

        /// <summary>
        /// Puts the cached originals back on every renderer and RawImage and returns what is now
        /// assigned. It returns an empty list when there is no object or Value is not an FX name.
        /// </summary>
        public List<Material> SetOriginalMaterial()
        {
            if (Object3d == null)
                return new List<Material>();

            bool refreshed = ValidateMaterials();
            if (!refreshed)
                return new List<Material>();

            var rends = Object3d.GetComponentsInChildren<Renderer>();
            foreach (var rend in rends)
            {
                List<Material> materials = new List<Material>();
                for (var i = 0; i < rend.materials.Length; i++)
                {
                    materials.Add(GetOriginalMaterial(rend.GetInstanceID(), i));
                }
                // The whole array is assigned at once, because Unity applies per-slot changes only
                // through setting Renderer.materials.
                rend.materials = materials.ToArray();
            }

            var raws = Object3d.GetComponentsInChildren<RawImage>();
            foreach (var raw in raws)
            {
                raw.material = GetOriginalMaterial(raw.GetInstanceID(), 0);
            }

            return GetMaterials();
        }

        public List<Material> SetDissolveMaterial()
        {
            // The null-object case is covered because ValidateMaterials returns false for it.
            bool refreshed = ValidateMaterials();
            if (!refreshed)
                return new List<Material>();

            var rends = Object3d.GetComponentsInChildren<Renderer>();
            foreach (var rend in rends)
            {
                List<Material> materials = new List<Material>();
                for (var i = 0; i < rend.materials.Length; i++)
                {
                    // Each slot gets the dissolve material built for it; a slot with no cache
                    // entry gets null.
                    materials.Add(GetDissolveMaterial(rend.GetInstanceID(), i));
                }
                rend.materials = materials.ToArray();
            }

            var raws = Object3d.GetComponentsInChildren<RawImage>();
            foreach (var raw in raws)
            {
                raw.material = GetDissolveMaterial(raw.GetInstanceID(), 0);
            }

            return GetMaterials();
        }
    }
}
