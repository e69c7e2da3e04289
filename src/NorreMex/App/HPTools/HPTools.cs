using System.Management;
using NorreMex.App.HPTools.HPDebug;

namespace NorreMex.App.HPTools
{
    // This is a delegate type that has the same args as a 
    // typical event handler signature
    public delegate void PrintJobEventHandler(object sender,
        ManagementObject e);
        
    /// <summary>
    /// Raised when a printer changes; PrintMonitorEventArgs holds the details.
    /// </summary>
    public delegate void PrinterChangeEventHandler(object sender, PrintMonitorEventArgs e);
}
