using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

namespace NorreMex.App.HPTools{
    /// <summary>
    /// The program's start: reads the manifest, starts the modules of AppInit.xml, then hands each
    /// line of standard input to the module manager until the input ends.
    /// </summary>
    public class Program{
        [STAThread]
        public static void Main(string[] args){
            new Preferences(Application.StartupPath);
            StartupModuleManager manager = new StartupModuleManager();
            manager.ProcessStartupModules(args.Length > 0 ? args[0] : null, args);

            // Lines are read on their own thread, so a debug window keeps answering meanwhile.
            Queue lines = Queue.Synchronized(new Queue());
            Thread input = new Thread(delegate() {
                string line;
                while ((line = Console.ReadLine()) != null){
                    lines.Enqueue(line);
                }
            });
            input.IsBackground = true;
            input.Start();
            while (input.IsAlive || lines.Count > 0){
                while (lines.Count > 0){
                    string[] words = ((string)lines.Dequeue()).Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                    manager.ProcessStartupModules(words.Length > 0 ? words[0] : null, words);
                }
                if (Application.OpenForms.Count > 0){
                    Application.DoEvents();
                }
                Thread.Sleep(20);
            }
            manager.Shutdown();
        }//Main()
    }//class Program
}//namespace NorreMex.App.HPTools
