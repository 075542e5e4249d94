// Stand-in for the Crest ocean asset (namespaces Crest, Crest.Examples): the ocean's components, which
// the program only switches on and off (nothing is simulated or drawn).
using UnityEngine;

namespace Crest
{
    public class OceanRenderer : MonoBehaviour
    {
    }

    public class ShapeFFT : MonoBehaviour
    {
    }
}

namespace Crest.Examples
{
    /// <summary>Marks the Crest.Examples namespace, which the program names in a using line.</summary>
    internal static class ExamplesNamespace
    {
    }
}
