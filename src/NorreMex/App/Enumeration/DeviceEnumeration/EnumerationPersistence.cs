using System;
using System.Collections.Specialized; 
using System.Runtime.Serialization;
using NorreMex.App.HPTools;
using NorreMex.App.HPTools.HPDebug;

namespace NorreMex.App.Enumeration.DeviceEnumeration
{
	/// <summary>
    /// Class used for serialization of device enumeration and mapping data
	/// </summary>
	[Serializable]
	public class EnumerationPersistence : NameValueCollection, 
		IObjectPersistence, System.Runtime.Serialization.ISerializable
	{
		protected Version _version = new Version("1.0.0.0");
		
		
		/// <summary>
		/// Initializes the object
		/// </summary>
		public EnumerationPersistence() 
			: base()
		{
		} // EnumerationPersistence()

        /// <summary>
        /// Initializes this serializable NameValueCollecton
        /// </summary>
        /// <param name="nvCollection">NameValueCollection to initialize this object</param>
        public EnumerationPersistence(NameValueCollection nvCollection)
            : base(nvCollection)
        {
        }
		
		/// <summary>
		/// Required for deserialization
		/// </summary>
		/// <param name="info">Serialized info for the object</param>
		/// <param name="context">Streaming context for the object</param>
		protected EnumerationPersistence(SerializationInfo info, StreamingContext context) 
			: base(info, context)
		{
		} // EnumerationPersistence()
		

		/// <summary>
		/// Version # by which to persist this object
		/// </summary>
        public Version Version
		{
			get
			{
				return _version;
			} // get
			set
			{
				_version = value;
			} // set
		} // Version
	}
} // namespace
