/*
 * Holds the license key string that Main passes to the licensing library at startup.
 */
namespace ComponentPro
{
    public static class LicenseKey
    {
        public const string Key = "{TrialLicenseKey}";
    }
}
