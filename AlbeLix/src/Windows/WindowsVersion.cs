/*
 * Enumerates Windows releases in the AlbeLix.Windows namespace: the first eleven members take
 * implicit values 0 to 10, and the later ones take explicit values that do not overlap them.
 */
namespace AlbeLix.Windows
{
    public enum WindowsVersion
    {
        unknownVersion ,
        Win98 ,
        WinME ,
        Win2000 ,
            WinNT ,
            WinServer2003 ,
            WinXP ,
            WinVista ,
            Win7 ,
            Win8 ,
            Win81 ,
            WinServer2008 = 111 ,
            Win10 = 1000 ,
            WinServer1012 = 1001 ,
            WinNT4 = 401 ,
            WinNT4Server = 402 ,
            Win95 = 95 ,
            WinServer2012 = 96 ,
    }
}
