/*
 * Holds the package GUID strings as public constants and looks them up by constant name at run
 * time. The package classes use the constants directly in their Guid attributes. ByName builds a
 * name-to-value dictionary by reflection on first use and then answers later calls from it.
 */
using System.Collections.Generic;
using System.Reflection;

namespace ComponentPro
{
    static class VsPackageIds
    {
        public const string FtpPackage = "e79bade7-6755-466f-9788-3d8243bd0001";
        public const string SftpPackage = "a79bade7-6755-466f-9788-3d8243bd0002";
        public const string TemplateEnginePackage = "e79bade7-6755-466f-9788-3d8243bd0003";
        public const string MailPackage = "e79bade7-6755-466f-9788-3d8243bd0004";
        public const string BounceInspectorPackage = "e79bade7-6755-466f-9788-3d8243bd0005";
        public const string NetkitPackage = "a79bade7-6755-466f-9788-3d8243bd0006";
        public const string EmailValidatorPackage = "e79bade7-6755-466f-9788-3d8243bd0007";
        public const string ExcelPackage = "e79bade7-6755-466f-9788-3d8243bd0008";
        public const string PdfPackage = "e79bade7-6755-466f-9788-3d8243bd0009";
        public const string PdfViewerPackage = "e79bade7-6755-466f-9788-3d8243bd000a";
        public const string SamlPackage = "e79bade7-6755-466f-9788-3d8243bd000b";
        public const string TerminalPackage = "a79bade7-6755-466f-9788-3d8243bd000c";
        public const string WordPackage = "e79bade7-6755-466f-9788-3d8243bd000d";
        public const string ZipPackage = "a79bade7-6755-466f-9788-3d8243bd000e";
        public const string SftpServerPackage = "a79bade7-6755-466f-9788-3d8243bd000f";
        public const string FtpExpertPackage = "e79bade7-6755-466f-9788-3d8243bd1001";
        public const string DocExpertPackage = "e79bade7-6755-466f-9788-3d8243bd1002";
        public const string NetworkExpertPackage = "e79bade7-6755-466f-9788-3d8243bd1004";
        public const string MailExpertPackage = "e79bade7-6755-466f-9788-3d8243bd1005";
        public const string StudioPackage = "e79bade7-6755-466f-9788-3d8243bd1003";

        /// <summary>
        /// Stays null until the first ByName call and is cached after that. It is private, so the
        /// reflection scan never picks it up.
        /// </summary>
        private static Dictionary<string, string> _ids;

        /// <summary>
        /// Given a constant's name, such as "FtpPackage", returns its GUID string. An unknown name
        /// gives null, and the lookup is case-sensitive.
        /// </summary>
        public static string ByName(string name)
        {
            string id;

            if (_ids == null)
            {
                _ids = new Dictionary<string, string>();

                // GetFields with no binding flags returns only public fields, so the map holds
                // exactly the twenty constants. Constants are static, which is why GetValue takes
                // null.
                foreach (FieldInfo f in typeof(VsPackageIds).GetFields())
                    _ids[f.Name] = (string)f.GetValue(null);
            }

            // If the name is missing, TryGetValue leaves id null. A null name makes the Dictionary
            // throw ArgumentNullException.
            _ids.TryGetValue(name, out id);

            return id;
        }
    }
}
