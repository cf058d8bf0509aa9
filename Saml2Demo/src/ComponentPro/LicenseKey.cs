/*
 * Holds the license key string that Main passes to LicenseManager.SetLicenseKey before any SAML
 * work.
 */
namespace ComponentPro
{
  public static class LicenseKey
  {
    public const string Key = "{TrialLicenseKey}";
  }
}
