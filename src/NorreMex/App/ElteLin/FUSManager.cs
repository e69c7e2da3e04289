using System;
using System.Collections;
using Microsoft.Win32;
using NorreMex.App.HPTools;

namespace NorreMex.App.ElteLin
{
	/// <summary>
	/// Startup module for fast user switching: while the console session is switched away, every
	/// registered IFUSEvents is told to suspend device polling, and to resume it when the session
	/// comes back.
	/// </summary>
	public class FUSManager : IStartupModule
	{
		private ArrayList _listeners = ArrayList.Synchronized(new ArrayList());
		private bool _moduleDisposed;

		public void InitializeModule(Hashtable modules)
		{
			SystemEvents.SessionSwitch += new SessionSwitchEventHandler(OnSessionSwitch);
		}

		public void ShutDown()
		{
			SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(OnSessionSwitch);
			_moduleDisposed = true;
		}

		public bool ModuleDisposed
		{
			get { return _moduleDisposed; }
		}

		public void Register(IFUSEvents listener)
		{
			_listeners.Add(listener);
		}

		public void UnRegister(IFUSEvents listener)
		{
			_listeners.Remove(listener);
		}

		public void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
		{
			if (e.Reason == SessionSwitchReason.ConsoleDisconnect || e.Reason == SessionSwitchReason.ConsoleConnect)
			{
				DevicePollingEventArgs polling = new DevicePollingEventArgs(e.Reason == SessionSwitchReason.ConsoleConnect);
				foreach (IFUSEvents listener in _listeners.ToArray())
				{
					listener.FUSCallBack(this, polling);
				}
			}
		}
	}
}
