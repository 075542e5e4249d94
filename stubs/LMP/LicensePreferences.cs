// Stand-in for the LMP licence asset's stored licence values (global LicensePreferences.PrefValues). No
// check has passed here, so the next check is due today.
using System;

public static class LicensePreferences
{
    public class Values
    {
        public DateTime NextChecked = DateTime.Today;
    }

    public static Values PrefValues { get; private set; } = new Values();

    internal static void Reset() => PrefValues = new Values();
}
