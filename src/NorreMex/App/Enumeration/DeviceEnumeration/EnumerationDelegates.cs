using System;

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
	/// <summary>
	/// Delegate class 
	/// </summary>
	public delegate void EnumOccurredHandler(object sender, DevEnumEventArgs e);
}
