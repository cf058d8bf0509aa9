/*
 * Console demo that builds, signs, validates and prints SAML 2.0 metadata. Main sets the library
 * license and runs a menu loop. Option 1 loads an XML file, or the template in the data folder,
 * and passes its root element to ReadMetadata(XmlElement). Option 2 builds signed
 * identity-provider and then service-provider EntityDescriptors from certificate files in the data
 * folder, checks both signatures and prints each result through the same reader. All file paths
 * start from the lazily cached WorkingDir and DataDir. Main has no exception handling, so any
 * file, certificate or XML error ends the program.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Collections.Generic;
using ComponentPro;
using ComponentPro.Saml;
using ComponentPro.Saml2.Metadata;
using ComponentPro.Licensing.Saml;

namespace Saml2Demo
{
    class Program
    {
        #region Constants

        /// <summary>
        /// The .pfx must hold the private key, which BuildIdpMetadata opens with the password
        /// "password". The .cer holds the public certificate that is published in the
        /// KeyDescriptor.
        /// </summary>
        private const String IdpKeyFile = "Idp_PKey.pfx";
        private const String IdpCerFile = "Idp_Cert.cer";

        /// <summary>
        /// These are the service-provider counterparts of the IdP files, and they are used the same
        /// way by BuildSpSsoDescriptor and BuildSpMetadata.
        /// </summary>
        private const String SpKeyFile = "Sp_PKey.pfx";
        private const String SpCerFile = "Sp_Cert.cer";

        #endregion

        #region Private data

        /// <summary>
        /// Both caches are filled on the first property read and never reset, so each path is
        /// resolved once per process.
        /// </summary>
        private static String _workingDir = null;
        private static String _dataDir = null;

        #endregion

        #region Entry point

        /// <summary>
        /// Loops until the user enters 0 or input ends; any input other than 0, 1 or 2 matches no
        /// case and the menu is shown again.
        /// </summary>
        static void Main()
        {
            // Sets the license before the menu loop so that every library call made from the
            // options runs licensed.
            LicenseManager.SetLicenseKey(LicenseKey.Key);

            while (true)
            {
                Console.Write("\r\n1 - Read Metadata\r\n2 - Test Metadata\r\n0 - Exit\r\n");
                String input = Console.ReadLine();

                switch (input)
                {
                    case "0":
                    case null:
                        return;

                    case "1":
                        ReadMetadata();
                        break;

                    case "2":
                        TestMetadata();
                        break;
                }
            }
        }

        #endregion

        #region Private methods

        public static String WorkingDir
        {
            get
            {
                if (_workingDir == null)
                {
                    // Adds a trailing backslash so that relative suffixes can be appended
                    // directly, e.g. "C:\demo\bin" becomes "C:\demo\bin\".
                    _workingDir = AppDomain.CurrentDomain.BaseDirectory.EndsWith("\\") ? AppDomain.CurrentDomain.BaseDirectory :
                        AppDomain.CurrentDomain.BaseDirectory + '\\';
                }
                return _workingDir;
            }
        }

        public static String DataDir
        {
            get
            {
                if (_dataDir == null)
                {
                    _dataDir = WorkingDir;
                    // Prefers a Data folder two levels up, e.g. "C:\demo\bin\Debug\" resolves to
                    // "C:\demo\bin\Debug\..\..\Data" when C:\demo\Data exists. Otherwise it falls
                    // back to "Data" under the base directory without checking that it exists. The
                    // result has no trailing separator, so callers add "\\".
                    if (!Directory.Exists(_dataDir + "..\\..\\Data"))
                        _dataDir += "Data";
                    else
                        _dataDir += "..\\..\\Data";
                }

                return _dataDir;
            }
        }

        /// <summary>
        /// Wraps the certificate in an XML-DSig KeyInfo holding a single X509Data clause and stores
        /// its XML form in a new KeyDescriptor.
        /// </summary>
        private static KeyDescriptor BuildKeyDescriptor(X509Certificate2 cert)
        {
            KeyInfoX509Data keyInfoX509Cert = new KeyInfoX509Data();
            keyInfoX509Cert.AddCertificate(cert);

            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(keyInfoX509Cert);

            KeyDescriptor keyDescriptor = new KeyDescriptor();
            keyDescriptor.KeyInfo = keyInfo.GetXml();

            return keyDescriptor;
        }

        /// <summary>
        /// Describes the IdP SSO role. It requires signed authentication requests and advertises
        /// the SAML 2.0 protocol. It publishes the IdP certificate, one SOAP artifact-resolution
        /// endpoint, one HTTP-Redirect single-sign-on endpoint and the transient NameID format.
        /// </summary>
        private static IdpSsoDescriptor BuildIdpSsoDescriptor()
        {
            IdpSsoDescriptor idpSsoDescriptor = new IdpSsoDescriptor();
            idpSsoDescriptor.WantAuthnRequestsSigned = true;
            idpSsoDescriptor.ProtocolSupportEnumeration = "urn:oasis:names:tc:SAML:2.0:protocol";

            // Loading the certificate throws if the file is missing or unreadable, and nothing
            // here catches the exception.
            X509Certificate2 cert = new X509Certificate2(DataDir + "\\" + IdpCerFile);
            idpSsoDescriptor.KeyDescriptors.Add(BuildKeyDescriptor(cert));

            ArtifactResolutionService ars = new ArtifactResolutionService(1, true);
            ars.Binding = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
            ars.Location = "https://idp.sample.example/artifact-resolution-service";
            idpSsoDescriptor.ArtifactResolutionServices.Add(ars);

            SingleSignOnService ssoService = new SingleSignOnService("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect", 
                "https://idp.sample.example/single-sign-on-service", null);
            idpSsoDescriptor.SingleSignOnServices.Add(ssoService);

            idpSsoDescriptor.NameIdFormats.Add(new NameIdFormat("urn:oasis:names:tc:SAML:2.0:nameid-format:transient"));

            return idpSsoDescriptor;
        }

        /// <summary>
        /// Assembles the IdP entity: its entity ID, an organization with English and Japanese URLs,
        /// one contact person and the SSO descriptor built above.
        /// </summary>
        private static EntityDescriptor BuildIdpEntityDescriptor()
        {
            EntityDescriptor entityDescriptor = new EntityDescriptor();
            entityDescriptor.EntityId = new EntityIdType("http://idp.sample.example");

            Organization organization = new Organization();
            organization.OrganizationUrls.Add(new OrganizationUrl("idp.sample.example", "en"));
            organization.OrganizationUrls.Add(new OrganizationUrl("idp.sample.example/jp", "jp"));
            organization.OrganizationDisplayNames.Add(new OrganizationDisplayName("MyIdP", "en"));
            organization.OrganizationNames.Add(new OrganizationName("MyIdp", "en"));
            entityDescriptor.Organization = organization;

            ContactPerson contactPerson = new ContactPerson();
            contactPerson.Type = "Sales";
            contactPerson.GivenName = "John";
            contactPerson.Surname = "Smith";
            contactPerson.EmailAddresses.Add("john.smith@sample.example");
            entityDescriptor.ContactPeople.Add(contactPerson);

            entityDescriptor.IdpSsoDescriptors.Add(BuildIdpSsoDescriptor());

            return entityDescriptor;
        }

        /// <summary>
        /// Captures the XML element before signing and then signs twice, once through the
        /// descriptor object and once through MetadataMessage on the captured element. The overall
        /// result is true only if both validations pass. Because &amp;= does not short-circuit, the
        /// second check runs even when the first fails. The captured element, not a fresh GetXml
        /// result, is what gets printed through ReadMetadata.
        /// </summary>
        private static void BuildIdpMetadata()
        {
            EntityDescriptor idpEntityDescriptor = BuildIdpEntityDescriptor();

            XmlElement xmlElement = idpEntityDescriptor.GetXml();

            Console.WriteLine("IDP's EntityDescriptor before signing: " + idpEntityDescriptor.GetXml().OuterXml);

            X509Certificate2 cert = new X509Certificate2(DataDir + "\\" + IdpKeyFile, "password");
            idpEntityDescriptor.Sign(cert);
            // cert.PrivateKey is read here, so the .pfx must contain the private key for this
            // signature.
            MetadataMessage.Sign(xmlElement, cert.PrivateKey, cert);

            Console.WriteLine("IDP's EntityDescriptor after signing: " + idpEntityDescriptor.GetXml().OuterXml);

            bool ret = idpEntityDescriptor.Validate();
            ret &= MetadataMessage.Validate(xmlElement);

            Console.WriteLine("Validation result: " + ret);

            ReadMetadata(xmlElement);
        }

        /// <summary>
        /// Describes the SP SSO role. It advertises SAML 2.0, publishes the SP certificate and
        /// lists two assertion consumer endpoints, HTTP-POST and HTTP-Artifact, plus the transient
        /// NameID format.
        /// </summary>
        private static SpSsoDescriptor BuildSpSsoDescriptor()
        {
            SpSsoDescriptor spSsoDescriptor = new SpSsoDescriptor();
            spSsoDescriptor.ProtocolSupportEnumeration = "urn:oasis:names:tc:SAML:2.0:protocol";

            X509Certificate2 cert = new X509Certificate2(DataDir + "\\" + SpCerFile);
            spSsoDescriptor.KeyDescriptors.Add(BuildKeyDescriptor(cert));

            AssertionConsumerService acsPost = new AssertionConsumerService(1, true);
            acsPost.Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
            acsPost.Location = "https://idp.sample.example/assertion-consumer-service-post";
            spSsoDescriptor.AssertionConsumerServices.Add(acsPost);

            AssertionConsumerService acsArtifact = new AssertionConsumerService(2, false);
            acsArtifact.Binding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact";
            acsArtifact.Location = "https://idp.sample.example/assertion-consumer-service-artifact";
            spSsoDescriptor.AssertionConsumerServices.Add(acsArtifact);

            spSsoDescriptor.NameIdFormats.Add(new NameIdFormat("urn:oasis:names:tc:SAML:2.0:nameid-format:transient"));

            return spSsoDescriptor;
        }

        /// <summary>
        /// Mirrors BuildIdpEntityDescriptor with SP values. The only structural difference is that
        /// it attaches an SpSsoDescriptor instead of an IdpSsoDescriptor.
        /// </summary>
        private static EntityDescriptor BuildSpEntityDescriptor()
        {
            EntityDescriptor entityDescriptor = new EntityDescriptor();
            entityDescriptor.EntityId = new EntityIdType("http://sp.sample.example");

            Organization organization = new Organization();
            organization.OrganizationUrls.Add(new OrganizationUrl("sp.sample.example", "en"));
            organization.OrganizationUrls.Add(new OrganizationUrl("sp.sample.example/jp", "jp"));
            organization.OrganizationDisplayNames.Add(new OrganizationDisplayName("MyIdP", "en"));
            organization.OrganizationNames.Add(new OrganizationName("MySp", "en"));
            entityDescriptor.Organization = organization;

            ContactPerson contactPerson = new ContactPerson();
            contactPerson.Type = "Sales";
            contactPerson.GivenName = "John";
            contactPerson.Surname = "Smith";
            contactPerson.EmailAddresses.Add("john.smith@sample.example");
            entityDescriptor.ContactPeople.Add(contactPerson);

            entityDescriptor.SpSsoDescriptors.Add(BuildSpSsoDescriptor());

            return entityDescriptor;
        }

        /// <summary>
        /// Follows the same sign-twice and validate-twice sequence as BuildIdpMetadata, using the
        /// SP key file.
        /// </summary>
        private static void BuildSpMetadata()
        {
            EntityDescriptor spEntityDescriptor = BuildSpEntityDescriptor();

            XmlElement xmlElement = spEntityDescriptor.GetXml();

            Console.WriteLine("SP's EntityDescriptor before signing: " + spEntityDescriptor.GetXml().OuterXml);

            X509Certificate2 cert = new X509Certificate2(DataDir + "\\" + SpKeyFile, "password");
            spEntityDescriptor.Sign(cert);
            MetadataMessage.Sign(xmlElement, cert.PrivateKey, cert);

            Console.WriteLine("SP's EntityDescriptor after signing: " + spEntityDescriptor.GetXml().OuterXml);

            bool ret = spEntityDescriptor.Validate();
            ret &= MetadataMessage.Validate(xmlElement);

            Console.WriteLine("Validation result: " + ret);

            ReadMetadata(xmlElement);
        }

        /// <summary>
        /// Runs the IdP step first, so an exception there skips the SP step entirely.
        /// </summary>
        private static void TestMetadata()
        {
            BuildIdpMetadata();
            BuildSpMetadata();
        }

        // Read sample Metadata
        private static void ReadMetadata()
        {
            Console.Write("Enter Metadata XML file path to read (leave blank to read the template file): ");
            String path = Console.ReadLine();
            // An empty line, or the end of input, selects the Metadata.xml template in the data folder.
            if (string.IsNullOrEmpty(path))
                path = DataDir + "\\Metadata.xml";

            XmlDocument doc = new XmlDocument();
            // Keeping whitespace leaves the document byte-for-byte as loaded, which matters for
            // any signature whose digest covers that content.
            doc.PreserveWhitespace = true;
            // A null resolver stops the loader from fetching external DTDs or entities referenced
            // by the file.
            doc.XmlResolver = null;
            // Throws on a missing file or malformed XML, and the exception propagates to Main.
            doc.Load(path);
            XmlElement xmlElement = doc.DocumentElement;

            ReadMetadata(xmlElement);
        }

        /// <summary>
        /// Tests for EntitiesDescriptor before EntityDescriptor. An element that is neither prints
        /// nothing at all. Each branch ends by printing the XML regenerated from the parsed object
        /// rather than the input.
        /// </summary>
        private static void ReadMetadata(XmlElement xmlElement)
        {
            if (EntitiesDescriptor.IsValid(xmlElement))
            {
                Console.WriteLine("XML content is EntitiesDescriptor");
                EntitiesDescriptor entitiesDescriptor = new EntitiesDescriptor(xmlElement);
                Console.WriteLine("ID: " + entitiesDescriptor.Id);
                Console.WriteLine("Name: " + entitiesDescriptor.Name);
                Console.WriteLine("Cache duration: " + Convert.ToString(entitiesDescriptor.CacheDuration));
                Console.WriteLine("ValidUntil: " + entitiesDescriptor.ValidUntil);
                Console.WriteLine("Generated XML: " + entitiesDescriptor.GetXml().OuterXml);
            }
            else if (EntityDescriptor.IsValid(xmlElement))
            {
                Console.WriteLine("XML content is EntityDescriptor");
                EntityDescriptor entityDescriptor = new EntityDescriptor(xmlElement);
                Console.WriteLine("ID: " + entityDescriptor.Id);
                Console.WriteLine("Entry ID: " + entityDescriptor.EntityId.Uri);
                ShowContactPeople(entityDescriptor.ContactPeople);
                Console.WriteLine("Cache duration: " + Convert.ToString(entityDescriptor.CacheDuration));
                Console.WriteLine("ValidUntil: " + entityDescriptor.ValidUntil);
                Console.WriteLine("Generated XML: " + entityDescriptor.GetXml().OuterXml);
            }
        }

        /// <summary>
        /// Prints one "Surname, GivenName" line per contact, and prints nothing for an empty list.
        /// </summary>
        private static void ShowContactPeople(IList<ContactPerson> list)
        {
            foreach (ContactPerson person in list)
            {

                Console.WriteLine("Contact Person: " + person.Surname + ", " + person.GivenName);
            }
        }

        #endregion
    }
}
