/*
 * Keeps a list of installed printers, keyed by name, and reports printers that appear or
 * disappear. StartTracking starts a thread that enumerates the printers once to fill the list,
 * without raising events, and then creates a timer that polls every ten seconds by default. Each
 * poll adds and reports new printers, then reports and drops those no longer found. The list and
 * the searcher are shared between ticks, and the searcher doubles as the lock that skips a tick
 * while another is still running.
 */
namespace NorreMex.App.HPTools
{
	// PrinterMonitor - Installed printer discovery support

	using System;
	using System.Threading;
	using System.Collections;
	using System.Management;

	public class PrinterMonitor : IDisposable
    {
		private int _lastTimeAccessed = -1;
		private Thread _tracker;
		private static Timer _timer;
		private static TimerCallback _timerDelegate;
		private bool _timerInitialized = false;
		private Hashtable _printerList;
		private int _timerDueTime;
		private ManagementObjectSearcher _printerSearch;
		private int _delayTime1 = 0;
		private int _delayTime2 = 0;
		private int _delayMinutes = 0;
		private int _delayLength = 0;


		public event PrinterChangeEventHandler PrinterChange;

		#region Constructors and Initialization

		public PrinterMonitor ()
		{
			_printerList = Hashtable.Synchronized (new Hashtable ());
			Init ();

			_printerSearch = new ManagementObjectSearcher("select * from Win32_Printer");
			UpdateLastTimeAccessed ();

			//get the delay values
			_delayLength = (int)Preferences.GetValue ("WMIDelayLength");
			_delayMinutes = (int) Preferences.GetValue ("WMIDelayMinutes");

			string delayTimes = (string) Preferences.GetValue ("WMIDelayTimes");
			// Expects two hours separated by a comma, such as 2,14; without a comma Substring
			// throws.
			int i = delayTimes.IndexOf (",");

			_delayTime1 = Convert.ToInt32 (delayTimes.Substring (0, i));
			_delayTime2 = Convert.ToInt32 (delayTimes.Substring (i + 1));
		}

		private void UpdateLastTimeAccessed ()
		{
			_lastTimeAccessed = Environment.TickCount;
		}

		/// <summary>
		/// Sets the polling period of the timer
		/// </summary>
		private void Init ()
		{
			_timerDueTime = 10000;
		}	
	
		/// <summary>
		/// The period of the poll in milliseconds; 0 cancels the running poll and a negative value
		/// throws.
		/// </summary>
		public short EnumPollingRate
		{
			get
			{
				return (short) _timerDueTime;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException ("EnumPollingRate");
				}
				_timerDueTime = value;
				if (_timerInitialized)
				{
					// A rate of 0 becomes Timeout.Infinite for both due time and period, which
					// stops the timer until a positive rate is set. Before the timer exists only
					// the field changes, and MonitorMain uses it then; there a period of 0 makes
					// the timer fire only once.
					int period = (value == 0) ? Timeout.Infinite : value;
					_timer.Change (period, period);
				}
			}
		}

		#endregion

		#region IDisposable Members		
		private void Cleanup ()
		{
			// The timer is made by the tracker thread, which may not have got that far.
			if (_timerInitialized)
			{
				_timer.Dispose ();
			}
			_printerList = null;
			_printerSearch.Dispose ();
		}

		#endregion

		public void StartTracking ()
		{

			HPDebug.DebugOutput.WriteLine(this.GetType().Name + ": Starting to track printers...",
				(int)HPDebug.HPLevels.HPLevelVerbose);
			_tracker = new Thread (new ThreadStart (MonitorMain));
			_tracker.Start ();
		}

		public void StopListening ()
		{
			if (_tracker != null)
			{
				HPDebug.DebugOutput.WriteLine(this.GetType().Name + ": Stop the tracker thread...",
					(int)HPDebug.HPLevels.HPLevelVerbose);
				
				Cleanup ();

				_tracker.Abort ();
				_tracker = null;	
			}
		}

		private void MonitorMain ()
		{
			try
			{
				// The printers are kept in the list, so a Remove event can hand them on; they are
				// not disposed here.
				foreach(ManagementObject printer in _printerSearch.Get())
				{
					// Add throws on a name already present, which ends this first pass early; the
					// catch logs it and the timer is still created below.
					_printerList.Add(printer["Name"],printer);
				}
			}
			catch (Exception e)
			{
				HPDebug.DebugOutput.WriteLine (this.GetType().Name + @":Printer enumeration is failing. {0}", 
					(int)HPDebug.HPLevels.HPLevelVerbose, e.Message);
			}

			System.GC.Collect();

			if (!_timerInitialized)
			{
				_timerDelegate = new TimerCallback (RetrievePrinters);
				_timer = new Timer (_timerDelegate, null, 0, _timerDueTime);
				_timerInitialized = true;
			}

		}

		private void RetrievePrinters (object state)
		{
			DeviceEnumAction action;
			System.Collections.Hashtable discoveredPrinters = null;

			// A poll still under way holds the searcher; this one is skipped.
			if (!Monitor.TryEnter (_printerSearch))
			{
				return;
			}

			UpdateLastTimeAccessed ();

			discoveredPrinters = Hashtable.Synchronized (new Hashtable ());

			//skip the enumeration during the configured delay window
			System.DateTime currentTime = System.DateTime.Now;			
			int hour = currentTime.Hour;			
			int minutes = currentTime.Minute;
			// With hours 2,14, minutes 10 and length 15, ticks from 14:10 through 14:24 skip the
			// poll.
			int gap = minutes - _delayMinutes; 

			if (((hour != _delayTime1) && (hour != _delayTime2)) || 
				(gap <0 || gap >= this._delayLength))
			{
				try
				{
					foreach (ManagementObject printer in _printerSearch.Get())
					{
						// A printer whose name is already listed counts as seen; a new one is
						// stored and reported with Add. Two printers with the same name in one
						// poll make discoveredPrinters.Add throw, which skips the removal step for
						// that poll.
						action = CompareAddList (printer);
						if (action.Equals (DeviceEnumAction.NoChange))
						{
							discoveredPrinters.Add (printer["Name"],true);
							// Only a printer already in the list is done with; a new one is kept.
							printer.Dispose();
						}
						else
						{
							_printerList.Add (printer["Name"], printer);
							discoveredPrinters.Add (printer["Name"],true);
							PrintMonitorEventArgs e = new PrintMonitorEventArgs (action, printer);
							if (PrinterChange != null)
								PrinterChange (this, e);
						}
					}

					// Runs only after the whole enumeration succeeded, so a failed poll never
					// reports removals.
					CompareDeleteList (discoveredPrinters);
				}
				catch (Exception e)
				{
					HPDebug.DebugOutput.WriteLine (this.GetType().Name + @":Printer enumeration is failing. {0}", 
						(int)HPDebug.HPLevels.HPLevelVerbose, e.Message);
				}
			}

			discoveredPrinters = null;	
			System.GC.Collect();
			Monitor.Exit (_printerSearch);
		}
		private DeviceEnumAction CompareAddList(ManagementObject printer)
		{
			if (_printerList.ContainsKey (printer["Name"]))
			{
				return DeviceEnumAction.NoChange;
			}
			else
			{
				return DeviceEnumAction.Add;
			}
		}

		/// <summary>
		/// Every listed printer missing from this poll is reported with Remove, handing on the
		/// stored object. Keys are collected first and removed in a second pass, since removing
		/// from a Hashtable while enumerating it breaks the enumerator.
		/// </summary>
		private void CompareDeleteList(Hashtable discoveredPrinters)
		{
			Hashtable deleteList = Hashtable.Synchronized (new Hashtable ());

			try
			{
				IDictionaryEnumerator enumerator;
				enumerator = _printerList.GetEnumerator ();
				while (enumerator.MoveNext ())
				{
					if (!discoveredPrinters.ContainsKey (enumerator.Key))
					{
						PrintMonitorEventArgs e = new PrintMonitorEventArgs (DeviceEnumAction.Remove, (ManagementObject) enumerator.Value);
						deleteList.Add (enumerator.Key, true);
						if (PrinterChange != null)
							PrinterChange (this, e);
					}
				}

				IDictionaryEnumerator deleteEnumerator;
				deleteEnumerator = deleteList.GetEnumerator ();
				while (deleteEnumerator.MoveNext ())
				{
					_printerList.Remove (deleteEnumerator.Key);
				}
			}
			catch (Exception e)
			{
				HPDebug.DebugOutput.WriteLine (this.GetType().Name + @":Printer delete is failing. {0}", 
					(int)HPDebug.HPLevels.HPLevelVerbose, e.Message);
			}
		}
	

		public void Dispose()
		{
			StopListening ();
		}
	}


	/// <summary>
	/// Carries the action and the printer it concerns; for both Add and Remove it is the same
	/// object held in the monitor's list.
	/// </summary>
	public class PrintMonitorEventArgs : EventArgs 
	{
		DeviceEnumAction _devAction;
		ManagementObject _printer;

		public PrintMonitorEventArgs (DeviceEnumAction action, ManagementObject printer)
		{
			_devAction = action;
			_printer = printer;
		}

		public DeviceEnumAction PrinterEvent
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
		public ManagementObject Printer
		{
			get
			{
				return _printer;
			}
			set
			{
				_printer = value;
			}
		}
	}
}
