// Stand-in for UnityEditor.Editor: the base of custom inspectors; the program only derives from it.
using UnityEngine;

namespace UnityEditor
{
    public class Editor : ScriptableObject
    {
    }
}
