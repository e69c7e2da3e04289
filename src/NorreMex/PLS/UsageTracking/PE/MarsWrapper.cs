/*
 * Wraps a MarsCore usage-tracking object and forwards instance registration, instance selection
 * and tracked-set calls to it. The constructor creates that object and turns any failure into a
 * null field, which IsValid then reports. Callers should check IsValid before calling the other
 * methods, since each one dereferences the field.
 */
using System.Data.Odbc;
using System.IO;
using Interop.MarsCore;

namespace NorreMex.PLS.UsageTracking.PE
{
    public class MarsWrapper : IMarsWrapper
    {
        /// <summary>
        /// Holds the object created in the constructor, or null if creating it threw.
        /// </summary>
        private Mars _mars;
        public MarsWrapper()
        {
            try
            {
                this._mars = new MarsClass();
            }
            catch
            {
                // Every exception from creation is swallowed, so constructing the wrapper never
                // fails here and IsValid is the only sign of trouble.
                this._mars = null;
            }
        }

        public void RegisterInstance(
            string clientName,
            string instanceID,
            int dataDictVer,
            string productID,
            string productType,
            string productFamily,
            string modelID,
            string serialNumber,
            string dataFolder,
            string ioConnectionType,
            string fwVersion,
            IUsageStorageCallback usageStorageCallback)
        {
            //Check if we have a data folder and create it if not
            if(!System.IO.Directory.Exists(dataFolder))
            {
                // CreateDirectory also creates any missing parent folders, so a nested path that
                // does not exist yet is ready before the core receives it.
                System.IO.Directory.CreateDirectory(dataFolder);
            }
            this._mars.RegisterInstance(
                clientName,
                instanceID,
                dataDictVer,
                productID,
                productType,
                productFamily,
                modelID,
                serialNumber,
                dataFolder,
                ioConnectionType,
                fwVersion,
                usageStorageCallback);
        }

        public void SetInstance(
            string instanceID,
            string dataFolder,
            IUsageStorageCallback usageStorageCallback)
        {
            //Check if we have a data folder and create it if not
            if (!System.IO.Directory.Exists(dataFolder))
            {
                System.IO.Directory.CreateDirectory(dataFolder);
            }
            // A null field makes this call throw NullReferenceException.
            this._mars.SetInstance(
                instanceID,
                dataFolder,
                usageStorageCallback);
        }

        public void AddTrackedSet(
            string instanceID,
            HPCUE_TrackedSetEnum trackedSetID,
            SnapshotHistoryEnum snapshotHistory)
        {
            // Unlike the two calls above, this one passes its arguments straight through and
            // prepares no folder.
            this._mars.AddTrackedSet(
                instanceID,
                trackedSetID,
                snapshotHistory);
        }

        public bool IsValid
        {
            get
            {
                // True only when creating the core object succeeded in the constructor.
                return (null != this._mars);
            }
        }
    }
}
