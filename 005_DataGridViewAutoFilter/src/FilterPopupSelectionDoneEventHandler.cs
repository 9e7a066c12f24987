using System;

namespace DataGridViewAutoFilter
{
    /// <summary>
    /// Raised by FilterPopupDlg when OK accepts the checked values.
    /// </summary>
    public delegate void FilterPopupSelectionDoneEventHandler(object sender, EventArgs e);
}
