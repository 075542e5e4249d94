// Stand-in for UnityEditor.Search.SearchUtils: the hierarchy path of a scene object.
using UnityEngine;

namespace UnityEditor.Search
{
    public static class SearchUtils
    {
        /// <summary>"/Root/Child/Leaf" for a GameObject or a component of it; the name for any other object.</summary>
        public static string GetObjectPath(Object obj)
        {
            var transform = obj is GameObject go ? go.transform : (obj as Component)?.transform;
            if (transform == null) return obj != null ? obj.name : "";
            var path = "";
            for (; transform != null; transform = transform.parent)
                path = "/" + transform.name + path;
            return path;
        }
    }
}
