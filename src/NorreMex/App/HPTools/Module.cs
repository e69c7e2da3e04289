using System;
using NorreMex.App.HPTools;
using System.Collections;
using System.Reflection;
using NorreMex.App.HPTools.HPDebug;
using System.Runtime.InteropServices;
using System.Diagnostics;
namespace NorreMex.App.HPTools{

    /// <summary>
    /// Created by the StartupModuleManager/Configurator to hold status information about a 
    /// given module.
    /// </summary>
    internal class Module{
        //IModifyRunningOptions and IStartupModule
        private Object _theModule;
        private ModuleStatus _moduleStatus;
        private Hashtable _loadedModules;
        /// <summary>
        /// Default base constructor.
        /// </summary>
        /// <param name="loadedModules"></param>
        public Module(Hashtable loadedModules){
            // The table is shared with the dependency processing that built it; the indexer reads
            // dependency objects by module name from it.
            _loadedModules = loadedModules;
            _moduleStatus = ModuleStatus.Stopped;
        }//Module()


        /// <summary>
        /// Returns the dependency object stored under key, or null when that name was not among the
        /// dependencies.
        /// </summary>
        public Object this[string key] {
            get { 
                return this._loadedModules[key]; 
            }
            
        }//ithis


        /// <summary>
        /// Returns the {@link IStartupModule} object held by the status object.  
        /// Will be <code>null</code> if the underlying module is stopped.
        /// </summary>
        /// <returns></returns>
        public IStartupModule StartupModule {
            get { 
                return (IStartupModule)_theModule; 
            }
        }//StartupModule()


        /// <summary>
        /// Holds the status of the running module.  If the status of the module
        /// is {@link ModuleStatus.Stopped}, the underlying module is unloaded.  
        /// When trying to get the underlying module, a check is made to make sure
        /// the module hasn't been disposed.  If so, the module status is set to 
        /// {@link ModuleStatus.Stopped} automatically.
        /// </summary>
        public ModuleStatus Status{
            get{
                // Reading Status has a side effect: a module that disposed itself is shut down
                // here, so callers see Stopped and the instance is released.
                if(_theModule != null && ((IStartupModule)_theModule).ModuleDisposed){
                    ShutDownModule();
                }
                return _moduleStatus;
            }
        }//getStatus.


        /// <summary>
        /// Initializes and starts the underlying module.
        /// </summary>
        /// <param name="module"></param>
        public void InitModule(AppInitModule module){
            Assembly theModuleAssembly = System.Reflection.Assembly.Load(module.assembly);
            Type moduleType = theModuleAssembly.GetType(module.ClassName);

            // The class must have a public parameterless constructor and implement IStartupModule,
            // otherwise the cast below throws.
            _theModule = Activator.CreateInstance(moduleType);
            ((IStartupModule)_theModule).InitializeModule(_loadedModules);
            _moduleStatus = ModuleStatus.Running;
            // Runs a full collection and working-set trim on every start, so starting many modules
            // in a row pays that cost each time.
            RefreshMemory();
        }//InitModule()


        /// <summary>
        /// If the underlying module is stopped, an {@link IModifyRunningOptions} instance
        /// of the module is created and its {@link IModifyRunningOptions.StartIfStopped} property 
        /// is checked to see if the module should be started.  Else, this method just returns <code>false</code>.  
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        public bool StartModule(AppInitModule module){
            // Only asks a stopped module; a running one always gets false, and the caller then
            // only modifies its options.
            if (_moduleStatus == ModuleStatus.Stopped){
                try{
                    Assembly theModuleAssembly = System.Reflection.Assembly.Load(module.assembly);
                    Type moduleType = theModuleAssembly.GetType(module.ClassName);
                    // A throwaway instance is created just to read StartIfStopped; it is never
                    // initialized and is left for the collector.
                    IModifyRunningOptions imro = (IModifyRunningOptions) Activator.CreateInstance(moduleType);
                    if (imro.StartIfStopped){
                        return true;
                    }
                } catch(Exception e){
                    DebugOutput.WriteLine("Module.StartModule(), {0}", 
                        3, 
                        e.Message);
                }//Got an error from the call StartIfStopped().  Just return false.
            }

            return false;
        }//StartModule()


        /// <summary>
        /// If the underlying module is running and if it is an {@link IModifyRunningOptions}
        /// module, the {@link IModifyRunningOptions.ModifyRunningOptions(string[] args)} method 
        /// is called to modify the running options as required.  Else, this method just returns.  
        /// </summary>
        /// <param name="args"></param>
        public void ModifyRunningModule(string[] args){
            if(_theModule is IModifyRunningOptions){
                ((IModifyRunningOptions)_theModule).ModifyRunningOptions(args);
            }
        }//ModifyRunningModule()


        /// <summary>
        /// If the underlying module is running, it is shut down and each references to the
        /// module are cleared allowing the memory to be garbage collected.  Also, the status 
        /// is modified to {@link ModuleStatus.Stopped} and the memory of the program is refreshed.
        /// </summary>
        public void ShutDownModule(){
            // Skips ShutDown when the module already disposed itself, so ShutDown is not called
            // twice on the same instance.
            if(_theModule != null && !((IStartupModule)_theModule).ModuleDisposed){
                ((IStartupModule)_theModule).ShutDown();
            }

            // Clearing the reference lets the collection in RefreshMemory reclaim the module.
            _theModule = null;
            _moduleStatus = ModuleStatus.Stopped;
            RefreshMemory();
        }//ShutDownModule()


        [DllImport("kernel32.dll")]
        static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, 
            int maximumWorkingSetSize);


        /// <summary>
        /// Refreshes the memory after module changes.  If the operating is Windows NT,
        /// we also call the function to clean up after memory used in the process is no
        /// longer claimed by the process.
        /// </summary>
        protected void RefreshMemory(){
            // The preferences must hold IntPtr values for both keys; a missing key or another type
            // makes the cast throw before the try block below.
            int minWorkingSet = ((IntPtr) (Preferences.GetValue("MinWorkingSet"))).ToInt32();
            int maxWorkingSet = ((IntPtr) (Preferences.GetValue("MaxWorkingSet"))).ToInt32();

            try{
                // Finalizers are awaited so memory they free is gone before the working set is
                // trimmed.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                //Call-out to Windows NT to reset it's working set.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT){
                    // Passing the configured minimum and maximum asks Windows to trim the working
                    // set; failures are only logged at level 3.
                    SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, minWorkingSet, maxWorkingSet);
                }
            } catch(Exception e){
                DebugOutput.WriteLine("FrameworkUIForm.RefreshMemory(): {0}", 
                    3, 
                    e.Message);
            }
        }//RefreshMemory()
    }//class Module
}//namespace NorreMex.App.HPTools
