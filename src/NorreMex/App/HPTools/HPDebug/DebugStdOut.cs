/*
 * Sends debug text straight to the console as an IDebug writer, which DebugOutput can create by
 * class name through the public parameterless constructor. Unlike DebugLogFile, it adds no
 * timestamp and takes no lock. The title, position and display calls do nothing, Clear and CleanUp
 * have nothing to remove, and GetText and GetWindow return null.
 */
using System;

namespace NorreMex.App.HPTools.HPDebug {
    /// <summary>
    /// This class Writes output to the console.  This class should
    /// be subclass of IDebug.
    /// </summary>
    public class DebugStdOut : IDebug {
        public DebugStdOut() {}


        public void WriteLine() { 
            Console.WriteLine();
        }


        public void WriteLine(string msg) { 
            Console.WriteLine(msg);
        }


        public void Write(string msg) { 
            Console.Write(msg);
        }


        public void WriteLine(string msg, params Object[] formatParams) { 
            Console.WriteLine(msg, formatParams); 
        }


        public void Write(string msg, params Object[] formatParams) { 
            Console.Write(msg, formatParams);
        }


        public void SetTitle(string title) {}


        public void SetRect(int x, int y, int width, int height) {}


        public void ShowDisplay() {}


        public void Clear() {}


        public string GetText() { return null; }


        public DebugWin GetWindow() { return null; }


        public void CleanUp() {}
    }//class DebugStdOut
}//namespace HPDebug
