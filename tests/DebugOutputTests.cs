/*
 * Checks the debug output paths set up from the manifest. A message reaches each configured output
 * only when its level is at or below the configured level. OFF, or a class that cannot be made,
 * turns debugging off. The log file appends dated lines and moves to a store file at its size
 * limit, and the debug window shows, saves and clears its text. Each test builds a TestRoot with
 * an output list and a level, calls Load, then writes through the static DebugOutput, while Press
 * and Save drive the window's buttons and save dialog.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NorreMex.App.HPTools;
using NorreMex.App.HPTools.HPDebug;
using Xunit;

namespace HPTools.Tests
{
    public class DebugOutputTests
    {
        [Fact]
        public void MessageGoesToEveryOutputAtOrBelowTheLevelAndToNoneAbove()
        {
            using (TestRoot root = new TestRoot("DebugStdOut,DebugLogFile", 3))
            {
                root.CaptureConsole();
                root.Load();
                // Level 3 equals the configured level, so this line reaches both the console and
                // the log file; level 4 is above it and reaches neither.
                DebugOutput.WriteLine("kept {0}", 3, "message");
                DebugOutput.WriteLine("dropped message", 4);
                // The log file sits in LogsDirectory and its name is the app name followed by
                // DebugLog.txt.
                string log = File.ReadAllText(Preferences.GetValue("LogsDirectory") + "/" + root.AppName + "DebugLog.txt");
                Assert.Contains("kept message", root.Output);
                Assert.Contains("kept message", log);
                Assert.DoesNotContain("dropped", root.Output + log);
            }
        }

        [Fact]
        public void OffAsTheFirstMethodTurnsOutputOff()
        {
            // OFF as the first method wins over the DebugStdOut that follows it, even at level 5.
            using (TestRoot root = new TestRoot("OFF,DebugStdOut", 5))
            {
                root.CaptureConsole();
                root.Load();
                DebugOutput.WriteLine("not shown", 1);
                Assert.False(DebugOutput.IsDebugEnabled());
                Assert.Equal("", root.Output);
            }
        }

        [Fact]
        public void ClassThatCannotBeMadeTurnsDebuggingOffInsteadOfFailingTheStart()
        {
            using (TestRoot root = new TestRoot("DebugStdOut", 5))
            {
                string manifest = root.Root + "/defaults/manifest.xml";
                // The manifest now names a DebugStdOut class that does not exist, so Load must
                // switch debugging off instead of throwing.
                File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("HPDebug.DebugStdOut", "HPDebug.NoSuchOutput"));
                root.Load();
                Assert.False(DebugOutput.IsDebugEnabled());
                // Writing while debugging is off must pass without an error.
                DebugOutput.WriteLine("not shown", 1);
            }
        }

        [Fact]
        public void LogFileAppendsDatedLinesAndMovesTheLogToTheStoreAtMaxSize()
        {
            using (TestRoot root = new TestRoot("DebugLogFile", 5))
            {
                root.Load();
                string logs = TestRoot.DataFolder + "/Logs/";
                // LogsDirectory may hold backslashes, so both sides are turned into full paths
                // with forward slashes before they are compared.
                Assert.Equal(Path.GetFullPath(logs), Path.GetFullPath(((string)Preferences.GetValue("LogsDirectory")).Replace('\\', '/') + "/"));
                DebugOutput.WriteLine("first", 1);
                DebugOutput.WriteLine("second", 1);
                string[] lines = File.ReadAllLines(logs + root.AppName + "DebugLog.txt");
                Assert.Equal(2, lines.Length);
                Assert.EndsWith("; second", lines[1]);
                // Each line starts with a timestamp ended by a semicolon; that part must parse as
                // a date from the last five minutes.
                Assert.True(DateTime.Parse(lines[0].Substring(0, lines[0].IndexOf(';'))) > DateTime.Now.AddMinutes(-5));

                // A store file already exists before the size limit is reached.
                File.WriteAllText(logs + root.AppName + "DebugLogStore.txt", "an older store");
                try
                {
                    // With a 10-byte limit, the log already holds two lines and is over size once
                    // the third line is written.
                    DebugLogFile.MaxSize = 10;
                    DebugOutput.WriteLine("third", 1);
                }
                finally
                {
                    // MaxSize is static, so it is put back even if the write throws; later tests
                    // then run with the normal limit.
                    DebugLogFile.MaxSize = 1000000;
                }
                Assert.False(File.Exists(logs + root.AppName + "DebugLog.txt"));
                // The log file is gone and the store's third line is the third message, so the
                // move took place after that line was written.
                Assert.EndsWith("; third", File.ReadAllLines(logs + root.AppName + "DebugLogStore.txt")[2]);
            }
        }
    
        [Fact]
        public void DebugWindowShowsTheLinesAndAnswersClearAndSave()
        {
            using (TestRoot root = new TestRoot("DebugWin", 5))
            {
                root.Load();
                // Load opens the window; the newest open DebugWin is the one made by this test.
                DebugWin window = Application.OpenForms.OfType<DebugWin>().Last();
                try
                {
                    Assert.True(window.Visible);
                    DebugOutput.WriteLine("line {0}", 2, "one");
                    DebugOutput.WriteLine("line two", 5);
                    // Both levels are at or under the configured 5, and each line is held with a
                    // trailing newline.
                    Assert.Equal("line one\nline two\n", window.GetText());

                    // File type index 1 saves plain text and index 0 saves RTF, which the next
                    // check knows by its {\rtf header.
                    Save(window, 1, root.Root + "/saved.txt");
                    Assert.Equal("line one\nline two", File.ReadAllText(root.Root + "/saved.txt").TrimEnd());
                    Save(window, 0, root.Root + "/saved.rtf");
                    Assert.StartsWith("{\\rtf", File.ReadAllText(root.Root + "/saved.rtf"));

                    Press(window, "Clear");
                    Assert.Equal("", window.GetText());
                }
                finally
                {
                    // The window's clean-up runs even when an assertion fails.
                    window.CleanUp();
                }
            }
        }

        private static void Press(Form window, string button)
        {
            // Controls are found anywhere in the window by the name pattern _<name>Button, so
            // "Clear" finds _clearButton. The protected OnMouseDown is called by reflection to
            // raise the button's MouseDown with a left click at 5,5.
            Control pressed = window.Controls.Find("_" + button.ToLower() + "Button", true)[0];
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(pressed, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
        }

        /// <summary>
        /// Presses Save and answers the file dialog with a file type and a file name.
        /// </summary>
        private static void Save(Form window, int fileType, string fileName)
        {
            // This Windows Forms timer ticks on the message loop, which keeps running while the
            // dialog is open. It is started before Save is pressed so that its answer comes once
            // the dialog is up.
            Timer answer = new Timer();
            answer.Interval = 300;
            answer.Tick += delegate {
                // Stopping at the first tick means the dialog is answered only once.
                answer.Stop();
                Form dialog = Application.OpenForms.Cast<Form>().Last();
                // The file-type list is told apart as the combo box with exactly three items; the
                // other combo box gets the file name.
                ComboBox types = dialog.Controls.OfType<ComboBox>().First(c => c.Items.Count == 3);
                types.SelectedIndex = fileType;
                dialog.Controls.OfType<ComboBox>().First(c => c != types).Text = fileName;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
            };
            answer.Start();
            Press(window, "Save");
        }
    }
}
