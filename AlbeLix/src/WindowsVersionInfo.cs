/*
 * Detects the running Windows release once, in the static constructor, by querying WMI's
 * Win32_OperatingSystem and mapping its OSType and version numbers onto WindowsVersion. The
 * caption, bitness, revision and service pack are joined into VersionString. MajorMinorVersion
 * keeps the first two version parts. Bitness and is64bit treat a nonzero WOW64 directory length
 * from kernel32 as 64-bit. Any exception during detection falls back to unknownVersion with a
 * placeholder string.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace AlbeLix
{
    public static class WindowsVersionInfo
    {
        /// <summary>
        /// After detection this holds, for example, the caption plus ", x64bit" and any service
        /// pack, or the unknown placeholder.
        /// </summary>
        public static String VersionString = "";
        public static WindowsVersion Version = WindowsVersion.unknownVersion;
        /// <summary>
        /// Major and minor parts joined with a dot, e.g. "10.0" for version "10.0.19041"; it is an
        /// empty string if detection failed.
        /// </summary>
        public static String MajorMinorVersion;
         
        // Pinvoke  
        [DllImport("kernel32.dll", EntryPoint = "GetSystemWow64Directory")]
        private static extern uint GetSystemWow64Directory([Out] StringBuilder lpBuffer, uint uSize);
        
        static WindowsVersionInfo()
        {
            string otherTypeDescription = string.Empty;
            string versionText = string.Empty;
            string servicePack = null;
            UInt16 osType = 0;
            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Caption, CSDVersion, OSType, OtherTypeDescription, Version FROM Win32_OperatingSystem"); 
                // If the query returns several rows, the last one wins. If it returns none,
                // versionText stays empty and the parse below throws into the catch.
                foreach (ManagementObject managementObject in mos.Get())
                {       
                    // OtherTypeDescription and CSDVersion may be absent, so they become null and
                    // are skipped when VersionString is built.
                    otherTypeDescription = managementObject["OtherTypeDescription"] != null ?  managementObject["OtherTypeDescription"].ToString() : null;
                    versionText = managementObject["Version"].ToString();
                    servicePack = managementObject["CSDVersion"] != null ? managementObject["CSDVersion"].ToString() : null;
                    osType = UInt16.Parse(managementObject["OSType"].ToString());
                    VersionString = managementObject["Caption"].ToString();
                }

                // Expects at least three dot-separated numeric parts; fewer parts, or non-numeric
                // ones, throw and trigger the fallback.
                String[] versionParts = versionText.Split('.');
                Int32 majorVersion = Int32.Parse(versionParts[0]);
                Int32 minorVersion = Int32.Parse(versionParts[1]);
                Int32 buildVersion = Int32.Parse(versionParts[2]);
                MajorMinorVersion = majorVersion + "." + minorVersion;

                // OSType 17 selects by minor version alone, and 18 by major then minor version. A
                // pair with no matching case leaves Version at unknownVersion but keeps the
                // caption.
                switch (osType)
                {
                    case 17:
                        switch (minorVersion)
                        {
                            case 10:
                                Version = WindowsVersion.Win98;
                                break;
                            case 90:
                                Version = WindowsVersion.WinME;
                                break;
                        }
                        break;
                    case 18:
                        switch (majorVersion)
                        {
                            case 4:
                                Version = WindowsVersion.WinNT;
                                break;
                            case 5:
                                switch (minorVersion)
                                {
                                    case 0: Version = WindowsVersion.Win2000; break;
                                    case 1: Version = WindowsVersion.WinXP; break;
                                    case 2: Version = WindowsVersion.WinServer2003; break;
                                }
                                break;
                            case 6:
                                switch (minorVersion)
                                {
                                    case 0: Version = WindowsVersion.WinVista; break;
                                    case 1: Version = WindowsVersion.Win7; break;
                                    case 2: Version = WindowsVersion.Win8; break;
                                    case 3: Version = WindowsVersion.Win81; break;
                                }
                                break;
                            case 10:
                                switch (minorVersion)
                                {
                                    case 0: Version = WindowsVersion.Win10; break;
                                }
                                break;
                        }
                        break;
                    // Other OS types replace the caption with the placeholder, but bitness and the
                    // extras are still appended below.
                    default:
                        VersionString = "Unknown Windows-Version";
                        break;
                }
                // Appends the enum name, e.g. "x64bit"; a failure in the native call here also
                // lands in the catch.
                VersionString += ", " + WindowsVersionInfo.Bitness();
                if (!string.IsNullOrEmpty(otherTypeDescription))
                    VersionString += ", Revision " + otherTypeDescription;
                if (!string.IsNullOrEmpty(servicePack))
                    VersionString += ", " + servicePack;
                if (VersionString == "")
                {
                    VersionString = "Unknown Windows-Version";
                }

            }
            catch (Exception)
            {
                // Resets every field, including a Version already assigned before the failure, so
                // callers never see partial results.
                Version = WindowsVersion.unknownVersion;
                MajorMinorVersion = "";
                VersionString = "Unknown Windows-Version";
            }
        }

        /// <summary>
        /// GetSystemWow64Directory writes into a 260-character buffer and returns the path length,
        /// or zero when there is no WOW64 directory; zero is read as 32-bit.
        /// </summary>
        internal static WindowsVersionBitness Bitness()
        {
            StringBuilder wow64Directory = new StringBuilder(260);
            uint wow64DirectoryLength = GetSystemWow64Directory(wow64Directory, 260);

            if (wow64DirectoryLength > 0)
            {
                return WindowsVersionBitness.x64bit;
            }
            else
            {
                return WindowsVersionBitness.x32bit;
            }

        }

        /// <summary>
        /// Same check as Bitness, returned as a bool.
        /// </summary>
        public static bool is64bit()
        {
            StringBuilder wow64Directory = new StringBuilder(260);
            uint wow64DirectoryLength = GetSystemWow64Directory(wow64Directory, 260);

            if (wow64DirectoryLength > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
    }
}
