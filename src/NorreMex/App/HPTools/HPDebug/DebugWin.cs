/*
 * A Windows Forms window that implements IDebug by appending debug text to a read-only,
 * non-wrapping rich text box and repainting after every write. SetTitle, SetRect and ShowDisplay
 * map to the form's title, bounds and Show, which DebugOutput calls in that order after creating
 * it by reflection. A Clear button empties the text, and a Save button writes it to a file picked
 * in a dialog. Dispose releases the text box and sets the field to null, and every method except
 * GetText checks it, so output that arrives after disposal is dropped.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace NorreMex.App.HPTools.HPDebug {
	/// <summary>
	/// DebugWin class displays the debug messages.  Note that all
    /// debug output for the class is instances of IDebug
	/// </summary>
	public class DebugWin : Form, IDebug {
        private RichTextBox _debugEditControl;
        private Button _saveButton;
        private Button _clearButton;
        private Panel _lowerPanel;
        private Panel _mainPanel;
        private Panel _savePanel;
        private Panel _clearPanel;


		private Container _debugWindowComponents = null;


		/// <summary>
		/// Builds the panels, buttons and text box; the form stays hidden until ShowDisplay is
		/// called.
		/// </summary>
		public DebugWin() {
			InitializeComponent();                          
		}//constructor


		public void WriteLine() {
			if (_debugEditControl != null) {
				// The null check keeps writes after Dispose from failing, since Dispose clears the
				// control.
				_debugEditControl.AppendText("\n");
	            // Refresh repaints at once so each message shows immediately; the calls must come
	            // from the thread that owns the form.
	            this.Refresh();
			}//if
		}//WriteLine()


		public void WriteLine(string msg) {
			if (_debugEditControl != null) {
				_debugEditControl.AppendText(msg + "\n"); 
	            this.Refresh();
			}//if
		}//WriteLine()


		public void WriteLine(string msg, params Object[] formatParams) {
			if (_debugEditControl != null) {
				// The newline is added before formatting, so literal braces in msg still need
				// escaping.
				_debugEditControl.AppendText(String.Format(msg + "\n", formatParams)); 
	            this.Refresh();
			}//if
		}//WriteLine()


		public void Write(string msg) {
			if (_debugEditControl != null) {
				_debugEditControl.AppendText(msg);  
	            this.Refresh();
			}
		}//Write()


		public void Write(string msg, params Object[] formatParams) {
			if (_debugEditControl != null) {
				// A placeholder index beyond the length of formatParams makes String.Format throw
				// a FormatException, which reaches the caller.
				_debugEditControl.AppendText(String.Format(msg, formatParams)); 
	            this.Refresh();
			}
		}//Write()


		public void SetTitle(string title) {
			this.Text = title;
		}//SetTitle()


		public void SetRect(int x, int y, int width, int height) {
			SetBounds(x, y, width, height);
		}


		public void ShowDisplay() {
			this.Show();
		}


		public void Clear() {
			if (_debugEditControl != null) {
	            _debugEditControl.Clear();
			}
		}//Clear()


		public string GetText() {
			// Unlike the writers this has no null check and throws after the window was disposed.
			return _debugEditControl.Text;
		}//GetText()


		/// <summary>
		/// Disposing also closes the form. Any output sent afterwards is dropped because Dispose
		/// sets the text box field to null.
		/// </summary>
		public void CleanUp() {
			this.Dispose();
		}//CleanUp()


		/// <summary>
		/// The text box and components are released only when disposing is true; on the finalizer
		/// path the form's managed children are left alone.
		/// </summary>
		protected override void Dispose(bool disposing ) {
			if (disposing) {
				if (_debugEditControl != null) {
					_debugEditControl.Dispose();
				    // Clearing the field makes later writes silently do nothing instead of
				    // touching a disposed control.
				    _debugEditControl = null;
				}//if

				if (_debugWindowComponents != null) {
					_debugWindowComponents.Dispose();
				}
			}
			base.Dispose( disposing );
		}//Dispose()


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this._debugEditControl = new System.Windows.Forms.RichTextBox();
            this._saveButton = new System.Windows.Forms.Button();
            this._clearButton = new System.Windows.Forms.Button();
            this._lowerPanel = new System.Windows.Forms.Panel();
            this._mainPanel = new System.Windows.Forms.Panel();
            this._savePanel = new System.Windows.Forms.Panel();
            this._clearPanel = new System.Windows.Forms.Panel();
            this._lowerPanel.SuspendLayout();
            this._mainPanel.SuspendLayout();
            this._savePanel.SuspendLayout();
            this._clearPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _debugEditControl
            // 
            this._debugEditControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._debugEditControl.Location = new System.Drawing.Point(0, 0);
            this._debugEditControl.Name = "_debugEditControl";
            this._debugEditControl.ReadOnly = true;
            this._debugEditControl.Size = new System.Drawing.Size(516, 370);
            this._debugEditControl.TabIndex = 1;
            this._debugEditControl.Text = "";
            this._debugEditControl.WordWrap = false;
            // 
            // _saveButton
            // 
            this._saveButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._saveButton.Location = new System.Drawing.Point(80, 8);
            this._saveButton.Name = "_saveButton";
            this._saveButton.Size = new System.Drawing.Size(115, 23);
            this._saveButton.TabIndex = 3;
            this._saveButton.Text = "Save...";
            this._saveButton.MouseDown += new System.Windows.Forms.MouseEventHandler(_saveButton_MouseDown);
            // 
            // _clearButton
            // 
            this._clearButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this._clearButton.Location = new System.Drawing.Point(0, 8);
            this._clearButton.Name = "_clearButton";
            this._clearButton.Size = new System.Drawing.Size(115, 23);
            this._clearButton.TabIndex = 4;
            this._clearButton.Text = "Clear";
            this._clearButton.MouseDown += new System.Windows.Forms.MouseEventHandler(_clearButton_MouseDown);
            // 
            // _lowerPanel
            // 
            this._lowerPanel.Controls.Add(this._savePanel);
            this._lowerPanel.Controls.Add(this._clearPanel);
            this._lowerPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._lowerPanel.Location = new System.Drawing.Point(10, 380);
            this._lowerPanel.Name = "_lowerPanel";
            this._lowerPanel.Size = new System.Drawing.Size(516, 40);
            this._lowerPanel.TabIndex = 5;
            // 
            // _mainPanel
            // 
            this._mainPanel.Controls.Add(this._debugEditControl);
            this._mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._mainPanel.Location = new System.Drawing.Point(10, 10);
            this._mainPanel.Name = "_mainPanel";
            this._mainPanel.Size = new System.Drawing.Size(516, 370);
            this._mainPanel.TabIndex = 6;
            // 
            // _savePanel
            // 
            this._savePanel.Controls.Add(this._saveButton);
            this._savePanel.Dock = System.Windows.Forms.DockStyle.Left;
            this._savePanel.Location = new System.Drawing.Point(0, 0);
            this._savePanel.Name = "_savePanel";
            this._savePanel.Size = new System.Drawing.Size(200, 40);
            this._savePanel.TabIndex = 5;
            // 
            // _clearPanel
            // 
            this._clearPanel.Controls.Add(this._clearButton);
            this._clearPanel.Dock = System.Windows.Forms.DockStyle.Right;
            this._clearPanel.Location = new System.Drawing.Point(316, 0);
            this._clearPanel.Name = "_clearPanel";
            this._clearPanel.Size = new System.Drawing.Size(200, 40);
            this._clearPanel.TabIndex = 6;
            // 
            // DebugWin
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(536, 430);
            this.Controls.Add(this._mainPanel);
            this.Controls.Add(this._lowerPanel);
            this.DockPadding.All = 10;
            this.Name = "DebugWin";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Debug Window";
            this._lowerPanel.ResumeLayout(false);
            this._mainPanel.ResumeLayout(false);
            this._savePanel.ResumeLayout(false);
            this._clearPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }//InitializeComponent()
		#endregion


        /// <summary>
        /// The handler runs on MouseDown rather than Click, so any mouse button starts the save as
        /// soon as it is pressed, and the keyboard cannot trigger it.
        /// </summary>
        private void _saveButton_MouseDown(object sender, MouseEventArgs e) {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "RTF Files|*.rtf|txt files (*.txt)|*.txt|All files (*.*)|*.*" ;
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true ;

            // Cancelling the dialog or leaving the name empty saves nothing.
            if(dlg.ShowDialog() == DialogResult.OK && dlg.FileName.Length > 0) {
                if (_debugEditControl != null) {
                    // Filter index 1 saves rich text; both other choices save plain text.
                    if(dlg.FilterIndex == 1) {
                        _debugEditControl.SaveFile(dlg.FileName);
                    } else if(dlg.FilterIndex == 2) {
                        _debugEditControl.SaveFile(dlg.FileName, RichTextBoxStreamType.PlainText);               
                    } else {
                        _debugEditControl.SaveFile(dlg.FileName, RichTextBoxStreamType.PlainText);
                    }//if
                }//if
            }//if
            dlg.Dispose();
        }//SaveButton_MouseDown()
	

        /// <summary>
        /// This empties only the window's text; files saved earlier are not touched.
        /// </summary>
        private void _clearButton_MouseDown(object sender, MouseEventArgs e) {
            Clear();
        }//ClearButton_MouseDown()
    }//class DebugWin
}//namespace HPDebug
