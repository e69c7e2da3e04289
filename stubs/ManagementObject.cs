// Stand-in for WMI: one instance, read from a file of "Property=Value" lines.
using System;
using System.Collections;

namespace System.Management
{
    public class ManagementObject : IDisposable
    {
        private Hashtable _properties = new Hashtable();

        internal ManagementObject(string[] lines)
        {
            foreach (string line in lines)
            {
                int index = line.IndexOf('=');
                if (index > 0)
                {
                    _properties[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
        }

        /// <summary>
        /// The property's value, or null when the instance has no such property.
        /// </summary>
        public object this[string propertyName]
        {
            get { return _properties[propertyName]; }
        }

        public void Dispose() {}
    }
}
