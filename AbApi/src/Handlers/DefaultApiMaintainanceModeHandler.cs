/*
 * Shows a text message from the API as a tray balloon, built on the WPF dispatcher. Elements
 * without showUi are only logged. When the calling AbApiCall has UI notifications off, the text is
 * also only logged unless "hard" or "force" is present. The balloon can carry a button that opens
 * a url and an ignore key. It can also keep a show counter in settings under the timeskey, and
 * stops appearing once showOnlyTimes is reached.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using AbGui;
using AbGui.Commands;
using AbGui.Models;
using AlbeLix.Internet;
using AbSettings;
using AbApi;
using AbGui.NotifyIcon;
using AlbeLix;
using System.Windows.Controls;
using AbGui.Controls.NotifyIcon;

namespace AbApi.Handlers
{
    public class DefaultApiMaintainanceModeHandler
    {
        public virtual void HandleElementMaintainanceMode(object sender, XElement xml)
        {
            var apiCall = sender as AbApiCall;
            // Only whether showUi is present matters. Its value is never read.
            var showUi = xml.Attribute("showUi") != null;
            
            if (!showUi)
            {
                G.log("UINotifications off: TextMessage from API: " + xml.Value);
                return;
            }

            var balloonMessage = xml.Value;                        

            if (!apiCall.UiNotifications && xml.Attribute("hard") == null && xml.Attribute("force") == null)
            {
                G.log("UINotifications off: TextMessage from API: " + xml.Value);
                return;
            }
            
            if (string.IsNullOrWhiteSpace(balloonMessage))
                balloonMessage = AbGui.LanguageStrings.Instance.MaintainanceMessage;

            // The balloon is built asynchronously on the UI thread, so this method returns before
            // it is shown.
            Application.Current.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(() =>
            {
                try
                {
                    var popup = new AbGui.NotifyIcon.DefaultNotificationPopup();
                    var balloonModel = new BalloonModel();

                    balloonModel.Text = balloonMessage;
                    balloonModel.IsMainButtonVisible = false;

                    if (xml.Attribute("url") != null)
                    {
                        var url = xml.Attribute("url").Value;
                        bool isValidUrl = true;
                        try
                        {
                            // The Uri constructor throws for relative or malformed strings, and
                            // such a url hides the button.
                            var uri = new Uri(url);
                        }
                        catch(Exception)
                        {
                            isValidUrl = false;
                        }
                        

                        // The button appears only when the url is valid and a buttontext attribute
                        // exists. Clicking it opens the url and closes the balloon.
                        if (isValidUrl && xml.Attribute("buttontext") != null)
                        {
                            balloonModel.IsMainButtonVisible = true;
                            balloonModel.ButtonText = xml.Attribute("buttontext").Value;
                            balloonModel.ButtonCommand = new DelegateCommand(param =>
                                {
                                    InternetTools.OpenURL(url);
                                    NotificationScheduler.Instance.CloseBalloon();
                                }
                            );
                        }
                    }
                    
                    if(xml.Attribute("ignorekey")!=null && !string.IsNullOrEmpty(xml.Attribute("ignorekey").Value))
                    {
                        balloonModel.UniqueIgnoreKey = "TextMessageIgnore." + xml.Attribute("ignorekey").Value;
                    }
                    // -2 marks that no show counter is in use. In that case nothing is written
                    // back after the balloon is shown.
                    var timesShown = -2;
                    String timesKey = null;
                    if (xml.Attribute("timeskey") != null)
                    {
                        timesKey = "TextMessageTimesKey." + xml.Attribute("timeskey").Value;
                        if (!string.IsNullOrEmpty(xml.Attribute("timeskey").Value) && xml.Attribute("showOnlyTimes") != null && !string.IsNullOrEmpty(xml.Attribute("showOnlyTimes").Value))
                        {
                            // If showOnlyTimes is not an integer, showLimit stays -1 and is
                            // ignored.
                            var showLimit = -1;
                            try
                            {
                                showLimit = int.Parse(xml.Attribute("showOnlyTimes").Value);
                            }
                            catch (Exception)
                            {

                            }
                            timesShown = G.Store.Get<int>(timesKey, -2);
                            // Example: with showOnlyTimes="3" and a stored count of 3, the method
                            // returns without showing anything. With a stored count of 1, the
                            // balloon is shown and 2 is saved.
                            if (showLimit >= 0 && timesShown >= showLimit)
                            {
                                return;
                            }
                            // The default -2 means the balloon was never shown. It, or any other
                            // negative count, becomes 0, so the first show stores 1.
                            if (timesShown < 0)
                            {
                                timesShown = 0;
                            }
                            timesShown++;
                        }
                    }

                    popup.DataContext = balloonModel;

                    NotificationScheduler.Instance.Balloon(popup, 0, System.Windows.Controls.Primitives.PopupAnimation.Slide);

                    // The counter is saved only after the Balloon call returned without an
                    // exception.
                    if (timesKey != null && timesShown > 0)
                    {
                        G.Store.Set(timesKey, timesShown);
                    }

                }
                catch (Exception ex)
                {
                    // On failure the text is still shown in a message box, and the exception is
                    // then rethrown on the dispatcher.
                    MessageBox.Show(balloonMessage, G.S.AppName);
                    throw;
                }
            }
            ));                         
        }
    }
}
