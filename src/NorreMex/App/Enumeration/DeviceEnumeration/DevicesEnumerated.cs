using System;
using System.Collections;
using NorreMex.App.ElteLin.HPDevice;
using NorreMex.App.HPTools.HPDebug;

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
	/// <summary>
	///  This class represents the handling of the GetDevEnumeration event.
	///  Basically this class is the event receiver and fills up its own hash
	///  table according to the DevEnumEventArgs that the GetDev.OnEvenEnum
	///  delegates out to subscribers 
	/// </summary>
	public class DevicesEnumerated
	{
		protected Hashtable _devices;
		
        
        /// <summary>
        /// The event handler which handles the event after the GetDevEnumeration
        /// event has been called to re-do a new device enumeration.
        /// </summary>
		public event EnumOccurredHandler EnumOccurred;
		
        /// <summary>
		///  This constructor doesn't need to do anything since all aspects of
		///  this class are populated by delegates.
		/// </summary>
		public DevicesEnumerated()
		{
			
		} // DevicesEnumerated constructor
        
        /// <summary>
        /// Handler for the EnumOccurred event
        /// </summary>
        /// <param name="sender">GetDevEnumeration object</param>
        /// <param name="enumArgs">Device enumeration event argument</param>
        public void OnEnumOccurred(object sender, DevEnumEventArgs enumArgs)
        {
            // The sender must be a GetDevEnumeration; any other sender throws an
            // InvalidCastException.
            _devices = enumArgs.Enumerate(((GetDevEnumeration)sender).Refresh);
            if (EnumOccurred != null)
            {
                EnumOccurred(this, enumArgs);
            }
        }
        
        /// <summary>
		///  This function retrieves the DeviceList from the DeviceEnumEventArgs.
		///  This is done by calling its Enumerate function
		/// </summary>
		public Hashtable DeviceList
		{
			get
			{
				return _devices;
			}
		} // GetDevList function

        /// <summary>
        /// Gets a Client ClientDevice if such a friendly name exists.
        /// </summary>
        public ClientDevice this[string devRef]
        {
            get
            {
                // Looks up by key first, then falls back to scanning every device's addresses for
                // an exact match.
                if (_devices != null)
                {
                    if (_devices.ContainsKey(devRef))
                    {
                        return (ClientDevice)_devices[devRef];
                    }
                    else 
                    {
                        DebugOutput.WriteLine("DeviceEnumList: Key + " +
                            devRef + " not found in _devices.", 
                            DebugOutput.DEBUG_LEVEL_VERBOSE);
                        DebugOutput.WriteLine("   Available keys: ", DebugOutput.DEBUG_LEVEL_GREATEST);
                        ClientDevice dev = null;
                        bool foundDev = false;
                        foreach (String key in _devices.Keys)
                        {
                            // The check sits at the loop top, so dev still holds the matched
                            // device after the inner break.
                            if (foundDev)
                            {
                                break;
                            }
                            DebugOutput.WriteLine("--> " + key, 
                                DebugOutput.DEBUG_LEVEL_GREATEST);
                            dev = (ClientDevice)_devices[key];
                            if (dev.Addresses != null)
                            {
                                foreach (String ip in dev.Addresses)
                                {
                                    DebugOutput.WriteLine("Address = {0}", 
                                        DebugOutput.DEBUG_LEVEL_GREATEST, ip);
                                    if (ip.Equals(devRef))
                                    {
                                        DebugOutput.WriteLine("Found device based on {0} address", 
                                            DebugOutput.DEBUG_LEVEL_GREATEST, devRef);
                                        foundDev = true;
                                        break;
                                    }
                                }
                            }
                            
                        }
                        // Without this flag dev would hold the last device scanned, not a match.
                        if (foundDev)
                        {
                            return dev;
                        }
                    }
                }
                return null;
            }
        }
	}
}
