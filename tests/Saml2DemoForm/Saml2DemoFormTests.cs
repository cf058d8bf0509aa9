/*
 * Tests the 006 form demo in-process against its shipped Data files. Setup checks the environment,
 * clears the settings key, makes a temp folder and opens the form. Dispose reverses all of that
 * and also deletes the three files the encrypt, decrypt and sign jobs write. Helpers find controls
 * by name at any depth, set or read them (combo boxes by index, all others by text) and click
 * buttons. Tests then compare the output pane and written files against the shipped samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The SAML 2.0 form demo (006). The real form is created with its WorkingDir set to
/// 006's output folder, as when its exe runs there, and driven by control names. Its backslash
/// paths need MONO_IOMAP=all in the test process. Each test starts without the form's registry
/// settings and removes them and the files the form wrote.
/// </summary>
public class Saml2DemoFormTests : IDisposable
{
    /// <summary>
    /// The form keeps its field values under this HKCU key. Deleting it with throwOnMissingSubKey
    /// set to false gives each test the form's defaults, even when the key is absent.
    /// </summary>
    const string SettingsKey = @"Software\ComponentPro\Saml2DemoForm";
    static readonly string Dir = TestSupport.OutputDir("Saml2DemoForm");
    /// <summary>
    /// Output paths relative to Data for the encrypt, decrypt and sign jobs. Tests refer to them by
    /// index 0, 1 and 2.
    /// </summary>
    static readonly string[] Outputs = { "Saml2Encrypt/EncryptedSamlResponse.xml", "Saml2Decrypt/DecryptedSamlResponse.xml", "Saml2Sign/Out_SignedSamlResponse.xml" };
    readonly string _temp = Path.Combine(Path.GetTempPath(), "Saml2DemoForm-" + Guid.NewGuid().ToString("N"));
    Form _form;

    public Saml2DemoFormTests()
    {
        // The form runs inside this process, so the test process itself must have been started
        // with MONO_IOMAP=all. Otherwise every test fails here.
        Assert.Equal("all", Environment.GetEnvironmentVariable("MONO_IOMAP"));
        Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
        Directory.CreateDirectory(_temp);
        _form = Open();
    }

    public void Dispose()
    {
        // The form is closed before its registry key is removed, because closing and reopening is
        // how fields come back (see FieldsComeBackAfterCloseAndReopen).
        _form.Close();
        Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
        Directory.Delete(_temp, true);
        foreach (var output in Outputs)
            File.Delete(Data(output));
    }

    static Form Open()
    {
        var form = new Saml2Demo.Saml2Demo();
        // Sets the private _workingDir field by reflection, with a trailing slash, after
        // construction but before Show. This way relative data paths resolve under the 006 output
        // folder from the first display.
        typeof(Saml2Demo.Saml2Demo).GetField("_workingDir", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, Dir + "/");
        form.Show();
        return form;
    }

    static string Data(string file) => Path.Combine(Dir, "Data", file);

    /// <summary>
    /// Counts non-overlapping occurrences, because splitting yields one more piece than there are
    /// matches.
    /// </summary>
    static int Count(string text, string part) => text.Split(new[] { part }, StringSplitOptions.None).Length - 1;

    /// <summary>
    /// Searches nested controls across every tab. Indexing [0] throws when no control has the name,
    /// so a renamed control fails the test.
    /// </summary>
    Control Find(string name) => _form.Controls.Find(name, true)[0];

    void Set(string name, object value)
    {
        // A combo box takes the value as an int index, and any other control takes it as a string.
        // A value of the wrong type makes the cast throw.
        if (Find(name) is ComboBox box) box.SelectedIndex = (int)value;
        else Find(name).Text = (string)value;
    }

    object Get(string name) => Find(name) is ComboBox box ? (object)box.SelectedIndex : Find(name).Text;

    /// <summary>
    /// Brings the button's tab forward, clicks it and returns the output pane's text. An error box
    /// the click opens is closed and noted, so a failing job fails the test instead of hanging it.
    /// </summary>
    string Click(string name)
    {
        var page = (TabPage)Find(name).Parent;
        ((TabControl)page.Parent).SelectedTab = page;
        var box = "";
        using (var timer = new Timer { Interval = 500 })
        {
            // The timer ticks on the UI thread while any dialog the click shows runs its modal
            // loop. Every open form other than the main one has its title recorded and is closed.
            // ToArray copies the list first, because closing forms changes Application.OpenForms.
            timer.Tick += (s, e) => { foreach (var open in Application.OpenForms.Cast<Form>().ToArray()) if (open != _form) { box += "[box: " + open.Text + "]"; open.Close(); } };
            timer.Start();
            ((Button)Find(name)).PerformClick();
        }
        // Appending the dialog titles lets checks such as DoesNotContain("[box") catch an error
        // dialog.
        return Get("txtOutput") + box;
    }

    string Write(string name, string xml) { var path = Path.Combine(_temp, name); File.WriteAllText(path, xml); return path; }

    static XmlElement Load(string file)
    {
        // Whitespace is kept so OuterXml comparisons see the documents exactly as written.
        var doc = new XmlDocument { PreserveWhitespace = true };
        doc.Load(file);
        return doc.DocumentElement;
    }

    [Fact]
    public void TestAssertionVerifiesAndPrintsBothCopies()
    {
        var output = Click("btnTestAssertion");
        // The demo prints the test assertion twice, so the verified line and each detail line must
        // appear exactly twice.
        Assert.Equal(2, Count(output, "Signature verified"));
        foreach (var line in new[] { "Issuer: http://idp.domain.org", "Subject name ID: jane.doe@mail.example",
            "Authentication context: urn:oasis:names:tc:SAML:2.0:ac:classes:InternetProtocolPassword",
            "Attribute name: FirstName", "Attribute value: Jane", "Attribute name: LastName", "Attribute value: Doe" })
            Assert.Equal(2, Count(output, line));
        Assert.DoesNotContain("[box", output);
    }

    [Theory]
    [InlineData(0, "tripledes-cbc")]
    [InlineData(7, "aes256-cbc")]
    public void EncryptThenDecryptByAutoDetectAndByMethod(int type, string cipher)
    {
        // Encrypt type index 0 must record tripledes-cbc, and index 7 must record aes256-cbc.
        Set("cbxEncryptType", type);
        Assert.Contains("Saved EncryptedSamlResponse.xml", Click("btnEncrypt"));
        var encrypted = Data(Outputs[0]);
        Assert.Contains("xmlenc#" + cipher + "\"", File.ReadAllText(encrypted));
        Set("txtDecryptFile", encrypted);
        // Decrypts twice, with decrypt index 0 and with the encrypt index plus one (for example 7
        // gives 8). Each time the earlier output is deleted first, so the compared file is freshly
        // written and must equal the signed response that was encrypted.
        foreach (var decryptType in new[] { 0, type + 1 })
        {
            File.Delete(Data(Outputs[1]));
            Set("cbxDecryptType", decryptType);
            Assert.EndsWith("Saved DecryptedSamlResponse.xml", Click("btnDecrypt").TrimEnd());
            Assert.Equal(File.ReadAllText(Data("Saml2Encrypt/SignedSamlResponse.xml")), File.ReadAllText(Data(Outputs[1])));
        }
    }

    [Fact]
    public void ShippedFilesDecryptAndVerifyAndATamperedCopyFails()
    {
        // Runs with the fields at their defaults. Decrypting the shipped file must give the
        // shipped signed response, with both compared after loading.
        Assert.EndsWith("Saved DecryptedSamlResponse.xml", Click("btnDecrypt").TrimEnd());
        Assert.Equal(Load(Data("Saml2Verify/SignedSamlResponse.xml")).OuterXml, Load(Data(Outputs[1])).OuterXml);
        var output = Click("btnVerify");
        // Removing \r makes the check hold whether the pane ends lines with \r\n or \n.
        Assert.Contains("Verifying SAML protocol message\nVerified: True\nCompleted", output.Replace("\r", ""));
        // Changing one text value in a copy of the signed response must turn the result to False.
        Set("txtVerifyFile", Write("tampered.xml", File.ReadAllText(Data("Saml2Verify/SignedSamlResponse.xml")).Replace(">Jane<", ">John<")));
        Assert.Contains("Verified: False\nCompleted", Click("btnVerify").Replace("\r", ""));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MetadataReadsEntitiesOrOneEntity(bool entities)
    {
        // For the single-entity case, the second EntityDescriptor of the shipped metadata is
        // written alone. That is the SP entity, so the IdP entity ID appears only in the entities
        // case.
        if (!entities)
            Set("txtMetadataFile", Write("entity.xml", Load(Data("Saml2Metadata/Metadata.xml")).GetElementsByTagName("md:EntityDescriptor")[1].OuterXml));
        var output = Click("btnMetadataRead");
        Assert.Contains(entities ? "Reading SAML entities descriptor metadata" : "Reading SAML entity descriptor metadata", output);
        Assert.Contains("entityID=\"http://sp.sample.example\"", output);
        Assert.Equal(entities, output.Contains("entityID=\"http://idp.sample.example\""));
        Assert.EndsWith("Completed", output.TrimEnd());
    }

    [Theory]
    [InlineData("protocol")]
    [InlineData("assertion")]
    [InlineData("metadata")]
    public void SignThenVerifyByRootNamespace(string kind)
    {
        // The kind chooses the input: the default unsigned response for protocol, its first
        // Assertion alone for assertion, or the shipped metadata. The verify message must then
        // name that kind.
        if (kind == "assertion")
            Set("txtSignFile", Write("assertion.xml", Load(Data("Saml2Sign/UnsignedSamlResponse.xml")).GetElementsByTagName("saml:Assertion")[0].OuterXml));
        if (kind == "metadata")
            Set("txtSignFile", Data("Saml2Metadata/Metadata.xml"));
        Assert.Contains("Saved Out_SignedSamlResponse.xml\nCompleted", Click("btnSign").Replace("\r", ""));
        Set("txtVerifyFile", Data(Outputs[2]));
        Assert.Contains("Verifying SAML " + kind + " message\nVerified: True\nCompleted", Click("btnVerify").Replace("\r", ""));
    }

    [Fact]
    public void FieldsComeBackAfterCloseAndReopen()
    {
        // Every field gets a value that differs from a fresh form's. Write returns real paths
        // under the temp folder for the file fields.
        var fields = new Dictionary<string, object>
        {
            { "txtEncryptCert", Write("a.cer", "") }, { "cbxEncryptType", 5 },
            { "txtDecryptPassword", "secret" }, { "cbxDecryptType", 8 },
            { "txtMetadataFile", Write("m.xml", "") }, { "txtSignOutput", Write("s.xml", "") },
            { "txtVerifyCert", Write("v.cer", "") },
        };
        foreach (var field in fields) Set(field.Key, field.Value);
        _form.Close();
        // The reopened form must load the saved values. It replaces _form, so Dispose closes it.
        _form = Open();
        foreach (var field in fields) Assert.Equal(field.Value, Get(field.Key));
    }
}
