using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using NorreMex.App.HPTools;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HPTools.Tests
{
    /// <summary>
    /// A program folder of one test: the shipped manifest with the test's debug settings and
    /// values, its own AppInit.xml, a WMI store, and an AppName of its own, so the logs, settings
    /// and registry keys it leaves can be removed afterwards.
    /// </summary>
    public class TestRoot : IDisposable
    {
        public const string PortsKey = @"System\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\";
        public static readonly string DataFolder =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/MellaDor/ToolboxFX";

        public readonly string Root;
        public readonly string AppName;
        private readonly ArrayList _ports = new ArrayList();
        private readonly TextWriter _console = Console.Out;
        private StringWriter _output;

        public TestRoot(string debug = "DebugStdOut", int level = 1, params string[] values)
        {
            AppName = "Test" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Root = Path.Combine(Path.GetTempPath(), "hptools-" + AppName);
            Directory.CreateDirectory(Root + "/defaults");
            Directory.CreateDirectory(Root + "/wmi");
            Directory.CreateDirectory(Root + "/products");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "products/ModelList.xml"), Root + "/products/ModelList.xml");
            Environment.SetEnvironmentVariable("WMI_STORE", Root + "/wmi");
            WriteManifest(debug, level, values);
            WriteAppInit();
        }

        /// <summary>
        /// values are name=dataType:value triples that are set or added in the manifest's ValueList.
        /// </summary>
        public void WriteManifest(string debug, int level, params string[] values)
        {
            XDocument manifest = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaults/manifest.xml"));
            XElement defaults = manifest.Root.Element("Debugging").Element("DebugDefaults");
            defaults.Element("Debug").Value = debug;
            defaults.Element("DebugLevel").Value = level.ToString();
            XElement valueList = manifest.Root.Element("ValueList");
            foreach (string value in new[] { "AppName=string:" + AppName, "WMIDelayTimes=string:" + QuietHours(false) }.Concat(values))
            {
                string name = value.Substring(0, value.IndexOf('='));
                string typeAndValue = value.Substring(name.Length + 1);
                valueList.Elements("Value").Where(v => (string)v.Attribute("name") == name).Remove();
                valueList.Add(new XElement("Value", new XAttribute("name", name),
                    new XAttribute("dataType", typeAndValue.Substring(0, typeAndValue.IndexOf(':'))),
                    typeAndValue.Substring(typeAndValue.IndexOf(':') + 1)));
            }
            manifest.Save(Root + "/defaults/manifest.xml");
        }

        /// <summary>
        /// WMIDelayTimes for this hour and the next (inside the window), or for the hours opposite
        /// on the clock (outside it).
        /// </summary>
        public static string QuietHours(bool now)
        {
            int hour = (DateTime.Now.Hour + (now ? 0 : 12)) % 24;
            return hour + "," + (hour + 1) % 24;
        }

        /// <summary>
        /// Each module is name|class|extra elements; classes without an assembly are the tests'.
        /// </summary>
        public void WriteAppInit(params string[] modules)
        {
            string text = "<AppInit><LoadModules>";
            foreach (string module in modules)
            {
                string[] parts = module.Split('|');
                string assembly = parts[1].StartsWith("NorreMex") ? "HPTools" : "HPTools.Tests";
                string className = parts[1].Contains(".") ? parts[1] : "HPTools.Tests." + parts[1];
                text += "<Module name=\"" + parts[0] + "\" assembly=\"" + assembly + "\"><ClassName>" + className
                    + "</ClassName>" + (parts.Length > 2 ? parts[2] : "") + "</Module>";
            }
            File.WriteAllText(Root + "/AppInit.xml", text + "</LoadModules></AppInit>");
        }

        public Preferences Load()
        {
            return new Preferences(Root);
        }

        /// <summary>
        /// Collects what the console debug output writes until Output is read.
        /// </summary>
        public void CaptureConsole()
        {
            _output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(_output));
        }

        public string Output
        {
            get { return _output.ToString(); }
        }

        /// <summary>
        /// Installs a printer in the WMI store; a port with an address gets TCP/IP port keys.
        /// </summary>
        public void AddPrinter(string name, string driver, string port, string address = null, int portNumber = 9100)
        {
            AddInstance("Win32_Printer", name, "Name=" + name, "DriverName=" + driver, "PortName=" + port);
            if (address != null)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PortsKey + port))
                {
                    key.SetValue("IPAddress", address);
                    key.SetValue("PortNumber", portNumber);
                }
                _ports.Add(port);
            }
        }

        public void AddInstance(string wmiClass, string name, params string[] properties)
        {
            Directory.CreateDirectory(Root + "/wmi/" + wmiClass);
            File.WriteAllLines(Root + "/wmi/" + wmiClass + "/" + name, properties);
        }

        public void RemoveInstance(string wmiClass, string name)
        {
            File.Delete(Root + "/wmi/" + wmiClass + "/" + name);
        }

        public void Dispose()
        {
            Console.SetOut(_console);
            foreach (string port in _ports)
            {
                Registry.LocalMachine.DeleteSubKeyTree(PortsKey + port, false);
            }
            foreach (string folder in new[] { "/Logs", "/Settings" })
            {
                if (Directory.Exists(DataFolder + folder))
                {
                    foreach (string file in Directory.GetFiles(DataFolder + folder, AppName + "*"))
                    {
                        File.Delete(file);
                    }
                }
            }
            Directory.Delete(Root, true);
        }
    }
}
