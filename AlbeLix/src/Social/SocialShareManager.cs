/*
 * Builds share links for four sites from one title, link, image and summary, then opens the one
 * asked for in the browser. ComposeUrl fills all four URLs in one pass and then locks them, so the
 * links never change after the first call.
 */
using System;
using AlbeLix.Internet;

namespace AlbeLix.Social
{
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public class SocialShareManager
    {
        private bool _isComposed;
        private string _twitterUrl;
        private string _facebookUrl;
        private string _googlePlusUrl;
        private string _tumblrUrl;

        /// <summary>
        /// Leaves every URL null until ComposeUrl is called, so Share before that passes null to
        /// OpenURL.
        /// </summary>
        public SocialShareManager()
        {
            
        }
        public SocialShareManager(string title, string linkUrl, string imageUrl, string summary)
        {
            ComposeUrl(title, linkUrl, imageUrl, summary);
        }

        public void ComposeUrl(string title, string linkUrl, string imageUrl, string summary)
        {
            // Only the first call has any effect per instance; later calls with new values are
            // ignored.
            if (_isComposed)
            {
                return;
            }
            string tumblrLinkUrl = linkUrl;

            _facebookUrl = string.Format(@"https://www.facebook.com/sharer/sharer.php?s=100&p[url]={0}&p[images][0]={1}&p[title]={2}&p[summary]={3}", 
                linkUrl, imageUrl, title, summary);
            // The tweet text is the summary alone; link and title are not sent.
            _twitterUrl = string.Format(@"https://twitter.com/intent/tweet?text={0}", summary);
            _googlePlusUrl = string.Format(@"https://plus.google.com/share?url={0}", linkUrl);

            // Tumblr (http) doesn't conform to any standard for its parameters,
            // and we cannot point with a link on top of a link, so the scheme of the link is stripped
            if (tumblrLinkUrl.Contains("http://"))
            {
                tumblrLinkUrl = tumblrLinkUrl.Substring(7);
            }
            _tumblrUrl = string.Format(@"http://www.tumblr.com/share/link?url={0}&name={1}&description={2}",
                tumblrLinkUrl, title, summary);

            _isComposed = true;
        }

        public void Share(SocialNetwork network)
        {
            switch (network)
            {
                case SocialNetwork.Facebook:
                    //should open in browser window
                    InternetTools.OpenURL(_facebookUrl);
                    break;
                case SocialNetwork.Twitter:
                    InternetTools.OpenURL(_twitterUrl);
                    break;
                case SocialNetwork.GooglePlus:
                    InternetTools.OpenURL(_googlePlusUrl);
                    break;
                case SocialNetwork.Tumblr:
                    InternetTools.OpenURL(_tumblrUrl);
                    break;
                default:
                    // A network value without a case here throws instead of silently opening
                    // nothing.
                    throw new ArgumentOutOfRangeException("network");
            }
        }
    }
}
