// Stand-in for UnityEditor.InitializeOnLoadAttribute: the editor host runs the static constructor
// of every class marked with it when the editor starts.
using System;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InitializeOnLoadAttribute : Attribute
    {
    }
}
