using System;
using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// How a carousel item comes to the foreground when it is detached: offsets from its place,
    /// the arc of its path and the time the animation takes.
    /// </summary>
    [Serializable]
    public class Foreground
    {
        public Vector3 offsetPos = Vector3.zero;
        public Vector3 offsetRot = Vector3.zero;
        public Vector3 offsetScale = Vector3.one;
        public Vector3 arc = Vector3.zero;
        public float animationTime = 1f;

        public void CopyFrom(Foreground other)
        {
            if (other == null)
            {
                return;
            }
            offsetPos = other.offsetPos;
            offsetRot = other.offsetRot;
            offsetScale = other.offsetScale;
            arc = other.arc;
            animationTime = other.animationTime;
        }

        public override bool Equals(object obj)
        {
            Foreground other = obj as Foreground;
            if (other == null)
            {
                return false;
            }
            return offsetPos == other.offsetPos && offsetRot == other.offsetRot && offsetScale == other.offsetScale &&
                arc == other.arc && animationTime == other.animationTime;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
