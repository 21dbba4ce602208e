/*
 * Describes the running system for a bug report. The operating system's own data come from WMI
 * (Win32_OperatingSystem); where WMI cannot answer, they fall back the way WindowsVersionInfo does:
 * an unknown version, "Unknown Windows-Version" as its name. The installed .NET versions are read
 * from the registry.
 */
using System;
using System.Globalization;
using System.Management;
using AlbeLix.BugReports;
using Microsoft.Win32;

namespace AlbeLix.Windows
{
    public static class OSVersionInfo
    {
        public static ClientOS GetClientOsData()
        {
            var os = new ClientOS
            {
                Family = WindowsVersionInfo.Version.ToString(),
                Details = WindowsVersionInfo.VersionString,
                Architecture = WindowsVersionInfo.is64bit() ? 64 : 32,
                Language = CultureInfo.InstalledUICulture.Name
            };
            try
            {
                var searcher = new ManagementObjectSearcher("SELECT Caption, Version, BuildNumber, ServicePackMajorVersion FROM Win32_OperatingSystem");
                foreach (ManagementObject managementObject in searcher.Get())
                {
                    os.Edition = managementObject["Caption"].ToString();
                    os.Version = managementObject["Version"].ToString();
                    os.Revision = int.Parse(managementObject["BuildNumber"].ToString());
                    os.ServicePack = Convert.ToInt32(managementObject["ServicePackMajorVersion"]);
                }
            }
            catch (Exception)
            {
                os.Edition = "Unknown Windows-Version";
                os.Version = Environment.OSVersion.Version.ToString();
                os.Revision = 0;
                os.ServicePack = 0;
            }
            try
            {
                using (var ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", false))
                {
                    if (ndp != null)
                    {
                        foreach (var name in ndp.GetSubKeyNames())
                        {
                            if (name.StartsWith("v"))
                                os.NetVersions.Add(name);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return os;
        }
    }
}
