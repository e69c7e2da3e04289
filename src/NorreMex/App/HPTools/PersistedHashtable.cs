/*
 * A Hashtable whose saved form also carries a version: its keys and values are written and read by
 * Hashtable's own serialization, and this class only adds and checks the version.
 */
namespace NorreMex.App.HPTools
{
	// PersistedHashtable - object persistence support

	using System;
	using System.Collections;
	using System.Runtime.Serialization;

	[Serializable]
	public class PersistedHashtable : Hashtable, IObjectPersistence
	{
		protected PersistedHashtable (SerializationInfo info, StreamingContext context)
			: base (info, context)

		{
			// Kept under PersistedVersion because Hashtable's own serialized data already uses the
			// name Version.
			Version version = (Version) info.GetValue ("PersistedVersion", typeof (Version));
			switch (version.ToString (2))
			{
				case "1.0":
				break;	

				default:
				string msg = String.Format ("PersistedHashtable: Version {0} is not supported.", version.ToString (2));
				throw new SerializationException (msg);
			}
		}

		public PersistedHashtable ()
		{}

		protected Version _version = new Version ("1.0.0.0");

		public Version Version
		{
			get
			{
				return _version;
			}
		}

		public override void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			info.AddValue ("PersistedVersion", Version);
			base.GetObjectData (info, context);
		}
	}
}
