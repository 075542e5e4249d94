/*
 * Holds one timeline track: the events for one item and type, plus an optional movie, overlay and
 * audio clip. The query methods scan the event list linearly by start and end times, so they do
 * not depend on the list being sorted, though OrderByTime can sort it. Format groups link overlay
 * events that touch end-to-start with the same text, so that text edits and time shifts made
 * through one event reach the whole group. ResetApplyOn detaches event movies and then resets or
 * pauses the track movie.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GaldaNex
{
    public class Track
    {
        public string Item = "";
        public TrackType Type;
        public List<Event> Events = new List<Event>();

        public IVE_Movie IVE_Movie;
        public GameObject IVE_MovieGameObject;

        public OverlayTrack TrackOverlay;

        public AudioClip AudioClip;

        /// <summary>
        /// Two tracks count as the same here when type and item match; events, movie and audio are
        /// not compared, unlike Equals.
        /// </summary>
        public bool ItIsMe(Track t)
        {
            if (t.Type == Type && t.Item == Item)
                return true;

            return false;

        }
        public bool ItIsMe(TrackType type, string item)
        {
            if (Type == type && Item == item)
                return true;

            return false;

        }
        /// <summary>
        /// Returns the last path segment of Item with surrounding spaces trimmed; both separator
        /// styles split, and empty entries are dropped so a trailing separator is ignored, e.g.
        /// "clips/intro/a.mp4/" gives "a.mp4".
        /// </summary>
        public string SimpleItemName()
        {
            string[] Splits = Item.Split(new char[] { Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            return Splits[Splits.Length - 1].Trim();
        }
        // ORDER BY
        public void OrderByTime()
        {
            // Events with the same start are ordered so the one ending later comes first.
            Events = Events.OrderBy(o => o.StartTime)
                 .ThenByDescending(x => x.EndTime).ToList();
        }


        public Event EventRange(float t)
        {
            // Returns the first event in list order whose closed range [StartTime, EndTime]
            // contains t, so overlapping events resolve to whichever sits earlier in the list.
            var evt = Events.Find(x => x.StartTime <= t && x.EndTime >= t);

            return evt;
        }
        /// <summary>
        /// Finds the nearest start after current. An event that starts at the same time but lasts
        /// longer is also a candidate, and it wins over any strictly later event because its start
        /// is smaller than theirs.
        /// </summary>
        public Event EventAfter(Event current)
        {
            Event evtBefore = null;
            float start = float.MaxValue;
            foreach (var evt in Events)
            {
                if (evt.ItIsMe(current)) continue;

                if (evt.StartTime > current.StartTime && evt.StartTime < start)
                {
                    evtBefore = evt;
                    start = evt.StartTime;
                }
                else if (evt.StartTime == current.StartTime && evt.StartTime < start && evt.Duration > current.Duration)
                {
                    evtBefore = evt;
                    start = evt.StartTime;
                }
            }

            return evtBefore;
        }
        public Event EventAfter(float time)
        {
            // The sentinel start of float.MaxValue stands for "nothing found"; only events
            // starting strictly after time can replace it.
            Event evtAfter = new Event { StartTime = float.MaxValue };
            foreach (var evt in Events)
            {
                if (evt.StartTime > time && evt.StartTime < evtAfter.StartTime)
                {
                    evtAfter = evt;
                }
            }

            if (evtAfter.StartTime >= float.MaxValue)
                return null;

            return evtAfter;
        }
        /// <summary>
        /// Picks the event whose end is latest while not passing current's start, e.g. ends 2 and 4
        /// before a start of 5 give the event ending at 4.
        /// </summary>
        public Event EventBefore(Event current)
        {
            Event evtBefore = null;
            float end = -1;
            foreach (var evt in Events)
            {
                if (evt.ItIsMe(current)) continue;

                if (evt.EndTime <= current.StartTime && evt.EndTime > end)
                {
                    evtBefore = evt;
                    end = evt.EndTime;
                }
            }

            return evtBefore;
        }
        public Event EventBefore(float time)
        {
            // The sentinel end of -1 stands for "nothing found"; a chosen event ending at 0 or
            // earlier is also reported as null by the check below.
            Event evtBefore = new Event { EndTime = -1 };
            foreach (var evt in Events)
            {
                if (evt.EndTime < time && evt.EndTime > evtBefore.EndTime)
                {
                    evtBefore = evt;
                }
            }

            if (evtBefore.EndTime <= 0)
                return null;

            return evtBefore;
        }
        /// <summary>
        /// Steps back one event at a time, each time asking for the event that ended before the
        /// previous one's start, until the type matches or nothing is left; e.g. a search from 10
        /// that finds a wrong-typed event at 6–8 searches again from 6.
        /// </summary>
        public Event EventBefore(float time, EventType type)
        {
            Event ev = EventBefore(time);
            while (ev != null)
            {
                if (ev.Type == type)
                    break;

                ev = EventBefore(ev.StartTime);
            }

            return ev;
        }
        public Event EventBefore(Event current, EventType type)
        {

            // Only events of the type that start before current are considered, and null is
            // returned when none is found or the result has the same EventIndex as current.
            Event ev = null;
            foreach (var evt in Events)
            {
                if (evt.Type != type)
                    continue;

                if ((ev == null || evt.StartTime > ev.StartTime) && evt.StartTime < current.StartTime)
                {
                    ev = evt;
                }
            }

            if (ev == null || ev.EventIndex == current.EventIndex)
                return null;

            return ev;
        }

        /// <summary>
        /// A placeholder of type Undefined marks "not found"; if no event of the type exists, the
        /// placeholder survives and null is returned.
        /// </summary>
        public Event FirstEvent(EventType type)
        {
            Event ev = new Event { Type = EventType.Undefined };
            float start = float.MaxValue;
            foreach (var evt in Events)
            {
                if (evt.Type != type) continue;

                if (evt.StartTime < start)
                {
                    ev = evt;
                    start = evt.StartTime;
                }
            }

            if (ev.Type != type)
                return null;

            return ev;
        }


        // Format Group
        public void UnsetFromatGroup()
        {
            foreach (var evt in Events)
                evt.Format.Group = new List<Event>();
        }
        /// <summary>
        /// Only overlay tracks build groups: events with the same text whose end meets the changed
        /// event's start, or whose start meets its end, join it, and the changed event is added
        /// last. An out-of-range index leaves everything unchanged.
        /// </summary>
        public void SetFormatGroup(int index)
        {
            if (Events.Count <= index) return;

            Event evtChanged = Events[index];
            List<Event> Group = new List<Event>();

            if (Type == TrackType.Overlay)
            {
                for (int i = 0; i < Events.Count; i++)
                {
                    if (i != index)
                    {
                        Event evt = Events[i];
                        if (evtChanged.StartTime == evt.EndTime && evtChanged.Overlay.Text == evt.Overlay.Text)
                        {
                            Group.Add(evt);
                        }
                        else if (evtChanged.EndTime == evt.StartTime && evtChanged.Overlay.Text == evt.Overlay.Text)
                        {
                            Group.Add(evt);
                        }
                    }
                }
            }

            if (Group.Count > 0)
            {
                Group.Add(evtChanged);

                foreach (var evt in Group)
                {
                    // A member keeps its existing group when that group is at least as large, so a
                    // wider chain found earlier is not replaced by a smaller one; each member gets
                    // its own copy of the list.
                    if (evt.Format.Group.Count < Group.Count)
                        evt.Format.Group = new List<Event>(Group);
                }
            }
        }

        // THIS IS ONLY FOR TEXTS
        public void UpdateFormatGroup(Event evt)
        {
            // Copies the event's overlay text to every member of its group; other track types are
            // left unchanged.
            if (Type == TrackType.Overlay)
            {
                foreach (var groupEvt in evt.Format.Group)
                {
                    groupEvt.Overlay.Text = evt.Overlay.Text;
                }
            }
        }
        public void ShiftFormatGroup(Event evt)
        {
            // The shift amount comes from the given event only, and each group member's pending
            // shift is cleared after it moves, including the given event's own when it is in its
            // group.
            float timeShift = evt.Format.ToBeShiftedBy;
            if (timeShift == 0) return;

            foreach (var groupEvt in evt.Format.Group)
            {
                Shift(groupEvt, timeShift);
                groupEvt.Format.ToBeShiftedBy = 0;
            }
        }

        /// <summary>
        /// Moves both ends by the same delta, so the duration stays the same.
        /// </summary>
        private void Shift(Event e, float delta)
        {
            e.StartTime += delta;
            e.EndTime += delta;
        }


        // IVE MOVIE
        public void ResetApplyOn(bool IVE_MovieReset, bool SetState)
        {
            if (IVE_Movie != null)
            {
                if (Events.Count > 0)
                {
                    // The first event keeps its movie attachment only when the track movie applies
                    // on the object and that event starts at 0; every later event is always
                    // detached.
                    if (!IVE_Movie.OriginalMovie.applyOnObject || Events[0].StartTime > 0)
                    {
                        Events[0].Movie.RemoveFromObject();
                    }

                    for (int i = 1; i < Events.Count; i++)
                    {
                        Events[i].Movie.RemoveFromObject();
                    }
                }

                // After detaching, the track movie is either reset with the given state flag or
                // just paused.
                if (IVE_MovieReset)
                {
                    IVE_Movie.ResetApplyOn(SetState);
                }
                else
                {
                    IVE_Movie.Pause();
                }
            }
        }


        /// <summary>
        /// Tracks are equal when item, type, movie URL, the audio clip (checked only when this
        /// track has one) and every event in the same list order all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            Track track = obj as Track;
            if (track == null)
                return false;

            if (Item != track.Item || Type != track.Type)
            {
                return false;
            }

            // A movie on this track but none on the other makes them unequal before the URLs are
            // compared.
            if (IVE_Movie && !track.IVE_Movie)
            {
                return false;
            }
            else if (IVE_Movie && IVE_Movie.MoviePlayer.url != track.IVE_Movie.MoviePlayer.url)
            {
                return false;
            }


            if (AudioClip != null)
            {

                if (!AudioClip.Equals(track.AudioClip))
                {
                    return false;
                }
            }

            if (Events.Count() != track.Events.Count())
            {
                return false;
            }
            else
            {
                for (int i = 0; i < Events.Count(); i++)
                {
                    if (!Events[i].Equals(track.Events[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        // override object.GetHashCode
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
