/*
 * Runs the VsHost example under mono with its own registry folder and TMPDIR inside a per-test
 * temp folder. Tests check what the sited package prints and what it logs to Install.log. Product
 * builds a product root with a bin/Net2_0 folder, by default holding the mail assembly from the
 * stubs build, which is passed with --root. Without --root the package has to find the product
 * through the registry, and with no key it logs the error under TMPDIR. One test loads the package
 * assembly directly to look up ids by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

/// <summary>
/// The real package, sited by the VsHost example run the way the README starts it, each
/// run with its own registry folder, temp folder and product root.
/// </summary>
public class VsPackageTests : IDisposable
{
    /// <summary>
    /// The registry path where the product keys are looked up. Its text appears verbatim in the
    /// logged error, and its lowercased, slash-separated form is the folder path checked under the
    /// registry folder.
    /// </summary>
    const string Key = @"SOFTWARE\Wow6432Node\Microsoft\.NETFramework\AssemblyFolders\";
    readonly string _dir = Path.Combine(Path.GetTempPath(), "VsHost-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The check is needed because VsPackageIdsByName runs VsHost never and so creates no folder.
    /// </summary>
    public void Dispose() { if (Directory.Exists(_dir)) Directory.Delete(_dir, true); }

    string Bin => Path.Combine(_dir, "product", "bin", "Net2_0");
    /// <summary>
    /// Read after a run; it throws if no Install.log was written in the product root.
    /// </summary>
    string InstallLog => File.ReadAllText(Path.Combine(_dir, "product", "Install.log"));

    string Product(bool mailStandIn = true)
    {
        Directory.CreateDirectory(Bin);
        // Skipped when a test writes its own ComponentPro.Mail.dll into Bin instead.
        if (mailStandIn)
            File.Copy(Path.Combine(TestSupport.OutputDir("stubs/ComponentPro.Mail"), "ComponentPro.Mail.dll"), Path.Combine(Bin, "ComponentPro.Mail.dll"));
        return Path.Combine(_dir, "product");
    }

    string VsHost(string args)
    {
        // A new registry folder per test means no product key exists until a run writes one.
        // TMPDIR must exist, because a run without a key logs to tmp/Install.log.
        var env = new Dictionary<string, string> { ["MONO_REGISTRY_PATH"] = Path.Combine(_dir, "registry"), ["TMPDIR"] = Path.Combine(_dir, "tmp") };
        Directory.CreateDirectory(env["TMPDIR"]);
        // Nothing is sent on stdin; args name the package and its options.
        return TestSupport.RunMono(Path.Combine(TestSupport.OutputDir("ComponentVsPackage/example/VsHost"), "VsHost.exe"), "", null, env, args);
    }

    [Fact]
    public void MailPackageInstallsItsComponentsAndLogsIt()
    {
        var output = VsHost("MailPackage --root " + Product());
        foreach (var name in new[] { "Imap", "Pop3", "Smtp" })
        {
            Assert.Contains($"Toolbox add: {name} [ComponentPro Mail] ComponentPro.Net.Mail.{name}", output);
            Assert.Contains($"Installing toolbox item {name} to ComponentPro Mail", InstallLog);
        }
        Assert.Contains("Installation completed successfully.", InstallLog);
    }

    [Fact]
    public void UpgradeRemovesThenAdds()
    {
        var output = VsHost("MailPackage --upgrade --root " + Product());
        // Only output after the upgrade banner counts. The removes of Imap and Smtp must appear,
        // and the Imap and Smtp adds must come after the last remove.
        var upgrade = output.Substring(output.IndexOf("Upgrading the toolbox"));
        var lastRemove = upgrade.IndexOf("Toolbox remove: Smtp [ComponentPro Mail]");
        Assert.True(upgrade.IndexOf("Toolbox remove: Imap [ComponentPro Mail]") > 0 && lastRemove > 0, output);
        Assert.True(upgrade.IndexOf("Toolbox add: Imap") > lastRemove && upgrade.IndexOf("Toolbox add: Smtp") > lastRemove, output);
        Assert.Contains("Toolbox upgraded.", InstallLog);
    }

    [Fact]
    public void ProKeyIsUsedWhenThePlainKeyIsMissing()
    {
        // This first run, with --root, leaves the plain key in this test's registry.
        VsHost("MailPackage --root " + Product());
        // The installer's plain key, written by the first run, is renamed to the -Pro edition's key.
        var keys = Path.Combine(_dir, "registry", "LocalMachine", Key.Replace('\\', '/').ToLowerInvariant());
        Directory.Move(Path.Combine(keys, "ultimatemailnet"), Path.Combine(keys, "ultimatemail-pronet"));
        File.Delete(Path.Combine(_dir, "product", "Install.log"));

        // No --root here, so the product root must come from the renamed key. The log is written
        // to the same product folder, which is why the old log was deleted.
        var output = VsHost("MailPackage");
        Assert.Contains("Toolbox add: Pop3 [ComponentPro Mail]", output);
        Assert.Contains("Installation completed successfully.", InstallLog);
    }

    [Fact]
    public void WithoutKeyNothingIsAddedAndTheErrorIsLogged()
    {
        // With no --root and an empty registry, nothing is added and the error log goes to TMPDIR.
        var output = VsHost("MailPackage");
        Assert.DoesNotContain("Toolbox add", output);
        var log = File.ReadAllText(Path.Combine(_dir, "tmp", "Install.log"));
        Assert.Contains($"Neither '{Key}UltimateMailNet' or '{Key}UltimateMail-ProNet' found.", log);
        Assert.Contains("FileNotFoundException", log);
    }

    [Fact]
    public void ListedTypeMissingFromItsAssemblyIsSkippedAndLogged()
    {
        var root = Product(mailStandIn: false);
        // Saves a dynamic ComponentPro.Mail.dll into Bin that holds only Imap and Smtp, both
        // derived from Component. Pop3 is therefore missing from the assembly.
        var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ComponentPro.Mail"), AssemblyBuilderAccess.Save, Bin);
        var module = assembly.DefineDynamicModule("ComponentPro.Mail", "ComponentPro.Mail.dll");
        foreach (var name in new[] { "Imap", "Smtp" })
            module.DefineType("ComponentPro.Net.Mail." + name, TypeAttributes.Public, typeof(Component)).CreateType();
        assembly.Save("ComponentPro.Mail.dll");

        var output = VsHost("MailPackage --root " + root);
        Assert.Contains("Toolbox add: Imap", output);
        Assert.Contains("Toolbox add: Smtp", output);
        Assert.DoesNotContain("Pop3", output);
        Assert.Contains("Toolbox item type ComponentPro.Net.Mail.Pop3 not found in ComponentPro.Mail", InstallLog);
    }

    [Fact]
    public void PackageWhoseListedAssemblyIsMissingInstallsNothing()
    {
        // The package's ComponentPro.BounceInspector.dll is absent from Bin. The load failure must
        // be logged, with no success line.
        var output = VsHost("BounceInspectorPackage --root " + Product());
        Assert.DoesNotContain("Toolbox add", output);
        Assert.Contains("ComponentPro.BounceInspector.dll", InstallLog);
        Assert.Contains("FileNotFoundException", InstallLog);
        Assert.DoesNotContain("Installation completed successfully.", InstallLog);
    }

    [Fact]
    public void AboutBoxAnswers()
    {
        // Run without --root and without any registry key.
        var output = VsHost("StudioPackage");
        Assert.Contains("OfficialName: ComponentPro Controls", output);
        Assert.Contains("ProductDetails: ComponentPro Controls.\r\nFor more information see http://www.componentpro.example", output);
        Assert.Contains("ProductID: 1.2", output);
        Assert.Contains("IdIcoLogoForAboutbox: 400", output);
        // The About box as Visual Studio fills it from the package's "VSPackage" resources.
        Assert.Contains("Resource #110: ComponentPro Controls\n", output);
        Assert.Contains("Resource #112: ComponentPro Controls.\r\nFor more information see http://www.componentpro.example", output);
        Assert.Contains("Resource 400: icon 16x16", output);
    }

    [Theory]
    [InlineData("MailPackage", "e79bade7-6755-466f-9788-3d8243bd0004")]
    [InlineData("NoSuchPackage", null)]
    public void VsPackageIdsByName(string name, string id)
    {
        // Loads the package assembly into the test process. ByName must return the id string for a
        // known name and null for an unknown one.
        var package = Assembly.LoadFrom(Path.Combine(TestSupport.OutputDir("ComponentVsPackage"), "ComponentVsPackage.dll"));
        var byName = package.GetType("ComponentPro.VsPackageIds", true).GetMethod("ByName");
        Assert.Equal(id, byName.Invoke(null, new object[] { name }));
    }
}
