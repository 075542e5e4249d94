// Type lookup by name across the loaded assemblies (the program's IVE.dll and the stand-ins), for the
// prefab loader and ScriptableObject.CreateInstance(string). Not part of Unity's API.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StandIn
{
    public static class Types
    {
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();

        /// <summary>A type by full name ("Ns.Type", "Outer+Inner") or, failing that, by simple name.</summary>
        public static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (cache.TryGetValue(name, out var t)) return t;
            var all = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } })
                .ToList();
            t = all.FirstOrDefault(x => x.FullName == name)
                ?? all.FirstOrDefault(x => x.FullName?.Replace('+', '.') == name)
                ?? all.FirstOrDefault(x => x.Name == name && typeof(UnityEngine.Object).IsAssignableFrom(x))
                ?? all.FirstOrDefault(x => x.Name == name);
            if (t == null)
                foreach (var a in new[] { "IVE" })
                    try { t = System.Reflection.Assembly.Load(a).GetTypes().FirstOrDefault(x => x.FullName == name || x.Name == name); }
                    catch (Exception) { }
            return cache[name] = t;
        }
    }
}
