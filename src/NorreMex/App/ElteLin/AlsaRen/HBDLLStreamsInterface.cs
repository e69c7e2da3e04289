/*
 * Passes two static calls straight to UtXMLDataClass and returns its long result unchanged; the
 * class holds no state, and its constructor only writes a console message.
 */
using UtXMLData;
using System;
using System.Text;

namespace NorreMex.App.ElteLin.AlsaRen
{
    public class HBDLLStreamsInterface
    {

        public HBDLLStreamsInterface()
        {
            Console.WriteLine("HBDLLStreamInterface constructor: initializing...");
        }

        /// <summary>
        /// The caller's StringBuilder is passed on as the same object, so anything the callee
        /// writes into it shows up in the caller's buffer.
        /// </summary>
        public static long UpdateXMLData(string xmlFileName, string deviceAddress, StringBuilder xmlBuffer)
        {
            return UtXMLDataClass.UpdateXMLData(xmlFileName, deviceAddress, xmlBuffer);
        }

        public static long IsDeviceConnected(string deviceAddress)
        {
            return UtXMLDataClass.IsDeviceConnected(deviceAddress);
        }
    }
}
