/*
 * Polls the system's print jobs through WMI on a one-second timer and raises PrintJobChange once
 * for every job found on each poll, whether or not it changed. StartTracking starts a thread whose
 * only work is to create the timer; ticks then run on thread-pool threads and share the one
 * searcher, which also serves as the lock that keeps polls from overlapping. Polling is skipped
 * for a configured window of minutes in either of two configured hours.
 */
namespace NorreMex.App.HPTools
{
	// PrintJobMonitor - Get print jobs

	using System;
	using System.Threading;
	using System.Management;

	/// <summary>
	/// Polls the print jobs through WMI and reports each one.
	/// </summary>
	public class PrintJobMonitor  : IDisposable
    {
		private int _lastTimeAccessed = -1;
		private Thread _tracker;
		private static Timer _timer;
		private static TimerCallback _timerDelegate;
		private bool _timerInitialized = false;
		private int _timerDueTime;
		private ManagementObjectSearcher _printJobSearch;
		private int _delayTime1 = 0;
		private int _delayTime2 = 0;
		private int _delayMinutes = 0;
		private int _delayLength = 0;


		public event PrintJobEventHandler PrintJobChange;

		#region Constructors and Initialization

		public PrintJobMonitor ()
		{
			Init ();

			UpdateLastTimeAccessed ();

			_printJobSearch = new ManagementObjectSearcher("select * from Win32_PrintJob");

			//get the delay values
			_delayLength = (int)Preferences.GetValue ("WMIDelayLength");
			_delayMinutes = (int) Preferences.GetValue ("WMIDelayMinutes");

			// WMIDelayTimes must hold two hours separated by a comma, such as 2,14; without a
			// comma Substring throws. The two other delay values must be stored as integers, or
			// their casts throw.
			string delayTimes = (string) Preferences.GetValue ("WMIDelayTimes");
			int i = delayTimes.IndexOf (",");

			_delayTime1 = Convert.ToInt32 (delayTimes.Substring (0, i));
			_delayTime2 = Convert.ToInt32 (delayTimes.Substring (i + 1));
		}

		private void UpdateLastTimeAccessed()
		{
			_lastTimeAccessed = Environment.TickCount;
		}

		/// <summary>
		/// Sets the polling period of the timer
		/// </summary>
		private void Init ()
		{
			_timerDueTime = 1000;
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
			_printJobSearch.Dispose ();
		}

		#endregion

		public void StartTracking ()
		{

			HPDebug.DebugOutput.WriteLine(this.GetType().Name + ": Starting to track printers...",
				(int)HPDebug.HPLevels.HPLevelVerbose);
			_tracker = new Thread (new ThreadStart (MonitorMain));
			_tracker.Start ();
		}

		/// <summary>
		/// Only a monitor whose tracking was started stops its timer and disposes its searcher;
		/// Dispose on one never started does nothing.
		/// </summary>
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
			if (!_timerInitialized)
			{
				_timerDelegate = new TimerCallback (RetrievePrintJobs);
				_timer = new Timer (_timerDelegate, null, 0, _timerDueTime);
				_timerInitialized = true;
			}
		}

		private void RetrievePrintJobs (object state)
		{
			// A poll still under way holds the searcher; this one is skipped.
			if (!Monitor.TryEnter (_printJobSearch))
			{
				return;
			}
			UpdateLastTimeAccessed();

			//skip the enumeration during the configured delay window
			System.DateTime currentTime = System.DateTime.Now;			
			int hour = currentTime.Hour;			
			int minutes = currentTime.Minute;
			// The window runs from delayMinutes up to but not including delayMinutes plus
			// delayLength within either hour: with times 2,14, minutes 10 and length 15, a tick at
			// 14:20 (gap 10) is skipped and one at 14:25 (gap 15) polls.
			int gap = minutes - _delayMinutes; 

			if (((hour != _delayTime1) && (hour != _delayTime2)) || 
				(gap <0 || gap >= this._delayLength))
			{
				try
				{
					foreach (ManagementObject printJob in _printJobSearch.Get())
					{
						if (PrintJobChange != null)
							PrintJobChange (this, printJob);

						// Each job object is disposed right after the event returns, so handlers
						// must not keep it.
						printJob.Dispose();
					}
				}
				catch (Exception e)
				{
					HPDebug.DebugOutput.WriteLine (this.GetType().Name + @":Print job enumeration is failing. {0}", 
						(int)HPDebug.HPLevels.HPLevelVerbose, e.Message);
				}
			}

			System.GC.Collect();
			Monitor.Exit (_printJobSearch);
		}

		public void Dispose()
		{
			StopListening ();
		}
	}
}
