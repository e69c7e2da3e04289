namespace NorreMex.PLS.UsageTracking
{
	using System;
	using NorreMex.App.HPDebug;
	using NorreMex.App.HPTools;
	using NorreMex.App.ElteLin.AlsaRen;

	public class TrackerProxiesCollection
	{
        #region Members

        private System.Collections.ArrayList _trackers = new System.Collections.ArrayList();
        private int _numInactives;

        private UniqueStringCollection m_serialNumbers = new UniqueStringCollection();
        private UniqueStringCollection m_foundSerialNumbers = new UniqueStringCollection();

        #endregion

        #region ctors

        public TrackerProxiesCollection()
		{
			try
			{
				//Check PersistenceManager for serial numbers from previous 
				//installed devices.
				object o = PersistenceManager.GetObject(OrwellConstants.PERSISTED_SERIAL_NUMBERS_KEY);
				if (o != null)
				{
					// If the cast throws, the field keeps its empty collection and the exception
					// is logged below.
					this.m_serialNumbers = (UniqueStringCollection)o;
					HPDebug.DebugOutput.WriteLine("{0} serial numbers found.", DebugLevels.DBG_LEVEL_INFORM, this.m_serialNumbers.Count);
				}
			}
			catch(Exception ex)
			{
				// With no persisted serial numbers, every connected device has to pass
				// IsNewInstalledPrinter to be added.
				HPDebug.DebugOutput.WriteLine("Ignoring exception caught in the ctor for TrackerProxiesCollection - {0}", DebugLevels.DBG_LEVEL_WARN, ex.Message);
			}
		}

        #endregion

        #region Dtors

        ~TrackerProxiesCollection()
		{
			// Serial numbers are also written when the object is finalized; a failure is only
			// logged, since an exception thrown from a finalizer ends the process.
			try
			{
				Close();
			}
			catch(Exception ex)
			{
				HPDebug.DebugOutput.WriteLine("Unable to persist data when finalized.  Exception - {0}", DebugLevels.DBG_LEVEL_WARN, ex.Message);
			}
		}

        #endregion

        #region Methods

        public void PersistData()
		{
			try
			{
				PersistenceManager.SetObject(OrwellConstants.PERSISTED_SERIAL_NUMBERS_KEY, (IObjectPersistence) m_serialNumbers);
			}
			catch(Exception ex)
			{
				throw new HPUsageTrackingException(ex, "Exception caught when trying to persist data.");
			}
		}

        public void Close()
		{
			//We just need to persist data.
			PersistData();
		}

		#region Checkup methods

		/// <summary>
		/// Checks to see if there are any devices that should be tracked.
		/// </summary>
		public void CheckForDeviceConnections()
		{
			// Only inactive trackers are retried. ShouldAddToTrackers sets Active to true when the
			// device now answers, which is why Active is tested again below.
			foreach(TrackerProxy currTracker in this._trackers)
			{
				//If it's inactive...
				if (!currTracker.Active)
				{

					//See if it should be added.  We will look either in the persisted serial numbers for it,
					//or we will look to see if it's a new install, and add it to the persisted serial numbers retroactively.
					if (ShouldAddToTrackers(currTracker))                    
					{
						//See if it's really active.
						if (currTracker.Active)
						{
							// Persisting after each setup keeps any serial number added by
							// ShouldAddToTrackers on disk.
							try
							{
								//Setup the PUSGs for this device.
								currTracker.InitialSetup();

								//Might have changed numbers, so let's be on the safe side.
								this.PersistData();
							}
							catch(Exception ex)
							{						
								HPDebug.DebugOutput.WriteLine("Unable to setup tracker.  Exception - {0}", DebugLevels.DBG_LEVEL_ERROR, ex.Message);
							}

							// The outstanding count drops once the tracker is active, even if
							// setup threw, and the tracker is not retried after that.
							this._numInactives--;
						}
					}
				}
			}
		}

        #endregion

        #region Checkup private methods

        private bool ShouldAddToTrackers(TrackerProxy tp)
		{
			bool shouldAdd = false;
			bool isConnected = false;

			string connectionType = (string)tp.ClientDevice.Device["Connection"];

			#region Check to see if device is physically connected

            // If under HBC 
            if ("DirectHBDLL" == connectionType)
            {
                // Only if device is connected...
                isConnected = HBCDLLStreamsInterface.IsDeviceConnected(tp.ClientDevice.Address) != 0;
            }
            // All the other connections...
            else
            {
                isConnected = tp.ClientDevice.IsDeviceConnected();
            }

            #endregion


			try
			{
				if (isConnected)
				{
					// We need to set this on this device and see if the call works...
					tp.Active = true;

					// First, is this device already persisted?
					shouldAdd = this.m_serialNumbers.Contains(tp.SerialNumber);

					// If device is previously found and persisted...
					if (shouldAdd)
					{
						// Update m_foundSerialNumbers flag...
						this.m_foundSerialNumbers.Add(tp.SerialNumber);
						HPDebug.DebugOutput.WriteLine("Device previously found and persisted, serial number = {0}", DebugLevels.DBG_LEVEL_INFORM, tp.SerialNumber);
					}

					// If device is not already persisted...
					if (!shouldAdd)
					{
						HPDebug.DebugOutput.Write("Devce might be newly installed!", DebugLevels.DBG_LEVEL_INFORM);
						HPDebug.DebugOutput.Write("About to call IsNewInstalledPrinter(..)", DebugLevels.DBG_LEVEL_INFORM);

						// Is this a new device?
						shouldAdd = tp.IsNewInstalledPrinter();
						HPDebug.DebugOutput.Write("Aftercall to IsNewInstalledPrinter(..)", DebugLevels.DBG_LEVEL_INFORM);

						// If device is newly installed...
						if (shouldAdd)
						{
							//Add to our lists.
							HPDebug.DebugOutput.WriteLine("New device found - serial number = {0}", DebugLevels.DBG_LEVEL_INFORM, tp.SerialNumber);
							this.m_serialNumbers.Add(tp.SerialNumber);
							this.m_foundSerialNumbers.Add(tp.SerialNumber);
						}
					}
				}
				else
				{
					tp.Active = false;
					// A disconnected device is still accepted, but as inactive, so it counts as
					// outstanding and CheckForDeviceConnections retries it.
					shouldAdd = true;
				}
				
			}
			catch(Exception e)
			{

				HPDebug.DebugOutput.WriteLine("Exception caught in ShouldAddTrackers - {0}", DebugLevels.DBG_LEVEL_WARN, e.Message);
				HPDebug.DebugOutput.WriteLine("Exception - source = {0}", DebugLevels.DBG_LEVEL_WARN, e.Source);
				HPDebug.DebugOutput.WriteLine("Exception - stack trace = {0}", DebugLevels.DBG_LEVEL_WARN, e.StackTrace);

				//Default behavior, let's not get caught in an endless try
				//to connect loop.
				shouldAdd = true;
				// On any failure the device is kept as inactive rather than rejected, so it stays
				// in the retry list.
				tp.Active = false;
			}

			return shouldAdd;
		}

        #endregion

        #region Control methods

        /// <summary>
        /// Synchronized locks on this instance, the same lock that Remove takes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public int Add(TrackerProxy tp)
		{
			//Only add it if we should.
			if (ShouldAddToTrackers(tp))
			{
				// Only trackers added while inactive raise the outstanding count.
				if (!tp.Active)
				{
					this._numInactives++;
				}

				return this._trackers.Add(tp);        
			}                
			else
			{
				// -1 means the tracker was rejected. Otherwise the ArrayList index is returned.
				return -1;
			}
		}

		
		/// <summary>
		/// Creates the necessary usage logs and finishes setting up the trackers.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void InitialSetup()
		{    
			//Just call InitialSetup() on each TrackerProxy, only if it's
			//active.
			foreach (TrackerProxy currTracker in this._trackers)
			{
				if (currTracker.Active)
				{
					currTracker.InitialSetup();
				}
			}
		}


		/// <summary>
		/// Removes the trackers that have been removed using the Remove method.
		/// Such as when the service is uninstalled.
		/// </summary>
		public void ClearAllInactiveTrackers()
		{
			//We delete the inactive ones; active trackers stay.
			TrackerProxy tp = null;
			int index = 0;

			// Removing a tracker shifts the next one into its slot; an active one is stepped over.
			while (index < this._trackers.Count)
			{
				tp = (TrackerProxy) this._trackers[index];

				if (!tp.Active)
				{
					this.Remove(tp);
				}
				else
				{
					index++;
				}
			}

			// Remove lowers the count once per removed inactive tracker, so once they are gone it
			// is reset to zero outright.
			if (0 != this._numInactives)
			{
				HPDebug.DebugOutput.WriteLine("_numInactives out of sync!.  Set to 0 anyway.", DebugLevels.DBG_LEVEL_INFORM);
				this._numInactives = 0;
			}
		}

		/// <summary>
		/// Removes the specfied tracker from the collection.
		/// </summary>
		public void Remove(TrackerProxy tracker)
		{
			lock(this)
			{
				// Only an inactive tracker that is in the list counts as outstanding.
				if (this._trackers.Contains(tracker) && !tracker.Active)
				{
					this._numInactives--;
				}
				this._trackers.Remove(tracker);
			}
		}

		public int CheckForOutstandingTrackers()
		{
			// Inactive trackers are dropped only when every persisted serial number has been found
			// again and the install registry value is gone. A return of 0 means nothing is
			// outstanding.
			if (m_serialNumbers.IsEqual(this.m_foundSerialNumbers) && IsNewPortNull())			
			{
                ClearAllInactiveTrackers();
			}

			return this._trackers.Count;
		}

        private static bool IsNewPortNull()
        {
            bool isNull = false;

            // check the registry for the 'NewPort' value
            Microsoft.Win32.RegistryKey hpusgKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(OrwellConstants.HPPUSG_REG_KEY_NAME, false);
            // A missing key is treated the same as a missing value.
            object newPortValue = hpusgKey == null ? null : hpusgKey.GetValue(OrwellConstants.PORT_VALUE_NAME);

            // if it is gone, we know _Install.exe is done running
            if (newPortValue == null) isNull = true;

            if (hpusgKey != null) hpusgKey.Close();

            return isNull;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The number of trackers in the collection.
        /// </summary>
        public int Count
		{
			get
			{
				return this._trackers.Count;
			}
		}

        /// <summary>
        /// The number of trackers that are outstanding.
        /// </summary>
        public int NumberOfOutstandingDevices
		{
			get
			{
				return this._numInactives;
			}
		}


		/// <summary>
		/// The UniqueStringCollection of serial numbers that have been found.  Used in conjunction
		/// with PersitenceManager.
		/// </summary>
		public UniqueStringCollection FoundSerialNumbers
		{
			get
			{
				return this.m_foundSerialNumbers;
			}
		}

		public UniqueStringCollection InstalledSerialNumbers
		{
			get
			{
				return this.m_serialNumbers;
			}
		}

        #endregion

        #endregion
    }
}
