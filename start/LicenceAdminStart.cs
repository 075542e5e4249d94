using System;
using System.IO;

namespace IVEStart
{
    // The start's licence-admin mode.
    public static class LicenceAdminStart
    {
        public static int Run(TextReader commands)
        {
            Console.Error.WriteLine("IVE start: the licence-admin mode is not available yet in this build.");
            return 2;
        }
    }
}
