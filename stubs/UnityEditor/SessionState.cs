// Stand-in for UnityEditor.SessionState: values kept for the editor session (in memory).
using System.Collections.Generic;

namespace UnityEditor
{
    public static class SessionState
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void SetString(string key, string value) => strings[key] = value;

        public static string GetString(string key, string defaultValue) =>
            strings.TryGetValue(key, out var value) ? value : defaultValue;
    }
}
