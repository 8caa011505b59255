/*
 * Carries a SysControlWidget.SysControlApplication as event data, set once through the
 * constructor, and declares the delegate type that handlers use to receive it along with the
 * sender.
 */
using System;
using System.Net.NetworkInformation;
using NativeWifi;
using Microsoft.Win32;
using System.Management; // WMI 



namespace melriza
{
    /// <summary>
    /// System Event Args
    /// </summary>
    public class AppEventArgs : EventArgs
    {
        public delegate void OfficeEventHandler(object sender, AppEventArgs data);
        public SysControlWidget.SysControlApplication Application {get;internal set;}
        public AppEventArgs(SysControlWidget.SysControlApplication Application)
        {
            this.Application = Application;
        }
    }
}
