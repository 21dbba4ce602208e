/*
 * The names of the user that runs the program and of the user logged in at the machine (these
 * differ when the program runs elevated under another account).
 */
using System;
using System.Management;

namespace AbSettings.Tools
{
    public static class ApplicationHelper
    {
        public static string GetUserName(bool withDomain)
        {
            return withDomain ? Environment.UserDomainName + "\\" + Environment.UserName : Environment.UserName;
        }

        /// <summary>
        /// Asks WMI for the user of the console session (DOMAIN\user); where WMI cannot answer, the user running the program.
        /// </summary>
        public static string GetLoggedInUserName(bool withDomain)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT UserName FROM Win32_ComputerSystem"))
                {
                    foreach (ManagementObject computerSystem in searcher.Get())
                    {
                        var userName = computerSystem["UserName"] as string;
                        if (!string.IsNullOrEmpty(userName))
                        {
                            return withDomain || !userName.Contains("\\") ? userName : userName.Substring(userName.LastIndexOf('\\') + 1);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return GetUserName(withDomain);
        }
    }
}
