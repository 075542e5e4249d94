// Stand-in for UnityEngine.Scripting.PreserveAttribute (a hint to the code stripper; nothing here).
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class PreserveAttribute : Attribute { }
}
