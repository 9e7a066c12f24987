using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace DataGridViewAutoFilter
{
    /// <summary>
    /// A column header with a drop-down button. The button opens a FilterPopupDlg that lists the
    /// column's distinct values under "(All)"; OK shows only the rows holding a checked value.
    /// The grid must be bound through a BindingSource to a DataTable. The filters of all columns
    /// apply together.
    /// </summary>
    public class DataGridViewAutoFilterColumnHeaderCell : DataGridViewColumnHeaderCell
    {
        private const string AllItem = "(All)";
        private const int ButtonWidth = 16;

        private FilterPopupDlg m_popup;
        private string m_filter;
        private List<string> m_checkedValues;

        /// <summary>
        /// Used by the grid when it clones the cell.
        /// </summary>
        public DataGridViewAutoFilterColumnHeaderCell()
        {
        }

        /// <summary>
        /// Takes over the value and look of the header cell it replaces.
        /// </summary>
        public DataGridViewAutoFilterColumnHeaderCell(DataGridViewColumnHeaderCell oldHeaderCell)
        {
            this.ContextMenuStrip = oldHeaderCell.ContextMenuStrip;
            this.ErrorText = oldHeaderCell.ErrorText;
            this.Tag = oldHeaderCell.Tag;
            this.ToolTipText = oldHeaderCell.ToolTipText;
            this.Value = oldHeaderCell.Value;
            this.ValueType = oldHeaderCell.ValueType;
            if (oldHeaderCell.HasStyle)
                this.Style = oldHeaderCell.Style;
        }

        /// <summary>
        /// Describes the grid's filtering, e.g. "12 of 40 rows shown"; empty when it shows all.
        /// </summary>
        public static string GetFilterStatus(DataGridView dataGridView)
        {
            BindingSource source = dataGridView.DataSource as BindingSource;
            DataTable table = source == null ? null : source.DataSource as DataTable;
            if (table == null || String.IsNullOrEmpty(source.Filter))
                return String.Empty;

            return String.Format("{0} of {1} rows shown", source.Count, table.Rows.Count);
        }

        /// <summary>
        /// Opens the filter list below the header.
        /// </summary>
        public void ShowDropDownList()
        {
            DataGridView grid = this.DataGridView;
            DataTable table = GetTable(grid);
            if (table == null || OwningColumn == null || m_popup != null)
                return;

            string column = ColumnName;
            if (!table.Columns.Contains(column))
                return;

            DataTable values = new DataTable();
            values.Columns.Add(column, typeof(string));
            values.Rows.Add(AllItem);
            SortedSet<string> distinct = new SortedSet<string>(StringComparer.CurrentCultureIgnoreCase);
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState != DataRowState.Deleted)
                    distinct.Add(Convert.ToString(row[column]));
            }
            foreach (string value in distinct)
            {
                if (value != AllItem)
                    values.Rows.Add(value);
            }

            m_popup = new FilterPopupDlg();
            Rectangle header = grid.GetCellDisplayRectangle(ColumnIndex, -1, false);
            m_popup.Width = Math.Max(m_popup.MinControlWidth, header.Width);
            m_popup.Height = m_popup.MinControlHeight;
            m_popup.Location = new Point(Math.Max(0, header.Right - m_popup.Width), header.Bottom);
            grid.Controls.Add(m_popup);

            BindingSource valueSource = new BindingSource();
            valueSource.DataSource = values;
            m_popup.DataSource = valueSource;
            m_popup.DisplayMember = column;
            if (m_checkedValues == null)
                m_popup.CheckedAll(true);
            else
                m_popup.CheckedItems = m_checkedValues;

            m_popup.FilterPopupSelectionDone += new FilterPopupSelectionDoneEventHandler(Popup_SelectionDone);
            m_popup.FocusLost += new FocusLostEventHandler(Popup_FocusLost);
            m_popup.BringToFront();
            m_popup.Visible = true;
            m_popup.Focus();
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
                                      DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
                                      DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
                                      DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText,
                       cellStyle, advancedBorderStyle, paintParts);

            if ((paintParts & DataGridViewPaintParts.ContentBackground) != 0)
            {
                Rectangle button = ButtonBounds(cellBounds);
                ControlPaint.DrawComboButton(graphics, button, m_filter == null ? ButtonState.Normal : ButtonState.Checked);
            }
        }

        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            Rectangle cell = new Rectangle(Point.Empty, this.Size);
            if (e.Button == MouseButtons.Left && ButtonBounds(cell).Contains(e.X, e.Y))
            {
                ShowDropDownList();
                return;
            }
            base.OnMouseDown(e);
        }

        private static Rectangle ButtonBounds(Rectangle cellBounds)
        {
            int height = Math.Min(cellBounds.Height - 4, ButtonWidth);
            return new Rectangle(cellBounds.Right - ButtonWidth - 2, cellBounds.Top + (cellBounds.Height - height) / 2, ButtonWidth, height);
        }

        private string ColumnName
        {
            get
            {
                return String.IsNullOrEmpty(OwningColumn.DataPropertyName) ? OwningColumn.Name : OwningColumn.DataPropertyName;
            }
        }

        private static DataTable GetTable(DataGridView grid)
        {
            BindingSource source = grid == null ? null : grid.DataSource as BindingSource;
            return source == null ? null : source.DataSource as DataTable;
        }

        private void Popup_SelectionDone(object sender, EventArgs e)
        {
            List<string> uncheckedValues = m_popup.UnCheckedItems;
            List<string> checkedValues = m_popup.CheckedItems;
            checkedValues.Remove(AllItem);

            if (uncheckedValues.Count == 0)
            {
                m_filter = null;
                m_checkedValues = null;
            }
            else
            {
                List<string> literals = new List<string>();
                foreach (string value in checkedValues)
                    literals.Add(ExtensionMethods.Literal(value));
                m_filter = String.Format("ISNULL(CONVERT({0}, 'System.String'), '') IN ({1})",
                                         ExtensionMethods.ColumnName(ColumnName), String.Join(", ", literals.ToArray()));
                m_checkedValues = checkedValues;
            }

            DataGridView grid = this.DataGridView;
            HidePopup();
            ApplyFilters(grid);
        }

        private void Popup_FocusLost(object sender, EventArgs e)
        {
            HidePopup();
        }

        private void HidePopup()
        {
            if (m_popup == null)
                return;

            FilterPopupDlg popup = m_popup;
            m_popup = null;
            if (popup.Parent != null)
                popup.Parent.Controls.Remove(popup);
            popup.Dispose();
        }

        private static void ApplyFilters(DataGridView grid)
        {
            BindingSource source = grid == null ? null : grid.DataSource as BindingSource;
            if (source == null)
                return;

            List<string> filters = new List<string>();
            foreach (DataGridViewColumn column in grid.Columns)
            {
                DataGridViewAutoFilterColumnHeaderCell cell = column.HeaderCell as DataGridViewAutoFilterColumnHeaderCell;
                if (cell != null && cell.m_filter != null)
                    filters.Add("(" + cell.m_filter + ")");
            }
            source.Filter = filters.Count == 0 ? null : String.Join(" AND ", filters.ToArray());
            grid.InvalidateRow(-1);
        }
    }
}
