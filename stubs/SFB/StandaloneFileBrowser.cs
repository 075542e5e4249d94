// Stand-in for the SFB StandaloneFileBrowser asset (namespace SFB): the file, folder and save pickers print
// their title and filters and return the path queued with the `file` command; a bare `file` or nothing
// queued is a cancel (an empty array, or an empty string for SaveFilePanel).
using System.Linq;
using StandIn;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
            => OpenFilePanel(title, directory, Filters(extension), multiselect);

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
            => Paths(Show("Open file", title, extensions));

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
            => Paths(Show("Open folder", title, null));

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
            => SaveFilePanel(title, directory, defaultName, Filters(extension));

        public static string SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
            => Show("Save file", title, extensions) ?? "";

        static ExtensionFilter[] Filters(string extension)
            => string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) };

        static string[] Paths(string path) => path == null ? new string[0] : new[] { path };

        static string Show(string kind, string title, ExtensionFilter[] filters)
        {
            Host.Print($"{kind}: {title}");
            foreach (var filter in filters ?? new ExtensionFilter[0])
            {
                var patterns = string.Join(", ", filter.Extensions.Select(e => "*." + e));
                Host.Print(string.IsNullOrEmpty(filter.Name) ? $"Filter: {patterns}" : $"Filter: {filter.Name} ({patterns})");
            }
            return Host.NextFile();
        }
    }
}
