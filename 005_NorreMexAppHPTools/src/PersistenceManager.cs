using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Collections;
using System.IO;
using System.Text;

namespace NorreMex.App.HPTools
{

	/// <summary>	
	/// PeristenceManager contains methods to get and set persisted data.
	/// </summary>
	public class PersistenceManager
	{

		public object this [string key]
		{
			get
			{
				lock (this)
				{
					Hashtable persistenceObject = GetPersistenceObject (null);

					if (persistenceObject != null)
					{
						return persistenceObject [key];
					}
					else
					{
						return null;
					}
				}
			}
			set
			{
				lock (this)
				{
					Hashtable persistenceObject = GetPersistenceObject (null);

					if (persistenceObject == null)
					{
						persistenceObject = new Hashtable ();
					}

					persistenceObject [key] = value;
					SetPersistenceObject (null, persistenceObject);
				}
			}
		}

		public object this [string devicePort, string key]
		{
			get
			{
				lock (this)
				{
					Hashtable persistenceObject = GetPersistenceObject (devicePort);

					if (persistenceObject != null)
					{
						return persistenceObject [key];
					}
					else
					{
						return null;
					}
				}
			}
			set
			{
				lock (this)
				{
					Hashtable persistenceObject = GetPersistenceObject (devicePort);

					if (persistenceObject == null)
					{
						persistenceObject = new Hashtable ();
					}

					persistenceObject [key] = value;
					SetPersistenceObject (devicePort, persistenceObject);
				}
			}
		}

		public static void SetObject (string key, IObjectPersistence obj)
		{
			Hashtable persistenceObject = GetPersistenceObject (null);

			if (persistenceObject == null)
			{
				persistenceObject = new Hashtable ();
			}

			persistenceObject [key] = obj;
			SetPersistenceObject (null, persistenceObject);
		}

		public static IObjectPersistence GetObject (string devicePort, string key)
		{
			Hashtable persistenceObject = GetPersistenceObject (devicePort);

			if (persistenceObject != null)
			{
				return (IObjectPersistence) persistenceObject [key];
			}
			else
			{
				return null;
			}
		}
		public static void SetObject (string devicePort, string key, IObjectPersistence obj)
		{
			Hashtable persistenceObject = GetPersistenceObject (devicePort);

			if (persistenceObject == null)
			{
				persistenceObject = new Hashtable ();
			}

			persistenceObject [key] = obj;
			SetPersistenceObject (devicePort, persistenceObject);
		}
		public static IObjectPersistence GetObject (string key)
		{
			Hashtable persistenceObject = GetPersistenceObject (null);

			if (persistenceObject != null)
			{
				return (IObjectPersistence) persistenceObject [key];
			}
			else
			{
				return null;
			}
		}


		protected static Hashtable GetPersistenceObject (string devicePort)
		{
			SoapFormatter soapformatter = new SoapFormatter ();
			Stream reader = null;
			Hashtable rtnVal = null;

			try
			{
				// Open the file and read it back.
				StringBuilder sb = new StringBuilder (Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData));
				sb.Append (@"\MellaDor");

				if (!Directory.Exists (sb.ToString ()))
				{
					sb = CreatePersistenceDirectory ();
				}
				else
				{
					sb.Append (@"\ToolboxFX\Settings");
				}

				string appname = (string) Preferences.GetValue ("AppName");

				if (devicePort == null)
				{
					sb.Append (@"\" + appname + @"_Storage.bin");
				}
				else
				{
					sb.Append (@"\" + appname + @"_" + devicePort.Replace ('.', '_') + @"_Storage.bin");
				}

				reader = new FileStream (sb.ToString (), FileMode.Open, FileAccess.Read, FileShare.Read);
				if ((reader as Stream) != null)
				{
					if (reader.CanRead)
					{
						rtnVal = (Hashtable) soapformatter.Deserialize (reader);
					}
				}
			}
			catch (SerializationException seEx)
			{
				HPDebug.DebugOutput.WriteLine ("Persistance Deserialization Error: " + seEx.Message, (int)HPDebug.HPLevels.HPLevelError);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine ("Persistance Error: {0}" + ex.Message, (int)HPDebug.HPLevels.HPLevelError);
			}
			finally
			{
				if ((reader as Stream) != null)
				{
					reader.Close ();
				}
			}

			return rtnVal;
		}

		protected static void SetPersistenceObject (string devicePort, Hashtable obj)
		{
			SoapFormatter soapformatter = new SoapFormatter ();
			Stream writer = null;

			try
			{
				StringBuilder sb = new StringBuilder (Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData));
				sb.Append (@"\MellaDor");

				if (!Directory.Exists (sb.ToString ()))
				{
					sb = CreatePersistenceDirectory ();
				}
				else
				{
					sb.Append (@"\ToolboxFX");

					if (!Directory.Exists (sb.ToString ()))
					{
						sb = CreatePersistenceDirectory ();
					}
					else
					{
						sb.Append (@"\Settings");

						if (!Directory.Exists (sb.ToString ()))
						{
							sb = CreatePersistenceDirectory ();
						}
					}
				}

				string appname = (string) Preferences.GetValue ("AppName");

				if (devicePort == null)
				{
					sb.Append (@"\" + appname + @"_Storage.bin");
				}
				else
				{
					sb.Append (@"\" + appname + @"_" + devicePort.Replace ('.', '_') + @"_Storage.bin");
				}

				writer = new FileStream (sb.ToString (), FileMode.Create, FileAccess.Write, FileShare.None);
				if ((writer as Stream) != null)
				{
					soapformatter.Serialize (writer, obj);
				}
			}
			catch (SerializationException seEx)
			{
				HPDebug.DebugOutput.WriteLine ("Persistance Serialization Error: " + seEx.Message, (int)HPDebug.HPLevels.HPLevelError);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine ("Persistance Error: " + ex.Message, (int)HPDebug.HPLevels.HPLevelError);
			}
			finally
			{
				if ((writer as Stream) != null)
				{
					writer.Close ();
				}
			}
		}
		private static StringBuilder CreatePersistenceDirectory ()
		{
			StringBuilder sb = new StringBuilder (Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData));
			sb.Append (@"\MellaDor");

			if (!Directory.Exists (sb.ToString ()))
			{
				Directory.CreateDirectory (sb.ToString ());
			}

			sb.Append (@"\ToolboxFX");

			if (!Directory.Exists (sb.ToString ()))
			{
				Directory.CreateDirectory (sb.ToString ());
			}

			sb.Append (@"\Settings");

			if (!Directory.Exists (sb.ToString ()))
			{
				Directory.CreateDirectory (sb.ToString ());
			}
			return sb;
		}
	}
}
