using System;

namespace IVEStart
{
    // The start: does the host's part of a Unity run (see README).
    public static class Program
    {
        public static int Main(string[] args)
        {
            var mode = args.Length > 0 ? args[0] : "player";
            Console.Error.WriteLine($"IVE start: mode '{mode}' is not available yet in this build.");
            return 2;
        }
    }
}
