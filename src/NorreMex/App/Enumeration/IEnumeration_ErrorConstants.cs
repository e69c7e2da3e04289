namespace NorreMex.App.Enumeration
{
	/// <summary>
	/// Summary description for IEnumeration_ErrorConstants.
	/// </summary>
	public struct IEnumeration_ErrorConstants
	{
		/// <summary>
		/// Summary description for Non_Error_Event.
		/// </summary>
		public static readonly string Non_Error_Event			= "01";
	}
}
