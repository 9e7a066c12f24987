/*
 * Orders ListView items for an IComparer-based sort. Column 1 compares subitem text with
 * String.Compare, any other column compares the items' checked state, and a descending flag
 * negates the result.
 */
namespace Obvilix.Console.MMC.AntiExecutable {
    using System;
    using System.Collections;
    using System.Windows.Forms;

    internal class ListViewItemComparer : IComparer {
        private int m_col;
        private bool m_bSortAscending;

        /// <summary>
        /// With column -1, Compare treats every pair as equal, so the ascending flag left false
        /// here never matters.
        /// </summary>
        public ListViewItemComparer() {
            m_col = -1;
        }
        public ListViewItemComparer(int column, bool i_bSortAscending) {
            m_bSortAscending = i_bSortAscending;
            m_col = column;
        }

        public int Compare(object x, object y) {
            if (-1 == m_col) {
                return 0;
            }
            int returnVal = 0;
            // Only column 1 compares text; every other column, including 0, falls to the checkbox
            // comparison, and non-ListViewItem arguments fail the casts.
            if (1 == m_col) {
                returnVal = String.Compare(((ListViewItem)x).SubItems[m_col].Text, ((ListViewItem)y).SubItems[m_col].Text);
            }
            else {           //We want to let a checked item be greater than an unchecked item
                if (((ListViewItem)x).Checked == ((ListViewItem)y).Checked) {
                    returnVal = 0;
                }
                else if (((ListViewItem)x).Checked && !(((ListViewItem)y).Checked)) {
                    returnVal = 1;
                }
                else {
                    returnVal = -1;
                }
                
            }
            // Example: a checked x against an unchecked y gives 1, which turns into -1 when
            // descending, so checked items sort first.
            if (!m_bSortAscending) {
                returnVal *= -1;
            }
            return returnVal;
        }
    }
}
