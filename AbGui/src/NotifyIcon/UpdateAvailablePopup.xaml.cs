/*
 * The balloon of a new version: its text, the download or install button and the ignore button.
 * Once the main button has handed a download to the model's WebClient, the balloon shows its
 * progress and the button is disabled.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Input;
using AbGui.Controls.NotifyIcon;
using AbGui.Models;

namespace AbGui.NotifyIcon
{
    public partial class UpdateAvailablePopup
    {
        public UpdateAvailablePopup()
        {
            InitializeComponent();
            DataContextChanged += UpdateAvailablePopup_DataContextChanged;
        }

        private void UpdateAvailablePopup_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var model = e.NewValue as BalloonModel;
            if (model != null)
            {
                model.PropertyChanged += Model_PropertyChanged;
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = (BalloonModel)sender;
            if (e.PropertyName == "WebClient" && model.WebClient != null)
            {
                m_mainButton.IsEnabled = false;
                m_progress.Visibility = Visibility.Visible;
                model.WebClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            }
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => m_progress.Value = e.ProgressPercentage));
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
