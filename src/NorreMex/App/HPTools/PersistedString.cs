/*
 * Holds one string that is saved with a version tag and read back only for version 1.0; the
 * parameterless constructor starts it empty, while the string constructor keeps whatever it is
 * given, null included.
 */
namespace NorreMex.App.HPTools
{
	// PersistedString - support for persisted state for a simple string

	using System;
	using System.Runtime.Serialization;

	[Serializable]
	public class PersistedString : IObjectPersistence, ISerializable
	{
		protected string _str;

		public PersistedString ()
		{
			_str = string.Empty;
		}

		protected PersistedString (SerializationInfo info, StreamingContext context)
		{
			Version version = (Version) info.GetValue ("Version", typeof (Version));
			switch (version.ToString (2))
			{
				case "1.0":
				_str = info.GetString ("StringValue");
				break;

				default:
				string msg = String.Format ("PersistedString: Version {0} is not supported.", version.ToString (2));
				throw new SerializationException (msg);
			}
		}

		public PersistedString (string str)
		{
			_str = str;
		}

		public string StringValue
		{
			get
			{
				return _str;
			}
			set
			{
				_str = value;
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
				_version = value;
			}
		}

		public void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			info.AddValue ("Version", Version);
			info.AddValue ("StringValue", _str);
		}
	}
}
