// Stand-in for Klak.Ndi.NdiReceiver of the KlakNDI package: the NDI source it would receive from; nothing
// is received here.
using UnityEngine;

namespace Klak.Ndi
{
    public class NdiReceiver : MonoBehaviour
    {
        public string ndiName = "";
    }
}
