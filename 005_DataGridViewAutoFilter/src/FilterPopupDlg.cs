/*
 * A drop-down filter control that shows a checked list of values, with a search box above it and
 * OK and Cancel buttons below. Item 0 acts as a master entry: checking it checks every item,
 * clearing it clears every item, and toggling any other item sets it to Indeterminate or Unchecked
 * and enables or disables OK. CheckedItems and ItemIndex look rows up through the primary key that
 * the DataSource setter puts on the bound DataTable, so DataSource must be assigned before either
 * is used. OK raises FilterPopupSelectionDone, while Cancel and focus leaving the whole control
 * clear the search text and raise FocusLost.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace DataGridViewAutoFilter
{
    public class FilterPopupDlg : UserControl
    {
        #region Private fields

        //private variables
        private System.ComponentModel.IContainer components;
        private CheckedListBox chkListBox;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private SearchTextBox txtSearch;
        /// <summary>
        /// Backing delegates for the two public events; each is null-checked before it is raised.
        /// </summary>
        private FilterPopupSelectionDoneEventHandler FilterPopupSelectionDoneEvent;
        private FocusLostEventHandler FocusLostEvent;

        #endregion

        #region Constructor Destructor

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.chkListBox = new System.Windows.Forms.CheckedListBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtSearch = new SearchTextBox();
            this.SuspendLayout();
            // 
            // chkListBox
            // 
            this.chkListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.chkListBox.CheckOnClick = true;
            this.chkListBox.FormattingEnabled = true;
            this.chkListBox.Location = new System.Drawing.Point(0, 20);
            this.chkListBox.Name = "chkListBox";
            this.chkListBox.Size = new System.Drawing.Size(144, 139);
            this.chkListBox.TabIndex = 0;
            this.chkListBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chkListBox_MouseUp);
            this.chkListBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.chkListBox_KeyUp);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(6, 165);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(61, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(71, 165);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(67, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // txtSearch
            // 
            this.txtSearch.ActiveFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearch.BackColor = System.Drawing.SystemColors.Window;
            this.txtSearch.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.txtSearch.ForeColor = System.Drawing.SystemColors.GrayText;
            this.txtSearch.InactiveFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))));
            this.txtSearch.Location = new System.Drawing.Point(0, 0);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(144, 20);
            this.txtSearch.TabIndex = 3;
            // 
            // FilterPopupDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.txtSearch);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.chkListBox);
            this.Name = "FilterPopupDlg";
            this.Size = new System.Drawing.Size(144, 196);
            this.ResumeLayout(false);

        }
        #endregion

        #region Public fields

        /// <summary>
        /// Two pixels larger than the 144 x 196 size set in InitializeComponent.
        /// </summary>
        public int MinControlWidth = 146;
        public int MinControlHeight = 198;

        #endregion

        public FilterPopupDlg()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it overwrites the button texts that the
            // designer code sets.
            setLocalizeString();

            btnOk.Click += new System.EventHandler(btnOk_Click);
            txtSearch.TextChanged += new System.EventHandler(txtSearch_TextChanged);

            // Cancel is not hooked here; it raises FocusLost through its own Click handler.
            chkListBox.LostFocus += new EventHandler(childControl_LostFocus);
            btnOk.LostFocus += new EventHandler(childControl_LostFocus);
            txtSearch.LostFocus += new EventHandler(childControl_LostFocus);          
        }

        private void setLocalizeString()
        {
            // Languages not matched below keep the designer texts "&OK" and "&Cancel".
            String lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            switch (lang)
            {
                case "en":
                    this.btnOk.Text = "&OK";
                    this.btnCancel.Text = "&Cancel";
                    break;
                case "ja":
                    this.btnOk.Text = "&OK";
                    this.btnCancel.Text = "キャンセル(&amp;C)";
                    break;
                case "de":
                    this.btnOk.Text = "&OK";
                    this.btnCancel.Text = "&Abbrechen";
                    break;
                case "fr":
                    this.btnOk.Text = "&OK";
                    this.btnCancel.Text = "&Annuler";
                    break;
                case "es":
                    this.btnOk.Text = "&Aceptar";
                    this.btnCancel.Text = "&Cancelar";
                    break;
                case "zh":
                    this.btnOk.Text = "确定(&amp;O)";
                    this.btnCancel.Text = "取消(&amp;C)";
                    break;
                case "pt":
                    this.btnOk.Text = "&OK";
                    this.btnCancel.Text = "&Cancelar";
                    break;
            }
        }
        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            // Re-filters the list on every change to the search text, including the reset to ""
            // made on close.
            ExtensionMethods.FilterRows(chkListBox, this.txtSearch.Text);
        }

        void childControl_LostFocus(object sender, EventArgs e)
        {
            // ContainsFocus is still true when focus moves between child controls, so only leaving
            // the whole control ends the popup.
            if (!this.ContainsFocus)
            {
                // Clearing the text fires TextChanged, which calls FilterRows with an empty string
                // before listeners hear of the focus loss.
                this.txtSearch.Text = "";
                if (FocusLostEvent != null)
                {
                    FocusLostEvent(sender, e);
                }
            }
        }
        void btnOk_Click(object sender, EventArgs e)
        {
            if (FilterPopupSelectionDoneEvent != null)
            {
                FilterPopupSelectionDoneEvent(sender, e);
            }
        }

        #region Public properties
        public int ItemHeight
        {
            set
            {
                chkListBox.ItemHeight = value;
            }
            get
            {
                return chkListBox.ItemHeight;
            }
        }

        /// <summary>
        /// The setter only checks items and never unchecks any; strings with no matching key row
        /// are skipped.
        /// </summary>
        public List<string> CheckedItems
        {
            set
            {
                foreach (string str in value)
                {
                    // Depends on DataSource having been set to a BindingSource over a DataTable,
                    // whose first column is the key for Rows.Find.
                    DataTable grdListViewDT = ((BindingSource)chkListBox.DataSource).DataSource as DataTable;
                    DataRow dr = grdListViewDT.Rows.Find(str);
                    if (dr != null)
                    {
                        // A list holding only "(All)" checks every item; if the list also holds
                        // other values, "(All)" is treated like any other row.
                        if (value.Count == 1
                            && !string.IsNullOrEmpty(str)
                            && str.Equals("(All)"))
                        {
                            CheckedAll(true);
                        }
                        else
                        {
                            // Uses the DataTable row position as the list index, so the list order
                            // must match the table order.
                            int row_num = grdListViewDT.Rows.IndexOf(dr);
                            if (row_num != -1)
                                chkListBox.SetItemChecked(row_num, true);
                        }
                    }
                }
            }

            // Returns the first-column text of each checked row in list order.
            get
            {
                List<string> list = new List<string>();
                foreach (DataRowView dgr in chkListBox.CheckedItems)
                {
                    // CheckedListBox.CheckedItems also contains Indeterminate items, so "(All)" is
                    // dropped when it is only partly checked.
                    if (dgr[0].ToString().Equals("(All)"))
                    {
                        int itemIndex = ItemIndex(dgr[0].ToString());
                        if (itemIndex != -1
                            && chkListBox.GetItemCheckState(itemIndex) == CheckState.Indeterminate)
                            continue;
                    }
                    list.Add(dgr[0].ToString());
                }
                return list;
            }
        }
        /// <summary>
        /// An empty list means item 0 is fully Checked, so nothing is excluded. Example: items
        /// [master, A, B, C] with only B checked gives A and C.
        /// </summary>
        public List<string> UnCheckedItems
        {
            get
            {
                List<string> list = new List<string>();
                if (chkListBox.GetItemCheckState(0) == CheckState.Checked)
                    return list;

                // Starts at 1 to skip the master item.
                for (int i = 1; i < chkListBox.Items.Count; i++)
                {
                    if (!chkListBox.CheckedIndices.Contains(i))
                        list.Add(chkListBox.GetItemText(chkListBox.Items[i]));
                }
                return list;
            }
        }
        /// <summary>
        /// Returns -1 when no row has that key text.
        /// </summary>
        private int ItemIndex(string itemText)
        {
            int index = -1;
            DataTable grdListViewDT = ((BindingSource)chkListBox.DataSource).DataSource as DataTable;
            DataRow dr = grdListViewDT.Rows.Find(itemText);
            if (dr != null)
                index = grdListViewDT.Rows.IndexOf(dr);

            return index;
        }
        /// <summary>
        /// Sets every item, item 0 included, but leaves the OK button's enabled state unchanged.
        /// </summary>
        public void CheckedAll(bool bCheck)
        {
            for (int i = 0; i < chkListBox.Items.Count; i++)
            {
                chkListBox.SetItemChecked(i, bCheck);
            }
        }

        public CheckedListBox.ObjectCollection Items
        {
            get
            {
                return chkListBox.Items as CheckedListBox.ObjectCollection;
            }
        }

        /// <summary>
        /// Only a BindingSource over a DataTable is accepted; any other value is ignored and the
        /// previous source stays bound.
        /// </summary>
        public object DataSource
        {
            get
            {
                return chkListBox.DataSource;
            }

            set
            {
                DataColumn[] cols = new DataColumn[1];
                BindingSource bsDropDown = value as BindingSource;
                if (bsDropDown != null)
                {
                    DataTable grdListViewDT = bsDropDown.DataSource as DataTable;
                    cols[0] = grdListViewDT.Columns[0];
                    // Makes the first column the key so that Rows.Find works. Setting it fails if
                    // that column holds duplicate or null values.
                    grdListViewDT.PrimaryKey = cols;
                    chkListBox.DataSource = value;
                }
            }
        }

        public String DisplayMember
        {
            get
            {
                return chkListBox.DisplayMember;
            }
            set
            {
                chkListBox.DisplayMember = value;
            }
        }

        /// <summary>
        /// Custom accessors forward subscriptions to the private delegate raised by btnOk_Click.
        /// </summary>
        public event FilterPopupSelectionDoneEventHandler FilterPopupSelectionDone
        {
            add
            {
                FilterPopupSelectionDoneEvent += value;
            }
            remove
            {
                FilterPopupSelectionDoneEvent -= value;
            }
        }

        public event FocusLostEventHandler FocusLost
        {
            add
            {
                FocusLostEvent += value;
            }
            remove
            {
                FocusLostEvent -= value;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Hides Control.Focus instead of overriding it, so focus goes to the list only when called
        /// through a FilterPopupDlg reference.
        /// </summary>
        public new bool Focus()
        {
            return chkListBox.Focus();
        }

        #endregion
        #region Private methods

        /// <summary>
        /// Behaves like losing focus but without the ContainsFocus test, and leaves the check
        /// states as they are.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.txtSearch.Text = "";
            if (FocusLostEvent != null)
            {
                FocusLostEvent(sender, e);
            }
        }

        /// <summary>
        /// Runs after a click has toggled an item, because CheckOnClick is set.
        /// </summary>
        private void chkListBox_MouseUp(object sender, MouseEventArgs e)
        {
            itemCheckedChange();
        }

        private void chkListBox_KeyUp(object sender, KeyEventArgs e)
        {
            // Space is the keyboard way to toggle the selected item.
            if (e.KeyCode == Keys.Space)
                itemCheckedChange();
        }

        private void itemCheckedChange()
        {
            // SelectedIndex tells which item was just toggled.
            if (chkListBox.SelectedIndex == 0)
            {
                if (chkListBox.GetItemChecked(0))
                {
                    CheckedAll(true);
                    btnOk.Enabled = true;
                }
                else
                {
                    CheckedAll(false);
                    btnOk.Enabled = false;
                }
            }
            else
            {
                // GetItemChecked and CheckedItems both count an Indeterminate item as checked.
                // Example with [master, A, B]: checking A gives a count of 1 with item 0
                // unchecked, so item 0 becomes Indeterminate. Unchecking A then leaves only item 0
                // in the count, so it is cleared and OK is disabled.
                if (chkListBox.CheckedItems.Count > 0)
                {
                    btnOk.Enabled = true;
                    if (chkListBox.CheckedItems.Count == 1 && chkListBox.GetItemChecked(0))
                    {
                        chkListBox.SetItemCheckState(0, CheckState.Unchecked);
                        btnOk.Enabled = false;
                    }
                    else
                        chkListBox.SetItemCheckState(0, CheckState.Indeterminate);
                }
                else
                {
                    chkListBox.SetItemCheckState(0, CheckState.Unchecked);
                    btnOk.Enabled = false;
                }
            }
        }
        #endregion
    }
}
