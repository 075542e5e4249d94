// Stand-in for Klak.Ndi.NdiReceiver of the KlakNDI package: the NDI source it would receive from; no
// NDI source exists here, so nothing is received.
using UnityEngine;

namespace Klak.Ndi
{
    public class NdiReceiver : MonoBehaviour
    {
        public string ndiName = "";
    }
}
