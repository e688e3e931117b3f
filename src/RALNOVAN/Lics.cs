/*
 * Decides whether the plugin is licensed and keeps the outcome in static fields that commands read
 * for display. CheckAll first trusts a valid result less than five minutes old. It then asks the
 * license proxy for a unified verification, and after that tries each .ajslic file beside the
 * plugin assembly as an offline activation. Every valid result passes through Apply, which records
 * it and fills the display fields. The store path sends the signed-in Autodesk user id to a web
 * service and keeps a positive answer for the rest of the session, and Reset clears the cache and
 * re-arms the one-time warning.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using MiveliaLicProxy = MIVELIA.License.Client.ManagedWrapper.MiveliaLicenseProxy;

namespace RALNOVAN
{
    internal static class Lics
    {
        /// <summary>
        /// Set only by Apply on a valid result and cleared by CheckAll on failure and by Reset; its
        /// IsValid flag together with _lastValidUtc decides a cache hit.
        /// </summary>
        public static MIVELIA.License.Client.ManagedWrapper.VerificationResult LastResult = null;

        // Tránh validate lặp lại quá nhiều lần (mỗi lần có thể cần mạng).
        private static DateTime _lastValidUtc = DateTime.MinValue;
        private static readonly TimeSpan CacheWindow = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Keeps the no-license message to one printing until Reset runs.
        /// </summary>
        private static bool _warned = false;

        public static string UserName = "";
        public static DateTime EXP = Build.Date;
        public static string Licstype = "None";
        private static bool mCheckStore = false;
        private const string StoreAppId = "YOUR_STORE_APP_ID";

        /// <summary>
        /// Kiểm tra license hiện tại (VerifyUnified → file .ajslic trong thư mục plugin).
        /// Không mở dialog. Không fallback Store.
        /// </summary>
        public static bool CheckAll()
        {
            // Example: after a valid check at 10:00, calls before 10:05 return true without
            // touching the proxy or the disk.
            if (LastResult != null && LastResult.IsValid &&
                DateTime.UtcNow - _lastValidUtc < CacheWindow)
                return true;

            try
            {
                if (Apply(MiveliaLicProxy.VerifyUnified("RALNOVAN"), null))
                    return true;
            }
            catch (Exception) { }

            try
            {
                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                {
                    // The first file whose activation gives a valid result wins; an exception from
                    // any file drops the remaining files, since the catch wraps the whole loop.
                    foreach (var file in Directory.GetFiles(dir, "*.ajslic"))
                    {
                        if (Apply(MiveliaLicProxy.ActivateOfflineFile(file), "Offline (.ajslic)"))
                            return true;
                    }
                }
            }
            catch { }

            LastResult = null;
            if (!_warned)
            {
                _warned = true;
                Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage(
                    "\n[MIVELIA RALNOVAN] Chưa có bản quyền hợp lệ. Gõ QICREGISTER để đăng ký hoặc QICACTIVATE để nhập mã kích hoạt.");
            }
            return false;
        }

        public static bool CheckOnline()
        {
            return CheckAll() || CheckAutodeskOnlineEntitlement();
        }

        private static bool Apply(MIVELIA.License.Client.ManagedWrapper.VerificationResult result, string typeOverride)
        {
            if (result == null || !result.IsValid) return false;

            LastResult = result;
            _lastValidUtc = DateTime.UtcNow;
            // The display name falls back from customer name to license key to a fixed label, and
            // a missing expiry shows as the end of 2099.
            UserName = !string.IsNullOrEmpty(result.CustomerName) ? result.CustomerName
                : !string.IsNullOrEmpty(result.LicenseKey) ? result.LicenseKey
                : "MIVELIA RALNOVAN User";
            EXP = result.ExpiresAtUtc ?? new DateTime(2099, 12, 31);
            Licstype = typeOverride
                ?? (!string.IsNullOrEmpty(result.LicenseType) && result.LicenseType != "None"
                    ? result.LicenseType
                    : "Native (" + result.LicenseMode + ")");
            return true;
        }

        internal static void Reset()
        {
            LastResult = null;
            _lastValidUtc = DateTime.MinValue;
            _warned = false;
        }

        public static bool CheckOffline() => CheckAll();

        public static bool CheckAutodeskOnlineEntitlement()
        {
            // Once the service has answered yes, later calls skip the request; a no is not kept,
            // so each later call asks again.
            if (mCheckStore) return true;
            string userId = null;
            try { userId = Application.GetSystemVariable("ONLINEUSERID") as string; }
            catch { }
            if (string.IsNullOrEmpty(userId)) return false;

            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                var req = (HttpWebRequest)WebRequest.Create(
                    "https://apps.autodesk.com/webservices/checkentitlement?userid="
                    + Uri.EscapeDataString(userId) + "&appid=" + StoreAppId);
                req.Timeout = 10000;
                using (var resp = req.GetResponse())
                using (var sr = new StreamReader(resp.GetResponseStream()))
                {
                    var body = sr.ReadToEnd();
                    // Any IsValid:true pair anywhere in the body counts, with whitespace around
                    // the colon and letter case ignored.
                    mCheckStore = Regex.IsMatch(body, "\"IsValid\"\\s*:\\s*true",
                        RegexOptions.IgnoreCase);
                }
                if (mCheckStore)
                {
                    UserName = userId;
                    Licstype = "Autodesk App Store";
                    EXP = new DateTime(2099, 12, 31);
                }
            }
            catch { }

            return mCheckStore;
        }
    }
}
