/*
 * Declares shared module contracts: a running-or-stopped status, startup modules that receive a
 * hashtable of modules and can shut down, serializable objects that report a version, and modules
 * whose options change while running.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Security;
using System.Collections;

namespace NorreMex.App.HPTools
{
    public enum ModuleStatus  {
        Running,
        Stopped
    }

    public interface IStartupModule
    {
        void InitializeModule(Hashtable modules);
        void ShutDown();
        bool ModuleDisposed {get;}
    }

    #region Serialization
    /// <summary>
    /// Do not mark up this interface as serializable.
    /// </summary>
    public interface IObjectPersistence : ISerializable {
        /// <summary>
        /// Read-only for callers of the interface; implementers report their persisted format
        /// version here.
        /// </summary>
        Version Version {get;}
    }

    public interface IModifyRunningOptions {
        void ModifyRunningOptions(string[] args);
        bool StartIfStopped { get;}
    }
    #endregion
}
