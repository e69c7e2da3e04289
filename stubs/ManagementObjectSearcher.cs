// Stand-in for WMI: answers "select * from <Class>" from a folder that stands for the machine's
// WMI store, one folder per class and one file per instance. The folder is named by the
// environment variable WMI_STORE and defaults to a "wmi" folder beside the running program.
using System;
using System.Collections;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private string _className;

        public ManagementObjectSearcher(string query)
        {
            string[] words = query.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            _className = words[words.Length - 1];
        }

        /// <summary>
        /// Reads the class folder afresh, so an instance file added or deleted since the last call
        /// is seen at once. A missing folder means no instances.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            string store = Environment.GetEnvironmentVariable("WMI_STORE");
            if (store == null || store.Length == 0)
            {
                store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi");
            }
            ArrayList instances = new ArrayList();
            string classFolder = Path.Combine(store, _className);
            if (Directory.Exists(classFolder))
            {
                string[] files = Directory.GetFiles(classFolder);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    instances.Add(new ManagementObject(File.ReadAllLines(file)));
                }
            }
            return new ManagementObjectCollection(instances);
        }

        public void Dispose() {}
    }
}
