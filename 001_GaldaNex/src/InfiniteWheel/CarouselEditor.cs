/*
 * While enabled, mouse drags change the amplitude of the attached scroll. A left-button drag
 * changes X by horizontal movement, a middle-button drag changes Y by vertical movement, and a
 * right-button drag changes Z by horizontal movement. scroll must be assigned before the first
 * click.
 */
using UnityEngine;

namespace InfiniteWheel
{
    using Random = System.Random;
    public class CarouselEditor : MonoBehaviour
    {
        [Range(0.0005f, 0.05f)]
        public float ScalingFactor = 0.005f;
        private Vector3 startingPoint = Vector3.zero;
        private Vector3 startingAmplitud = Vector3.zero;
        private Vector3 Amplitud = Vector3.zero;
        public IVE_InfiniteWheelScroll scroll;
        bool scaling = false;

        void Update()
        {
            #region Mouse Input

            if (Input.GetMouseButtonDown(0))
            {
                AmplitudStart();
            }
            if (Input.GetMouseButton(0))
            {
                AmplitudUpdate("X");
            }
            if (Input.GetMouseButtonUp(0))
            {
                AmplitudEnd();
            }
            if (Input.GetMouseButtonDown(2))
            {
                AmplitudStart();
            }
            if (Input.GetMouseButton(2))
            {
                AmplitudUpdate("Y");
            }
            if (Input.GetMouseButtonUp(2))
            {
                AmplitudEnd();
            }
            if (Input.GetMouseButtonDown(1))
            {
                AmplitudStart();
            }
            if (Input.GetMouseButton(1))
            {
                AmplitudUpdate("Z");
            }
            if (Input.GetMouseButtonUp(1))
            {
                AmplitudEnd();
            }
            #endregion
        }

        public void AmplitudStart()
        {
            // The press position and the amplitude at that moment form the baseline for every
            // update until the button is released. Pressing another button starts a new baseline.
            startingPoint = Input.mousePosition;
            startingAmplitud = scroll.GetAmplitud();
            scaling = true;
        }

        public void AmplitudEnd()
        {
            // Releasing any of the three buttons stops scaling, so a button still held does
            // nothing until it is pressed again.
            scaling = false;
        }

        public void AmplitudUpdate(string axes)
        {
            if (!scaling)
                return;

            // The offset is always measured from the press point, not from the previous frame, so
            // holding the mouse still gives a stable value. For example, with ScalingFactor 0.005,
            // moving 200 pixels right with the left button adds 1.0 to the starting X amplitude.
            Vector3 newAmp = startingAmplitud;
            switch (axes)
            {
                case "X":
                    newAmp.x += (Input.mousePosition.x - startingPoint.x) * ScalingFactor;
                    break;
                case "Y":
                    newAmp.y += (Input.mousePosition.y - startingPoint.y) * ScalingFactor;
                    break;
                case "Z":
                    newAmp.z += (Input.mousePosition.x - startingPoint.x) * ScalingFactor;
                    break;
            }
            scroll.SetAmplitud(newAmp);
        }
    }
}
