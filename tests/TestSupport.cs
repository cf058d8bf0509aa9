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

    /// <summary>Runs an exe with mono, feeding it stdin, and returns what it printed.</summary>
    public static string RunMono(string exe, string stdin, string workingDir = null, IDictionary<string, string> env = null, string args = "")
    {
        var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = workingDir ?? Path.GetDirectoryName(exe),
        };
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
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
