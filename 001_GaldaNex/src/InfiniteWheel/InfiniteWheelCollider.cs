/*
 * Sends a mouse release over this collider, after a press on it, to the linked item's Action.
 */
using UnityEngine;

namespace InfiniteWheel
{
    public class InfiniteWheelCollider : MonoBehaviour
    {
        public InfiniteWheelItem ruletaItem;
        void OnMouseUpAsButton()
        {
            ruletaItem.Action();
        }
    }
}
