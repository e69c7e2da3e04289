using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using NorreMex.App.ElteLin.HPDevice;
using NorreMex.App.ElteLin.AlsaRen;

using HPDebug = NorreMex.App.HPTools.HPDebug.DebugOutput;

namespace NorreMex.App.ElteLin
{
	/// <summary>
	/// Locates a network device again after its address changes, trying each candidate address in
	/// turn and accepting one only when the device answers and its hardware address matches.
	/// </summary>
	public class DiscoverDevice
	{

		private  ClientDevice			_theDevice;
		private string				_connectionType;



		private string				_macAddress;
		private string				_ipv4Address;

		private ArrayList				_addressList;
		private string[]				_ipv6Addresses;

		private string				_portName;

		private bool					_isDeviceDiscovered;
		private bool					_isDeviceIPv4;
		private bool					_isDeviceIPv6;

		[ DllImport("hpzjcd01.dll", EntryPoint="SDI_discoverMAC") ]
		protected static extern SDIERR SDI_discoverMAC( 
			 string addr, string modelFilter, 
			 IntPtr pDiscoveryCallback,
			 IntPtr pPrivateData );

		/*
		* Function:		SDI_getNumDiscoveredDevices
		* Description:	Gets the number of discovered devices.
		*/
		[ DllImport("hpzjcd01.dll", EntryPoint="SDI_getNumDiscoveredDevices") ]
		protected static extern SDIERR SDI_getNumDiscoveredDevices( out int numDevices );

		/*
		* Function:		SDI_getIPAddress
		* Description:	Returns the specified device index's IP address.
		*/
		[ DllImport("hpzjcd01.dll", EntryPoint="SDI_getIPAddress", CharSet=CharSet.Auto) ]
		protected static extern SDIERR SDI_getIPAddress( int iDeviceIndex, [MarshalAs(UnmanagedType.LPStr)] StringBuilder addr, uint bufSize, out uint sizeCopied	);

		/*
		* Function:		SDI_getIPv6Addresses
		* Description:	Returns the specified device index's IPv6 addresses.
		*/
		[ DllImport("hpzjcd01.dll", EntryPoint="SDI_getIPv6Addresses", CharSet=CharSet.Auto) ]
		protected static extern SDIERR SDI_getIPv6Addresses( int iDeviceIndex, [MarshalAs(UnmanagedType.LPStr)] StringBuilder addrList, uint bufSize, out uint numAddresses, out uint numCopied );
		/*
		 * Function:		GetWsdIpAddr
		 * Description:	Returns true if IP address found for WSD device
		 */
		[DllImport("NativeUtils")]
		public static extern bool GetWsdIpAddr(
			[MarshalAs(UnmanagedType.LPWStr)] string port,
			[MarshalAs(UnmanagedType.LPWStr)] ref string ipAddr
		);






		/// <summary>
		/// With this constructor the connection type is null, so Discover() would throw on its
		/// first check.
		/// </summary>
		public DiscoverDevice( ClientDevice device )
		{
			InitializeVars( device, null, null, null, null, null, null);
		}

		/// <summary>
		/// addressList must be non-null for NETWORK discovery on a non-WSD port, because Discover()
		/// enumerates it without a null check.
		/// </summary>
		public DiscoverDevice( ClientDevice device, string connectionType, string devAddress, ArrayList addressList, string[] ipv6Addresses, string macAddress, string portName )
		{
			InitializeVars( device, connectionType, devAddress, addressList, ipv6Addresses, macAddress, portName);
		}

		private void InitializeVars( ClientDevice device, string connectionType, string devAddress, ArrayList addressList, string[] ipv6Addresses, string macAddress, string portName )
		{
			_theDevice = device;
			_connectionType = connectionType;
			_macAddress = macAddress;
			_ipv6Addresses = ipv6Addresses;
			_addressList = addressList;
			_ipv4Address = devAddress;
			_portName = portName;

			_isDeviceIPv4 = false;
			_isDeviceIPv6 = false;
			_isDeviceDiscovered = false;
		}

		/// <summary>
		/// Returns true once an address is found and left set on the device. On failure the
		/// device's original address is put back. A FILE connection always returns false, and any
		/// other non-null type returns true without trying anything.
		/// </summary>
		public bool Discover()
		{
			if( _connectionType.Equals( "NETWORK" ) )
			{
				string oldHostname = _theDevice.Address;

				// if the port name contains "WSD" we should look for the IP address using the
				// WSD API
				if ((_portName != null) && _portName.StartsWith("WSD-")) {
					HPDebug.WriteLine("DiscoverDevice.Discover() WSD port using IP addr: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, oldHostname );
					string ipAddress = string.Empty;
					GetWsdIpAddr(_portName, ref ipAddress);
					if ((ipAddress != null) && (!ipAddress.Equals(string.Empty))) {
						_theDevice.SetAddress = ipAddress;
						HPDebug.WriteLine( "DiscoverDevice.Discover() WSD port using IP addr: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, ipAddress);
						return true;
					}
				} else {
					HPDebug.WriteLine("DiscoverDevice.Discover() trying IP addr: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, oldHostname );
					// The current address is tried first, so a device that has not moved needs no
					// further probing.
					if( !DidDeviceConnect() )
					{
						foreach( string address in _addressList )
						{
							if( !address.Equals( string.Empty ) )
							{
								HPDebug.WriteLine("DiscoverDevice.Discover() trying IP addr: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, address );
								_theDevice.SetAddress = address;
								if( DidDeviceConnect() )
								{
									HPDebug.WriteLine("DiscoverDevice.Discover() using IP addr: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, address );
									return true;
								}
							}
						}
						if( _ipv6Addresses != null )
						{
							foreach( string ipv6Address in _ipv6Addresses )
							{
								if( !ipv6Address.Equals( string.Empty ) )
								{
									_theDevice.SetAddress = ipv6Address;
									HPDebug.WriteLine("DiscoverDevice.Discover() trying IP addr: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, ipv6Address );
									if( DidDeviceConnect() )
									{
										HPDebug.WriteLine("DiscoverDevice.Discover() using IP addr: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, ipv6Address );
										// The working IPv6 set is stored on the model information,
										// so a later run can retry it as the persisted list.
										_theDevice.ModelInformation.IPv6Addresses = _ipv6Addresses;
										return true;
									}
								}
							}
						}
						// The persisted addresses are read from the device itself, so they can
						// differ from the list passed to the constructor.
						string[] persistedIPv6Addresses = _theDevice.ModelInformation.IPv6Addresses;
						if( persistedIPv6Addresses != null )
						{
							foreach( string ipv6Address in persistedIPv6Addresses )
							{
								if( !ipv6Address.Equals( string.Empty ) )
								{

									HPDebug.WriteLine("DiscoverDevice.Discover() trying persisted IP addr: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, ipv6Address );
									_theDevice.SetAddress = ipv6Address;
									if( DidDeviceConnect() )
									{
										HPDebug.WriteLine("DiscoverDevice.Discover() using persisted IP addr: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, ipv6Address );
										return true;
									}
								}
							}
						}
						// A native lookup by MAC address is the last resort, tried only after
						// every known address has failed.
						if( Discover(_macAddress) )
						{
							if( IsDeviceIPv4 )
							{
								_theDevice.SetAddress = IPv4Address;
								HPDebug.WriteLine( "DiscoverDevice.Discover() trying IPv4 addr discovered from MAC address: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, IPv4Address );
								if( DidDeviceConnect() )
								{
									HPDebug.WriteLine("DiscoverDevice.Discover() using IPv4 addr discovered from MAC address: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, IPv4Address );
									return true;
								}
							}
							else if( IsDeviceIPv6 )
							{
								foreach( string ipv6Address in IPv6Addresses )
								{
									if( !ipv6Address.Equals( string.Empty ) )
									{
										_theDevice.SetAddress = ipv6Address;
										HPDebug.WriteLine( "DiscoverDevice.Discover() trying IPv6 addr discovered from MAC address: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, ipv6Address );
										if( DidDeviceConnect() )
										{
											HPDebug.WriteLine("DiscoverDevice.Discover() using IPv6 addr discovered from MAC address: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, ipv6Address );
											_theDevice.ModelInformation.IPv6Addresses = IPv6Addresses;
											return true;
										}
									}
								}
							}
						}
						else
						{
							HPDebug.WriteLine("DiscoverDevice.Discover() Discover FAILED: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, _macAddress);
						}
					}
				}

				HPDebug.WriteLine("DiscoverDevice.Discover() using IP addr: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, oldHostname);
				// Every path that finds no device ends here, leaving the device on the address it
				// had before the call.
				_theDevice.SetAddress = oldHostname;
			}
			else if( _connectionType.Equals( "FILE" ) )
			{
				HPDebug.WriteLine( "DiscoverDevice.Discover() using FILE", HPDebug.DEBUG_LEVEL_ALWAYS );
				return false;
			}
			else
			{
				HPDebug.WriteLine( "DiscoverDevice.Discover() connection: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, _connectionType );
				return true;
			}
			return false;
		}

		
		/// <summary>
		/// Probes the device at its current address by fetching product information. It fails on
		/// error code 904, and it succeeds when no MAC address is known or the reported MAC matches
		/// _macAddress.
		/// </summary>
		protected bool DidDeviceConnect()
		{
			// The error starts as 904, so a missing ProductInformation path or a failed Update
			// counts the same as a connection failure.
			string err = "904";
			ConnectionStreams connectionStreams = (ConnectionStreams)_theDevice["HTTPStreams"];
			string productPath = (string)_theDevice[NorreMex.App.ElteLin.HPDevice.Device.ProductPath];
			string productXmlPath = (string)_theDevice["xmlURLPath"];
			productXmlPath = productPath + System.IO.Path.DirectorySeparatorChar + productXmlPath;

			ArrayList inheritanceList = _theDevice.InheritanceList;
			NorreMex.App.ElteLin.HPXML.DynamicXmlObject dynXmlObj = new NorreMex.App.ElteLin.HPXML.DynamicXmlObject(connectionStreams, productXmlPath, inheritanceList);
			string ProductInformationXml = (string)_theDevice["ProductInformation"];
			ProductInformation productInfo = null;
			if( ( ProductInformationXml != null ) && dynXmlObj.Update( ProductInformationXml, -1 ) )
			{
				productInfo = (ProductInformation)dynXmlObj.DynamicObj;
				err = dynXmlObj.LastError;
			}
			if( ( err != null ) && err.Equals( "904" ) )
			{
				HPDebug.WriteLine("DiscoverDevice.DidDeviceConnect() could not connect to device: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, _theDevice.Address);
				return false;
			}
			// An empty stored MAC cannot be compared, so any device that answers is accepted. A
			// null MAC still falls through and fails the match below.
			if (_macAddress != null && ((_macAddress.Equals("")) || (_macAddress.Equals(string.Empty)))) 
			{
				HPDebug.WriteLine("DiscoverDevice.DidDeviceConnect() MAC addresses match: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, _theDevice.Address);
				return true;
			}
			if ((productInfo != null) &&
				(_macAddress != null) &&
				(string.Compare(ConvertMacAddress(_macAddress), 
				ConvertMacAddress(productInfo.HardwareAddress), true) == 0))
			{
				HPDebug.WriteLine("DiscoverDevice.DidDeviceConnect() MAC addresses match: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, _theDevice.Address);
				return true;
			}
			else
			{
				HPDebug.WriteLine("DiscoverDevice.DidDeviceConnect() MAC addresses did NOT match: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, _theDevice.Address);
				return false;
			}
		}

		/// <summary>
		/// Removes colons from a MAC string, for example "00:1A:2B" becomes "001A2B". A null input,
		/// or a string without colons, is returned unchanged.
		/// </summary>
		protected string ConvertMacAddress(string macAddress)
		{
			StringBuilder convertedMac = new StringBuilder();
			if (macAddress != null && macAddress.Contains(":"))
			{
				string[] splitDevMac = macAddress.Split(':');
				foreach (string tempValue in splitDevMac)
				{
					convertedMac.Append(tempValue);
				}
			}
			else
			{
				return macAddress;
			}
			return convertedMac.ToString();
		}

		/// <summary>
		/// Runs native discovery for one MAC address and records either its IPv4 address or its
		/// IPv6 list. Succeeds only when exactly one device is found. All discovery flags are reset
		/// at the start, so a failed run leaves no stale result.
		/// </summary>
		public bool Discover( string macAddress )
		{
			bool retVal = false;
			_isDeviceIPv4 = false;
			_isDeviceIPv6 = false;
			_isDeviceDiscovered = false;
			try
			{
				int devCnt;
				uint numAddresses;
				uint sizeCopiedNeeded;
				SDIERR sdiErr = SDI_discoverMAC( macAddress, null, IntPtr.Zero, IntPtr.Zero );

				if( sdiErr == SDIERR.SDI_SUCCESS )
				{
					HPDebug.WriteLine( "DiscoverDevice.Discover(macAddress) discover succeeded: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, macAddress );
					SDI_getNumDiscoveredDevices( out devCnt );
					if ( devCnt == 1 )
					{
						HPDebug.WriteLine( "DiscoverDevice.Discover(macAddress) 1 device", HPDebug.DEBUG_LEVEL_ALWAYS );
						// The first call passes no buffer and only asks for the size needed. The
						// second call below fills a buffer of that size.
						sdiErr = SDI_getIPv6Addresses(0, null, (uint)0, out numAddresses, out sizeCopiedNeeded);
						// IPv4 is queried only when the device reports no IPv6 addresses, so a
						// device with both is always treated as IPv6.
						if( sdiErr == SDIERR.SDI_NO_V6_ADDRESSES )
						{
							sdiErr = SDI_getIPAddress(0, null, (uint)0, out sizeCopiedNeeded);
							if( sizeCopiedNeeded > 0 )
							{
								uint sz = sizeCopiedNeeded;
								StringBuilder sb = new StringBuilder( (int)sizeCopiedNeeded);

								sdiErr = SDI_getIPAddress(0, sb, sz, out sizeCopiedNeeded);
								
								if( sdiErr == SDIERR.SDI_SUCCESS )
								{
									_ipv4Address = sb.ToString();
									_isDeviceIPv4 = true;
									_isDeviceIPv6 = false;
									_isDeviceDiscovered = true;
									retVal = true;
								}

								HPDebug.WriteLine( "DiscoverDevice.Discover(macAddress) IPv4 address: {0} for MAC address {1}", HPDebug.DEBUG_LEVEL_ALWAYS, _ipv4Address, macAddress );
							}
							else
							{
								HPDebug.WriteLine( "DiscoverDevice.Discover(macAddress) no IPv4 or IPv6 addresses: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, macAddress );
							}
						}
						else
						{
							uint sz = sizeCopiedNeeded;
							StringBuilder ips = new StringBuilder( (int)sizeCopiedNeeded);
							sdiErr = SDI_getIPv6Addresses(0, ips, sz, out numAddresses, out sizeCopiedNeeded);
							if( sdiErr == SDIERR.SDI_SUCCESS )
							{
								if( sizeCopiedNeeded > 0 )
								{
									// The native call returns the addresses as a single
									// space-separated string. Consecutive spaces would produce
									// empty entries, which callers skip.
									_ipv6Addresses = ips.ToString().Split(' ');
									_isDeviceIPv4 = false;
									_isDeviceIPv6 = true;
									_isDeviceDiscovered = true;
									retVal = true;
								}
							}

							HPDebug.WriteLine( "DiscoverDevice.Discover(macAddress) IPv6 addresses: {0} for MAC address {1}", HPDebug.DEBUG_LEVEL_ALWAYS, ips.ToString(), macAddress );
						}
					}
					else
					{
						HPDebug.WriteLine( "DiscoverDevice.Discover(macAddress) num devices: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, devCnt.ToString() );
					}
				}
				else
				{
					HPDebug.WriteLine( "DiscoverDevice.Discover(macAddress) discover FAILED: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, macAddress );
				}
			}
			catch( System.Exception err )
			{
				HPDebug.WriteLine( "DiscoverDevice.Discover() exception: {0}", HPDebug.DEBUG_LEVEL_ALWAYS, err.Message );
			}
			return retVal;
		}






		/// <summary>
		/// Applies the result of the last Discover(macAddress) call. If that result does not
		/// connect, the previous address is restored.
		/// </summary>
		public bool Connect()
		{
			string oldHostname = _theDevice.Address;

			if( IsDeviceIPv4 )
			{
				_theDevice.SetAddress = IPv4Address;
				if( DidDeviceConnect() )
				{
					return true;
				}
			}
			else if( IsDeviceIPv6 )
			{
				// Unlike Discover(), this loop does not skip empty entries.
				foreach( string hostname in IPv6Addresses )
				{
					_theDevice.SetAddress = hostname;
					if( DidDeviceConnect() )
					{
						return true;
					}
				}
			}
			_theDevice.SetAddress = oldHostname;
			return false;
		}

		/*
		 * Function:		IPv6Addresses
		 * Description:	Returns the discovered device's IPv6 addresses.
		 */
		public string[] IPv6Addresses
		{
			get { return  _ipv6Addresses; }
		}

		/*
		 * Function:		IPv4Address
		 * Description:	Returns the discovered device's IP address.
		 */
		public string IPv4Address
		{
			get { return  _ipv4Address; }
		}

		/*
		 * Function:		IsDeviceDiscovered
		 * Description:	Returns true if device was discovered.
		 */
		public bool IsDeviceDiscovered
		{
			get { return  _isDeviceDiscovered; }
		}

		/*
		 * Function:		IsDeviceIPv4
		 * Description:	Device has an IPv4 address.
		 */
		public bool IsDeviceIPv4
		{
			get { return  _isDeviceIPv4; }
		}

		/*
		 * Function:		IsDeviceIPv6
		 * Description:	Device has an IPv6 address.
		 */
		public bool IsDeviceIPv6
		{
			get { return  _isDeviceIPv6; }
		}

		public string PortName
		{
			get { return _portName; }
		}

		/// <summary>
		/// Result codes returned by the native discovery library. The values must match the
		/// library's own numbering.
		/// </summary>
		protected enum SDIERR : int
		{
			SDI_SUCCESS						=			0,	//! operation successful */
			SDI_FALSE						 =			1,	//! boolean result returned */
			SDI_SYNTAX_ERROR				 =			2,	//! caller provided faulty input data */
			SDI_GENERAL_ERROR				 =			3,	//! arbitrary failure, rest of world to blame */
			SDI_NETWORK_ERROR				 =			4,	//! client/server comms failure */
			SDI_INVALID_INDEX				 =			5,	//! bad index value given */
			SDI_INVALID_FILE_PATH			 =			6,	//! bad file path passed in to the lib */
			SDI_INVALID_LANGUAGE			 =			7,	//! bad language value given */
			SDI_INVALID_FILTER				 =			8,	//! bad filter string was given */
			SDI_INVALID_PRINT_PATH			 =			9,	//! bad print path passed in to the lib */
			SDI_INVALID_JETDIRECT_COMMUNITY_NAME =		10,	//! jetdirect community (group) name is invalid */
			SDI_INVALID_JETDIRECT_PASSWORD =			11, //! jetdirect password is invalid */
			SDI_NOT_CONFIGURED_IP			 =			12,	//! printer is not configured for IP */
			SDI_NOT_CONFIGURED_IPX			 =			13,	//! printer is not configured for IPX */
			SDI_NOT_CONFIGURED_BINDERY		 =			14,	//! printer is not configured for BINDERY */
			SDI_NOT_CONFIGURED_NDS			 =			15,	//! printer is not configured for NDS */
			SDI_NOT_LOGGED_IN				 =			16,	//! not logged in to a server */
			SDI_NOT_ENOUGH_CHAR_SPACE		 =			17,	//! caller's return char buffer is too small */
			SDI_DISCOVERY_IN_PROGRESS		 =			18,	//! device is in the process of being discovered */
			SDI_NO_DISCOVERY_IN_PROGRESS	 =			19,	//! there is no device in discover mode */
			SDI_NO_PRINT_PATH_FOUND		     =			20,	//! no print path was found */
			SDI_BINDERY_NOT_SUPPORTED		 =			21,	//! Bindery discovery not supported on this version of Windows */
			SDI_NDS_NOT_SUPPORTED			 =			22,	//! NDS discovery not supported on this version of Windows */
			SDI_IPX_NOT_SUPPORTED			 =			23,	//! IPX discovery not supported by this build of SDI_lib */
			SDI_IP_NOT_SUPPORTED			 =			24,	//! IP discovery not supported by this build of SDI_lib */
			SDI_NDS_ILLEGAL_CONTEXT		     =			25,	//! NDS context string is malformed */
			SDI_NDS_DUPLICATE_OBJECT		 =			26,	//! NDS printer name is a duplicate in the current context */
			SDI_NDS_INSUFFICIENT_RIGHTS	     =			27,	//! the logged in user has insufficient rights to do the job */
			SDI_PORT_MONITOR_ERROR		     =			28,	//! IPP port monitor errors. Caller needs to call GetLastError to get the underlying error code */
			SDI_DUPLICATE_PORT_NAME		     =			29,	//! The  printer port name already exists */
			SDI_FUNCTION_NOT_SUPPORTED              =           30,             //!< function is not supported on this hardware */
			SDI_INVALID_IP				 =			31,	//! IP address is set to 127.0.0.1 */
			SDI_INVALID_TICKET			 =			32,	//! td file result in an invalid ticket */
			SDI_NO_V6_ADDRESSES			 =			33,	//! No V6 for this device. */
		}
	}
}
