// Stand-in for Klak.Ndi.NdiFinder of the KlakNDI package: the NDI sources found on the network; none here.
using System.Collections.Generic;

namespace Klak.Ndi
{
    public static class NdiFinder
    {
        public static IEnumerable<string> sourceNames => new string[0];
    }
}
