/*
 * Declares the operations of a debug output display: writing lines or text, optionally with format
 * arguments, setting its title and rectangle, showing it, clearing it, reading its text back and
 * cleaning up.
 */
using NorreMex.App.HPTools;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace NorreMex.App.HPTools.HPDebug
{
    internal interface IDebug
    {
        void WriteLine();
        void WriteLine(string msg);
        void WriteLine(string msg, params object[] formatParams);
        void Write(string msg);
        void Write(string msg, params object[] formatParams);
        void SetTitle(string title);
        void SetRect(int x, int y, int width, int height);
        void ShowDisplay();
        void Clear();
        string GetText();
        void CleanUp();
    }
}
