/*
 * Wraps an ArrayList so it can be saved and read back with a version tag: GetObjectData writes the
 * version and a plain copy of the items, and the deserialization constructor checks the version
 * before adding the items back.
 */
namespace NorreMex.App.HPTools
{
	// PersistedArrayList - object persistence support

	using System;
	using System.Runtime.Serialization;
	using System.Collections;

	[Serializable]
	public class PersistedArrayList : ArrayList, IObjectPersistence, ISerializable
	{
		protected PersistedArrayList (SerializationInfo info, StreamingContext context)
		{
			Version version = (Version) info.GetValue ("Version", typeof (Version));
			switch (version.ToString (2))
			{
				case "1.0":
				AddRange ((ICollection) info.GetValue ("ArrayList", typeof (ArrayList)));
				break;

				default:
				string msg = String.Format ("PersistedArrayList: Version {0} is not supported.", version.ToString (2));
				throw new SerializationException (msg);

			}
		}
		public PersistedArrayList () : base ()
		{}

		protected Version _version = new Version ("1.0.0.0");

		public Version Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

		public void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			info.AddValue ("Version", Version);
			info.AddValue ("ArrayList", new ArrayList (this));
		}

	}
}
