using System;
using System.Collections;
using System.Text;
using System.Net;
using System.IO;
using Microsoft.Win32;

using NorreMex.App.HPTools;
using HPDebug = NorreMex.App.HPTools.HPDebug;

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
	/// <summary>
	/// Summary description for DeviceEnumerator.
	/// </summary>
	public class DeviceEnumerator
	{
		protected static readonly uint HardwareAddress				=  0x00000001;
		protected static readonly uint TCPIPAddress					=  0x00000002;
		protected static readonly uint HostName						=  0x00000004;
		protected static readonly uint IPXSPXAddress				=  0x00000008;
		protected static readonly uint DirectConnectPort			=  0x00000010;
		protected static readonly uint WindowsServerPort			=  0x01000000;

		protected StringBuilder m_printerPackets;

		/// <summary>
		/// Summary description for CRLF.
		/// </summary>
		protected readonly string CRLF = "\r\n";

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DeviceEnumerator()
		{
			m_printerPackets	= new StringBuilder();
		}

		/// <summary>
		/// Property used to get the enumerated printers.
		/// </summary>
		/// <param name="refresh">
		/// Whether to refresh the printer data.
		/// </param>
		/// <returns>
		/// A list of all of the printers.
		/// </returns>
		public string this[bool refresh]
		{
			get
			{
				if (refresh)
					return ReEnumerate();
				else
					return Enumerate();
			}
		}

		/// <summary>
		/// The address that the client is using.
		/// </summary>
		public string ClientAddress { get { return IPAddress.Loopback.ToString(); } }

		/// <summary>
		/// Method used for re-enumerating the printer list.
		/// </summary>
		/// <returns></returns>
		public string ReEnumerate()
		{
			// A fresh empty buffer makes the Length check in Enumerate fail through to a new
			// enumeration.
			m_printerPackets = new StringBuilder();
			return Enumerate();
		}


		/// <summary>
		/// Method used for enumerating the list of printers.
		/// </summary>
		/// <returns></returns>
		protected string Enumerate()
		{
			// Packets are built only once per buffer; later calls return the cached text until
			// ReEnumerate replaces the buffer. After ShutDown the buffer is null and this line
			// throws.
			if (m_printerPackets.Length == 0)
			{
				//if the dynamic list is not loaded (from a previous enumeration)
				bool enumerateFromFile=(bool)Preferences.GetValue("EnumerateFromFile");
				if(enumerateFromFile)
				{
					string docPath = (string)Preferences.GetValue("DefaultsDirectory");
					// A missing or unreadable file gives a null reader, which ProcessFileEnumData
					// treats as no data, so the result is empty.
					StreamReader reader = EnumerationData.GetEnumStreamFromFile(docPath + "\\statusclient.txt");

					try
					{
						ProcessFileEnumData(reader);
					}
					finally
					{
						if(reader != null)
							reader.Close();
					}
				}
				else
				{
					// go get the enumerated list.
					HPDebug.DebugOutput.WriteLine("DeviceEnumerator.Enumerate(): Getting device list from PrinterEnumeration", HPDebug.DebugOutput.DEBUG_LEVEL_VERBOSE);
					PRINTER_INFO[] printers = PrinterEnumeration.PrinterList;

					if (printers != null)
					{
						foreach (PRINTER_INFO printer in printers)
						{
							GenerateDynamicPacket(printer);
						}
					}
				}
			}
			return m_printerPackets.ToString();
		}

		/// <summary>
		/// Used for reading from a file that was previously written to.
		/// Useful for testing enumeration clients.
		/// </summary>
		/// <param name="reader"></param>
		protected void ProcessFileEnumData(StreamReader reader)
		{
			if(reader!=null)
			{
				string line		= reader.ReadLine();

				// Reading stops at end of file or at a line reading "finished". Lines other than
				// the header "Response:Enumerate" are skipped one by one.
				while(line != null && !line.Equals("finished"))
				{
					if(line.Equals("Response:Enumerate"))
					{
						string nameLine			= reader.ReadLine();
						string driverLine		= reader.ReadLine();
						string printerAddress	= reader.ReadLine();
						string portNumLine		= reader.ReadLine();
						string connTypeLine		= reader.ReadLine();
						string macAddrLine		= reader.ReadLine();
						string ipv6AddrLine		= reader.ReadLine();
						// Each field line is "Key=value"; everything up to and including the first
						// '=' is cut off. A line with no '=' stays whole, because IndexOf gives -1
						// and Remove(0, 0) removes nothing.
						ipv6AddrLine			= ipv6AddrLine.Remove(0, ipv6AddrLine.IndexOf('=') + 1);
						string[] ipv6Addresses	= ipv6AddrLine.Split(new char[] {' '});
						string addressesLine		= reader.ReadLine();
						System.Collections.ArrayList addrs	= GetAllAddrs(addressesLine);
						string isDefaultLine	= reader.ReadLine();
						string isSharedLine		= reader.ReadLine();
						// A record is exactly eleven lines after the header, and this read skips
						// the separator after them. If the file ends early, ReadLine returns null
						// and the Remove calls throw.
						reader.ReadLine(); // Consume last null char
						// The address line is passed both as the printer address and as the port
						// name, since the file holds no separate port name.
						GeneratePrinterPacket(nameLine.Remove(0, nameLine.IndexOf('=') + 1),
											  driverLine.Remove(0, driverLine.IndexOf('=') + 1),
											  printerAddress.Remove(0, printerAddress.IndexOf('=') + 1),
											  addrs,
											  printerAddress.Remove(0, printerAddress.IndexOf('=') + 1),
											  portNumLine.Remove(0, portNumLine.IndexOf('=') + 1),
											  connTypeLine.Remove(0, connTypeLine.IndexOf('=') + 1),
											  ipv6Addresses,
											  macAddrLine.Remove(0, macAddrLine.IndexOf('=') + 1),
											  isDefaultLine.Remove(0, isDefaultLine.IndexOf('=') + 1),
											  isSharedLine.Remove(0, isSharedLine.IndexOf('=') + 1));
					}
					line = reader.ReadLine();
				}
			}
		}


		/// <summary>
		/// gets a list of strings from a string of strings seperated by spaces
		/// </summary>
		private ArrayList GetAllAddrs(string addrs)
		{
			addrs = addrs.Remove(0, addrs.IndexOf('=') + 1);
			string[] sAddrs		= addrs.Split(new char[] {' '});
			ArrayList returnVal	= new ArrayList(sAddrs.Length);

			foreach(string address in sAddrs)
				returnVal.Add(address);

			return returnVal;
		}


		/// <summary>
		/// Method used for generating packets that getter-like methods of
		/// the EnumPacket class need as their way of queueing requests
		/// from clients and responding to requests.
		/// </summary>
		/// <param name="printer">
		/// A printer record (PRINTER_INFO struct).
		/// </param>
		protected void GenerateDynamicPacket(PRINTER_INFO printer)
		{
			
			string connectionType	= null;
			string printerName		= printer.szPrinterName;
			string driverName		= printer.szDriverName;
			string portName			= printer.szPortName;
			string portNumber		= printer.dwPortNum.ToString();
			string printerAddress	= null;
			ArrayList printerAddresses = new System.Collections.ArrayList();
			string macAddress		= printer.MacAddress;
			string[] ipv6Addresses	= printer.IPv6Addresses;

			// Address precedence is host name, then IPv4, then the first non-empty IPv6 address. A
			// later source overwrites printerAddress, while every address found is still collected
			// in printerAddresses.
			if (printer.szHostName != null)
			{
				printerAddress	= printer.szHostName;
				connectionType	= "NETWORK";
				printerAddresses.Add(printerAddress);
			}
			if (printer.szIPAddress != null)
			{
				printerAddress	= printer.szIPAddress;
				connectionType	= "NETWORK";
				printerAddresses.Add(printerAddress);
			}

			// Null and empty IPv6 entries are skipped for both the chosen address and the list.
			// The raw array, with its empty entries, is still written to the IPv6Addresses field.
			if(ipv6Addresses != null && ipv6Addresses.Length > 0)
			{
				bool pickOne = false;
				foreach(string ipv6Addr in ipv6Addresses)
				{
					if(ipv6Addr != null && !ipv6Addr.Equals(string.Empty))
					{
						if(!pickOne)
						{
							printerAddress	= ipv6Addr;
							connectionType	= "NETWORK";
							pickOne = true;
						
						}
						printerAddresses.Add(ipv6Addr);
					}

				}
			}

			// Without any address, WSD ports are still network printers but keep a null address.
			// All other ports use the port name as the address.
			if(connectionType == null)
			{
				if(portName != null && portName.StartsWith("WSD-"))
				{
					connectionType = "NETWORK";
				}
				else
				{
					printerAddress	= printer.szPortName;
					connectionType	= "DIRECTCOMPOSITE";
				}
			}
				
			// Live enumeration never reports default or shared status; only file replay carries
			// real values for these.
			string isDefault		= "false";
			string isShared			= "false";

			GeneratePrinterPacket(printerName,
								  driverName,
								  printerAddress,
								  printerAddresses,
								  portName,
								  portNumber,
								  connectionType,
								  ipv6Addresses,
								  macAddress,
								  isDefault,
								  isShared);
		}

		/// <summary>
		/// Method used for generating packets that getter-like methods of
		/// the EnumPacket class need as their way of queueing requests
		/// from clients and responding to requests.
		/// </summary>
		/// <param name="printerName">
		/// The name of the printer.
		/// </param>
		/// <param name="driverName">
		/// The driver of the printer.
		/// </param>
		/// <param name="printerAddress">
		/// The hostname or IP address of the printer.
		/// </param>
		/// <param name="printerAddresses">
		/// All known addresses of the printer.
		/// </param>
		/// <param name="portName">
		/// The port to which the printer driver is attached.
		/// </param>
		/// <param name="portNumber">
		/// The port number of the printer driver.
		/// </param>
		/// <param name="portType">
		/// The port type of the printer driver.
		/// </param>
		/// <param name="ipv6Addresses">
		/// The IPV6 addresses of the printer.
		/// </param>
		/// <param name="macAddress">
		/// The mac address of the printer.
		/// </param>
		/// <param name="isDefault">
		/// Whether the printer is the default printer.
		/// </param>
		/// <param name="isShared">
		/// Whether the printer is a shared printer.
		/// </param>
		protected void GeneratePrinterPacket(
						string printerName, string driverName,
						string printerAddress, System.Collections.ArrayList printerAddresses, string portName,
						string portNumber, string portType, string[] ipv6Addresses, string macAddress,
						string isDefault, string isShared)
		{
			string printerPacketHeader	= "ENUM DEVICE";

			// Each record starts with "ENUM DEVICE", followed by one "Key=value" line per field
			// ending in CRLF. ProcessFileEnumData reads its own file format, which differs from
			// this one.
			m_printerPackets
				.Append(printerPacketHeader).Append(CRLF)
				.Append("PrinterName").Append("=").Append(printerName).Append(CRLF)
				.Append("DriverName").Append("=").Append(driverName).Append(CRLF)
				.Append("PrinterAddress").Append("=").Append(printerAddress).Append(CRLF)
				.Append("PrinterAddresses").Append("=").Append(GetAllAddressesAsString(printerAddresses)).Append(CRLF)
				.Append("PortName").Append("=").Append(portName).Append(CRLF)
				.Append("PortNumber").Append("=").Append(portNumber).Append(CRLF)
				.Append("PortType").Append("=").Append(portType).Append(CRLF)
				.Append("IPv6Addresses").Append("=").Append(ConvertIPv6AddressesToString(ipv6Addresses)).Append(CRLF)
				.Append("MacAddress").Append("=").Append(macAddress).Append(CRLF)
				.Append("isDefault").Append("=").Append(isDefault).Append(CRLF)
				.Append("isShared").Append("=").Append(isShared).Append(CRLF);
		}


		/// <summary>
		/// Sticks all addresses together with a space between each address
		/// </summary>
		/// <param name="addrs"></param>
		/// <returns></returns>
		private string GetAllAddressesAsString(System.Collections.ArrayList addrs)
		{
			int i			= 0;
			StringBuilder returnVal = new StringBuilder();

			if(addrs != null)
			{
				// A separator goes after every item except the last, for example ["a","b","c"]
				// gives "a b c". A null entry appends nothing but keeps its separator.
				foreach(string address in addrs)
				{
					i++;
					returnVal.Append(address);
					if(i < addrs.Count)
						returnVal.Append(' ');
					
				}
			}
			
			
			return returnVal.ToString();
		}

		/// <summary>
		/// concatenates a bunch of ipv6 addresses together to one string
		/// </summary>
		/// <param name="addrs">
		/// a array of ipv6 addresses
		/// </param>
		/// <returns>
		/// the concatenated string
		/// </returns>
		private string ConvertIPv6AddressesToString(string[] addrs)
		{
			int i			= 0;
			StringBuilder returnVal = new StringBuilder();

			if(addrs != null)
			{
				foreach(string address in addrs)
				{
					i++;
					returnVal.Append(address);
					if(i < addrs.Length)
						returnVal.Append(' ');
					
				}
			}
			
			
			return returnVal.ToString();
		}

		/// <summary>
		/// Method used for resolving the port number of a printer that is shared
		/// over a network.
		/// </summary>
		/// <param name="printerName">
		/// The name of the printer.
		/// </param>
		/// <param name="portName">
		/// The port name of the printer.
		/// </param>
		/// <param name="addresses">
		/// The IP addresses or hostnames of the port device.
		/// </param>
		/// <param name="resolvedPortType">
		/// The type of port (TCP/IP LPR, Raw 9100, etc)
		/// </param>
		/// <param name="resolvedPortNumber">
		/// The number of the port.
		/// </param>
		/// <returns>
		/// Resolved port number.
		/// </returns>
		public static string ResolvePortName(string printerName, string portName,
											 System.Collections.ArrayList addresses,
											 out string resolvedPortType, out int resolvedPortNumber)
		{
			string resolvedPortValue;
			System.Collections.ArrayList resolvedAddresses;

			// The addresses found are added to the caller's list, when one is given.
			GetDynamicPortValues(printerName, portName, out resolvedPortType,
				out resolvedPortValue, out resolvedAddresses, out resolvedPortNumber);
			if (addresses != null)
				addresses.AddRange(resolvedAddresses);

			return resolvedPortValue;
		}
		public static string ResolvePortName(string printerName, string portName, System.Collections.ArrayList addresses)
		{
			string resolvedPortType;
			string resolvedPortValue;
			int resolvedPortNumber;
			System.Collections.ArrayList resolvedAddresses;
			GetDynamicPortValues(printerName, portName, out resolvedPortType,
				out resolvedPortValue, out resolvedAddresses, out resolvedPortNumber);
			if (addresses != null)
				addresses.AddRange(resolvedAddresses);

			return resolvedPortValue;

		}


		/// <summary>
		/// Method used for resolving the port value of a dynamically created port.
		/// </summary>
		/// <param name="printerName"></param>
		/// <param name="portName"></param>
		/// <param name="resolvedPortType"></param>
		/// <param name="resolvedPortName"></param>
		/// <param name="addresses"></param>
		/// <param name="resolvedPortNum"></param>
		protected static void GetDynamicPortValues(string printerName, string portName,
												   out string resolvedPortType, out string resolvedPortName,
													out System.Collections.ArrayList addresses, out int resolvedPortNum)
		{
			resolvedPortType	= string.Empty;
			resolvedPortName	= portName;
			addresses			= new System.Collections.ArrayList();
			resolvedPortNum		= 0;

			// No point in looking for registry port keys
			// if the port is a USB or Dot4 port.
			if (portName.StartsWith("USB")
				|| portName.StartsWith("DOT4"))
			{
				resolvedPortType = "DIRECTCOMPOSITE";
				return;
			}

			if(portName.StartsWith("WSD-"))
			{
				resolvedPortType = "NETWORK";
				return;
			}

			// first, try the upgraded port monitor - if port number is not 0
			//  this port monitor has overridden the HP port registry
			RegistryKey regKey = 
				Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Control\\Print\\Monitors\\HP Standard TCP/IP Port\\Ports\\" + portName);

			if(regKey == null)
			{
				HPDebug.DebugOutput.WriteLine("DeviceEnumerator, GetDynamicPortValues(): " +
					"Could not open HKLM\\System\\CurrentControlSet\\Control\\Print\\Monitors\\HP Standard TCP/IP Port\\Ports\\{0}",
					HPDebug.DebugOutput.DEBUG_LEVEL_GREATEST, portName);
				
				regKey = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Control\\Print\\Monitors\\Standard TCP/IP Port\\Ports\\" + portName);
	
				if(regKey == null)
				{
					HPDebug.DebugOutput.WriteLine("DeviceEnumerator, GetDynamicPortValues(): " +
						"Could not open HKLM\\System\\CurrentControlSet\\Control\\Print\\Monitors\\Standard TCP/IP Port\\Ports\\{0}",
						HPDebug.DebugOutput.DEBUG_LEVEL_GREATEST, portName);
				}
			}

			if(regKey != null)
			{
				string registryValue = (string)regKey.GetValue("HostName");
				// When both values exist, the IP address is read second and wins as the resolved
				// name. Both are added to the address list.
				if(registryValue != null && !registryValue.Equals(string.Empty))
				{
					HPDebug.DebugOutput.WriteLine("DeviceEnumerator, GetDynamicPortValues(): HostName = {0}",
						HPDebug.DebugOutput.DEBUG_LEVEL_GREATEST, registryValue);
					resolvedPortName = registryValue;
					addresses.Add(registryValue);
				}

				registryValue = (string)regKey.GetValue("IPAddress");
				if(registryValue != null && !registryValue.Equals(string.Empty))
				{
					HPDebug.DebugOutput.WriteLine("DeviceEnumerator, GetDynamicPortValues(): IPAddress = {0}",
						HPDebug.DebugOutput.DEBUG_LEVEL_GREATEST, registryValue);
					resolvedPortName = registryValue;
					addresses.Add(registryValue);
				}

				// The unboxing cast requires PortNumber to exist as a DWORD. A missing value gives
				// null, and the cast throws, leaving the key open.
				resolvedPortNum = (int)regKey.GetValue("PortNumber");
				HPDebug.DebugOutput.WriteLine("DeviceEnumerator, GetDynamicPortValues(): PortNumber = {0}",
					HPDebug.DebugOutput.DEBUG_LEVEL_GREATEST, resolvedPortNum);
				resolvedPortType = "NETWORK";

				regKey.Close();
			}
		}

		/// <summary>
		/// Method used for stopping the enumeration parts of enumeration.
		/// </summary>
		public void ShutDown()
		{
			// After this the enumerator cannot be used again; Enumerate would dereference the null
			// buffer.
			if(m_printerPackets != null)
			{
				m_printerPackets = null;
			}
		}
	}
}
