/*
 * Checks how StartupModuleManager starts, feeds and stops plug-in modules listed in AppInit.xml,
 * using Recorder subclasses whose calls all land in one shared static log. Each test writes an
 * AppInit through TestRoot, then calls Run with a command parameter and arguments, and compares
 * the log lines that call produced. Log, Instances and StartWhenStopped are static, so the
 * constructor clears the first two before every test, and a test that depends on StartWhenStopped
 * sets it itself.
 */
using System;
using System.Collections;
using System.Linq;
using NorreMex.App.HPTools;
using Xunit;

namespace HPTools.Tests
{
    /// <summary>
    /// A test plug-in module: it records what the module manager does to it.
    /// </summary>
    public class Recorder : IStartupModule, IModifyRunningOptions
    {
        /// <summary>
        /// Shared by every Recorder instance, with entries such as "Alpha init B" or "Beta
        /// shutdown".
        /// </summary>
        public static ArrayList Log = new ArrayList();
        /// <summary>
        /// Keyed by type name, so a restarted module replaces its earlier instance here.
        /// </summary>
        public static Hashtable Instances = new Hashtable();
        public static bool StartWhenStopped;
        public Hashtable Modules;
        public bool Disposed;

        public void InitializeModule(Hashtable modules)
        {
            Modules = modules;
            Instances[GetType().Name] = this;
            // Dependency names are sorted and comma-joined, so with none the entry ends in a
            // space: "Alpha init ".
            Log.Add(GetType().Name + " init " + string.Join(",", modules.Keys.Cast<string>().OrderBy(k => k)));
        }

        public void ShutDown()
        {
            Disposed = true;
            Log.Add(GetType().Name + " shutdown");
        }

        /// <summary>
        /// Reports Disposed, which tests also set directly to make the manager see the module as
        /// stopped.
        /// </summary>
        public bool ModuleDisposed { get { return Disposed; } }

        public void ModifyRunningOptions(string[] args)
        {
            Log.Add(GetType().Name + " options " + string.Join(" ", args));
        }

        public bool StartIfStopped { get { return StartWhenStopped; } }
    }

    public class Alpha : Recorder {}
    public class Beta : Recorder {}

    public class StartupModuleTests : IDisposable
    {
        private readonly TestRoot _root = new TestRoot();
        private readonly StartupModuleManager _manager;

        public StartupModuleTests()
        {
            _root.Load();
            Recorder.Log.Clear();
            Recorder.Instances.Clear();
            _manager = new StartupModuleManager();
        }

        public void Dispose()
        {
            _manager.Shutdown();
            _root.Dispose();
        }

        /// <summary>
        /// Clears the log first so the result holds only what this one call caused.
        /// </summary>
        private string[] Run(string param, params string[] args)
        {
            Recorder.Log.Clear();
            _manager.ProcessStartupModules(param, args);
            return Recorder.Log.Cast<string>().ToArray();
        }

        [Fact]
        public void WithoutParameterModulesWithoutStartupCmdLineStartAndRunningOnesGetTheArguments()
        {
            _root.WriteAppInit("A|Alpha", "B|Beta|<StartupCmdLine>/beta</StartupCmdLine>");
            // Alpha has no StartupCmdLine and starts on a null parameter, while Beta waits for
            // /beta; on the second call only the already running Alpha receives x y.
            Assert.Equal(new[] { "Alpha init " }, Run(null));
            Assert.Equal(new[] { "Alpha options x y" }, Run("", "x", "y"));
        }

        [Fact]
        public void StartupAndShutdownCmdLinesStartAndStopTheirModule()
        {
            _root.WriteAppInit("A|Alpha|<StartupCmdLine>/alpha</StartupCmdLine>", "B|Beta|<StartupCmdLine>/beta</StartupCmdLine>"
                + "<ShutdownCmdLine>/nobeta</ShutdownCmdLine><DependencyList><Dependency>A</Dependency></DependencyList>");
            // The dependency A starts before Beta and reaches it as A; repeating /beta or /nobeta
            // changes nothing, and /nobeta leaves Alpha running.
            Assert.Empty(Run("/nobeta"));
            Assert.Equal(new[] { "Alpha init ", "Beta init A" }, Run("/beta"));
            Assert.Empty(Run("/beta"));
            Assert.Equal(new[] { "Beta shutdown" }, Run("/nobeta"));
            Assert.Empty(Run("/nobeta"));
        }

        [Fact]
        public void OptionsPrefixHandsArgumentsOnAndStartsAStoppedModuleOnlyWhenItAsks()
        {
            _root.WriteAppInit("B|Beta|<StartupCmdLine>/beta</StartupCmdLine><ModifyRunningOptionsPrefix>/opt</ModifyRunningOptionsPrefix>");
            Recorder.StartWhenStopped = false;
            // /opt1 matches the prefix, but a stopped Beta that does not ask to start gets neither
            // a start nor the options; once it is running it gets them whatever the flag says.
            Assert.Empty(Run("/opt1", "/opt1", "a"));
            Recorder.StartWhenStopped = true;
            Assert.Equal(new[] { "Beta init ", "Beta options /opt2 b" }, Run("/opt2", "/opt2", "b"));
            Recorder.StartWhenStopped = false;
            Assert.Equal(new[] { "Beta options /opt3 c" }, Run("/opt3", "/opt3", "c"));
        }

        [Fact]
        public void DependenciesStartFirstAndReachTheModuleUnderTheirNames()
        {
            _root.WriteAppInit("A|Alpha|<DependencyList><Dependency>B</Dependency><Dependency>Nobody</Dependency></DependencyList>",
                "B|Beta|<StartupCmdLine>/beta</StartupCmdLine>");
            // The unknown dependency Nobody is skipped, leaving only B in Alpha's module table.
            Assert.Equal(new[] { "Beta init ", "Alpha init B" }, Run(null));
            Assert.Same(Recorder.Instances["Beta"], ((Recorder)Recorder.Instances["Alpha"]).Modules["B"]);
        }

        [Fact]
        public void ModuleThatDisposedItselfReadsStoppedAndIsReleased()
        {
            _root.WriteAppInit("A|Alpha|<StartupCmdLine>/alpha</StartupCmdLine>");
            Run("/alpha");
            Recorder first = (Recorder)Recorder.Instances["Alpha"];
            // Marking the instance disposed makes /alpha start a fresh Alpha instead of treating
            // the old one as running.
            first.Disposed = true;
            Assert.Equal(new[] { "Alpha init " }, Run("/alpha"));
            Assert.NotSame(first, Recorder.Instances["Alpha"]);
        }

        [Fact]
        public void ShutdownStopsEveryModule()
        {
            _root.WriteAppInit("A|Alpha", "B|Beta");
            Run(null);
            Recorder.Log.Clear();
            _manager.Shutdown();
            // Sorted because the shutdown order is not checked.
            Assert.Equal(new[] { "Alpha shutdown", "Beta shutdown" }, Recorder.Log.Cast<string>().OrderBy(s => s));
        }
    }
}
