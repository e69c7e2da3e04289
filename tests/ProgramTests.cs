/*
 * Runs the built HPTools program as a separate Mono process in a test folder, feeding it standard
 * input and checking its exit code and combined output. Run launches the program, and CopyProgram
 * copies the executable and its library into a TestRoot folder before Run is pointed there. The
 * tests cover a plain run, typed startup command lines, a missing manifest and the printed printer
 * enumeration.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace HPTools.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Starts the built program from folder with the given standard input, and returns its
        /// exit code and what it wrote.
        /// </summary>
        public static int Run(string folder, string input, out string output)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "HPTools.exe");
            start.WorkingDirectory = folder;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            // MONO_IOMAP=all lets Mono resolve file paths regardless of letter case and backslash
            // separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                program.StandardInput.Write(input);
                // Closing standard input gives the program end of input, which the first test
                // relies on to make it exit.
                program.StandardInput.Close();
                // Standard output comes first, then standard error; the tests only search this
                // text, so the order does not matter to them.
                output = program.StandardOutput.ReadToEnd() + program.StandardError.ReadToEnd();
                // Fails the test if the process has not exited within 60 seconds.
                Assert.True(program.WaitForExit(60000), "the program did not end");
                return program.ExitCode;
            }
        }

        public static void CopyProgram(string folder)
        {
            foreach (string file in new[] { "HPTools.exe", "WmiStandIn.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file), true);
            }
        }

        [Fact]
        public void ProgramRunsFromItsFolderUntilItsInputEnds()
        {
            string output;
            Assert.Equal(0, Run(AppDomain.CurrentDomain.BaseDirectory, "a command no module knows\n", out output));
        }

        [Fact]
        public void EachTypedLineIsACommandLineForTheModules()
        {
            using (TestRoot root = new TestRoot("DebugStdOut", 4))
            {
                CopyProgram(root.Root);
                // Inserts a StartupCmdLine of /enum just ahead of the DependencyList element, so
                // that module starts only when /enum is given.
                File.WriteAllText(root.Root + "/AppInit.xml", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppInit.xml"))
                    .Replace("<DependencyList>", "<StartupCmdLine>/enum</StartupCmdLine><DependencyList>"));
                string output;
                // Empty input starts nothing, so the enumeration message is absent; in the second
                // run the blank line is ignored and the line "/enum now" starts the module.
                Assert.Equal(0, Run(root.Root, "", out output));
                Assert.DoesNotContain("Getting device list", output);
                Assert.Equal(0, Run(root.Root, "\n/enum now\n", out output));
                Assert.Contains("Getting device list", output);
            }
        }

        [Fact]
        public void ProgramFailsWithoutItsManifest()
        {
            using (TestRoot root = new TestRoot())
            {
                CopyProgram(root.Root);
                // With the manifest gone, the run must end with a nonzero exit code and name the
                // missing file.
                File.Delete(root.Root + "/defaults/manifest.xml");
                string output;
                Assert.NotEqual(0, Run(root.Root, "", out output));
                Assert.Contains("manifest.xml", output);
            }
        }
    
        [Fact]
        public void ProgramPrintsTheEnumerationItBuiltAtAVerboseDebugLevel()
        {
            using (TestRoot root = new TestRoot("DebugStdOut", 4))
            {
                root.AddPrinter("Office", "Color Laser 500 PCL 6", "IP_127.0.0.2", "127.0.0.2", 9100);
                root.AddPrinter("Desk", "Mono Laser 100", "USB001");
                CopyProgram(root.Root);
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppInit.xml"), root.Root + "/AppInit.xml", true);
                string output;
                Assert.Equal(0, Run(root.Root, "", out output));
                // The search starts at the response buffer, so earlier log lines cannot satisfy
                // the checks; CRLF is normalized so the expected strings hold with either line
                // ending.
                string enumeration = output.Substring(output.IndexOf("Response Buffer: ")).Replace("\r\n", "\n");
                Assert.Contains("PrinterName=Desk\nDriverName=Mono Laser 100\nPrinterAddress=USB001\n", enumeration);
                Assert.Contains("PrinterName=Office\nDriverName=Color Laser 500 PCL 6\nPrinterAddress=127.0.0.2\n", enumeration);
                Assert.Contains("PrinterMonitor: Stop the tracker thread", enumeration);
            }
        }
    }
}
