/*
 * Binds the tracks and events of a timeline to live objects of a scene, keeps them in time order,
 * and writes them back to the scene XML. Init(Scene) first calls Reset, which sorts the events,
 * syncs TrackItem and rebuilds OrderedEvents, Duration and firstChartSwitch. It then resolves
 * references per track type through the Set* helpers, which flag events as Dirty when their target
 * is missing. Clean then drops the Dirty events and tracks left empty, and rewrites and saves the
 * XML. Init(Event, Scene) repeats the resolution for a single event without cleaning. lastDetached
 * carries state across successive SetCarousel calls, so each attach event reuses the item taken by
 * the preceding detach.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GaldaNex
{
    public class Timeline : ITimelineType
    {
        /// <summary>
        /// The scene that Find, the view, spline, animation and carousel lookups,
        /// UpdateInitialPlace and Clean all resolve against.
        /// </summary>
        public Scene Parent { get; protected set; }
        public bool playing;
        public string id = "";
        public List<Track> Tracks = new List<Track>();
        public List<Event> OrderedEvents { get; protected set; } = new List<Event>();
        public float Duration;
        public string firstChartName = "";
        /// <summary>
        /// Value is -1 when OrderedEvents holds no ChartSet or ChartSwitch event. Reset and Clean
        /// recompute it.
        /// </summary>
        public int firstChartSwitch = -1; //indice nella lista OrderedEvents
        /// <summary>
        /// Index, within the carousel track being processed, of the most recent CarouselDetach
        /// event. It is cleared to -1 only by Reset.
        /// </summary>
        private int lastDetached = -1;


        /// <summary>
        /// Takes the manager's current scene as parent and leaves id empty.
        /// </summary>
        public Timeline()
        {
            Parent = IVE_Main.manager.GetCurrentScene();
        }

        /// <summary>
        /// A null parent falls back to the manager's current scene.
        /// </summary>
        public Timeline(string id, Scene parent = null)
        {
            this.id = id;
            if (parent == null)
            {
                parent = IVE_Main.manager.GetCurrentScene();
            }
            Parent = parent;
        }

        public void Init(Scene parent)
        {
            // The timeline manager is reset first, and Parent is then replaced with the given
            // scene before any lookups run.
            IVE_Timeline.Instance.ResetTimeline(this, true);
            Parent = parent;

            // Reset must run before the loop. It sorts each track's events by time and copies
            // track.Item into each event's TrackItem, which the Find calls below use. The page
            // chaining through c and the detach/attach pairing in SetCarousel both depend on that
            // time order.
            Reset();
            for (int j = 0; j < Tracks.Count; j++)
            {
                // Running page value handed from one slide or book event to the next through
                // SetStartPage.
                int c = 0;
                Track track = Tracks[j];
                switch (track.Type)
                {
                    case TrackType.Object:
                        for (int E = 0; E < track.Events.Count; E++)
                        {
                            Event evt1 = track.Events[E];
                            SetObject3d(ref evt1, parent);
                        }
                        break;
                    case TrackType.Slide:
                        for (int A = 0; A < track.Events.Count; A++)
                        {
                            Event evt2 = track.Events[A];

                            if (evt2.Type == EventType.SlideSet)
                            {
                                List<string> paths = new List<string>();
                                for (int B = 0; B < evt2.SlideSetEvent.FilePaths.Count; B++)
                                {
                                    string path = evt2.SlideSetEvent.FilePaths[B];
                                    // A path that already exists as given is kept. Otherwise it is
                                    // resolved through the loader, and a file still missing is
                                    // logged and dropped, so FilePaths can shrink.
                                    if (System.IO.File.Exists(path))
                                    {
                                        paths.Add(path);
                                        continue;
                                    }
                                    string absPath = IVE_Main.IVE_Loader.GetPath(path);
                                    if (!System.IO.File.Exists(absPath))
                                    {
                                        Debug.LogError($"Non trovo il file:{System.Environment.NewLine}{path}{System.Environment.NewLine}" +
                                            $"della traccia {track.Type} {track.Item}" +
                                            $" della Timeline {id}");
                                        continue;

                                    }
                                    paths.Add(absPath);
                                }
                                // FilePaths is replaced by a new list that holds only the paths
                                // found.
                                evt2.SlideSetEvent.FilePaths = new List<string>(paths);
                                // The slide set's image is created with IsEvent false, unlike the
                                // events of Image tracks below.
                                evt2.SlideSetEvent.Image.IsEvent = false;
                                evt2.SlideSetEvent.Image.CreateEvent(parent, track.Item);
                                evt2.SlideSetEvent.Create();
                                // Each SlideSet restarts the page count, so the slide events that
                                // follow number their pages from this set.
                                c = 0;
                                continue;
                            }

                            // SetStartPage takes the value left by the previous event and returns
                            // the value the next event starts from.
                            c = evt2.SlideEvent.SetStartPage(c, evt2);
                        }
                        break;
                    case TrackType.Book:
                        for (int F = 0; F < track.Events.Count; F++)
                        {
                            Event evt3 = track.Events[F];
                            evt3.SlideSetEvent.Type = track.Type;
                            // Book events resolve their object by TrackItem. When that object
                            // carries a book, the book's page list overwrites FilePaths.
                            evt3.Object3d = parent.Find(evt3.TrackItem, out _, out _);
                            c = evt3.SlideEvent.SetStartPage(c, evt3);

                            IVE_BookPro bookPro = IVE_Main.BookUtils.GetBook(evt3.Object3d);
                            if (bookPro)
                            {
                                evt3.SlideSetEvent.FilePaths.Clear();
                                for (int pag = 0; pag < bookPro.content.Count; pag++)
                                {
                                    evt3.SlideSetEvent.FilePaths.Add(bookPro.content[pag].page);
                                }
                            }
                        }
                        break;
                    case TrackType.Chart:
                        for (int F = 0; F < track.Events.Count; F++)
                        {
                            Event evt3 = track.Events[F];
                            SetChart(ref evt3, parent);
                        }
                        break;
                    case TrackType.Scene:

                        foreach (Event evt3 in track.Events)
                        {
                            // Scene and View lookups use the track's simple item name and never
                            // set Dirty, so a failed lookup leaves a null reference in place.
                            evt3.Scene = IVE_Main.manager.GetSceneById(track.SimpleItemName());
                        }
                        break;
                    case TrackType.View:

                        foreach (Event evt3 in track.Events)
                        {
                            evt3.View = parent.viewList.Find((View x) => { return x.id == track.SimpleItemName(); });
                        }
                        break;
                    case TrackType.Camera:
                        for (int J = 0; J < track.Events.Count; J++)
                        {
                            Event evt4 = track.Events[J];
                            SetCamera(ref evt4, parent);
                        }
                        break;
                    case TrackType.Movie:
                        for (int K = 0; K < track.Events.Count; K++)
                        {
                            Event evt5 = track.Events[K];
                            SetMovie(ref evt5, ref track.IVE_Movie, parent);
                        }
                        break;
                    case TrackType.Performer:
                        for (int M = 0; M < track.Events.Count; M++)
                        {
                            Event evt6 = track.Events[M];

                            if (evt6.Performer.TypeIsMovie)
                            {
                                // A movie performer whose file is missing is logged and skipped,
                                // but it is not marked Dirty, so Clean keeps it.
                                if (!System.IO.File.Exists(evt6.Performer.moviePath))
                                {
                                    Debug.LogError($"Non trovo il file:{System.Environment.NewLine}{(evt6.Performer.moviePath)}{System.Environment.NewLine}" +
                                            $"della traccia {track.Type} {track.Item}" +
                                            $" della Timeline {id}");
                                    continue;
                                }
                                // The movie is prepared only once, and MoviesPrepared reports
                                // whether every movie performer has reached that state.
                                if (!evt6.Performer.moviePrepared)
                                {
                                    IVE_Main.PerformerTools.PreparePerformerMovie(evt6.Performer, id);
                                }
                            }
                            else if (evt6.Performer.TypeIsLiveCamera && !string.IsNullOrEmpty(evt6.Performer.camera.Description))
                            {
                                // Live-camera performers read their parameters from the camera
                                // description, and only when a description exists.
                                Performer.Play.GetParameterFromDescription(evt6.Performer.camera);
                            }


                        }
                        break;
                    case TrackType.Image:
                        for (int N = 0; N < track.Events.Count; N++)
                        {

                            // Image events are created with IsEvent true against the track's item.
                            track.Events[N].Image.IsEvent = true;
                            track.Events[N].Image.CreateEvent(parent, track.Item);
                        }
                        break;
                    case TrackType.Animation:
                        foreach (Event evt in track.Events)
                        {
                            evt.Animation = parent.animationList.Find((IVE_AnimatorManager x) => { return x.name == track.SimpleItemName(); });
                            // A missing animation marks the event Dirty, so Clean removes it at
                            // the end of Init.
                            evt.Dirty = evt.Animation == null;
                        }
                        break;
                    case TrackType.Spline:

                        foreach (Event evt in track.Events)
                        {
                            evt.Spline = parent.Splines.Find((Spline x) => { return x.id == track.SimpleItemName(); });
                            evt.Dirty = evt.Spline == null;
                        }
                        break;
                    case TrackType.CustomFX:
                        for (int E = 0; E < track.Events.Count; E++)
                        {
                            Event evt1 = track.Events[E];
                            SetObject3d(ref evt1, parent);
                        }
                        break;
                    case TrackType.Carousel:
                        for (int E = 0; E < track.Events.Count; E++)
                        {
                            SetCarousel(track, E, parent);
                        }

                        // SetCarousel moves the scroll for every Set, ScrollTo and Scroll event
                        // while it resolves them. This puts the wheel back on the starting item of
                        // the current config once all events are processed.
                        if (track.Events.Count > 0 && track.Events[0].Carousel != null)
                        {
                            track.Events[0].Carousel.WheelCarousel.Scroll.SetObject(track.Events[0].Carousel.GetCurrentConfig().startingItem);
                        }

                        break;
                    case TrackType.Overlay:
                        // The track's format grouping is cleared and then rebuilt one event index
                        // at a time.
                        track.UnsetFromatGroup();
                        for (int E = 0; E < track.Events.Count; E++)
                        {
                            Event evt1 = track.Events[E];
                            if (evt1.Overlay.IsRss)
                            {
                                evt1.Overlay.Rss.InitReader();
                            }

                            track.SetFormatGroup(E);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Clean runs last so that it removes every event flagged Dirty above.
            Clean();
        }

        /// <summary>
        /// Aggiorna la configurazione dell' evento <paramref name="e"/>. Da utilizzare all' update del Manager delle Timeline
        /// </summary>
        /// <param name="e"></param>
        /// <param name="parent"></param>
        public void Init(Event e, Scene parent)
        {

            // Mirrors the per-type cases of Init(Scene) for a single event. It has no Slide case,
            // copies no book pages, skips the performer file check, and never calls Clean, so a
            // Dirty event stays in its track.
            switch (e.Track.Type)
            {
                case TrackType.Object:
                    SetObject3d(ref e, parent);
                    break;
                case TrackType.Chart:
                    SetChart(ref e, parent);
                    break;
                case TrackType.Scene:

                    e.Scene = IVE_Main.manager.GetSceneById(e.Track.SimpleItemName());
                    break;
                case TrackType.Book:
                    e.Object3d = parent.Find(e.TrackItem, out _, out _);
                    break;
                case TrackType.View:
                    e.View = parent.viewList.Find((View x) => { return x.id == e.Track.SimpleItemName(); });
                    break;
                case TrackType.Camera:
                    SetCamera(ref e, parent);
                    break;
                case TrackType.Movie:
                    SetMovie(ref e, ref e.Track.IVE_Movie, parent);
                    break;
                case TrackType.Performer:
                    if (e.Performer.TypeIsMovie && !e.Performer.moviePrepared)
                    {
                        // Unlike Init(Scene), the timeline id is not passed here, only an empty
                        // string.
                        IVE_Main.PerformerTools.PreparePerformerMovie(e.Performer, "");
                    }


                    break;
                case TrackType.Image:
                    e.Image.IsEvent = true;
                    e.Image.CreateEvent(parent, e.Track.Item);
                    break;
                case TrackType.Animation:

                    e.Animation = parent.animationList.Find((IVE_AnimatorManager x) => { return x.name == e.Track.SimpleItemName(); });
                    e.Dirty = e.Animation == null;
                    break;
                case TrackType.Spline:
                    e.Spline = parent.Splines.Find((Spline x) => { return x.id == e.Track.SimpleItemName(); });
                    e.Dirty = e.Spline == null;
                    break;
                case TrackType.CustomFX:
                    SetObject3d(ref e, parent);
                    break;
                case TrackType.Carousel:

                    // Every event of the carousel track is re-resolved, in order, because
                    // detach/attach pairing and scroll position depend on the events that come
                    // before this one.
                    for (int i = 0; i < e.Track.Events.Count; i++)
                    {
                        SetCarousel(e.Track, i, parent);
                    }

                    if (e.Track.Events.Count > 0 && e.Track.Events[0].Carousel != null)
                    {
                        e.Track.Events[0].Carousel.WheelCarousel.Scroll.SetObject(e.Track.Events[0].Carousel.GetCurrentConfig().startingItem);
                    }


                    break;
                case TrackType.Overlay:
                    if (e.Overlay.IsRss)
                    {
                        e.Overlay.Rss.InitReader();
                    }
                    break;
                default:

                    break;
            }
        }
        /// <summary>
        /// Returns the timeline to its starting state. It clears the carousel and chart indices,
        /// resets movies, carousels and books, and detaches images and slide images from their
        /// objects. It then re-sorts everything and recomputes the derived lists.
        /// </summary>
        public void Reset()
        {
            lastDetached = -1;
            firstChartSwitch = -1;
            foreach (Track item in Tracks)
            {
                if (item.Type == TrackType.Movie && item.IVE_Movie)
                {
                    item.IVE_Movie.Reset();
                    item.IVE_Movie.Item.movie.RemoveFromObject();
                }
                else if (item.Type == TrackType.Carousel)
                {
                    // SetCarousel binds every event of a carousel track to the same carousel,
                    // looked up by the track's name, so resetting the first event's carousel
                    // covers the whole track.
                    if (item.Events.Count > 0)
                    {
                        //Reset each carousel to its initial settings
                        item.Events[0].Carousel.Reset(true);
                    }
                }
                else if (item.Type == TrackType.Book)
                {
                    if (item.Events.Count > 0)
                    {
                        IVE_BookPro bookPro = item.Events[0].GetBook;
                        if (bookPro != null)
                        {
                            bookPro.Reset();
                        }
                    }
                }
                else if (item.Type == TrackType.Image)
                {
                    if (item.Events.Count > 0)
                        item.Events[0].Image.RemoveFromObject();
                }
                else if (item.Type == TrackType.Slide)
                {
                    item.FirstEvent(EventType.SlideSet)?.SlideSetEvent.Image.RemoveFromObject();
                }


                // Each track is sorted before SetLenght collects its events.
                item.OrderByTime();
                foreach (Event evt in item.Events)
                {
                    // Each event's lookup key is aligned with its track's item, so Find, SetMovie
                    // and SetChart all search for the track's object.
                    evt.TrackItem = item.Item;
                }
            }
            // SetLenght rebuilds OrderedEvents and Duration, and OrderByTime then sorts each track
            // and the track list itself.
            SetLenght();
            OrderByTime();

            // Example: ordered events [ObjectMove, ChartSet, ChartSwitch] give firstChartSwitch =
            // 1. Without any chart event it stays -1.
            for (int i = 0; i < OrderedEvents.Count; i++)
            {
                if (OrderedEvents[i].Type == EventType.ChartSet || OrderedEvents[i].Type == EventType.ChartSwitch)
                {
                    firstChartSwitch = i;
                    break;
                }
            }
        }
        /// <summary>
        /// Acts only when at least one Dirty event was removed. It then also drops every track with
        /// no events, rebuilds order and Duration, recomputes firstChartSwitch, replaces this
        /// timeline's element inside the scene XML and saves.
        /// </summary>
        private void Clean()
        {
            bool setXml = false;
            foreach (Track item in Tracks)
            {
                // FindAll builds a separate list, so removing from item.Events does not alter the
                // collection being enumerated.
                List<Event> toSearch = item.Events.FindAll((Event x) => { return x.Dirty; });
                foreach (Event e in toSearch)
                {
                    item.Events.Remove(e);
                    setXml = true;
                }
            }

            if (setXml)
            {
                Tracks.RemoveAll((Track x) => { return x.Events.Count == 0; });
                SetLenght();
                OrderByTime();
                // FindIndex returns -1 when no chart event remains, matching the value Reset
                // leaves.
                firstChartSwitch = OrderedEvents.FindIndex((Event x) => { return x.Type == EventType.ChartSet || x.Type == EventType.ChartSwitch; });
                XElement xScene = IVE_Main.manager.GetSceneElement(Parent.id);
                XElement xTl = IVE_Main.manager.GetSceneTimelineElement(xScene, id);
                SetElement(xTl);
                IVE_Main.manager.Save();
            }
        }

        /// <summary>
        /// Rebuilds OrderedEvents from all tracks and stores EndTime − StartTime as each event's
        /// Duration. The timeline's Duration becomes the latest end, starting from 0: ends at 3, 8
        /// and 5 give 8, and an empty timeline gives 0.
        /// </summary>
        private void SetLenght()
        {
            OrderedEvents.Clear();
            Duration = 0f;
            foreach (Track track in Tracks)
            {
                foreach (Event evt in track.Events)
                {
                    evt.Duration = evt.EndTime - evt.StartTime;

                    if (evt.EndTime > Duration)
                    {
                        Duration = evt.EndTime;
                    }
                    OrderedEvents.Add(evt);
                }
            }
            // Sorts by start, then by end. (2,6), (2,4) and (1,9) become (1,9), (2,4), (2,6).
            // OrderBy is stable, so full ties keep track order.
            OrderedEvents = OrderedEvents.OrderBy((e) => e.StartTime).ThenBy(x => x.EndTime).ToList();
        }

        /// <summary>
        /// Sorts each track's events by start and then end, then sorts the tracks by their first
        /// event's start and then their last event's end.
        /// </summary>
        private void OrderByTime()
        {
            if (Tracks.Count == 0)
            {
                return;
            }

            int greatest = 0;
            for (int t = 0; t < Tracks.Count; t++)
            {
                if (Tracks[t].Events.Count > greatest)
                {
                    greatest = Tracks[t].Events.Count;
                }

                if (Tracks[t].Events.Count > 0)
                {
                    Tracks[t].Events = Tracks[t].Events.OrderBy((e) => e.StartTime).ThenBy(x => x.EndTime).ToList();
                }

            }

            // When every track is empty, the track order is left unchanged.
            if (greatest == 0)
            {
                return;
            }

            // An empty track yields null keys, and nullable keys sort null first, so empty tracks
            // lead. After the per-track sort, the last event is the one that starts latest, which
            // need not be the one that ends latest.
            Tracks = Tracks.OrderBy(o => o.Events.FirstOrDefault()?.StartTime).ThenBy(x => x.Events.LastOrDefault()?.EndTime).ToList();
        }

        /// <summary>
        /// The IVE_Movie component is cached on the track through the ref parameter, so only the
        /// first event of a Movie track searches object3dList for it. If it stays null, the event
        /// is marked Dirty and not created. Once it is cached, Dirty is not touched.
        /// </summary>
        private void SetMovie(ref Event e, ref IVE_Movie iveMovie, Scene parent)
        {
            GameObject go = parent.Find(e.TrackItem, out _, out _);

            if (iveMovie == null)
            {
                if (go)
                {
                    Item match = parent.object3dList.Find(x => { return x.go == go; });
                    if (match != null)
                    {
                        iveMovie = match.go.GetComponent<IVE_Movie>();
                    }

                }
                e.Dirty = iveMovie == null;
                if (iveMovie == null)
                {
                    return;
                }
            }
            e.Object3d = go;
            e.Movie.IsEvent = true;
            e.Movie.CreateMovieOnObject(parent, iveMovie);

        }

        /// <summary>
        /// Looks for a view with the event's item id. Failing that, a spline with the same id
        /// yields a new View under parent.Views, posed at the spline object's position and rotation
        /// after the spline is reset. Object3d is always the main camera. Dirty is never set here.
        /// </summary>
        public void SetCamera(ref Event e, Scene parent)
        {
            string item = e.SimpleItemName();
            e.View = parent.viewList.Find((View x) => { return x.id == item; });
            if (e.View == null)
            {
                Spline spline = parent.Splines.Find((Spline x) => { return x.id == item; });
                if (spline != null)
                {
                    e.View = new View(item, parent.Views.transform);
                    spline.Reset();
                    e.View.camera.pos = spline.Obj.position;
                    e.View.camera.rot = spline.Obj.eulerAngles;
                }
            }
            e.Object3d = Camera.main.gameObject;
            // Value is normalised to a lowercase boolean string: bool.ToString gives "True", which
            // is stored as "true".
            e.Value = SettingManager.ConvertToBool(e.Value).ToString().ToLower();
        }




        private void SetChart(ref Event e, Scene parent)
        {
            // The "Chart/None" item is skipped outright and Dirty is left unchanged.
            if (e.TrackItem == "Chart/None")
            {
                return;
            }

            e.Object3d = parent.Find(e.TrackItem, out _, out _);
            if (e.Object3d != null)
            {
                // The initial place and the bar, graph and pie managers are read from the found
                // object and its children.
                UpdateInitialPlace(e);
                e.BarManager = e.Object3d.GetComponentInChildren<IVE_Bar_Manager>();
                e.GraphManager = e.Object3d.GetComponentInChildren<IVE_Graph_Manager>();
                e.PieManager = e.Object3d.GetComponentInChildren<IVE_Pie_Manager>();

                IVE_AnyChart_Manager any = e.GetChartManager();
                if (any != null)
                {
                    e.InitialChartIveLabelState = any.IveLabel.Show;
                    if (e.Type == EventType.ChartIndex)
                    {
                        // ChartIndex events take their starting index from Value, and a failed
                        // parse leaves 0. Other chart events capture the manager's current date
                        // index.
                        int.TryParse(e.Value, out e.InitialChartIndex);
                    }
                    else
                    {
                        e.InitialChartIndex = any.CurrentDateIndex;
                    }
                }
                e.SetInfoStandScore();
                if (IVE_MainChart.ChartData != null)
                {
                    IVE_MainChart.ChartDataManager.Reset();
                }
            }

            // A chart object that cannot be found marks the event Dirty.
            e.Dirty = e.Object3d == null;


        }

        private void SetObject3d(ref Event e, Scene parent)
        {
            GameObject go = parent.Find(e.TrackItem, out _, out _);

            // The event is rebound only when a different object is found, so InitialState and
            // CustomFX materials are captured once per new binding. Repeated Init calls on the
            // same object keep the first active state. When nothing is found, any earlier binding
            // remains.
            if (go && e.Object3d != go)
            {
                e.Object3d = go;

                e.InitialState = e.Object3d.activeSelf;

                if (e.Type == EventType.CustomFX)
                {
                    e.InitMaterials();
                }
            }


            // The initial place is refreshed on every call, even when the binding did not change.
            UpdateInitialPlace(e);
            e.Dirty = e.Object3d == null;
        }
        /// <summary>
        /// Binds the event to the carousel named by the track, or marks it Dirty and stops. Set and
        /// ScrollTo jump to the item in Value when it is not empty. Scroll steps by a positive
        /// value for "left", in any case, and by a negative value otherwise.
        /// </summary>
        private void SetCarousel(Track track, int index, Scene parent)
        {
            Event evt = track.Events[index];
            evt.Carousel = parent.carouselList.Find((Carousel x) => { return x.id == track.SimpleItemName(); });
            evt.Dirty = evt.Carousel == null;
            if (evt.Dirty)
            {
                return;
            }
            switch (evt.Type)
            {
                case EventType.CarouselSet:
                case EventType.CarouselScrollTo:
                    if (evt.Value.Length > 0)
                    {
                        evt.Carousel.WheelCarousel.Scroll.SetObject(evt.Value);
                    }
                    break;
                case EventType.CarouselScroll:
                    int stepValue = evt.CarouselStepByValue();
                    if (evt.Field.ToLower() == "left")
                    {
                        evt.Carousel.WheelCarousel.Scroll.SetByStep(stepValue);
                    }
                    else
                    {
                        evt.Carousel.WheelCarousel.Scroll.SetByStep(-stepValue);
                    }
                    break;
                case EventType.CarouselDetach:
                    // Detach stores the carousel's current item and animation and remembers this
                    // index for the attach events that follow.
                    evt.Carousel.GetCurrentItem(out evt.carouselItem, out evt.carouselAnimation);
                    lastDetached = index;
                    break;
                case EventType.CarouselAttach:
                    // Attach reuses the most recent detach in time order. For events [Detach,
                    // Attach, Detach, Attach], attach 1 takes item 0 and attach 3 takes item 2. An
                    // attach with no earlier detach sets attachWithoutDetached.
                    if (lastDetached >= 0)
                    {
                        evt.carouselItem = track.Events[lastDetached].carouselItem;
                        evt.carouselAnimation = track.Events[lastDetached].carouselAnimation;
                        evt.attachWithoutDetached = false;
                    }
                    else
                    {
                        evt.attachWithoutDetached = true;
                    }
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Returns false as soon as a movie-type Performer event is not prepared. A timeline with
        /// no such events returns true.
        /// </summary>
        public bool MoviesPrepared()
        {
            foreach (Track track in Tracks)
            {
                foreach (Event evt in track.Events)
                {
                    if (evt.Type == EventType.Performer
                        && Performer.Play.TypeIsMovie(evt.Performer.type)
                        && !evt.Performer.moviePrepared)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Re-records the starting transform of every bound event, for example after objects have
        /// moved in the scene.
        /// </summary>
        public void UpdateInitialPlace()
        {
            foreach (Track track in Tracks)
            {
                foreach (Event evt in track.Events)
                {
                    UpdateInitialPlace(evt);
                }
            }
        }

        /// <summary>
        /// Unbound events are skipped.
        /// </summary>
        private void UpdateInitialPlace(Event evt)
        {
            if (!evt.Object3d)
            {
                return;
            }
            // Sources are tried in order: the IVE_Item place, then a chart cluster whose Go is
            // this object, then the current config of a carousel, then the object's own transform.
            if (evt.Object3d.TryGetComponent<IVE_Item>(out IVE_Item item))
            {
                evt.InitialPlace.CopyFrom(item.Item.place);
                // Scale is multiplied component-wise by the item's ratio: (2,2,2) × (1,0.5,1)
                // gives (2,1,2).
                evt.InitialPlace.scale = Vector3.Scale(evt.InitialPlace.scale, item.Item.Ratio);
            }
            else
            {
                if (IVE_MainChart.ChartData != null)
                {
                    BelneTec.Cluster cluster = IVE_MainChart.ChartData.Cluster.Find((BelneTec.Cluster x) => { return x.Go == evt.Object3d; });
                    if (cluster != null)
                    {
                        evt.InitialPlace.pos = cluster.Position;
                        evt.InitialPlace.rot = cluster.Rotation;
                        // A cluster's scale is a single number, so it is applied uniformly to all
                        // three axes.
                        evt.InitialPlace.scale = cluster.Scale * Vector3.one;
                        return;
                    }
                }

                if (Parent.IsCarousel(evt.Object3d, out Carousel carousel))
                {
                    evt.InitialPlace.CopyFrom(carousel.GetCurrentConfig().place);
                }
                else
                {
                    bool isItem = Parent.IsCarouselItem(evt.Object3d, out _, out _);
                    if (isItem)
                    {
                        evt.InitialPlace.SetFrom(evt.Object3d.transform, isItem);
                    }
                    else
                    {
                        evt.InitialPlace.SetFrom(evt.Object3d.transform, true);
                    }
                }
            }
        }
        /// <summary>
        /// Maps an event type to the track type it belongs to. Any type not listed falls back to
        /// Scene, so AddEvent files such events under a Scene track.
        /// </summary>
        public TrackType GetTypeFromEventType(EventType evtType)
        {
            switch (evtType)
            {
                case EventType.CameraMove:
                    return TrackType.Camera;
                case EventType.ObjectMove:
                case EventType.ObjectShow:
                case EventType.ObjectHide:
                case EventType.ObjectReset:
                case EventType.ObjectResetState:
                    return TrackType.Object;
                case EventType.CarouselSet:
                case EventType.CarouselScroll:
                case EventType.CarouselScrollTo:
                case EventType.CarouselDetach:
                case EventType.CarouselAttach:
                    return TrackType.Carousel;
                case EventType.SlideSet:
                case EventType.SlideUnset:
                case EventType.PlayPages:
                case EventType.NextPage:
                case EventType.PreviousPage:
                case EventType.GoToPage:
                    return TrackType.Slide;
                case EventType.Spline:
                    return TrackType.Spline;
                case EventType.Performer:
                    return TrackType.Performer;
                case EventType.AnimationPlay:
                case EventType.AnimationPlayBack:
                case EventType.AnimationStop:
                case EventType.AnimationReset:
                    return TrackType.Animation;
                case EventType.SceneSet:
                    return TrackType.Scene;
                case EventType.ViewSet:
                    return TrackType.View;
                case EventType.CustomFX:
                    return TrackType.CustomFX;
                case EventType.AudioPlay:
                    return TrackType.Audio;
                case EventType.MoviePlay:
                    return TrackType.Movie;
                case EventType.Overlay:
                    return TrackType.Overlay;
                case EventType.ChartSet:
                case EventType.ChartSwitch:
                case EventType.ChartIndex:
                case EventType.ChartAnimation:
                case EventType.ChartShowLabel:
                    return TrackType.Chart;
                default:
                    return TrackType.Scene;
            }
        }

        /// <summary>
        /// A track is identified by its type and item pair. A new event is appended unsorted, and
        /// OrderedEvents and Duration stay stale until Reset or SetLenght runs.
        /// </summary>
        public void AddEvent(Event evt)
        {
            TrackType trackType = GetTypeFromEventType(evt.Type);
            Track trackFound = Tracks.Find((Track x) => { return x.Type == trackType && x.Item == evt.TrackItem; });
            if (trackFound != null)
            {
                trackFound.Events.Add(evt);
                evt.Track = trackFound;
            }
            else
            {
                trackFound = new Track { Type = trackType, Item = evt.TrackItem };
                trackFound.Events.Add(evt);
                evt.Track = trackFound;
                Tracks.Add(trackFound);
            }
        }

        /// <summary>
        /// Returns null for an unknown track or an index outside 0..Count−1. The index follows the
        /// track's list, which is time-ordered only after Reset.
        /// </summary>
        public Event GetEvent(TrackType trackType, string item, int index)
        {
            Track trackFound = Tracks.Find((Track x) => { return x.Type == trackType && x.Item == item; });
            if (trackFound == null)
            {
                return null;
            }

            if (index < 0 | index >= trackFound.Events.Count)
            {
                return null;
            }
            return trackFound.Events[index];
        }

        /// <summary>
        /// Builds a &lt;timeline id="…"&gt; element with one &lt;track&gt; child per track, in the
        /// current track order.
        /// </summary>
        public XElement GetElement()
        {
            XElement tl = new XElement("timeline");
            tl.SetAttributeValue("id", id);
            for (int i = 0; i < Tracks.Count; i++)
            {
                tl.Add(GetTrackElement(Tracks[i]));
            }
            return tl;
        }
        public XElement GetTrackElement(Track track)
        {
            XElement tr = new XElement("track");
            tr.SetAttributeValue("type", track.Type.ToString());
            tr.SetAttributeValue("item", track.Item);
            // Only overlay tracks write a zIndex attribute.
            if (track.Type == TrackType.Overlay)
            {
                tr.SetAttributeValue("zIndex", track.TrackOverlay.ZIndex);
            }
            foreach (Event evt in track.Events)
            {
                tr.Add(evt.GetElement());
            }
            return tr;
        }

        /// <summary>
        /// Clears the existing element's children and attributes in place, so it keeps its position
        /// in the scene document, then writes the id and tracks. Clean relies on this before
        /// saving.
        /// </summary>
        public void SetElement(XElement e)
        {
            e.RemoveAll();
            e.Attributes().Remove();
            e.Add(new XAttribute("id", id));
            for (int i = 0; i < Tracks.Count; i++)
            {
                e.Add(GetTrackElement(Tracks[i]));
            }
        }
        /// <summary>
        /// Copies id, Parent and Duration, then rebuilds every track with new Event objects filled
        /// by Event.CopyFrom, pointing each event's Track at its new owner. SetLenght at the end
        /// recomputes OrderedEvents and overwrites the copied Duration.
        /// </summary>
        public void CopyFrom(Timeline other)
        {
            id = other.id;
            Parent = other.Parent;
            Duration = other.Duration;
            Tracks.Clear();
            foreach (Track track in other.Tracks)
            {
                Track newTrack = new Track
                {
                    Item = track.Item,
                    Type = track.Type,
                    TrackOverlay = track.TrackOverlay,
                    AudioClip = track.AudioClip
                };

                if (track.IVE_Movie)
                {
                    // Parent here is already other.Parent, so the movie object is looked up in the
                    // source timeline's scene by the track item.
                    newTrack.IVE_MovieGameObject = Parent.GetLoudnessGameobject(newTrack.Item);
                    if (newTrack.IVE_MovieGameObject)
                    {
                        // Settings are copied from the source movie only when the component has to
                        // be added. An existing IVE_Movie is reused unchanged.
                        if (!newTrack.IVE_MovieGameObject.TryGetComponent<IVE_Movie>(out newTrack.IVE_Movie))
                        {
                            newTrack.IVE_Movie = newTrack.IVE_MovieGameObject.AddComponent<IVE_Movie>();
                            newTrack.IVE_Movie.CopyFrom(track.IVE_Movie);
                        }
                    }

                }
                foreach (Event item in track.Events)
                {
                    Event evt = new Event();
                    evt.CopyFrom(item);
                    newTrack.Events.Add(evt);
                    evt.Track = newTrack;
                }
                Tracks.Add(newTrack);
            }
            SetLenght();
        }

        /// <summary>
        /// Equal when the ids match and the tracks are pairwise equal in the same order, so the
        /// same tracks in a different order compare unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Timeline other = obj as Timeline;
            if (other == null)
            {
                return false;
            }
            if (this.id != other.id)
            {
                return false;
            }
            if (this.Tracks.Count != other.Tracks.Count)
            {
                return false;
            }
            for (int i = 0; i < this.Tracks.Count; i++)
            {
                if (!this.Tracks[i].Equals(other.Tracks[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

    }



}
