using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using NorreMex.App.ElteLin.HPDevice;
using NorreMex.App.HPTools.HPDebug;
using NorreMex.App.ElteLin;
using NorreMex.App.ElteLin.IProdXRef;

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
	/// <summary> 
	/// An EnumerationException is thrown when the client class encounters an error.
	/// </summary>
	
	public class EnumerationException 
		: Exception
	{
		public EnumerationException(string msg) 
			: base(msg)
		{			
		} // EnumerationException	
	} // EnumerationException

	
	
	/// <summary> 
	/// A ClientEnumerator uses server enumeration info to construct the list of 
	/// ClientDevices for a given client. 
	/// </summary>
	/// 
	public class ClientEnumerator
	{
		/// <summary> 
		/// Constructor
		/// </summary>
		/// <param name="clientName"> Identification of the client (the client's IP address). </param>
		/// <param name="manifest"> The server Manifest. </param>
		///  <param name="docPath">The document path.</param>
		///  <param name="devContainer">The device container.</param>
		public ClientEnumerator(string clientName, Hashtable manifest, string docPath, Hashtable devContainer)
		{
			_clientName = clientName;
			_manifest = manifest;
			_docPath = docPath;
			_devContainer = devContainer;
			_modelFinder = new ModelFinder(docPath);			
		} // ClientEnumerator


		/// <summary> 
		/// Accessor for the list of client devices.
		/// </summary>
		public Hashtable ClientDeviceList
		{
			get
			{
				return _clientDevs;
			}
		} // ClientDeviceList

        
        // The client enumerator can be directed to filter devices by model.  The 
        // modelFilter, if not NULL, indicates the value to filter on
        public Hashtable Enumerate(string modelFilter)
        {
            _clientDevs = Hashtable.Synchronized(new Hashtable());
    
            string enumString = EnumerationData.GetEnumeration(_clientName);

            // Records are split at the marker text itself, so a '#' or any other character in a
            // field value stays in its record; without a marker the whole string stays one record,
            // which the loop below then skips.
            string[] records = (enumString ?? string.Empty).Split(new string[] { DelimitString }, StringSplitOptions.None);
            Hashtable devMap = new Hashtable();


            // Starts at 1 because record 0 is whatever came before the first marker, normally
            // empty.
            for (int recordNum = 1; recordNum < records.Length; recordNum++) 
            {
                // Line 0 of each record is the rest of the marker line, so attribute lines start
                // at index 1.
                string[] devInfo = records[recordNum].Split("\n".ToCharArray());

                try 
                {
                    for (int itemNum = 1; itemNum < devInfo.Length; itemNum++)
                    {
                        string line = devInfo[itemNum].Trim();
                        // Hashtable.Add throws on a repeated name within one record, which the
                        // catch below turns into an EnumerationException for the whole
                        // enumeration.
                        devMap.Add(NameOf(line), ValueOf(line));
                    }

                    // Maps, that's why we have to confirm the entry exists
                    if (devMap.ContainsKey("PrinterName"))
                    {
                        string printerName = (string)devMap["PrinterName"];
                        string driverName = (string)devMap["DriverName"];
                        string portName = (string)devMap["PortName"];
                        string address = (string)devMap["PrinterAddress"];
                        string addresses = (string)devMap["PrinterAddresses"];
                        string ipv6Addresses = (string)devMap["IPv6Addresses"];
                        // ipv6Addresses is not checked for null, so a record without an
                        // IPv6Addresses line throws here and fails the whole enumeration.
                        string[] deviceIPv6Addresses = ipv6Addresses.Split(' ');
                        string macAddress = (string)devMap["MacAddress"];
                        string port = (string)devMap["PortNumber"];
                        string connectionType = (string)devMap["PortType"];
                        string isDefault = (string)devMap["isDefault"];
                        string isShared = (string)devMap["isShared"];
                        bool endExists = devMap.ContainsKey("end");
                        bool finishedExists = devMap.ContainsKey("finished");

                        // Convert the port name into a valid client version; for network
                        // printers, we have to make sure the right 'http' type is present.
                        if (portName.EndsWith(":"))
                        {
                            portName = portName.Substring(0, portName.Length - 1);
                        }

                        // Now that we have all the info, check the database for a list of
                        // supported models.  If we find a match, then we can create a 
                        // ClientDevice.
                        DriverListModel model = _modelFinder[driverName];
                        if (model != null)
                        {
                            // If the modelFilter has been set and is not NULL, uses the
                            // filter to determine whether this device should be added to
                            // the client device list.  The test is case insensitive.
                            if ((modelFilter != null) && 
                                (0 != string.Compare(model.name, modelFilter, true)))
                            {
                                // devMap is reused across records, so it must be cleared before
                                // every continue or the next record's Add calls would collide.
                                devMap.Clear(); 
                                continue;
                            }

                            // We don't want to add any client direct printers when it's
                            // actually the enumerator that's running so will ignore those
                            // n this machine, no exceptions
                            string loopback = IPAddress.Loopback.ToString();
                            if (!loopback.Equals(_clientName) && !_clientName.Equals("127.0.0.1"))
                            {
                                if (connectionType.ToUpper().Equals("directdot4".ToUpper()) ||
                                    connectionType.ToUpper().Equals("directcomposite".ToUpper()))
                                {
                                    devMap.Clear(); 
                                    continue;
                                }
                            }

							
							// Duplicates are found by port name in _devContainer, which after the
							// first run is the previous result, so queues on an already known port
							// merge into the existing device.
							if (IsDuplicateEntry(_devContainer, portName))
                            {
                                ClientDevice client = (ClientDevice)_devContainer[portName];

                                // For duplicates, we want to check IP addresses
                                // as part of determining equality since it's possible
                                // to have locally attached up there
                                if (ShouldReplace(client, model.name, isDefault))
                                {
                                    // MakeClientDevice finds the same device by port and adds
                                    // this queue to it.
                                    client = MakeClientDevice(model, portName, address,
                                        addresses, port, printerName, deviceIPv6Addresses, macAddress, connectionType);

                                    // A client device could not be created.  This is
                                    // most likely due to the fact that the other friendly
                                    // name for that device has already been removed.
                                    if (client == null)
                                    {
                                        DebugOutput.WriteLine(GetType().Name + ": MakeClientDevice returned null for: {0}", DebugOutput.DEBUG_LEVEL_ALWAYS, portName);
                                    }
                                } 
                                else if (ShouldSupplement(client, model.name, printerName))
                                {
                                    client.AddFriendlyName(printerName);
                                }

                                // Fix for when you  duplicated printers on the client and
                                // the server is running prior to the client is discovered
                                if (client != null)
                                {
                                    // Stored under the device's own port name.
                                    _clientDevs[client.PortName] = client;
                                }
                            } 
                            else 
                            {
                                ClientDevice client = MakeClientDevice(model, portName, address, 
                                    addresses, port, printerName, deviceIPv6Addresses, macAddress, connectionType);
                                if (client != null)
                                {
                                    _clientDevs[portName] = client;
								} 
                                else
                                {
                                    DebugOutput.WriteLine(GetType().Name + ": MakeClientDevice returned null for: {0}", DebugOutput.DEBUG_LEVEL_ALWAYS, portName);
                                }
                            }
                        }

                        // "finished" is only written after the last "end", so this stops after the
                        // final record even if more text follows.
                        if (finishedExists)
                        {
                            break;
                        }
                    }
                    else 
                    {
                        break;
                    }
                } 
                catch (Exception e)
                {
                    DebugOutput.WriteLine("--> ClientEnumerator.Enumerate, " +       
                        "error occurred: " + e.Message, DebugOutput.DEBUG_LEVEL_MINIMAL);
                    // Any parse error aborts the whole call with a generic message; _clientDevs
                    // keeps the devices added so far.
                    throw new EnumerationException("ClientEnumerator Error");
                } // catch (Exception .. )
                
                devInfo = null; 
                devMap.Clear();
            } // for ( recordNum  =  1 ; recordNum < len .. )	

            records  = null;
            // Devices that this enumeration no longer holds are cleaned up, so they stop polling.
            foreach (ClientDevice dev in _devContainer.Values)
            {
                if (!_clientDevs.ContainsValue(dev))
                {
                    dev.CleanUp();
                }
            }
            // From here on, add, remove and update work on this new table, and the next Enumerate
            // compares duplicates against it.
            _devContainer = _clientDevs;
            return _clientDevs; 
        } // Enumerate( .. )


        /// <summary> 
        /// Returns the name part of a name=value line
        /// </summary>
        /// <param name="valueLine">line to parse</param>
        /// <returns>name part of the line</returns>
        protected   string NameOf(string  valueLine) 
        {
            int loc = valueLine.IndexOf('=');
            if (-1 != loc)  
                return valueLine.Substring(0, loc);
            
            // A line without '=' is used whole as both name and value.
            return valueLine;
        } // NameOf()


        //
        // Remove whitespace(s) from the valueLine.  String parsing method
        //
        /// <summary> 
        /// Returns the value part of a name=value line
        /// </summary>
        /// <param name="valueLine">line to parse</param>
        /// <returns>valueLine adjusted</returns>
        protected string ValueOf(string valueLine) {

          int loc = valueLine.IndexOf('=');
          if (-1 != loc) {
            // Only the first '=' splits, so "A=b=c" yields name "A" and value "b=c".
            return valueLine.Substring(loc+1).Trim();
          } // if

          return valueLine;
        } // ValueOf()


        // 
        // Checks entry in map for equality ( queueName in this case )
        // 
        /// <summary> 
        /// Determines whether there are duplicate entries in the HashTable
        /// </summary>
        /// <param name="theMap">HashTable containing friendly names</param>
        /// <param name="theKey">name of current friendly name</param>
        /// <returns>Indication of duplicate friendly names</returns>
        protected bool IsDuplicateEntry( Hashtable theMap,  string theKey) {
          return theMap.ContainsKey( theKey );
        } // IsDuplicateEntry( .. )


        // 
        // Will determine whether to replace the client with the current one
        // Current rule is if it's a new model, then replace it.  Otherwise
        // we actually want to supplement it
        //
        /// <summary> 
        /// Determines whether the existing client device should be replaced.
        /// </summary>
        /// <param name="theDev">ClientDevice containing friendly name</param>
        /// <param name="model">device model</param>
        /// <param name="isDefault"></param>
        /// <returns>true if the device should be replaced</returns>
        //
        protected  bool ShouldReplace(ClientDevice theDev, string model, string isDefault)
        {
            return !model.Equals(UnknownModel) && isDefault.ToUpper().Equals("TRUE");
        }  // ShouldReplace()


        //
        // Will determine whether to replace the client with the current one
        // Current rule is if it's a new model, then replace it.  Otherwise
        // we actually want to supplement it
        //
        /// <summary> 
        /// Determines whether a friendly name should be added to those HashTables with the same device model.
        /// </summary>
        /// <param name="theDev">ClientDevice containing friendly name</param>
        /// <param name="model">device model</param>
        /// <param name="printerName">friendly name</param>
        /// <returns></returns>
        protected  bool ShouldSupplement(ClientDevice theDev, string model, string printerName) 
        {
            if (!model.Equals(theDev[ "$$ModelName$$" ])) return false;

            if (theDev.FriendlyNames.Contains( printerName )) return false;

            return true;

        } // ShouldSupplement(...)



        /// <summary> 
        /// Saves the ClientDevice and its friendly name to the HashTable
        /// </summary>
        /// <param name="model"></param>
        /// <param name="portName"></param>
        /// <param name="address"></param>
        /// <param name="addresses"></param>
        /// <param name="port"></param>
        /// <param name="name"></param>
        /// <param name="ipv6Addresses"></param>
        /// <param name="macAddress"></param>
        /// <param name="connectionType"></param>
        /// <returns>ClientDevice containing the specified friendly name</returns>
        protected  ClientDevice MakeClientDevice(DriverListModel model, string portName,
            string address, string addresses, string port, string name, string[] ipv6Addresses, string macAddress, string connectionType) 
        {  
            // If we are just supplementing a device, make sure that we pass in the current address
            // for that device in the client device...or all the others in the list might get the 
            // wrong address
            
            try
            {
                // Devices are stored under port names, so a device already on this port is reused.
                ClientDevice client = (ClientDevice)_devContainer[portName];

                // Build default info for this device
                Hashtable defaultDevInfoMap = new Hashtable();

                // Spaces become underscores, e.g. "Office Printer 1" gives "Office_Printer_1".
                string devName = name.Replace(' ','_');// Need to replace whitespace with underscore
                defaultDevInfoMap["DeviceName"] = devName;
                defaultDevInfoMap["ModelName"] = model.name;
                NameValueCollection inheritsInfo = null;
                if (model.inherits != null)
                {
                    inheritsInfo = _modelFinder.Parents;
                }
                // First time for this device, need to create it using the printer data
                if (client == null)
                {
                    // Int32.Parse throws on a null or non-numeric port; the catch below then
                    // returns null and nothing is stored.
                    client = new ClientDevice(model, portName, address, addresses,
                        Int32.Parse(port), ipv6Addresses, macAddress, _docPath, connectionType,
                        inheritsInfo, defaultDevInfoMap);
                    // The new device is stored under the port name, so later duplicate checks by
                    // port find it.
                    _devContainer[portName] = client;
                }
                // Increment the client's reference count (so later on we can figure out
                // when to close down the client)
                client.IncClientRef();

                // Add the friendly names that don't require a unique ClientDevice object
                client.AddFriendlyName(name);

                return client;
            }
            catch (Exception e)
            {
                DebugOutput.WriteLine("---> ClientEnumerator.MakeClientDevice() error: " +
                    e.Message, DebugOutput.DEBUG_LEVEL_ALWAYS);
            }

            return null;
        } // MakeClientDevice( .. )

        static protected readonly  string DelimitString = "Response:Enumerate";
        static protected readonly  string UnknownModel = "ignore";
        protected string _clientName;
        protected Hashtable _manifest;
        protected Hashtable _devContainer;
        protected Hashtable _clientDevs;
        protected string _docPath;
        protected ModelFinder _modelFinder;

        #region HPTools

        /// <summary>
        /// Adds a device to the list of client devices based on enumeration data from the server
        /// </summary>
        /// <param name="driverName">Name of the driver that services the device</param>
        /// <param name="friendlyName">Friendly name to be associated with the device</param>
        /// <param name="portName">Name of the port associated with the device</param>
        /// <param name="address">IP address of the device</param>
        /// <param name="addresses">All multicast IP addresses associated with the device</param>
        /// <param name="ipv6Addresses">All IPv6 addresses associated with the device</param>
        /// <param name="macAddress">Mac address of the device</param>
        /// <param name="portNum">HP device port number</param>
        /// <param name="connectionType">Type of connection used to access the device (e.g. DIRECTCOMPOSITE)</param>
        /// <returns>Updated device enumeration</returns>
        public Hashtable AddDevice(string driverName, string friendlyName, string portName,
            string address, string addresses, string[] ipv6Addresses, string macAddress, int portNum, string connectionType)
        {
            DriverListModel model = _modelFinder[driverName];
            if (model != null)
            {
                // Returns the whole container rather than the device; an unsupported driver leaves
                // the container unchanged.
                MakeClientDevice(model, portName, address, addresses, portNum.ToString(),
                    friendlyName, ipv6Addresses, macAddress, connectionType);
            }

            return _devContainer;
        }

        /// <summary>
        /// Updates a client device
        /// </summary>
        /// <param name="portName">Port to identify the device to update</param>
        /// <param name="address">New IP address for the device</param>
        /// <returns>Updated device enumeration</returns>
        public Hashtable UpdateDevice(string portName, string address)
        {
            if (_devContainer.ContainsKey(portName))
            {
                ClientDevice dev = (ClientDevice)_devContainer[portName];
                dev.SetAddress = address;
            }

            return _devContainer;
        }

        /// <summary>
        /// Removes the device from the list of clients
        /// </summary>
        /// <param name="friendlyName">friendlyName of client to be removed</param>
        /// <param name="portName">portName of client to be removed</param>
        /// <returns>Updated device list</returns>
        public Hashtable RemoveDevice(string friendlyName, string portName)
        {
            if (_devContainer.ContainsKey(portName))
            {
                ClientDevice dev = (ClientDevice)_devContainer[portName];
                if (dev.FriendlyNames.Contains(friendlyName))
                {
                    // The device is cleaned up and removed only when its last friendly name goes;
                    // otherwise only that name is dropped.
                    if (dev.FriendlyNames.Count == 1)
                    {
                        dev.CleanUp();  
                        _devContainer.Remove(portName);
                        dev = null;
                    } else 
                    {
                        dev.RemoveFriendlyName(friendlyName);
                    }
                } 
            } // If map containts port name .. 
            return _devContainer;
        } // RemoveDevice()

        #endregion

		/// <summary> 
		/// Called to shut down the enumerator.
		/// </summary>
		//
		public void ShutDown() 
		{
           _clientName = null;

           _manifest = null;

           if (_devContainer != null)
           {
               // Make sure all devices are properly cleaned up
               foreach (ClientDevice dev in _devContainer.Values)
               {
                   dev.CleanUp();
               }
               _devContainer.Clear();
               _devContainer = null;
           }

           if (_clientDevs != null)
           {
               _clientDevs.Clear();
               _clientDevs = null;
           }

           _docPath = null;
           if (_modelFinder != null)
           {
               _modelFinder.ShutDown();
           }
		} // shutDown()


    }// class ClientEnumerator
} // namespace
