/*
 * Tests the static InternetTools members: URL and e-mail syntax checks, a spam check for
 * addresses, downloads and reachability checks that retry on mirror hosts, the online and
 * connection-state queries, and opening a URL in the browser. In the mirror test, LocalHttpServer
 * acts as the proxy, so every host the code asks for is recorded in order.
 */
#pragma warning disable 618 // IsOnline is marked obsolete
using System.Linq;
using AlbeLix.Internet;
using Tests.Helpers;
using Xunit;

namespace Tests.AlbeLix
{
    public class InternetToolsTests
    {
        [Theory]
        [InlineData("https://www.obrotia.net/a", true, true)]
        [InlineData("http://obrotia.com/", true, false)]
        [InlineData("obrotia.de/a", false, false)]
        [InlineData("", false, false)]
        [InlineData(null, false, false)]
        public void Urls_are_valid_and_of_the_vendor(string url, bool valid, bool vendor)
        {
            // Empty and null input give false in both checks rather than throwing; a URL without a
            // scheme is not valid.
            Assert.Equal(valid, InternetTools.IsValidUrl(url));
            Assert.Equal(vendor, InternetTools.IsValidAlnetorObrotiaUrl(url));
        }

        [Theory]
        [InlineData("name@host.de", true, true)]
        [InlineData("name+tag@hotmail.com", true, true)]
        [InlineData("name@ho+st.de", true, false)]
        [InlineData("@host.de", false, false)]
        [InlineData("", false, false)]
        public void Email_syntax(string email, bool valid, bool validRegex)
        {
            // The two checks differ only on a '+' in the domain, which only the regex rejects; a
            // '+' in the local part passes both.
            Assert.Equal(valid, InternetTools.IsEmailValid(email));
            Assert.Equal(validRegex, InternetTools.IsEmailValidRegex(email));
        }

        [Theory]
        [InlineData("abc@host.de", true)]
        [InlineData("ABC@host.de", false)]
        [InlineData("x@web.de", true)]
        [InlineData("xy@web.de", false)]
        [InlineData("someone@a.de", true)]
        [InlineData("", false)]
        public void IsEmailSpam_checks_names_domains_and_short_webde_names(string email, bool spam)
        {
            // The rows show that case matters ("abc" is spam, "ABC" is not) and that a one-letter
            // name at the third row's domain is spam but a two-letter one is not.
            Assert.Equal(spam, InternetTools.IsEmailSpam(email));
        }

        // The local server, as proxy, answers for servingHost only, else 404. Null askedByReachable: as askedByDownload.
        [Theory]
        [InlineData("http://obrotia.de/a", "obrotia.de", "obrotia.de", null)]
        [InlineData("http://obrotia.de/a", "obrotia2.de", "obrotia.de obrotia2.de", null)]
        [InlineData("http://obrotia.de/a", "obrotia3.de", "obrotia.de obrotia2.de obrotia3.de", null)]
        [InlineData("http://obrotia.de/a", "", "obrotia.de obrotia2.de obrotia3.de", null)]
        [InlineData("http://alnetor.de/a", "obrotia2.de", "alnetor.de", null)]
        [InlineData("http://obrotia.de/s?to=a@obrotia.de", "obrotia2.de", "obrotia.de", "obrotia.de obrotia2.de")]
        public void DownloadURL_and_IsReachable_retry_on_the_mirrors(string url, string servingHost, string askedByDownload, string askedByReachable)
        {
            // Each row runs DownloadURL first, then IsReachable, each with a fresh server, so the
            // recorded requests start empty.
            foreach (bool head in new[] { false, true })
            {
                // A null askedByReachable means both calls ask the same hosts. In the last row,
                // DownloadURL stops after the first host, while IsReachable goes on to the second.
                string asked = head ? askedByReachable ?? askedByDownload : askedByDownload;
                // Only servingHost gets 200, with its own host name as the body. Every other host
                // gets 404, which makes the code try the next mirror.
                using (var server = new LocalHttpServer(r => HttpAnswer.Text(r.Uri.Host, r.Uri.Host == servingHost ? 200 : 404)).UseAsProxy())
                {
                    // A call succeeds only when servingHost is the last host asked. In row 2, two
                    // hosts are asked and the second one serves, so DownloadURL returns that host
                    // name. An empty servingHost means no host answers.
                    bool served = servingHost != "" && asked.EndsWith(servingHost);
                    if (head)
                        Assert.Equal(served, InternetTools.IsReachable(url, 5000));
                    else
                        Assert.Equal(served ? servingHost : null, InternetTools.DownloadURL(url));
                    // The exact host sequence is compared, so both the mirror order and the point
                    // where retrying stops are checked.
                    Assert.Equal(asked, string.Join(" ", server.Requests.Select(r => r.Uri.Host)));
                }
            }
        }

        [Fact]
        public void IsOnline_answers_false_when_the_status_file_is_out_of_reach()
        {
            Assert.False(InternetTools.IsOnline());
        }

        [Fact]
        public void ConnectionStateViaWinApi_reports_either_a_connection_or_offline()
        {
            var state = InternetTools.ConnectionStateViaWinApi();
            bool offline = (state & InternetTools.ConnectionState.INTERNET_CONNECTION_OFFLINE) != 0;
            bool lan = (state & InternetTools.ConnectionState.INTERNET_CONNECTION_LAN) != 0;
            // ConnectionState is tested bitwise, and exactly one of the OFFLINE and LAN flags must
            // be set.
            Assert.NotEqual(offline, lan);
        }

        [Fact]
        public void OpenURL_starts_the_browser_with_the_url()
        {
            // BrowserStub points the registered browser command at its own script for the using
            // block and restores it on dispose.
            using (var browser = new BrowserStub())
            {
                InternetTools.OpenURL("http://obrotia.de/a?b=1&c=2");
                // The URL with '&' in its query must reach the browser unchanged; Urls(1) waits
                // until one URL has been logged.
                Assert.Equal(new[] { "http://obrotia.de/a?b=1&c=2" }, browser.Urls(1));
            }
        }
    }
}
