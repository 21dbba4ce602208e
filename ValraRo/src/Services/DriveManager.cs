/*
 * Builds Drive objects from the drive names UndeleteWrapper reports and returns them in an
 * observable list for binding.
 */
using System.Collections.ObjectModel;
using ValraRo.Model;

namespace ValraRo.Services
{
    public class DriveManager
    {
        public DriveManager()
        {
            DriveListCollection = new ObservableCollection<Drive>();
        }

        private ObservableCollection<Drive> DriveListCollection { get; set; }

        public ObservableCollection<Drive> GetDriveList()
        {
            var driveList = UndeleteWrapper.GetDrivesList();
            Drive drive;

            // This instance's single collection is filled anew on every call.
            DriveListCollection.Clear();
            foreach (var driveString in driveList)
            {
                drive = new Drive();
                drive.DriveLetter = driveString;
                DriveListCollection.Add(drive);
            }
            return DriveListCollection;
        }
    }
}
