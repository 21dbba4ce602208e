using System;
using System.Diagnostics;
using System.IO;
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
            process = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            Url = process.StandardOutput.ReadLine().Split('=')[1];
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }

    public class LiteRegistrationManagerTests : IClassFixture<RegistrationServerStandIn>, IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "AbWpfRegTests-" + Guid.NewGuid().ToString("N"));
        private readonly string savedUrl = LiteRegistrationManager.ServerUrl;
        private readonly LanguageInfo lang = new LanguageInfo();
        private readonly SettingsKeeper keeper;
        private readonly LiteRegistrationManager lrm;

        public LiteRegistrationManagerTests(RegistrationServerStandIn server)
        {
            LiteRegistrationManager.ServerUrl = server.Url;
            lang.Entries["AbCore.AbNewsletterAbo.InvalidEmail"] = "invalid";
            lang.Entries["AbCore.AbNewsletterAbo.SpamEmail"] = "spam";
            keeper = new SettingsKeeper("RegTest", folder);
            lrm = NewManager();
        }

        private LiteRegistrationManager NewManager()
        {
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
            Assert.Equal(expected, lrm.EmailInvalidFeedback(email));
        }

        [Fact]
        public void Register_RefusedByServer_RegisteredOnlyAfterDoRegisterInSettingsKeeper()
        {
            var other = NewManager();
            Assert.False(other.IsRegistered(true, null, true));
            Assert.False(lrm.Register("ABCD-1234-EFGH"));
            Assert.False(lrm.IsRegistered(true, "ABCD-1234-EFGH", true));
            keeper.SetEntry(LiteRegistrationManager.KEY_REGISTERED, "true");
            Assert.False(lrm.IsRegistered(true, null, true));

            lrm.DoRegisterInSettingsKeeper();
            Assert.True(lrm.IsRegistered(true, null, false));
            Assert.False(other.IsRegistered(true, null, false));
            Assert.True(other.IsRegistered(true, null, true));
        }

        [Fact]
        public void ServerQuestions_RefusedByStandIn_FailedWithNoServer()
        {
            var user = lrm.UserInfo;
            Assert.False(lrm.IsRegisteredInNewsletter(user.email));
            Assert.False(lrm.CallCheckRegPhp(user.email, "RegTest"));
            Assert.Equal(RegistrationCodeQualifier.request_invalid, lrm.RequestRegistrationEmailWithActivationLink(user, null));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            LiteRegistrationManager.ServerUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            Assert.Equal(RegistrationCodeQualifier.request_failed, lrm.RequestRegistrationEmailWithActivationLink(user, null));
        }
    }
}
