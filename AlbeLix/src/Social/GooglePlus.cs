/*
 * Shares to Google Plus with a link that carries only the URL. The description reaches the user
 * through the clipboard, because the constructor turns copying on and Share copies for this type.
 */
using System;

namespace AlbeLix.Social
{
    ///<summary>
    /// GooglePlus implementation for the SocialService. Adds necessary parameters specific to Google Plus.
    ///</summary>
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public class GooglePlus : SocialService
    {
        public GooglePlus(string linkUrl, string description)
        {
            _linkUrl = linkUrl;
            _description = description;
            ShouldCopyMessageToClipboardOnClick = true;

            ComposeUrl();
        }

        public override void ComposeUrl()
        {
            _shareUrl = string.Format(@"https://plus.google.com/share?url={0}", 
                                      _linkUrl);
        }
    }
}
