/*
 * Runs a console menu that builds SAML 1 assertion, request or response XML, signs it with the
 * private key from a password-protected PFX file in the application directory, and checks the
 * signature against a separate certificate file. Each test calls create, sign and validate in that
 * order on one XmlElement, so validation reads the element that signing changed in place. The
 * response test wraps a newly created assertion. The license key is registered once, before the
 * menu loop starts.
 */
namespace Saml1Demo
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml;
    using ComponentPro.Licensing.Saml;
    using ComponentPro.Saml;
    using ComponentPro.Saml1;
    using Status = ComponentPro.Saml1.Status;

    internal class Program
    {
        private const string KeyFile = "PKey.pfx";
        private const string CerFile = "selfcert.cer";

        private static void Main()
        {
            LicenseManager.SetLicenseKey(ComponentPro.LicenseKey.Key);

            // Repeats until "0" or end of input; any other unrecognized text just shows the menu
            // again.
            while (true)
            {
                Console.Write("\r\n1 - Test assertion\r\n2 - Test SAML Request\r\n3 - Test SAML Response\r\n0 - Exit\r\n");

                // If input ends, ReadLine returns null, which ends the program like "0".
                switch (Console.ReadLine())
                {
                    case "0":
                    case null:
                        return;
                    case "1":
                        TestAssertion();
                        break;
                    case "2":
                        TestSamlRequest();
                        break;
                    case "3":
                        TestSamlResponse();
                        break;
                }
            }
        }

        #region SAML Request

        private static XmlElement CreateSamlRequest()
        {
            // A new GUID and the current UTC time give each request a distinct id and issue
            // instant on every run.
            Request request = new Request { Id = Guid.NewGuid().ToString(), IssueInstant = DateTime.UtcNow };
            XmlElement xml = request.GetXml();
            Console.WriteLine("\nRequest XML: " + xml.OuterXml);
            return xml;
        }

        private static void SignSamlRequest(XmlElement xml)
        {
            // Loads the signing certificate with its private key; the file name is appended
            // directly to the base directory path.
            var cert = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + KeyFile, "password");
            // Signs the element in place, so the same XmlElement passed to validation carries the
            // signature.
            Request.Sign(xml, cert.PrivateKey, cert);
            Console.WriteLine("\nSigned Request XML: " + xml.OuterXml);
        }

        private static void ValidateSamlRequest(XmlElement xml)
        {
            // Only the public certificate is loaded here, so validation needs no private key or
            // password.
            var cert = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + CerFile);
            // A failed check comes back as false and is printed, not raised.
            bool result = Request.Validate(xml, cert);
            Console.WriteLine("\nRequest Validation result: " + result);
        }

        private static void TestSamlRequest()
        {
            XmlElement xml = CreateSamlRequest();
            SignSamlRequest(xml);
            ValidateSamlRequest(xml);
        }

        #endregion

        #region SAML Response

        private static XmlElement CreateSamlResponse()
        {
            Assertion assertion;
            // The response needs the Assertion object rather than its XML, which CreateAssertion
            // also prints.
            CreateAssertion(out assertion);

            var response = new Response
                               {
                                   Id = Guid.NewGuid().ToString(),
                                   IssueInstant = DateTime.UtcNow,
                                   Status = new Status("Success")
                               };
            // The assertion is added before GetXml, so the response XML and its signature cover
            // the embedded assertion.
            response.Assertions.Add(assertion);

            XmlElement xml = response.GetXml();
            Console.WriteLine("\nResponse XML: " + xml.OuterXml);
            return xml;
        }

        private static void SignSamlResponse(XmlElement xml)
        {
            var cert = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + KeyFile, "password");
            // Signs the whole response element, using the same PFX key as the request and
            // assertion tests.
            Response.Sign(xml, cert.PrivateKey, cert);
            Console.WriteLine("\nSigned Response XML: " + xml.OuterXml);
        }

        private static void ValidateSamlResponse(XmlElement xml)
        {
            var cert = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + CerFile);
            // Checks the response signature against the public certificate file loaded just above.
            bool result = Response.Validate(xml, cert);
            Console.WriteLine("\nResponse Validation result: " + result);
        }

        private static void TestSamlResponse()
        {
            XmlElement xml = CreateSamlResponse();
            SignSamlResponse(xml);
            ValidateSamlResponse(xml);
        }

        #endregion

        #region SAML Assertion

        private static XmlElement CreateAssertion(out Assertion assertion)
        {
            // Each assertion gets its own GUID id and UTC issue instant, whether it is tested
            // alone or put into a response.
            assertion = new Assertion { Id = Guid.NewGuid().ToString(), IssueInstant = DateTime.UtcNow };
            XmlElement xml = assertion.GetXml();
            Console.WriteLine("\nAssertion XML: " + xml.OuterXml);
            return xml;
        }

        private static void SignAssertion(XmlElement assertionXml)
        {
            var cert = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + KeyFile, "password");
            // Signs the assertion element in place with the PFX private key and attaches that
            // certificate.
            Assertion.Sign(assertionXml, cert.PrivateKey, cert);
            Console.WriteLine("\nSigned XML: " + assertionXml.OuterXml);
        }

        private static void ValidateAssertionSignature(XmlElement assertionXml)
        {
            var cert = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + CerFile);
            bool result = Assertion.Validate(assertionXml, cert);
            Console.WriteLine("\nValidation result: " + result);
        }

        private static void TestAssertion()
        {
            Assertion assertion;
            // Only the returned XML goes through signing and validation in this test.
            XmlElement assertionXml = CreateAssertion(out assertion);
            SignAssertion(assertionXml);
            ValidateAssertionSignature(assertionXml);
        }

        #endregion
    }
}
