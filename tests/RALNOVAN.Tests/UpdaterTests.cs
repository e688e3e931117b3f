/*
 * Tests the MIVELIA updater against a real HTTP server. UpdateServerFixture serves a temp folder
 * with python3 and, for the whole class, points the updater's environment variables at temp
 * folders. Each test publishes a manifest, zip and installer tool with Offer, registers the
 * plug-in and drives MiveliaUpdater through check, queue, cancel, skip and install, reading its
 * messages from the captured console. The constructor wipes the per-test folders and lays out a
 * fake installed bundle. The later tests check the version, manifest and pending-file rules on
 * their own.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Autodesk.AutoCAD.Runtime;
using MIVELIA.Updater;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace RALNOVAN.Tests
{
    /// <summary>
    /// The update server for the updater tests: a temp folder served on 127.0.0.1 by
    /// python3 -m http.server, with the updater's env settings pointed at temp folders.
    /// </summary>
    public sealed class UpdateServerFixture : IDisposable
    {
        /// <summary>
        /// A new folder for each fixture, so separate runs never share files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ralnovan-upd-" + Guid.NewGuid().ToString("N"));
        public string Www => Path.Combine(Root, "www");
        public readonly string BaseUrl;
        readonly Process _server;
        readonly string[] _vars = { "MIVELIA_UPDATES_ROOT", "MIVELIA_UPDATES_URL", "XDG_DATA_HOME" };
        readonly string[] _saved;

        public UpdateServerFixture()
        {
            Directory.CreateDirectory(Www);
            // Binding to port 0 lets the OS pick a free port; the listener is stopped so python
            // can take that port.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var psi = new ProcessStartInfo("python3", $"-m http.server {port} --bind 127.0.0.1 --directory \"{Www}\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,   // its request log
                RedirectStandardOutput = true,
            };
            _server = Process.Start(psi);
            // Both streams are drained with empty handlers so the server never blocks on a full
            // pipe.
            _server.ErrorDataReceived += (s, e) => { };
            _server.OutputDataReceived += (s, e) => { };
            _server.BeginErrorReadLine();
            _server.BeginOutputReadLine();
            BaseUrl = "http://127.0.0.1:" + port + "/";
            // Waits until the server accepts a connection, retrying every 100 ms; once i reaches
            // 100 the filter fails and the SocketException ends the fixture.
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) break; }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            }

            // The old values are kept so Dispose can restore them; one that was unset is set back
            // to null, which removes it.
            _saved = _vars.Select(Environment.GetEnvironmentVariable).ToArray();
            Environment.SetEnvironmentVariable("MIVELIA_UPDATES_ROOT", Path.Combine(Root, "updates"));
            Environment.SetEnvironmentVariable("MIVELIA_UPDATES_URL", BaseUrl + "manifest.json");
            // LocalApplicationData under mono, where PendingInstall.ToolPath lives.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        }

        public void Dispose()
        {
            for (int i = 0; i < _vars.Length; i++) Environment.SetEnvironmentVariable(_vars[i], _saved[i]);
            // A server already gone or a folder that can't be deleted doesn't fail the dispose.
            try { _server.Kill(); _server.WaitForExit(5000); } catch { }
            _server.Dispose();
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    /// <summary>
    /// xUnit builds a new instance for each test but shares one UpdateServerFixture across the
    /// class, so the constructor clears what earlier tests left.
    /// </summary>
    public class UpdaterTests : IClassFixture<UpdateServerFixture>, IDisposable
    {
        readonly UpdateServerFixture _srv;
        readonly TextWriter _console = Console.Out;
        readonly StringWriter _out = new StringWriter();
        readonly string _bundle;   // the installed plug-in's folder, as AutoCAD's ApplicationPlugins holds it

        public UpdaterTests(UpdateServerFixture srv)
        {
            _srv = srv;
            // Deleting updates, data and plugins removes whatever earlier tests wrote there,
            // pending installs and the old bundle included.
            foreach (var d in new[] { "updates", "data", "plugins" }.Select(d => Path.Combine(srv.Root, d)))
                if (Directory.Exists(d)) Directory.Delete(d, true);
            _bundle = Path.Combine(srv.Root, "plugins", "RALNOVAN.bundle");
            Directory.CreateDirectory(Path.Combine(_bundle, "Contents"));
            // The installed dll is only a text file holding 1.0.0.
            File.WriteAllText(Path.Combine(_bundle, "Contents", "RALNOVAN.dll"), "1.0.0");
            // Updater messages go to the console, so it is captured for each test and restored in
            // Dispose.
            Console.SetOut(_out);
        }

        public void Dispose() => Console.SetOut(_console);

        /// <summary>Publishes a manifest offering this version, with a real bundle zip and the
        /// installer tool. The installed RALNOVAN.dll is 1.0.0.0.</summary>
        void Offer(string version, string minVersion = null, string sha = null)
        {
            // The zip is built from a scratch folder laid out like a bundle: Contents/RALNOVAN.dll
            // holding the version text, and PackageContents.xml.
            var src = Path.Combine(_srv.Root, "zip-src");
            if (Directory.Exists(src)) Directory.Delete(src, true);
            Directory.CreateDirectory(Path.Combine(src, "Contents"));
            File.WriteAllText(Path.Combine(src, "Contents", "RALNOVAN.dll"), version);
            File.WriteAllText(Path.Combine(src, "PackageContents.xml"), "<ApplicationPackage/>");
            var zip = Path.Combine(_srv.Www, "RALNOVAN-" + version + ".zip");
            if (File.Exists(zip)) File.Delete(zip);
            ZipFile.CreateFromDirectory(src, zip);

            var tool = Path.Combine(_srv.Www, "MIVELIAUpdater.exe");
            // The updater tool built beside the tests is served too, and its hash goes into the
            // manifest's updater entry.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MIVELIAUpdater.exe"), tool, true);

            // Doubled braces and quotes are literal in this verbatim interpolated string; sha
            // replaces the zip's real hash, and a null minVersion is written as JSON null.
            File.WriteAllText(Path.Combine(_srv.Www, "manifest.json"), $@"{{
  ""updater"": {{ ""version"": ""1.0.0"", ""url"": ""{_srv.BaseUrl}MIVELIAUpdater.exe"", ""sha256"": ""{PendingInstall.Sha256Of(tool)}"" }},
  ""apps"": {{ ""RALNOVAN"": {{
    ""version"": ""{version}"", ""minVersion"": {(minVersion == null ? "null" : "\"" + minVersion + "\"")},
    ""url"": ""{_srv.BaseUrl}RALNOVAN-{version}.zip"", ""sha256"": ""{sha ?? PendingInstall.Sha256Of(zip)}"",
    ""size"": {new FileInfo(zip).Length}, ""bundleFolder"": ""RALNOVAN.bundle"", ""notes"": ""Sửa lỗi"" }} }}
}}");
        }

        static void Register() => MiveliaUpdater.Start("RALNOVAN", null, typeof(MyPlugin).Assembly);

        /// <summary>The update a check offers now, for the plug-in installed in _bundle.</summary>
        AvailableUpdate Offered()
        {
            Register();
            // Find(true) also returns updates put off with RemindLater, and Single asserts there
            // is exactly one; PluginDir is pointed at the fake bundle so an install targets
            // _bundle.
            var u = MiveliaUpdater.Find(true).Single();
            u.PluginDir = Path.Combine(_bundle, "Contents");
            return u;
        }

        // --- one test a job ------------------------------------------------

        [Fact]
        public void Load_NewerVersionReachesTrayNotice()
        {
            // A version no other test offers, so the notice can only come from this load's check.
            Offer("1.1.7");
            ((IExtensionApplication)new MyPlugin()).Initialize();
            // The check runs in the background; AutoCAD's Idle shows its result.
            for (int i = 0; i < 100 && !_out.ToString().Contains("RALNOVAN 1.1.7"); i++)
            {
                // Up to 100 rounds of 100 ms, each raising Idle so a finished background check can
                // show its notice.
                Thread.Sleep(100);
                AcApp.RaiseIdle();
            }
            // The notice reaches the console and a tray item is added to the status bar.
            Assert.Contains("MIVELIA - Có bản cập nhật mới: RALNOVAN 1.1.7", _out.ToString());
            Assert.NotEmpty(AcApp.StatusBar.TrayItems);
        }

        [Fact]
        public void CheckNow_SaysUpToDate_OrShowsTheOffer()
        {
            Offer("1.0.0");
            Register();
            MiveliaUpdater.CheckNow();
            Assert.Contains("Không có bản cập nhật mới: RALNOVAN 1.0.0.0", _out.ToString());

            // Offer rewrites manifest.json, so the next check sees 1.2.0.
            Offer("1.2.0");
            MiveliaUpdater.CheckNow();
            Assert.Contains("Có bản cập nhật mới: RALNOVAN 1.2.0", _out.ToString());
        }

        [Fact]
        public void Queue_StagesTheVerifiedZip_AndFetchesTheTool()
        {
            Offer("1.1.0");
            var u = Offered();
            // The manifest carries a hash and PluginDir lies inside RALNOVAN.bundle, which
            // CanAutoInstall needs.
            Assert.True(u.CanAutoInstall);

            // The download, check and staging are done by the time QueueInstall returns, since the
            // asserts follow with no waiting.
            MiveliaUpdater.QueueInstall(u);

            var p = PendingInstall.Load("RALNOVAN");
            Assert.Equal(PendingInstall.StateStaged, p.State);
            // The target is the bundle folder, the parent of PluginDir.
            Assert.Equal(_bundle, p.Target);
            Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(p.StagedDir, "Contents", "RALNOVAN.dll")));
            Assert.True(MiveliaUpdater.IsQueued(u));
            Assert.True(File.Exists(PendingInstall.ToolPath));
        }

        [Fact]
        public void Queue_WrongHash_EndsInError()
        {
            // A made-up hash in place of the zip's, so verification fails.
            Offer("1.1.0", sha: new string('0', 64));
            var u = Offered();

            MiveliaUpdater.QueueInstall(u);

            var p = PendingInstall.Load("RALNOVAN");
            Assert.Equal(PendingInstall.StateError, p.State);
            Assert.Contains("SHA-256", p.Error);
            Assert.False(MiveliaUpdater.IsQueued(u));
        }

        [Fact]
        public void Cancel_RemovesThePendingInstall()
        {
            Offer("1.1.0");
            var u = Offered();
            MiveliaUpdater.QueueInstall(u);
            // Read before cancelling, to prove the work folder goes too.
            var workDir = PendingInstall.Load("RALNOVAN").WorkDir;

            MiveliaUpdater.CancelInstall(u);

            Assert.Null(PendingInstall.Load("RALNOVAN"));
            Assert.False(Directory.Exists(workDir));
            Assert.False(MiveliaUpdater.IsQueued(u));
        }

        [Fact]
        public void SkipAndRemindLater_KeepLaterChecksQuiet()
        {
            Offer("1.1.0");
            var u = Offered();

            // A skipped version stays quiet for CheckNow.
            MiveliaUpdater.SkipVersion(u);
            MiveliaUpdater.CheckNow();
            Assert.Contains("Không có bản cập nhật mới", _out.ToString());

            // A later version is offered again, until remind-later (which QICUPDATE ignores).
            Offer("1.2.0");
            // RemindLater hides 1.2.0 from Find(false) for a day, while Find(true) still returns
            // it.
            MiveliaUpdater.RemindLater(Offered(), TimeSpan.FromDays(1));
            Assert.Empty(MiveliaUpdater.Find(false));
            Assert.Single(MiveliaUpdater.Find(true));
        }

        [Fact]
        public void Tool_ReplacesTheBundleFolder()
        {
            Offer("1.1.0");
            MiveliaUpdater.QueueInstall(Offered());
            // A file only the old bundle has, to show the folder is replaced, not merged.
            File.WriteAllText(Path.Combine(_bundle, "old-only.txt"), "");

            // The tool waits for AutoCAD's process to exit; here a process that ends a second later.
            using (var acad = Process.Start("sleep", "1"))
            using (var tool = Process.Start(new ProcessStartInfo(PendingInstall.ToolPath, acad.Id.ToString())
                   { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                Assert.True(tool.WaitForExit(30000));
                Assert.Equal(0, tool.ExitCode);
                // The tool did not finish before the process it waits for.
                Assert.True(acad.HasExited);
            }

            Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(_bundle, "Contents", "RALNOVAN.dll")));
            Assert.True(File.Exists(Path.Combine(_bundle, "PackageContents.xml")));
            Assert.False(File.Exists(Path.Combine(_bundle, "old-only.txt")));
            // A finished install removes its pending record.
            Assert.Null(PendingInstall.Load("RALNOVAN"));
        }

        // --- the rules the jobs rest on --------------------------------------

        [Theory]
        [InlineData("1.2.10", "1.2.9", 1)]
        [InlineData("1.2", "1.2.0", 0)]
        [InlineData("1.0.0.0", "1.1.0", -1)]
        [InlineData("v1.2.3-beta", "1.2.3", 0)]
        [InlineData("1.2-3", "1.2.3", 0)]
        [InlineData(null, "0.0", 0)]
        [InlineData("x.1", "0.1", 0)]
        public void CompareVersion_IsNumericPartByPart(string a, string b, int expected)
        {
            // Parts compare as numbers, so 10 beats 9; missing parts are zero; the v and -beta
            // around 1.2.3 are ignored, - splits like a dot, a part with no digits such as x
            // counts as 0, and null compares as 0.0.
            Assert.Equal(expected, UpdateManifest.CompareVersion(a, b));
        }

        [Fact]
        public void Manifest_DropsWhatCantBeUsed()
        {
            // The updater entry lacks sha256 and two apps lack a version or aren't objects, so
            // only Ralnovan survives.
            var m = UpdateManifest.Parse(@"{
              ""updater"": { ""url"": ""http://127.0.0.1/u.exe"" },
              ""apps"": { ""noversion"": { ""url"": ""x"" }, ""notobject"": 5, ""Ralnovan"": { ""version"": 2.5, ""size"": 12 } } }");
            Assert.Null(m.Updater);                        // no sha256: can't be verified
            Assert.Equal(new[] { "Ralnovan" }, m.Apps.Keys);
            Assert.Equal("2.5", m.Apps["RALNOVAN"].Version); // case-insensitive code, bare number
            Assert.Equal(12, m.Apps["RALNOVAN"].Size);
            // A root that isn't an object, or a trailing comma, gives a FormatException.
            Assert.Throws<FormatException>(() => UpdateManifest.Parse("[1]"));
            Assert.Throws<FormatException>(() => UpdateManifest.Parse(@"{ ""apps"": {}, }"));
        }

        [Fact]
        public void PendingFile_RoundTrips()
        {
            // Target holds backslashes and quotes and Error a newline and Vietnamese text, all of
            // which must survive the JSON.
            var p = new PendingInstall { AppCode = "RALNOVAN", Version = "1.1.0", Size = 42, Target = @"C:\a ""b""\c", Error = "lỗi\n" };
            p.Save();
            var back = PendingInstall.Load("RALNOVAN");
            Assert.Equal(p.ToJson(), back.ToJson());
            Assert.Equal(@"C:\a ""b""\c", back.Target);
            // A new entry starts in the queued state.
            Assert.Equal(PendingInstall.StateQueued, back.State);

            // A BOM is read past; a .tmp leftover and an entry without a code are not listed.
            File.WriteAllText(Path.Combine(PendingInstall.PendingDir, "x.json"), "\uFEFF{ \"version\": \"1\" }");
            File.WriteAllText(Path.Combine(PendingInstall.PendingDir, "y.json.tmp"), "{ \"appCode\": \"Y\" }");
            Assert.Equal("1", PendingInstall.FromJson("\uFEFF{ \"version\": \"1\" }").Version);
            Assert.Equal(new[] { "RALNOVAN" }, PendingInstall.LoadAll().Select(x => x.AppCode));

            PendingInstall.Delete("RALNOVAN");
            Assert.Null(PendingInstall.Load("RALNOVAN"));
        }

        [Fact]
        public void AvailableUpdate_MandatoryAutoInstallAndOpenUrl()
        {
            var e = new UpdateEntry { AppCode = "RALNOVAN", Version = "1.1.0", MinVersion = "1.0.1", Url = "u", Sha256 = "s", BundleFolder = "RALNOVAN.bundle" };
            var u = new AvailableUpdate { CurrentVersion = "1.0.0.0", Latest = e, PluginDir = Path.Combine(_bundle, "Contents") };
            Assert.True(u.Mandatory);
            Assert.True(u.CanAutoInstall);
            Assert.Equal("u", u.OpenUrl);

            e.PageUrl = "page";
            e.MinVersion = "1.0";
            e.Sha256 = null;
            Assert.Equal("page", u.OpenUrl);
            Assert.False(u.Mandatory);
            Assert.False(u.CanAutoInstall);   // can't be verified
            e.Sha256 = "s";
            u.PluginDir = _srv.Root;          // not inside a RALNOVAN.bundle
            Assert.False(u.CanAutoInstall);
        }

        [Fact]
        public void Check_MandatoryIgnoresSkip_AndAFailedCheckIsReported()
        {
            // minVersion 1.1.0 is above the installed version, so the offer is mandatory and
            // neither skip nor remind-later hides it from Find(false).
            Offer("1.1.0", minVersion: "1.1.0");
            var u = Offered();
            MiveliaUpdater.SkipVersion(u);
            MiveliaUpdater.RemindLater(u, TimeSpan.FromDays(1));
            Assert.True(MiveliaUpdater.Find(false).Single().Mandatory);

            // Without manifest.json the server answers with an error, so every check fails.
            File.Delete(Path.Combine(_srv.Www, "manifest.json"));
            Register();                      // the background check fails silently
            MiveliaUpdater.CheckNow();
            Assert.Contains("Không kiểm tra được bản cập nhật", _out.ToString());
        }
    }
}
