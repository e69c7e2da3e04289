/*
 * Checks that a default browser command which cannot be started is logged at level 2 and not
 * thrown. The test writes an http open command into HKEY_CLASSES_ROOT, launches a URL and reads
 * the console.
 */
using Microsoft.Win32;
using NorreMex.App.HPTools;
using Xunit;

namespace HPTools.Tests
{
    public class OSUtilsTests
    {
        [Fact]
        public void BrowserThatCannotBeStartedIsLoggedAtLevelTwo()
        {
            using (TestRoot root = new TestRoot("DebugStdOut", 2))
            using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(@"http\shell\open\command"))
            {
                // The command keeps its quoted program path, its arguments and the %1 placeholder
                // for the URL.
                command.SetValue("", "\"C:\\Program Files\\Browser\\browser.exe\" -nohome \"%1\"");
                root.Load();
                root.CaptureConsole();
                try
                {
                    OSUtils.LaunchDefaultBrowser("http://printer.invalid/help?q=\"a\"");
                }
                finally
                {
                    // The whole http key is removed even if the launch throws.
                    Registry.ClassesRoot.DeleteSubKeyTree("http", false);
                }
                // The console output must begin with the browser error message.
                Assert.StartsWith("Error trying to launch browser from help URL - ", root.Output);
            }
        }
    }
}
