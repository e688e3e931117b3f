using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RALNOVAN.Tests
{
    /// <summary>The start: the AutoCAD stand-in's program loads the plug-in and runs the README's example.</summary>
    public class HostTests
    {
        [Fact]
        public void LoadRunAndQuit_WithTheManifestUnreachable()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            // Five folders up from the test output leads to the stubs folder holding the script.
            var example = Path.Combine(bin, "..", "..", "..", "..", "..", "stubs", "example.txt");
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "acad.exe") + "\" \"" + Path.Combine(bin, "RALNOVAN.dll") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Nothing listens on port 9 of this machine.
            psi.EnvironmentVariables["MIVELIA_UPDATES_URL"] = "http://127.0.0.1:9/manifest.json";
            psi.EnvironmentVariables["MIVELIA_UPDATES_ROOT"] = Path.Combine(Path.GetTempPath(), "ralnovan-host-test");
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Write(File.ReadAllText(example));
                p.StandardInput.Close();
                // The output is read to the end before waiting, so a full pipe can't stall the
                // child.
                var log = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
                Assert.DoesNotContain("failed", log);
                Assert.Contains("AttributeReference NO at (21,7,0) \"R-07\"", log);
                Assert.Contains("Chưa có bản quyền hợp lệ", log);
                Assert.EndsWith("Command: QUIT\n", log);
            }
        }
    }
}
