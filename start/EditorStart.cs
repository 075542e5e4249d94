using System;
using System.IO;

namespace IVEStart
{
    // The start's editor mode.
    public static class EditorStart
    {
        public static int Run(TextReader commands)
        {
            Console.Error.WriteLine("IVE start: the editor mode is not available yet in this build.");
            return 2;
        }
    }
}
