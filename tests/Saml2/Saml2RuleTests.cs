/*
 * Exercises the SAML 2.0 library directly, without running either demo, using the key pair from
 * the Saml2Demo project folder. Tests build assertions and responses in memory, serialize them to
 * XML and read them back. They check that encryption, signing, XML-valued attributes, time windows
 * and status codes behave the same before and after that round trip. NewAssertion supplies the
 * small assertion most tests start from: an issuer, a subject and one attribute.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentPro.Saml;
using ComponentPro.Saml2;
using Xunit;
using Attribute = ComponentPro.Saml2.Attribute;

/// <summary>The rules of the SAML 2.0 library that 006 and 007 rely on.</summary>
public class Saml2RuleTests
{
    /// <summary>
    /// The XML Encryption namespace. Method and cipher names from the theory data are appended to
    /// it to form algorithm URIs.
    /// </summary>
    const string Xmlenc = "http://www.w3.org/2001/04/xmlenc#";
    const string Success = "urn:oasis:names:tc:SAML:2.0:status:Success";
    /// <summary>
    /// Both are loaded once for the class. Key carries the private key used to sign and decrypt,
    /// and Cert only the public certificate used to encrypt and validate.
    /// </summary>
    static readonly X509Certificate2 Key = new X509Certificate2(Path.Combine(TestSupport.Root, "Saml2Demo", "PKey.pfx"), "password");
    static readonly X509Certificate2 Cert = new X509Certificate2(Path.Combine(TestSupport.Root, "Saml2Demo", "selfcert.cer"));

    static Assertion NewAssertion()
    {
        var assertion = new Assertion { Issuer = new Issuer("http://idp.example.com") };
        // The NameId carries only the value "jane"; all its other arguments are null.
        assertion.Subject = new Subject(new NameId("jane", null, null, null, null));
        assertion.AddAttribute("FirstName", null, "Jane");
        return assertion;
    }

    /// <summary>
    /// Each row gives three names: an encryption method, the block cipher the EncryptedData must
    /// record for it, and another method whose cipher differs and must fail to decrypt. A key-wrap
    /// method records the CBC cipher of its own size; for example, kw-aes192 records aes192-cbc,
    /// and its row's other method, aes256-cbc, must throw.
    /// </summary>
    [Theory]
    [InlineData("tripledes-cbc", "tripledes-cbc", "aes128-cbc")]
    [InlineData("kw-tripledes", "tripledes-cbc", "kw-aes128")]
    [InlineData("aes128-cbc", "aes128-cbc", "kw-aes192")]
    [InlineData("kw-aes128", "aes128-cbc", "aes192-cbc")]
    [InlineData("aes192-cbc", "aes192-cbc", "kw-aes256")]
    [InlineData("kw-aes192", "aes192-cbc", "aes256-cbc")]
    [InlineData("aes256-cbc", "aes256-cbc", "kw-tripledes")]
    [InlineData("kw-aes256", "aes256-cbc", "tripledes-cbc")]
    public void EachMethodRoundTripsAndOnlyItsOwnCipherDecrypts(string method, string cipher, string other)
    {
        var assertion = NewAssertion();
        var xml = new EncryptedAssertion(assertion, Cert, new EncryptionMethod(Xmlenc + method)).GetXml();
        // The EncryptedData names the block cipher really used, a key-wrap choice the cipher of its size.
        Assert.Equal(Xmlenc + cipher, ((XmlElement)xml.GetElementsByTagName("EncryptionMethod", Xmlenc)[0]).GetAttribute("Algorithm"));
        // Reads back only from the serialized element, so decryption can rely solely on what
        // GetXml wrote.
        var read = new EncryptedAssertion(xml);

        // With null as the method, decryption still returns the same Id. Passing the same method
        // gives back the exact original XML, and passing the other method must throw
        // CryptographicException.
        Assert.Equal(assertion.Id, read.Decrypt(Key.PrivateKey, null).Id);
        Assert.Equal(assertion.GetXml().OuterXml, read.DecryptToXmlElement(Key.PrivateKey, new EncryptionMethod(Xmlenc + method)).OuterXml);
        Assert.Throws<CryptographicException>(() => read.Decrypt(Key.PrivateKey, new EncryptionMethod(Xmlenc + other)));
    }

    [Fact]
    public void ChangedOrForeignSignatureIsFalse()
    {
        var xml = NewAssertion().GetXml();
        // Signing works in place on the element and inserts the Signature as the second child,
        // right after Issuer.
        Assertion.Sign(xml, Key.PrivateKey, Key);
        Assert.Equal("Issuer", xml.FirstChild.LocalName);
        Assert.Equal("Signature", xml.ChildNodes[1].LocalName);
        Assert.True(Assertion.Validate(xml, Cert));

        // The clone leaves the signed original untouched. Changing the issuer text in the copy
        // must make validation false.
        var changed = (XmlElement)xml.Clone();
        changed.FirstChild.InnerText = "http://evil.example.com";
        Assert.False(Assertion.Validate(changed, Cert));

        // A response signed with the metadata demo's IdP key validates when null is passed as the
        // certificate, but not against Cert.
        var foreign = new X509Certificate2(Path.Combine(TestSupport.Root, "Saml2MetadataDemo", "Data", "Idp_PKey.pfx"), "password");
        var message = new Response { Issuer = new Issuer("http://idp.example.com"), Status = new Status(Success, null) }.GetXml();
        SamlMessageUtil.Sign(message, foreign.PrivateKey, foreign);
        Assert.True(SamlMessageUtil.Validate(message, null));
        Assert.False(SamlMessageUtil.Validate(message, Cert));
    }

    [Fact]
    public void ResponseReadsBackItsAssertionsAndSignatures()
    {
        var signed = NewAssertion().GetXml();
        Assertion.Sign(signed, Key.PrivateKey, Key);
        var response = new Response { Issuer = new Issuer("http://idp.example.com"), Status = new Status(Success, null) };
        // The response holds three entries: an assertion object, a signed assertion element and an
        // encrypted copy of that signed element. The whole response is signed after all three are
        // added.
        response.Assertions.Add(NewAssertion());
        response.Assertions.Add(signed);
        response.Assertions.Add(new EncryptedAssertion(signed, Cert));
        response.Sign(Key);

        // PreserveWhitespace keeps the reloaded text identical to what was signed, so the response
        // signature can still be checked.
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(response.GetXml().OuterXml);
        var read = new Response(doc.DocumentElement);
        Assert.True(read.Validate());
        // GetAssertions returns only the two plain assertions, in the order they were added; the
        // encrypted one comes only from GetEncryptedAssertions. The unsigned first one fails
        // validation, and the signed second one validates against Cert.
        var assertions = read.GetAssertions();
        Assert.Equal(2, assertions.Count);
        Assert.False(assertions[0].Validate());
        Assert.True(assertions[1].Validate(Cert));
        Assert.Equal("jane", assertions[1].Subject.NameId.NameIdentifier);
        // Decrypting with a null method gives back the signed assertion, which still validates
        // without a certificate argument.
        var decrypted = read.GetEncryptedAssertions().Single().Decrypt(Key.PrivateKey, null);
        Assert.True(decrypted.Validate());
    }

    [Theory]
    [InlineData("Address", true)]
    [InlineData("Location", false)]
    public void XmlValuedAttributeReadsBackAsElementOnlyWithItsParser(string name, bool registered)
    {
        // Registration is global and keyed by attribute name, so it persists for later tests.
        // Using a different name, Location, for the unregistered row keeps that row unaffected.
        // Without a parser, the value reads back as the element's concatenated text.
        if (registered)
            AttributeValueParserFactory.AddAttributeValueParser(null, name, new XmlAttributeValueParser());
        var doc = new XmlDocument();
        doc.LoadXml("<Address><Street>990 My Street</Street><Zip>12345</Zip></Address>");
        var attribute = new Attribute(name, "urn:oasis:names:tc:SAML:2.0:attrname-format:unspecified", null);
        attribute.Values.Add(new AttributeValue(doc.DocumentElement));
        var statement = new AttributeStatement();
        statement.Attributes.Add(attribute);
        var assertion = new Assertion();
        assertion.Statements.Add(statement);

        var value = new Assertion(assertion.GetXml()).AttributeStatements.Single().UnencryptedAttributes.Single().Values.Single();
        Assert.Equal(registered ? doc.DocumentElement.OuterXml : "990 My Street12345", value.ToString());
    }

    [Theory]
    [InlineData(-2, -1, false)]
    [InlineData(-1, 1, true)]
    [InlineData(1, 2, false)]
    public void ConditionsHoldOnlyInTheirWindow(int fromHours, int toHours, bool within)
    {
        // Each row sets the window in hours from now. The ranges -2..-1 and 1..2 lie wholly in the
        // past or the future, while -1..1 spans the present. Only the middle row holds, both
        // before and after serialization.
        var assertion = new Assertion { Conditions = new Conditions(DateTime.UtcNow.AddHours(fromHours), DateTime.UtcNow.AddHours(toHours)) };
        Assert.Equal(within, assertion.Conditions.IsWithinTimePeriod());
        Assert.Equal(within, new Assertion(assertion.GetXml()).Conditions.IsWithinTimePeriod());
    }

    [Theory]
    [InlineData(Success, true)]
    [InlineData("urn:oasis:names:tc:SAML:2.0:status:Requester", false)]
    public void IsSuccessOnlyForTheSuccessCode(string code, bool success)
    {
        // A Requester code reports false even though a status message is set, and the answer is
        // the same after a round trip through XML.
        var response = new Response { Status = new Status(code, "message") };
        Assert.Equal(success, response.IsSuccess());
        Assert.Equal(success, new Response(response.GetXml()).IsSuccess());
    }
}
