/*
 * Holds lists shared across the tool and builds a slash path for a GameObject by walking up its
 * parents.
 */
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

namespace PelneRix
{
    internal static class Shared
    {
        public static List<string> PredefinedBundles = new List<string> { Define.BundleGroupNone, Define.BundleGroupScene, Define.BundleGroupObject };

        public static List<GameObject> UnityObjectList = new List<GameObject>();

        /// <summary>
        /// A child "Sun" under the root "Lights" gives "/Lights/Sun". The path always starts with a
        /// slash and does not include the scene name.
        /// </summary>
        public static string GetGameObjectPath(GameObject obj)
        {
            string path = "/" + obj.name;
            while (obj.transform.parent != null)
            {
                obj = obj.transform.parent.gameObject;
                path = "/" + obj.name + path;
            }
            return path;
        }
    }
}
