/*
 * Shares to Twitter with the message as tweet text and the link as a separate url parameter; the
 * description is not used and nothing goes to the clipboard.
 */
using System;

namespace AlbeLix.Social
{
    ///<summary>
    /// Twitter implementation for the SocialService. Adds necessary parameters specific to Twitter.
    ///</summary>
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public class Twitter : SocialService
    {
        public Twitter(string linkUrl, string message)
        {
            _linkUrl = linkUrl;
            _message = message;
            
            ComposeUrl();
        }

        public override void ComposeUrl()
        {
            _shareUrl = string.Format(@"https://twitter.com/intent/tweet?text={0}&url={1}", Message, LinkUrl);
        }
    }
}
