using System.Xml.Serialization;
    
namespace NorreMex.App.HPTools {
	/// <summary>
	/// This class represents the XML bean used by XmlSerializer to persist the AppInit 
	/// configuration.  
	/// </summary> 
	[XmlRoot("AppInit", Namespace="", IsNullable=false)]
	public class AppInit {
        /// <summary>
        /// Modules are listed as Module elements inside LoadModules, and processing follows their
        /// order in the file.
        /// </summary>
        [XmlArrayItem("Module", typeof(AppInitModule), IsNullable=false)]
		public AppInitModule[] LoadModules;
	}//AppInit

    public class AppInitModule {
        [XmlAttribute]
		public string name;
        public string ClassName;
        /// <summary>
        /// Left null when the element is absent; modules without it start automatically when no
        /// parameter is given.
        /// </summary>
        public string StartupCmdLine;
        public string ModifyRunningOptionsPrefix;
        public string ShutdownCmdLine;
		[System.Xml.Serialization.XmlArrayItemAttribute("Dependency", typeof(string), IsNullable=false)]
		public string[] DependencyList;
        [XmlAttribute]
        public string assembly;
    }//AppInitModule
}//namespace NorreMex.App.HPTools
