/*
 * A balloon with the model's image and text and, as the model says, its main and ignore buttons.
 */
using System.Windows;
using System.Windows.Input;
using AbGui.Controls.NotifyIcon;
using AbGui.Models;

namespace AbGui.NotifyIcon
{
    public partial class DefaultNotificationPopup
    {
        public DefaultNotificationPopup()
        {
            InitializeComponent();
        }

        private void IgnoreButton_Click(object sender, RoutedEventArgs e)
        {
            NotificationScheduler.Instance.Ignore(DataContext as BalloonModel);
        }

        private void CloseButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            NotificationScheduler.Instance.CloseBalloon();
        }
    }
}
