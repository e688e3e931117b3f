/*
 * Turns the update manifest JSON into a case-insensitive map of app entries plus an optional
 * updater-tool download, and compares dotted version strings numerically. MiniJson is the
 * dependency-free reader under both Parse here and PendingInstall.FromJson. It walks the text with
 * one shared index passed by ref, and produces nested dictionaries, lists, strings, doubles, bools
 * and nulls. Parse keeps only entries it can use: an updater needs a url and a sha256, and an app
 * needs a version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MIVELIA.Updater
{
    public sealed class UpdateManifest
    {
        /// <summary>App code (case-insensitive) -> entry.</summary>
        public Dictionary<string, UpdateEntry> Apps =
            new Dictionary<string, UpdateEntry>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Read through Str, so a number here becomes its invariant-culture text instead of null.
        /// </summary>
        public string GeneratedAt;

        /// <summary>The updater tool's own download. Null when the manifest doesn't offer one (or
        /// offers one we can't verify) - the plugin updates still proceed without it.</summary>
        public UpdaterTool Updater;

        public static UpdateManifest Parse(string json)
        {
            var root = MiniJson.Parse(json) as Dictionary<string, object>;
            // A top level that is not an object throws here, unlike PendingInstall.FromJson, which
            // returns null.
            if (root == null) throw new FormatException("manifest.json không hợp lệ");

            var m = new UpdateManifest { GeneratedAt = Str(root, "generatedAt") };

            // When "updater" is absent or not an object, Updater stays null.
            if (root.TryGetValue("updater", out var uo) && uo is Dictionary<string, object> ud)
            {
                m.Updater = new UpdaterTool
                {
                    Version = Str(ud, "version"),
                    Url = Str(ud, "url"),
                    Sha256 = Str(ud, "sha256"),
                };
                // Size is taken only when it is a JSON number, and it is truncated to long.
                if (ud.TryGetValue("size", out var us) && us is double du) m.Updater.Size = (long)du;

                // A download link we can't verify is dropped, not used: better to do nothing than to
                // stage and run an unverified binary.
                if (string.IsNullOrEmpty(m.Updater.Url) || string.IsNullOrEmpty(m.Updater.Sha256))
                    m.Updater = null;
            }

            // Each key under "apps" becomes the app code. MiniJson objects are already
            // case-insensitive, so keys that differ only in case have collapsed into one, and the
            // later one wins.
            if (root.TryGetValue("apps", out var ao) && ao is Dictionary<string, object> apps)
            {
                foreach (var kv in apps)
                {
                    // Values that are not objects are skipped silently.
                    if (!(kv.Value is Dictionary<string, object> e)) continue;

                    var entry = new UpdateEntry
                    {
                        AppCode = kv.Key,
                        Version = Str(e, "version"),
                        MinVersion = Str(e, "minVersion"),
                        Url = Str(e, "url"),
                        PageUrl = Str(e, "pageUrl"),
                        Sha256 = Str(e, "sha256"),
                        Notes = Str(e, "notes"),
                        PublishedAt = Str(e, "publishedAt"),
                        BundleFolder = Str(e, "bundleFolder"),
                    };
                    // A missing or non-numeric size leaves Size at 0.
                    if (e.TryGetValue("size", out var sz) && sz is double d) entry.Size = (long)d;

                    // Entries without a version are dropped, so every entry in Apps has a
                    // non-empty Version.
                    if (!string.IsNullOrEmpty(entry.Version))
                        m.Apps[kv.Key] = entry;
                }
            }
            return m;
        }

        static string Str(Dictionary<string, object> d, string key)
        {
            // Strings are returned unchanged, and other non-null values go through Convert with
            // the invariant culture: the number 2 becomes "2" and true becomes "True". A missing
            // key or a JSON null gives null.
            return d.TryGetValue(key, out var v) && v != null ? (v as string ?? Convert.ToString(v, CultureInfo.InvariantCulture)) : null;
        }

        /// <summary>Compares "1.2.10" &gt; "1.2.9" sensibly (a plain string compare gets that backwards).
        /// Non-numeric parts count as 0.</summary>
        public static int CompareVersion(string a, string b)
        {
            var pa = Parts(a);
            var pb = Parts(b);
            // The shorter list counts as padded with zeros, so "1.2" compares equal to "1.2.0".
            int n = Math.Max(pa.Count, pb.Count);
            for (int i = 0; i < n; i++)
            {
                long va = i < pa.Count ? pa[i] : 0;
                long vb = i < pb.Count ? pb[i] : 0;
                // The first differing part decides. For "1.2.10" against "1.2.9", the parts
                // [1,2,10] and [1,2,9] differ at 10 against 9, so the result is 1.
                if (va != vb) return va < vb ? -1 : 1;
            }
            return 0;
        }

        static List<long> Parts(string v)
        {
            var list = new List<long>();
            // A null or empty version gives no parts, so it compares equal to "0".
            if (string.IsNullOrEmpty(v)) return list;
            // Trims spaces, drops leading v or V characters, and splits on dots, hyphens and plus
            // signs. For example, "v2.0-beta" becomes ["2","0","beta"].
            foreach (var p in v.Trim().TrimStart('v', 'V').Split('.', '-', '+'))
            {
                // A part that fails to parse leaves n at 0, so "2.0-beta" yields [2,0,0] and
                // compares equal to "2.0".
                long.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n);
                list.Add(n);
            }
            return list;
        }
    }

    /// <summary>Minimal JSON reader (objects, arrays, strings, numbers, bools, null) - no dependency.
    /// Parses to Dictionary&lt;string,object&gt; / List&lt;object&gt; / string / double / bool / null.</summary>
    internal static class MiniJson
    {
        public static object Parse(string json)
        {
            // This one index is passed by ref through every reader and always points at the next
            // unread character.
            int i = 0;
            var v = ReadValue(json, ref i);
            SkipWs(json, ref i);
            // Anything other than whitespace after the first complete value is rejected.
            if (i < json.Length) throw new FormatException("JSON thừa ký tự ở vị trí " + i);
            return v;
        }

        static object ReadValue(string s, ref int i)
        {
            SkipWs(s, ref i);
            // Empty or whitespace-only input ends up here.
            if (i >= s.Length) throw new FormatException("JSON kết thúc đột ngột");
            char c = s[i];
            switch (c)
            {
                case '{': return ReadObject(s, ref i);
                case '[': return ReadArray(s, ref i);
                case '"': return ReadString(s, ref i);
            }
            // Literal words are matched case-sensitively; anything that is not a literal falls
            // through to the number reader.
            if (Match(s, ref i, "true")) return true;
            if (Match(s, ref i, "false")) return false;
            if (Match(s, ref i, "null")) return null;
            return ReadNumber(s, ref i);
        }

        static Dictionary<string, object> ReadObject(string s, ref int i)
        {
            // Keys compare case-insensitively, and the indexer assignment below means a repeated
            // key keeps its last value.
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            i++;
            SkipWs(s, ref i);
            // Handles {} without trying to read a key.
            if (i < s.Length && s[i] == '}') { i++; return d; }
            while (true)
            {
                SkipWs(s, ref i);
                string key = ReadString(s, ref i);
                SkipWs(s, ref i);
                Expect(s, ref i, ':');
                d[key] = ReadValue(s, ref i);
                SkipWs(s, ref i);
                // A comma continues the loop; anything else ends it and must be the closing brace,
                // or Expect throws.
                if (i < s.Length && s[i] == ',') { i++; continue; }
                break;
            }
            Expect(s, ref i, '}');
            return d;
        }

        static List<object> ReadArray(string s, ref int i)
        {
            var list = new List<object>();
            i++;
            SkipWs(s, ref i);
            // Handles [] without trying to read an element.
            if (i < s.Length && s[i] == ']') { i++; return list; }
            while (true)
            {
                list.Add(ReadValue(s, ref i));
                SkipWs(s, ref i);
                if (i < s.Length && s[i] == ',') { i++; continue; }
                break;
            }
            Expect(s, ref i, ']');
            return list;
        }

        static string ReadString(string s, ref int i)
        {
            Expect(s, ref i, '"');
            var sb = new StringBuilder();
            while (i < s.Length)
            {
                // The post-increment moves past each character, including the closing quote on
                // return.
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c == '\\' && i < s.Length)
                {
                    char e = s[i++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            i += 4;
                            break;
                        // Other escapes such as \" \\ and \/ yield the escaped character itself.
                        default: sb.Append(e); break;
                    }
                }
                else sb.Append(c);
            }
            // Reached when the input ends before a closing quote.
            throw new FormatException("Chuỗi JSON chưa đóng");
        }

        static double ReadNumber(string s, ref int i)
        {
            int start = i;
            // Collects any run of sign, digit, dot and exponent characters, and double.Parse then
            // validates the run. For example, "1.5e3" gives 1500, while "1-2" makes double.Parse
            // throw.
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0)
                i++;
            // No number characters at all means the value starts with an unexpected character.
            if (start == i) throw new FormatException("Ký tự JSON không hợp lệ ở vị trí " + i);
            return double.Parse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static bool Match(string s, ref int i, string word)
        {
            if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0)
                return false;
            i += word.Length;
            return true;
        }

        static void Expect(string s, ref int i, char c)
        {
            // Throws at end of input as well as on a wrong character, and consumes the character
            // only on a match.
            if (i >= s.Length || s[i] != c)
                throw new FormatException("JSON thiếu '" + c + "' ở vị trí " + i);
            i++;
        }

        /// <summary>
        /// Uses char.IsWhiteSpace, so any Unicode whitespace is skipped, not only the four JSON
        /// whitespace characters.
        /// </summary>
        static void SkipWs(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
    }
}
