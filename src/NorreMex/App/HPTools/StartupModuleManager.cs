using System;
using System.IO;
using System.Collections;
using System.Xml.Serialization;
using System.Reflection;
using NorreMex.App.HPTools.HPDebug;

namespace NorreMex.App.HPTools{
    /// <summary>
    /// This class controls the execution context of the system by starting and shutting down 
    /// system modules.  This class reads the AppInit.xml file to figure out what is the context 
    /// of a given system and how to maintain that context.  Each module is represented by an
    /// {@link AppInitModule}, which holds the basic information on a given module to start / restart 
    /// it as necessary.
    /// </summary>
    public class StartupModuleManager{
        private Type _xmlType;
        private AppInit _appModules;
        private string _xmlPath;

        //The key of the table will be the unique name of the module.
        private Hashtable _modules;


        /// <summary>
        /// Modules are kept by name for the life of the manager, so a stopped module keeps its
        /// entry and can be restarted.
        /// </summary>
        public StartupModuleManager() {
            _modules = new Hashtable();
        }//StartupModuleManager()


        /// <summary>
        /// This method reads through the modules represented in the AppInit.xml file and decides what to do 
        /// with them.  If the module matchs the specific argument provided, it is either started or shut down.
        /// If <em>param</em> and the command line parameter for a given module is <code>null</code>, the module is 
        /// automatically started.
        /// 
        /// Any changes to the way modules are started must be implemented here.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="args"></param>
        /// <see cref="AppInitModule"/>
        public void ProcessStartupModules(string param, string[] args){
            // The file is re-read on every call, so edits to AppInit.xml take effect on the next
            // command-line parameter.
            _xmlPath = ((string)Preferences.GetValue("RootDirectory")) + "\\" + "AppInit.xml";
            Assembly theAssembly = System.Reflection.Assembly.Load("HPTools");
            _xmlType = theAssembly.GetType("NorreMex.App.HPTools.AppInit", true);
            // A missing or malformed file makes DynamicObj throw, and the exception is not caught
            // here.
            _appModules = (AppInit) DynamicObj; 
            foreach (AppInitModule appInitModule in _appModules.LoadModules){
                // With a parameter, each module is matched in order: exact startup match first,
                // then options prefix, then exact shutdown match; a module takes at most one
                // branch.
                if (param != null && !param.Equals(string.Empty)){
                    if ((appInitModule.StartupCmdLine != null) && (appInitModule.StartupCmdLine.Equals(param))){
                        //Start appInitModule module
                        Hashtable dependencyModules = ProcessDependencyList(appInitModule.DependencyList);
                        Module theModule = GetModule(appInitModule, dependencyModules);
                        if(theModule.Status == ModuleStatus.Stopped){
                            theModule.InitModule(appInitModule);
                        }
                    } else if((appInitModule.ModifyRunningOptionsPrefix != null) && 
                        param.StartsWith(appInitModule.ModifyRunningOptionsPrefix)){
                        //If the module is an instance of IModifyRunningOptions, see if
                        //starting it is required.
                        Hashtable dependencyModules = ProcessDependencyList(appInitModule.DependencyList);
                        Module theModule = GetModule(appInitModule, dependencyModules);

                        if (theModule.Status == ModuleStatus.Stopped && theModule.StartModule(appInitModule)){
                            theModule.InitModule(appInitModule);
                        }
                        // Options are passed even when the module stayed stopped;
                        // ModifyRunningModule then does nothing because no instance exists.
                        theModule.ModifyRunningModule(args);
                    } else if ((appInitModule.ShutdownCmdLine != null) && 
                        appInitModule.ShutdownCmdLine.Equals(param)){
                        //Shutdown appInitModule module; a module never started is not in the table,
                        //and no dependency is started for a shutdown.
                        Module theModule = (Module) _modules[appInitModule.name];
                        if(theModule != null && theModule.Status == ModuleStatus.Running){
                            theModule.ShutDownModule();
                        }
                    }
                }else if (appInitModule.StartupCmdLine == null){
                    Hashtable dependencyModules = ProcessDependencyList(appInitModule.DependencyList);
                    Module theModule = GetModule(appInitModule, dependencyModules);
                    if(theModule.Status == ModuleStatus.Stopped){
                        theModule.InitModule(appInitModule);
                    } else {
                        theModule.ModifyRunningModule(args);
                    }
                }//(param != null && !param.Equals(String.Empty))
            }//foreach AppInitModule
        }//ProcessStartupModules()


        /// <summary>
        /// Finds a given module in the list of running modules.  If the module is not running, 
        /// it is added to the list of modules and returned.  If found in the list of running 
        /// modules, it is returned.
        /// </summary>
        /// <param name="appInitModule"></param>
        /// <param name="dependencyModules"></param>
        /// <returns></returns>
        private Module GetModule(AppInitModule appInitModule, Hashtable dependencyModules){
            Module theModule = null;

            // The dependency table is used only when the entry is first created; later calls
            // ignore the table passed in.
            if(!_modules.ContainsKey(appInitModule.name)){
                theModule = new Module(dependencyModules);
                _modules.Add(appInitModule.name, theModule);
            } else {
                theModule = (Module) _modules[appInitModule.name];
            }
            
            return theModule;
        }//GetModule()


        /// <summary>
        /// Shuts down all of the modules of this program.  
        /// </summary>
        public void Shutdown() {
            // Stops every known module in hash order, not in dependency order, so a dependency may
            // stop before a module that uses it.
            foreach (Object name in _modules.Keys){
                Module module = (Module)_modules[name];
                module.ShutDownModule();
            }
        }//Shutdown()


        /// <summary>
        /// Deserializes the AppInit.xml file into an object.
        /// </summary>
        protected object DynamicObj {
            get {
                Stream reader = XmlStream;
                try{
                    XmlSerializer serializer = new XmlSerializer(_xmlType);
                    return serializer.Deserialize(reader);
                } catch(Exception e) {
                    DebugOutput.WriteLine("---> Device.DynamicObj:  Error: " + e.Message, DebugOutput.DEBUG_LEVEL_ALWAYS);
                    // Rethrowing with throw e resets the stack trace to this getter.
                    throw e;
                } finally {
                    // The file stream is closed whether deserialization succeeds or fails.
                    reader.Close();
                }
            }//get
        }//DynamicObj()


        /// <summary>
        /// Returns a read-only stream for the AppInit.xml file.
        /// </summary>
        protected Stream XmlStream {
            get {
                // FileShare.Read lets other readers open the file at the same time but blocks
                // writers while it is open.
                return new FileStream(_xmlPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }//get
        }//getXmlStream


        /// <summary>
        /// Looks through the list of AppInitModules and returns the module if found.  
        /// If not found, this method returns <code>null</code>.
        /// </summary>
        /// <param name="moduleName">name of module to be found.  This name is specified
        /// in the AppInit.xml file with the TAG name <em>name</em>.</param>
        /// <returns></returns>
        protected AppInitModule GetAppInitModule(string moduleName){
            foreach(AppInitModule theModule in _appModules.LoadModules){
                // Names are compared case-sensitively; the first module with a matching name wins.
                if(theModule.name.Equals(moduleName)){
                    return theModule;
                }
            }//for each 

            return null;
        }//getAppInitModule


        /// <summary>
        /// Processes the dependency list that specifies which modules must be started
        /// as prereqs to the specific module being loaded.  One a dependency has been
        /// started, its {@link IStartupModule} object is then added to the Hashtable
        /// of module dependencies with module's name being the key, and the module object
        /// being the value.
        /// </summary>
        /// <param name="dependencyList"></param>
        /// <returns></returns>
        protected Hashtable ProcessDependencyList(string[] dependencyList){
            Hashtable dependencyModules = null;
            if (dependencyList != null){
                dependencyModules = new Hashtable(dependencyList.Length);
                foreach (string dependency in dependencyList){
                    //If the module is already in the list of running modules, the status is just checked.
                    //If the module is not running, it is started.  The module (running or not)
                    //is added to the list of dependencies to be returned.
                    if(_modules.Contains(dependency)){
                        Module theModule = (Module)_modules[dependency];
                        AppInitModule theAppInitModule = GetAppInitModule(dependency);

                        // A stopped module that AppInit.xml no longer lists cannot be started; it
                        // is handed on as null.
                        if (theModule.Status == ModuleStatus.Stopped && theAppInitModule != null){
                            theModule.InitModule(theAppInitModule);
                        }
                        // Adding a name twice throws, so duplicate entries in one dependency list
                        // fail here.
                        dependencyModules.Add(dependency, theModule.StartupModule);
                    } else {
                        //It doesn't exist in this dependency set.  See if it exit with the next level
                        //of dependency.  
                        AppInitModule theAppInitModule = GetAppInitModule(dependency);

                        // An unknown dependency name is silently skipped and does not appear in
                        // the returned table.
                        if(theAppInitModule != null){
                            // Recursion goes depth first; a dependency cycle never reaches
                            // _modules.Add and recurses until the stack overflows.
                            Hashtable theModuleDependencies = ProcessDependencyList(theAppInitModule.DependencyList);
                            Module theModule = new Module(theModuleDependencies);
                            theModule.InitModule(theAppInitModule);
                            _modules.Add(theAppInitModule.name, theModule);
                            dependencyModules.Add(theAppInitModule.name, theModule.StartupModule);
                        }
                    }
                }
                return dependencyModules;
            } else {
                // A null dependency list yields an empty table, so callers never receive null.
                if(dependencyModules == null){
                    dependencyModules = new Hashtable();
                }
            }

            return dependencyModules;
        }//ProcessDependencyList()
    }//class StartupModuleManager
}//namespace NorreMex.App.HPTools
