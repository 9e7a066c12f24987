using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// The maintenance-mode duration box of AEMaintenanceModeDlg. The dialog checks the typed keys
    /// and converts the text itself (KeyPress, TextChanged); this box only carries the text.
    /// </summary>
    public class AEMaintenanceModeTextBox : TextBox
    {
    }
}
