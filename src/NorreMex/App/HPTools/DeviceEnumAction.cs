using Microsoft.Win32;
using NorreMex.App.HPTools.HPDebug;
using NorreMex.App.HPTools;

namespace NorreMex.App.HPTools
{
    /// <summary>
    /// Tells whether a device was added, removed, updated or unchanged when devices are listed again.
    /// </summary>
    public enum DeviceEnumAction {
        Add, Remove, NoChange, Update
    }
}
