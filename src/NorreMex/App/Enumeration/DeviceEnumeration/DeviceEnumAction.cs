using System;

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
	/// <summary>
	/// Device Enumeration Delegate.
	/// </summary>
	public delegate void DeviceEnumEventHandler(object sender, DevEnumEventArgs e);

	/// <summary>
	/// Summary description for DeviceEnumAction.
	/// </summary>
	public enum DeviceEnumAction
	{
		/// <summary>
		/// Summary description for Enumerate.
		/// </summary>
		Enumerate			= 0,

		
		/// <summary>
		/// Summary description for Add.
		/// </summary>
		Add					= 1,
		
		
		/// <summary>
		/// Summary description for Update.
		/// </summary>
		Update				= 2,

		
		/// <summary>
		/// Summary description for Remove.
		/// </summary>
		Remove				= 3
	}
}
