/*
 * Checks the SAML 1.1 console demo and the library calls its jobs rest on. One test runs the demo
 * exe and scans its output. The others build assertions, requests and responses with NewAssertion
 * and NewObject, sign them with the demo key, and reparse them through Reload. Validate must then
 * hold only for an untouched signature checked against selfcert.cer. AnyIdSignedXml makes a
 * signature whose reference is a bare "#"; it still verifies as a signature, which shows that the
 * library rejects it for the reference alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentPro.Saml;
using ComponentPro.Saml.Binding;
using ComponentPro.Saml1;
using ComponentPro.Saml1.Binding;
using Xunit;
using Attribute = ComponentPro.Saml1.Attribute;

/// <summary>The SAML 1.1 console demo (005) as the README starts it, and the library rules its jobs rest on.</summary>
public class Saml1Tests
{
    static string Demo(string file) => Path.Combine(TestSupport.Root, "Saml1Demo", file);
    /// <summary>
    /// The .pfx supplies the private key for every Sign call, and Cert is the public certificate
    /// that signatures are checked against.
    /// </summary>
    static readonly X509Certificate2 Key = new X509Certificate2(Demo("PKey.pfx"), "password");
    static readonly X509Certificate2 Cert = new X509Certificate2(Demo("selfcert.cer"));

    [Fact]
    public void MenuCreatesSignsAndValidatesEachObject()
    {
        // Answers 1, 2 and 3 go through assertion, request and response before 0.
        string output = TestSupport.RunMono(Path.Combine(TestSupport.OutputDir("Saml1Demo"), "Saml1Demo.exe"), "1\n2\n3\n0\n");
        foreach (string line in new[] { "Assertion XML: <saml:Assertion", "Signed XML: <saml:Assertion", "\nValidation result: True",
            "Request XML: <samlp:Request", "Signed Request XML: <samlp:Request", "Request Validation result: True",
            "Response XML: <samlp:Response", "Signed Response XML: <samlp:Response", "Response Validation result: True" })
            Assert.Contains(line, output);
        // Exception text anywhere in the output fails the test, even if every expected line
        // appeared.
        Assert.DoesNotContain("Exception", output);
    }

    /// <summary>The objects 004 builds: an assertion with both statements, and a response to a request carrying it.</summary>
    static Assertion NewAssertion()
    {
        var assertion = new Assertion { Issuer = "urn:test", Conditions = new Conditions(new TimeSpan(1, 0, 0)) };
        var authentication = new AuthenticationStatement("urn:oasis:names:tc:SAML:1.0:am:password");
        authentication.Subject = new Subject(new NameIdentifier("urn:test", "urn:oasis:names:tc:SAML:1.1:nameid-format:X509SubjectName",
            "uid=test,ou=People,dc=test,dc=com"), new SubjectConfirmation("urn:oasis:names:tc:SAML:1.0:cm:bearer"));
        // The attribute statement shares the authentication statement's subject object.
        var attributes = new AttributeStatement { Subject = authentication.Subject };
        attributes.Attributes.Add(new Attribute("email", "urn:test", "alex@test.example"));
        // Order matters: the read-back test casts Statements[0] to the authentication statement
        // and Statements[1] to the attribute statement.
        assertion.Statements.Add(authentication);
        assertion.Statements.Add(attributes);
        return assertion;
    }

    static SignableSamlObject NewObject(string type)
    {
        if (type == "Assertion")
            return NewAssertion();
        // Any type name other than Assertion or Request falls through to a Response that wraps a
        // fresh assertion.
        if (type == "Request")
            return new Request { Queries = { new AssertionArtifact("AAE=") } };
        var response = new Response { InResponseTo = "req-1", Status = new Status("Success") };
        response.Assertions.Add(NewAssertion());
        return response;
    }

    static XmlElement Reload(string xml)
    {
        // Whitespace is preserved so indented signed XML reparses with the text the signature was
        // computed over.
        var document = new XmlDocument { PreserveWhitespace = true };
        document.LoadXml(xml);
        return document.DocumentElement;
    }

    [Theory]
    [InlineData("tampered")]
    [InlineData("other certificate")]
    [InlineData("reference to another ID")]
    [InlineData("unsigned")]
    public void BrokenSignaturesAreFalse(string broken)
    {
        // Each case signs and then breaks one thing: tampered changes Issuer after signing, other
        // certificate checks against the metadata demo's Idp_Cert, and unsigned never signs.
        XmlElement xml = NewAssertion().GetXml();
        if (broken != "unsigned")
            Assertion.Sign(xml, Key.PrivateKey, Key);
        X509Certificate2 cert = Cert;
        if (broken == "tampered")
            xml.SetAttribute("Issuer", "urn:other");
        if (broken == "other certificate")
            cert = new X509Certificate2(Path.Combine(TestSupport.Root, "Saml2MetadataDemo", "Data", "Idp_Cert.cer"));
        if (broken == "reference to another ID")
        {
            // The signed assertion, moved whole into a response that carries its signature.
            var response = new Response { Status = new Status("Success") }.GetXml();
            // The signature is the assertion's last child, where the export test also expects it.
            XmlElement signature = (XmlElement)xml.LastChild;
            xml.RemoveChild(signature);
            // The assertion goes last and its signature first, where a response carries its own
            // signature; its reference still names the assertion's ID, not the response's.
            response.AppendChild(response.OwnerDocument.ImportNode(xml, true));
            response.PrependChild(response.OwnerDocument.ImportNode(signature, true));
            // Both the static check with a certificate and the instance check must reject it.
            Assert.False(Response.Validate(response, cert));
            Assert.False(new Response(response).Validate());
            return;
        }
        Assert.False(Assertion.Validate(xml, cert));
        // A null certificate checks against the one in KeyInfo.
        Assert.False(new Assertion(xml).Validate(broken == "other certificate" ? cert : null));
    }

    /// <summary>Resolves any reference, "#" included, to the document's root.</summary>
    class AnyIdSignedXml : SignedXml
    {
        public AnyIdSignedXml(XmlElement root) : base(root) { }
        /// <summary>
        /// Returning the root for any id, including the empty one after "#", lets SignedXml sign
        /// and check such a reference instead of finding no element.
        /// </summary>
        public override XmlElement GetIdElement(XmlDocument document, string idValue) => document.DocumentElement;
    }

    [Fact]
    public void ElementWithoutItsIdIsNotSignedAndItsSignatureByEmptyIdIsFalse()
    {
        // 004's Signing tab with an assertion file signed as a Request: the assertion has no RequestID.
        XmlElement xml = NewAssertion().GetXml();
        // Signing an assertion as a Request throws, and the message names the RequestID attribute
        // it lacks.
        var error = Assert.Throws<CryptographicException>(() => Request.Sign(xml, Key.PrivateKey, Key));
        Assert.Contains("RequestID", error.Message);
        // A failed Sign leaves no signature behind.
        Assert.False(SamlUtil.IsSigned(xml));

        // A signature whose reference is "#" names no element, however it was made.
        var signedXml = new AnyIdSignedXml(xml) { SigningKey = Key.PrivateKey };
        var reference = new Reference("#");
        // The enveloped transform lets the signature sit inside the element it signs, and
        // exclusive canonicalization follows.
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        reference.AddTransform(new XmlDsigExcC14NTransform());
        signedXml.AddReference(reference);
        signedXml.ComputeSignature();
        xml.AppendChild(xml.OwnerDocument.ImportNode(signedXml.GetXml(), true));
        var check = new AnyIdSignedXml(xml);
        check.LoadXml((XmlElement)xml.LastChild);
        // The signature is cryptographically sound, so the false results below come from the "#"
        // reference alone.
        Assert.True(check.CheckSignature(Key.PublicKey.Key));
        Assert.False(Request.Validate(xml, Cert));
        Assert.False(new Request(xml).Validate(Cert));
    }

    [Theory]
    [InlineData("Assertion")]
    [InlineData("Request")]
    [InlineData("Response")]
    public void SignatureExportedIntoLoadedFileVerifiesAfterReload(string type)
    {
        // An indented file, read as 004 reads it, signed through a fresh object and saved.
        var writer = new StringWriter();
        // Indented formatting adds whitespace text nodes, which the signature then has to cover.
        NewObject(type).GetXml().OwnerDocument.Save(new XmlTextWriter(writer) { Formatting = Formatting.Indented });
        XmlElement element = Reload(writer.ToString());
        // A fresh object is built from the reparsed element, so signing works from a loaded file
        // rather than from the object that produced it.
        SignableSamlObject signer = type == "Assertion" ? new Assertion(element) : type == "Request" ? (SignableSamlObject)new Request(element) : new Response(element);
        signer.Sign(Key);
        signer.ExportSignature(element);
        string file = Path.GetTempFileName();
        // Saving to a temporary file and reading it back as text checks that the signature
        // survives disk serialization.
        element.OwnerDocument.Save(file);
        element = Reload(File.ReadAllText(file));
        File.Delete(file);

        SignableSamlObject read = type == "Assertion" ? new Assertion(element) : type == "Request" ? (SignableSamlObject)new Request(element) : new Response(element);
        // All three overloads must agree: one uses no argument, one a certificate, and one just
        // its public key.
        Assert.True(read.Validate());
        Assert.True(read.Validate(Cert));
        Assert.True(read.Validate(Cert.PublicKey.Key));
        // Where the SAML 1.1 schema puts ds:Signature: last in an assertion, before the query, first in a response.
        var children = element.ChildNodes.OfType<XmlElement>().Select(e => e.LocalName).ToList();
        // The signature index is Count - 1 for an assertion and 0 for a request or response.
        Assert.Equal(type == "Assertion" ? children.Count - 1 : 0, children.IndexOf("Signature"));
        Assert.True(SamlUtil.IsSigned(element));
    }

    [Fact]
    public void RequestQueriesAndResponseReadBackFromXml()
    {
        // With a null qualifier and format, the subject prints as just uid=test.
        var subject = new Subject(new NameIdentifier(null, null, "uid=test"), null);
        var queries = new RequestQuery[] { new AuthenticationQuery { AuthenticationMethod = "urn:oasis:names:tc:SAML:1.0:am:password", Subject = subject },
            new AttributeQuery { Subject = subject }, new AuthorizationDecisionQuery { Subject = subject },
            new AssertionIdReference("id-1"), new AssertionArtifact("AAE=") };
        foreach (RequestQuery query in queries)
        {
            // Each query is sent alone, so Assert.Single proves exactly one comes back.
            var request = new Request { Id = "req-1", IssueInstant = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), Queries = { query } };
            var read = new Request(Reload(request.GetXml().OuterXml));
            Assert.Equal("req-1", read.Id);
            Assert.Equal(request.IssueInstant, read.IssueInstant);
            RequestQuery back = Assert.Single(read.Queries);
            Assert.IsType(query.GetType(), back);
            // Each query type is reduced to the text of its own fields and compared with what went
            // in.
            string printed = back is AuthenticationQuery a ? a.AuthenticationMethod + " " + a.Subject : back is AttributeQuery q ? q.Subject.ToString()
                : back is AuthorizationDecisionQuery d ? d.Subject.ToString() : back is AssertionIdReference r ? r.Reference : ((AssertionArtifact)back).Artifact;
            Assert.Equal(query is AuthenticationQuery ? "urn:oasis:names:tc:SAML:1.0:am:password uid=test" : query is AssertionIdReference ? "id-1"
                : query is AssertionArtifact ? "AAE=" : "uid=test", printed);
        }

        var response = new Response(Reload(NewObject("Response").GetXml().OuterXml));
        Assert.Equal("req-1", response.InResponseTo);
        Assert.True(response.Status.IsSuccess());
        // A Requester status does not count as success.
        Assert.False(new Response(Reload(new Response { Status = new Status("Requester") }.GetXml().OuterXml)).Status.IsSuccess());
        Assertion assertion = Assert.Single(response.Assertions);
        Assert.Equal("urn:test", assertion.Issuer);
        Assert.True(assertion.Conditions.IsWithin());
        Assert.Equal("uid=test,ou=People,dc=test,dc=com", ((AuthenticationStatement)assertion.Statements[0]).Subject.NameIdentifier.Value);
        Attribute attribute = Assert.Single(((AttributeStatement)assertion.Statements[1]).Attributes);
        Assert.Equal("email=alex@test.example", attribute.Name + "=" + attribute.AttributeValues[0]);
    }

    [Theory]
    [InlineData("2000-01-01T00:00:00Z", "2000-01-01T01:00:00Z")]
    [InlineData("2999-01-01T00:00:00Z", "2999-01-01T01:00:00Z")]
    public void ConditionsOutsideTheirWindowAreNotWithin(string notBefore, string notOnOrAfter)
    {
        var assertion = new Assertion(Reload("<saml:Assertion xmlns:saml='urn:oasis:names:tc:SAML:1.0:assertion' MajorVersion='1' MinorVersion='1' " +
            "AssertionID='a' Issuer='urn:test' IssueInstant='2000-01-01T00:00:00Z'><saml:Conditions NotBefore='" + notBefore + "' NotOnOrAfter='" + notOnOrAfter + "'/></saml:Assertion>"));
        Assert.False(assertion.Conditions.IsWithin());
    }

    [Fact]
    public void ArtifactType0001IsTypeCodeSourceIdAndHandle()
    {
        // The source id is the SHA-1 of the UTF-8 bytes of "test", 20 bytes long; the handle comes
        // from a fresh call.
        byte[] sourceId = SamlArtifact.GetSourceId("test"), handle = SamlArtifact.GetHandle();
        byte[] bytes = Convert.FromBase64String(new Saml1ArtifactType0001(sourceId, handle).ToString());
        using (SHA1 sha1 = SHA1.Create())
            Assert.Equal(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes("test")), sourceId);
        // The decoded artifact is type code 0x0001, then the source id, then the handle; 2 + 20 +
        // 20 = 42 bytes, which fixes the handle at 20 bytes.
        Assert.Equal(new byte[] { 0, 1 }.Concat(sourceId).Concat(handle), bytes);
        Assert.Equal(42, bytes.Length);
        // Two calls to GetHandle give different handles.
        Assert.NotEqual(handle, SamlArtifact.GetHandle());
    }
}
