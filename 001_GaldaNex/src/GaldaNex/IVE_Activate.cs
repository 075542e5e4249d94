using UnityEngine;

namespace GaldaNex
{
    /// <summary>
    /// An object of the scene that events show and hide; Reset puts back the active state it had
    /// when it was registered.
    /// </summary>
    public class IVE_Activate
    {
        public GameObject g;
        private readonly bool initialState;

        public IVE_Activate(GameObject g)
        {
            this.g = g;
            if (g != null)
            {
                initialState = g.activeSelf;
            }
        }

        public bool IsValid()
        {
            return g != null;
        }

        public void Reset()
        {
            if (IsValid())
            {
                g.SetActive(initialState);
            }
        }
    }
}
