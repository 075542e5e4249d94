// Stand-in for InfiniteWheel.CurveConfig of the InfiniteWheel asset: the curve the wheel's items sit on,
// an ellipse of the given amplitudes (x across, y up, z in depth) with the selected item in front.
using UnityEngine;

namespace InfiniteWheel
{
    public class CurveConfig : MonoBehaviour
    {
        public float amplitud_x = 1f;
        public float amplitud_y;
        public float amplitud_z = 1f;
        public bool enableItemScale = true;
        public float minItemScale = 0.5f;

        /// <summary>Local position of an item at angle (radians, 0 = selected, in front).</summary>
        public Vector3 PointAt(float angle)
        {
            return new Vector3(amplitud_x * Mathf.Sin(angle), amplitud_y * Mathf.Sin(angle), amplitud_z * (1f - Mathf.Cos(angle)));
        }

        /// <summary>Item scale at angle: 1 in front, minItemScale at the back (1 everywhere when off).</summary>
        public float ScaleAt(float angle)
        {
            return enableItemScale ? Mathf.Lerp(minItemScale, 1f, (1f + Mathf.Cos(angle)) / 2f) : 1f;
        }

        /// <summary>Applies this configuration: the wheel on the same object places its items again.</summary>
        public void Setting()
        {
            var controller = transform.parent != null ? transform.parent.GetComponent<InfiniteWheelController>() : null;
            if (controller != null)
                controller.MoveByScroller(true);
        }
    }
}
