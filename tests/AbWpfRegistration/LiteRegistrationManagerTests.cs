/*
 * Tests LiteRegistrationManager against a local HTTP server that a python3 script starts once for
 * the test class. ServerUrl is static, so each test instance points it at that server and Dispose
 * restores the earlier value. Registration state goes to a SettingsKeeper in a fresh temp folder,
 * which two managers share to show when one sees the other's change. DialogTextsTests checks that
 * the shipped English and German language files contain every text the registration dialog reads.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AbLiteRegistration;
using CalviRa;
using Xunit;
using ZenviRio;

namespace Tests.AbWpfRegistration
{
    /// <summary>Runs the registration server's stand-in (stubs/registration-server) on 127.0.0.1.</summary>
    public sealed class RegistrationServerStandIn : IDisposable
    {
        private readonly Process process;
        public readonly string Url;

        public RegistrationServerStandIn()
        {
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registration_server.py");
            // Standard output is redirected so its first line can be read, and a missing python3
            // makes Process.Start throw.
            process = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the script prints its first line, then takes the text after the first
            // '=' as the base URL.
            Url = process.StandardOutput.ReadLine().Split('=')[1];
        }

        public void Dispose()
        {
            // Kills the server so it does not outlive the test run.
            process.Kill();
            process.Dispose();
        }
    }

    /// <summary>
    /// The fixture starts one server for the whole class, while the constructor and Dispose run for
    /// each test.
    /// </summary>
    public class LiteRegistrationManagerTests : IClassFixture<RegistrationServerStandIn>, IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "AbWpfRegTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read during field initialization, before the constructor overwrites ServerUrl, so
        /// Dispose can restore it.
        /// </summary>
        private readonly string savedUrl = LiteRegistrationManager.ServerUrl;
        private readonly LanguageInfo lang = new LanguageInfo();
        private readonly SettingsKeeper keeper;
        private readonly LiteRegistrationManager lrm;

        public LiteRegistrationManagerTests(RegistrationServerStandIn server)
        {
            LiteRegistrationManager.ServerUrl = server.Url;
            // These are the texts EmailInvalidFeedback returns, so the cases can expect the short
            // words "invalid" and "spam".
            lang.Entries["AbCore.AbNewsletterAbo.InvalidEmail"] = "invalid";
            lang.Entries["AbCore.AbNewsletterAbo.SpamEmail"] = "spam";
            keeper = new SettingsKeeper("RegTest", folder);
            lrm = NewManager();
        }

        private LiteRegistrationManager NewManager()
        {
            // Every manager shares the one keeper, so a second one shows what a separate instance
            // reads from the shared keeper.
            return new LiteRegistrationManager(keeper, lang, new AbUserInfo { abid = "abid-1", email = "jane.doe@mail.example" });
        }

        public void Dispose()
        {
            LiteRegistrationManager.ServerUrl = savedUrl;
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData("", "invalid")]
        [InlineData("jane.doe-at-mail.example", "invalid")]
        [InlineData("jane@blocked-host1.example", "spam")]
        [InlineData("jane.doe@mail.example", "")]
        public void EmailInvalidFeedback_TellsWhatIsWrong(string email, string expected)
        {
            // An empty address and one without '@' are invalid, the blocked host is spam, and a
            // good address gives "".
            Assert.Equal(expected, lrm.EmailInvalidFeedback(email));
        }

        [Fact]
        public void Register_RefusedByServer_RegisteredOnlyAfterDoRegisterInSettingsKeeper()
        {
            var other = NewManager();
            Assert.False(other.IsRegistered(true, null, true));
            // The server refuses this key, so nothing counts as registered.
            Assert.False(lrm.Register("ABCD-1234-EFGH"));
            Assert.False(lrm.IsRegistered(true, "ABCD-1234-EFGH", true));
            keeper.SetEntry(LiteRegistrationManager.KEY_REGISTERED, "true");
            // Writing "true" under KEY_REGISTERED alone does not count as registered.
            Assert.False(lrm.IsRegistered(true, null, true));

            lrm.DoRegisterInSettingsKeeper();
            Assert.True(lrm.IsRegistered(true, null, false));
            // The other manager sees the new state only when its third argument is true; with
            // false it answers from what it already holds.
            Assert.False(other.IsRegistered(true, null, false));
            Assert.True(other.IsRegistered(true, null, true));
        }

        [Fact]
        public void ServerQuestions_RefusedByStandIn_FailedWithNoServer()
        {
            var user = lrm.UserInfo;
            Assert.False(lrm.IsRegisteredInNewsletter(user.email));
            Assert.False(lrm.CallCheckRegPhp(user.email, "RegTest"));
            // The server answers and refuses, giving request_invalid.
            Assert.Equal(RegistrationCodeQualifier.request_invalid, lrm.RequestRegistrationEmailWithActivationLink(user, null));

            // Port 0 picks a free port; the listener is stopped at once, so the request finds
            // nothing listening and yields request_failed instead of request_invalid.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            LiteRegistrationManager.ServerUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            Assert.Equal(RegistrationCodeQualifier.request_failed, lrm.RequestRegistrationEmailWithActivationLink(user, null));
        }
    }

    public class DialogTextsTests
    {
        // the keys MainWindow reads, and the texts of EmailInvalidFeedback, which it shows
        static readonly string[] Keys = ("Window.Title Label.Intro Label.Intro.CheckingForAutomaticInternetActivation Success.KnownCustomer"
            + " Success.AlreadyRegisteredForProduct Button.Register Button.RegisterUsingKey Label.WaitingUntilOpenMailClick Label.Code"
            + " Label.UnlockingTextRequestSupport Label.FirstName Label.LastName Button.Cancel Link.NoInternetConnection Checkbox.Terms"
            + " Link.Terms Link.PrivacyPolicy Link.Skip Label.TermsWarning RequestValid.Notify RequestInvalid SupportEmail"
            + " Label.ThanksForActivating Label.PleaseRegister Message.Code.Invalid Message.Code.Valid Label.UnlockingText").Split(' ')
            .Select(k => "AbLiteRegistrationGUI." + k).Concat(("AbNewsletterAbo.EmailText AbNewsletterAbo.InvalidEmail AbNewsletterAbo.SpamEmail"
            + " AbNewsletterAbo.NeedInternetAccessToRegister AbBugReporter.failure LiteReg.NoInternet.Agb LiteReg.NoInternet.Privacy").Split(' '))
            .Select(k => "AbCore." + k).ToArray();

        [Theory]
        [InlineData("en")]
        [InlineData("de")]
        public void ShippedCoreFiles_HoldEveryTextOfTheDialog(string culture)
        {
            // Loads the named culture from the ValraRoLang folder next to the test binaries.
            var lang = new global::CalviRa.CalviRa(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValraRoLang")).GetLanguage(culture, null, false);
            // A key must exist and hold text; the message is the key, so a failure names the
            // missing text.
            Assert.All(Keys, k => Assert.True(lang.Entries.ContainsKey(k) && lang.Entries[k].Length > 0, k));
        }
    }
}
