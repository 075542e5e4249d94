// Stand-in for InfiniteWheel.InfiniteWheelMouseScroll of the InfiniteWheel asset: turns its wheel
// (wheelController, on the same object) by whole items.
using UnityEngine;

namespace InfiniteWheel
{
    public class InfiniteWheelMouseScroll : MonoBehaviour
    {
        InfiniteWheelController controller;

        public InfiniteWheelController wheelController
        {
            get
            {
                if (controller == null)
                    controller = GetComponent<InfiniteWheelController>();
                return controller;
            }
            set => controller = value;
        }

        public bool MoveLeft(int itensToMove = 1)
        {
            wheelController.offset_destination -= itensToMove * wheelController.StepSpace();
            return wheelController.offset_destination != wheelController.offset;
        }

        public bool MoveRight(int itensToMove = 1)
        {
            wheelController.offset_destination += itensToMove * wheelController.StepSpace();
            return wheelController.offset_destination != wheelController.offset;
        }
    }
}
