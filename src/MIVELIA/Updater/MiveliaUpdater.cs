using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

[assembly: InternalsVisibleTo("RALNOVAN.Tests")]

namespace MIVELIA.Updater
{
    /// <summary>
    /// A newer release the manifest offers for an installed app: what the notice and the details
    /// dialog show, and what their buttons hand back to MiveliaUpdater.
    /// </summary>
    public sealed class AvailableUpdate
    {
        public string DisplayName;
        public string CurrentVersion;
        public UpdateEntry Latest;

        /// <summary>Folder of the installed plug-in's assembly. The bundle folder is looked for
        /// from here upwards.</summary>
        internal string PluginDir;

        /// <summary>The installed version is below the entry's MinVersion, so the update can't be
        /// skipped or put off.</summary>
        public bool Mandatory =>
            !string.IsNullOrEmpty(Latest.MinVersion)
            && UpdateManifest.CompareVersion(CurrentVersion, Latest.MinVersion) < 0;

        /// <summary>The install folder was found and the download can be verified, so it can be
        /// replaced in place after AutoCAD exits.</summary>
        public bool CanAutoInstall =>
            MiveliaUpdater.FindBundle(PluginDir, Latest.BundleFolder) != null
            && !string.IsNullOrEmpty(Latest.Url)
            && !string.IsNullOrEmpty(Latest.Sha256);

        /// <summary>The download page, else the download itself. Null when the entry has neither.</summary>
        public string OpenUrl => !string.IsNullOrEmpty(Latest.PageUrl) ? Latest.PageUrl : Latest.Url;
    }

    /// <summary>
    /// Checks the released-updates manifest for the apps that started it, tells the user through
    /// UpdateNotifier, and stages downloads that the installer tool (PendingInstall.ToolPath) puts in
    /// place once AutoCAD has exited.
    /// </summary>
    public static class MiveliaUpdater
    {
        /// <summary>The manifest address. The env override points a test or a sandbox at another
        /// server.</summary>
        static string ManifestUrl =>
            Environment.GetEnvironmentVariable("MIVELIA_UPDATES_URL")
            ?? "https://www.vendor.example/updates/manifest.json";

        sealed class App
        {
            public string Code, Name, Version, Dir;
        }

        static readonly object _lock = new object();
        static readonly Dictionary<string, App> _apps = new Dictionary<string, App>(StringComparer.OrdinalIgnoreCase);

        // The last manifest read, for its updater tool entry.
        static volatile UpdateManifest _manifest;

        // Result of the background check, waiting for Idle to show it on AutoCAD's thread.
        static List<AvailableUpdate> _found;

        static bool _hooked;
        static bool _toolStarted;
        static UpdateNotifier _notifier;

        /// <summary>
        /// Registers an app and checks for its update in the background. Called from the plug-in's
        /// Initialize, so nothing here may throw or wait on the network.
        /// </summary>
        /// <param name="displayName">Name shown to the user; null uses the app code.</param>
        public static void Start(string appCode, string displayName, Assembly assembly)
        {
            try
            {
                var app = new App
                {
                    Code = appCode,
                    Name = displayName ?? appCode,
                    Version = assembly.GetName().Version.ToString(),
                    // Empty for an assembly loaded from bytes: then it can't be installed in place.
                    Dir = string.IsNullOrEmpty(assembly.Location) ? null : Path.GetDirectoryName(assembly.Location),
                };
                lock (_lock) _apps[appCode] = app;

                // Hooked once, on AutoCAD's thread: Idle is where a background result gets shown.
                if (!_hooked)
                {
                    _hooked = true;
                    AcApp.Idle += OnIdle;
                    AcApp.BeginQuit += OnBeginQuit;
                }

                Task.Run(() =>
                {
                    // An unreachable server or a bad manifest only means no notice this session.
                    try
                    {
                        var found = Find(false);
                        if (found.Count > 0) Interlocked.Exchange(ref _found, found);
                    }
                    catch { }
                });
            }
            catch { }
        }

        /// <summary>
        /// The QICUPDATE command: the same check at once, on AutoCAD's thread. Remind-later doesn't
        /// hold it back; when nothing newer is offered it says so on the command line.
        /// </summary>
        public static void CheckNow()
        {
            try
            {
                var found = Find(true);
                // This answer supersedes a background result still waiting for Idle.
                Interlocked.Exchange(ref _found, null);
                if (found.Count > 0)
                {
                    Show(found);
                    return;
                }
                List<App> apps;
                lock (_lock) apps = _apps.Values.ToList();
                Write("\nKhông có bản cập nhật mới: "
                      + string.Join(", ", apps.Select(a => a.Name + " " + a.Version)) + ".\n");
            }
            catch (Exception ex)
            {
                Write("\nKhông kiểm tra được bản cập nhật: " + ex.Message + "\n");
            }
        }

        /// <summary>A pending install of this code and version that hasn't failed.</summary>
        public static bool IsQueued(AvailableUpdate u)
        {
            var p = LoadPending(u.Latest.AppCode);
            return p != null
                   && p.Version == u.Latest.Version
                   && p.State != PendingInstall.StateError;
        }

        /// <summary>
        /// Saves a pending install, downloads and verifies the bundle, and unpacks it to be put in
        /// place when AutoCAD quits. Any failure leaves the pending install in state error.
        /// </summary>
        public static void QueueInstall(AvailableUpdate u)
        {
            var e = u.Latest;
            var p = new PendingInstall
            {
                AppCode = e.AppCode,
                Version = e.Version,
                Url = e.Url,
                Sha256 = e.Sha256,
                Size = e.Size,
                Target = FindBundle(u.PluginDir, e.BundleFolder),
                CreatedUtc = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture),
            };
            p.Save();
            try
            {
                if (p.Target == null)
                    throw new DirectoryNotFoundException("Không tìm thấy thư mục cài đặt " + e.BundleFolder);

                Directory.CreateDirectory(p.WorkDir);
                var zip = Path.Combine(p.WorkDir, "bundle.zip");
                Download(e.Url, zip);
                if (e.Size > 0 && new FileInfo(zip).Length != e.Size)
                    throw new InvalidDataException("Kích thước tệp tải về không khớp");
                if (!string.Equals(PendingInstall.Sha256Of(zip), e.Sha256, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("SHA-256 của tệp tải về không khớp");

                // The zip holds the contents of the install folder; the installer tool swaps the
                // whole folder for it.
                var staged = Path.Combine(p.WorkDir, "staged");
                if (Directory.Exists(staged)) Directory.Delete(staged, true);
                ZipFile.ExtractToDirectory(zip, staged);

                p.StagedDir = staged;
                p.State = PendingInstall.StateStaged;
                p.Save();
            }
            catch (Exception ex)
            {
                p.State = PendingInstall.StateError;
                p.Error = ex.Message;
                p.Save();
                return;
            }

            // Without the tool the bundle stays staged; the quit handler tries the fetch again.
            try { EnsureTool(); } catch { }
        }

        /// <summary>Drops the pending install of this app and its downloaded files.</summary>
        public static void CancelInstall(AvailableUpdate u)
        {
            var p = LoadPending(u.Latest.AppCode);
            PendingInstall.Delete(u.Latest.AppCode);
            if (p?.Version != null && Directory.Exists(p.WorkDir))
            {
                try { Directory.Delete(p.WorkDir, true); } catch { /* a leftover download is harmless */ }
            }
        }

        /// <summary>Opens the download page (or the download) in the default browser.</summary>
        public static void OpenDownload(AvailableUpdate u)
        {
            Process.Start(u.OpenUrl);
        }

        /// <summary>No notice for this version or older from now on; a later version shows again.</summary>
        public static void SkipVersion(AvailableUpdate u)
        {
            WritePref(u.Latest.AppCode, "skip-version", u.Latest.Version);
        }

        /// <summary>No notice for this app until the delay has passed (QICUPDATE still shows it).</summary>
        public static void RemindLater(AvailableUpdate u, TimeSpan delay)
        {
            WritePref(u.Latest.AppCode, "remind-after",
                      (DateTime.UtcNow + delay).ToString("o", CultureInfo.InvariantCulture));
        }

        // --- checking ------------------------------------------------------

        /// <summary>
        /// Reads the manifest and lists the updates to show for the started apps. A mandatory update
        /// is always listed; otherwise a skipped version and, unless now, a remind-later hold it
        /// back.
        /// </summary>
        internal static List<AvailableUpdate> Find(bool now)
        {
            UpdateManifest m;
            using (var wc = new WebClient { Encoding = Encoding.UTF8 })
                m = UpdateManifest.Parse(wc.DownloadString(ManifestUrl));
            _manifest = m;

            List<App> apps;
            lock (_lock) apps = _apps.Values.ToList();

            var list = new List<AvailableUpdate>();
            foreach (var app in apps)
            {
                if (!m.Apps.TryGetValue(app.Code, out var e)) continue;
                if (UpdateManifest.CompareVersion(e.Version, app.Version) <= 0) continue;

                var u = new AvailableUpdate
                {
                    DisplayName = app.Name,
                    CurrentVersion = app.Version,
                    Latest = e,
                    PluginDir = app.Dir,
                };
                if (!u.Mandatory)
                {
                    var skipped = ReadPref(app.Code, "skip-version");
                    if (skipped != null && UpdateManifest.CompareVersion(e.Version, skipped) <= 0) continue;

                    if (!now
                        && DateTime.TryParse(ReadPref(app.Code, "remind-after"), CultureInfo.InvariantCulture,
                                             DateTimeStyles.RoundtripKind, out var until)
                        && DateTime.UtcNow < until)
                        continue;
                }
                list.Add(u);
            }
            return list;
        }

        static void OnIdle(object sender, EventArgs e)
        {
            var found = Interlocked.Exchange(ref _found, null);
            if (found == null) return;
            try { Show(found); }
            catch { /* no status bar to show it in: the next QICUPDATE will */ }
        }

        static void Show(List<AvailableUpdate> updates)
        {
            if (_notifier == null) _notifier = new UpdateNotifier();
            _notifier.Show(updates);
        }

        static void Write(string message)
        {
            var doc = AcApp.DocumentManager.MdiActiveDocument;
            if (doc != null) doc.Editor.WriteMessage(message);
        }

        /// <summary>The first folder named bundleFolder at or above dir, or null.</summary>
        internal static string FindBundle(string dir, string bundleFolder)
        {
            if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(bundleFolder)) return null;
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                if (string.Equals(d.Name, bundleFolder, StringComparison.OrdinalIgnoreCase))
                    return d.FullName;
            }
            return null;
        }

        // --- installing on close -------------------------------------------

        /// <summary>
        /// With a staged install, starts the installer tool, which waits for this AutoCAD process to
        /// exit before it replaces the install folders.
        /// </summary>
        static void OnBeginQuit(object sender, EventArgs e)
        {
            // A quit the user cancels still leaves the tool waiting; one is enough per session.
            if (_toolStarted) return;
            try
            {
                if (!PendingInstall.LoadAll().Any(p => p.State == PendingInstall.StateStaged)) return;
                EnsureTool();
                if (!File.Exists(PendingInstall.ToolPath)) return;

                var pid = Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);
                Process.Start(new ProcessStartInfo(PendingInstall.ToolPath, pid) { UseShellExecute = false });
                _toolStarted = true;
            }
            catch { /* the install stays staged for the next quit */ }
        }

        /// <summary>Fetches the installer tool from the manifest's updater entry when it is
        /// missing, and keeps it only if its SHA-256 matches.</summary>
        static void EnsureTool()
        {
            var tool = _manifest?.Updater;
            var path = PendingInstall.ToolPath;
            if (tool == null || File.Exists(path)) return;

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var tmp = path + ".tmp";
            Download(tool.Url, tmp);
            if (!string.Equals(PendingInstall.Sha256Of(tmp), tool.Sha256, StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(tmp);
                throw new InvalidDataException("SHA-256 của công cụ cài đặt không khớp");
            }
            File.Move(tmp, path);
        }

        static void Download(string url, string path)
        {
            using (var wc = new WebClient()) wc.DownloadFile(url, path);
        }

        static PendingInstall LoadPending(string appCode)
        {
            // An unreadable pending file counts as nothing queued.
            try { return PendingInstall.Load(appCode); }
            catch { return null; }
        }

        // --- skip and remind-later, one small file each under UpdatesRoot\<code> ---

        static string PrefPath(string appCode, string name) =>
            Path.Combine(PendingInstall.UpdatesRoot, appCode, name + ".txt");

        static string ReadPref(string appCode, string name)
        {
            var f = PrefPath(appCode, name);
            return File.Exists(f) ? File.ReadAllText(f, Encoding.UTF8).Trim() : null;
        }

        static void WritePref(string appCode, string name, string value)
        {
            var f = PrefPath(appCode, name);
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, value, new UTF8Encoding(false));
        }
    }
}
