using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

// The parts' tests share the process: its current folder, environment, registry and windows.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Finds the tree's built programs and runs them with mono, the way the README starts them.
/// </summary>
static class TestSupport
{
    public static readonly string Root = FindRoot();

    static string FindRoot()
    {
        var dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Security.sln")))
            dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
        return dir;
    }

    /// <summary>The output folder of a part's project, in the configuration the tests were built in.</summary>
    public static string OutputDir(string part)
    {
        var testOut = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        var configuration = Path.GetFileName(Path.GetDirectoryName(testOut));
        return Path.Combine(Root, part, "bin", configuration, "net48");
    }

    /// <summary>How the README starts an exe: with mono and MONO_IOMAP=all, from the given folder.</summary>
    public static ProcessStartInfo MonoStart(string exe, string args, string workingDir)
    {
        var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, WorkingDirectory = workingDir };
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        return start;
    }

    /// <summary>Runs an exe with mono, feeding it stdin, and returns what it printed.</summary>
    public static string RunMono(string exe, string stdin, string workingDir = null, IDictionary<string, string> env = null, string args = "")
    {
        var start = MonoStart(exe, args, workingDir ?? Path.GetDirectoryName(exe));
        start.RedirectStandardInput = start.RedirectStandardOutput = start.RedirectStandardError = true;
        if (env != null)
            foreach (var pair in env) start.EnvironmentVariables[pair.Key] = pair.Value;
        using (var process = Process.Start(start))
        {
            var error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(stdin);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            if (!process.WaitForExit(120000)) { process.Kill(); throw new TimeoutException(exe); }
            return output + error.Result;
        }
    }
}
