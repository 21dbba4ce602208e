/*
 * Keeps the user's info in userinfo.xml in the vendor's shared folder of the local application
 * data (LocalApplicationData\Obrotia), where every program of the vendor finds it.
 */
using System;
using System.IO;
using AlbeLix.Serialization;
using ZenviRio;

namespace AbLiteRegistration
{
    public static class UserInfoHelper
    {
        public const string UserInfoFileName = "userinfo.xml";

        /// <summary>
        /// Saves the given info (unless onlyIfNoFileYet and a file exists), then returns the info in the file. With no file, the
        /// info is empty but for a new installation id (abid), which is saved and kept from then on.
        /// </summary>
        /// <param name="userInfo">the info to save, null to read only</param>
        /// <param name="onlyIfNoFileYet">save the given info only when no info was saved before</param>
        /// <param name="folder">the folder of the file; null for the vendor's shared folder</param>
        public static AbUserInfo SetAndReturnUserInfoFromObrotiaFolderFile(AbUserInfo userInfo = null, bool onlyIfNoFileYet = false, string folder = null)
        {
            if (folder == null)
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), SettingsKeeper.COMPANY_NAME);
            }
            var file = Path.Combine(folder, UserInfoFileName);
            Directory.CreateDirectory(folder);

            if (userInfo != null && !(onlyIfNoFileYet && File.Exists(file)))
            {
                SerializationHelper.Serialize(userInfo, file);
            }

            var result = SerializationHelper.Deserialize(typeof(AbUserInfo), file) as AbUserInfo;
            if (result == null)
            {
                result = new AbUserInfo();
            }
            if (string.IsNullOrEmpty(result.abid))
            {
                result.abid = Guid.NewGuid().ToString();
                SerializationHelper.Serialize(result, file);
            }
            return result;
        }
    }
}
