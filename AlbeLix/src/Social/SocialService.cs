/*
 * Builds a share link for one social site and opens it in the browser. The abstract base keeps
 * link, image, title, message and description in fields. Each property setter re-runs the
 * subclass's ComposeUrl so _shareUrl matches the current values. Subclass constructors set the
 * fields directly and call ComposeUrl once at the end. Share may put Description on the clipboard,
 * opens _shareUrl, and then raises Shared with whether the clipboard was used.
 */
using System;

using System.Windows.Forms;
using AlbeLix.Internet;

namespace AlbeLix.Social
{
    ///<summary>
    /// Base class for sharing a link on a social network through the browser.
    ///</summary>
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public abstract class SocialService
    {
        /// <summary>
        /// The query string each subclass builds in ComposeUrl; Share opens exactly this value.
        /// </summary>
        internal string _shareUrl;
        internal string _description;
        internal string _imageUrl;
        internal string _linkUrl;
        internal string _message;
        internal string _title;
        private bool _copiedDescriptionToClipboard;

        public delegate void SharedEventHandler(SocialService service, SharedEventArgs e);

        public event SharedEventHandler Shared;

        /// <summary>
        /// Called by every property setter and by subclass constructors. Implementations must write
        /// _shareUrl and may read any field, some of which stay null for a given site.
        /// </summary>
        public abstract void ComposeUrl();

        public bool ShouldCopyMessageToClipboardOnClick { get; set; }

        public string LinkUrl
        {
            get { return _linkUrl; }
            set
            {
                _linkUrl = value;
                ComposeUrl();
            }
        }

        public string ImageUrl
        {
            get { return _imageUrl; }
            set
            {
                _imageUrl = value;
                ComposeUrl();
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                ComposeUrl();
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                ComposeUrl();
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                ComposeUrl();
            }
        }

        public bool CopiedDescriptionToClipboard
        {
            get { return _copiedDescriptionToClipboard; }
            set
            {
                if (value != _copiedDescriptionToClipboard)
                {
                    _copiedDescriptionToClipboard = value;
                }
            }
        }

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// null check and the call cannot cause a null reference.
        /// </summary>
        public void InvokeShared(SharedEventArgs e)
        {
            SharedEventHandler handler = Shared;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void Share()
        {
            // Only Facebook and GooglePlus instances copy, and only while the flag is set, which
            // both of their constructors do. Clipboard.SetText throws on a null or empty
            // Description and needs an STA thread; the flag becomes true only after it succeeds.
            if (ShouldCopyMessageToClipboardOnClick && (this is GooglePlus || this is Facebook))
            {
                Clipboard.SetText(Description);
                CopiedDescriptionToClipboard = true;
            }
            else
            {
                CopiedDescriptionToClipboard = false;
            }

            // The event fires after the browser is asked to open the link and carries the same
            // value as CopiedDescriptionToClipboard.
            InternetTools.OpenURL(_shareUrl);
            InvokeShared(new SharedEventArgs(CopiedDescriptionToClipboard));
        }

        public class SharedEventArgs : EventArgs
        {
            private bool _copiedDescriptionToClipboard;

            public SharedEventArgs(bool copiedToClipboard)
            {
                CopiedDescriptionToClipboard = copiedToClipboard;
            }

            public bool CopiedDescriptionToClipboard
            {
                get { return _copiedDescriptionToClipboard; }
                set
                {
                    if (value != _copiedDescriptionToClipboard)
                    {
                        _copiedDescriptionToClipboard = value;
                    }
                }
            }
        }
    }

    ///<summary>
    /// Facebook implementation for the SocialService. Adds necessary parameters specific to Facebook.
    ///</summary>
    [Obsolete("Please use the TorteTro component 'RenvaZa'")]
    public class Facebook : SocialService
    {
        /// <summary>
        /// Assigns fields directly, so ComposeUrl runs once here instead of once per property
        /// setter.
        /// </summary>
        public Facebook(string linkUrl, string imageUrl, string title, string description, string message)
        {
            _linkUrl = linkUrl;
            _imageUrl = imageUrl;
            _title = title;
            _message = message;
            _description = description;
            ShouldCopyMessageToClipboardOnClick = true;

            ComposeUrl();
        }

        /// <summary>
        /// The summary parameter gets _message. _description is not part of the link and reaches
        /// the user only through the clipboard in Share.
        /// </summary>
        public override void ComposeUrl()
        {
            _shareUrl = string.Format(@"https://www.facebook.com/sharer/sharer.php?s=100&p[url]={0}&p[images][0]={1}&p[title]={2}&p[summary]={3}",
                                      _linkUrl,
                                      _imageUrl,
                                      _title,
                                      _message);
        }
    }
}
