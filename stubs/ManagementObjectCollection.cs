// Stand-in for WMI: the instances one query found, enumerable as ManagementObject.
using System;
using System.Collections;

namespace System.Management
{
    public class ManagementObjectCollection : IEnumerable
    {
        private ArrayList _instances;

        internal ManagementObjectCollection(ArrayList instances)
        {
            _instances = instances;
        }

        public IEnumerator GetEnumerator()
        {
            return _instances.GetEnumerator();
        }
    }
}
