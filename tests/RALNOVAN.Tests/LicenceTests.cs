using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;
using wf = System.Windows.Forms;

namespace RALNOVAN.Tests
{
    /// <summary>123COPYCHECK and the licence path with the licence client stand-in, which refuses.</summary>
    public class LicenceTests
    {
        const string Warning = "Chưa có bản quyền hợp lệ";

        /// <summary>Runs the input; each message box shown is read (caption, then text) and closed.</summary>
        static (string log, string box) WithBox(string input)
        {
            string box = null;
            // A Windows Forms timer polls every 50 ms while the session runs; box keeps only the
            // last box seen.
            var timer = new wf.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (var f in wf.Application.OpenForms.Cast<wf.Form>().ToList())
                {
                    // Mono's message box draws its text itself; it keeps it in a private field.
                    box = f.Text + "\n" + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    f.Close();
                }
            };
            timer.Start();
            var log = Cad.Session(input);
            timer.Stop();
            return (log, box);
        }

        [Fact]
        public void Check_ShowsNoLicenceAndWarnsOnce()
        {
            Cad.EnsureLoaded();
            Lics.Reset();
            var (log, box) = WithBox("123COPYCHECK\n123COPYCHECK\n");
            // Two runs give one warning: after the first, the refusal is not logged again until
            // Reset.
            Assert.Single(Regex.Matches(log, Warning));
            Assert.StartsWith("Copy tăng số - MIVELIA\n", box);
            // The stub gives no customer name and the licence type None.
            Assert.Contains("Registered: \n", box);
            Assert.Contains("Type: None", box);
            // EXP shows Build.Date in HH:mm dd/MM/yyyy form, followed by an opening bracket.
            Assert.Contains("EXP: " + Build.Date.ToString("HH:mm dd/MM/yyyy") + " (", box);
        }

        [Fact]
        public void Copy_StopsAtTheLicenceCheckWithTheWarningAgainAfterReset()
        {
            Cad.EnsureLoaded();
            Lics.Reset();
            var log = Cad.Session("123COPY\n123COPY\n");
            Assert.Single(Regex.Matches(log, Warning));
            // No selection prompt: the command ends at the licence check.
            Assert.DoesNotContain("Select objects", log);
            Lics.Reset();
            Assert.Contains(Warning, Cad.Session("123COPY\n"));
        }
    
        [Fact]
        public void CheckAll_DropsAnExpiredResultWhenTheClientRefuses()
        {
            Cad.EnsureLoaded();
            // The private static time of the last valid check, set by reflection to fake the
            // cached result's age.
            var lastValid = typeof(Lics).GetField("_lastValidUtc", BindingFlags.NonPublic | BindingFlags.Static);
            Lics.LastResult = new MIVELIA.License.Client.ManagedWrapper.VerificationResult { IsValid = true };
            // Six minutes back puts the cached result past its five minutes, so CheckAll asks the
            // refusing client again and fails.
            lastValid.SetValue(null, System.DateTime.UtcNow.AddMinutes(-6));
            Cad.Run(() => Assert.False(Lics.CheckAll()), "");
            // Back inside the five minutes, the dropped result is not used again.
            Assert.Null(Lics.LastResult);
            lastValid.SetValue(null, System.DateTime.UtcNow);
            Cad.Run(() => Assert.False(Lics.CheckAll()), "");
            // Leaves Lics clear for the next test.
            Lics.Reset();
        }
    }
}
