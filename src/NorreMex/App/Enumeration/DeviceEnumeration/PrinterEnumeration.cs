using System;
using System.Collections;
using System.Management;

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
	/// <summary>
	/// One installed printer, with the address and port number its port resolves to.
	/// </summary>
	public struct PRINTER_INFO
	{
		public string szPrinterName;
		public string szDriverName;
		public string szPortName;
		public uint dwPortNum;
		public string szHostName;
		public string szIPAddress;
		public string MacAddress;
		public string[] IPv6Addresses;
		/// <summary>
		/// Every address of the printer, separated by spaces.
		/// </summary>
		public string Addresses;
	}

	/// <summary>
	/// Lists the installed printers from WMI's Win32_Printer.
	/// </summary>
	public class PrinterEnumeration
	{
		public static PRINTER_INFO[] PrinterList
		{
			get
			{
				ArrayList printers = new ArrayList();
				using (ManagementObjectSearcher printerSearch = new ManagementObjectSearcher("select * from Win32_Printer"))
				{
					foreach (ManagementObject printer in printerSearch.Get())
					{
						printers.Add(ToPrinterInfo(printer));
						printer.Dispose();
					}
				}
				return (PRINTER_INFO[]) printers.ToArray(typeof(PRINTER_INFO));
			}
		}

		/// <summary>
		/// Converts a Win32_Printer instance; a TCP/IP port gives the printer its address and port
		/// number from the port monitor's registry keys.
		/// </summary>
		public static PRINTER_INFO ToPrinterInfo(ManagementObject printer)
		{
			PRINTER_INFO info = new PRINTER_INFO();
			info.szPrinterName = (string) printer["Name"];
			info.szDriverName = (string) printer["DriverName"];
			info.szPortName = (string) printer["PortName"];
			string portType;
			int portNumber;
			string address = DeviceEnumerator.ResolvePortName(info.szPrinterName, info.szPortName, null,
				out portType, out portNumber);
			info.dwPortNum = (uint) portNumber;
			if (portType.Equals("NETWORK") && !address.Equals(info.szPortName))
			{
				info.szIPAddress = address;
				info.Addresses = address;
			}
			return info;
		}
	}
}
