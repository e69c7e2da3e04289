using System;
using System.Collections;
using NorreMex.App.ElteLin.HPDevice;
using NorreMex.App.ElteLin;
using NorreMex.App.HPTools;
using NorreMex.App.HPTools.HPDebug;
using NorreMex.App.Enumeration.DeviceEnumeration;


namespace NorreMex.App.Enumeration.DeviceEnumeration
{
    // Implemented to differentiate between whether the Framework is loading the object
    // automatically (in which case object wants to listen for enumeration changes) or whether
    // it is programmatically being initialized from the app (via APIs) in which case app is only
    // interested int obtaining an initial enumeration
    
    /// <summary>
    /// This is a convenience class that object that object to GetInitialEnumeration
    /// </summary>
    public enum InitializeState
    {
        /// <summary>
        /// listenForEnumChanges should be true when setting this enum;
        /// </summary>
        loadIntroducer,

        /// <summary>
        /// listenForEnumChanges should be false
        /// </summary>
        dynamicLoad
    };

	/// <summary>
	/// This class maintains a list of devices currently present on the network at any
	/// given time. It subscribes to enumeration updates, which indicate when devices come
    /// and go. It also registers with the module manager, and responds accordingly to 
    /// module events such as startup or shutdown.
	/// 
	/// This is a wrapper class that contains 3 objects used to get Device
	/// Enumerations.
	/// The first class which is also the first object to be called is
	/// GetDevEnumeration This class will do the initial enum call and
	/// will subscribe to GetDynamicEnumeration function of the PrinterMonitor
	/// class. 
    /// The event InformationChanged (PrinterChangeEventHandler) notifies the
    ///  GetDynamicEnumeration method when a printer is added or removed.  The 
    ///  GetDynamicEnumeration method will then fire an event which indicates the
    ///  arrival or departure (EnumOccurred).
    /// 
	/// The DevicesEnumerated class subscribes to the EnumOccurred event.  Subscribers 
	///  to this class (DeviceEnumList) use these methods to manage a list of devices.
	/// </summary>
	public class DeviceEnumList : IStartupModule, IFUSEvents
	{
        private string _productPath;
        /// <summary>
        /// Stores whether DeviceEnumList should listen for future enumeration updates,
        /// or whether should just obtain a one-time enumeration.
        /// </summary>
        private bool _listenForEnumChanges;
        /// <summary>
        /// FUSManager object from module manager
        /// </summary>
        private FUSManager _fusManager;

        /// <summary>
        /// Should be made public static just to provide access on internal level. No 
        /// performance hit by doing this.
        /// </summary>
        private static DevicesEnumerated _devEnum;
        /// <summary>
        /// The static fields are shared, so each new instance replaces the objects used by
        /// GetDevices and GetDevice, and shuts the earlier enumeration down.
        /// </summary>
        private static GetDevEnumeration _getDevEnum;
        private bool _moduleDisposed;

        #region Constructors and Initialization

        public DeviceEnumList()
		{
            InitializePath();
            _listenForEnumChanges = true;
            _devEnum = new DevicesEnumerated();
            // An earlier instance's enumeration is shut down before the shared field takes the new one.
            if (_getDevEnum != null)
            {
                _getDevEnum.ShutDown();
            }
            _getDevEnum = new GetDevEnumeration();
            _moduleDisposed = false;
		}

        /// <summary>
        /// This constructor is supposed to be called by the PanelMonitor class if
        /// it has already has a handle on DeviceEnumList. This provides the class
        /// with an opportunity to say that it doesn't want to listen for future
        /// enumeration updates (since it obviously must already have a reference
        /// for it, in order to construct it)
        /// </summary>
        /// <param name="listenForEnumChanges">false - if you don't want to listen for
        /// future enumeration updates</param>
        public DeviceEnumList(bool listenForEnumChanges) : this()
        {
            _listenForEnumChanges = listenForEnumChanges;
        }

        /// <summary>
        /// The Enumeration polling rate in milliseconds
        /// </summary>
        public short EnumPollingRate
        {
            get
            {
                return _getDevEnum.EnumPollingRate;
            }
            set 
            {
                _getDevEnum.EnumPollingRate = value;
            }
        }


        private void InitializePath()
        {
			// Get the root directory path based on the location of the Docs path (unknown object
			//  reference not related)
			String root = (String)Preferences.GetValue("RootDirectory");
			// The products path is derived from "RootDirectory"; if that is unset, root becomes
			// just "\products".
			root += @"\products";

			// Replace mappings for the products path with the new information
			Preferences.SetElement("ProductsDirectory", root);
			_productPath = root;
		}

        #endregion

        #region IStartupModule Members

        /// <summary>
        /// Initialize the Device Enumeration module with information about other
        /// available modules, so that it may subscribe to events.
        /// </summary>
        /// <param name="modules">Hashtable containing all modules currently available</param>
        public void InitializeModule(Hashtable modules)
        {
            if (modules != null)
            {
                this._fusManager = (FUSManager)modules["FUS"];
                if (_fusManager != null)
                {
                    this._fusManager.Register(this);
                }
            }
            // The handler must be attached before the initial enumeration, which fires the event
            // at once.
            _getDevEnum.Enum += new DeviceEnumEventHandler(_devEnum.OnEnumOccurred);
            _getDevEnum.GetInitialEnumeration(this._productPath,
                this._listenForEnumChanges);
        }

        /// <summary>
        /// Property indicating whether this module is disposed, in which case
        /// it will provide null data.
        /// </summary>
        public bool ModuleDisposed
        {
            get
            {
                return _moduleDisposed;
            }
        }
        #endregion

		///<summary>
		/// This property returns a list of all currently available devices
		///</summary>
		public DevicesEnumerated EnumerationHandler
		{
			get
			{
				return _devEnum;
			}
		}


        /// <summary>
		/// This function is overloaded from the previous. 
		/// This will get the Enumerated map of client devices as it is known at
		/// invocation time.  All other details about the DeviceEnumEventArgs is
		/// encapsulated by DevicesEnumerated() as are  methods for retrieving
		/// various elements from the map of client devices
		/// </summary>
        /// <param name="refresh">True - if need a new enumeration compiled (presumably just moments before this call with
        /// whatever devices are currently available.
        /// False - Not really used in this implementation</param>
        /// <returns>the hashtable of enumerated devices</returns>
        public Hashtable this[bool refresh]
        {
            get
            {
                // The refreshed enumeration reaches DeviceList through the event handler.
                _getDevEnum.RefreshEnumeration(refresh);
                return _devEnum.DeviceList;
            }
        }

        /// <summary>
        /// Returns a particular client device.
        /// </summary>
        /// <param name="devRef">Friendly printer name to search on</param>
        /// <returns>ClientDevice mapped to the specified name, null if such a friendly name doesn't exist</returns>
        public ClientDevice this[string devRef]
        {
            get
            {
                return _devEnum[devRef];
            }
            
        }//DeviceEnumList::GetClientDevice


        /// <summary>
        /// This function is overloaded from the previous. 
        /// This will get the Enumerated map of client devices as it is known at
        /// invocation time.  All other details about the DeviceEnumEventArgs is
        /// encapsulated by DevicesEnumerated() as are  methods for retrieving
        /// various elements from the map of client devices
        /// </summary>
        /// <param name="refresh">True - if need a new enumeration compiled (presumably just moments before this call with
        /// whatever devices are currently available.
        /// False - Not really used in this implementation</param>
        /// <returns>the hashtable of enumerated devices</returns>
        static public Hashtable GetDevices(bool refresh)
        {
            if (_getDevEnum != null && _devEnum != null)
            {
                _getDevEnum.RefreshEnumeration(refresh);
                return _devEnum.DeviceList;
            }
            return null;
        }

        
        /// <summary>
        /// Returns a particular client device.
        /// </summary>
        /// <param name="devRef">Friendly printer name to search on</param>
        /// <returns>ClientDevice mapped to the specified name, null if such a friendly name doesn't exist</returns>
        static public ClientDevice GetDevice(string devRef)
        {
            if (DeviceEnumList._devEnum != null)
            {
                return _devEnum[devRef];
            }
            return null;
        }//DeviceEnumList::GetClientDevice


		/// <summary>
		///  This function calls GetDevEnumeration.ShutDown() which ultimately shuts
		///  everythng down
		/// </summary>
		public void ShutDown()
		{
            if (_getDevEnum != null)
            {
                _getDevEnum.ShutDown();
            }
            if (this._fusManager != null)
            {
                this._fusManager.UnRegister(this);
            }
            _moduleDisposed = true;
		} // ShutDown()

        /// <summary>
        /// Method called from the fus manager when the polling rate gets changed.
        /// This is used to set (or cancel) polling.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FUSCallBack(object sender, DevicePollingEventArgs e)
        {
            DebugOutput.WriteLine(">>> DeviceEnumList.FUSCallBack",
                DebugOutput.DEBUG_LEVEL_VERBOSE);
            // DeviceList is null until a first event has been handled.
            if (DeviceEnumList._devEnum != null && DeviceEnumList._devEnum.DeviceList != null)
            {
                foreach (ClientDevice dev in DeviceEnumList._devEnum.DeviceList.Values)
                {
                    DynamicData dd = (DynamicData)dev["DynamicDeviceXML"];
                    if (dd != null)
                    {
                        // Only devices that have a "DynamicDeviceXML" entry are switched; the rest
                        // are skipped.
                        if (e.PollingState)
                        {
                            dd.EnablePolling();
                        }
                        else
                        {
                            dd.SuspendPolling();
                        }
                    }
                }
            }
            DebugOutput.WriteLine("<<< DeviceEnumList.FUSCallBack",
                DebugOutput.DEBUG_LEVEL_VERBOSE);
        }
	} // DeviceEnumList
}
