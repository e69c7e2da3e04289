/*
 * Holds one bool that is saved with a version tag and read back only when that tag's major.minor
 * is 1.0; any other version throws a SerializationException.
 */
namespace NorreMex.App.HPTools
{
	// PersistedBoolean - support for persisted state for a Boolean

	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public class PersistedBoolean : IObjectPersistence, ISerializable
	{
		protected bool _boolean;

		public PersistedBoolean (bool boolean)
		{
			_boolean = boolean;
		}

		protected PersistedBoolean (SerializationInfo info, StreamingContext context)
		{
			Version version = (Version) info.GetValue ("Version", typeof (Version));
			switch (version.ToString (2))
			{
				case "1.0":
				_boolean = info.GetBoolean ("BooleanValue");
				break;

				default:
				string msg = String.Format ("PersistedBoolean: Version {0} is not supported.", version.ToString (2));
				throw new SerializationException (msg);
			}
		}


		public bool BooleanValue
		{
			get
			{
				return _boolean;
			}
			set
			{
				_boolean = value;
			}
		}

		protected Version _version = new Version ("1.0.0.0");

		public Version Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version  = value;
			}
		}

		public void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			info.AddValue ("Version", Version);
			info.AddValue ("BooleanValue", _boolean);
		}
	}
}
