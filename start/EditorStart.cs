using System.IO;
using System.Reflection;

namespace IVEStart
{
    // The start's editor mode: the Unity Editor host of 002_PelneRix (its Assets folder is
    // 002_PelneRix/Assets). The [InitializeOnLoad] constructors run, then the commands of the run
    // (menu PATH, select NAME, frames N, the UI commands) drive the editor.
    public static class EditorStart
    {
        public static int Run(TextReader commands)
        {
            StandIn.EditorHost.Start(Assembly.Load("IVE"));
            StandIn.Host.Run(commands);
            return StandIn.Host.HadError ? 1 : 0;
        }
    }
}
