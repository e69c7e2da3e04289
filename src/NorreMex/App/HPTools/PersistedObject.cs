/*
 * A key-to-object table with string keys; a key never set reads as null, and setting a key again
 * replaces its value.
 */
namespace NorreMex.App.HPTools
{
	// Support for persisted state used for associating user data with a device

	using System;
	using System.Collections;

	[Serializable]
	public class PersistedObject
	{
		private Hashtable m_persist;

		public PersistedObject ()
		{
			m_persist = new Hashtable ();	
		}

		public object this[string key]
		{
			get
			{
				return m_persist[key];
			}
			set
			{
				m_persist[key] = value;
			}
		}
	}
}
