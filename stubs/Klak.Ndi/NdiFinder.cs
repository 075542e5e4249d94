// Stand-in for Klak.Ndi.NdiFinder of the KlakNDI package: the NDI sources found on the network. There are
// none, unless the setting IVE_NDI_SOURCES (an environment variable) names some, separated by ';'.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Klak.Ndi
{
    public static class NdiFinder
    {
        public static IEnumerable<string> sourceNames => (Environment.GetEnvironmentVariable("IVE_NDI_SOURCES") ?? "")
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim()).Where(name => name.Length > 0);
    }
}
