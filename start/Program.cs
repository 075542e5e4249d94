using System;

namespace IVEStart
{
    // The start: does the host's part of a Unity run in one of three modes (see README).
    public static class Program
    {
        public static int Main(string[] args)
        {
            var mode = args.Length > 0 ? args[0] : "player";
            StandIn.Host.Mode = mode;
            // The commands are read whole first: Unity has no console input, and the programs it starts
            // (ffmpeg takes keys from its input) must not take them.
            var input = new System.IO.StringReader(Console.In.ReadToEnd());
            switch (mode)
            {
                case "player": return PlayerStart.Run(input);
                case "editor": return EditorStart.Run(input);
                case "licence-admin": return LicenceAdminStart.Run(input);
                default:
                    Console.Error.WriteLine("usage: Start.exe [player|editor|licence-admin] < commands");
                    return 2;
            }
        }
    }
}
