using System;

namespace DataGridViewAutoFilter
{
    /// <summary>
    /// Raised by FilterPopupDlg when focus leaves the popup or Cancel is pressed.
    /// </summary>
    public delegate void FocusLostEventHandler(object sender, EventArgs e);
}
