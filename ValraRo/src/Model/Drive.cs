/*
 * Describes one drive by its letter; setting a new letter asks the system for that drive's type.
 */
using System.IO;

namespace ValraRo.Model
{
    public class Drive
    {
        private string _driveLetter;

        public string DriveLetter
        {
            get { return _driveLetter; }
            set
            {
                // An unchanged value skips the DriveInfo lookup; a new value is checked before it
                // is stored, so a name DriveInfo rejects throws and keeps the old letter.
                if (_driveLetter == value)
                {
                    return;
                }
                checkDrive(value);
                _driveLetter = value;
            }
        }

        public DriveType DriveType
        {
            get; set;
        }

        public void checkDrive(string drivename)
        {
            DriveInfo drinfo = new DriveInfo(drivename);
            DriveType = drinfo.DriveType;
        }
    }
}
