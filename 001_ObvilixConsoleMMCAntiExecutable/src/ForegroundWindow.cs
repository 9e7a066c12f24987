/*
 * Wraps whichever window currently has the foreground in a single IWin32Window instance, for use
 * where Windows Forms expects an owner window; the handle is fetched anew on every Handle read, so
 * it follows focus changes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class ForegroundWindow : IWin32Window
    {
        private ForegroundWindow() { }
        private static ForegroundWindow _window = new ForegroundWindow();
        public static IWin32Window Instance
        {
            get { return _window; }
        }

        #region IWin32Window Members

        IntPtr IWin32Window.Handle
        {
            get { return GetForegroundWindow(); }
        }

        #endregion

        [DllImport("User32")]
        private extern static IntPtr GetForegroundWindow();
    }
}
