/*
 * What a notification balloon shows: its text and image, the main button (text, tool tip, command)
 * and the ignore button. A balloon with an ignore key that was stored by
 * IgnoreThisBalloonInTheFuture is not shown again.
 */
using System.Net;
using System.Windows.Input;
using AbSettings;

namespace AbGui.Models
{
    public class BalloonModel : ViewModelBase
    {
        private const string IgnoreKeyPrefix = "IgnoreNotification.";

        private WebClient _webClient;

        public BalloonModel()
        {
            IsMainButtonVisible = true;
            IsButtonIgnoreUpdateVisible = true;
        }

        public string Text { get; set; }

        public string UniqueIgnoreKey { get; set; }

        public string ImageSourcePath { get; set; }

        public string ButtonText { get; set; }

        public string ButtonToolTipText { get; set; }

        public ICommand ButtonCommand { get; set; }

        public bool IsMainButtonVisible { get; set; }

        /// <summary>
        /// Run by the ignore button; without one the button stores the ignore key and closes the balloon.
        /// </summary>
        public ICommand IgnoreButtonCommand { get; set; }

        public bool IsButtonIgnoreUpdateVisible { get; set; }

        public string ButtonIgnoreUpdateToolTip { get; set; }

        /// <summary>
        /// The download the main button started, whose progress the balloon shows.
        /// </summary>
        public WebClient WebClient
        {
            get { return _webClient; }
            set
            {
                _webClient = value;
                InvokePropertyChanged("WebClient");
            }
        }

        public void IgnoreThisBalloonInTheFuture()
        {
            if (!string.IsNullOrEmpty(UniqueIgnoreKey))
            {
                G.Sk.SetEntry(IgnoreKeyPrefix + UniqueIgnoreKey, true);
            }
        }

        internal bool IsIgnored
        {
            get { return !string.IsNullOrEmpty(UniqueIgnoreKey) && G.Sk.GetValue(IgnoreKeyPrefix + UniqueIgnoreKey, false); }
        }
    }
}
