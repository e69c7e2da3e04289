using System;
using System.Net.Sockets;
using System.Threading;
using NorreMex.App.HPTools;
using NorreMex.App.HPTools.HPDebug;

namespace NorreMex.App.ElteLin.HPDevice
{
	/// <summary>
	/// Polls one device while polling is on: every DevicePollingRate milliseconds (a manifest
	/// value) it tries to connect to the device's address at its port number and logs the answer.
	/// </summary>
	public class DynamicData
	{
		private ClientDevice _device;
		private int _portNumber;
		private int _pollingRate;
		private Timer _timer;
		private int _polling;

		public DynamicData(ClientDevice device, int portNumber)
		{
			_device = device;
			_portNumber = portNumber;
			_pollingRate = (int) Preferences.GetValue("DevicePollingRate");
			_timer = new Timer(new TimerCallback(Poll), null, Timeout.Infinite, Timeout.Infinite);
			EnablePolling();
		}

		public void EnablePolling()
		{
			_timer.Change(0, _pollingRate);
		}

		public void SuspendPolling()
		{
			_timer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		private void Poll(object state)
		{
			// A poll still waiting for a silent device lets the next ones pass.
			if (Interlocked.Exchange(ref _polling, 1) == 1)
			{
				return;
			}
			string address = _device.Address;
			try
			{
				using (TcpClient connection = new TcpClient())
				{
					connection.Connect(address, _portNumber);
				}
				DebugOutput.WriteLine("DynamicData.Poll(): {0} answered at {1}:{2}",
					DebugOutput.DEBUG_LEVEL_VERBOSE, _device.PortName, address, _portNumber);
			}
			catch (Exception e)
			{
				DebugOutput.WriteLine("DynamicData.Poll(): {0} did not answer at {1}:{2}, {3}",
					DebugOutput.DEBUG_LEVEL_VERBOSE, _device.PortName, address, _portNumber, e.Message);
			}
			finally
			{
				_polling = 0;
			}
		}
	}
}
