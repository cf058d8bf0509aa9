/*
 * Holds the license key string that the demo registers at startup.
 */
namespace ComponentPro
{
    public static class LicenseKey
    {
        public const string Key = "{TrialLicenseKey}";
    }
}
