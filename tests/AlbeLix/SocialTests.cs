/*
 * Tests the social share classes: each service builds a share URL for its network and opens it in
 * the browser, and for two networks it also copies the description to the clipboard and reports
 * that in the Shared event. SocialShareManager is checked with one set of composed values reused
 * for four networks. Clipboard work runs on an STA thread, and BrowserStub records the opened
 * URLs.
 */
#pragma warning disable 618 // the social classes are marked obsolete
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using AlbeLix.Social;
using Tests.Helpers;
using Xunit;

namespace Tests.AlbeLix
{
    public class SocialTests
    {
        private const string Link = "https://l.example/p";

        /// <summary>
        /// The Facebook URL carries Message as its summary, while Description goes to the
        /// clipboard; the Tumblr URL drops the scheme from the link.
        /// </summary>
        [Theory]
        [InlineData("Facebook", "https://www.facebook.com/sharer/sharer.php?s=100&p[url]=" + Link + "&p[images][0]=http://l.example/i.png&p[title]=Title&p[summary]=Message", true)]
        [InlineData("Twitter", "https://twitter.com/intent/tweet?text=Message&url=" + Link, false)]
        [InlineData("GooglePlus", "https://plus.google.com/share?url=" + Link, true)]
        [InlineData("Tumblr", "http://www.tumblr.com/share/link?url=l.example/p&name=Title&description=Description", false)]
        public void Share_opens_the_share_url_and_copies_the_description_for_facebook_and_googleplus(string network, string url, bool copies)
        {
            // The cast on GooglePlus gives the conditional chain the common type SocialService.
            SocialService service =
                network == "Facebook" ? new Facebook(Link, "http://l.example/i.png", "Title", "Description", "Message") :
                network == "Twitter" ? new Twitter(Link, "Message") :
                network == "GooglePlus" ? (SocialService)new GooglePlus(Link, "Description") :
                new Tumblr(Link, "Title", "Description");
            // shared stays null until Shared fires, so the final assertion also proves the event
            // was raised.
            bool? shared = null;
            service.Shared += (s, e) => shared = e.CopiedDescriptionToClipboard;
            using (var browser = new BrowserStub())
            {
                string clipboard = null;
                RunOnStaThread(() =>
                {
                    // The clipboard is seeded first, so an unchanged "before" shows the service
                    // did not copy.
                    Clipboard.SetText("before");
                    service.Share();
                    clipboard = Clipboard.GetText();
                });
                Assert.Equal(new[] { url }, browser.Urls(1));
                Assert.Equal(copies ? "Description" : "before", clipboard);
                Assert.Equal(copies, shared);
            }
        }

        [Fact]
        public void SocialShareManager_composes_once_and_shares_per_network()
        {
            var manager = new SocialShareManager("Title", "http://l.example/p", "http://l.example/i.png", "Summary");
            // The second ComposeUrl call leaves the first values in place, because the expected
            // URLs still carry Title, l.example and Summary.
            manager.ComposeUrl("Other", "http://other.example/", "x", "y");
            using (var browser = new BrowserStub())
            {
                var networks = new[] { SocialNetwork.Facebook, SocialNetwork.Twitter, SocialNetwork.GooglePlus, SocialNetwork.Tumblr };
                for (int i = 0; i < networks.Length; i++)
                {
                    manager.Share(networks[i]);
                    // Waiting for i + 1 logged URLs after each Share keeps the log in network
                    // order.
                    browser.Urls(i + 1);
                }
                // Through the manager, Twitter gets only the summary and no link.
                Assert.Equal(new[]
                {
                    "https://www.facebook.com/sharer/sharer.php?s=100&p[url]=http://l.example/p&p[images][0]=http://l.example/i.png&p[title]=Title&p[summary]=Summary",
                    "https://twitter.com/intent/tweet?text=Summary",
                    "https://plus.google.com/share?url=http://l.example/p",
                    "http://www.tumblr.com/share/link?url=l.example/p&name=Title&description=Summary"
                }, browser.Urls(4));
            }
            // A value that is none of the enum members must throw ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => manager.Share((SocialNetwork)9));
        }

        // WinForms' Clipboard needs a single-threaded apartment.
        private static void RunOnStaThread(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            // The apartment state has to be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // Rethrowing through ExceptionDispatchInfo keeps the worker's stack trace, so an
            // assertion that fails inside the action fails the test.
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
