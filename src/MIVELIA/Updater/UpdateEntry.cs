namespace MIVELIA.Updater
{
    /// <summary>One app's latest release, as listed in the manifest's "apps" section.</summary>
    public sealed class UpdateEntry
    {
        public string AppCode;
        public string Version;
        public string MinVersion;     // installed versions below this must update
        public string Url;            // the bundle zip
        public string PageUrl;        // the download page, for a manual install
        public string Sha256;         // of the zip, lower-case hex
        public string Notes;
        public string PublishedAt;
        public string BundleFolder;   // name of the install folder, e.g. RALNOVAN.bundle
        public long Size;             // of the zip in bytes, 0 when unknown
    }

    /// <summary>The installer tool's own download, the manifest's "updater" entry.</summary>
    public sealed class UpdaterTool
    {
        public string Version;
        public string Url;
        public string Sha256;
        public long Size;             // 0 when unknown
    }
}
