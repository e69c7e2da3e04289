/*
 * Maps the Manifest XML document onto public fields for XmlSerializer. The document holds a
 * debugging section with defaults and debug methods, a list of named, typed values, a list of view
 * names, and the dynamic assembly setting. Element and attribute names follow the field names
 * unless an attribute renames them.
 */
using System.Xml;
using System.Xml.Serialization;


namespace NorreMex.App.HPTools {
	/// <summary>
	/// Used to create the runtime environment for tfx.  
	/// </summary>
	[XmlRoot("Manifest", Namespace="", IsNullable=false)]
	public class Manifest {
		public ManifestDebugging Debugging;
		[XmlArrayItem("Value", typeof(ManifestValue), IsNullable=false)]
		public ManifestValue[] ValueList;
		[System.Xml.Serialization.XmlArrayItemAttribute("Name", typeof(string), IsNullable=false)]
		public string[] ViewList;
		public ManifestDynamicAssemblies DynamicAssemblies;
	}//class Manifest
    

	public class ManifestDebugging {
		public ManifestDebuggingDebugDefaults DebugDefaults;
		public ManifestDebuggingDebugMethods DebugMethods;
	}//ManifestDebugging

	public class ManifestDebuggingDebugDefaults {
		public string Debug;
		/// <summary>
		/// Held as sbyte, so the XML text must be an integer from -128 to 127 or deserialization
		/// fails.
		/// </summary>
		public sbyte DebugLevel;
	}//ManifestDebuggingDebugDefaults


	public class ManifestDynamicAssemblies {
	    public string DynamicXmlAssembly;
	}//ManifestDynamicAssemblies

	/// <summary>
	/// name and dataType are read as attributes and the element's text as Value. All three stay
	/// strings, and nothing here converts Value according to dataType.
	/// </summary>
	public class ManifestValue {
		[XmlAttribute]
		public string name;
		[XmlAttribute]
		public string dataType;
		[XmlText]
		public string Value;
	}//ManifestValue

	//////// Support Classes
	public class ManifestDebuggingDebugMethodsOFF {}

	public class ManifestDebuggingDebugMethodsDebugMethod {
		[XmlAttribute]
		public string type;
		[XmlText]
		public string Value;
	}//ManifestDebuggingDebugMethodsDebugMethod

	public class ManifestDebuggingDebugMethods {
		/// <summary>
		/// With XmlElement and no array wrapper, each DebugMethod element sits directly inside
		/// DebugMethods. An empty OFF element yields a non-null OFF object.
		/// </summary>
		[XmlElement("DebugMethod", typeof(ManifestDebuggingDebugMethodsDebugMethod))] 
		public ManifestDebuggingDebugMethodsDebugMethod[] DebugMethod;
		public ManifestDebuggingDebugMethodsOFF OFF;
	}//ManifestDebuggingDebugMethods
}//namespace NorreMex.App.HPTools
