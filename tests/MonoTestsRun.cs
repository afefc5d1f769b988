using System.Diagnostics;
using Xunit;

namespace Tests
{
    /// <summary>Runs one class of tests/MonoTests under Mono with xunit.runner.console, from its build output or a copy of it.</summary>
    public static class MonoTestsRun
    {
        public static readonly string Build = Path.Combine(ApiHost.RepoRoot, "tests", "MonoTests", "bin", ApiHost.Configuration, "net48");

        public static void Passes(string TestClass, string Folder, params (string Name, string Value)[] Environment)
        {
            string packages = System.Environment.GetEnvironmentVariable("NUGET_PACKAGES") ?? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".nuget", "packages");
            var start = new ProcessStartInfo("mono", new[]
            {
                Path.Combine(packages, "xunit.runner.console", "2.9.3", "tools", "net48", "xunit.console.exe"),
                Path.Combine(Folder, "MonoTests.dll"), "-class", "MonoTests." + TestClass, "-parallel", "none", "-noshadow"
            })
            { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var (name, value) in Environment) start.Environment[name] = value;
            using Process mono = Process.Start(start);
            string output = mono.StandardOutput.ReadToEnd() + mono.StandardError.ReadToEnd();
            mono.WaitForExit();
            Assert.True(mono.ExitCode == 0 && output.Contains("Failed: 0") && !output.Contains("Total: 0,"), output);
        }
    }
}
