///<summary>Used for HPUsageTracker Remove Requested event.</summary>
namespace NorreMex.PLS.UsageTracking
{
	/// <summary>
	/// An event delegate that simply sends requests to the program to remove this class from itself,
	/// usually used to clean up.
	/// </summary>
	public delegate void RemoveMeEvent();
}
