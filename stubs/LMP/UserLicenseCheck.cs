// Stand-in for the LMP licence asset's licence check (LMP_userlicensecheck.UserLicenseCheck). No licence
// server is reachable here (see LMP_variables): a reset clears the stored licence values and the new check
// is refused.
using UnityEngine;

namespace LMP_userlicensecheck
{
    public class UserLicenseCheck : MonoBehaviour
    {
        public void ResetLicense()
        {
            LicensePreferences.Reset();
            Debug.LogError("Licence check refused: the licence stand-in accepts no licence (server setting " + LMP_variables.ServerUrl + ")");
        }
    }
}
