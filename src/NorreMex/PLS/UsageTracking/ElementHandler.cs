/*
 * Declares a callback type that takes XML data and an item type, and returns an untyped object.
 */
namespace NorreMex.PLS.UsageTracking
{
	public delegate object ElementHandler(NorreMex.App.ElteLin.HPXML.DynamicXPathObject xmlData, ItemType item);
}
