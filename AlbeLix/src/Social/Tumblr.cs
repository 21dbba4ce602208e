/*
 * Shares to Tumblr with a scheme-less link plus title and description as parameters. Share never
 * copies to the clipboard for this type, since it copies only for Facebook and GooglePlus.
 */
using System;

namespace AlbeLix.Social
{
    ///<summary>
    /// Tumblr implementation for the SocialService. Adds necessary parameters specific to Tumblr.
    ///</summary>
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public class Tumblr : SocialService
    {
        public Tumblr(string linkUrl, string title, string description)
        {
            _linkUrl = linkUrl;
            _title = title;
            _description = description;

            ComposeUrl();
        }

        public override void ComposeUrl()
        {
            // Tumblr (http) doesn't conform to any standard for its parameters,
            // and we cannot point with a link on top of a link, so the scheme of the link is stripped
            if (_linkUrl.Contains("https://"))
            {
                // The stripped link is written back to _linkUrl, so LinkUrl returns it without a
                // scheme afterwards, and later runs of ComposeUrl find no scheme left to strip.
                _linkUrl = _linkUrl.Substring(8);
            }
            if (_linkUrl.Contains("http://"))
            {
                _linkUrl = _linkUrl.Substring(7);
            }
            _shareUrl = string.Format(@"http://www.tumblr.com/share/link?url={0}&name={1}&description={2}",
                _linkUrl, _title, _description);
        }
    }
}
