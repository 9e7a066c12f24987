using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Obvilix.Tests
{
    public class PrerequisiteHelperTests
    {
        [Fact]
        public void RunsPowerShellWithTheFeatureCommandForThisOsVersion()
        {
            var start = new ProcessStartInfo("mono", "\"" + TestPaths.Beside("Obvilix.Setup.PrerequisiteHelper.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["PATH"] = Path.Combine(TestPaths.Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                string expected = Environment.OSVersion.Version.Major >= 10
                    ? "Import-Module ServerManager ; Add-WindowsFeature NET-Framework-Features"
                    : "Import-Module ServerManager ; Add-WindowsFeature as-net-framework";
                Assert.Equal("powershell.exe " + expected, output.Trim());
            }
        }
    }
}
