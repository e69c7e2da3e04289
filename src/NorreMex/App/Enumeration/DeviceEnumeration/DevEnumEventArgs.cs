using System;
using System.Collections;

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
	/// <summary>
	///     This class is used to encapsulate the arguments to be passed to the
	///     device enumerated event handler
	/// </summary>
	public class DevEnumEventArgs : EventArgs
	{
		private EnumerationProcessor _enumProcessor;
		/// <summary>
		///     Initialize any required settings
		/// </summary>
		/// <param name="docPath">Path string used by the underlying enumeration/modellist code</param>
		public DevEnumEventArgs(string docPath) 
		{
			// The EnumerationData object is not kept in a field here.
			new EnumerationData(new Hashtable(), docPath);
            _enumProcessor = new EnumerationProcessor();
		}

		/// <summary>
		///     Called to deliver the requested client device list.  When enumerate
		///     is called, direction is provided on the whether to re-enumerate the
		///     list or to simply return the one currently on hand.
		/// </summary>
		/// <param name="refresh">Indication of whether a new enumeration list is needed</param>
		/// <returns>The current client device list</returns>
		public Hashtable Enumerate(Boolean refresh)
        {
            Hashtable devices = null;
            // Locks on this object so an enumerate and a concurrent add, remove or update event do
            // not run through the processor at once.
            lock(this)
            {
                // The action must be set before calling; an unset action leaves the result
                // null.
                if (_devAction == DeviceEnumAction.Enumerate)
                {
                    // The refresh flag decides whether the processor parses new data or
                    // returns the enumerator already held.
                    ClientEnumerator enumerator = _enumProcessor.GetClientEnumerator(refresh);
                    devices = enumerator.ClientDeviceList;
                }
                // Add a device
                else if (_devAction == DeviceEnumAction.Add)
                {
                    // Add, remove and update all use the fields last set by
                    // RetrieveDeviceInfo, so those fields must be filled first.
                    devices = _enumProcessor.AddDevice(_driverName, _friendlyName,
                        _portName, _address, _addresses, _ipv6Addresses, _macAddress, _portNumber, _connectionType);
                }
                // Remove a device
                else if (_devAction == DeviceEnumAction.Remove)
                {
                    devices = _enumProcessor.RemoveDevice(_friendlyName, _portName);
                }
                // Update a device
                else if (_devAction == DeviceEnumAction.Update)
                {
                    devices = _enumProcessor.UpdateDevice(_portName, _address);
                }
            }
		    // The table returned is owned by the client enumerator; callers see later changes made
		    // to it.
		    return devices;
        }
      
		/// <summary>
		///     Indicates which action to take:  created, removal or update
		/// </summary>
        public DeviceEnumAction DeviceAction
        {
            get 
            {
                return _devAction;
            }
            set 
            {
                _devAction = value;
            }
        }
		private DeviceEnumAction _devAction;


		/// <summary>
		///     Indicates the driver name associated with a simulated
		///     add or remove
		/// </summary>
        public string DriverName
        {
            get 
            {
                return _driverName;
            }
            set 
            {
                _driverName = value;
            }
        }
		private string _driverName;


		/// <summary>
		///     Indicates the friendly name associated with a simulated
		///     add or remove
		/// </summary>
        public string FriendlyName
        {
            get 
            {
                return _friendlyName;
            }
            set 
            {
                _friendlyName = value;
            }
        }
		private string _friendlyName;


		/// <summary>
		///     Indicates the address to associate with the device during an add or update operation
		/// </summary>
        public string Address
        {
            get 
            {
                return _address;
            }
            set 
            {
                _address = value;
            }
        }
		private string _address;


		/// <summary>
		///     Indicates the multicast address(es) to associate with the device during an add or update operation
		/// </summary>
        public string Addresses
        {
            get 
            {
                return _addresses;
            }
            set 
            {
                _addresses = value;
            }
        }
		private string _addresses;


		/// <summary>
		///     Indicates the IPv6 address(es) to associate with the device during an add or update operation
		/// </summary>
        public string[] IPv6Addresses
        {
            get 
            {
                return _ipv6Addresses;
            }
            set 
            {
                _ipv6Addresses = value;
            }
        }
		private string[] _ipv6Addresses;


		/// <summary>
		///     Indicates the mac address to associate with the device during an add or update operation
		/// </summary>
        public string MacAddress
        {
            get 
            {
                return _macAddress;
            }
            set 
            {
                _macAddress = value;
            }
        }
		private string _macAddress;
		
		
		/// <summary>
		///     Indicates the port name to associate with the device during an add or update operation
		/// </summary>
        public string PortName
        {
            get 
            {
                return _portName;
            }
            set 
            {
                _portName = value;
            }
        }
		private string _portName;


		/// <summary>
		///     Indicates the port number to associate with the device during an add or update operation
		/// </summary>
        public int PortNumber
        {
            get 
            {
                return _portNumber;
            }
            set 
            {
                _portNumber = value;
            }
        }
		private int _portNumber;

        
		/// <summary>
		///     Indicates the connection type to associate with the device during an add or update operation
		/// </summary>
        public string ConnectionType
        {
            get 
            {
                return _connectionType;
            }
            set 
            {
                _connectionType = value;
            }
        }
		private string _connectionType;

		/// <summary>
		///     Called to shut down any resources used by the register device
		///     utility.
		/// </summary>
        public void ShutDown()
        {
            if (_enumProcessor != null)
            {
                _enumProcessor.ShutDown();
            }
        }

	} // class DevEnumEventArgs

} // namespace
