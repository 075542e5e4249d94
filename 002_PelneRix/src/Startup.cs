/*
 * Loads the saved settings each time the editor loads scripts.
 */
using UnityEditor;

namespace PelneRix
{
    [InitializeOnLoad]
    public class Startup
    {
        static Startup()
        {
            Settings.Init();
        }
    }
}
