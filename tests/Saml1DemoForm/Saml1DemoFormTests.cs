/*
 * Drives the SAML 1.1 form demo through its real controls. Each test creates a FormDriver inside a
 * separate AppDomain whose base is the demo's output folder, so the form resolves its Data files
 * there. Calls cross into that domain through a proxy, because FormDriver is a MarshalByRefObject.
 * The driver sets fields, clicks buttons and returns the output pane's text. Dispose closes the
 * form and unloads the domain, then deletes the temp folder and removes the settings registry key
 * if it did not exist before the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// The SAML 1.1 form demo (004). The real form is created in an application domain
/// based in 004's output folder, as when its exe runs, so it finds the Data folder beside the exe.
/// Its backslash paths need MONO_IOMAP=all in the test process.
/// </summary>
public class Saml1DemoFormTests : IDisposable
{
    const string SettingsKey = @"Software\ComponentPro\Saml1DemoForm";
    static readonly string Dir = TestSupport.OutputDir("Saml1DemoForm");
    /// <summary>
    /// Recorded before any form opens, so Dispose deletes the settings key only when this test
    /// created it.
    /// </summary>
    readonly bool _hadSettings = Registry.CurrentUser.OpenSubKey(SettingsKey) != null;
    readonly string _temp = Path.Combine(Path.GetTempPath(), "Saml1DemoForm-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// ApplicationBase is the demo's output folder, where the form's assembly and its Data folder
    /// are found.
    /// </summary>
    readonly AppDomain _domain = AppDomain.CreateDomain("Saml1DemoForm", null, new AppDomainSetup { ApplicationBase = Dir });
    FormDriver _form;

    public Saml1DemoFormTests()
    {
        // Fails at once unless MONO_IOMAP is all.
        Assert.Equal("all", Environment.GetEnvironmentVariable("MONO_IOMAP"));
        Directory.CreateDirectory(_temp);
        _form = Open();
    }

    public void Dispose()
    {
        // The form is closed before its domain is unloaded.
        _form.Close();
        AppDomain.Unload(_domain);
        Directory.Delete(_temp, true);
        if (!_hadSettings)
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
    }

    /// <summary>
    /// Loads this test assembly into the demo's domain and returns a proxy to the driver created
    /// there.
    /// </summary>
    FormDriver Open() => (FormDriver)_domain.CreateInstanceFromAndUnwrap(typeof(FormDriver).Assembly.Location, typeof(FormDriver).FullName);

    static string Data(string file) => Path.Combine(Dir, "Data", file);

    /// <summary>
    /// Splitting on the substring gives one more piece than there are matches: three matches give
    /// four pieces, so the result is 3.
    /// </summary>
    static int Count(string text, string part) => text.Split(new[] { part }, StringSplitOptions.None).Length - 1;

    /// <summary>
    /// Fills the verify tab with the type index, the shipped certificate and the file, then returns
    /// the output of the verify button.
    /// </summary>
    string Verify(int type, string file)
    {
        _form.Set("cbxVerifyType", type.ToString());
        _form.Set("txtVerifyCert", Data("SamlVerify/selfcert.cer"));
        _form.Set("txtVerifyFile", file);
        return _form.Click("btnVerify");
    }

    [Fact]
    public void TestAssertionPrintsNameIdentifierAndAttributes()
    {
        var output = _form.Click("btnTestAssertion");
        Assert.Contains("Name identifier: uid=test,ou=People,dc=test,dc=com", output);
        Assert.Contains("Attribute: email=alex@test.example", output);
        Assert.Contains("Attribute: FirstName=Alex", output);
        Assert.Contains("Attribute: LastName=Doe", output);
    }

    [Fact]
    public void TestSignatureSavesAndVerifiesThreeWays()
    {
        var signed = Data("SamlAssertion/SignedAssertion.xml");
        // Deleting the signed file first means the final File.Exists proves this click wrote it.
        File.Delete(signed);
        var output = _form.Click("btnTestSignature");
        Assert.Equal(3, Count(output, "SAML assertion signature verified: True"));
        Assert.EndsWith("Completed", output.TrimEnd());
        Assert.True(File.Exists(signed));
    }

    [Fact]
    public void TestProtocolRoundTripsRequestAndResponse()
    {
        var output = _form.Click("btnTestProtocol");
        // The base64 artifact's fixed prefix is pinned and must be followed by exactly 28 more
        // base64 characters and a line break.
        Assert.Matches("Assertion artifact: AAGpSo/lzLGbphxMCHPTkemHmC\\+7[A-Za-z0-9+/]{28}\r?\n", output);
        Assert.Matches("Response identifier: _\\w+", output);
        Assert.Matches("In response to: _\\w+", output);
        Assert.DoesNotContain("Bad issuer.", output);
        Assert.EndsWith("Completed", output.TrimEnd());
    }

    [Fact]
    public void TestProtocolSignatureVerifiesRequestAndResponse()
    {
        var output = _form.Click("btnTestProtocolSignature");
        Assert.Contains("SAML request signature verified: True", output);
        Assert.Contains("SAML response signature verified: True", output);
    }

    [Theory]
    [InlineData(0, "SamlSign/UnsignedAssertion.xml")]
    [InlineData(1, "SamlProtocol/UnsignedRequest.xml")]
    [InlineData(2, "SamlProtocol/UnsignedResponse.xml")]
    public void SignedFileVerifiesByType(int type, string input)
    {
        var output = Path.Combine(_temp, "signed.xml");
        // Index 0, 1 or 2 pairs with the assertion, request or response input, and the same index
        // is used to verify the output.
        _form.Set("cbxSignType", type.ToString());
        _form.Set("txtSignKeystore", Data("SamlSign/Pkey.pfx"));
        _form.Set("txtSignPassword", "password");
        _form.Set("txtSignFile", Data(input));
        _form.Set("txtSignOutput", output);
        Assert.EndsWith("Completed", _form.Click("btnSign").TrimEnd());
        Assert.Contains("Verified: True", Verify(type, output));
    }

    [Fact]
    public void ShippedSignedAssertionVerifiesAndAChangedOneDoesNot()
    {
        var shipped = Data("SamlVerify/SignedAssertion.xml");
        Assert.Contains("Verified: True", Verify(0, shipped));
        var changed = Path.Combine(_temp, "changed.xml");
        // Changing one text value in the signed file must make verification fail.
        File.WriteAllText(changed, File.ReadAllText(shipped).Replace(">Alex<", ">Eve<"));
        Assert.Contains("Verified: False", Verify(0, changed));
    }

    [Fact]
    public void SigningAndVerifyingFieldsComeBackAfterReopening()
    {
        string[] names = { "cbxSignType", "txtSignKeystore", "txtSignFile", "txtSignOutput", "txtSignPassword", "cbxVerifyType", "txtVerifyCert", "txtVerifyFile" };
        // Combo boxes take an index written as text, and text boxes take the value itself.
        string[] values = { "2", _temp + "/k.pfx", _temp + "/in.xml", _temp + "/out.xml", "secret", "1", _temp + "/c.cer", _temp + "/v.xml" };
        for (int i = 0; i < names.Length; i++)
            _form.Set(names[i], values[i]);
        // A new driver builds a fresh form, so every value has to come back from saved settings.
        _form.Close();
        _form = Open();
        for (int i = 0; i < names.Length; i++)
            Assert.Equal(values[i], _form.Get(names[i]));
    }
}

/// <summary>Creates and shows the form in the domain it is made in, and works its controls by name.</summary>
public class FormDriver : MarshalByRefObject
{
    /// <summary>
    /// The form type is looked up by assembly-qualified name in the driver's own domain; passing
    /// true makes a missing type throw.
    /// </summary>
    readonly Form _form = (Form)Activator.CreateInstance(Type.GetType("Saml1Demo.Saml1Demo, Saml1DemoForm", true));

    public FormDriver() { _form.Show(); }

    /// <summary>
    /// Takes the first match, searching nested controls such as tab pages.
    /// </summary>
    Control Find(string name) => _form.Controls.Find(name, true)[0];

    public void Set(string name, string value)
    {
        // A combo box is set by the index parsed from the value, and any other control gets Text.
        if (Find(name) is ComboBox box) box.SelectedIndex = int.Parse(value);
        else Find(name).Text = value;
    }

    public string Get(string name) => Find(name) is ComboBox box ? box.SelectedIndex.ToString() : Find(name).Text;

    /// <summary>
    /// Brings the button's tab forward, clicks it and returns the output pane's text. An error box
    /// the click opens is closed after a second and noted, so a failing job fails the test, not hangs it.
    /// </summary>
    public string Click(string name)
    {
        // The button's parent must be a tab page inside a TabControl; selecting that page brings
        // the button forward as on screen.
        var page = (TabPage)Find(name).Parent;
        ((TabControl)page.Parent).SelectedTab = page;
        var box = "";
        // This is a WinForms timer, so it ticks only while the click's work pumps messages, for
        // example inside a modal error box.
        using (var timer = new Timer { Interval = 1000 })
        {
            // Every open form other than the demo counts as an error box: its title is noted and
            // it is closed.
            timer.Tick += (s, e) => { foreach (Form open in Application.OpenForms.Cast<Form>().ToArray()) if (open != _form) { box += "[box: " + open.Text + "]"; open.Close(); } };
            timer.Start();
            ((Button)Find(name)).PerformClick();
        }
        // Noted boxes are appended after the output text, so assertions on the output see them.
        return Get("txtOutput") + box;
    }

    public void Close() => _form.Close();
}
