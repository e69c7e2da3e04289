/*
 * Declares event delegate signatures and the IFUSEvents callback contract, whose FUSCallBack
 * matches DevicePollingEventHandler's parameters.
 */
using System;

namespace NorreMex.App.ElteLin
{
	public delegate void DevicePollingEventHandler(object sender, DevicePollingEventArgs e );

	public delegate void ProductInfoRetrieved( object sender, System.EventArgs e);
	public delegate void InfoRetrieved( object sender, System.EventArgs e);

	public interface IFUSEvents
	{
		void FUSCallBack(object sender, DevicePollingEventArgs e );
	}
}
