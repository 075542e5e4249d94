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
            switch (mode)
            {
                case "player": return PlayerStart.Run(Console.In);
                case "editor": return EditorStart.Run(Console.In);
                case "licence-admin": return LicenceAdminStart.Run(Console.In);
                default:
                    Console.Error.WriteLine("usage: Start.exe [player|editor|licence-admin] < commands");
                    return 2;
            }
        }
    }
}
