/*
 * Checks the SAML 2.0 metadata demo and library. The demo exe runs under Mono with menu answers
 * fed as standard input, and its printed output is matched by pattern. The other tests build,
 * sign, reload and validate EntityDescriptor and EntitiesDescriptor XML directly. Cert loads the
 * demo's own Data files, and Load parses with whitespace preserved so a reloaded signed element
 * keeps the text its signature covers.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml;
using ComponentPro.Saml2.Metadata;
using Xunit;

public class MetadataTests
{
    static string Exe { get { return Path.Combine(TestSupport.OutputDir("Saml2MetadataDemo"), "Saml2MetadataDemo.exe"); } }

    static X509Certificate2 Cert(string file, string password = null)
    {
        var path = Path.Combine(TestSupport.Root, "Saml2MetadataDemo", "Data", file);
        // The password-protected .pfx carries the private key used for signing; the .cer files
        // hold only public certificates for checking.
        return password == null ? new X509Certificate2(path) : new X509Certificate2(path, password);
    }

    static XmlElement Load(string xml)
    {
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    [Fact]
    public void TestMetadataSignsValidatesAndReadsBothEntities()
    {
        var output = TestSupport.RunMono(Exe, "2\n0\n");
        // {0} is filled with idp and then sp, and [\s\S]* between them requires the idp block to
        // come before the sp block.
        var pattern = @"Validation result: True\s+XML content is EntityDescriptor\s+ID: _\w+\s+Entry ID: http://{0}\.sample\.example\s+Contact Person: Smith, John";
        Assert.Matches(string.Format(pattern, "idp") + "[\\s\\S]*" + string.Format(pattern, "sp"), output);
        // Exactly two successful validations are printed, no more.
        Assert.Equal(2, Regex.Matches(output, "Validation result: True").Count);
    }

    [Fact]
    public void ReadMetadataReadsTheTemplateAndAUserFile()
    {
        var file = Path.Combine(Path.GetTempPath(), "md-" + Guid.NewGuid().ToString("N") + ".xml");
        File.WriteAllText(file, "<EntityDescriptor xmlns='urn:oasis:names:tc:SAML:2.0:metadata' ID='_mine' entityID='https://mine.example' " +
            "cacheDuration='PT2H'><ContactPerson contactType='technical'><GivenName>Ada</GivenName><SurName>Lovelace</SurName></ContactPerson></EntityDescriptor>");
        try
        {
            var output = TestSupport.RunMono(Exe, "1\n\n1\n" + file + "\n0\n");
            // cacheDuration is printed as a TimeSpan: one day in the template as 1.00:00:00, and
            // the file's PT2H as 02:00:00.
            Assert.Matches(@"XML content is EntitiesDescriptor\s+ID: _federation\s+Name: urn:sample.example:federation\s+Cache duration: 1.00:00:00", output);
            Assert.Matches(@"XML content is EntityDescriptor\s+ID: _mine\s+Entry ID: https://mine.example\s+Contact Person: Lovelace, Ada\s+Cache duration: 02:00:00", output);
        }
        finally
        {
            File.Delete(file);
        }
    }

    /// <summary>
    /// IsValid needs the matching local name in the metadata namespace, whatever the prefix; the
    /// assertion namespace and the IDPSSODescriptor name both fail.
    /// </summary>
    [Theory]
    [InlineData("<md:EntityDescriptor xmlns:md='urn:oasis:names:tc:SAML:2.0:metadata'/>", true, false)]
    [InlineData("<EntitiesDescriptor xmlns='urn:oasis:names:tc:SAML:2.0:metadata'/>", false, true)]
    [InlineData("<EntityDescriptor xmlns='urn:oasis:names:tc:SAML:2.0:assertion'/>", false, false)]
    [InlineData("<md:IDPSSODescriptor xmlns:md='urn:oasis:names:tc:SAML:2.0:metadata'/>", false, false)]
    public void IsValidMatchesNameAndNamespace(string xml, bool entity, bool entities)
    {
        Assert.Equal(entity, EntityDescriptor.IsValid(Load(xml)));
        Assert.Equal(entities, EntitiesDescriptor.IsValid(Load(xml)));
    }

    [Fact]
    public void SignatureComesFirstSurvivesReloadAndBreaksOnChangeOrForeignKey()
    {
        var built = new EntityDescriptor { EntityId = new EntityIdType("http://idp.sample.example") };
        built.ContactPeople.Add(new ContactPerson { Type = "technical", Surname = "Smith" });
        var element = built.GetXml();
        var message = new MetadataMessage(element);
        message.Sign(Cert("Idp_PKey.pfx", "password"));
        message.ExportSignature(element);
        // The exported signature must be the element's first child.
        Assert.Equal("Signature", element.FirstChild.LocalName);

        // Reloading from OuterXml checks that the signature survives serialization.
        var saved = Load(element.OuterXml);
        Assert.True(new EntityDescriptor(saved).Validate());
        Assert.True(new MetadataMessage(saved).Validate(Cert("Idp_Cert.cer")));
        // The service provider certificate holds a different key, so the same signature fails
        // against it.
        Assert.False(new MetadataMessage(saved).Validate(Cert("Sp_Cert.cer")));

        // Changing entityID after signing must fail both the descriptor's own check and the static
        // MetadataMessage check.
        saved.SetAttribute("entityID", "http://evil.example");
        Assert.False(new EntityDescriptor(saved).Validate());
        Assert.False(MetadataMessage.Validate(saved));
    }

    [Fact]
    public void UnsignedElementIsNotValid()
    {
        Assert.False(MetadataMessage.Validate(new EntityDescriptor { EntityId = new EntityIdType("urn:x") }.GetXml()));
    }

    [Fact]
    public void CacheDurationAndValidUntilRoundTripThroughXml()
    {
        // The UTC moment goes in as local time, but it is written with a Z suffix and reads back
        // with Utc kind.
        var validUntil = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        var element = new EntityDescriptor
        {
            EntityId = new EntityIdType("urn:x"),
            CacheDuration = new TimeSpan(1, 2, 0, 0),
            ValidUntil = validUntil.ToLocalTime(),
        }.GetXml();
        // One day and two hours is written as the xs:duration P1DT2H.
        Assert.Equal("P1DT2H", element.GetAttribute("cacheDuration"));
        Assert.Equal("2030-01-02T03:04:05Z", element.GetAttribute("validUntil"));

        var read = new EntityDescriptor(element);
        Assert.Equal(new TimeSpan(1, 2, 0, 0), read.CacheDuration);
        Assert.Equal(validUntil, read.ValidUntil);
        Assert.Equal(DateTimeKind.Utc, read.ValidUntil.Value.Kind);
        // A descriptor without cacheDuration reads as null, not as a zero span.
        Assert.Null(new EntitiesDescriptor(Load("<EntitiesDescriptor xmlns='urn:oasis:names:tc:SAML:2.0:metadata'/>")).CacheDuration);
    }
}
