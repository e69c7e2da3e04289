/*
 * Keeps a CultureInfo so it can be saved with a version tag and restored. A new instance starts
 * with the culture of the thread that creates it, and GetObjectData and the deserialization
 * constructor use the same two names, Version and CultureInfo.
 */
namespace NorreMex.App.HPTools
{
	// Support for persisted state for the current culture

	using System;
	using System.Globalization;
	using System.Runtime.Serialization;

	[Serializable]
	public class PersistedCultureInfo : IObjectPersistence, ISerializable
	{
		protected CultureInfo _cultureInfo;

		protected Version _version = new Version ("1.0.0.0");

		public PersistedCultureInfo () : base ()
		{
			// The culture is taken once, at construction; a later change to the thread's culture
			// is not followed.
			_cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
		}

		protected PersistedCultureInfo (SerializationInfo info, StreamingContext context)
		{
			Version version = (Version) info.GetValue ("Version", typeof (Version));
			switch (version.ToString (2))
			{
				case "1.0":
				_cultureInfo = (CultureInfo) info.GetValue ("CultureInfo", typeof (CultureInfo));
				break;

				default:
				string msg = String.Format ("PersistedCultureInfo: Version {0} is not supported.", version.ToString (2));
				throw new SerializationException (msg);
			}
		}

		public CultureInfo CurrentCulture
		{
			get
			{
				return _cultureInfo;
			}
			set
			{
				_cultureInfo = value;
			}
		}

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
			info.AddValue ("CultureInfo", _cultureInfo);
		}
	}
}
