/*
 * Builds the drive row of the overview page and restores the drives and filters saved in
 * ProcessViewModel.Instance. A new DriveViewModel becomes the DataContext before
 * InitializeComponent, and each drive in its DriveList gets a check box wired to
 * DriveCheckCommand. Setting IsChecked from code does not run a CheckBox's Command, so every
 * pre-checked box runs the command by hand. RaiseCanExecuteChanged at the end then refreshes
 * RegisterDrive after those changes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ValraRo.Model;
using ValraRo.ViewModel;

namespace ValraRo.View.Views
{
    /// <summary>
    /// Interaction logic for Overview.xaml
    /// </summary>
    public partial class Overview
    {
        public Overview()
        {
            var driveVm = new DriveViewModel();
            DataContext = driveVm;
            InitializeComponent();

            int i = 0;
            // When any specific filter is already on, the All box is cleared.
            if (ProcessViewModel.Instance.IsAudioFilter || ProcessViewModel.Instance.IsDocumentFilter || ProcessViewModel.Instance.IsImageFilter || ProcessViewModel.Instance.IsCustomFilter)
            {
                AllFilter.IsChecked = false;
            }

            foreach (Drive d in driveVm.DriveList)
            {
                CheckBox driveCheckBox = new CheckBox { Command = driveVm.DriveCheckCommand, Content = d.DriveLetter };
                // Fixed drives get DriveButtonStyle and removable ones get UsbButtonStyle. Other
                // types, such as CD-ROM, keep the default style and are not added to the panel or
                // to DriveCheckBoxs.
                if (d.DriveType.Equals(DriveType.Fixed))
                {
                    driveCheckBox.Style = this.FindResource("DriveButtonStyle") as Style;
                }
                else if (d.DriveType.Equals(DriveType.Removable) && !d.DriveType.Equals(DriveType.CDRom))
                {
                    driveCheckBox.Style = this.FindResource("UsbButtonStyle") as Style;
                }
                if (d.DriveType.Equals(DriveType.Fixed) || d.DriveType.Equals(DriveType.Removable))
                {
                    HardDrivePanel.Children.Add(driveCheckBox);
                    driveVm.DriveCheckBoxs.Add(driveCheckBox);
                }

                // Saved drives are matched by DriveLetter, and the box is checked and the command
                // run once for each matching saved entry.
                if (ProcessViewModel.Instance.Drives != null)
                {
                    foreach (Drive defaultdrive in ProcessViewModel.Instance.Drives)
                    {
                        if (d.DriveLetter.Equals(defaultdrive.DriveLetter))
                        {
                            driveCheckBox.IsChecked = true;
                            driveVm.DriveCheckCommand.Execute(null);
                        }
                    }
                }
                // When no drive list is saved, only the first entry of DriveList is checked.
                if (i == 0 && ProcessViewModel.Instance.Drives == null)
                {
                    driveCheckBox.IsChecked = true;
                    driveVm.DriveCheckCommand.Execute(null);
                }
                i++;
            }
            driveVm.RegisterDrive.RaiseCanExecuteChanged();
        }
    }
}
