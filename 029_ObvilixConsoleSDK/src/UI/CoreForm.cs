using System;
using System.Windows.Forms;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The base of every loadin dialog; such a dialog is shown through ICoreConsole.ShowDialog so
    /// the console can parent and theme it.
    /// </summary>
    public class CoreForm : Form
    {
    }
}
