/*
 * Drives the SAML 2.0 console demo as a separate mono process. It feeds menu choices and file
 * paths through stdin and reads back everything the demo printed. Each test instance gets its own
 * temp folder, created in the constructor and deleted in Dispose, and input XML files are written
 * there. Sign chains two steps: it has the demo sign a written file, then cuts the signed XML out
 * of the output and saves it so later runs can verify, encrypt or decrypt it.
 */
using System;
using System.IO;
using Xunit;

/// <summary>The SAML 2.0 console demo (007), run with mono the way the README starts it.</summary>
public class Saml2DemoTests : IDisposable
{
    /// <summary>
    /// A small assertion with no signature. It is the input for signing and encryption, and
    /// verifying it as written must report false.
    /// </summary>
    const string AssertionXml = "<saml:Assertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_a1\" Version=\"2.0\" IssueInstant=\"2024-01-01T00:00:00Z\"><saml:Issuer>http://idp.example.com</saml:Issuer><saml:Subject><saml:NameID>jane</saml:NameID></saml:Subject></saml:Assertion>";
    const string RequestXml = "<samlp:AuthnRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\" ID=\"_r1\" Version=\"2.0\" IssueInstant=\"2024-01-01T00:00:00Z\"><saml:Issuer>http://sp.example.com</saml:Issuer></samlp:AuthnRequest>";

    /// <summary>
    /// A new GUID per instance keeps each test's folder apart from the others and from leftovers.
    /// The "N" format gives 32 hex digits without hyphens.
    /// </summary>
    readonly string _dir = Path.Combine(Path.GetTempPath(), "saml2-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The exe, key and certificate all resolve to the demo project's build output for the
    /// configuration the tests were built in.
    /// </summary>
    static string Exe => Path.Combine(TestSupport.OutputDir("Saml2Demo"), "Saml2ConsoleDemo.exe");
    static string Pfx => Path.Combine(TestSupport.OutputDir("Saml2Demo"), "PKey.pfx");
    static string Cer => Path.Combine(TestSupport.OutputDir("Saml2Demo"), "selfcert.cer");

    public Saml2DemoTests() { Directory.CreateDirectory(_dir); }
    public void Dispose() { Directory.Delete(_dir, true); }

    string Write(string name, string xml) { var path = Path.Combine(_dir, name); File.WriteAllText(path, xml); return path; }

    /// <summary>
    /// Each argument becomes one input line, and a final "0" line is always sent last. For example,
    /// Run("1", "2") writes "1\n2\n0\n" to the demo's stdin.
    /// </summary>
    static string Run(params string[] lines) => TestSupport.RunMono(Exe, string.Join("\n", lines) + "\n0\n");

    /// <summary>The one-line XML the program printed after the label.</summary>
    static string Printed(string output, string label)
    {
        // Ordinal search finds the first occurrence of the label. If the label is absent, the
        // assertion fails with the whole output as its message, so any error the demo printed is
        // shown.
        var start = output.IndexOf(label, StringComparison.Ordinal);
        Assert.True(start >= 0, output);
        start += label.Length;
        // Takes the text from just after the label up to the next newline, so the XML must have
        // been printed on one line. If no newline follows, IndexOf gives -1 and Substring throws.
        return output.Substring(start, output.IndexOf('\n', start) - start);
    }

    /// <summary>
    /// Writes the XML under name, signs it with menu choice 3 using the pfx and its password, and
    /// saves the printed result as "signed-" plus name. The saved path is returned.
    /// </summary>
    string Sign(string name, string xml) =>
        Write("signed-" + name, Printed(Run("3", Pfx, "password", Write(name, xml)), "Signed XML: "));

    [Fact]
    public void TestAssertionAndResponseValidate()
    {
        var output = Run("1", "2");
        // Splitting on the result line yields one more piece than there are matches, so exactly
        // two True results gives a length of 3.
        Assert.Equal(2, output.Split(new[] { "Validation result: True" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void SignedAssertionAndProtocolMessageValidate()
    {
        // Choice 4 verifies a file against the public certificate. Both the signed assertion and
        // the signed protocol request must report True in the same run.
        var output = Run("4", Cer, Sign("a.xml", AssertionXml), "4", Cer, Sign("r.xml", RequestXml));
        Assert.Equal(2, output.Split(new[] { "Validation result: True" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void UnsignedFileIsReported()
    {
        var output = Run("4", Cer, Write("u.xml", AssertionXml));
        Assert.Contains("Message is not signed.", output);
        Assert.Contains("Validation result: False", output);
    }

    [Fact]
    public void EncryptThenDecryptGivesBackTheSignedAssertion()
    {
        var signed = Sign("a.xml", AssertionXml);
        // The empty answer after the certificate fills one more prompt. The printed encrypted XML
        // must name AES-256-CBC.
        var encrypted = Printed(Run("5", signed, Cer, ""), "Encrypted Assertion XML: ");
        Assert.Contains("xmlenc#aes256-cbc", encrypted);
        var decrypted = Printed(Run("6", Write("e.xml", encrypted), Pfx, "password", ""), "Decrypted Assertion XML: ");
        // The decrypted text must equal the signed file byte for byte and must still verify, so
        // the signature survives the round trip through encryption.
        Assert.Equal(File.ReadAllText(signed), decrypted);
        Assert.Contains("Validation result: True", Run("4", Cer, Write("d.xml", decrypted)));
    }
}
