// Stand-in for the vendor's licensing (ComponentPro.Licensing.Saml), which can't be had here.
// It keeps the key it is given and grants nothing: it makes no key and adds no check.
using System;

namespace ComponentPro.Licensing.Saml
{
    public static class LicenseManager
    {
        private static string _licenseKey;

        public static void SetLicenseKey(string licenseKey)
        {
            _licenseKey = licenseKey;
        }
    }

    /// <summary>What the vendor's licensing throws for a missing or invalid licence.</summary>
    public class UltimateLicenseException : Exception
    {
        public UltimateLicenseException(string message) : base(message)
        {
        }
    }
}
