// Stand-in for UnityEditor.EditorUtility: the dialog and the folder picker print their caption and
// text, and take the queued `answer` / `file` of the run (StandIn.Host). CompressTexture sets the texture's format.
using StandIn;
using UnityEngine;

namespace UnityEditor
{
    public static class EditorUtility
    {
        /// <summary>True for the ok button; a queued no/cancel picks the cancel button when there is one.</summary>
        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            Host.Print($"dialog: {title}");
            foreach (var line in (message ?? "").Replace("\r\n", "\n").Split('\n'))
                Host.Print("  " + line);
            var answer = Host.NextAnswer("ok");
            bool result = string.IsNullOrEmpty(cancel) || answer == "yes" || answer == "ok";
            Host.Print(string.IsNullOrEmpty(cancel)
                ? $"  [{ok}] -> {ok}"
                : $"  [{ok}] [{cancel}] -> {(result ? ok : cancel)}");
            return result;
        }

        /// <summary>The queued folder, or an empty string when the picker is cancelled.</summary>
        public static string OpenFolderPanel(string title, string folder, string defaultName)
        {
            Host.Print($"folder picker: {title}" + (string.IsNullOrEmpty(folder) ? "" : $" ({folder})"));
            var path = Host.NextFile();
            Host.Print("  -> " + (path ?? "cancel"));
            return path ?? "";
        }

        public static void CompressTexture(Texture2D texture, TextureFormat format, TextureCompressionQuality quality) =>
            texture.format = format;
    }
}
