using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;

namespace AlbeLix
{
    public static class WindowsVersionInfo
    {
        public static String VersionString = "";
        public static WindowsVersion Version = WindowsVersion.unknownVersion;
        public static String MajorMinorVersion;
         
        // Pinvoke  
        [DllImport("kernel32.dll", EntryPoint = "GetSystemWow64Directory")]
        private static extern uint GetSystemWow64Directory([Out] StringBuilder lpBuffer, uint uSize);
        
        static WindowsVersionInfo()
        {
            string ServicePack = string.Empty;
            string VersionC = string.Empty;
            string Sp = null;
            UInt16 Ost = 0;
            try
            {
                ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT Caption, CSDVersion, OSType, OtherTypeDescription, Version FROM Win32_OperatingSystem"); 
                foreach (ManagementObject managementObject in mos.Get())
                {       
                    ServicePack = managementObject["OtherTypeDescription"] != null ?  managementObject["OtherTypeDescription"].ToString() : null;
                    VersionC = managementObject["Version"].ToString();
                    Sp = managementObject["CSDVersion"] != null ? managementObject["CSDVersion"].ToString() : null;
                    Ost = UInt16.Parse(managementObject["OSType"].ToString());
                    VersionString = managementObject["Caption"].ToString();
                }

                String[] Vers = VersionC.Split('.');
                Int32 MajorVersion = Int32.Parse(Vers[0]);
                Int32 MinorVersion = Int32.Parse(Vers[1]);
                Int32 BuildVersion = Int32.Parse(Vers[2]);
                MajorMinorVersion = MajorVersion + "." + MinorVersion;

                switch (Ost)
                {
                    case 17:
                        switch (MinorVersion)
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
                        switch (MajorVersion)
                        {
                            case 4:
                                Version = WindowsVersion.WinNT;
                                break;
                            case 5:
                                switch (MinorVersion)
                                {
                                    case 0: Version = WindowsVersion.Win2000; break;
                                    case 1: Version = WindowsVersion.WinXP; break;
                                    case 2: Version = WindowsVersion.WinServer2003; break;
                                }
                                break;
                            case 6:
                                switch (MinorVersion)
                                {
                                    case 0: Version = WindowsVersion.WinVista; break;
                                    case 1: Version = WindowsVersion.Win7; break;
                                    case 2: Version = WindowsVersion.Win8; break;
                                    case 3: Version = WindowsVersion.Win81; break;
                                }
                                break;
                            case 10:
                                switch (MinorVersion)
                                {
                                    case 0: Version = WindowsVersion.Win10; break;
                                }
                                break;
                        }
                        break;
                    default:
                        VersionString = "Unknown Windows-Version";
                        break;
                }
                VersionString += ", " + WindowsVersionInfo.Bitness();
                if (!string.IsNullOrEmpty(ServicePack))
                    VersionString += ", Revision " + ServicePack;
                if (!string.IsNullOrEmpty(Sp))
                    VersionString += ", " + Sp;
                if (VersionString == "")
                {
                    VersionString = "Unknown Windows-Version";
                }

            }
            catch (Exception)
            {
                Version = WindowsVersion.unknownVersion;
                MajorMinorVersion = "";
                VersionString = "Unknown Windows-Version";
            }
        }

        internal static WindowsVersionBitness Bitness()
        {
            StringBuilder sbSystemRoot = new StringBuilder(260);
            uint cntSystemRoot = GetSystemWow64Directory(sbSystemRoot, 260);

            if (cntSystemRoot > 0)
            {
                return WindowsVersionBitness.x64bit;
            }
            else
            {
                return WindowsVersionBitness.x32bit;
            }

        }

        public static bool is64bit()
        {
            StringBuilder sbSystemRoot = new StringBuilder(260);
            uint cntSystemRoot = GetSystemWow64Directory(sbSystemRoot, 260);

            if (cntSystemRoot > 0)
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
