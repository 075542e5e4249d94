/*
 * Holds a serializable group of events and derives three values from it: the member that starts
 * earliest, the earliest start time, and the span from the earliest start to the latest end.
 * ToBeShiftedBy and CanBeEdited are plain data with no logic here.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
namespace GaldaNex
{
    [Serializable]
    public class EventFormat
    {

        public float ToBeShiftedBy;
        public bool CanBeEdited;
        public List<Event> Group = new List<Event>();
        public bool HasGroup { get { return Group.Count > 0; } }
        public Event GroupFirst()
        {
            if (!HasGroup)
            {
                return null;
            }

            Event first = Group[0];
            // The scan starts at index 1 because Group[0] is the seed. The comparison is strict,
            // so on a tie the earlier list entry is kept.
            for (int i = 1; i < Group.Count; i++)
            {
                if (Group[i].StartTime < first.StartTime)
                {
                    first = Group[i];
                }
            }
            return first;
        }
        public float GroupStart()
        {
            // On an empty group nothing lowers this seed, so the method returns float.MaxValue,
            // whereas GroupDuration returns 0 in that case.
            float startTime = float.MaxValue;
            foreach (Event evt in Group)
            {
                if (evt.StartTime < startTime)
                {
                    startTime = evt.StartTime;
                }
            }
            return startTime;
        }
        public float GroupDuration()
        {

            if (!HasGroup)
            {
                return 0;
            }

            float duration;
            float start = float.MaxValue;
            float end = float.MinValue;
            foreach (Event evt in Group)
            {
                if (evt.StartTime < start)
                {
                    start = evt.StartTime;
                }
                if (evt.EndTime > end)
                {
                    end = evt.EndTime;
                }
            }
            // Example: events 2–5 and 4–9 give start 2, end 9 and duration 7. Gaps between events
            // count toward the span.
            duration = end - start;
            return duration;
        }


    }
}
