using System;
using System.Collections;
using System.Collections.Specialized;
using NorreMex.App.HPTools;
using NorreMex.App.ElteLin.IProdXRef;

namespace NorreMex.App.ElteLin.HPDevice
{
	/// <summary>
	/// One supported device on one port, with the friendly names of every printer queue that uses
	/// it. Each device polls itself through its DynamicData.
	/// </summary>
	public class ClientDevice : IDeviceObject
	{
		private Hashtable _devInfo;
		private UniqueStringCollection _friendlyNames;
		private string _portName;
		private string _address;
		private string[] _addresses;
		private int _clientRefs;
		private DynamicData _dynamicData;

		/// <summary>
		/// The device information starts from defaultDevInfoMap (DeviceName, ModelName).
		/// addresses holds every address of the device, separated by spaces.
		/// </summary>
		public ClientDevice(DriverListModel model, string portName, string address, string addresses,
			int portNumber, string[] ipv6Addresses, string macAddress, string docPath, string connectionType,
			NameValueCollection inheritsInfo, Hashtable defaultDevInfoMap)
		{
			_devInfo = new Hashtable(defaultDevInfoMap);
			_devInfo["$$ModelName$$"] = model.name;
			_friendlyNames = new UniqueStringCollection();
			_portName = portName;
			_address = address;
			_addresses = (addresses == null) ? new string[0] : addresses.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
			_dynamicData = new DynamicData(this, portNumber);
			_devInfo["DynamicDeviceXML"] = _dynamicData;
		}

		/// <summary>
		/// Returns the device information stored under key, or null.
		/// </summary>
		public object this[string key]
		{
			get { return _devInfo[key]; }
		}

		public UniqueStringCollection FriendlyNames
		{
			get { return _friendlyNames; }
		}

		public void AddFriendlyName(string name)
		{
			_friendlyNames.Add(name);
		}

		public void RemoveFriendlyName(string name)
		{
			_friendlyNames.Remove(name);
		}

		/// <summary>
		/// Counts the printer queues that made or reused this device.
		/// </summary>
		public void IncClientRef()
		{
			_clientRefs++;
		}

		/// <summary>
		/// The address the device is reached at now.
		/// </summary>
		public string Address
		{
			get { return _address; }
		}

		public string SetAddress
		{
			set { _address = value; }
		}

		public string PortName
		{
			get { return _portName; }
		}

		public string[] Addresses
		{
			get { return _addresses; }
		}

		/// <summary>
		/// Stops the device's polling.
		/// </summary>
		public void CleanUp()
		{
			_dynamicData.SuspendPolling();
		}
	}
}
