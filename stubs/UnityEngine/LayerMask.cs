// Stand-in for UnityEngine.LayerMask: Unity's built-in layers plus the user layers of the project settings file
// 001_GaldaNex/ProjectSettings/Layers.txt (one "index name" a line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static Dictionary<int, string> layers;

        public int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

        static Dictionary<int, string> Layers
        {
            get
            {
                if (layers != null) return layers;
                layers = new Dictionary<int, string> { [0] = "Default", [1] = "TransparentFX", [2] = "Ignore Raycast", [4] = "Water", [5] = "UI" };
                var file = Path.Combine(Application.RepoRoot, "001_GaldaNex", "ProjectSettings", "Layers.txt");
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file))
                    {
                        var l = line.Trim();
                        var sp = l.IndexOf(' ');
                        if (l.StartsWith("#") || sp < 0 || !int.TryParse(l.Substring(0, sp), out var i) || i < 0 || i > 31) continue;
                        layers[i] = l.Substring(sp + 1).Trim();
                    }
                return layers;
            }
        }

        public static int NameToLayer(string layerName) => Layers.FirstOrDefault(p => p.Value == layerName).Value != null
            ? Layers.First(p => p.Value == layerName).Key : -1;

        public static string LayerToName(int layer) => Layers.TryGetValue(layer, out var n) ? n : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                var i = NameToLayer(n);
                if (i >= 0) mask |= 1 << i;
            }
            return mask;
        }
    }
}
