using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Shows a small "Please wait" window while the caller's thread loads a policy or the central
    /// list. The window runs on a thread of its own, since the caller's thread stays busy until
    /// it calls ClosePleaseWaitDialog.
    /// </summary>
    public static class PleaseWaitHandler
    {
        private static readonly object s_lock = new object();
        private static Form s_waitForm;
        private static ManualResetEvent s_shown;

        public static void ShowPleaseWaitDialog()
        {
            lock (s_lock)
            {
                if (s_waitForm != null)
                {
                    return;
                }

                Form form = new Form();
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.ControlBox = false;
                form.ShowInTaskbar = false;
                form.TopMost = true;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.ClientSize = new Size(240, 60);
                form.Text = AEResourceManager.GetString("tag_common_Please_Wait");
                Label label = new Label();
                label.Dock = DockStyle.Fill;
                label.TextAlign = ContentAlignment.MiddleCenter;
                label.Text = form.Text;
                form.Controls.Add(label);

                s_waitForm = form;
                s_shown = new ManualResetEvent(false);
                ManualResetEvent shown = s_shown;
                form.Shown += delegate { shown.Set(); };

                Thread thread = new Thread(delegate() { Application.Run(form); });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
        }

        public static void ClosePleaseWaitDialog()
        {
            Form form;
            ManualResetEvent shown;
            lock (s_lock)
            {
                form = s_waitForm;
                shown = s_shown;
                s_waitForm = null;
                s_shown = null;
            }
            if (form == null)
            {
                return;
            }

            // The window's handle exists once it has been shown; close it on its own thread.
            shown.WaitOne();
            form.BeginInvoke(new MethodInvoker(form.Close));
        }
    }
}
