// Stand-in for InfiniteWheel.InfiniteWheelController of the InfiniteWheel asset: its items sit on the
// curve of premadeWheelConfig, one step (1 / items.Count of a turn) apart. offset moves toward
// offset_destination, one step every SecondsPerStep; the item at offset (Count - index) steps is selected.
using System.Collections.Generic;
using UnityEngine;

namespace InfiniteWheel
{
    public class InfiniteWheelController : MonoBehaviour
    {
        public List<InfiniteWheelItem> items = new List<InfiniteWheelItem>();
        public CurveConfig premadeWheelConfig;
        public float offset;
        public float offset_destination;
        public int currentIndex;
        public float SecondsPerStep = 0.25f;
        public bool EvaluateCollider = true;

        public float StepSpace()
        {
            return items.Count > 0 ? 1f / items.Count : 1f;
        }

        /// <summary>Takes the items as they are now: the selection stays in range, the items are placed.</summary>
        public void Init()
        {
            if (items.Count == 0)
                currentIndex = 0;
            else
                currentIndex = ((currentIndex % items.Count) + items.Count) % items.Count;
            offset = offset_destination = StepSpace() * (items.Count - currentIndex);
            MoveByScroller(true);
        }

        /// <summary>Places the items at the current offset; at rest (or when ended) it sets the selected item.</summary>
        public void MoveByScroller(bool ended)
        {
            int count = items.Count;
            if (count == 0)
                return;
            float steps = offset / StepSpace();
            if (ended || offset == offset_destination)
            {
                int index = Mathf.RoundToInt(count - steps) % count;
                currentIndex = index < 0 ? index + count : index;
            }
            for (int i = 0; i < count; i++)
            {
                InfiniteWheelItem item = items[i];
                if (item == null)
                    continue;
                float angle = (i - (count - steps)) * 2f * Mathf.PI / count;
                if (premadeWheelConfig != null)
                {
                    item.transform.localPosition = premadeWheelConfig.PointAt(angle);
                    item.transform.localScale = Vector3.one * premadeWheelConfig.ScaleAt(angle);
                }
            }
        }

        protected void Update()
        {
            if (offset == offset_destination)
                return;
            float rate = SecondsPerStep > 0 ? StepSpace() / SecondsPerStep : float.MaxValue;
            offset = Mathf.MoveTowards(offset, offset_destination, rate * Time.deltaTime);
            MoveByScroller(offset == offset_destination);
        }
    }
}
