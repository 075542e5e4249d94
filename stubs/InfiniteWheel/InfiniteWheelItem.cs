// Stand-in for InfiniteWheel.InfiniteWheelItem of the InfiniteWheel asset, as the program extends it:
// an item of the wheel, its body and collider objects and the program's item it shows (itemIve, a GaldaNex.Item,
// which this assembly cannot name, hence dynamic).
using System;
using UnityEngine;

namespace InfiniteWheel
{
    public class InfiniteWheelItem : MonoBehaviour
    {
        public GameObject itemBody;
        public Component itemCollider;
        public dynamic itemIve;

        /// <summary>Raised when the item is clicked (its collider calls Action).</summary>
        public static event Action<InfiniteWheelItem> Clicked;

        public void Action()
        {
            Clicked?.Invoke(this);
        }
    }
}
