/*
 * A console demo for SAML 2.0 that loops over a text menu. Options 1 and 2 build an assertion with
 * authentication, plain, encrypted and custom attributes, sign it with PKey.pfx from the
 * application folder and validate it against selfcert.cer. Option 2 also wraps that assertion in a
 * Response, which is signed and validated as a whole. Options 3 to 6 read key and XML paths from
 * the console and sign, validate, encrypt or decrypt a file, choosing the library class by the
 * root element's namespace. The static _privateKey must be loaded in Main before any encryption
 * runs.
 */
using System;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentPro.Licensing.Saml;
using ComponentPro;

namespace Saml2Demo
{
  class Program
  {
    /// <summary>
    /// Both files are resolved against AppDomain.CurrentDomain.BaseDirectory, so they must sit
    /// beside the executable rather than in the working directory; the .pfx holds the signing key
    /// and the .cer the certificate used to check it.
    /// </summary>
    private const string KeyFile = "PKey.pfx";
    private const string CerFile = "selfcert.cer";
    /// <summary>
    /// Loaded once in Main and used as the encryption certificate for the encrypted attribute and
    /// the encrypted assertion, so options 1 and 2 depend on it being set.
    /// </summary>
    private static X509Certificate2 _privateKey;

    static void Main()
    {
      // set your license key before using demo
      LicenseManager.SetLicenseKey(LicenseKey.Key);

      // Loaded before the menu loop so every later use of _privateKey finds it set; a missing file
      // or wrong passphrase throws here and ends the program before the menu appears.
      _privateKey = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + KeyFile, "password");

      while (true)
      {
        Console.Write(
          "\r\n1 - Test assertion" +
          "\r\n2 - Test SAML Response" +
          "\r\n3 - Sign SAML Utility" +
          "\r\n4 - Validate SAML Utility" +
          "\r\n5 - Encrypt SAML Utility" +
          "\r\n6 - Decrypt SAML Utility" +
          "\r\n0 - Exit\r\n");
        var s = Console.ReadLine();
        // Any input other than the listed digits falls through and the menu is shown again; the
        // end of input (null) ends the program like "0".
        switch (s)
        {
          case "0":
          case null:
            return;
          case "1":
            TestAssertion();
            break;
          case "2":
            TestSamlResponse();
            break;
          case "3":
            UtilitySignSaml();
            break;
          case "4":
            UtilityValidateSaml();
            break;
          case "5":
            UtilityEncryptSaml();
            break;
          case "6":
            UtilityDecryptSaml();
            break;
        }
      }
    }

    private static void UtilitySignSaml()
    {
      Console.Write("Enter private key file path: ");
      var keyPath = Console.ReadLine();
      Console.Write("Enter private key passphrase: ");
      var passphrase = Console.ReadLine();
      Console.Write("Enter SAML XML file path to sign: ");
      var xmlPath = Console.ReadLine();

      // Signing needs a private key, so a .pfx and its passphrase are expected; key.PrivateKey is
      // the signing key and the certificate itself is passed alongside it.
      var key = new X509Certificate2(keyPath, passphrase);

      // PreserveWhitespace keeps whitespace text nodes as loaded; a signature covers the exact
      // content, so normalizing it would change what is signed or make a valid signature fail.
      var doc = new XmlDocument { PreserveWhitespace = true };
      doc.Load(xmlPath);
      var xml = doc.DocumentElement;
      // The root element's namespace picks the signer for an assertion, a protocol message or
      // metadata; a root in any other namespace matches no case and the file is printed unchanged.
      switch (xml.NamespaceURI)
      {
        case "urn:oasis:names:tc:SAML:2.0:assertion":
          ComponentPro.Saml2.Assertion.Sign(doc.DocumentElement, key.PrivateKey, key);
          break;
        case "urn:oasis:names:tc:SAML:2.0:protocol":
          ComponentPro.Saml2.SamlMessageUtil.Sign(doc.DocumentElement, key.PrivateKey, key);
          break;
        case "urn:oasis:names:tc:SAML:2.0:metadata":
          ComponentPro.Saml2.Metadata.MetadataMessage.Sign(doc.DocumentElement, key.PrivateKey, key);
          break;
      }
      // xml is the live DocumentElement, so the signature that Sign adds to it shows up in this
      // OuterXml.
      Console.WriteLine("Signed XML: " + xml.OuterXml);
    }

    private static void UtilityValidateSaml()
    {
      Console.Write("Enter public key file path: ");
      var keyPath = Console.ReadLine();
      Console.Write("Enter SAML XML file path to validate: ");
      var xmlPath = Console.ReadLine();

      // Checking a signature needs only the public certificate, so no passphrase is asked.
      var key = new X509Certificate2(keyPath);

      var doc = new XmlDocument { PreserveWhitespace = true };
      doc.Load(xmlPath);
      var xml = doc.DocumentElement;
      // valid stays false for unsigned input and for an unrecognized root namespace, so "False"
      // alone does not tell a bad signature from a missing one or an unknown kind of document.
      bool valid = false;
      switch (xml.NamespaceURI)
      {
        case "urn:oasis:names:tc:SAML:2.0:assertion":
          if (ComponentPro.Saml.SamlUtil.IsSigned(xml))
          {
            valid = ComponentPro.Saml2.Assertion.Validate(xml, key);
          }
          else
          {
            Console.WriteLine("Message is not signed.");
          }
          break;
        case "urn:oasis:names:tc:SAML:2.0:protocol":
          if (ComponentPro.Saml.SamlUtil.IsSigned(xml))
          {
            valid = ComponentPro.Saml2.SamlMessageUtil.Validate(xml, key);
          }
          else
          {
            Console.WriteLine("Message is not signed.");
          }
          break;
        case "urn:oasis:names:tc:SAML:2.0:metadata":
          if (ComponentPro.Saml.SamlUtil.IsSigned(xml))
          {
            // Metadata validation is called without the certificate, so IsSignedWith also checks
            // that the signature verifies with the entered key; both must pass.
            valid = ComponentPro.Saml2.Metadata.MetadataMessage.Validate(xml) && IsSignedWith(xml, key);
          }
          else
          {
            Console.WriteLine("Message is not signed.");
          }
          break;
      }
      Console.WriteLine("Validation result: " + valid);
    }

    /// <summary>
    /// Returns whether the first XML-DSig Signature element under xml verifies with cert.
    /// GetElementsByTagName searches all descendants in document order, so with several signatures
    /// only the first is checked, and with none the result is false. Passing true to CheckSignature
    /// checks the signature value only and skips certificate chain validation.
    /// </summary>
    private static bool IsSignedWith(XmlElement xml, X509Certificate2 cert)
    {
      var signatures = xml.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
      if (signatures.Count == 0)
      {
        return false;
      }
      // Building SignedXml on xml lets the signature's references resolve against this document.
      var signedXml = new SignedXml(xml);
      signedXml.LoadXml((XmlElement)signatures[0]);
      return signedXml.CheckSignature(cert, true);
    }

    private static void UtilityEncryptSaml()
    {
      Console.Write("Enter SAML Assertion XML file path to encrypt: ");
      var xmlPath = Console.ReadLine();
      Console.Write("Enter key file path: ");
      var keyPath = Console.ReadLine();
      Console.Write("Enter encryption method (or leave blank for default): ");
      var encryptionMethod = Console.ReadLine();
      // A blank answer selects AES-256 by its XML Encryption algorithm URI; any other text is used
      // as the algorithm URI.
      if (encryptionMethod.Length == 0)
      {
        encryptionMethod = EncryptedXml.XmlEncAES256Url;
      }

      var doc = new XmlDocument { PreserveWhitespace = true };
      doc.Load(xmlPath);
      var xml = doc.DocumentElement;
      // Encryption needs only the recipient's public certificate, so no passphrase is asked; the
      // matching private key is needed later to decrypt.
      var key = new X509Certificate2(keyPath);
      var encAssertion = new ComponentPro.Saml2.EncryptedAssertion(xml, key, new EncryptionMethod(encryptionMethod));
      Console.WriteLine("Encrypted Assertion XML: " + encAssertion.GetXml().OuterXml);
    }

    private static void UtilityDecryptSaml()
    {
      Console.Write("Enter SAML Assertion XML file path to decrypt: ");
      var xmlPath = Console.ReadLine();
      Console.Write("Enter key file path: ");
      var keyPath = Console.ReadLine();
      Console.Write("Enter key file passphrase: ");
      var passphrase = Console.ReadLine();
      Console.Write("Enter encryption method (or leave blank for default): ");
      var encryptionMethod = Console.ReadLine();
      
      var doc = new XmlDocument { PreserveWhitespace = true};
      doc.Load(xmlPath);
      var xml = doc.DocumentElement;
      // Decryption needs the private key, so a .pfx is loaded with its passphrase.
      var key = new X509Certificate2(keyPath, passphrase);
      // Blank input leaves the algorithm null and passes that to DecryptToXmlElement; otherwise
      // the text is used as the algorithm URI.
      var algorithm = encryptionMethod.Length > 0 ? new EncryptionMethod(encryptionMethod) : null;
      var encAssertion = new ComponentPro.Saml2.EncryptedAssertion(xml);
      var decAssertion = encAssertion.DecryptToXmlElement(key.PrivateKey, algorithm);
      Console.WriteLine("Decrypted Assertion XML: " + decAssertion.OuterXml);
    }

    private static XmlElement CreateSamlResponse()
    {
      ComponentPro.Saml2.Assertion assertion;
      // CreateAssertion gives back both the assertion object and its XML; the XML is signed in
      // place next.
      var assertionXml = CreateAssertion(out assertion);
      SignAssertion(assertionXml);

      // Built after SignAssertion, so it is made from the element as it stands after signing,
      // using the certificate loaded in Main.
      ComponentPro.Saml2.EncryptedAssertion encAssertion
        = new ComponentPro.Saml2.EncryptedAssertion(assertionXml, _privateKey);

      ComponentPro.Saml2.Response response = new ComponentPro.Saml2.Response();
      response.Id = Guid.NewGuid().ToString();
      response.Issuer = new ComponentPro.Saml2.Issuer("http://exampleIdp.com");
      response.Status = new ComponentPro.Saml2.Status("urn:oasis:names:tc:SAML:2.0:status:Success", null);
      // Assertions takes an object, a raw XML element and an encrypted assertion; the same
      // assertion goes in once in each form.
      response.Assertions.Add(assertion);
      response.Assertions.Add(assertionXml);
      response.Assertions.Add(encAssertion);

      // GetXml runs only after all three assertions are added, so the element returned and later
      // signed holds all of them.
      var responseXml = response.GetXml();
      Console.WriteLine("\nResponse XML: " + responseXml.OuterXml);
      return responseXml;
    }

    private static void SignSamlResponse(XmlElement xml)
    {
      // The key is reloaded from the same .pfx as _privateKey rather than taken from that field.
      var key = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + KeyFile, "password");
      ComponentPro.Saml2.SamlMessageUtil.Sign(xml, key.PrivateKey, key);
      Console.WriteLine("\nSigned Response XML: " + xml.OuterXml);
    }

    private static void ValidateSamlResponse(XmlElement xml)
    {
      var cert = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + CerFile);
      // True only when the signature verifies against selfcert.cer, so that certificate must match
      // the key in PKey.pfx for the round trip to pass.
      var isValid = ComponentPro.Saml2.SamlMessageUtil.Validate(xml, cert);
      Console.WriteLine("\nResponse Validation result: " + isValid);
    }

    private static void TestSamlResponse()
    {
      // The response is fully built before it is signed, and signed before it is validated.
      var responseXml = CreateSamlResponse();
      SignSamlResponse(responseXml);
      ValidateSamlResponse(responseXml);
    }

    private static void AddSimpleAttributes(ComponentPro.Saml2.Assertion assertion)
    {
      var attributeStatement = new ComponentPro.Saml2.AttributeStatement();
      var attribute = new ComponentPro.Saml2.Attribute("Company", "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", null, "My Company");
      attributeStatement.Attributes.Add(attribute);
      assertion.Statements.Add(attributeStatement);

      attributeStatement = new ComponentPro.Saml2.AttributeStatement();
      // The value 100 carries an integer type from ToQualifiedSimpleType, unlike the untyped
      // string in the first statement.
      attribute = new ComponentPro.Saml2.Attribute("CompanySize", "urn:oasis:names:tc:SAML:2.0:attrname-format:basic", ComponentPro.Saml2.XmlSimpleType.ToQualifiedSimpleType("integer"), 100);
      attributeStatement.Attributes.Add(attribute);
      assertion.Statements.Add(attributeStatement);

      // Names and values are paired by position: City gets Walnut and State gets CA.
      assertion.AddAttributes(new string[] { "City", "State" }, new string[] { "Walnut", "CA" });
      assertion.AddAttribute("Manager", ComponentPro.Saml2.XmlSimpleType.ToQualifiedSimpleType("string"), "Manager Name");
    }

    private static void AddEncryptedAttributes(ComponentPro.Saml2.Assertion assertion)
    {
      // encrypted attribute
      var attributeStatement = new ComponentPro.Saml2.AttributeStatement();
      var attribute = new ComponentPro.Saml2.Attribute("Division Name", null, null, "Software");
      // Encrypted with AES-256 to the certificate loaded in Main, so _privateKey must already be
      // set; the statement holds only the encrypted form.
      var encAttribute = new ComponentPro.Saml2.EncryptedAttribute(
        attribute, _privateKey, new EncryptionMethod(EncryptedXml.XmlEncAES256Url));
      attributeStatement.Attributes.Add(encAttribute);
      assertion.Statements.Add(attributeStatement);
    }

    /// <summary>
    /// Registers an XmlAttributeValueParser for the name Address, then builds an Address attribute
    /// whose single value is an XML element and adds it in its own statement; the registration is a
    /// static call and runs again on every call of this method.
    /// </summary>
    private static void ParseCustomAttribute(ComponentPro.Saml2.Assertion assertion)
    {
      // custom attribute
      // 1. Add customer parser
      ComponentPro.Saml.AttributeValueParserFactory.AddAttributeValueParser(
        null, "Address", new ComponentPro.Saml.XmlAttributeValueParser());
      // 2. Add attribute
      var attribute = new ComponentPro.Saml2.Attribute("Address", "urn:oasis:names:tc:SAML:2.0:attrname-format:unspecified", null);
      var xml = new XmlDocument { PreserveWhitespace = true };
      xml.LoadXml("<Address><Street>990 My Street, Suit 210</Street><City>My City</City><Zip>12345</Zip></Address>");
      // The value holds the parsed Address element rather than text.
      attribute.Values.Add(new ComponentPro.Saml2.AttributeValue(xml.DocumentElement));
      var attributeStatement = new ComponentPro.Saml2.AttributeStatement();
      attributeStatement.Attributes.Add(attribute);
      assertion.Statements.Add(attributeStatement);
    }

    private static XmlElement CreateAssertion(out ComponentPro.Saml2.Assertion assertion)
    {
      assertion = new ComponentPro.Saml2.Assertion();
      assertion.Id = Guid.NewGuid().ToString();
      assertion.IssueInstant = DateTime.UtcNow;

      assertion.Issuer = new ComponentPro.Saml2.Issuer("http://idp.mydomain.com");
      // The window runs from DateTime.MinValue, leaving no practical lower bound, to five days
      // after now; built at 12:00 UTC, it ends at 12:00 UTC five days later.
      assertion.Conditions = new ComponentPro.Saml2.Conditions(DateTime.MinValue, DateTime.UtcNow.AddDays(5));

      ComponentPro.Saml2.AuthnStatement authnStatement = new ComponentPro.Saml2.AuthnStatement();
      authnStatement.AuthnContext = new ComponentPro.Saml2.AuthnContext();
      authnStatement.AuthnContext.AuthnContextClassRef = new ComponentPro.Saml2.AuthnContextClassRef(
        "urn:oasis:names:tc:SAML:2.0:ac:classes:InternetProtocolPassword");
      assertion.Statements.Add(authnStatement);

      // Plain, encrypted and custom attributes are added, in that order, after the authentication
      // statement.
      AddSimpleAttributes(assertion);
      AddEncryptedAttributes(assertion);
      ParseCustomAttribute(assertion);

      var xml = assertion.GetXml();
      Console.WriteLine("\nAssertion XML: " + xml.OuterXml);
      return xml;
    }

    private static void SignAssertion(XmlElement assertionXml)
    {
      var key = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + KeyFile, "password");
      // Signs assertionXml in place, which the print below and the later validation or encryption
      // rely on.
      ComponentPro.Saml2.Assertion.Sign(assertionXml, key.PrivateKey, key);
      Console.WriteLine("\nSigned XML: " + assertionXml.OuterXml);
    }

    private static void ValidateAssertionSignature(XmlElement assertionXml)
    {
      var cert = new X509Certificate2(AppDomain.CurrentDomain.BaseDirectory + CerFile);
      // Checks against selfcert.cer, which must match the key in PKey.pfx for the result to be
      // true.
      var validate = ComponentPro.Saml2.Assertion.Validate(assertionXml, cert);
      Console.WriteLine("\nValidation result: " + validate);
    }

    private static void TestAssertion()
    {
      ComponentPro.Saml2.Assertion assertion;
      // Same create, sign and validate order as TestSamlResponse, applied to the bare assertion.
      var assertionXml = CreateAssertion(out assertion);
      SignAssertion(assertionXml);
      ValidateAssertionSignature(assertionXml);
    }
  }
}
