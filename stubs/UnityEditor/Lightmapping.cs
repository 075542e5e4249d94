// Stand-in for UnityEditor.Lightmapping: holds the scene's lighting settings; nothing is baked.
using UnityEngine;

namespace UnityEditor
{
    public static class Lightmapping
    {
        public static LightingSettings lightingSettings { get; set; }
    }
}
