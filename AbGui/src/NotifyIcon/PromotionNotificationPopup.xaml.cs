/*
 * The balloon of a promotion: the model's image, which runs the main button's command when
 * clicked, and the ignore button.
 */
using System.Windows;
using System.Windows.Input;
using AbGui.Controls.NotifyIcon;
using AbGui.Models;

namespace AbGui.NotifyIcon
{
    public partial class PromotionNotificationPopup
    {
        public PromotionNotificationPopup()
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
