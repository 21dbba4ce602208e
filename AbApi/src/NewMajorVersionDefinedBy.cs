/*
 * Defines the rules by which an available version counts as a new major version: a higher major
 * number, a higher app year, or both.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml.XPath;
using AlbeLix;
using AlbeLix.Internet;
using CalviRa;
using AbGui;
using AbGui.Commands;
using AbGui.Controls.NotifyIcon;
using AbLiteRegistration;
using AbSettings;
using ZenviRio;
using AbApi;
namespace AbApi
{
    public enum NewMajorVersionDefinedBy
    {
        HigherMajorVersionNumber,
        HigherAppYear,
        HigherAppYearAndMajorVersionNumber
    }

}
