/*
 * Fans debug messages out to a configurable set of IDebug writers held in static fields.
 * Constructing an instance reads the DebugMethods, DebugObjects and DebugLevel preferences and
 * creates one writer per class name. The static Write, WriteLine and PrintStackTrace methods then
 * pass each message to every writer, but only when debugging is on and the message's level passes
 * the filter. Any failure during setup leaves debugging off, so the static methods then do
 * nothing.
 */
using System;

namespace NorreMex.App.HPTools.HPDebug {
    /// <summary>
    /// This class provides static methods for using the debugger capabilities of
    /// ToolBoxFX.  The implementation class for debugging output must be an instance of 
    /// IDebug.
    /// </summary>
    /// <see cref="IDebug"/>
    public class DebugOutput {
        /// <summary>
        /// One writer per DebugObjects entry, in that order. The array is replaced wholesale when
        /// another instance is constructed, and the old writers get no CleanUp call.
        /// </summary>
        private static IDebug[] m_debugOutput;
        private static int m_debugLevel;
        private static string[] m_debugMethods;
        private static string[] m_debugClasses;
        // Off until a DebugOutput instance has read the preferences and made the writers.
        private static bool m_debugOff = true;

        // Lower is more important: a message is written when its level is at or below DebugLevel.
        public const int DEBUG_LEVEL_ALWAYS = 1;
        public const int DEBUG_LEVEL_MINIMAL = 2;
        public const int DEBUG_LEVEL_VERBOSE = 4;
        public const int DEBUG_LEVEL_GREATEST = 5;

        /// <summary>
        /// Returns normally even when setup fails. A missing or wrongly typed preference, or a
        /// class that cannot be created, is printed to the console and switches debugging off.
        /// </summary>
        public DebugOutput(string title) {
            try {
                if (!RetrievePreferences()) {
                    InstantiateModules(title);
                }
            }
            catch (Exception e) {
                Console.WriteLine("DebugWin class could not be created; turning debug off: " + e.Message);
                m_debugOff = true;
            }
        }//DebugOutput()-constructor


        /// <summary>
        /// Returns true when debugging is off. A first DebugMethods entry of "OFF" turns it off
        /// without reading the other preferences. A null or empty array throws here, and the
        /// constructor then turns debugging off.
        /// </summary>
        private bool RetrievePreferences() {
            m_debugOff = false;
            m_debugMethods = (string[]) Preferences.GetValue("DebugMethods");

            if (!(m_debugMethods[0].Equals("OFF"))) {
                m_debugClasses = (string[]) Preferences.GetValue("DebugObjects");
                m_debugLevel = (int) Preferences.GetValue("DebugLevel");
            }
            else {
                m_debugOff = true;
            }

            return m_debugOff;
        }//RetrievePreferences()


        private void InstantiateModules(string title) {
            // Type.GetType returns null for a name it cannot resolve, and CreateInstance then
            // throws, ending setup through the constructor's catch. A class outside the calling
            // assembly generally needs an assembly-qualified name.
            m_debugOutput = new IDebug[m_debugClasses.Length];
            Type theType;

            for (int i = 0; i < m_debugClasses.Length; i++) {
                theType = Type.GetType(m_debugClasses[i]);
                m_debugOutput[i] = (IDebug) System.Activator.CreateInstance(theType);
                // Each writer gets the title and is shown at once; DebugLogFile and DebugStdOut
                // ignore both calls.
                m_debugOutput[i].SetTitle(title);
                m_debugOutput[i].ShowDisplay();
            }
        }//InstantiateModules()


        public static void WriteLine(int level) { 
            if (!m_debugOff) {
                // Example: with DebugLevel 2, messages at DEBUG_LEVEL_ALWAYS (1) and
                // DEBUG_LEVEL_MINIMAL (2) are written, while DEBUG_LEVEL_VERBOSE (4) is dropped.
                if (level <= m_debugLevel) {
                    // m_debugOutput is set whenever debugging is on.
                    for (int i = 0; i < m_debugOutput.Length; i++) {
                        m_debugOutput[i].WriteLine(); 
                    }
                }//<= m_debugLevel
            }
        }//WriteLine()
    
        
        public static void WriteLine(string msg, int level) { 
            if (!m_debugOff) {
                if (level <= m_debugLevel) {
                    for (int i = 0; i < m_debugOutput.Length; i++) {
                        m_debugOutput[i].WriteLine(msg); 
                    }
                }  
            }
        }//WriteLin()


        public static void WriteLine(string msg, int level, params Object[] formatParams) { 
            if (!m_debugOff) {                   
                if (level <= m_debugLevel) {
                    for (int i = 0; i < m_debugOutput.Length; i++) {
                        m_debugOutput[i].WriteLine(msg, formatParams); 
                    }
                }  
            }
        }//WriteLine()


        public static void Write(string msg, int level) { 
            if (!m_debugOff) {      
                if (level <= m_debugLevel) {
                    for (int i = 0; i < m_debugOutput.Length; i++) {
                        m_debugOutput[i].Write(msg); 
                    }
                }  
            }
        }//Write()


        public static void Write(string msg, int level, params Object[] formatParams) { 
            if (!m_debugOff) {                       
                if (level <= m_debugLevel) {
                    for(int i = 0; i < m_debugOutput.Length; i++) {
                        m_debugOutput[i].Write(msg, formatParams); 
                    }
                }
            }
        }//Write()

        
        public static void PrintStackTrace(Exception e, int level){
            if (!m_debugOff) {                       
                if (level <= m_debugLevel) {
                    for(int i = 0; i < m_debugOutput.Length; i++) {
                        // Only the exception's stack trace text is written, not its type or
                        // message.
                        m_debugOutput[i].WriteLine(e.StackTrace); 
                    }
                }
            }
        }//PrintStackTrace()

        /// <summary>
        /// True only after a constructor has read a first DebugMethods entry other than "OFF" and
        /// created every writer without error.
        /// </summary>
        public static bool IsDebugEnabled(){
            return !m_debugOff;
        }
    }//class DebugOutput

    /// <summary>
    /// Debug levels on the same scale as DebugOutput's constants.
    /// </summary>
    public enum HPLevels {
        /// <summary>
        /// Cast to int to pass as a level: HPLevelError matches DEBUG_LEVEL_ALWAYS and
        /// HPLevelVerbose matches DEBUG_LEVEL_VERBOSE.
        /// </summary>
        HPLevelError = 1,
        HPLevelVerbose = 4
    }
}
