using System;
using NorreMex.App.HPTools;
using NorreMex.App.HPTools.HPDebug;
using NorreMex.App.Enumeration.DeviceEnumeration;

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
    /// <summary>
    ///  This is a wrapper class that is used to get the DeviceEnumList
    ///  contained by the DevEnumEventArgs. It monitors Client device
    ///  arrivals and departures and sends this information to subscribers
    /// </summary>
	
	public class GetDevEnumeration
	{
        private DevEnumEventArgs _devEnumArgs;
        private bool _refresh;
        private PrinterMonitor _pm;
        
        /// <summary>
        /// DeviceEnumEventHandler that handles OnEnumOccurred events
        /// </summary>
		public event DeviceEnumEventHandler Enum;
		public GetDevEnumeration()
		{
            _pm = new PrinterMonitor();
		}

        /// <summary>
        /// Sets the device enumeration
        /// </summary>
        /// <param name="refresh">Indication whether to use the present enumeration or get
        /// a new one</param>
        public bool Refresh
        {
            get { return _refresh; }
            set { _refresh = value; }
        }

        /// <summary>
        /// The Enumeration polling rate expressed in milliseconds. 0 will
        /// attempt to cancel a currently running event monitor with unknown results.
        /// Negative values or non integers will result in an exception being thrown.
        /// </summary>
        public short EnumPollingRate
        {
            get { return _pm.EnumPollingRate; }
            set { _pm.EnumPollingRate = value; }
        }

        /// <summary>
        /// Gets initial enumeration data and calls registerForPrintEvent if
        /// listenForEnumChanges is true
        /// </summary>
        /// <param name="docPath">fully qualified path to products location</param>
        /// <param name="listenForEnumChanges">true to listen for enum changes. Otherwise,
        /// you should call this function again.</param>
        public void GetInitialEnumeration(string docPath, bool listenForEnumChanges)
        {
            // A fresh argument object per call; calling this again shuts the previous one down.
            if (_devEnumArgs != null)
            {
                _devEnumArgs.ShutDown();
            }
            _devEnumArgs = new DevEnumEventArgs(docPath);
            if (Enum != null)
            {
                // Subscribers must already be attached, or the first enumeration is not run at
                // all.
                Enum(this, _devEnumArgs);
            }
            if (listenForEnumChanges)
            {
                RegisterForPrinterEvent();
            }
        }

        /// <summary>
        /// This function add the event handler to Print Monitor and
        /// asks the PrinterMonitor object to start listening
        /// </summary>
        protected void RegisterForPrinterEvent()
        {
            // Removed first, so a second initial enumeration leaves one handler.
            _pm.PrinterChange -= new PrinterChangeEventHandler(GetDynamicEnumeration);
            _pm.PrinterChange += new PrinterChangeEventHandler(GetDynamicEnumeration);
            _pm.StartTracking();
        }

        /// <summary>
        /// This event handler is called when the print monitor notices a device
        /// coming in or dissappearing off the network or goes out of order.
        /// We check the Action type and fill up the _devEnumArgs and fire the
        /// GetDevEnumeration.Enum event notifying the subscribers via
        /// DevicesEnumerated.EnumOccurred event
        /// </summary>
        /// <param name="sender">PrinterMonitor object</param>
        /// <param name="e">Event argument encapsulating the device information that has arrived
        /// departed or gone out of order</param>
        public void GetDynamicEnumeration(object sender, PrintMonitorEventArgs e)
        {
            // Events before GetInitialEnumeration has run are ignored, since there is no argument
            // object to fill.
            if (Enum != null && _devEnumArgs != null)
            {
                PRINTER_INFO printer = PrinterEnumeration.ToPrinterInfo(e.Printer);
                DebugOutput.WriteLine(
                    "GetDevEnumeration.GetDynamicEnumeration({0}) called with {1} operation.",
                    3, printer.szPortName, e.PrinterEvent.ToString());
                // An event kind other than these three keeps the action from the previous event.
                if (e.PrinterEvent == NorreMex.App.HPTools.DeviceEnumAction.Add)
                {
                    _devEnumArgs.DeviceAction = DeviceEnumAction.Add;
                }
                else if (e.PrinterEvent == NorreMex.App.HPTools.DeviceEnumAction.Remove)
                {
                    _devEnumArgs.DeviceAction = DeviceEnumAction.Remove;
                }
                else if (e.PrinterEvent == NorreMex.App.HPTools.DeviceEnumAction.Update)
                {
                    _devEnumArgs.DeviceAction = DeviceEnumAction.Update;
                }
                RetrieveDeviceInfo(printer, 
                    _devEnumArgs);
                // Refresh is left true after the event; RefreshEnumeration sets it again for its
                // own call.
                Refresh = true;
                Enum(this, _devEnumArgs);
            }
        }

        /// <summary>
        /// This function fills up the devEnumArgs object from the PRINTER_INFO parameter
        /// </summary>
        /// <param name="printer"></param>
        /// <param name="devEnumArgs"></param>
        public void RetrieveDeviceInfo(PRINTER_INFO printer, 
            DevEnumEventArgs devEnumArgs)
        {
            string portName = printer.szPortName;
            string address;
            string connectionType;
            // A host name wins over an IP address; with neither, the port name stands in as the
            // address and the printer counts as direct-attached.
            if (printer.szHostName != null)
            {
                address = printer.szHostName;
                connectionType = "NETWORK";
            }
            else if (printer.szIPAddress != null)
            {
                address = printer.szIPAddress;
                connectionType = "NETWORK";
            }
            else
            {
                address = portName;
                connectionType = "DIRECTCOMPOSITE";
            }
            devEnumArgs.DriverName = printer.szDriverName;
            devEnumArgs.PortName = printer.szPortName;
            devEnumArgs.Address = address;
            devEnumArgs.IPv6Addresses = printer.IPv6Addresses;
            devEnumArgs.Addresses = printer.Addresses;
            devEnumArgs.MacAddress = printer.MacAddress;
            devEnumArgs.ConnectionType = connectionType;
            devEnumArgs.PortNumber = (int) printer.dwPortNum;
            devEnumArgs.FriendlyName = printer.szPrinterName;
        }

        /// <summary>
        /// Refreshes the Enumeration and gets a new client HashTable
        /// </summary>
        public void RefreshEnumeration(bool refresh)
        {
            if (_devEnumArgs != null)
            {
                _devEnumArgs.DeviceAction = DeviceEnumAction.Enumerate;
                // The subscribers (DevicesEnumerated) enumerate and keep the new list.
                Refresh = refresh;
                if (Enum != null)
                {
                    Enum(this, _devEnumArgs);
                }
            }
        }

        /// <summary>
        /// Shuts down the DevEnumEventArgs object - which ultimately shuts
        /// down a bunch of objects in the Enumeration namespace
        /// </summary>
        public void ShutDown()
        {
            if (_devEnumArgs != null)
            {
                _devEnumArgs.ShutDown();
            }
            try
            {
                // Removing a newly created delegate works because delegates over the same method
                // and target compare equal.
                _pm.PrinterChange -= new PrinterChangeEventHandler(GetDynamicEnumeration);
                _pm.StopListening();
            }
            catch (Exception e)
            {
                DebugOutput.WriteLine("ManagementEventWatcher exception: {0}", DebugOutput.DEBUG_LEVEL_ALWAYS,
                    e.Message);
            }

            // Dispose runs even when stopping the listener threw.
            _pm.Dispose();
        }
	}
}
