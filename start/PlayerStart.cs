using System;
using System.IO;
using UnityEngine;

namespace IVEStart
{
    // The start's player mode: sets up the scene's objects, then runs the commands through the stand-in's frame loop.
    public static class PlayerStart
    {
        public static int Run(TextReader commands)
        {
            Application.productName = "IVE_PLAYER";
            // Until the full player scene (issue 10): an object moved by the program's Tween, in FixedUpdate.
            var mover = new GameObject("Mover");
            Tween.ValueTo(mover, Vector3.zero, new Vector3(0, 0, 10), 0.1f,
                v => mover.transform.position = v,
                () => Debug.Log("Mover arrived at " + mover.transform.position));
            StandIn.Host.Run(commands);
            return StandIn.Host.HadError ? 1 : 0;
        }
    }
}
