/*
 * Keeps one pending-install record per app code as a small flat JSON file in the pending folder
 * under the updates root. Save serialises with ToJson and writes through a temporary file. Load,
 * LoadAll and Delete find records by app code, and FromJson reads them back through the shared
 * MiniJson reader. Sha256Of produces the lower-case hex digest that the Sha256 field is meant to
 * hold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MIVELIA.Updater
{
    /// <summary>
    /// A downloaded bundle queued for install-on-close. Persisted under
    /// %LOCALAPPDATA%\MIVELIA\Updates\pending\<code>.json.
    /// </summary>
    public sealed class PendingInstall
    {
        // State, as a plain string: queued, staged or error.
        public const string StateQueued = "queued";
        public const string StateStaged = "staged";
        public const string StateError = "error";

        public string AppCode;
        public string Version;
        public string Url;
        public string Sha256;
        /// <summary>
        /// Written as a bare JSON number; FromJson reads it back as a double and truncates to long,
        /// and uses 0 when it is missing.
        /// </summary>
        public long Size;

        public string Target;         // full install folder to replace
        /// <summary>
        /// A new record starts as queued, and FromJson also falls back to queued when the stored
        /// state is missing or not a string.
        /// </summary>
        public string State = StateQueued;

        public string StagedDir;      // folder holding the staged payload
        public string Error;          // set when State == StateError

        public string CreatedUtc;     // ISO 8601, for display

        /// <summary>The updates root (plugins, downloads, pending state). An env override lets a
        /// sandbox/test redirect every bit of these writes away from the real %LOCALAPPDATA%.</summary>
        public static string UpdatesRoot =>
            Environment.GetEnvironmentVariable("MIVELIA_UPDATES_ROOT")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            "MIVELIA", "Updates");

        /// <summary>
        /// Every record lives directly in this folder, and LoadAll scans it for *.json.
        /// </summary>
        public static string PendingDir => Path.Combine(UpdatesRoot, "pending");

        /// <summary>The standalone installer tool, at a fixed per-user path.</summary>
        public static string ToolPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "MIVELIA", "Updater", "MIVELIAUpdater.exe");

        /// <summary>
        /// The name comes from AppCode alone, so each app has at most one pending record, and
        /// saving again for the same code replaces it.
        /// </summary>
        public string FilePath => Path.Combine(PendingDir, AppCode + ".json");
        /// <summary>
        /// A per-app, per-version folder, for example UpdatesRoot\ABC\1.2.0 for app code ABC and
        /// version 1.2.0.
        /// </summary>
        public string WorkDir => Path.Combine(UpdatesRoot, AppCode, Version);

        public void Save()
        {
            Directory.CreateDirectory(PendingDir);
            // The full text goes to a .tmp sibling first, so a failed write leaves any existing
            // record intact. The old file is then deleted because File.Move refuses to overwrite
            // an existing target.
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, ToJson(), new UTF8Encoding(false));
            if (File.Exists(FilePath))
                File.Delete(FilePath);
            File.Move(tmp, FilePath);
        }

        public static PendingInstall Load(string appCode)
        {
            var p = Path.Combine(PendingDir, appCode + ".json");
            // Returns null when no record exists; a present but malformed file still throws from
            // FromJson.
            return File.Exists(p) ? FromJson(File.ReadAllText(p, Encoding.UTF8)) : null;
        }

        public static List<PendingInstall> LoadAll()
        {
            var list = new List<PendingInstall>();
            // A missing folder yields an empty list rather than an exception.
            if (!Directory.Exists(PendingDir)) return list;
            foreach (var f in Directory.GetFiles(PendingDir, "*.json"))
            {
                try
                {
                    var p = FromJson(File.ReadAllText(f, Encoding.UTF8));
                    // Files that fail to read or parse, and records without an appCode, are left
                    // out of the result.
                    if (p != null && !string.IsNullOrEmpty(p.AppCode)) list.Add(p);
                }
                catch { /* skip unreadable entries */ }
            }
            return list;
        }

        public static void Delete(string appCode)
        {
            var p = Path.Combine(PendingDir, appCode + ".json");
            if (File.Exists(p)) File.Delete(p);
        }

        // --- JSON (flat, no dependency) -----------------------------------

        public string ToJson()
        {
            var sb = new StringBuilder("{\n");
            Field(sb, "appCode", AppCode);
            Field(sb, "version", Version);
            Field(sb, "url", Url);
            Field(sb, "sha256", Sha256);
            // Formatted with the invariant culture and unquoted, so MiniJson reads it back as a
            // number whatever the current locale is.
            sb.Append("  \"size\": ").Append(Size.ToString(CultureInfo.InvariantCulture)).Append(",\n");
            Field(sb, "target", Target);
            Field(sb, "state", State);
            Field(sb, "stagedDir", StagedDir);
            Field(sb, "error", Error);
            // last: true leaves off the trailing comma before the closing brace.
            Field(sb, "createdUtc", CreatedUtc, last: true);
            return sb.Append("}\n").ToString();
        }

        public static PendingInstall FromJson(string json)
        {
            // Strips a leading byte-order mark character and returns null when the top level is
            // not an object.
            var root = MiniJson.Parse(json.TrimStart('\uFEFF')) as Dictionary<string, object>;
            if (root == null) return null;

            // A key whose value is not a JSON string, such as a number or null, reads as null.
            Func<string, string> str = k => root.TryGetValue(k, out var v) ? v as string : null;

            var p = new PendingInstall
            {
                AppCode = str("appCode"),
                Version = str("version"),
                Url = str("url"),
                Sha256 = str("sha256"),
                Size = root.TryGetValue("size", out var s) && s is double d ? (long)d : 0L,
                Target = str("target"),
                State = str("state") ?? StateQueued,
                StagedDir = str("stagedDir"),
                Error = str("error"),
                CreatedUtc = str("createdUtc"),
            };
            return p;
        }

        static void Field(StringBuilder sb, string name, string value, bool last = false)
        {
            sb.Append("  \"").Append(name).Append("\": ");
            // Null is written as the literal null, which str maps back to a null field.
            if (value == null) sb.Append("null");
            else
            {
                sb.Append('"');
                foreach (var c in value)
                {
                    if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                    else if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                }
                sb.Append('"');
            }
            sb.Append(last ? "\n" : ",\n");
        }

        /// <summary>SHA-256 of a file, lower-case hex - the same form PowerShell's Get-FileHash returns.</summary>
        public static string Sha256Of(string path)
        {
            // BitConverter gives "AB-CD-…"; removing the dashes and lower-casing yields 64 hex
            // characters.
            using (var sha = SHA256.Create())
            using (var fs = File.OpenRead(path))
                return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
        }
    }
}
