using System;

namespace NorreMex.App.ElteLin
{
	/// <summary>
	/// Tells the IFUSEvents listeners whether device polling should run (true) or be suspended
	/// (false).
	/// </summary>
	public class DevicePollingEventArgs : EventArgs
	{
		private bool _pollingState;

		public DevicePollingEventArgs(bool pollingState)
		{
			_pollingState = pollingState;
		}

		public bool PollingState
		{
			get { return _pollingState; }
		}
	}
}
