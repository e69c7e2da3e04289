using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text; 
using NorreMex.App.ElteLin.HPDevice;
using NorreMex.App.ElteLin; 
using NorreMex.App.HPTools.HPDebug;
using NorreMex.App.HPTools;
using NorreMex.App.ElteLin.IProdXRef; 

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
	/// <summary> 
	/// Handles device enumeration from network devices
	/// </summary>
	
	public class EnumerationProcessor
    { 
		protected readonly string CRLF = "\r\n";

        protected NameValueCollection m_queueStatusMap;
        protected NameValueCollection m_clientAddressDataString;

        // Enumeration support
        private DeviceEnumerator m_devEnum;
        private ClientEnumerator _clientEnum;


        /// <summary>
        /// Creates the status maps and the device enumerator
        /// </summary>
        public EnumerationProcessor()
        {
            m_queueStatusMap = new NameValueCollection();
            m_clientAddressDataString = new NameValueCollection();
            m_devEnum = new DeviceEnumerator();
        }


        #region Add, Remove, Update           
        /// <summary>
        /// Adds a device to the list of client devices
        /// </summary>
        /// <param name="driverName">Name of the driver that services the device</param>
        /// <param name="friendlyName">Friendly name to be associated with the device</param>
        /// <param name="portName">Name of the port associated with the device</param>
        /// <param name="address">IP address of the device</param>
        /// <param name="addresses">All multicast IP addresses associated with the device</param>
        /// <param name="ipv6Addresses">All IPv6 addresses associated with the device</param>
        /// <param name="macAddress">Mac address of the device</param>
        /// <param name="portNum">HP device port number</param>
        /// <param name="connectionType">Type of connection used to access the device (e.g. DIRECTCOMPOSITE)</param>
        /// <returns>Updated device enumeration</returns>
        public Hashtable AddDevice(string driverName, string friendlyName,
            string portName, string address, string addresses, string[] ipv6Addresses, string macAddress, 
            int portNum, string connectionType)
        {
            // _clientEnum is set only by GetClientEnumerator, so add, remove and update need an
            // enumeration first.
            return _clientEnum.AddDevice(driverName, friendlyName, portName, address, addresses, ipv6Addresses, macAddress, portNum,
                connectionType);
        }

        /// <summary>
        /// Removes the device from the list of clients
        /// </summary>
        /// <param name="friendlyName">friendlyName of client to be removed</param>
        /// <param name="portName">portName of client to be removed</param>
        /// <returns>Updated device enumeration</returns>
        public Hashtable RemoveDevice(string friendlyName, string portName)
        {
            return _clientEnum.RemoveDevice(friendlyName, portName);
        }

        /// <summary>
        /// Updates the device
        /// </summary>
        /// <param name="portName">Port name of device to be updated</param>
        /// <param name="address">Newly assigned address of the device</param>
        public Hashtable UpdateDevice(string portName, string address)
        {
            return _clientEnum.UpdateDevice(portName, address);
        }
        #endregion
 
 
		
		/// <summary> 
        /// Construct a new ClientEnumerator and return it.
		/// </summary>
		/// <param name="refresh"> Indication of whether to refresh the enumeration list </param>  
        public ClientEnumerator GetClientEnumerator(bool refresh)
        {
            // First, get the memory stream with string data in it... With no printers the text is
            // empty; a bare "ENUM DEVICE" still gives an enumerator, with no devices, for later adds.
            string enumText = m_devEnum[refresh];
            byte[] bytes = Encoding.UTF8.GetBytes(enumText.Length > 0 ? enumText : "ENUM DEVICE");
            MemoryStream ms = new MemoryStream(bytes);
            StreamReader devInputStream = new StreamReader(ms);
      
            // A cached enumerator is reused unless refresh is true; if parsing fails it stays null
            // and the next call tries again.
            if (null == _clientEnum || refresh)
            {
                _clientEnum = ProcessData(m_devEnum.ClientAddress, devInputStream);
            } // if ..

            return _clientEnum;
        } // GetClientEnumerator

		
        /// <summary>
        /// ProcessData
        /// 
        /// Process incoming request by first reading the data sent
        /// from the stream given ...
        /// ENUM DEVICE .. continue to read lines from stream until empty line, then pass everything off to this.processENUM()
        /// 
        /// </summary>
        protected ClientEnumerator ProcessData(string clientAddress, StreamReader inputStream) 
        {

			ClientEnumerator enumerator = null;

			string oneLine = inputStream.ReadLine();
            if (oneLine != null && oneLine.Length > 0)
            {
                oneLine = oneLine.Trim(); // chop the string down if necessary
                DebugOutput.WriteLine("EnumerationMonitor: next line = {0}", 
                    DebugOutput.DEBUG_LEVEL_MINIMAL, oneLine);  
                // Lines not starting with "ENUM" are ignored and give a null enumerator.
                if (oneLine.StartsWith("ENUM"))
                {
                    enumerator = ProcessENUM(oneLine, inputStream, clientAddress);
                }
                else 
                {
                    // Do Nothing
                } // else ..
            }
            return enumerator;
		} // processData

		///
		/// processENUM
		///
		/// 	assuming we are in a case of ENUM ... and we should continue reading the
		/// 	stream and finish off to the enumerate device method the client objects for
		/// 	the type of mutation requested
		///	
        /// <summary> 
        /// Process the enumeration request and add data to the hash table, kind of a doozy
        /// </summary>
        /// <param name="oneLine">String containing the data</param>
        /// <param name="inputStream">StreamReader object</param>
        /// <param name="clientAddress">IP string</param>
		/// <returns>ClientEnumerator</returns>
		/// <remarks>
		/// processENUM is invoked with an incoming request on the EnumerationMonitor socket. ENUM DEVICE information,
		/// as well as ENUM DEVICE with numerous ( 0 .. n ) device changes/requests is handled here.  The structure of
		/// the responses works as follows:
		/// 
		/// STRING = STRING + device1
		/// STRING = STRING + device2   ... and so on
		/// 
		/// Imagine the client and server clocks are unsynchronized (aka many systems) .. if the reply is very fast from
		/// the server, the client must be certain that the response is indeed the data it needs, as opposed to other
		/// previous or out of sequence stale data, and it must do so by parsing the response, if the entire response
		/// is not received, the client must not service the request, it will timeout and attempt to recover on its own.
		/// 
		/// </remarks>
        private ClientEnumerator ProcessENUM(string oneLine, StreamReader inputStream, 
                                    string clientAddress) 
		{
            ClientEnumerator cEnum = null;
            StringBuilder responseBuf = new StringBuilder();  // master list of devices to send
            StringBuilder res  = new StringBuilder();
            string printerNameLine  = null;
            string driverNameLine  = null;
            string portNameLine  = null;

			// "ENUM DEVICE" leaves "DEVICE" after the prefix is removed.
			oneLine = oneLine.Substring("ENUM".Length).Trim();
			try 
            {
				if (0 == string.Compare(oneLine, "DEVICE", true)) 
                {
					// Plain ENUM DEVICE, find all devices and send them back.

					res.Append("Response:Enumerate" + CRLF);
					oneLine = inputStream.ReadLine();

                    // The loop can be faster or slower depending on attributes to ignore
					while (null != oneLine && 0 < oneLine.Trim().Length) 
                    {
						// Get one line into offset 0 of the device info array.  If we
						// have anything to read, then subsequent lines are attributes
						// to be read to 'item'

						DebugOutput.WriteLine(oneLine.Trim(), 
                            DebugOutput.DEBUG_LEVEL_MINIMAL);
                        
						// if null or spaces, empty dev info enum done .. will do very
						// ..cleanly separate device enumerations - automatically..
						// ok, looks like the enum is over
						if (0 == string.Compare(oneLine, "ENUM DEVICE", true)) 
                        {
                            res.Append("end" + CRLF + "Response:Enumerate" + CRLF);
						} 
                        else 
                        {
                            res.Append(oneLine.Trim() + CRLF );
				
                            if (oneLine.Trim().StartsWith("PrinterName"))
                            { 
                                printerNameLine = oneLine.Trim() + CRLF;
                            } 
                            else if (oneLine.Trim().StartsWith("DriverName"))
                            { 
                                driverNameLine = oneLine.Trim() + CRLF;
                            } 
                            else if (oneLine.Trim().StartsWith("PortName"))
                            { 
                                portNameLine = oneLine.Trim() + CRLF;

                                // PortName is expected after PrinterName and DriverName; a missing
                                // earlier line appends nothing for it, and a stale one is reused
                                // from the previous device.
                                responseBuf.Append(printerNameLine).Append(driverNameLine).Append(portNameLine).Append(clientAddress); 
                                // The key includes the trailing CRLF, so lookups must use the same
                                // "PortName=...\r\n" form.
                                m_queueStatusMap[ portNameLine ] = responseBuf.ToString();
    
                                responseBuf.Remove(0, responseBuf.Length);
                            } // else if
						} // else ..
                        
						// line fetch
						oneLine = inputStream.ReadLine();
					} // while (single enum request)
                    // "finished" after the last "end" tells ClientEnumerator to stop parsing.
                    res.Append("end" + CRLF + "finished" + CRLF);
					// send the enumeration data off to the method designed to do
					// this for us .. keep it separate for any given reason in the
					// future ..			
					cEnum = SendEnumDevicesData( res, clientAddress );
				} 
                else if (0 == string.Compare(oneLine, "NODEVICE", true)) 
                {
					// just add to hash table ..
					try 
                    {
                        // NODEVICE stores a null enumeration for the client; exceptions are only
                        // logged.
                        cEnum = EnumerationData.AddEnumeration(clientAddress, null);
					} 
                    catch (Exception ex) 
                    {
						DebugOutput.WriteLine(ex.Message, DebugOutput.DEBUG_LEVEL_MINIMAL);
					} 
				}
			}
            catch (Exception e) 
            {
				DebugOutput.WriteLine(e.Message, DebugOutput.DEBUG_LEVEL_MINIMAL);
			} // catch

			DebugOutput.WriteLine("Response Buffer: " + res.ToString(), 
                DebugOutput.DEBUG_LEVEL_MINIMAL);
			res.Remove(0, res.Length);
			res = null;
			return cEnum;
		} // processENUM()
		

		//
		//  sendEnumDevicesData(..)
		//
		//   Pre:  hostName identifies the host for which we are sending a response
		//         client == Enumerated devices at client [format specification: <ENUM DEVICE .. via MDQ>
		//         queues == hashTable containing   <ClientDevice , string> pairs with string == "present"
		//         udpHost == client host
        //   Post: send the client data about the aforementioned devices
        /// <summary>
        /// Send all of the enumeration data to the clients
        /// </summary>
        /// <param name="responseBuf">The device string</param>
        /// <param name="clientAddress">IP address of the client</param>
		/// <returns>ClientEnumerator</returns>
        protected ClientEnumerator SendEnumDevicesData( StringBuilder responseBuf, string clientAddress )
        {
			ClientEnumerator cEnum = null;
			string data = null;
            if (responseBuf == null)
            {
                m_clientAddressDataString[ clientAddress + "-" + EnumerationProcessor.ENUM_DEVICE_TEXT ] = null;
			    data = null;
            }
            else
            {
                m_clientAddressDataString[ clientAddress + "-" + EnumerationProcessor.ENUM_DEVICE_TEXT ] = responseBuf.ToString();
			    data = responseBuf.ToString();
            }
			

            // If the first add yields nothing, the client is created and the add retried once; a
            // second failure returns null.
            cEnum = EnumerationData.AddEnumeration( clientAddress, data );
			if (cEnum == null)
			{
				DebugOutput.WriteLine("addEnumeration client is NULL so call createClient( .. )",
					DebugOutput.DEBUG_LEVEL_MINIMAL);
				EnumerationData.CreateClient(clientAddress);
				DebugOutput.WriteLine("After createClient(..) .. next .. addEnumeration(..) again",
					DebugOutput.DEBUG_LEVEL_MINIMAL);
				cEnum = EnumerationData.AddEnumeration(clientAddress, data);
				if (cEnum == null)
				{
					DebugOutput.WriteLine("re-addEnumeration client is still NULL - just return",
						DebugOutput.DEBUG_LEVEL_MINIMAL);
					return cEnum;
				}
				DebugOutput.WriteLine("createClient(..) successfully created the client",
					DebugOutput.DEBUG_LEVEL_MINIMAL);
            }
            return cEnum;
		} // sendEnumDevicesData(..)
		
		
		

        public void ShutDown()
        {

            // Toss old instance of ClientEnumerator so it gets cleaned up
			if (m_queueStatusMap != null) 
			{
				m_queueStatusMap.Clear();
				m_queueStatusMap = null;
			}
			if (m_clientAddressDataString != null)
            {
				    m_clientAddressDataString.Clear();
					m_clientAddressDataString = null;
			}
            if (m_devEnum != null)
            {
				m_devEnum.ShutDown(); 
				m_devEnum = null;
            }
            if (_clientEnum != null)
            {
                _clientEnum.ShutDown();
                _clientEnum = null;
            }
        }

		// Constant used to identify the ENUM DEVICE text
		protected static string ENUM_DEVICE_TEXT = "DevEnumData";

	} // class EnumerationProcessor
} // namespace
