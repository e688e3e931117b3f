// Stand-in for the vendor's licence client (MIVELIA.License.Client.ManagedWrapper). It holds no key
// and reaches no licence server: every check refuses.
using System;

namespace MIVELIA.License.Client.ManagedWrapper
{
    public class VerificationResult
    {
        public bool IsValid { get; set; }
        public string Message { get; set; }
        public string CustomerName { get; set; }
        public string LicenseKey { get; set; }
        public string LicenseType { get; set; }
        public string LicenseMode { get; set; }
        public DateTime? ExpiresAtUtc { get; set; }
    }

    public static class MiveliaLicenseProxy
    {
        static string _app;

        public static void Initialize(string appCode, string serverUrl) { _app = appCode; }

        public static void AccountLogout(string appCode) { }

        public static VerificationResult VerifyUnified(string appCode) =>
            Refuse(_app == null ? "Licence client not initialised" : "No licence for " + appCode);

        public static VerificationResult ActivateOfflineFile(string path) =>
            Refuse("Offline licence file refused: " + path);

        static VerificationResult Refuse(string why) => new VerificationResult { IsValid = false, Message = why, LicenseType = "None" };
    }
}
