/*
 * Runs device enumeration end to end. Start writes a manifest with a 100 ms device polling rate
 * and adds a Probe module to a copy of AppInit.xml; that module's class depends on
 * DeviceEnumeration and FUS. It then runs the StartupModuleManager and reads the modules the probe
 * received through Recorder.Instances. Printers are added and removed through the TestRoot, and
 * the tests check the device list by port name, address and friendly names, as well as refresh,
 * polling, the delay window, session switches, saved enumeration and shutdown. Device gives a
 * network printer a real loopback port so that connection attempts can be counted, and Dispose
 * shuts the manager down and waits before the root is disposed.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using NorreMex.App.ElteLin;
using NorreMex.App.ElteLin.HPDevice;
using NorreMex.App.Enumeration.DeviceEnumeration;
using NorreMex.App.HPTools;
using Xunit;
using DeviceEnumAction = NorreMex.App.Enumeration.DeviceEnumeration.DeviceEnumAction;

namespace HPTools.Tests
{
    public class EnumerationTests : IDisposable
    {
        private readonly TestRoot _root = new TestRoot();
        /// <summary>
        /// Set by Start. A test that shuts the manager down itself clears this field so that
        /// Dispose does not shut it down a second time.
        /// </summary>
        private StartupModuleManager _manager;

        public void Dispose()
        {
            if (_manager != null)
            {
                _manager.Shutdown();
            }
            // Polls under way end within a period before the next test sets the debug outputs up.
            Thread.Sleep(300);
            _root.Dispose();
        }

        /// <summary>
        /// A loopback listener that stands in for a network device and counts connection attempts.
        /// </summary>
        private class Device : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, which Port reads back once the listener has
            /// started.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private int _attempts;

            public Device()
            {
                _listener.Start();
                // Each accepted connection is closed at once and counted. Stop makes
                // AcceptTcpClient throw a SocketException, and that ends the loop.
                Thread accept = new Thread(delegate() {
                    try
                    {
                        while (true)
                        {
                            _listener.AcceptTcpClient().Close();
                            // Interlocked is used because the test thread reads the count.
                            Interlocked.Increment(ref _attempts);
                        }
                    }
                    catch (SocketException) {}
                });
                // A background thread does not keep the test process alive after the tests end.
                accept.IsBackground = true;
                accept.Start();
            }

            public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }
            public int Attempts { get { return _attempts; } }

            /// <summary>
            /// True when no connection attempt comes once the polls under way are over.
            /// </summary>
            public bool IsQuiet()
            {
                // The first wait lets a connection already under way land. After it, the count
                // must stay the same for another 800 ms.
                Thread.Sleep(400);
                int attempts = _attempts;
                Thread.Sleep(800);
                return attempts == _attempts;
            }

            public void Dispose()
            {
                _listener.Stop();
            }
        }

        private void InstallPrinters()
        {
            // The first two queues share one network port, so they should become one device with
            // two friendly names. The fax driver on USB002 is the model that enumeration drops.
            _root.AddPrinter("Office", "Color Laser 500 PCL 6", "IP_127.0.0.2", "127.0.0.2", 9100);
            _root.AddPrinter("Office Copy", "Color Laser 500 PS", "IP_127.0.0.2", "127.0.0.2", 9100);
            _root.AddPrinter("Desk", "Mono Laser 100", "USB001");
            _root.AddPrinter("Fax", "Some Fax Driver", "USB002");
        }

        /// <summary>
        /// Starts the program's modules as AppInit.xml names them, with a test module that depends
        /// on them and so receives them.
        /// </summary>
        private DeviceEnumList Start(int level = 1, params string[] values)
        {
            // The 100 ms polling rate comes first, and the caller's extra values are added after
            // it.
            _root.WriteManifest("DebugStdOut", level, new[] { "DevicePollingRate=integer:100" }.Concat(values).ToArray());
            XDocument appInit = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppInit.xml"));
            // The probe module lists DeviceEnumeration and FUS as dependencies, so the manager
            // hands both to the Alpha class; Probe reads them back by module name.
            appInit.Root.Element("LoadModules").Add(XElement.Parse("<Module name=\"Probe\" assembly=\"HPTools.Tests\">"
                + "<ClassName>HPTools.Tests.Alpha</ClassName><DependencyList><Dependency>DeviceEnumeration</Dependency>"
                + "<Dependency>FUS</Dependency></DependencyList></Module>"));
            // The edited copy is written into the test root; the AppInit.xml beside the test
            // assembly is left unchanged.
            appInit.Save(_root.Root + "/AppInit.xml");
            _root.Load();
            // Console capture starts after Load, so Output holds only what is written from here
            // on.
            _root.CaptureConsole();
            _manager = new StartupModuleManager();
            _manager.ProcessStartupModules(null, new string[0]);
            return (DeviceEnumList)Probe["DeviceEnumeration"];
        }

        private static Hashtable Probe
        {
            get { return ((Recorder)Recorder.Instances["Alpha"]).Modules; }
        }

        private static string[] Ports(Hashtable devices)
        {
            // Keys are sorted so that the assertions do not depend on Hashtable order.
            return devices.Keys.Cast<string>().OrderBy(k => k).ToArray();
        }

        [Fact]
        public void InitialEnumerationKeepsOneDevicePerPortOfASupportedModel()
        {
            InstallPrinters();
            _root.AddPrinter("Lab #2", "Mono Laser 100", "USB003");
            Start();
            Hashtable devices = DeviceEnumList.GetDevices(false);
            // USB002 is missing because its fax driver is not kept, and the two network queues
            // collapse into a single IP_ entry.
            Assert.Equal(new[] { "IP_127.0.0.2", "USB001", "USB003" }, Ports(devices));
            Assert.Equal(new[] { "Lab #2" }, ((ClientDevice)devices["USB003"]).FriendlyNames.Cast<string>());
            ClientDevice network = (ClientDevice)devices["IP_127.0.0.2"];
            Assert.Equal(new[] { "Office", "Office Copy" }, network.FriendlyNames.Cast<string>().OrderBy(n => n));
            Assert.Equal("127.0.0.2", network.Address);
            Assert.Equal("ColorLaser500", network["ModelName"]);
            Assert.Equal(new[] { "Desk" }, ((ClientDevice)devices["USB001"]).FriendlyNames.Cast<string>());
        }

        [Fact]
        public void EnumerationFromAFileSkipsARecordWhosePortNumberIsNoNumber()
        {
            // Each record is a Response:Enumerate line, then name=value lines, then end; the file
            // closes with finished.
            string record = "Response:Enumerate\nPrinterName={0}\nDriverName={1}\nPrinterAddress={2}\nPortNumber={3}\n"
                + "ConnectionType=NETWORK\nMacAddress=\nIPv6Addresses=\nPrinterAddresses={2} {4}\nisDefault=false\nisShared=false\nend\n";
            File.WriteAllText(_root.Root + "/defaults/statusclient.txt",
                string.Format(record, "Lab", "Color Laser 550 PCL 6", "127.0.0.3", "9100", "127.0.0.4")
                + string.Format(record, "Hall", "Mono Laser 100", "127.0.0.5", "abc", "")
                + string.Format(record, "Front", "Color Laser 500 PS", "127.0.0.6", "9100", "") + "finished\n");
            // The Hall record's PortNumber is abc, so that record is skipped while the records
            // before and after it are kept. Devices read from the file are keyed by printer
            // address and take every address listed in PrinterAddresses.
            Start(1, "EnumerateFromFile=boolean:true");
            Hashtable devices = DeviceEnumList.GetDevices(false);
            Assert.Equal(new[] { "127.0.0.3", "127.0.0.6" }, Ports(devices));
            Assert.Equal(new[] { "127.0.0.3", "127.0.0.4" }, ((ClientDevice)devices["127.0.0.3"]).Addresses);
        }

        [Fact]
        public void GetDeviceFindsADeviceByPortNameOrAddress()
        {
            InstallPrinters();
            Start();
            ClientDevice network = DeviceEnumList.GetDevice("IP_127.0.0.2");
            Assert.Equal("IP_127.0.0.2", network.PortName);
            // Looking a device up by its address returns the very same object as looking it up by
            // port name.
            Assert.Same(network, DeviceEnumList.GetDevice("127.0.0.2"));
            Assert.Null(DeviceEnumList.GetDevice("nowhere"));
        }

        [Fact]
        public void RefreshedListIsTheListOfThePrintersInstalledNowAndADroppedDeviceStopsPolling()
        {
            using (Device device = new Device())
            {
                _root.AddPrinter("Lab", "Color Laser 550 PCL 6", "IP_127.0.0.1", "127.0.0.1", device.Port);
                Start();
                _root.AddPrinter("Desk", "Mono Laser 100", "USB001");
                // After these changes only Desk is installed, so the refreshed list must hold
                // USB001 alone and the dropped network device must stop connecting.
                _root.RemoveInstance("Win32_Printer", "Lab");
                Assert.Equal(new[] { "USB001" }, Ports(DeviceEnumList.GetDevices(true)));
                Assert.True(device.IsQuiet());
            }
        }

        [Fact]
        public void WithoutPrintersTheModuleStartsEmptyAndTheFusCallBackRuns()
        {
            // The module starts at level 4, and the FUS callback's trace line must then show in
            // the console output.
            DeviceEnumList list = Start(4);
            Assert.Empty(DeviceEnumList.GetDevices(false));
            ((FUSManager)Probe["FUS"]).OnSessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.ConsoleDisconnect));
            Assert.Contains("<<< DeviceEnumList.FUSCallBack", _root.Output);
            // With the faster rate, a printer added after start shows up on a later poll.
            list.EnumPollingRate = 200;
            _root.AddPrinter("Lab", "Color Laser 500 PS", "USB007");
            PrintJobMonitorTests.WaitFor(() => DeviceEnumList.GetDevice("USB007") != null);
            Assert.NotNull(DeviceEnumList.GetDevice("USB007"));
        }

        [Fact]
        public void PrintersAddedOrRemovedWhileRunningComeAndGoWithinAPoll()
        {
            _root.AddPrinter("Office", "Color Laser 500 PCL 6", "IP_127.0.0.2", "127.0.0.2", 9100);
            DeviceEnumList list = Start();
            list.EnumPollingRate = 200;
            _root.AddPrinter("Desk", "Mono Laser 100", "USB001");
            // WaitFor gives up quietly after ten seconds, so the assertion that follows is what
            // fails if the device never appears.
            PrintJobMonitorTests.WaitFor(() => list.EnumerationHandler.DeviceList.ContainsKey("USB001"));
            Assert.Equal(new[] { "IP_127.0.0.2", "USB001" }, Ports(DeviceEnumList.GetDevices(false)));
            _root.RemoveInstance("Win32_Printer", "Office");
            PrintJobMonitorTests.WaitFor(() => !list.EnumerationHandler.DeviceList.ContainsKey("IP_127.0.0.2"));
            Assert.Equal(new[] { "USB001" }, Ports(DeviceEnumList.GetDevices(false)));
        }

        [Fact]
        public void ZeroPollingRateCancelsThePollAndANegativeOneThrows()
        {
            DeviceEnumList list = Start();
            // The monitor's thread makes the timer after its first listing; the rate is set after that.
            Thread.Sleep(500);
            list.EnumPollingRate = 200;
            // A rate of 0 cancels polling, so the printer added next is never picked up.
            list.EnumPollingRate = 0;
            _root.AddPrinter("Desk", "Mono Laser 100", "USB001");
            Thread.Sleep(1000);
            Assert.Empty(list.EnumerationHandler.DeviceList);
            // A negative rate is refused with ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => list.EnumPollingRate = -1);
        }

        [Fact]
        public void PollsInsideTheDelayWindowAreSkipped()
        {
            // The delay window is set from TestRoot.QuietHours(true), and the test expects every
            // poll in the next 1.5 seconds to be skipped, so the list stays empty.
            DeviceEnumList list = Start(1, "WMIDelayTimes=string:" + TestRoot.QuietHours(true),
                "WMIDelayMinutes=integer:0", "WMIDelayLength=integer:60");
            list.EnumPollingRate = 200;
            _root.AddPrinter("Desk", "Mono Laser 100", "USB001");
            Thread.Sleep(1500);
            Assert.Empty(list.EnumerationHandler.DeviceList);
        }

        [Fact]
        public void UpdateChangesTheDeviceAddress()
        {
            InstallPrinters();
            _root.Load();
            // The event args are driven directly, without the module manager: the products
            // directory is passed in, and ShutDown is left to the finally block.
            DevEnumEventArgs update = new DevEnumEventArgs(_root.Root + @"\products");
            try
            {
                update.DeviceAction = DeviceEnumAction.Enumerate;
                update.Enumerate(false);
                // An Update for a port that already exists replaces that device's address in the
                // next Enumerate result.
                update.DeviceAction = DeviceEnumAction.Update;
                update.PortName = "IP_127.0.0.2";
                update.Address = "127.0.0.9";
                Assert.Equal("127.0.0.9", ((ClientDevice)update.Enumerate(false)["IP_127.0.0.2"]).Address);
            }
            finally
            {
                update.ShutDown();
            }
        }

        [Fact]
        public void SwitchingTheConsoleAwaySuspendsDevicePollingUntilItComesBack()
        {
            using (Device device = new Device())
            {
                _root.AddPrinter("Lab", "Color Laser 550 PCL 6", "IP_127.0.0.1", "127.0.0.1", device.Port);
                Start();
                // Two attempts show that polling is running before the console is switched away.
                PrintJobMonitorTests.WaitFor(() => device.Attempts >= 2);
                FUSManager fus = (FUSManager)Probe["FUS"];
                fus.OnSessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.ConsoleDisconnect));
                Assert.True(device.IsQuiet());
                int suspended = device.Attempts;
                // ConsoleConnect resumes polling, so new attempts arrive after the count taken
                // while suspended.
                fus.OnSessionSwitch(null, new SessionSwitchEventArgs(SessionSwitchReason.ConsoleConnect));
                PrintJobMonitorTests.WaitFor(() => device.Attempts > suspended);
                Assert.True(device.Attempts > suspended);
            }
        }

        [Fact]
        public void EnumerationIsSavedAndANewEnumerationDataRestoresIt()
        {
            InstallPrinters();
            Start();
            // A new EnumerationData restores what the running module saved, so the saved text can
            // be read back by address.
            new EnumerationData(new Hashtable(), _root.Root + @"\products");
            Assert.Contains("PrinterName=Office Copy", EnumerationData.GetEnumeration("127.0.0.1"));
            Assert.Contains("PrinterName=Office Copy", (string)EnumerationData.RestoreSavedData()["127.0.0.1"]);
        }

        [Fact]
        public void ASecondInitialEnumerationShutsTheFirstOneDown()
        {
            using (Device device = new Device())
            {
                _root.AddPrinter("Lab", "Color Laser 550 PCL 6", "IP_127.0.0.1", "127.0.0.1", device.Port);
                _root.WriteManifest("DebugStdOut", 1, "DevicePollingRate=integer:100");
                _root.Load();
                // The enumeration runs without the manager; its Enum event feeds a
                // DevicesEnumerated handler, and the test checks that handler's DeviceList.
                GetDevEnumeration enumeration = new GetDevEnumeration();
                DevicesEnumerated handler = new DevicesEnumerated();
                enumeration.Enum += handler.OnEnumOccurred;
                try
                {
                    enumeration.GetInitialEnumeration(_root.Root + @"\products", false);
                    PrintJobMonitorTests.WaitFor(() => device.Attempts >= 1);
                    _root.RemoveInstance("Win32_Printer", "Lab");
                    // The second call runs after Lab has been removed, so it finds nothing. It
                    // must also stop the first enumeration from polling the device.
                    enumeration.GetInitialEnumeration(_root.Root + @"\products", false);
                    Assert.Empty(handler.DeviceList);
                    Assert.True(device.IsQuiet());
                }
                finally
                {
                    enumeration.ShutDown();
                }
            }
        }

        [Fact]
        public void AQueueAddedOnAKnownPortJoinsItsDevice()
        {
            _root.AddPrinter("Office", "Color Laser 500 PCL 6", "IP_127.0.0.2", "127.0.0.2", 9100);
            DeviceEnumList list = Start();
            ClientDevice device = DeviceEnumList.GetDevice("IP_127.0.0.2");
            list.EnumPollingRate = 200;
            _root.AddPrinter("Office Copy", "Color Laser 500 PS", "IP_127.0.0.2", "127.0.0.2", 9100);
            // The wait also ends if the port's device object is replaced, so Assert.Same reports
            // that case instead of the test timing out.
            PrintJobMonitorTests.WaitFor(() => device.FriendlyNames.Contains("Office Copy")
                || DeviceEnumList.GetDevice("IP_127.0.0.2") != device);
            Assert.Same(device, DeviceEnumList.GetDevice("IP_127.0.0.2"));
            Assert.Equal(new[] { "Office", "Office Copy" }, device.FriendlyNames.Cast<string>().OrderBy(n => n));
        }

        [Fact]
        public void ShutdownStopsTheMonitorAndEveryDevice()
        {
            using (Device device = new Device())
            {
                _root.AddPrinter("Lab", "Color Laser 550 PCL 6", "IP_127.0.0.1", "127.0.0.1", device.Port);
                DeviceEnumList list = Start(4);
                PrintJobMonitorTests.WaitFor(() => device.Attempts >= 1);
                // The manager is shut down here and _manager is cleared, which keeps Dispose from
                // shutting it down again.
                _manager.Shutdown();
                _manager = null;
                Assert.True(list.ModuleDisposed);
                // The monitor's stop message must show in the console output.
                Assert.Contains("PrinterMonitor: Stop the tracker thread", _root.Output);
                Assert.True(device.IsQuiet());
            }
        }
    }
}
