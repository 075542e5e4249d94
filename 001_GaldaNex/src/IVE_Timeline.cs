/*
 * Drives scene timelines made of typed events, both for seeking to an arbitrary time and for live
 * playback. Seeking goes through Timeline(requestTime): ResetTimeline returns every event to its
 * pre-play state, then each event whose start has been reached is applied at its normalized
 * progress by TimelineSet, with NextTimelineEvent preparing carousel bookkeeping just before each
 * event. Live playback (Play → InternalPlay) advances CurrentTime in fixed-timestep increments and
 * calls PlayEvent for events whose start falls in the last step; most event types start a
 * coroutine stored in evt.Coroutine so later events and StopPlay can stop it. StopPlay clears the
 * timeline's playing flag, waits one fixed update, stops this component's coroutines, undoes each
 * event through StopEvent and optionally resets; the ClosingWindow and ToBeResetted fields carry
 * that request into StopEvent. CustomFXCoroutines keeps the running custom-effect coroutine per
 * target object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using UnityEngine;
using static Engine;
using UnityEngine.Video;
using UnityEngine.UI;
using System.Reflection;
using static ChartDataManager;
using System.Xml.Schema;

public class IVE_Timeline : MonoBehaviour
{
    /// <summary>
    /// Set by StopPlay from its closingWindow argument and read by StopEvent for
    /// ObjectShow/ObjectHide events: when true, objects are put back to their initial visibility
    /// only if OnCloseResetTimeline is enabled; when false they are put back unconditionally.
    /// </summary>
    bool ClosingWindow = false;
    /// <summary>
    /// Decided by StopPlay: closing the window while OnCloseResetTimeline is disabled forces this
    /// to false whatever resetTimeline was passed, so the scene keeps the state it had when
    /// playback stopped.
    /// </summary>
    bool ToBeResetted = false;

    /// <summary>
    /// Singleton access used by other components; assigned in Awake by the first instance that
    /// wakes.
    /// </summary>
    public static IVE_Timeline Instance { get; private set; }
    protected void Awake()
    {
        // A second instance destroys only its own component (Destroy(this)), not its GameObject,
        // so the first registered instance stays reachable through Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
        }
        else
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Binds each timeline in the list to its XML definition: the timeline is initialised against
    /// its parent scene, then its element is looked up first by the parent scene's id and then by
    /// the timeline's id inside that scene element, so timelines with the same id in different
    /// scenes do not collide.
    /// </summary>
    public void InitTimeline(List<GaldaNex.Timeline> list)
    {
        foreach (GaldaNex.Timeline timeline in list)
        {
            timeline.Init(timeline.Parent);
            XElement scene = IVE_Main.manager.GetSceneElement(timeline.Parent.id);
            XElement el = IVE_Main.manager.GetSceneTimelineElement(scene, timeline.id);
            timeline.SetElement(el);
        }
    }

    /// <summary>
    /// Returns every event of the timeline to its pre-play state, walking OrderedEvents once and
    /// switching on the event type, then resets apply-on state for all tracks, carousel-held object
    /// transforms and carousels. Timeline calls this before re-applying events for a seek, and
    /// StopPlay calls it when a reset was requested.
    /// </summary>
    public void ResetTimeline(GaldaNex.Timeline timeline, bool resetPlayingState = true)
    {
        // Ids of carousels already restored in this call, so a carousel referenced by several
        // CarouselSet events is set back only from the first of them in OrderedEvents order.
        List<string> CarouselToReset = new List<string>();
        // Chart label visibility is restored from the first chart event that has an object and a
        // chart manager; this flag turns off that restore after it has run once.
        bool onlyOnceToResetChartData = true;
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        // Stays 0 when there is no timeline window or it is hidden; otherwise it takes the
        // window's current time. The performer case below uses it to choose between applying the
        // performer settings and a plain ResetPerformer.
        float lastTime = 0f;
        TimelineController timelineController = UIManager.GetWindowController<TimelineController>();
        if (timelineController != null && !timelineController.IsWindowHide)
        {
            lastTime = timelineController.CurrentTime;
        }
        // The performer is reset once per call even when the timeline holds several performer
        // events; later performer events only have their CoroutineRunning flag cleared.
        bool performerReset = false;

        timeline.Reset();

        for (int i = 0; i < timeline.OrderedEvents.Count; i++)
        {
            GaldaNex.Event evt = timeline.OrderedEvents[i];
            // Timeline passes resetPlayingState false when PlayEvent re-seeks for an ObjectMove
            // started mid-event, so the playing states of events already running are kept.
            if (resetPlayingState)
            {
                evt.PlayingState = GaldaNex.EventPlayingState.WaitingForPlay;
            }

            IVE_AnyChart_Manager anyChart_Manager = evt.GetChartManager();
            switch (evt.Type)
            {
                case GaldaNex.EventType.PlayPages:
                    if (evt.Track.Type == GaldaNex.TrackType.Book)
                    {
                        IVE_BookPro book = evt.GetBook;
                        if (book != null)
                        {
                            book.ShadowLTR.gameObject.SetActive(false);
                        }
                    }
                    break;
                case GaldaNex.EventType.Performer:
                    if (!performerReset)
                    {
                        // With lastTime 0 the first performer event's settings are applied; its
                        // third argument is true only when that event starts at or before time 0.
                        // With a non-zero window time the performer is reset instead.
                        if (lastTime == 0)
                        {
                            Performer.Play.SetPerformer(evt.Performer, true, evt.StartTime <= 0);
                        }
                        else
                        {
                            Performer.Play.ResetPerformer();
                        }
                        
                        performerReset = true;
                    }
                    evt.CoroutineRunning = false;
                    break;
                case GaldaNex.EventType.Overlay:
                    evt.Overlay.Reset();
                    evt.Overlay.Hide();
                    break;
                case GaldaNex.EventType.MoviePlay:
                    // Only movie events starting at exactly 0 hide the track's movie renderer, and
                    // only when the movie is applied on an object.
                    if (evt.StartTime == 0)
                    {
                        IVE_Movie IVE_Movie = evt.Track.IVE_Movie;
                        if (IVE_Movie != null)
                        {
                            if (evt.Movie.applyOnObject)
                            {
                                IVE_Movie.EnableRenderer(false);
                            }
                        }
                    }
                    break;
                case GaldaNex.EventType.ImageApply:
                    evt.Image.RemoveFromObject();
                    break;
                case GaldaNex.EventType.SlideSet:
                    evt.SlideSetEvent.Image.RemoveFromObject();
                    break;

                case GaldaNex.EventType.CameraMove:
                    if (evt.View != null)
                    {
                        GaldaNex.Spline Spline = scene.Splines.Find(x => x.id == evt.View.id);
                        if (Spline != null)
                        {
                            // The main camera pose is saved before Spline.Reset and restored after
                            // it, so resetting the spline does not leave the camera moved; the
                            // spline object's pose then becomes the view's stored camera start
                            // pose.
                            Camera.main.transform.GetPositionAndRotation(out Vector3 pos, out Quaternion rot);
                            Spline.Reset();
                            evt.View.camera.pos = Spline.Obj.position;
                            evt.View.camera.rot = Spline.Obj.eulerAngles;
                            Camera.main.transform.SetPositionAndRotation(pos, rot);
                        }
                    }
                    break;
                case GaldaNex.EventType.ObjectMove:
                case GaldaNex.EventType.ObjectReset:
                    // Carousel items are skipped here; ObjectReset, called at the end of this
                    // method, puts their local transforms back separately.
                    if (evt.Object3d && !scene.IsCarouselItem(evt.Object3d, out _, out _))
                    {
                        evt.InitialPlace.SetTransform(evt.Object3d.transform);
                    }
                    break;
                case GaldaNex.EventType.ObjectShow:
                case GaldaNex.EventType.ObjectHide:
                    // Show/Hide events starting at 0 are left untouched; later ones restore their
                    // object to the visibility recorded in InitialState.
                    if (evt.Object3d && (evt.StartTime > 0))
                    {
                        ObjectActivate(evt, evt.InitialState);
                    }
                    break;
                case GaldaNex.EventType.ObjectResetState:
                    ObjectResetState(evt);
                    break;
                case GaldaNex.EventType.AnimationPlay:
                case GaldaNex.EventType.AnimationPlayBack:
                case GaldaNex.EventType.AnimationStop:
                case GaldaNex.EventType.AnimationReset:
                    if (evt.Animation)
                    {
                        evt.Animation.Reset();
                    }
                    break;
                case GaldaNex.EventType.CarouselSet:
                    if (evt.Carousel != null && !CarouselToReset.Contains(evt.Carousel.id))
                    {
                        CarouselToReset.Add(evt.Carousel.id);
                        if (evt.Carousel.WheelCarousel != null && evt.Carousel.WheelCarousel.Scroll)
                        {
                            // An empty Value or "None" (compared case-insensitively under the
                            // current culture) leaves the carousel scroll where it is.
                            if (evt.Value.Length > 0 && !string.Equals(evt.Value, "None", StringComparison.CurrentCultureIgnoreCase))
                            {
                                evt.Carousel.WheelCarousel.Scroll.SetObject(evt.Value);
                            }
                        }
                    }
                    break;
                case GaldaNex.EventType.CarouselScroll:
                case GaldaNex.EventType.CarouselScrollTo:
                    if (evt.Carousel != null)
                    {
                        // Scroll events reset their carousel with the parameterless Reset, while
                        // attach and detach below pass false.
                        evt.Carousel.Reset();
                    }
                    break;
                case GaldaNex.EventType.CarouselAttach:
                    if (evt.Carousel != null)
                    {
                        evt.Carousel.Reset(false);
                    }
                    break;
                case GaldaNex.EventType.CarouselDetach:
                    if (evt.Carousel != null)
                    {
                        evt.Carousel.Reset(false);
                    }
                    break;
                case GaldaNex.EventType.ChartAnimation:
                    evt.ResetInfoStandScore();
                    break;
                case GaldaNex.EventType.CustomFX:
                    evt.SetOriginalMaterial();
                    break;
            }

            // Label visibility for charts comes from the first qualifying chart event only; later
            // chart events in the list do not override it.
            if (evt.IsChart && evt.Object3d && anyChart_Manager && onlyOnceToResetChartData)
            {
                anyChart_Manager.IveLabel.Show = evt.InitialChartIveLabelState;
                anyChart_Manager.EnableIveLabels();
                onlyOnceToResetChartData = false;
            }
        }

        // These run after the per-event loop so that apply-on tracks, carousel-held objects and
        // carousels are restored from the whole timeline at once; both ResetApplyOn flags are
        // false here.
        ResetApplyOn(timeline, false, false);
        ObjectReset(timeline);
        CarouselReset(timeline);
    }

    /// <summary>
    /// Starts one label-reset coroutine for each event that has a chart manager; a manager shared
    /// by several events gets one coroutine per event.
    /// </summary>
    public void ResetIveLabels(GaldaNex.Timeline timeline)
    {
        for (int i = 0; i < timeline.OrderedEvents.Count; i++)
        {
            IVE_AnyChart_Manager anyChart_Manager = timeline.OrderedEvents[i].GetChartManager();
            if (anyChart_Manager)
            {
                StartCoroutine(anyChart_Manager.ResetIveLabelsCoroutine());
            }
        }
    }
    
    /// <summary>
    /// Seeks the timeline to requestTime: negative times return with nothing changed; otherwise the
    /// timeline is reset, then every event whose start has been reached is applied at its
    /// normalized progress. Example: an event from 2 to 6 seen at requestTime 3 is applied with
    /// eventTime 0.25; an event starting at 5 is skipped. Movie and performer tracks are then fixed
    /// up for gaps between their events.
    /// </summary>
    public void Timeline(GaldaNex.Timeline timeline, float requestTime, bool resetPlayingState = true)
    {
        if (requestTime < 0f)
        {
            return;
        }

        // Chart objects must stay enabled at zero scale while seeking; PrepareForPlaying and
        // StopPlay set this back to true.
        IVE_MainChart.ChartDataManager.disableOnScaleZero = false;
        
        ResetTimeline(timeline, resetPlayingState);

        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();

        // Index 0 is prepared before the loop and index i + 1 after each event, so carousel
        // attach/detach bookkeeping for an event is done before that event is applied.
        NextTimelineEvent(timeline, 0, requestTime);

        for (int i = 0; i < timeline.OrderedEvents.Count; i++)
        {
            GaldaNex.Event evt = timeline.OrderedEvents[i];

            // Approximately lets an event starting at requestTime within float error count as
            // started, e.g. start 2 with requestTime 1.9999999.
            if (requestTime > evt.StartTime || Mathf.Approximately(requestTime - evt.StartTime, 0))
            {
                // When requestTime lies inside the timeline's first chart switch, that chart is
                // faded in immediately before the switch is applied.
                if (i == timeline.firstChartSwitch && requestTime >= evt.StartTime && requestTime <= evt.EndTime)
                {
                    IVE_MainChart.ChartDataManager.FadeObjectsImmediate(timeline.firstChartName);
                }

                if (evt.Type == GaldaNex.EventType.ObjectMove)
                {
                    // For non-carousel objects the track's first event InitialPlace is written to
                    // the transform, then every other ObjectMove on the track that ended by this
                    // event's start is re-applied in Events order, so a relative move starts from
                    // where earlier moves left the object. Example: a relative +1 on x ending at 2
                    // puts the object at initial x + 1 before a move starting at 3 is applied.
                    if (evt.Object3d && !scene.IsCarouselItem(evt.Object3d, out _, out _))
                    {
                        evt.Track.Events[0].InitialPlace.SetTransform(evt.Object3d.transform);
                        List<GaldaNex.Event> eventList = evt.Track.Events.FindAll(x => x.EventIndex != evt.EventIndex && x.Type == GaldaNex.EventType.ObjectMove && x.EndTime <= evt.StartTime);
                        foreach (GaldaNex.Event item in eventList)
                        {
                            float[] values = (float[])Engine.setting.getValFromString("Vector", item.Value);
                            GaldaNex.Place target = ObjectTarget(item.Object3d, item.Field, new GaldaNex.Place(values));
                            ObjectSet(item.Object3d, target);
                        }
                    }
                }

                // Progress is normalized against the event length and can be below 0 or above 1;
                // TimelineSet decides per type how to treat values outside the event.
                float eventTime = GetNormalizedEventTime(evt.Duration, evt.StartTime, timeline.Duration, requestTime);
                TimelineSet(evt, eventTime, timeline.Duration, requestTime);
            }

            NextTimelineEvent(timeline, i + 1, requestTime);
        }

        // Tracks are handled after the events so that gaps between movie or performer events get a
        // definite state.
        foreach (GaldaNex.Track track in timeline.Tracks)
        {
            if (track.Type == GaldaNex.TrackType.Movie)
            {
                // When no movie event covers requestTime, the frame shown is the end of the last
                // earlier event (movieStartTime + Duration); before the first event it is that
                // event's movieStartTime. Example: an earlier event starting its clip at 5 with
                // duration 3 shows frame time 8.
                GaldaNex.Event evt = track.EventRange(requestTime);
                if (evt == null)
                {
                    evt = track.EventBefore(requestTime);
                    if (evt != null)
                    {
                        track.IVE_Movie.SetFrame(evt.Movie.movieStartTime + evt.Duration);
                    }
                    else if (track.Events.Count > 0)
                    {
                        track.IVE_Movie.SetFrame(track.Events[0].Movie.movieStartTime);
                    }
                }
            }
            else if (track.Type == GaldaNex.TrackType.Performer)
            {
                // Before the first performer event the performer is reset, unless an image track
                // named "Performer" already has its first event started at requestTime.
                if (track.EventRange(requestTime) == null && track.EventBefore(requestTime) == null)
                {
                    GaldaNex.Track trackPerformer = timeline.Tracks.Find(x => x.Type == GaldaNex.TrackType.Image && x.Item == "Performer");
                    if (trackPerformer == null || trackPerformer.Events.Count == 0 || trackPerformer.Events[0].StartTime > requestTime)
                    {
                        Performer.Play.ResetPerformer();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns (reqTime - startTime) / duration with reqTime capped at the timeline duration,
    /// without clamping to [0, 1]. Example: start 2, duration 4, request 5 gives 0.75; request 10
    /// on an 8 s timeline gives (8 - 2) / 4 = 1.5. Zero-length events return 1 at their start, -1
    /// before and 2 after, values that TimelineSet's &lt;0, &gt;=1 and &gt;1 tests read as before,
    /// at and after the event.
    /// </summary>
    private float GetNormalizedEventTime(float duration, float startTime, float timelineDuration, float requestTime)
    {
        float reqTime = requestTime;
        if (reqTime > timelineDuration)
        {
            reqTime = timelineDuration;
        }

        float time;
        if (duration == 0)
        {
            if (Mathf.Approximately(reqTime, startTime))
            {
                time = 1f;
            }
            else if (reqTime < startTime)
            {
                time = -1f;
            }
            else
            {
                time = 2f;
            }
        }
        else
        {
            time = (reqTime - startTime) / duration;
        }

        return time;
    }

    /// <summary>
    /// Prepares carousel state for the event at index once requestTime has reached its start; an
    /// index past the end or an event not yet started returns without changes.
    /// </summary>
    private void NextTimelineEvent(GaldaNex.Timeline timeline, int index, float requestTime)
    {
        if (index >= timeline.OrderedEvents.Count) return;
        GaldaNex.Event evt = timeline.OrderedEvents[index];
        if (requestTime < evt.StartTime) return;

        if (evt.Type == GaldaNex.EventType.CarouselDetach)
        {
            // Without a carousel item object there is no IVE_Animation to read, so detach
            // bookkeeping stops here.
            if (evt.carouselItem == null || !evt.carouselItem.go) return;
            IVE_Animation animation = evt.carouselItem.go.GetComponent<IVE_Animation>();
            // OnForeground computes where the detached item will end up; later ObjectMove events
            // on the same object then take that pose as their InitialPlace, so their moves start
            // from the detached position instead of the carousel slot.
            animation.OnForeground(evt.carouselItem, evt.Duration);
            for (int i = index + 1; i < timeline.OrderedEvents.Count; i++)
            {
                if (timeline.OrderedEvents[i].Object3d == evt.carouselItem.go && timeline.OrderedEvents[i].Type == GaldaNex.EventType.ObjectMove)
                {
                    timeline.OrderedEvents[i].InitialPlace.pos = animation.targetPos; 
                    timeline.OrderedEvents[i].InitialPlace.rot = animation.targetRot.eulerAngles; 
                    timeline.OrderedEvents[i].InitialPlace.scale = animation.targetScale;
                }
            }
        }
        else if (evt.Type == GaldaNex.EventType.CarouselAttach)
        {
            // Attach records the item's current world position, rotation and local scale as its
            // animation target, so the attach animation returns it from there; this is skipped for
            // the first event of the timeline.
            if (index > 0 && evt.carouselItem != null && evt.carouselItem.go)
            {
                IVE_Animation animation = evt.carouselItem.go.GetComponent<IVE_Animation>();
                animation.targetPos = evt.carouselItem.go.transform.position;
                animation.targetRot = evt.carouselItem.go.transform.rotation;
                animation.targetScale = evt.carouselItem.go.transform.localScale;
            }
        }
    }

    /// <summary>
    /// Applies one event at normalized progress eventTime without coroutines, used while seeking;
    /// each event type maps eventTime to a static state, and values below 0 or above 1 mean before
    /// or after the event.
    /// </summary>
    private void TimelineSet(GaldaNex.Event evt, float eventTime, float timelineDuration, float requestTime)
    {
        if (evt == null) return;

        // Recomputed from EndTime and StartTime because evt.Duration can have been shortened by
        // MovieParameters during play.
        float duration = evt.EndTime - evt.StartTime;
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        GaldaNex.View view = IVE_Main.manager.GetCurrentView();
        float[] state;
        IVE_AnyChart_Manager anyChart_Manager = evt.GetChartManager();
        BelneTec.ChartData chartData = IVE_MainChart.ChartDataManager.GetChartData();
        BelneTec.Cluster currentCluster = chartData == null ? null : chartData.GetCurrentCluster();

        switch (evt.Type)
        {
            case GaldaNex.EventType.Overlay:
                // Past the timeline end an overlay is shown at its final position and then hidden
                // or kept according to its show-on-end setting.
                if (requestTime > timelineDuration)
                {
                    OverlayController.Instance.Position(evt.Overlay, 1f, evt.Duration);
                    evt.Overlay.HideShowOnEnd();
                    break;
                }
                if (evt.Overlay.Loop && eventTime >= 0)
                {
                    // Looping overlays take their phase from the timeline duration, not from
                    // requestTime. Example: timeline 10, start 2, loop 3 gives (8 % 3) / 3 ≈
                    // 0.667.
                    float eventTimeLoop = (timelineDuration - evt.StartTime) % evt.Duration / evt.Duration;
                    OverlayController.Instance.Position(evt.Overlay, eventTimeLoop, evt.Duration);
                    break;
                }

                // An overlay event already in loop mode, as returned by OverlayInLoopMode, takes
                // precedence over this event's own position.
                GaldaNex.Event evtOverlay = evt.OverlayInLoopMode();
                if (evtOverlay != null)
                {
                    float eventTimeLoop = (timelineDuration - evtOverlay.StartTime) % evtOverlay.Duration / evtOverlay.Duration;
                    OverlayController.Instance.Position(evtOverlay.Overlay, eventTimeLoop, evt.Duration);
                    break;
                }

                if ((eventTime >= 0) && (eventTime <= 1))
                {
                    OverlayController.Instance.Position(evt.Overlay, eventTime, evt.Duration);
                }
                else if (eventTime < 0)
                {
                    evt.Overlay.Hide();
                }
                else if (eventTime > 1)
                {
                    OverlayController.Instance.Position(evt.Overlay, 1, evt.Duration);
                    evt.Overlay.HideShowOnEnd();
                }

                break;

            case GaldaNex.EventType.MoviePlay:
                IVE_Movie IVE_Movie = evt.Track.IVE_Movie;
                if (IVE_Movie != null)
                {
                    bool movieCanBeRemoved = true;
                    // Before the event the movie is removed; after it the removal follows
                    // RemoveApplyOnEventEnd and progress is held at 1; inside it the movie stays
                    // applied.
                    if (eventTime < 0)
                    {
                        movieCanBeRemoved = true;
                    }
                    else if (requestTime > timelineDuration || eventTime > 1)
                    {
                        movieCanBeRemoved = evt.Movie.RemoveApplyOnEventEnd;
                        eventTime = 1f;
                    }
                    else
                    {
                        movieCanBeRemoved = false;
                    }

                    if (movieCanBeRemoved)
                    {
                        evt.Movie.RemoveFromObject();
                    }
                    else
                    {
                        evt.Movie.Reset();
                        // Player time is the clip offset plus elapsed event time. Example:
                        // movieStartTime 5, duration 10, eventTime 0.3 gives 8 s.
                        IVE_Movie.MoviePlayer.time = evt.Movie.movieStartTime + eventTime * evt.Duration;
                    }
                }
                break;

            case GaldaNex.EventType.ImageApply:
                // Apply state only changes inside the event window; applied state is toggled to
                // match applyOnObject, and an image already in that state is left alone.
                if (eventTime >= 0 && eventTime <= 1)
                {
                    if (evt.Image.applyOnObject && !evt.Image.IsApplied)
                    {
                        evt.Image.ApplyOnObject();
                    }
                    else if (!evt.Image.applyOnObject && evt.Image.IsApplied)
                    {
                        evt.Image.RemoveFromObject();
                    }
                }
                break;

            case GaldaNex.EventType.SlideSet:
                // A slide set is applied once the event is reached in full, which for a
                // zero-length event is its start since GetNormalizedEventTime returns 1 there.
                if (eventTime >= 1 && evt.SlideSetEvent.Image.applyOnObject && !evt.SlideSetEvent.Image.IsApplied)
                {
                    evt.SlideSetEvent.Apply();
                }
                break;

            case GaldaNex.EventType.NextPage:
                // Page turns are ignored before the event and held fully turned after it by
                // clamping progress to 1.
                if (eventTime < 0) break;
                if (eventTime > 1) eventTime = 1;
                // Slide tracks drive the current layout frame forward; book tracks flip the page
                // right to left and then hide the book shadows if no page is mid-flip.
                if (evt.Track.Type == GaldaNex.TrackType.Slide)
                {
                    IVE_Sliding.Slide slide = evt.GetSlide;
                    if (slide == null) break;
                    slide.SetTime(slide.CurrentLayoutFrame, eventTime, true);
                }
                else if (evt.Track.Type == GaldaNex.TrackType.Book)
                {
                    AutoFlip flip = evt.GetFlipBook;
                    if (!flip)
                    {
                        break;
                    }

                    flip.FlipPagePoint(eventTime, BookUtility.FlipMode.RightToLeft);
                    BookDisableShadow(flip);
                }
                break;

            case GaldaNex.EventType.PreviousPage:
                if (eventTime < 0) break;
                if (eventTime > 1) eventTime = 1;
                // Same as NextPage with the direction reversed: the slide plays backward and the
                // book flips left to right.
                if (evt.Track.Type == GaldaNex.TrackType.Slide)
                {
                    IVE_Sliding.Slide slide = evt.GetSlide;
                    if (slide == null) break;
                    slide.SetTime(slide.CurrentLayoutFrame, eventTime, false);
                }
                else if (evt.Track.Type == GaldaNex.TrackType.Book)
                {
                    AutoFlip flip = evt.GetFlipBook;
                    if (!flip)
                    {
                        break;
                    }

                    flip.FlipPagePoint(eventTime, BookUtility.FlipMode.LeftToRight);
                    BookDisableShadow(flip);
                }
                break;

            case GaldaNex.EventType.GoToPage:
                // GoToPage takes effect at any time from its start onwards, with no in-between
                // state.
                if (eventTime < 0) break;

                evt.SlideEvent.GoTo(evt);
                break;

            case GaldaNex.EventType.PlayPages:
                // PlayPages delegates to the slide or book helpers, which themselves handle
                // progress outside [0, 1].
                if (evt.Track.Type == GaldaNex.TrackType.Slide)
                {
                    SlidePlayPoint(evt, eventTime);
                }
                else if (evt.Track.Type == GaldaNex.TrackType.Book)
                {
                    BookPlayPoint(evt, eventTime);
                }
                break;

            case GaldaNex.EventType.SlideUnset:
                if (eventTime < 0) break;
                // Unsetting removes the slide of the first SlideSet event on the same track; a
                // track without one leaves nothing to remove.
                GaldaNex.Event slide_set = evt.Track.FirstEvent(GaldaNex.EventType.SlideSet);
                if (slide_set == null)
                {
                    break;
                }

                slide_set.SlideSetEvent.Remove();
                break;

            case GaldaNex.EventType.Performer:
                // After the event, the event with the same EventIndex on the track decides whether
                // the performer is hidden or shown with its type.
                if (requestTime > timelineDuration || eventTime > 1)
                {
                    GaldaNex.Event last = evt.Track.Events.Find(x => x.EventIndex == evt.EventIndex);
                    if (last == null) break;

                    if (last.Performer.hideOnEnd)
                    {
                        Performer.Play.HidePerformer();
                    }
                    else
                    {
                        Performer.Play.ShowPerformer(last.Performer.type);
                    }                        
                }
                else if (eventTime >= 0)
                {
                    Performer.Play.SetPerformer(evt.Performer, true, true);
                    if (evt.Performer.TypeIsMovie)
                    {
                        // Movie performers seek to clip offset plus elapsed time, directly when
                        // the player is prepared, otherwise through a coroutine that waits for
                        // preparation.
                        double time = evt.Performer.movieStartTime + eventTime * evt.Duration;
                        if (Performer.Play.videoPlayer.isPrepared)
                        {
                            Performer.Play.videoPlayer.time = time;
                        }
                        else
                        {
                            StartCoroutine(Performer.Play.SetTime(time));
                        }

                        // inTime is elapsed and outTime remaining event time; fade-in wins when
                        // both apply. Example: duration 10, fade-in 2, eventTime 0.1 gives inTime
                        // 1 and alpha 0.5; eventTime 0.95 with fade-out 2 gives outTime 0.5 and
                        // alpha 0.25.
                        float inTime = eventTime * evt.Duration;
                        float outTime = evt.Duration - inTime;
                        if (evt.PerformerFadeIn > 0 && evt.PerformerFadeIn >= inTime)
                        {
                            Performer.Play.SetAlpha(inTime / evt.PerformerFadeIn);
                        }
                        else if (evt.PerformerFadeOut > 0 && evt.PerformerFadeOut >= outTime)
                        {
                            Performer.Play.SetAlpha(outTime / evt.PerformerFadeOut);
                        }
                        else
                        {
                            Performer.Play.SetAlpha(1);
                        }
                    }
                }
                break;

            case GaldaNex.EventType.SceneSet:
                IVE_Main.manager.SetScene(evt.TrackItem);
                break;

            case GaldaNex.EventType.ViewSet:
                IVE_Main.manager.SetView(evt.TrackItem);
                break;

            case GaldaNex.EventType.CameraMove:
                // Interpolates from the main camera's current pose and field of view toward the
                // view's stored camera by eventTime, fading or moving the performer between the
                // current and target view; at eventTime 1 or more with Value true the target view
                // becomes the current view.
                if (evt.Object3d
                    && evt.View != null)
                {
                    PerformerSetAlpha(view.GetPerformer(), evt.View.GetPerformer(), eventTime);
                    evt.Object3d.transform.SetPositionAndRotation(
                        Vector3.Lerp(Camera.main.transform.position, evt.View.camera.pos, eventTime),
                        Quaternion.Slerp(Camera.main.transform.rotation, Quaternion.Euler(evt.View.camera.rot), eventTime));
                    Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, evt.View.camera.fov, eventTime);
                    if (eventTime >= 1 && SettingManager.ConvertToBool(evt.Value))
                    {
                        IVE_Main.manager.SetView(evt.View.id);
                    }
                }
                break;

            case GaldaNex.EventType.ObjectMove:
                if (evt.Object3d)
                {
                    // A carousel item still attached to its carousel is not moved;
                    // EventuallyForceDetach first finishes any travel in progress and reports
                    // whether the item is now detached.
                    EventuallyForceDetach(scene, evt.Object3d, out bool isCarouselItem, out bool detached);
                    if (isCarouselItem && !detached)
                    {
                        break;
                    }

                    float[] values = (float[])Engine.setting.getValFromString("Vector", evt.Value);
                    // Origin is the object's current local pose and target is either an offset
                    // from it or an absolute pose depending on Field; progress at or below 0 and
                    // at or above 1 snaps to origin or target.
                    GaldaNex.Place origin = ObjectOrigin(evt.Object3d);
                    GaldaNex.Place target = ObjectTarget(evt.Object3d, evt.Field, new GaldaNex.Place(values));
                    if (eventTime <= 0)
                    {
                        ObjectSet(evt.Object3d, origin);
                    }
                    else if (eventTime >= 1)
                    {
                        ObjectSet(evt.Object3d, target);
                    }
                    else
                    {
                        ObjectMove(evt.Object3d, origin, target, eventTime);
                    }
                }
                break;

            case GaldaNex.EventType.ObjectShow:
                if (evt.Object3d)
                {
                    ObjectActivate(evt, true);
                }
                break;

            case GaldaNex.EventType.ObjectHide:
                if (evt.Object3d)
                {
                    ObjectActivate(evt, false);
                }
                break;

            case GaldaNex.EventType.ObjectResetState:
                ObjectResetState(evt);
                break;

            case GaldaNex.EventType.ObjectReset:
                if (evt.Object3d)
                {
                    evt.InitialPlace.SetTransform(evt.Object3d.transform);
                }
                break;

            case GaldaNex.EventType.CustomFX:
                if (evt.Object3d)
                {
                    // Custom effects need a matching component on the object or a child; without
                    // one the event does nothing while seeking.
                    UnityEngine.Object component = GetFxComponent(evt);
                    if (!component)
                    {
                        break;
                    }
                    CustomFxSet(evt, component, eventTime);
                }
                break;

            case GaldaNex.EventType.Spline:
                if (evt.Spline == null) break;
                evt.Spline.Position(eventTime);
                break;

            case GaldaNex.EventType.AnimationPlay:
                if (!evt.Animation) break;
                // Forward playback maps progress to animation time over EndTime - StartTime; at
                // the end it is held at the last time and stopped only for events with a positive
                // Duration.
                if (eventTime >= 1)
                {
                    evt.Animation.SetTime(duration);
                    if (evt.Duration > 0) evt.Animation.Stop();
                }
                else
                {
                    evt.Animation.SetTime(eventTime * duration);
                }
                break;
                
            case GaldaNex.EventType.AnimationPlayBack:
                if (!evt.Animation) break;
                if (eventTime >= 1)
                {
                    evt.Animation.SetTime(0);
                    if (evt.Duration > 0) evt.Animation.Stop();
                }
                else
                {
                    // Backward playback mirrors that mapping. Example: duration 4 and eventTime
                    // 0.25 set time 3.
                    evt.Animation.SetTime(duration - eventTime * duration);
                }
                break;

            case GaldaNex.EventType.AnimationReset:
                if (!evt.Animation) break;
                evt.Animation.Reset();
                break;

            case GaldaNex.EventType.AnimationStop:
                if (!evt.Animation) break;
                evt.Animation.Stop();
                break;

            case GaldaNex.EventType.CarouselSet:
                if (evt.Carousel == null) break;
                // A non-empty Value other than "None" selects that carousel object; otherwise the
                // carousel is turned off in the scene.
                if (evt.Value.Length > 0 && evt.Value.ToLower() != "None".ToLower())
                {
                    evt.Carousel.WheelCarousel.Scroll.SetObject(evt.Value);
                }
                else
                {
                    scene.SetCarousel(evt.Carousel.id, false);
                }
                break;

            case GaldaNex.EventType.CarouselScroll:
                if (evt.Carousel == null) break;

                float offset;
                // Scroll offset is the fraction of the step count already scrolled, negative for
                // "left". Example: 3 steps at eventTime 0.5 gives 1.5, or -1.5 when Field is
                // "left"; zero-length events jump to the full count.
                if (evt.Duration == 0 || eventTime >= 1)
                {
                    offset = 1;
                }
                else
                {
                    offset = Mathf.Clamp01(eventTime);
                }

                int step = evt.CarouselStepByValue();
                offset = offset * step;
                if (evt.Field.ToLower() == "left")
                    evt.Carousel.WheelCarousel.Scroll.SetOffset(-offset);
                else
                    evt.Carousel.WheelCarousel.Scroll.SetOffset(offset);
                break;

            case GaldaNex.EventType.CarouselScrollTo:
                if (evt.Carousel == null) break;
                // At the end, or for zero length, the carousel jumps to the item named in Value;
                // in between, the offset is progress times the step count StepFromItem returns,
                // signed by its direction.
                if (evt.Duration == 0 || eventTime >= 1)
                {
                    evt.Carousel.WheelCarousel.Scroll.SetObject(evt.Value);
                }
                else if (eventTime > 0)
                {
                    evt.Carousel.WheelCarousel.Scroll.StepFromItem(evt.Value, out int index, out bool rotateLeft);
                    eventTime *= index;
                    if (rotateLeft)
                    {
                        evt.Carousel.WheelCarousel.Scroll.SetOffset(-eventTime);
                    }
                    else
                    {
                        evt.Carousel.WheelCarousel.Scroll.SetOffset(eventTime);
                    }
                }

                break;

            case GaldaNex.EventType.CarouselDetach:
                if (evt.Carousel == null) break;

                // The carousel is turned off in the scene first, then its current item and
                // animation are stored on the event, where StopEvent and NextTimelineEvent later
                // read them.
                scene.SetCarousel(evt.Carousel.id, false);

                evt.Carousel.GetCurrentItem(out evt.carouselItem, out evt.carouselAnimation);
                // At or before the start the item is attached; after it, the item is detached and
                // its animation progress follows eventTime, capped at 1.
                if (eventTime <= 0)
                {
                    evt.Carousel.WheelCarousel.Scroll.Attach(true);
                }
                else
                {
                    evt.Carousel.WheelCarousel.Scroll.Detach();
                    if (eventTime >= 1)
                    {
                        evt.carouselAnimation.Set(1);
                    }
                    else
                    {
                        evt.carouselAnimation.Set(eventTime);
                    }
                }

                break;

            case GaldaNex.EventType.CarouselAttach:
                if (evt.Carousel == null) break;
                scene.SetCarousel(evt.Carousel.id, false);
                evt.Carousel.GetCurrentItem(out evt.carouselItem, out evt.carouselAnimation);
                // Attach runs the detach animation in reverse: at eventTime 0.25 the animation is
                // set to 0.75; at the end the item is attached again.
                if (eventTime < 1)
                {
                    evt.Carousel.WheelCarousel.Scroll.Detach();
                    if (evt.carouselAnimation != null)
                    {
                        evt.carouselAnimation.Set(1-eventTime);
                    }
                }
                else if (eventTime >= 1)
                {
                    evt.Carousel.WheelCarousel.Scroll.Attach(true);
                }
                break;

            case GaldaNex.EventType.ChartShowLabel:
                if (!anyChart_Manager) break;
                // Label visibility comes from Value converted to a bool, then labels are enabled
                // and reset so the change shows at once.
                anyChart_Manager.IveLabel.Show = SettingManager.ConvertToBool(evt.Value);
                anyChart_Manager.EnableIveLabels();
                anyChart_Manager.ResetIveLabels();
                break;

            case GaldaNex.EventType.ChartIndex:
                if (!anyChart_Manager) break;
                // Value is parsed as a date index; with a bar manager, Field "index" uses that
                // index for the vertical axis and "overtime" passes -1. A Value that does not
                // parse changes nothing.
                if (int.TryParse(evt.Value, out int date))
                {
                    anyChart_Manager.SetDateIndex(date);

                    if (evt.BarManager)
                    {
                        if (evt.Field.ToLower() == "index")
                        {
                            evt.BarManager.UpdateVerticalAxis(date);
                            break;
                        }
                        if (evt.Field.ToLower() == "overtime")
                        {
                            evt.BarManager.UpdateVerticalAxis(-1);
                            break;
                        }
                    }
                }
                break;

            case GaldaNex.EventType.ChartSet:
                if (evt.Object3d)
                {
                    // The chart object is faded in immediately, then the chart manager moves to
                    // its last date and the bar axis follows it.
                    IVE_MainChart.ChartDataManager.FadeObjectsImmediate(evt.Object3d.name);
                }

                if (anyChart_Manager)
                {
                    anyChart_Manager.SetLastDate();
                    if (evt.BarManager) 
                    {
                        evt.BarManager.UpdateVerticalAxis(anyChart_Manager.CurrentDateIndex);
                    }
                }
                break;

            case GaldaNex.EventType.ChartSwitch:
                // ChartSwitch needs a chart name and valid fade settings from GetClusterFromEvent;
                // inside the event the fade is driven by elapsed seconds, after it the chart is
                // shown at once only when the previous chart switch on the track has a positive
                // first Field value.
                if (!GetClusterFromEvent(evt, out string chartName, out ChartDataManager.Fading fadeIn, out Fading fadeOut, out float[] slideSpace)) break;
                if (eventTime >= 0 && eventTime <= 1)
                {
                    IVE_MainChart.ChartDataManager.FadeObjectsByPoint(chartName, eventTime * duration, fadeIn, fadeOut, slideSpace);
                }
                else if (eventTime > 1)
                {
                    GaldaNex.Event eventBefore = evt.Track.EventBefore(requestTime, GaldaNex.EventType.ChartSwitch);
                    if (eventBefore != null)
                    {
                        float[] space = (float[])Engine.setting.getValFromString("Vector", eventBefore.Field);
                        if (space[0] > 0)
                        {
                            IVE_MainChart.ChartDataManager.FadeObjectsImmediate(chartName);
                        }
                    }
                }
                break;

            case GaldaNex.EventType.ChartAnimation:
                if (anyChart_Manager)
                {
                    // Component is parsed into both bar and pie animation modes; only the one
                    // matching the manager present is used, and a failed parse leaves the enum
                    // default.
                    IVE_Bar_Manager.AnimationMode barAnimation;
                    Enum.TryParse(evt.Component, out barAnimation);
                    IVE_Pie_Manager.AnimationMode pieAnimation;
                    Enum.TryParse(evt.Component, out pieAnimation);
                    // Outside the open interval (0, 1) the chart jumps to its start or end state
                    // and labels are shown at full scale for the current date.
                    if (eventTime <= 0 || eventTime >= 1)
                    {
                        int time = eventTime >= 1 ? 1 : 0;
                        if (evt.BarManager)
                        {
                            evt.BarManager.Play(time, barAnimation);
                            evt.BarManager.EndAnimation(eventTime >= 1);
                        }
                        else if (evt.PieManager)
                        {
                            evt.PieManager.Play(time, pieAnimation);
                            evt.PieManager.EndAnimation();
                        }
                        else if (evt.GraphManager)
                        {
                            evt.GraphManager.Play(time);
                            evt.GraphManager.EndAnimation();
                        }

                        anyChart_Manager.ResetIveLabels();
                        anyChart_Manager.StoreIveLabel(anyChart_Manager.CurrentDateIndex);
                        anyChart_Manager.ScaleIveLabel(1);
                    }
                    else
                    {
                        // Field gives two label phase lengths: state[1] is the opening phase and
                        // outDuration the time at which the closing phase of length state[0]
                        // begins. Example: duration 10, state {2, 1}: at 0.5 s label scale 1 - 0.5
                        // = 0.5; at 5 s the chart plays at (5 - 1) / (8 - 1) ≈ 0.57; at 9 s label
                        // scale (9 - 8) / 2 = 0.5.
                        state = (float[])Engine.setting.getValFromString("Vector", evt.Field);
                        float inDuration = state[1];
                        float outDuration = duration - state[0];
                        float normalizedTime = eventTime * duration;

                        if (normalizedTime <= inDuration && state[1] > 0)
                        {
                            if (evt.BarManager)
                            {
                                evt.BarManager.Play(0, barAnimation);
                            }
                            else if (evt.PieManager)
                            {
                                evt.PieManager.Play(1, pieAnimation);
                            }
                            else if (evt.GraphManager)
                            {
                                evt.GraphManager.Play(1);
                            }

                            anyChart_Manager.ResetIveLabels();
                            anyChart_Manager.StoreIveLabel(anyChart_Manager.CurrentDateIndex);
                            anyChart_Manager.ScaleIveLabel(1f - normalizedTime / inDuration);
                        }
                        else if (normalizedTime > inDuration && normalizedTime < outDuration)
                        {
                            if (state[1] > 0)
                            {
                                anyChart_Manager.ResetIveLabels();
                                anyChart_Manager.StoreIveLabel(anyChart_Manager.CurrentDateIndex);
                                anyChart_Manager.ScaleIveLabel(0);
                            }

                            if (evt.BarManager)
                            {
                                evt.BarManager.Play((normalizedTime - inDuration) / (outDuration - inDuration), barAnimation);
                            }
                            else if (evt.PieManager)
                            {
                                evt.PieManager.Play((normalizedTime - inDuration) / (outDuration - inDuration), pieAnimation);
                            }
                            else if (evt.GraphManager)
                            {
                                evt.GraphManager.Play((normalizedTime - inDuration) / (outDuration - inDuration));
                            }
                        }
                        else if (normalizedTime >= outDuration && state[0] > 0)
                        {
                            if (evt.BarManager)
                            {
                                evt.BarManager.Play(1, barAnimation);
                            }
                            else if (evt.PieManager)
                            {
                                evt.PieManager.Play(1, pieAnimation);
                            }
                            else if (evt.GraphManager)
                            {
                                evt.GraphManager.Play(1);
                            }

                            anyChart_Manager.ResetIveLabels();
                            anyChart_Manager.StoreIveLabel(anyChart_Manager.CurrentDateIndex);
                            anyChart_Manager.ScaleIveLabel((normalizedTime - outDuration) / state[0]);
                        }
                    }
                }
                else
                {
                    // Without a chart manager the event's cluster is played through the main chart
                    // data manager; after the event it is held at the end only when it is the
                    // current cluster.
                    evt.SetInfoStandScore();
                    if (eventTime >= 0 && eventTime <= 1)
                    {
                        IVE_MainChart.ChartDataManager.InstantPlay(evt.GetCluster(), eventTime);
                    }
                    else if (currentCluster != null && evt.Object3d == currentCluster.Go && eventTime > 1)
                    {
                        IVE_MainChart.ChartDataManager.InstantPlay(evt.GetCluster(), 1);
                    }
                }
                break;
            case GaldaNex.EventType.AudioPlay:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets a book to the page state at progress eventTime. Zero-length events jump to the final
    /// page for their direction and progress exactly 0 to the first; otherwise GetBookStartTime
    /// gives the pages already turned and the progress of the page in flight, and the paper index
    /// counts from the end for right-to-left direction.
    /// </summary>
    private void BookPlayPoint(GaldaNex.Event evt, float eventTime)
    {
        if (eventTime < 0) return;

        AutoFlip flip = evt.GetFlipBook;
        if (flip == null) return;

        if (evt.Duration == 0)
        {
            if (evt.SlideEvent.PlayDirection == IVE_Sliding.Direction.FromFirstToLast)
            {
                flip.ControledBook.CurrentPaper = flip.ControledBook.papers.Count;
            }
            else
            {
                flip.ControledBook.CurrentPaper = 0;
            }
            return;
        }
        else if (eventTime == 0)
        {
            if (evt.SlideEvent.PlayDirection == IVE_Sliding.Direction.FromFirstToLast)
            {
                flip.ControledBook.CurrentPaper = 0;
            }
            else
            {
                flip.ControledBook.CurrentPaper = flip.ControledBook.papers.Count;
            }
            return;
        }

        DataFromFrameAndTime data = GetBookStartTime(evt, eventTime);
        SetBookPage(data, evt.SlideEvent.PlayDirection);
        // For reverse play the paper index is counted from the end. Example: 10 papers and
        // startFrame 3 give CurrentPaper 7.
        flip.ControledBook.CurrentPaper = evt.SlideEvent.PlayDirection == IVE_Sliding.Direction.FromFirstToLast ? data.startFrame : flip.ControledBook.papers.Count - data.startFrame;
        if (data.flipping)
        {
            if (evt.SlideEvent.PlayDirection == IVE_Sliding.Direction.FromFirstToLast)
            {
                flip.FlipPagePoint(data.startTime, BookUtility.FlipMode.RightToLeft);
            }
            else
            {
                flip.FlipPagePoint(data.startTime, BookUtility.FlipMode.LeftToRight);
            }
        }

        BookDisableShadow(flip);
    }

    /// <summary>
    /// Shadows are hidden only when no page sits under the clipping plane, i.e. when no page is
    /// currently in the middle of a flip.
    /// </summary>
    private void BookDisableShadow(AutoFlip book)
    {
        if (book.ControledBook.ClippingPlane.transform.childCount == 0)
        {
            book.ControledBook.Shadow.gameObject.SetActive(false);
            book.ControledBook.ShadowLTR.gameObject.SetActive(false);
        }
    }

    private void SetBookPage(DataFromFrameAndTime data, IVE_Sliding.Direction direction)
    {
        if (data.startTime >= 1)
        {
            if (direction == IVE_Sliding.Direction.FromFirstToLast)
            {
                data.startFrame = data.startFrame + 1;
            }
            else
            {
                data.startFrame = data.startFrame - 1;
            }
        }
    }

    /// <summary>
    /// Playback position within a multi-page play: startFrame counts pages from the play's start,
    /// startTime is the progress of the current flip in [0, 1], waitingTime is the pause still due
    /// before the next flip and flipping tells whether the position falls inside a flip.
    /// </summary>
    public struct DataFromFrameAndTime
    {
        public int startFrame;
        public float startTime;
        public float waitingTime;
        public bool flipping;

        public float timeBetweenPages;
        public float flipPageDuration;

        public void Print()
        {
            Debug.Log(string.Format("startPage={0} - startTime={1} - flipPageDuration={2} - timeBetweenPages={3}", startFrame, startTime, flipPageDuration, timeBetweenPages));
        }
    }

    /// <summary>
    /// Returns a zero value when the event has no book; with a book, flipping is true and zero
    /// length or progress at or below 0 give page 0 at progress 0. Otherwise progress is capped at
    /// 1, the book derives its per-page flip time from the event length and pause, and the position
    /// is found by GetStartFrameAndTime.
    /// </summary>
    private DataFromFrameAndTime GetBookStartTime(GaldaNex.Event e, float eventTime)
    {
        DataFromFrameAndTime data = new DataFromFrameAndTime();

        AutoFlip flip = e.GetFlipBook;
        if (flip == null)
        {
            return data;
        }

        data.flipping = true;
        if (e.Duration <= 0 || eventTime <= 0)
        {
            return data;
        }
        
        if (eventTime > 1)
        {
            eventTime = 1;
        }

        flip.SetBookFlipTime(e.Duration, e.SlideEvent.TimeBetweenPages);

        return GetStartFrameAndTime(e, eventTime, flip.PageFlipTime, flip.TimeBetweenPages);
    }

    /// <summary>
    /// Sets a slide to progress eventTime and returns the position used. The event length is split
    /// into flips and pauses between frames. Example: 5 frames give 4 flips and 3 pauses; duration
    /// 10 with a 1 s pause gives flips of (10 - 3) / 4 = 1.75 s. A pause longer than duration / 3
    /// is capped there, which leaves zero-length flips.
    /// </summary>
    public DataFromFrameAndTime SlidePlayPoint(GaldaNex.Event e, float eventTime)
    {
        DataFromFrameAndTime data = new DataFromFrameAndTime();

        IVE_Sliding.Slide slide = e.GetSlide;
        if (slide == null)
        {
            return data;
        }

        int numPage = slide.NumFrames;
        int lastPage = numPage - 1;

        data.timeBetweenPages = e.SlideEvent.TimeBetweenPages;

        int numDivision = lastPage - 1;
        if (data.timeBetweenPages > e.Duration / numDivision) data.timeBetweenPages = e.Duration / numDivision;

        data.flipPageDuration = (e.Duration - (data.timeBetweenPages * numDivision)) / (lastPage);
        if (data.flipPageDuration < 0) data.flipPageDuration = 0;

        // The starting frame depends on direction: the last frame for reverse play, frame 0
        // otherwise.
        if (e.SlideEvent.PlayDirection == IVE_Sliding.Direction.FromLastToFirst)
        {
            data.startFrame = slide.NumFrames - 1;
        }
        else
        {
            data.startFrame = 0;
        }

        if (eventTime >= 1)
        {
            data.startTime = 1;
        }

        // Outside the event the slide jumps straight to a frame: after the end to frame 0 for
        // reverse play or the last frame otherwise, before the start or for zero length to the
        // starting frame.
        if (e.Duration <= 0 || eventTime <= 0 || eventTime >= 1)
        {
            if (eventTime >= 1)
            {
                if (e.SlideEvent.PlayDirection == IVE_Sliding.Direction.FromLastToFirst)
                {
                    data.startFrame = 0;
                }
                else
                {
                    data.startFrame = slide.NumFrames - 1;
                }
            }

            slide.GoTo(data.startFrame);

            return data;
        }

        DataFromFrameAndTime d = GetStartFrameAndTime(e, eventTime, data.flipPageDuration, data.timeBetweenPages);
        data.startTime = d.startTime;
        data.startFrame = d.startFrame;
        data.waitingTime = d.waitingTime;
        data.flipping = d.flipping;

        // GetStartFrameAndTime counts frames from the play's start, so reverse play converts that
        // to an index from the end. Example: 5 frames and 1 frame done give frame 3.
        if (e.SlideEvent.PlayDirection == IVE_Sliding.Direction.FromLastToFirst)
        {
            data.startFrame = slide.NumFrames - 1 - d.startFrame;
        }

        slide.SetTime(data.startFrame, data.startTime, e.SlideEvent.PlayDirection == IVE_Sliding.Direction.FromFirstToLast);

        return data;
    }

    /// <summary>
    /// Walks alternating flip and pause intervals until their sum reaches the elapsed time
    /// finalTime, counting one frame per completed pause; an even last step means the position is
    /// inside a flip. Example: flip 1.75, pause 1, duration 10, eventTime 0.4 give finalTime 4:
    /// after 1.75, 2.75 and 4.5 the loop stops at step 2 in a flip with progress (4 - 2.75) / 1.75
    /// ≈ 0.71. finalTime 2.5 stops in the first pause with waitingTime 0.25.
    /// </summary>
    private DataFromFrameAndTime GetStartFrameAndTime(GaldaNex.Event evt, float eventTime, float frameFlipTime, float timeBetweenFrames)
    {
        DataFromFrameAndTime data = new DataFromFrameAndTime();
        float timeFromZero = 0;
        float finalTime = evt.Duration * eventTime;
        int i = -1;
        data.startFrame = 0;
        while (timeFromZero < finalTime)
        {
            i++;
            if (i % 2 == 0)
            {
                timeFromZero += frameFlipTime;
            }
            else
            {
                timeFromZero += timeBetweenFrames;
                data.startFrame++;
            }
        }
        // Start time of the current frame's flip: completed frames times one flip plus one pause.
        float frameTime = data.startFrame * (frameFlipTime + timeBetweenFrames);
        // With finalTime 0 the loop never runs and i stays -1; in C# -1 % 2 is -1, so the
        // non-flipping branch applies with frame 0 and no wait.
        if (i % 2 == 0)
        {
            data.flipping = true;
            data.startTime = (finalTime - frameTime) / frameFlipTime;
            if (data.startTime == 1)
            {
                data.waitingTime = timeBetweenFrames;
            }
        }
        else
        {
            data.flipping = false;
            data.startTime = 0;
            data.waitingTime = frameTime - finalTime;
        }
        return data;
    }

    /// <summary>
    /// Advanced in Time.fixedDeltaTime steps by WaitForNextStep and WaitForLastStep, starting from
    /// the time passed to StartPlay; it does not follow wall-clock time.
    /// </summary>
    public float CurrentTime { get; protected set; }
    /// <summary>
    /// True from StartPlay until InternalPlay finishes or StopPlay completes.
    /// </summary>
    public bool Playing { get; protected set; }
    /// <summary>
    /// Starts one event during live playback. normalizedTime is above 0 when playback begins
    /// partway through the event (from StartPlay), so the started coroutines begin at that
    /// fraction. The event is marked Playing, which makes InternalPlay skip it, and its Duration is
    /// recomputed from its times.
    /// </summary>
    public void PlayEvent(GaldaNex.Timeline timeline, GaldaNex.Event evt, float normalizedTime = 0.0f)
    {
        evt.PlayingState = GaldaNex.EventPlayingState.Playing;

        evt.Duration = evt.EndTime - evt.StartTime;
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        GaldaNex.View view = IVE_Main.manager.GetCurrentView();
        IVE_AnyChart_Manager anyChart_Manager = evt.GetChartManager();
        IVE_Sliding.Slide slide = evt.GetSlide;
        AutoFlip flip = evt.GetFlipBook;
        switch (evt.Type)
        {
            case GaldaNex.EventType.ImageApply:
                // The coroutine is stored on the event so StopEvent can stop it.
                evt.Coroutine = ImageApply(evt, normalizedTime);
                StartCoroutine(evt.Coroutine);
                break;

            case GaldaNex.EventType.SlideSet:
                evt.SlideSetEvent.Apply();
                // Slide sets finish at once, so the event is marked Played immediately.
                evt.PlayingState = GaldaNex.EventPlayingState.Played;
                break;

            case GaldaNex.EventType.NextPage:
                if (evt.Track.Type == GaldaNex.TrackType.Slide)
                {
                    if (slide != null)
                    {
                        StartCoroutine(slide.PlayNext(evt.Duration, normalizedTime));
                    }
                }
                else if (evt.Track.Type == GaldaNex.TrackType.Book)
                {
                    if (flip != null)
                    {
                        // Book page turns take the whole event length as the flip time.
                        flip.PageFlipTime = evt.Duration;
                        flip.FlipRightPage(normalizedTime);
                    }
                }
                break;

            case GaldaNex.EventType.PreviousPage:
                if (evt.Track.Type == GaldaNex.TrackType.Slide)
                {
                    if (slide != null)
                    {
                        StartCoroutine(slide.PlayPrevious(evt.Duration, normalizedTime));
                    }
                }
                else if (evt.Track.Type == GaldaNex.TrackType.Book)
                {
                    if (flip != null)
                    {
                        flip.PageFlipTime = evt.Duration;
                        flip.FlipLeftPage(normalizedTime);
                    }
                }
                break;

            case GaldaNex.EventType.GoToPage:
                evt.SlideEvent.GoTo(evt);
                break;

            case GaldaNex.EventType.PlayPages:
                if (evt.Track.Type == GaldaNex.TrackType.Slide)
                {
                    if (slide != null)
                    {
                        StartCoroutine(slide.Play(evt, normalizedTime));
                    }
                }
                else if (evt.Track.Type == GaldaNex.TrackType.Book)
                {
                    if (flip != null)
                    {
                        // GetBookStartTime supplies the progress and remaining pause for a
                        // mid-event start; the flip direction follows the play direction.
                        DataFromFrameAndTime data = GetBookStartTime(evt, normalizedTime);
                        if (evt.SlideEvent.PlayDirection == IVE_Sliding.Direction.FromFirstToLast)
                        {
                            flip.StartFlipping(BookUtility.FlipMode.RightToLeft, evt.Duration, data.startTime, evt.SlideEvent.TimeBetweenPages, data.waitingTime);
                        }
                        else
                        {
                            flip.StartFlipping(BookUtility.FlipMode.LeftToRight, evt.Duration, data.startTime, evt.SlideEvent.TimeBetweenPages, data.waitingTime);
                        }
                    }
                }
                break;

            case GaldaNex.EventType.SlideUnset:
                GaldaNex.Event set = evt.Track.FirstEvent(GaldaNex.EventType.SlideSet);
                if (set != null)
                {
                    set.SlideSetEvent.Remove();
                }
                break;

            case GaldaNex.EventType.Overlay:
                // A new overlay coroutine starts only when no overlay of this event is already
                // looping.
                if (evt.OverlayInLoopMode() == null) 
                {
                    evt.Coroutine = OverlayController.Instance.Play(evt, normalizedTime);
                    StartCoroutine(evt.Coroutine);
                }
                break;

            case GaldaNex.EventType.Performer:
                // Performer movies need a positive length to play; a coroutine already stored on
                // this event is stopped first so two playbacks never drive the performer player
                // together.
                if (evt.Performer.TypeIsMovie)
                {
                    if (evt.Duration > 0)
                    {
                        if (evt.Coroutine != null)
                        {
                            StopCoroutine(evt.Coroutine);
                        }

                        evt.Coroutine = SetPerformerMovie(timeline, evt, normalizedTime);
                        StartCoroutine(evt.Coroutine);
                    }
                }
                else
                {
                    if (evt.Coroutine != null)
                    {
                        StopCoroutine(evt.Coroutine);
                    }

                    evt.Coroutine = SetPerformerImage(evt);
                    StartCoroutine(evt.Coroutine);
                }
                break;

            case GaldaNex.EventType.MoviePlay:
                // Coroutines of earlier events on the same track are stopped so only this event
                // drives the track's movie player; a zero-length event shows its start frame
                // paused.
                StopBeforeCoroutine(evt);

                if (evt.Duration > 0)
                {
                    evt.Coroutine = PlayMovie(timeline, evt, normalizedTime);
                    StartCoroutine(evt.Coroutine);
                }
                else
                {
                    evt.Movie.Reset();
                    evt.Movie.Ive_Movie.Pause();
                    evt.Movie.Ive_Movie.SetFrame(evt.Movie.movieStartTime);
                }
                break;

            case GaldaNex.EventType.SceneSet:
                IVE_Main.manager.SetScene(evt.TrackItem);
                break;

            case GaldaNex.EventType.ViewSet:
                IVE_Main.manager.SetView(evt.TrackItem);
                break;

            case GaldaNex.EventType.CameraMove:
                bool goToView = SettingManager.ConvertToBool(evt.Value);

                // Field is parsed case-insensitively as the interpolation mode; a failed parse
                // leaves the enum's default value.
                Enum.TryParse(evt.Field, true, out CameraMovement.MovementInterpolation result);

                evt.Coroutine = CameraMove(view, evt.View, evt.Duration, goToView, result);

                StartCoroutine(evt.Coroutine);
                break;

            case GaldaNex.EventType.ObjectMove:
                if (evt.Object3d)
                {
                    EventuallyForceDetach(scene, evt.Object3d, out bool isCarouselItem, out bool detached);
                    if (isCarouselItem && !detached)
                    {
                        break;
                    }

                    // When started mid-event the timeline is re-seeked to the event's start
                    // without touching playing states, so the move begins from the pose the object
                    // had at that start; an event starting at 0 first restores InitialPlace.
                    if (normalizedTime > 0)
                    {
                        Timeline(timeline, evt.StartTime, false);
                    }
                    if (evt.StartTime == 0)
                    {
                        evt.InitialPlace.SetTransform(evt.Object3d.transform);
                    }
                    float[] values = (float[])Engine.setting.getValFromString("Vector", evt.Value);
                    GaldaNex.Place target = new GaldaNex.Place(values);
                    evt.Coroutine = ObjectMove(evt.Object3d, evt.Field, target, evt.Duration, normalizedTime);
                    StartCoroutine(evt.Coroutine);
                }
                break;

            case GaldaNex.EventType.ObjectShow:
                if (evt.Object3d)
                {
                    ObjectActivate(evt, true);
                }
                break;

            case GaldaNex.EventType.ObjectHide:
                if (evt.Object3d)
                {
                    ObjectActivate(evt, false);
                }
                break;

            case GaldaNex.EventType.ObjectResetState:
                ObjectResetState(evt);
                break;

            case GaldaNex.EventType.ObjectReset:
                if (evt.Object3d)
                {
                    evt.InitialPlace.SetTransform(evt.Object3d.transform);
                }
                break;

            case GaldaNex.EventType.CustomFX:
                CustomFX(evt);
                break;

            case GaldaNex.EventType.Spline:
                if (evt.Spline != null)
                {
                    // In object look-at mode the spline's first point follows the object's current
                    // pose before playing.
                    if (evt.Spline.lookAtMode == GaldaNex.SplineLookAtMode.Object)
                    {
                        evt.Spline.Points[0].pos = evt.Spline.Obj.position;
                        evt.Spline.Points[0].rot = evt.Spline.Obj.eulerAngles;
                    }

                    evt.Coroutine = PlaySpline(evt.Spline, evt.Duration, normalizedTime);

                    StartCoroutine(evt.Coroutine);
                }
                break;

            case GaldaNex.EventType.AnimationPlay:
                if (evt.Animation)
                {
                    evt.Coroutine = PlayForward(evt);
                    StartCoroutine(evt.Coroutine);
                }
                break;

            case GaldaNex.EventType.AnimationPlayBack:
                if (evt.Animation)
                {
                    evt.Coroutine = PlayBackward(evt);
                    StartCoroutine(evt.Coroutine);
                }
                break;

            case GaldaNex.EventType.AnimationStop:
                if (evt.Animation)
                {
                    evt.Animation.Stop();
                }
                break;

            case GaldaNex.EventType.AnimationReset:
                if (evt.Animation)
                {
                    evt.Animation.Reset();
                }
                break;

            case GaldaNex.EventType.ChartShowLabel:
                if (anyChart_Manager)
                {
                    anyChart_Manager.IveLabel.Show = SettingManager.ConvertToBool(evt.Value);
                    anyChart_Manager.EnableIveLabels();
                    anyChart_Manager.ResetIveLabels();
                }
                break;

            case GaldaNex.EventType.ChartIndex:
                if (int.TryParse(evt.Value, out int date) && anyChart_Manager)
                {
                    anyChart_Manager.SetDateIndex(date);

                    if (evt.BarManager)
                    {
                        if (evt.Field.ToLower() == "index")
                        {
                            evt.BarManager.UpdateVerticalAxis(date);
                            break;
                        }
                        if (evt.Field.ToLower() == "overtime")
                        {
                            evt.BarManager.UpdateVerticalAxis(-1);
                            break;
                        }
                    }
                }
                break;

            case GaldaNex.EventType.ChartSet:
                if (evt.Object3d)
                {
                    IVE_MainChart.ChartDataManager.FadeObjectsImmediate(evt.Object3d.name);
                }
                break;

            case GaldaNex.EventType.ChartAnimation:
                // Chart coroutines of earlier chart events are stopped so only this animation
                // drives the chart.
                StopBeforeChartCoroutine(timeline, evt);
                ExecCharAnimation(evt);
                break;

            case GaldaNex.EventType.ChartSwitch:
                if (GetClusterFromEvent(evt, out string chartName, out ChartDataManager.Fading fadeIn, out Fading fadeOut, out float[] slideSpace))
                {
                    StopBeforeChartCoroutine(timeline, evt);
                    evt.Coroutine = IVE_MainChart.ChartDataManager.FadeObjects(chartName, fadeIn, fadeOut, slideSpace);
                    StartCoroutine(evt.Coroutine);
                }
                break;

            case GaldaNex.EventType.CarouselSet:
                if (evt.Carousel != null)
                {
                    if (evt.Value.Length > 0 && evt.Value.ToLower() != "None".ToLower())
                    {
                        evt.Carousel.WheelCarousel.Scroll.SetObject(evt.Value);
                    }
                    else
                    {
                        scene.SetCarousel(evt.Carousel.id, false);
                    }
                }
                break;

            case GaldaNex.EventType.CarouselScroll:
                if (evt.Carousel != null)
                {
                    // The current item and animation are stored on the event; a running item
                    // animation is stopped and the item attached before scrolling.
                    evt.Carousel.GetCurrentItem(out evt.carouselItem, out evt.carouselAnimation);
                    // The current item's animation, if there is one, is stopped before scrolling.
                    if (evt.carouselAnimation)
                    {
                        evt.carouselAnimation.Stop();
                    }
                    evt.Carousel.WheelCarousel.Scroll.Attach(true);
                    evt.Coroutine = CarouselScroll(evt, evt.CarouselStepByValue(), false);
                    StartCoroutine(evt.Coroutine);
                }
                break;

            case GaldaNex.EventType.CarouselScrollTo:
                if (evt.Carousel != null)
                {
                    evt.Carousel.GetCurrentItem(out evt.carouselItem, out evt.carouselAnimation);
                    if (evt.carouselAnimation)
                    {
                        evt.carouselAnimation.Stop();
                    }
                    evt.Carousel.WheelCarousel.Scroll.Attach(true);
                    // A step count of 0 means the carousel already shows the target item, so no
                    // scroll coroutine starts.
                    evt.Carousel.WheelCarousel.Scroll.StepFromItem(evt.Value, out int step, out bool rotateLeft);
                    if (step > 0)
                    {
                        evt.Coroutine = CarouselScroll(evt, step, rotateLeft);
                        StartCoroutine(evt.Coroutine);
                    }
                }
                break;

                case GaldaNex.EventType.CarouselDetach:
                if (evt.Carousel != null)
                {
                    // Any scroll in progress is ended and the previous item animation stopped, the
                    // carousel is attached, the new current item is fetched, its foreground target
                    // computed for the event length, then it is detached and its animation played.
                    evt.Carousel.WheelCarousel.Scroll.EndMoving();
                    if (evt.carouselAnimation)
                    {
                        evt.carouselAnimation.Stop();
                    }
                    evt.Carousel.WheelCarousel.Scroll.Attach(false);
                    evt.Carousel.GetCurrentItem(out evt.carouselItem, out evt.carouselAnimation);
                    evt.carouselAnimation.OnForeground(evt.carouselItem, evt.Duration);
                    evt.Carousel.WheelCarousel.Scroll.Detach();
                    evt.Coroutine = evt.carouselAnimation.Play();
                    StartCoroutine(evt.Coroutine);
                }
                break;

            case GaldaNex.EventType.CarouselAttach:
                if (evt.Carousel != null)
                {
                    // Attaching only runs while the carousel is detached; the animation returns
                    // the item over the event length, and ObjectReset puts carousel-held child
                    // objects back to their stored local transforms.
                    if (evt.Carousel.WheelCarousel.Scroll.Detached)
                    {
                        evt.Carousel.WheelCarousel.Scroll.Detach();
                        evt.Carousel.GetCurrentItem(out evt.carouselItem, out evt.carouselAnimation);
                        evt.carouselAnimation.journeyTime = evt.Duration;
                        evt.carouselAnimation.OnBackground(evt.carouselItem);
                        ObjectReset(timeline);
                    }
                }
                break;

            case GaldaNex.EventType.AudioPlay:
                // Audio is played on the loudness object of the timeline's parent scene.
                evt.Coroutine = PlayAudio(timeline.Parent, evt, normalizedTime);
                StartCoroutine(evt.Coroutine);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Starts playback as a coroutine on this component; pass prepared true only after
    /// PrepareForPlaying has already run for the same time.
    /// </summary>
    public void Play(GaldaNex.Timeline timeline, bool prepared = false, float time = 0.0f)
    {
        StartCoroutine(InternalPlay(timeline, prepared, time));
    }

    private IEnumerator InternalPlay(GaldaNex.Timeline timeline, bool prepared = false, float time = 0.0f)
    {
        // A timeline already playing is left alone; one without events reports a message through
        // Engine.Message and does not start.
        if (timeline.playing) yield break;
        if (timeline.OrderedEvents.Count == 0)
        {
            Engine.Message("La Timeline " + timeline.id + " non contiene alcun evento.");
            yield break;
        }
        yield return StartCoroutine(StartPlay(timeline, prepared, time));
        // The first window is (CurrentTime - one fixed step, CurrentTime], so events starting
        // exactly at the playback start time, left WaitingForPlay by StartPlay, are played in the
        // first pass. Example: start 0 with step 0.02 gives the window (-0.02, 0].
        float previousTime = CurrentTime - Time.fixedDeltaTime;
        while (timeline.playing)
        {
            for (int i = 0; i < timeline.OrderedEvents.Count; i++)
            {
                GaldaNex.Event evt = timeline.OrderedEvents[i];

                if (evt.PlayingState == GaldaNex.EventPlayingState.WaitingForCreation || evt.PlayingState == GaldaNex.EventPlayingState.Playing) continue;
                // Only events whose start lies in the window (previousTime, CurrentTime] are
                // played in this pass.
                if (evt.StartTime <= previousTime || evt.StartTime > CurrentTime) continue;

                PlayEvent(timeline, evt);
            }

            // The first event in list order still waiting decides what happens next: none, or one
            // starting after the timeline ends, finishes playback after the remaining time and
            // running coroutines; otherwise time advances until its start has passed.
            GaldaNex.Event waitingEvent = timeline.OrderedEvents.Find(x => x.PlayingState == GaldaNex.EventPlayingState.WaitingForPlay);
            if (waitingEvent == null || waitingEvent.StartTime > timeline.Duration)
            {
                yield return StartCoroutine(WaitForLastStep(timeline));
                timeline.playing = false;
            }
            else 
            {   
                previousTime = CurrentTime;
                // WaitForNextStep returns once CurrentTime exceeds the waiting event's start, so
                // the next window contains that start.
                yield return StartCoroutine(WaitForNextStep(timeline, waitingEvent.StartTime));
            }
        }

        yield return StartCoroutine(OnPlayEnded(timeline));
        Playing = false;
    }

    /// <summary>
    /// Prepares a start at time: movie players are seeked, chart objects again disable at zero
    /// scale, a fresh CustomFX list is created and the scene is seeked to time with Timeline.
    /// </summary>
    public IEnumerator PrepareForPlaying(GaldaNex.Timeline timeline, float time = 0.0f)
    {
        yield return StartCoroutine(ResetMoviePlayer(timeline, time));

        IVE_MainChart.ChartDataManager.disableOnScaleZero = true;
        CustomFXCoroutines = new List<CustomFXCoroutine>();
        Timeline(timeline, time);
    }

    private IEnumerator StartPlay(GaldaNex.Timeline timeline, bool prepared, float time)
    {
        Playing = true;
        timeline.playing = true;
        CurrentTime = time;

        if (!prepared)
        {
            yield return StartCoroutine(PrepareForPlaying(timeline, time));
        }

        for (int i = 0; i < timeline.OrderedEvents.Count; i++)
        {
            GaldaNex.Event evt = timeline.OrderedEvents[i];
            // Events ended before time are marked Played, events in progress are started at their
            // fraction, and the rest wait. Example: start 2, duration 4, time 3 give
            // normalizedTime 0.25.
            if (evt.EndTime < time)
            {
                evt.PlayingState = GaldaNex.EventPlayingState.Played;
            }
            else if (evt.StartTime < time)
            {
                float normalizedTime = (time - evt.StartTime) / evt.Duration;
                PlayEvent(timeline, evt, normalizedTime);
            }
            else
            {
                evt.PlayingState = GaldaNex.EventPlayingState.WaitingForPlay;
            }
        }
    }

    /// <summary>
    /// Advances CurrentTime by one fixed step per fixed update while it is at or below time; it
    /// returns early when the timeline stops playing.
    /// </summary>
    private IEnumerator WaitForNextStep(GaldaNex.Timeline timeline, float time)
    {
        while (CurrentTime <= time)
        {
            yield return new WaitForFixedUpdate();
            if (!timeline.playing) yield break;
            CurrentTime += Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Runs the clock to the timeline's end, then waits until no event reports a running coroutine.
    /// </summary>
    private IEnumerator WaitForLastStep(GaldaNex.Timeline timeline)
    {
        while (CurrentTime < timeline.Duration)
        {
            yield return new WaitForFixedUpdate();
            CurrentTime += Time.fixedDeltaTime;
        }

        yield return StartCoroutine(CoroutineRunning(timeline));
    }

    /// <summary>
    /// Polls once per fixed update until no event in the timeline has CoroutineRunning set.
    /// </summary>
    private IEnumerator CoroutineRunning(GaldaNex.Timeline timeline)
    {
        GaldaNex.Event seek = timeline.OrderedEvents.Find(x => x.CoroutineRunning == true);
        while (seek != null)
        {
            yield return new WaitForFixedUpdate();
            seek = timeline.OrderedEvents.Find(x => x.CoroutineRunning == true);
        }
    }

    /// <summary>
    /// Same wait restricted to one track; SetPerformerMovie uses it so a performer movie waits for
    /// the previous one on its track.
    /// </summary>
    private IEnumerator CoroutineRunning(GaldaNex.Track track)
    {
        GaldaNex.Event seek = track.Events.Find(x => x.CoroutineRunning == true);
        while (seek != null)
        {
            yield return new WaitForFixedUpdate();
            seek = track.Events.Find(x => x.CoroutineRunning == true);
        }
    }

    /// <summary>
    /// After one fixed update, splines of the timeline stop playing and its overlays are stopped
    /// and hidden.
    /// </summary>
    private IEnumerator OnPlayEnded(GaldaNex.Timeline timeline)
    {
        yield return new WaitForFixedUpdate();

        foreach (GaldaNex.Event evt in timeline.OrderedEvents)
        {
            if (evt.Type == GaldaNex.EventType.Spline)
            {
                evt.Spline.playing = false;
            }
        }

        OverlayController.Instance.StopAndHide(timeline);
    }

    /// <summary>
    /// Movie tracks seek their player to the first event's clip start; performer tracks set up the
    /// event covering time, or else the next one, wait until the performer movie is set and then
    /// seek it to its clip start.
    /// </summary>
    private IEnumerator ResetMoviePlayer(GaldaNex.Timeline timeline, float time)
    {
        foreach (GaldaNex.Track track in timeline.Tracks)
        {
            if (track.Type == GaldaNex.TrackType.Movie)
            {
                if (track.Events.Count > 0)
                {
                    yield return StartCoroutine(MovieUtils.Instance.WaitForSetTime(track.IVE_Movie.MoviePlayer, track.Events[0].Movie.movieStartTime));
                }
            }
            else if (track.Type == GaldaNex.TrackType.Performer)
            {
                GaldaNex.Event evt = track.EventRange(time);
                if (evt == null)
                {
                    evt = track.EventAfter(time);
                }

                if (evt != null)
                {
                    Performer.Play.SetPerformer(evt.Performer, true, evt.StartTime <= 0);
                    yield return new WaitWhile(() => Performer.Play.SettingMovie);
                    Performer.Play.videoPlayer.time = evt.Performer.movieStartTime;
                }
            }
        }

        yield return new WaitForFixedUpdate();
    }

    /// <summary>
    /// Stops coroutines of events before e in its track's Events list, found by EventIndex; when e
    /// is first or not found nothing is stopped.
    /// </summary>
    private void StopBeforeCoroutine(GaldaNex.Event e)
    {
        int index = e.Track.Events.FindIndex(x => x.EventIndex == e.EventIndex);
        if (index > 0)
        {
            for (int i = 0; i < index; i++)
            {
                if (e.Track.Events[i].Coroutine != null)
                {
                    StopCoroutine(e.Track.Events[i].Coroutine);
                }
            }
        }
    }

    /// <summary>
    /// Stops coroutines of chart events before e in the timeline's OrderedEvents, found through
    /// ItIsMe; non-chart events are left running.
    /// </summary>
    private void StopBeforeChartCoroutine(GaldaNex.Timeline timeline, GaldaNex.Event e)
    {
        int index = timeline.OrderedEvents.FindIndex(x => x.ItIsMe(e));
        if (index > 0)
        {
            for (int i = 0; i < index; i++)
            {
                if (timeline.OrderedEvents[i].IsChart && timeline.OrderedEvents[i].Coroutine != null)
                {
                    StopCoroutine(timeline.OrderedEvents[i].Coroutine);
                }
            }
        }
    }

    /// <summary>
    /// Undoes the visible effect of one event after StopPlay has stopped this component's
    /// coroutines, then restores chart labels for chart events and clears CoroutineRunning.
    /// </summary>
    private void StopEvent(GaldaNex.Event evt)
    {
        switch (evt.Type)
        {
            case GaldaNex.EventType.ImageApply:
                if (evt.Coroutine != null)
                {
                    StopCoroutine(evt.Coroutine);
                }
                break;

            case GaldaNex.EventType.PlayPages:
            case GaldaNex.EventType.NextPage:
            case GaldaNex.EventType.PreviousPage:
                if (evt.Track.Type == GaldaNex.TrackType.Slide)
                {
                    IVE_Sliding.Slide slide = evt.GetSlide;
                    if (slide != null)
                    {
                        StartCoroutine(slide.Stop(true));
                    }
                }
                else if (evt.Track.Type == GaldaNex.TrackType.Book)
                {
                    // For book tracks, flipping is stopped and the book reset.
                    evt.GetFlipBook.StopFlipping();

                    IVE_BookPro book = evt.GetBook;
                    if (book != null)
                    {
                        book.Reset();
                    }
                }
                break;

            case GaldaNex.EventType.Overlay:
                OverlayController.Instance.StopAndHide(evt.Overlay);
                break;

            case GaldaNex.EventType.Performer:
                if (evt.Coroutine != null)
                {
                    StopCoroutine(evt.Coroutine);
                }

                // Performer movies are paused and the performer falls back to the current view's
                // settings.
                if (Performer.Play.TypeIsMovie(evt.Performer.type))
                {
                    Performer.Play.videoPlayer.Pause();
                }

                Performer.Play.SetCurrentViewPerformer();
                break;

            case GaldaNex.EventType.ObjectShow:
            case GaldaNex.EventType.ObjectHide:
                if (evt.Object3d)
                {
                    // While the window closes, objects go back to initial visibility only when
                    // OnCloseResetTimeline is set; a shown object that is a chart cluster is also
                    // faded in immediately so it becomes visible.
                    if (ClosingWindow)
                    {
                        if (IVE_Main.MiscellaneousData.OnCloseResetTimeline)
                        {
                            ObjectActivate(evt, evt.InitialState);

                            if (evt.InitialState)
                            {
                                BelneTec.ChartData cd = IVE_MainChart.ChartData;
                                if (cd != null)
                                {
                                    BelneTec.Cluster cluster = cd.Cluster.Find(x => x.Go == evt.Object3d);
                                    if (cluster != null)
                                    {
                                        IVE_MainChart.ChartDataManager.FadeObjectsImmediate(cluster.Name);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        ObjectActivate(evt, evt.InitialState);
                    }
                }
                break;

            case GaldaNex.EventType.ObjectResetState:
                ObjectResetState(evt);
                break;

            case GaldaNex.EventType.CameraMove:
                Performer.Play.ResetFade();
                break;

            case GaldaNex.EventType.Spline:
                if (evt.Spline != null)
                {
                    evt.Spline.playing = false;
                }
                break;

            case GaldaNex.EventType.AnimationPlay:
            case GaldaNex.EventType.AnimationPlayBack:
            case GaldaNex.EventType.AnimationStop:
            case GaldaNex.EventType.AnimationReset:
                if (evt.Animation)
                {
                    evt.Animation.Reset();
                }
                break;

            case GaldaNex.EventType.CarouselSet:
            case GaldaNex.EventType.CarouselScroll:
            case GaldaNex.EventType.CarouselScrollTo:
            case GaldaNex.EventType.CarouselDetach:
            case GaldaNex.EventType.CarouselAttach:
                if (evt.Carousel != null)
                {
                    if (evt.carouselAnimation != null)
                    {
                        evt.carouselAnimation.Stop();
                    }
                    evt.Carousel.Reset(false);
                }
                break;
                
            case GaldaNex.EventType.ChartSwitch:
                // Stops every coroutine of the shared chart data manager, including those started
                // by other chart events.
                IVE_MainChart.ChartDataManager.StopAllCoroutines();
                break;

            case GaldaNex.EventType.ChartAnimation:
                if (evt.BarManager) evt.BarManager.Stop();
                else if (evt.PieManager) evt.PieManager.Stop();
                else if (evt.GraphManager) evt.GraphManager.Stop();
                else IVE_MainChart.ChartDataManager.Stop();
                break;

            case GaldaNex.EventType.CustomFX:
                evt.SetOriginalMaterial();
                break;
            default:
                break;
        }

        // Chart events get their initial label visibility back, move to the last date and reset
        // their labels.
        if (evt.IsChart)
        {
            IVE_AnyChart_Manager anyChart_Manager = evt.GetChartManager();
            if (anyChart_Manager)
            {
                anyChart_Manager.IveLabel.Show = evt.InitialChartIveLabelState;
                anyChart_Manager.EnableIveLabels();
                anyChart_Manager.SetLastDate();
                anyChart_Manager.ResetIveLabels();
            }
        }

        // Cleared so WaitForLastStep and the CoroutineRunning waits do not keep waiting for this
        // event.
        evt.CoroutineRunning = false;
    }

    public bool Stopping { get; protected set; }
    /// <summary>
    /// Fire-and-forget wrapper around StopPlay.
    /// </summary>
    public void Stop(GaldaNex.Timeline timeline, bool resetTimeline, bool closingWindow = false)
    {
        StartCoroutine(StopPlay(timeline, resetTimeline, closingWindow));
    }

    /// <summary>
    /// Stops playback: the reset decision and closing flag are stored in fields for StopEvent, then
    /// playing is cleared so loops exit, the component waits a fixed update, stops its coroutines,
    /// stops the camera, undoes events, stops the scene's audio, resets if requested and restores
    /// the chart flag.
    /// </summary>
    public IEnumerator StopPlay(GaldaNex.Timeline timeline, bool resetTimeline, bool closingWindow = false)
    {
        Stopping = true;
        ClosingWindow = closingWindow;

        if (closingWindow && !IVE_Main.MiscellaneousData.OnCloseResetTimeline)
        {
            ToBeResetted = false;
        }
        else
        {
            ToBeResetted = resetTimeline;
        }

        // Clearing playing first lets loops such as InternalPlay, WaitForNextStep and SeekAndPlay
        // see the stop during the fixed update before StopAllCoroutines ends every coroutine
        // started by this component.
        timeline.playing = false;

        yield return new WaitForFixedUpdate();

        StopAllCoroutines();

        Engine.cameraMovement.StopMove();

        foreach (GaldaNex.Event item in timeline.OrderedEvents)
        {
            StopEvent(item);
        }

        timeline.Parent.StopLoudness(timeline);

        if (ToBeResetted)
        {
            ResetTimeline(timeline);
        }

        IVE_MainChart.ChartDataManager.disableOnScaleZero = true;
        Playing = false;
        Stopping = false;
    }

    /// <summary>
    /// Seeks a video player to movieStartTime with its output hidden, then plays until the event's
    /// length has elapsed, and pauses. Performer output is hidden by disabling its renderer, other
    /// movies by detaching the target renderer, which is restored once the seek is done.
    /// </summary>
    public IEnumerator SeekAndPlay(GaldaNex.Timeline timeline, GaldaNex.Event evt, VideoPlayer source, double movieStartTime)
    {
        Renderer CurrentRenderer = source.targetMaterialRenderer;

        if (evt.Type == GaldaNex.EventType.Performer)
        {
            source.targetMaterialRenderer.enabled = false;
        }
        else
        {
            source.targetMaterialRenderer = null;
        }

        // A difference of 0.1 s or less counts as already positioned; otherwise the loop waits for
        // the player to reach that window and gives up, pausing, when the seek takes longer in
        // game time than the event's Duration.
        if (source.clockTime < movieStartTime - 0.1 || source.clockTime > movieStartTime + 0.1)
        {
            source.time = movieStartTime;

            float seekStartTime = Time.time;
            while (source.clockTime < movieStartTime - 0.1 || source.clockTime > movieStartTime + 0.1)
            {
                yield return new WaitForFixedUpdate();
                if (Time.time - seekStartTime >= evt.Duration)
                {
                    source.Pause();
                    yield break;
                }
            }
        }
        
        if (evt.Type == GaldaNex.EventType.Performer)
        {
            Performer.Play.ShowPerformer(evt.Performer.type);
        }
        else
        {
            evt.Movie.Reset();
            source.targetMaterialRenderer = CurrentRenderer;
        }

        // Audio track 0 is unmuted before playing.
        source.SetDirectAudioMute(0, false);
        source.Play();

        if (evt.PerformerFadeIn > 0)
        {
            Performer.Play.FadeIn(evt.PerformerFadeIn);
        }

        bool FadeOutToBeDone = evt.PerformerFadeOut > 0;

        // delta is how much the event outlasts the clip from movieStartTime, so the loop also ends
        // at the clip end. Example: Duration 10, clip length 8, movieStartTime 3 give delta 5 and
        // the loop ends at clockTime 8.
        double delta = evt.Duration - (source.length - movieStartTime);
        delta = Math.Max(0, delta);

        while (
        timeline.playing &&
        source.clockTime - movieStartTime + delta < evt.Duration
        )
        {
            // Fade-out starts once the remaining event time is no longer than the fade length.
            // Example: Duration 10 and fade 2 start it 8 s into the event.
            if (FadeOutToBeDone && evt.PerformerFadeOut >= evt.Duration - source.clockTime + movieStartTime)
            {
                FadeOutToBeDone = false;
                Performer.Play.FadeOut(evt.PerformerFadeOut);
            }

            yield return new WaitForFixedUpdate();
        }

        source.Pause();
    }

    /// <summary>
    /// Writes a warning line with track item, event index, CurrentTime, the given text and the
    /// player's clock time, plus the target start time when requested.
    /// </summary>
    private void SeekAndPlayLog(GaldaNex.Event evt, VideoPlayer source, double movieStartTime, string log, bool printMovieStartTime = false)
    {
        string strLog = string.Format("{0}:{1} -> {2:F2} {3} {4:F2}", evt.Track.Item, evt.EventIndex, CurrentTime, log, source.clockTime);
        if (printMovieStartTime)
        {
            strLog += string.Format(" to {0}", movieStartTime);
        }
        Debug.LogWarning(strLog);
    }

    /// <summary>
    /// For a mid-event start, the clip start moves forward by the elapsed part and the event's
    /// Duration shrinks to the remainder. Example: start 5, Duration 10, normalizedTime 0.3 give
    /// start 8 and Duration 7. PlayEvent recomputes Duration on the next start.
    /// </summary>
    private void MovieParameters(ref double movieStartTime, float normalizedTime, GaldaNex.Event e)
    {
        if (normalizedTime > 0)
        {
            movieStartTime = movieStartTime + normalizedTime * e.Duration;
            e.Duration = (1 - normalizedTime) * e.Duration;
        }
        else
        {
            e.Duration = e.EndTime - e.StartTime;
        }
    }

    /// <summary>
    /// Image performers are shown for the event's Duration and then reset.
    /// </summary>
    private IEnumerator SetPerformerImage(GaldaNex.Event e)
    {
        Performer.Play.SetPerformer(e.Performer, false, true);
        yield return new WaitForSeconds(e.Duration);
        Performer.Play.ResetPerformer();
    }

    private IEnumerator SetPerformerMovie(GaldaNex.Timeline timeline, GaldaNex.Event e, float normalizedTime)
    {
        // The wait on earlier performer movies of the same track comes before setting
        // CoroutineRunning, so this event waits for them and later ones wait for it.
        yield return StartCoroutine(CoroutineRunning(e.Track));
        e.CoroutineRunning = true;
        Performer.Play.SetPerformer(e.Performer, true, false);
        yield return new WaitWhile(() => Performer.Play.SettingMovie);


        double movieStartTime = e.Performer.movieStartTime;
        MovieParameters(ref movieStartTime, normalizedTime, e);
        yield return StartCoroutine(SeekAndPlay(timeline, e, Performer.Play.videoPlayer, movieStartTime));

        if (e.Performer.hideOnEnd)
        {
            Performer.Play.HidePerformer();
        }

        e.CoroutineRunning = false;
    }

    /// <summary>
    /// Plays a track movie from its clip start, adjusted for a mid-event start, and afterwards
    /// removes it from its object when it is not applied on an object or removal on end is set.
    /// </summary>
    private IEnumerator PlayMovie(GaldaNex.Timeline timeline, GaldaNex.Event e, float normalizedTime)
    {
        IVE_Movie IVE_Movie = e.Track.IVE_Movie;
        if (!IVE_Movie)
        {
            yield break;
        }

        double movieStartTime = e.Movie.movieStartTime;
        MovieParameters(ref movieStartTime, normalizedTime, e);
        yield return StartCoroutine(SeekAndPlay(timeline, e, IVE_Movie.MoviePlayer, movieStartTime));

        if (!e.Movie.applyOnObject || e.Movie.RemoveApplyOnEventEnd)
        {
            e.Movie.RemoveFromObject();
        }
    }

    /// <summary>
    /// Audio needs a clip, a positive Duration and a loudness object named after the track item.
    /// Playback starts at the elapsed fraction of the event. Example: Duration 6 and normalizedTime
    /// 0.5 start at 3 s and play for 3 s.
    /// </summary>
    private IEnumerator PlayAudio(GaldaNex.Scene scene, GaldaNex.Event evt, float normalizedTime)
    {
        if (!evt.Track.AudioClip) yield break;

        if (evt.Duration <= 0)
        {
            yield break;
        }

        GameObject go = scene.GetLoudnessGameobject(evt.Track.Item);
        if (go == null)
        {
            yield break;
        }

        AudioSource source = go.GetComponent<AudioSource>();

        double movieStartTime = 0;
        MovieParameters(ref movieStartTime, normalizedTime, evt);

        source.time = (float)movieStartTime;

        yield return new WaitForFixedUpdate();

        source.Play();
        yield return new WaitForSeconds(evt.Duration);
        source.Stop();
    }

    /// <summary>
    /// Forwards both flags to each track of the timeline.
    /// </summary>
    public void ResetApplyOn(GaldaNex.Timeline timeline, bool IVE_MovieReset, bool SetState)
    {
        foreach (GaldaNex.Track track in timeline.Tracks)
        {
            track.ResetApplyOn(IVE_MovieReset, SetState);
        }
    }

    /// <summary>
    /// Renames a scene audio source: both names are resolved to full paths, the loudness object and
    /// its container URL take the new path, and nothing changes when no object has the old path.
    /// </summary>
    public void ModifyAudioSource(string oldName, string newName)
    {
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        string fullOldPath = IVE_Main.manager.GetFullPath(oldName);
        string fullNewPath = IVE_Main.manager.GetFullPath(newName);

        GameObject oldItem = scene.GetLoudnessGameobject(fullOldPath);
        if (oldItem == null)
        {
            return;
        }

        GaldaNex.LoudnessContainer container = scene.LoudnessContainer.Find(x => x.Loudness.Url == fullOldPath);
        if (container != null)
        {
            container.Loudness.Url = fullNewPath;
        }
        oldItem.name = fullNewPath;
    }

    /// <summary>
    /// Applies the image for the event's remaining fraction, then removes it and marks the event
    /// Played; zero-length events apply nothing. Example: Duration 4 started at 0.5 runs about 2 s.
    /// </summary>
    private IEnumerator ImageApply(GaldaNex.Event evt, float normalizedTime)
    {
        if (evt.Duration == 0)
        {
            yield break;
        }

        evt.Image.ApplyOnObject();

        float direction = 1f / evt.Duration;
        float time = normalizedTime;
        while (time <= 1)
        {
            time += Time.deltaTime * direction;
            yield return new WaitForFixedUpdate();
        }

        evt.Image.RemoveFromObject();
        evt.PlayingState = GaldaNex.EventPlayingState.Played;
    }

    /// <summary>
    /// Scrolls a carousel by step items over the event length by temporarily setting SecondsPerStep
    /// to Duration / step, restored after the movement. Example: 3 s for 3 steps gives 1 s per
    /// step. Zero length jumps straight to the item in Value.
    /// </summary>
    private IEnumerator CarouselScroll(GaldaNex.Event evt, int step, bool rotateLeft)
    {
        evt.Carousel.WheelCarousel.Scroll.Attach(true);
        float originalVelocity = evt.Carousel.WheelCarousel.Controller.SecondsPerStep;
        if (evt.Duration > 0)
        {
            evt.Carousel.WheelCarousel.Controller.SecondsPerStep = evt.Duration / step;
        }
        else
        {
            evt.Carousel.WheelCarousel.Scroll.SetObject(evt.Value);
            yield break;
        }
        // Field "left" or "right" overrides the direction passed in; other values keep it.
        if (evt.Field.ToLower() == "left") rotateLeft = true;
        if (evt.Field.ToLower() == "right") rotateLeft = false;

        if (rotateLeft)
            evt.Carousel.WheelCarousel.Scroll.MoveLeft(step);
        else
            evt.Carousel.WheelCarousel.Scroll.MoveRight(step);

        // Waits first for movement to begin and then for it to end, so the speed is not restored
        // before the scroll has started.
        yield return new WaitUntil(() => evt.Carousel.WheelCarousel.Scroll.Moving());
        yield return new WaitWhile(() => evt.Carousel.WheelCarousel.Scroll.Moving());
        evt.Carousel.WheelCarousel.Controller.SecondsPerStep = originalVelocity;
    }

    /// <summary>
    /// Plays a spline by mode: FORWARD repeats forward passes until playing is cleared, ONCE plays
    /// one pass, other modes play laps from currentLap to laps, with PINGPONG adding a backward
    /// pass after each forward pass. startTime is clamped to [0, 1] and applies only to the first
    /// pass.
    /// </summary>
    public IEnumerator PlaySpline(GaldaNex.Spline s, float duration, float startTime)
    {
        if (!s.IsValid())
        {
            yield break;
        }

        startTime = Mathf.Clamp01(startTime);

        s.playing = true;

        if (s.splineMode == GaldaNex.SplineMode.FORWARD)
        {
            while (s.playing)
            {
                yield return StartCoroutine(PlaySplineForward(s, duration, startTime));
                startTime = 0;
            }
        }
        else if (s.splineMode == GaldaNex.SplineMode.ONCE)
        {
            yield return StartCoroutine(PlaySplineForward(s, duration, startTime));
        }
        else
        {            
            int from = s.currentLap;
            // A start from lap 0 at time 0 is a fresh start, so the first lap plays forward.
            if (from == 0 && startTime == 0)
            {
                s.playingForward = true;
            }

            for (int i = from; i < s.laps; i += 1)
            {
                s.currentLap = i;
                if (i == from)
                {
                    // When resuming during a backward pass the first lap's forward part is skipped
                    // and the backward pass starts at 1 - startTime. Example: startTime 0.3 gives
                    // 0.7.
                    if (s.playingForward)
                    {
                        yield return StartCoroutine(PlaySplineForward(s, duration, startTime));
                        startTime = 0;
                    }
                }
                else
                {
                    yield return StartCoroutine(PlaySplineForward(s, duration));
                }
                
                if (!s.playing)
                {
                    break;
                }

                if (s.splineMode == GaldaNex.SplineMode.PINGPONG)
                {
                    yield return StartCoroutine(PlaySplineBackward(s, duration, 1 - startTime));
                    if (!s.playing)
                    {
                        break;
                    }
                }
                startTime = 0;
            }
        }
        s.playing = false;
    }

    /// <summary>
    /// Places the spline at startTime; zero length or a start at 1 stop playing at once. In SPEED
    /// mode the spline length is divided by the number of fixed steps in duration. Example: length
    /// 10, duration 5, step 0.02 give 250 steps of 0.04 each. Otherwise time grows by
    /// fixedDeltaTime / duration per step until it passes 1.
    /// </summary>
    private IEnumerator PlaySplineForward(GaldaNex.Spline s, float duration, float startTime = 0)
    {
        s.playingForward = true;

        s.Position(startTime);
        if (duration <= 0 || startTime == 1)
        {
            s.playing = false;
            yield break;
        }
        yield return new WaitForFixedUpdate();

        s.currentTime = startTime;
        if (s.speed == GaldaNex.SplineSpeedMode.SPEED && s.spline.length >= 0.001f)
        {
            float FPS_period = 1 / Time.fixedDeltaTime;
            float speed = s.spline.length / (duration * FPS_period);
            while (s.currentTime <= 1)
            {
                if (!s.playing)
                {
                    yield break;
                }
                if (s.spline == null)
                {
                    yield break;
                }
                s.Position(ref s.currentTime, speed);
                yield return new WaitForFixedUpdate();
            }
        }
        else
        {
            while (s.currentTime <= 1)
            {
                if (!s.playing)
                {
                    yield break;
                }

                s.currentTime += Time.fixedDeltaTime / duration;
                s.Position(s.currentTime);
                yield return new WaitForFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Mirrors PlaySplineForward from startTime down toward 0; the spline is placed at position 1
    /// first, and a start at 0 or zero length stops playing.
    /// </summary>
    private IEnumerator PlaySplineBackward(GaldaNex.Spline s, float duration, float startTime = 1)
    {
        s.playingForward = false;

        s.Position(1);
        if (duration <= 0 || startTime == 0)
        {
            s.playing = false;
            yield break;
        }

        s.currentTime = startTime;
        if (s.speed == GaldaNex.SplineSpeedMode.SPEED && s.spline.length >= 0.001f)
        {
            float FPS_period = 1 / Time.fixedDeltaTime;
            float speed = s.spline.length / (duration * FPS_period);
            while (s.currentTime >= 0)
            {
                if (!s.playing)
                {
                    yield break;
                }
                s.Position(ref s.currentTime, -speed);
                yield return new WaitForFixedUpdate();
            }
        }
        else
        {
            while (s.currentTime >= 0)
            {
                if (!s.playing)
                {
                    yield break;
                }

                s.currentTime -= Time.fixedDeltaTime / duration;
                s.Position(s.currentTime);
                yield return new WaitForFixedUpdate();
            }
        }
    }

    /// <summary>
    /// Moves the camera to a view over time seconds while the field of view follows the movement's
    /// remaining time linearly, independent of the interpolation mode. Example: time 4 with 1 s
    /// left sets t 0.75. When the movement was stopped the source view is set again; otherwise the
    /// destination becomes current if setView is true.
    /// </summary>
    public IEnumerator CameraMove(GaldaNex.View source, GaldaNex.View destination, float time, bool setView = true, CameraMovement.MovementInterpolation interpolation = CameraMovement.MovementInterpolation.Linear)
    {
        if (source == null || destination == null)
        {
            yield break;
        }

        PerformerInterpolation(source.GetPerformer(), destination.GetPerformer(), time);

        float originalFov = Camera.main.fieldOfView;
        float targetFov = destination.camera.fov;

        Engine.cameraMovement.MoveTo(destination.camera.pos, destination.camera.rot, time, interpolation);
        while (Engine.cameraMovement.MovementTimeLeft > 0)
        {
            float t = 1f - (Engine.cameraMovement.MovementTimeLeft / time);
            Camera.main.fieldOfView = source.camera.fov + t * (destination.camera.fov - source.camera.fov);
            yield return new WaitForFixedUpdate();
        }

        if (Engine.cameraMovement.MovementStopped)
        {
            IVE_Main.manager.SetView(source.id);
        }
        else if (setView)
        {
            IVE_Main.manager.SetView(destination.id);
        }
    }

    /// <summary>
    /// Fades the performer out when moving from a view with a performer (index 0 or more) to one
    /// without, and shows and fades it in for the reverse; same-index views and switches between
    /// two performers are not handled here.
    /// </summary>
    public void PerformerInterpolation(GaldaNex.PerformerSettings currentPerformer, GaldaNex.PerformerSettings nextPerformer, float time)
    {
        if (!Performer.Go.activeSelf) return;

        if (currentPerformer.index != nextPerformer.index)
        {
            if (currentPerformer.index >= 0 && nextPerformer.index < 0)
            {
                Performer.Play.FadeOut(time);
            }
            else if (currentPerformer.index < 0 && nextPerformer.index >= 0)
            {
                Performer.Play.ShowPerformer();
                Performer.Play.FadeIn(time);
            }
        }
    }

    /// <summary>
    /// Fades the current performer out over half the time, swaps to the next performer at alpha 0
    /// and fades it in over the other half.
    /// </summary>
    private IEnumerator SwitchPerformer(GaldaNex.PerformerSettings currentPerformer, GaldaNex.PerformerSettings nextPerformer, float time)
    {
        Performer.Play.FadeOut(time / 2);
        yield return new WaitForSecondsRealtime(time / 2);
        Performer.Play.SetPerformer(nextPerformer, false, true);
        Performer.Play.SetAlpha(0);
        Performer.Play.FadeIn(time / 2);
    }

    /// <summary>
    /// Seek counterpart of PerformerInterpolation driven by progress: with the same visible
    /// performer it is moved toward the next place, otherwise alpha follows 1 - time or time.
    /// </summary>
    public void PerformerSetAlpha(GaldaNex.PerformerSettings currentPerformer, GaldaNex.PerformerSettings nextPerformer, float time)
    {
        if (!Performer.Go.activeSelf)
        {
            return;
        }

        if (currentPerformer.index == nextPerformer.index)
        {
            if (currentPerformer.index >= 0)
            {
                Performer.Play.MoveTo(nextPerformer.place.pos, time, CameraMovement.MovementInterpolation.Smoothstep);
            }
        }
        else if (currentPerformer.index >= 0 && nextPerformer.index < 0)
        {
            Performer.Play.SetAlpha(1 - time);
        }
        else if (currentPerformer.index < 0 && nextPerformer.index >= 0)
        {
            Performer.Play.ShowPerformer();
            Performer.Play.SetAlpha(time);
        }
    }

    /// <summary>
    /// For carousel items, the item's IVE_Animation comes from the object or else from the carousel
    /// item's own object; a travelling item is stopped, snapped to its target and detached.
    /// detached reports the scroll's detached state; non-carousel objects give false for both.
    /// </summary>
    private void EventuallyForceDetach(GaldaNex.Scene currentScene, GameObject obj, out bool isCarouselItem, out bool detached)
    {
        detached = false;
        isCarouselItem = currentScene.IsCarouselItem(obj, out string carouselId, out string itemId);
        if (isCarouselItem)
        {
            GaldaNex.Carousel c = currentScene.carouselList.Find(x => x.id == carouselId);
            if (!obj.TryGetComponent(out IVE_Animation animation))
            {
                GaldaNex.Item item = c.itemList.Find(x => x.id == itemId);
                if (item == null)
                {
                    return;
                }

                if (!item.go.TryGetComponent(out animation))
                {
                    return;
                }
            }

            if (animation.Travelling)
            {
                animation.Stop();
                animation.SetTargetPoint();
                animation.Set(1);
                c.WheelCarousel.Scroll.Detach();
            }

            detached = c.WheelCarousel.Scroll.Detached;
        }
    }

    /// <summary>
    /// Origin and target are taken once at the start, so changes to the object during the move are
    /// overwritten; zero length jumps to the target. The last step can pass 1, but Lerp and Slerp
    /// clamp it, so the move ends exactly on the target.
    /// </summary>
    private IEnumerator ObjectMove(GameObject obj, string operation, GaldaNex.Place offset, float timeToMove, float normalizedTime)
    {
        GaldaNex.Place origin = ObjectOrigin(obj);
        GaldaNex.Place target = ObjectTarget(obj, operation, offset);

        if (timeToMove == 0)
        {
            ObjectSet(obj, target);
            yield break;
        }

        float direction = 1f / timeToMove;
        float time = normalizedTime;
        while (time <= 1)
        {
            time += Time.deltaTime * direction;
            ObjectMove(obj, origin, target, time);
            yield return new WaitForFixedUpdate();
        }
    }

    private void ObjectSet(GameObject obj, GaldaNex.Place place)
    {
        place.SetTransform(obj.transform);
    }

    private GaldaNex.Place ObjectOrigin(GameObject obj)
    {
        GaldaNex.Place origin = new GaldaNex.Place();
        // The second argument is true when the object has no IVE_Item component.
        origin.SetFrom(obj.transform, !obj.GetComponent<IVE_Item>());
        return origin;
    }

    /// <summary>
    /// Interpolates local position, rotation and scale; Vector3.Lerp and Quaternion.Slerp clamp
    /// time to [0, 1].
    /// </summary>
    private void ObjectMove(GameObject obj, GaldaNex.Place origin, GaldaNex.Place target, float time)
    {
        obj.transform.localPosition = Vector3.Lerp(origin.pos, target.pos, time);
        obj.transform.localRotation = Quaternion.Slerp(Quaternion.Euler(origin.rot), Quaternion.Euler(target.rot), time);
        obj.transform.localScale = Vector3.Lerp(origin.scale, target.scale, time);
    }

    /// <summary>
    /// "relative" (any case) adds the offset to the current local pose, scale included. Example:
    /// scale (1, 1, 1) plus (0.5, 0, 0) gives (1.5, 1, 1). Any other operation copies the place as
    /// an absolute pose.
    /// </summary>
    private GaldaNex.Place ObjectTarget(GameObject obj, string operation, GaldaNex.Place place)
    {
        GaldaNex.Place target = new GaldaNex.Place();
        if (operation.ToLower() == "relative")
        {
            target.pos = obj.transform.localPosition + place.pos;
            target.rot = obj.transform.localEulerAngles + place.rot;
            target.scale = obj.transform.localScale + place.scale;
        }
        else
        {
            target.CopyFrom(place);
        }
        return target;
    }

    /// <summary>
    /// Computes the pose an object has after the track's ObjectMove events that ended by evt's
    /// start, plus evt itself when includeEvent is set, starting from evt.InitialPlace. Absolute
    /// moves replace the pose and scale it by the item's ratio; relative ones add to it. itemChild
    /// is true when the carousel animation belongs to another object than evt's.
    /// </summary>
    public void ObjetSet(GaldaNex.Track track, GaldaNex.Event evt, bool includeEvent, bool setTransform, out GaldaNex.Place place, out bool itemChild)
    {
        place = new GaldaNex.Place();
        itemChild = false;

        if (!evt.Object3d)
        {
            return;
        }

        IVE_Item ive_Item = evt.Object3d.GetComponent<IVE_Item>();

        if (IVE_Main.manager.GetCurrentScene().IsCarouselItem(evt.Object3d, out string carouselId, out string itemId))
        {
            IVE_Animation animation = GetFromCarousel(carouselId, itemId);
            if (animation != null)
            {
                itemChild = animation.gameObject != evt.Object3d;
            }
        }

        place.CopyFrom(evt.InitialPlace);

        List<GaldaNex.Event> eventList = track.Events.FindAll(x => x.EndTime <= evt.StartTime && x.Type == GaldaNex.EventType.ObjectMove);
        if (includeEvent)
        {
            eventList.Add(evt);
        }

        foreach (GaldaNex.Event item in eventList)
        {
            float[] values = (float[])Engine.setting.getValFromString("Vector", item.Value);
            GaldaNex.Place itemPlace = new GaldaNex.Place(values);
            if (item.Field.ToLower() == "absolute")
            {
                place.CopyFrom(itemPlace);
                if (ive_Item != null)
                {
                    place.scale = Vector3.Scale(place.scale, ive_Item.Item.Ratio);
                }
            }
            else
            {
                place.pos = place.pos + itemPlace.pos;
                place.rot = place.rot + itemPlace.rot;
                place.scale = place.scale + itemPlace.scale;
            }
        }

        if (setTransform)
        {
            place.SetTransform(evt.Object3d.transform);
        }
    }

    /// <summary>
    /// Returns null when the carousel or the item is not found in the current scene.
    /// </summary>
    public IVE_Animation GetFromCarousel(string carouselId, string itemId)
    {
        GaldaNex.Carousel carousel = IVE_Main.manager.GetCurrentScene().carouselList.Find(x => x.id == carouselId);
        if (carousel == null)
        {
            return null;
        }

        GaldaNex.Item item = carousel.itemList.Find(x => x.id == itemId);
        if (item == null)
        {
            return null;
        }

        return item.go.GetComponent<IVE_Animation>();
    }

    /// <summary>
    /// The performer is shown or hidden through its player, movie items toggle their movie
    /// renderer, and other objects are activated or deactivated.
    /// </summary>
    private void ObjectActivate(GaldaNex.Event e, bool mode)
    {
        GaldaNex.Item item = e.Item();
        if (e.Object3d == Performer.Go)
        {
            if (mode)
            {
                Performer.Play.ShowPerformer();
            }
            else
            {
                Performer.Play.HidePerformer();
            }
        }
        else if (item != null && item.movie.Ive_Movie != null)
        {
            item.movie.Ive_Movie.EnableRenderer(mode);
        }
        else
        {
            e.Object3d.SetActive(mode);
        }
    }

    /// <summary>
    /// Activable targets reset themselves; otherwise a book on the object goes back to its first
    /// paper and the object gets its initial visibility.
    /// </summary>
    private void ObjectResetState(GaldaNex.Event e)
    {
        if (e.IsActivable)
        {
            e.Activable.Reset();
        }
        else if (e.Object3d)
        {
            IVE_BookPro book = IVE_Main.BookUtils.GetBook(e.Object3d);
            if (book)
            {
                book.CurrentPaper = 0;
                book.UpdatePages();
            }
            ObjectActivate(e, e.InitialState);
        }
    }

    /// <summary>
    /// Restores the stored local pose for ObjectMove and ObjectReset objects held by a carousel
    /// whose name differs from the carousel item id; objects named like the item are left to the
    /// carousel.
    /// </summary>
    public void ObjectReset(GaldaNex.Timeline timeline)
    {
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        for (int timelineIndex = 0; timelineIndex < timeline.OrderedEvents.Count; timelineIndex++)
        {
            GaldaNex.Event evt = timeline.OrderedEvents[timelineIndex];
            if (evt.Type == GaldaNex.EventType.ObjectMove || evt.Type == GaldaNex.EventType.ObjectReset)
            {
                if (evt.Object3d && scene.IsCarouselItem(evt.Object3d, out string carouselId, out string itemId))
                {
                    if (evt.Object3d.name != itemId)
                    {
                        evt.Object3d.transform.localPosition = evt.InitialPlace.pos;
                        evt.Object3d.transform.localEulerAngles = evt.InitialPlace.rot;
                        evt.Object3d.transform.localScale = evt.InitialPlace.scale;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each carousel event is re-bound to the current scene's carousel named by its track before it
    /// is reset, so a missing carousel leaves evt.Carousel null and later carousel cases skip the
    /// event.
    /// </summary>
    public void CarouselReset(GaldaNex.Timeline timeline)
    {
        GaldaNex.Scene scene = IVE_Main.manager.GetCurrentScene();
        for (int timelineIndex = 0; timelineIndex < timeline.OrderedEvents.Count; timelineIndex += 1)
        {
            GaldaNex.Event evt = timeline.OrderedEvents[timelineIndex];
            if (evt.IsCarousel())
            {
                evt.Carousel = scene.carouselList.Find(x => x.id == evt.Track.SimpleItemName());
                if (evt.Carousel != null)
                {
                    evt.Carousel.Reset();
                }
            }
        }
    }

    /// <summary>
    /// With a positive Duration the animation plays forward and is stopped after that time; with
    /// zero length it plays its sequence from index 0, waiting for the end unless the animation
    /// loops.
    /// </summary>
    public IEnumerator PlayForward(GaldaNex.Event e)
    {
        if (e.Type != GaldaNex.EventType.AnimationPlay)
        {
            yield break;
        }

        if (e.Duration > 0)
        {
            e.Animation.PlayForward();
            yield return new WaitForSeconds(e.Duration);
            e.Animation.Stop();
        }
        else
        {
            e.Animation.IndexPlaying = 0;

            if (e.Animation.HasLoop())
            {
                e.Animation.PlayForward();
            }
            else
            {
                yield return StartCoroutine(e.Animation.PlayForwardCoroutine());
            }
        }
    }

    /// <summary>
    /// Backward counterpart of PlayForward; zero length starts from the last entry of the sequence.
    /// </summary>
    public IEnumerator PlayBackward(GaldaNex.Event e)
    {
        if (e.Type != GaldaNex.EventType.AnimationPlayBack)
        {
            yield break;
        }

        if (e.Duration > 0)
        {
            e.Animation.PlayBackward();
            yield return new WaitForSeconds(e.Duration);
            e.Animation.Stop();
        }
        else
        {
            e.Animation.IndexPlaying = e.Animation.IVE_Sequence.Count - 1;

            if (e.Animation.HasLoop())
            {
                e.Animation.PlayBackward();
            }
            else
            {
                yield return StartCoroutine(e.Animation.PlayBackwardCoroutine());
            }
        }
    }

    /// <summary>
    /// Field holds two label phase lengths, zeroed when labels are hidden so the whole event goes
    /// to the chart animation. Example: Duration 10 with {2, 1} leaves 7 s. Charts without a
    /// manager play through the main chart data manager for the full Duration.
    /// </summary>
    private void ExecCharAnimation(GaldaNex.Event e)
    {
        e.Duration = e.EndTime - e.StartTime;
        e.Coroutine = null;
        if (e.GetChartManager())
        {
            float[] values = (float[])Engine.setting.getValFromString("Vector", e.Field);
            if (!e.GetChartManager().IveLabel.Show)
            {
                values[0] = values[1] = 0;
            }
            float duration = e.Duration - values[0] - values[1];
            if (e.BarManager)
            {
                if (Enum.TryParse(e.Component, out IVE_Bar_Manager.AnimationMode result))
                {
                    e.Coroutine = e.BarManager.Play(duration, values[0], values[1], result);
                }
            }
            else if (e.PieManager)
            {
                if (Enum.TryParse(e.Component, out IVE_Pie_Manager.AnimationMode result))
                {
                    e.Coroutine = e.PieManager.Play(duration, values[0], values[1], result);
                }
            }
            else if (e.GraphManager)
            {
                e.Coroutine = e.GraphManager.Play(duration, values[0], values[1]);
            }
        }
        else
        {
            e.SetInfoStandScore();
            e.ResetInfoStandScore();
            e.Coroutine = IVE_MainChart.ChartDataManager.Play(e.Duration);
        }
        if (e.Coroutine != null)
        {
            StartCoroutine(e.Coroutine);
        }
    }

    /// <summary>
    /// Reads a chart switch: the chart name is "None" for the "Chart/None" item and the object's
    /// name when there is an object; no name, or fade effect names in Component that do not parse,
    /// return false. Field gives fade-in and fade-out lengths, Value the slide space.
    /// </summary>
    private bool GetClusterFromEvent(GaldaNex.Event e, out string chartName, out ChartDataManager.Fading fadeIn, out Fading fadeOut, out float[] slideSpace)
    {
        fadeIn = new ChartDataManager.Fading();
        fadeOut = new Fading();
        slideSpace = null;
        chartName = "";

        if (e.TrackItem == "Chart/None")
        {
            chartName = "None";
        }

        if (e.Object3d)
        {
            chartName = e.Object3d.name;
        }

        if (chartName.Length == 0)
        {
            return false;
        }

        string[] values = (string[])Engine.setting.getValFromString("VectorString", e.Component);
        if (!Enum.TryParse(values[0], out fadeIn.Effect))
        {
            return false;
        }
        if (!Enum.TryParse(values[1], out fadeOut.Effect))
        {
            return false;
        }

        float[] space = (float[])Engine.setting.getValFromString("Vector", e.Field);
        fadeIn.Duration = space[0];
        fadeOut.Duration = space[1];
        // Fade-in runs only with a positive length.
        fadeIn.ToBeDone = fadeIn.Duration > 0;

        slideSpace = (float[])Engine.setting.getValFromString("Vector", e.Value);

        return true;
    }

    #region CustomFX

    /// <summary>
    /// Pairs a custom effect coroutine with the object it drives, so CustomFX can find and stop it
    /// for that object.
    /// </summary>
    private class CustomFXCoroutine
    {
        public IEnumerator Coroutine;
        public GameObject Object;
    }
    /// <summary>
    /// At most one entry per object is kept by CustomFX; PrepareForPlaying replaces the list with
    /// an empty one.
    /// </summary>
    private List<CustomFXCoroutine> CustomFXCoroutines = new List<CustomFXCoroutine>();

    /// <summary>
    /// Resolves the event's object by its track item when missing and stores it on the event, then
    /// returns the first component named by e.Component on the object or its active descendants;
    /// for "MeshRenderer" a RawImage is accepted for UI objects.
    /// </summary>
    private UnityEngine.Object GetFxComponent(GaldaNex.Event e)
    {
        if (!e.Object3d)
        {
            e.Object3d = IVE_Main.manager.GetCurrentScene().Find(e.TrackItem, out _, out _);
        }
        if (!e.Object3d)
        {
            return null;
        }

        Transform[] childs = e.Object3d.GetComponentsInChildren<Transform>();
        foreach (Transform item in childs)
        {
            MonoBehaviour mono = item.GetComponent(e.Component) as MonoBehaviour;
            Component component = item.GetComponent(e.Component);
            UnityEngine.Object obj = mono == null ? component : (UnityEngine.Object)mono;
            if (obj != null)
            {
                return obj;
            }
            else if (e.Component == "MeshRenderer" && item.TryGetComponent(out RawImage rawImage))
            {
                return rawImage;
            }
        }

        return null;
    }

    private void CustomFX(GaldaNex.Event e)
    {
        UnityEngine.Object component = GetFxComponent(e);
        if (!component)
        {
            return;
        }

        // A running effect on the same object is stopped and dropped before the new one is added.
        int index = CustomFXCoroutines.FindIndex(x => x.Object == e.Object3d);
        if (index >= 0)
        {
            StopCoroutine(CustomFXCoroutines[index].Coroutine);
            CustomFXCoroutines.RemoveAt(index);
        }

        CustomFXCoroutine c = new CustomFXCoroutine();
        c.Coroutine = CustomFX(e, component);
        c.Object = e.Object3d;
        CustomFXCoroutines.Add(c);
        StartCoroutine(c.Coroutine);
    }

    /// <summary>
    /// Looks up the field or property named by Field by reflection, retrying in lowercase, and
    /// assigns Value parsed for int, float, string, Vector3 and Color members; it returns true only
    /// for Material members, so the callers continue only for material effects.
    /// </summary>
    private bool CustomFxFieldType(GaldaNex.Event e, UnityEngine.Object component)
    {
        const BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        FieldInfo fieldInfo = component.GetType().GetField(e.Field, bindingFlags);
        PropertyInfo propertyInfo = component.GetType().GetProperty(e.Field, bindingFlags);
        if (fieldInfo == null && propertyInfo == null)
        {
            fieldInfo = component.GetType().GetField(e.Field.ToLower(), bindingFlags);
            propertyInfo = component.GetType().GetProperty(e.Field.ToLower(), bindingFlags);
        }

        if (fieldInfo == null && propertyInfo == null)
        {
            return false;
        }

        Type type = fieldInfo == null ? propertyInfo.PropertyType : fieldInfo.FieldType;
        if (type == typeof(int))
        {
            fieldInfo?.SetValue(component, int.Parse(e.Value));
            propertyInfo?.SetValue(component, int.Parse(e.Value));
        }
        else if (type == typeof(float))
        {
            fieldInfo?.SetValue(component, float.Parse(e.Value));
            propertyInfo?.SetValue(component, float.Parse(e.Value));
        }
        else if (type == typeof(string))
        {
            fieldInfo?.SetValue(component, e.Value);
            propertyInfo?.SetValue(component, e.Value);
        }
        else if (type == typeof(Vector3))
        {
            float[] values = (float[])Engine.setting.getValFromString("Vector", e.Value);
            Vector3 vector = new Vector3(values[0], values[1], values[2]);
            fieldInfo?.SetValue(component, vector);
            propertyInfo?.SetValue(component, vector);
        }
        else if (type == typeof(Color))
        {
            float[] values = (float[])Engine.setting.getValFromString("Vector", e.Value);
            Color color = new Color(values[0], values[1], values[2], values[3]);
            fieldInfo?.SetValue(component, color);
            propertyInfo?.SetValue(component, color);
        }
        else if (type == typeof(Material))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Recomputes Duration, then runs a material effect: dissolve materials go from cutoff 0 to 1,
    /// standard and reverse-dissolve from 1 to 0, others fade to a blend-mode colour or an RGBA
    /// Value. The item's overlay child is hidden for the effect's length; standard and
    /// reverse-dissolve restore the original material at the end.
    /// </summary>
    private IEnumerator CustomFX(GaldaNex.Event e, UnityEngine.Object component)
    {
        e.Duration = e.EndTime - e.StartTime;
        
        if (!CustomFxFieldType(e, component))
        {
            yield break;
        }

        List<Material> materials;

        if (e.IsFxMaterial())
        {
            materials = e.SetDissolveMaterial();
        }
        else
        {
            e.SetOriginalMaterial();
            yield break;
        }

        ExcludeOverlay(e, true);

        foreach (Material mat in materials)
        {
            if (e.IsFxDissolveMaterial())
            {
                StartCoroutine(MaterialCutOff(mat, e.Duration, 0, 1));
            }
            else if (e.IsFxStandardMaterial() || e.IsFxReverseDissolveMaterial())
            {
                StartCoroutine(MaterialCutOff(mat, e.Duration, 1, 0));
            }
            else
            {
                if (Enum.TryParse(e.Value, out ShaderUtils.IveBlendMode result))
                {
                    if (result == ShaderUtils.IveBlendMode.Ghost)
                    {
                        StartCoroutine(MaterialColor(mat, new Color(1, 1, 1, 0), e.Duration));
                    }
                    else if (result == ShaderUtils.IveBlendMode.Opaque)
                    {
                        StartCoroutine(MaterialColor(mat, new Color(1, 1, 1, 1), e.Duration));
                    }
                }
                else
                {
                    float[] values = (float[])Engine.setting.getValFromString("Vector", e.Value);
                    if (values.Length == 4)
                    {
                        StartCoroutine(MaterialColor(mat, new Color(values[0], values[1], values[2], values[3]), e.Duration));
                    }
                }
            }
        }

        yield return new WaitForSeconds(e.Duration);
        ExcludeOverlay(e, false);

        if (e.IsFxStandardMaterial() || e.IsFxReverseDissolveMaterial())
        {
            e.SetOriginalMaterial();
        }
    }

    /// <summary>
    /// Seek counterpart of the effect coroutine: the overlay is hidden only strictly inside the
    /// event; dissolve effects before the start and standard or reverse-dissolve effects after the
    /// end show the original material.
    /// </summary>
    private void CustomFxSet(GaldaNex.Event e, UnityEngine.Object component, float t)
    {
        if (!CustomFxFieldType(e, component))
        {
            return;
        }

        ExcludeOverlay(e, t > 0 && t < 1);

        List<Material> materials;

        if (e.IsFxDissolveMaterial())
        {
            if (t <= 0)
            {
                e.SetOriginalMaterial();
                return;
            }
            materials = e.SetDissolveMaterial();
        }
        else if (e.IsFxStandardMaterial() || e.IsFxReverseDissolveMaterial())
        {
            if (t >= 1)
            {
                e.SetOriginalMaterial();
                return;
            }
            materials = e.SetDissolveMaterial();
        }
        else
        {
            e.SetOriginalMaterial();
            return;
        }

        foreach (Material mat in materials)
        {
            if (e.IsFxMaterial())
            {
                // The cutoff follows progress, inverted for standard and reverse-dissolve.
                // Example: t 0.3 gives 0.7.
                float ValueToController = t;
                
                if (e.IsFxStandardMaterial() || e.IsFxReverseDissolveMaterial())
                {
                    ValueToController = (1 - t);
                }
                mat.SetFloat("_DissolveCutOff", ValueToController);
            }
            else
            {
                if (Enum.TryParse(e.Value, out ShaderUtils.IveBlendMode result))
                {
                    float alpha;
                    if (result == ShaderUtils.IveBlendMode.Ghost) alpha = 1 - t;
                    else alpha = t;
                    ShaderUtils.ChangeRenderMode(mat, ShaderUtils.IveBlendMode.Ghost);
                    MaterialColorEnd(mat, new Color(mat.color.r, mat.color.g, mat.color.b, alpha));
                }
                else
                {
                    float[] values = (float[])Engine.setting.getValFromString("Vector", e.Value);
                    if (values.Length == 4)
                    {
                        mat.color = new Color(values[0], values[1], values[2], values[3]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides (mode true) or shows the child named "Overlay" of movie and image items.
    /// </summary>
    private void ExcludeOverlay(GaldaNex.Event e, bool mode)
    {
        IVE_Item ive_Item = e.Object3d.GetComponent<IVE_Item>();
        if (ive_Item)
        {
            if (ive_Item.Item.type == GaldaNex.ItemType.MOVIE || ive_Item.Item.type == GaldaNex.ItemType.IMAGE)
            {
                Transform tr = e.Object3d.transform.Find("Overlay");
                if (tr)
                {
                    tr.gameObject.SetActive(!mode);
                }
            }
        }
    }

    /// <summary>
    /// Animates _DissolveCutOff from start to end over timeToFade seconds in transparent mode, then
    /// sets end exactly. Example: 1 to 0 over 2 s lowers it by deltaTime / 2 per fixed update until
    /// it has moved more than 1; zero length sets end at once.
    /// </summary>
    private IEnumerator MaterialCutOff(Material mat, float timeToFade, float start, float end)
    {
        if (!mat) yield break;

        if (timeToFade == 0)
        {
            mat.SetFloat("_DissolveCutOff", end);
            yield break;
        }

        ShaderUtils.ChangeRenderMode(mat, ShaderUtils.IveBlendMode.Transparent);

        float direction = start > end ? -1 : 1;
        float dist = Mathf.Abs(start - end);
        float time = start;
        float distDone = 0;
        while (distDone <= dist)
        {
            mat.SetFloat("_DissolveCutOff", time);
            yield return new WaitForFixedUpdate();
            time = time + direction * Time.deltaTime / timeToFade;
            distDone = Mathf.Abs(time - start);
        }
        mat.SetFloat("_DissolveCutOff", end);
    }

    /// <summary>
    /// Fades the colour linearly from the current colour to target over timeToFade seconds in Ghost
    /// mode, then applies the exact target.
    /// </summary>
    private IEnumerator MaterialColor(Material mat, Color target, float timeToFade)
    {
        ShaderUtils.ChangeRenderMode(mat, ShaderUtils.IveBlendMode.Ghost);

        if (timeToFade == 0)
        {
            MaterialColorEnd(mat, target);
            yield break;
        }

        Color origin = mat.color;
        float time = 0;
        while (time <= 1)
        {
            mat.color = new Color(origin.r + (target.r - origin.r) * time, origin.g + (target.g - origin.g) * time, origin.b + (target.b - origin.b) * time, origin.a + (target.a - origin.a) * time);
            yield return new WaitForFixedUpdate();
            time = time + Time.deltaTime / timeToFade;
        }
        MaterialColorEnd(mat, target);
    }

    /// <summary>
    /// A fully opaque target switches the material back to Opaque mode.
    /// </summary>
    private void MaterialColorEnd(Material mat, Color target)
    {
        mat.color = target;
        if (target.a == 1)
        {
            ShaderUtils.ChangeRenderMode(mat, ShaderUtils.IveBlendMode.Opaque);
        }
    }

    #endregion
}
