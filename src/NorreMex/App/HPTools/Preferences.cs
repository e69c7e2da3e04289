/*
 * Loads application settings into one static table shared by all code. The constructor first
 * records directory paths derived from the start path, then reads manifest.xml from the defaults
 * directory with XmlSerializer, and LoadPreferences copies the manifest's typed values, debug
 * settings, view list and dynamic assembly name into that table. GetValue and SetElement read and
 * write the table by key, and Manifest and ViewList expose what was loaded. The order matters: the
 * manifest path comes from DefaultsDirectory, so InitializePrefs must run before DynamicObj is
 * read, and the static getters are filled only once a Preferences has been constructed.
 */
namespace NorreMex.App.HPTools
{
	// Preferences - manifest support

	using System;
	using System.IO;
	using System.Collections;
	using System.Xml.Serialization;
	using System.Resources;
	using NorreMex.App.HPTools.HPDebug;


	/// <summary>
	/// This class controls the Preferences for loading, setting and reading preferences
	/// from the manifest.  The xml must serialize to the proper corresponding objects.  Otherwise it is probable that
	/// the program will encounter intermittent errors.
	/// - At startup, only the path is available...
	/// (1) After the Manifest object is deserialized, it is possible to Load the Preferences, Options
	/// and to start the Output objects for debugging, etc...
	/// 
	/// Preferences:
	/// Value of any type can be inserted into the Preferences hashtable as long as they are contained in the manifest.
	/// </summary>
	public class Preferences
	{
		#region Overloaded Constructors
       
		/// <summary>
		/// This is Primary constructor which overloads the default constructor.  It is intitiated on startup from the
		/// Main program.
		/// </summary>
		/// <param name="initialPath">The current path, passed from the startup Main program.</param>
		public Preferences (string initialPath)
		{
			InitializePrefs (initialPath);

			// Type.GetType with a name but no assembly looks only in the calling assembly and
			// mscorlib; if it finds nothing, the DynXmlType getter throws when DynamicObj reads
			// it.
			DynXmlType = Type.GetType ("NorreMex.App.HPTools.Manifest");
									
			// A read or parse failure is logged and rethrown by DynamicObj, so construction fails
			// and m_manifest is not assigned.
			m_manifest = (Manifest)DynamicObj;

			LoadPreferences ();
		}

		#endregion

		#region Manifest XML file handling members

		/// <summary>
		/// Sets the global preferences on startup together with path
		/// </summary>
		/// <param name="path">The current path which the Toolbox FX has executed from</param>
		protected void InitializePrefs (string path)
		{

			System.Text.StringBuilder pathStr = new System.Text.StringBuilder (path);

			//strip last chars if Directory separator is found
			string temp = pathStr.ToString();
			// Only one trailing separator is removed: a start path ending in tool\ becomes tool,
			// and DefaultsDirectory becomes tool\defaults.
			if (temp.EndsWith(@"\"))
			{
				int index = temp.LastIndexOf(@"\");
				pathStr.Remove(index,1);				
			}

			#region Set up Directory Default path

			SetElement("RootDirectory", pathStr.ToString());

			SetElement ("DefaultsDirectory", pathStr.ToString() + @"\defaults");			

			#endregion

			#region Set up Product path

			SetElement ("ProductsDirectory", pathStr.ToString() + @"\products");
		
			#endregion

			#region Set up Framework Products documentation path

			SetElement("FrameworkDocDirectory", pathStr.ToString() + @"\documentation");

			#endregion

		}

		/// <summary>
		/// Setting the Dyn Object Type
		/// </summary>
		protected System.Type DynXmlType
		{
			get{
				// The setter accepts null; the check is made here, on use.
				if(m_dynXmlType == null)
				{
					throw new System.NullReferenceException ("---> Preferences.DynXmlType: Dynamic XML Type is null.");
				}
				return m_dynXmlType;
			}
			set
			{
				m_dynXmlType = value;
			}
		}

		/// <summary>
		/// Deserializes the manifest from the defaults directory
		/// </summary>
		public object DynamicObj
		{
			get
			{
				// The stream is opened outside the try, so a missing manifest throws straight from
				// XmlStream without the log line; once opened, it is closed in finally whether or
				// not the XML fits the type.
				Stream xr = XmlStream;

				try
				{
					XmlSerializer xser = new XmlSerializer (DynXmlType);
					return xser.Deserialize (xr);
				}catch (Exception e)
				{
					HPDebug.DebugOutput.WriteLine ("---> Preferences.DynamicObj:  Error: " + e.Message, (int) HPDebug.HPLevels.HPLevelError);
					throw e;
				}finally
				{
					xr.Close();
				}
			}
		}

		public Stream XmlStream
		{
			get{
				// Opens a new read-only stream on each call, which the caller must close; other
				// readers may share the file.
				return new FileStream (GetValue ("DefaultsDirectory") + @"\manifest.xml", FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}

		public static Manifest Manifest
		{
			get{
				return m_manifest;
			}
		}

		public static string [] ViewList
		{
			get
			{
				return m_viewList;
			}
		}
		#endregion

		#region HashTable manipulation members

		/// <summary>
		/// value->hashtable setter
		/// </summary>
		public static void SetElement (object key, object val)
		{
			// The table is made on the first write, so setting any key ends the state in which
			// GetValue throws.
			if (m_prefs == null)
			{
				m_prefs = new Hashtable ();
			}
			m_prefs[key] = val;
		}

		/// <summary>
		/// value retriever
		/// </summary>
		public static object GetValue (object key)
		{
			if (m_prefs == null)
			{
				throw new NullReferenceException ("-> Preferences.GetValue(): Cannot get an element until at least one is set.");
			}

			// A key never set returns null rather than throwing.
			return m_prefs[key];
		}

		/// <summary>
		/// hashtable returner
		/// </summary>
		public static Hashtable PreferencesTable
		{
			get{
				if (m_prefs == null)
				{
					throw new NullReferenceException ("---> Preferences.PreferencesTable: Preference table is null.  An element must be set first.");
				}
				return m_prefs;
			}
		}

		#endregion

		#region DynManifest and Options Load/Set members

		/// <summary>
		/// Loads the preferences from the deserialized manifest
		/// </summary>
		public static void LoadPreferences ()
		{
			SetValuesToContainer ();

			SetDebugOptions ();

			// Runs after SetDebugOptions, so DebugMethods, DebugLevel and DebugObjects are already
			// in the table when DebugOutput is constructed.
			OpenDebugOutputSources ();

			SetViewList ();

			SetDynXmlAssemblyName ();


		}

		/// <summary>
		/// Sets the values after deserializing the manifest with 
		/// XmlSerializer class at runtime...Manifest.xml is required
		/// </summary>
		protected static void SetValuesToContainer ()
		{
			// Each manifest value is stored under its name, converted by GetValueType; a later
			// entry with the same name replaces the earlier one.
			foreach (ManifestValue manValue in Manifest.ValueList)
			{
				object valObj = GetValueType (manValue);
				SetElement (manValue.name, valObj);
			}
		}

		private static object GetValueType (ManifestValue manValue)
		{
			object val = null;

			// dataType is matched exactly and case-sensitively, and Parse throws on bad text
			// (double.Parse uses the current culture), which stops loading. For example, dataType
			// integer with Value 42 stores the int 42, and intPtr with 42 stores an IntPtr of 42.
			if (manValue.dataType.Equals ("boolean"))
			{
				val = bool.Parse (manValue.Value);
			}else if (manValue.dataType.Equals ("double"))
			{
				val = double.Parse (manValue.Value);
			}else if (manValue.dataType.Equals ("integer"))
			{
				val = int.Parse (manValue.Value);
			}else if (manValue.dataType.Equals ("intPtr"))
			{
				val = new IntPtr (int.Parse (manValue.Value));
			}else if (manValue.dataType.Equals ("short"))
			{
				val = short.Parse (manValue.Value);
			}else if (manValue.dataType.Equals ("byte"))
			{
				val = byte.Parse (manValue.Value);
			}else if (manValue.dataType.Equals ("string"))
			{
				val =  manValue.Value;
			}else{
				// Any other dataType, such as Boolean with a capital B, is kept as text.
				val =  manValue.Value.ToString();
			}
	
			return val;
		}

		/// <summary>
		/// Sets the View list names
		/// </summary>
		protected static void SetViewList ()
		{
			m_viewList = Manifest.ViewList;
		}

		/// <summary>
		/// Sets the DynXml Assembly name
		/// </summary>
		protected static void SetDynXmlAssemblyName ()
		{
			ManifestDynamicAssemblies assemblies = Manifest.DynamicAssemblies;
			SetElement ("DynamicXmlAssembly", assemblies.DynamicXmlAssembly);
		}


		/// <summary>
		/// Sets the debugging output options
		/// </summary>
		protected static void SetDebugOptions ()
		{
			ManifestDebuggingDebugDefaults debugOptions = Manifest.Debugging.DebugDefaults;
			ManifestDebuggingDebugMethods debugMethods  = Manifest.Debugging.DebugMethods;
			ManifestDebuggingDebugMethodsDebugMethod [] method = debugMethods.DebugMethod;

			// Debug is a comma list of method types, split without trimming. Each type is matched
			// against the DebugMethod entries, and the first match's value goes into the same
			// position of debugObjects; a type with no entry leaves null there. For Debug
			// file,console with only a console=c entry, debugObjects is null then c; with file,
			// console the leading space stops console from matching.
			string [] debugMethodTypes = debugOptions.Debug.Split (',');
			int debugLevel = debugOptions.DebugLevel;
			string [] debugObjects = new string [debugMethodTypes.Length];

			int idx = 0;
			foreach (string str in debugMethodTypes)
			{	
				for (int j=0; j<method.Length; j++)
				{
					string type = method [j].type;
					string val = method [j].Value;

					if (str.Equals (type))
					{
						debugObjects [idx] = val;
						break;
					}
				}
				idx ++;
			}
			SetElement ("DebugMethods", debugMethodTypes);
			SetElement ("DebugLevel", debugLevel);
			SetElement ("DebugObjects", debugObjects);
		}


		/// <summary>
		/// Open all debug output sources
		/// </summary>
		protected static void OpenDebugOutputSources ()
		{
			new DebugOutput ("Debug Output");

		}

		#endregion

		#region Property Members

		/// <summary>
		/// The type the manifest xml is deserialized into
		/// </summary>
		protected System.Type m_dynXmlType;
		/// <summary>
		/// When this is constructed it will set the static value
		/// This is a property of the actual hashtable of all preferences
		/// </summary>
		protected static Hashtable m_prefs;

		/// <summary>
		/// When this is constructed it will set the static value
		/// This is a property of the actual manifest class after the XmlSerializer 
		/// is executed
		/// </summary>
		protected static Manifest m_manifest;

		/// <summary>
		/// Dynamic list of views found in the Manifest
		/// </summary>
		protected static String[] m_viewList = null;

		#endregion

	}
}
