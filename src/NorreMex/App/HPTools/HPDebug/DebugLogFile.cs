/*
 * Appends timestamped debug text to a per-application log file and rotates that file by size. The
 * constructor builds the log directory under the common application data folder, creating each
 * level as needed. It names the live and store files after the AppName preference and publishes
 * the directory as the LogsDirectory preference. Every Write and WriteLine overload funnels into
 * WriteData, which appends one entry under a type-wide lock. Once the live file reaches m_maxSize
 * bytes, WriteData moves it over the store file, so only one older generation is kept. The
 * window-related IDebug members do nothing here.
 */
using System;
using System.IO;
using System.Text;

namespace NorreMex.App.HPTools.HPDebug {
    /// <summary>
    /// This class creates a log file located in the Logs directory under the common
    /// application data folder.  The directory is stored in the preference 
    /// <em>LogsDirectory</em>.
    /// </summary>
    public class DebugLogFile : IDebug {
        /// <summary>
        /// Static, so the limit is shared by every instance and changed for all of them through
        /// MaxSize. The check is &gt;=, so with the default a file of exactly 1000000 bytes is
        /// already rotated.
        /// </summary>
        protected internal static long m_maxSize = 1000000;     // maxSize of the logfile, in bytes
        /// <summary>
        /// Both names are replaced with full paths in the constructor; these literals are only
        /// initial values.
        /// </summary>
        private string m_logFile = "LogFile.txt";
        private string m_logFileStore = "LogFileStore.txt";     // used at the maxSize mark to store the old logFile entries

        public DebugLogFile() {
            // Each folder level is created if absent before the next segment is appended, so the
            // whole path exists before any write opens the file.
            StringBuilder theLogsDir = 
                new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            theLogsDir.Append("\\MellaDor");

            if(!Directory.Exists(theLogsDir.ToString())){
                Directory.CreateDirectory(theLogsDir.ToString());
            }

            theLogsDir.Append("\\ToolboxFX");
            if(!Directory.Exists(theLogsDir.ToString())){
                Directory.CreateDirectory(theLogsDir.ToString());
            }

            theLogsDir.Append("\\Logs");
            if(!Directory.Exists(theLogsDir.ToString())){
                Directory.CreateDirectory(theLogsDir.ToString());
            }

            // The AppName value prefixes both file names: "Foo" gives FooDebugLog.txt and
            // FooDebugLogStore.txt, while a missing value gives DebugLog.txt and
            // DebugLogStore.txt.
            string appName = (string) Preferences.GetValue("AppName");
            if (appName == null) {
                appName = String.Empty;
            }
            m_logFile = theLogsDir.ToString() + "\\" + appName + "DebugLog.txt";
            m_logFileStore = theLogsDir.ToString() + "\\" + appName + "DebugLogStore.txt";

            // Other code can read the resolved log folder from this preference once any
            // DebugLogFile has been constructed.
            Preferences.SetElement("LogsDirectory", theLogsDir.ToString());
        }//()

        public void WriteLine() { 
            WriteData(WriteOptions.NewLine, null, null);
        }//WriteLine()


        public void WriteLine(string msg) { 
            WriteData(WriteOptions.Line, msg, null);
        }//WriteLine()


        public void Write(string msg) { 
            WriteData(WriteOptions.Text, msg, null);
        }//Write()


        public void WriteLine(string msg, params Object[] formatParams) { 
            WriteData(WriteOptions.FormattedLine, msg, formatParams); 
        }//WriteLine()


        public void Write(string msg, params Object[] formatParams) { 
            WriteData(WriteOptions.FormattedText, msg, formatParams);
        }//Write()


        /// <summary>
        /// Selects which StreamWriter call WriteData makes. The Text variants end no line, so the
        /// next call's timestamp and text follow on the same line.
        /// </summary>
        private enum WriteOptions{NewLine, Line, FormattedLine, Text, FormattedText};


        private void WriteData(WriteOptions type, string msg, params Object[] formatParams) {
            // Locking on the type object serializes writes from all instances in the process,
            // which share the same files when AppName is the same. The lock is re-entrant, so a
            // report through DebugOutput from the catch below does not block if it reaches a
            // DebugLogFile on the same thread.
            lock(typeof(DebugLogFile)) {
                DateTime createDate = DateTime.Now;
                // The "r" pattern gives an RFC 1123 timestamp; every entry starts with it followed
                // by "; ".
                string dateString = createDate.ToString("r") + "; ";
                FileInfo logFileInfo = new FileInfo(m_logFile);
                StreamWriter logWriter = null;

                try {
                    // AppendText creates the file if it is missing, so a log removed by Clear or
                    // CleanUp is recreated on the next write.
                    logWriter = File.AppendText(m_logFile);

                    switch(type) {
                        case WriteOptions.NewLine:
                            logWriter.Write(dateString);
                            logWriter.WriteLine();
                            break;
                        case WriteOptions.Line:
                            logWriter.Write(dateString);
                            logWriter.WriteLine(msg);
                            break;
                        case WriteOptions.FormattedLine:
                            logWriter.Write(dateString);
                            // The formatted overloads follow String.Format rules. A malformed
                            // format string or a missing argument throws and is reported by the
                            // outer catch.
                            logWriter.WriteLine(msg, formatParams);
                            break;
                        case WriteOptions.Text:
                            logWriter.Write(dateString);
                            logWriter.Write(msg);
                            break;
                        case WriteOptions.FormattedText:
                            logWriter.Write(dateString);
                            logWriter.Write(msg, formatParams);
                            break;

                    }//switch
                    // The writer is closed before the size check so the file is released for the
                    // move.
                    logWriter.Close();


                    // if bigger than maxSize do a round robin save, save to the m_logFileStore then clear the
                    // m_logFile
                    if( logFileInfo.Length >= m_maxSize) {
                        try {
                            // FileInfo.MoveTo throws when the store path already exists, which
                            // leads into the catch.
                            logFileInfo.MoveTo(m_logFileStore);
                        }
                        catch {
                            // Removes whatever holds the store name, a file or an empty directory,
                            // then retries the move once. A second failure goes to the outer
                            // catch, the live file keeps growing, and rotation is tried again on
                            // the next write.
                            if (File.Exists(m_logFileStore)) {
                                File.Delete(m_logFileStore);
                            }
                            else if (Directory.Exists(m_logFileStore)) {
                                Directory.Delete(m_logFileStore);
                            }

                            logFileInfo.MoveTo(m_logFileStore);
                        }    // probably failed because m_logFileStore file was open...so delete it and try again
                    }//if
                } catch (Exception e) {
                    // Closing again is harmless when the failure came after the earlier Close.
                    if ( logWriter != null) {
                        logWriter.Close();
                    }

                    // The error is reported at the always level and not rethrown, so a failed
                    // write does not reach the caller from here.
                    DebugOutput.WriteLine("--> DebugLogFile, msg(): " + e.ToString(), DebugOutput.DEBUG_LEVEL_ALWAYS);
                } finally {
                    logFileInfo = null;
                }

            }//lock
        }//WriteData()


        public void SetTitle(string title) {}


        public void SetRect(int x, int y, int width, int height) {}


        public void ShowDisplay() {}


        /// <summary>
        /// Clear and CleanUp delete only the live file and leave the store file in place.
        /// </summary>
        public void Clear() { File.Delete(m_logFile); }


        public string GetText() { return null; }


        public DebugWin GetWindow() { return null; }


        public void CleanUp() {File.Delete(m_logFile);}


        /// <summary>
        /// Write-only; the new limit applies from the next write of every instance.
        /// </summary>
        public static long MaxSize {
            set {
                m_maxSize = value;
            }//set
        }//MaxSize
    }//class DebugLogFile
}//namespace HPDebug
