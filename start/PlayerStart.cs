using System;
using System.IO;

namespace IVEStart
{
    // The start's player mode.
    public static class PlayerStart
    {
        public static int Run(TextReader commands)
        {
            Console.Error.WriteLine("IVE start: the player mode is not available yet in this build.");
            return 2;
        }
    }
}
