/*
 * Declares the release and bitness values that WindowsVersionInfo fills in; unknownVersion and
 * x32bit are zero and so are the defaults.
 */
namespace AlbeLix
{
    public enum WindowsVersion
    {
        unknownVersion,
        Win98,
        WinME,
        Win2000,
        WinNT,
        WinServer2003,
        WinXP,
        WinVista,
        Win7,
        Win8,
        Win81,
        Win10
    }

    public enum WindowsVersionBitness
    {
        x32bit,
        x64bit
    }
}
