/*
 * Contract for device objects that expose a single CleanUp method.
 */
namespace NorreMex.App.ElteLin
{
	public interface IDeviceObject
	{
		void CleanUp();
	}
}
