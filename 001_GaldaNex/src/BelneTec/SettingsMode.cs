/*
 * Two modes; a new Legend or PieSetting starts at DEFAULT, the first.
 */
namespace BelneTec
{
    public enum SettingsMode
    {
        DEFAULT,
        CUSTOM
    }
}
