using System;
using System.Diagnostics;
using Microsoft.Win32;
using NorreMex.App.HPTools.HPDebug;


namespace NorreMex.App.HPTools {
	/// <summary>
	/// OSUtils class provides operating system helpers, such as launching the
	/// default web browser registered for the http protocol.
	/// </summary>
	public class OSUtils {
        public static void LaunchDefaultBrowser(string url) { 
            try {
                RegistryKey theReg = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command");
                // A missing key or default value gives an empty path, so the URL itself is started.
                string theBrowserPath = (theReg == null) ? "" : Convert.ToString(theReg.GetValue(""));
                if (theReg != null) {
                    theReg.Close();
                }
                
                // Everything up to ".exe" plus one more character is kept, so a quoted path
                // "C:\b.exe" keeps its closing quote.
                int index = theBrowserPath.ToLower().IndexOf(".exe");
                string theArg, theURL;
                if (-1 == index) {
                    // Without an executable path, the URL itself is started and the shell picks
                    // the handler.
                    theArg = url;
                    theURL = "";
                }
                else {
                    theArg = theBrowserPath.Substring(0, index+4 + 1);
                    // Quotes in the URL are escaped as %22 so the URL stays one quoted argument.
                    theURL = (url == null) ? url : "\"" + url.Replace("\"", "%22") + "\"";
                }

                ProcessStartInfo psi = new ProcessStartInfo(theArg);
                psi.Arguments = " " + theURL;
                psi.CreateNoWindow = false;
                psi.Verb = "Open";

                Process.Start(psi);
            }//try
            catch(System.ComponentModel.Win32Exception e) {
                DebugOutput.WriteLine("Error trying to launch browser from help URL - {0}", 
                    DebugOutput.DEBUG_LEVEL_MINIMAL, e.Message);
            }
        }//LaunchDefaultBrowser
    }//class OSUtils
}//namespace NorreMex.App.HPTools
