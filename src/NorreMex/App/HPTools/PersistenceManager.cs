/*
 * Stores named objects in per-application files on disk, one shared file and one for each device
 * port. Every read or write reloads the whole table from its file with the SOAP formatter, and
 * every write changes one key and then rewrites the whole file, so the last writer of a file wins.
 * A table that cannot be read comes back null, which makes reads return null and writes do
 * nothing, leaving that file as it is. Only types allowed by StorageBinder are built while
 * reading.
 */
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

		/// <summary>
		/// Reads and writes the shared file; a missing file or a missing key both read as null.
		/// </summary>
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
				// The load and the rewrite run under this instance's lock, so two callers on the
				// same manager cannot interleave their load and save.
				lock (this)
				{
					Hashtable persistenceObject = GetPersistenceObject (null);

					if (persistenceObject == null)
					{
						// The file is there but could not be read: it is kept, not replaced.
						return;
					}

					persistenceObject [key] = value;
					SetPersistenceObject (null, persistenceObject);
				}
			}
		}

		/// <summary>
		/// Same as the one-key indexer, but on the file for devicePort; dots in the port become
		/// underscores in the file name.
		/// </summary>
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
						// The file is there but could not be read: it is kept, not replaced.
						return;
					}

					persistenceObject [key] = value;
					SetPersistenceObject (devicePort, persistenceObject);
				}
			}
		}

		/// <summary>
		/// Unlike the indexers, these static methods take no lock; each call still loads, changes
		/// and rewrites the whole shared file.
		/// </summary>
		public static void SetObject (string key, IObjectPersistence obj)
		{
			Hashtable persistenceObject = GetPersistenceObject (null);

			if (persistenceObject == null)
			{
				// The file is there but could not be read: it is kept, not replaced.
				return;
			}

			persistenceObject [key] = obj;
			SetPersistenceObject (null, persistenceObject);
		}

		public static IObjectPersistence GetObject (string devicePort, string key)
		{
			Hashtable persistenceObject = GetPersistenceObject (devicePort);

			if (persistenceObject != null)
			{
				// The cast throws InvalidCastException if the key holds a non-null value not
				// implementing IObjectPersistence, such as one set through an indexer.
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
				// The file is there but could not be read: it is kept, not replaced.
				return;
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


		/// <summary>
		/// Builds the file path and deserializes the file. When the base folder is missing, all
		/// three folders are made first; when only a subfolder is missing, the open fails with
		/// DirectoryNotFoundException and an empty table is returned without making it.
		/// </summary>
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

				// With AppName App and port a.b the file is App_a_b_Storage.bin; with no port it
				// is App_Storage.bin.
				if (devicePort == null)
				{
					sb.Append (@"\" + appname + @"_Storage.bin");
				}
				else
				{
					sb.Append (@"\" + appname + @"_" + devicePort.Replace ('.', '_') + @"_Storage.bin");
				}

				reader = new FileStream (sb.ToString (), FileMode.Open, FileAccess.Read, FileShare.Read);
				if (reader != null)
				{
					if (reader.CanRead)
					{
						// The binder refuses any type outside the allowed set, which surfaces as
						// the SerializationException caught below.
						soapformatter.Binder = new StorageBinder ();
						rtnVal = (Hashtable) soapformatter.Deserialize (reader);
					}
				}
			}
			catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
			{
				// Nothing is stored yet: an empty table, which a setter starts the file with.
				rtnVal = new Hashtable ();
			}
			catch (SerializationException seEx)
			{
				// A damaged or refused file leaves rtnVal null, which the callers take as a sign
				// not to overwrite the file.
				HPDebug.DebugOutput.WriteLine ("Persistance Deserialization Error: " + seEx.Message, (int)HPDebug.HPLevels.HPLevelError);
			}
			catch (Exception ex)
			{
				HPDebug.DebugOutput.WriteLine ("Persistance Error: {0}" + ex.Message, (int)HPDebug.HPLevels.HPLevelError);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close ();
				}
			}

			return rtnVal;
		}

		/// <summary>
		/// Unlike the reader, this makes any missing folder on the path, then replaces the whole
		/// file with obj.
		/// </summary>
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

				// FileMode.Create truncates an existing file, and FileShare.None keeps other
				// readers out until Close.
				writer = new FileStream (sb.ToString (), FileMode.Create, FileAccess.Write, FileShare.None);
				if (writer != null)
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
				if (writer != null)
				{
					writer.Close ();
				}
			}
		}
		/// <summary>
		/// Makes each of the three nested folders that is missing and returns the full settings
		/// folder path, to which callers append the file name.
		/// </summary>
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

		/// <summary>
		/// A storage file may name only the persisted classes of the program and the framework's
		/// plain value, collection and culture types; any other class in it is not built.
		/// </summary>
		private class StorageBinder : SerializationBinder
		{
			/// <summary>
			/// typeName and assemblyName come from the file; GetType with true throws when the type
			/// cannot be found, so an unknown type also fails the read.
			/// </summary>
			public override Type BindToType (string assemblyName, string typeName)
			{
				Type type = Type.GetType (typeName + ", " + assemblyName, true);
				// A type is plain when its namespace is exactly one of these four and it is
				// neither a delegate nor the holder used to serialize delegates; any other type
				// must implement IObjectPersistence.
				bool plain = Array.IndexOf (new string[] { "System", "System.Collections", "System.Collections.Specialized", "System.Globalization" }, type.Namespace) != -1
					&& !typeof (Delegate).IsAssignableFrom (type) && type.FullName != "System.DelegateSerializationHolder";

				if (!plain && !typeof (IObjectPersistence).IsAssignableFrom (type))
				{
					throw new SerializationException ("Persistance: " + typeName + " is not a stored type.");
				}
				return type;
			}
		}
	}
}
