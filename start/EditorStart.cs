using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace IVEStart
{
    // The start's editor mode: the Unity Editor host of 002_PelneRix. The project's Assets folder is
    // 002_PelneRix/Assets; the [InitializeOnLoad] constructors run, then the commands of the run
    // (menu PATH, select NAME, frames N, the UI commands) drive the editor.
    public static class EditorStart
    {
        public static int Run(TextReader commands)
        {
            Application.dataPath = Path.Combine(ProjectRoot(), "002_PelneRix", "Assets");
            Application.productName = "002_PelneRix";
            StandIn.EditorHost.Start(Assembly.Load("IVE"));
            StandIn.Host.Run(commands);
            return StandIn.Host.HadError ? 1 : 0;
        }

        // The repository root: the nearest folder above the start (or else the current directory) that holds 002_PelneRix.
        static string ProjectRoot()
        {
            foreach (var start in new[] { AppDomain.CurrentDomain.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "002_PelneRix")))
                        return dir.FullName;
            return Directory.GetCurrentDirectory();
        }
    }
}
