using System;
using System.Collections;
using System.IO;

using NorreMex.App.HPTools;
using HPDebug = NorreMex.App.HPTools.HPDebug;

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
	/// <summary>
	/// Summary description for EnumerationData.
	/// </summary>
	[ObjectVersion("1.0.0.0")]
	public class EnumerationData
	{
		private static EnumerationPersistence m_clientEnumData;
		private static Hashtable m_clients;
		private static string m_docPath;
	
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="clients">
		/// A hashtable containing the list of added clients.
		/// </param>
		/// <param name="docPath">
		/// The document path handed to created clients.
		/// </param>
		public EnumerationData(Hashtable clients, string docPath)
		{
			// The fields are static, so each new instance replaces the client table and path for
			// every caller.
			m_clients	= clients;
			m_docPath	= docPath;

			// restore any persisted data
			System.Collections.Specialized.NameValueCollection enumPersist =
				(System.Collections.Specialized.NameValueCollection)PersistenceManager.GetObject("EnumerationPMKey");
			// Saved data is restored when present; otherwise the store starts empty.
			if(enumPersist == null)
			{
				m_clientEnumData	= new EnumerationPersistence();
			}
			else
			{
				m_clientEnumData	= new EnumerationPersistence(enumPersist);
			}
		}

		/// <summary>
		/// Method for creatring a client.
		/// </summary>
		/// <param name="address">
		/// The address for the client.
		/// </param>
		public static void CreateClient(string address)
		{
			// create the client
			ClientEnumerator client = new ClientEnumerator(address, null, m_docPath,
				Hashtable.Synchronized(new Hashtable()));
			// An existing client at the same address is replaced without notice.
			m_clients[address]	= client;
		}

		/// <summary>
		/// Method for adding enumeration packets.
		/// </summary>
		/// <param name="clientAddress">
		/// The address of the client.
		/// </param>
		/// <param name="enumData">
		///	The packets being added.
		/// </param>
		/// <returns>
		/// The client that was created as a result of receiving
		/// this specific bundle of packets.
		/// </returns>
		public static ClientEnumerator AddEnumeration(string clientAddress, string enumData)
		{
			if(clientAddress == null)
			{
				HPDebug.DebugOutput.WriteLine("clientAddress is null", HPDebug.DebugOutput.DEBUG_LEVEL_ALWAYS);

				return null;
			}
	
			// This guards the static methods when they are called before any instance has been
			// constructed.
			if(m_clientEnumData == null)
			{
				m_clientEnumData = new EnumerationPersistence();
			}

			m_clientEnumData[clientAddress]	= enumData;
	
			// persist only when m_clientEnumData is updated
			PersistenceManager.SetObject("EnumerationPMKey", m_clientEnumData);

			// The data is stored even when no client exists for the address, and a null is
			// returned in that case.
			ClientEnumerator client = (ClientEnumerator)m_clients[clientAddress];
			if(client != null)
				client.Enumerate(null);
			else
				HPDebug.DebugOutput.WriteLine("The client is null!", HPDebug.DebugOutput.DEBUG_LEVEL_ALWAYS);

			return client;
		}

		/// <summary>
		/// Gets the stored enumeration data of a client.
		/// </summary>
		/// <param name="clientAddress"></param>
		/// <returns></returns>
		public static string GetEnumeration(string clientAddress)
		{
            return GetEnumDataFromClient(clientAddress);
		}

		protected static string GetEnumDataFromClient(string clientAddress)
		{
			// This throws if no instance has been constructed and AddEnumeration has not yet been
			// called, because the store is still null.
			return m_clientEnumData[clientAddress];
		}

		/// <summary>
		/// Returns the persisted enumeration data by client address, or null when none is stored.
		/// </summary>
		public static Hashtable RestoreSavedData()
		{
			// The data is stored as a name/value collection.
			System.Collections.Specialized.NameValueCollection enumPersist =
				(System.Collections.Specialized.NameValueCollection)PersistenceManager.GetObject("EnumerationPMKey");
			Hashtable saved = null;
			if(enumPersist != null)
			{
				saved = new Hashtable();
				foreach(string clientAddress in enumPersist)
				{
					saved[clientAddress] = enumPersist[clientAddress];
				}
			}
			return saved;
		}

		/// <summary>
		/// Private method for reading the data from a file.
		/// </summary>
		/// <param name="fileName">
		/// The name of the file.
		/// </param>
		/// <returns>
		/// The contents of the file passed in.
		/// </returns>
		protected static string GetEnumDataFromFile(string fileName)
		{
			StreamReader sr = null;
			string allData	= null;

			try
			{
				sr = new StreamReader(fileName);
				allData	= sr.ReadToEnd();
			}
			catch(Exception exception)
			{
				HPDebug.DebugOutput.WriteLine("EnumerationData.GetEnumDataFromFile(), exception: " + exception.Message, HPDebug.DebugOutput.DEBUG_LEVEL_ALWAYS);
				// The exception is rethrown after logging, and the finally block still closes the
				// reader.
				throw exception;
			}
			finally
			{
				if(sr != null)
				{
					sr.Close();
				}
			}

			return allData;
		}

		public static StreamReader GetEnumStreamFromFile(string fileName)
		{
			StreamReader sr = null;

			try
			{
				sr = new StreamReader(fileName);
			}
			catch(Exception exception)
			{
				HPDebug.DebugOutput.WriteLine("EnumerationData.GetEnumStreamFromFile(), exception: " + exception.Message, HPDebug.DebugOutput.DEBUG_LEVEL_ALWAYS);
			}

			return sr;
		}
	}
}
