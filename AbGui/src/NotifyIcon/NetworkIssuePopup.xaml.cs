/*
 * The balloon of a network problem: its text and a try-again button (the model's main button).
 */
using System.Windows;
using System.Windows.Input;
using AbGui.Controls.NotifyIcon;
using AbGui.Models;

namespace AbGui.NotifyIcon
{
    public partial class NetworkIssuePopup
    {
        public NetworkIssuePopup(BalloonModel model)
        {
            InitializeComponent();
            DataContext = model;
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
