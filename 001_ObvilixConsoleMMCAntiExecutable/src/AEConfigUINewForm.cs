/*
 * Helpers for the execution control list grid. They parse list XML into ConfigECLItem objects,
 * remove local rows, show selection counts, and check whether the selected rows share one source
 * or one action. A native file/folder browse call is also wrapped here, with its returned string
 * copied out. Each row carries its ConfigECLItem in the "Item" cell. Rows are told apart by
 * comparing the "Source" and "AEAction" cells with localized strings, so those texts act as the
 * row's local and allow flags.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Obvilix.Console.SDK;
using System.Xml.Linq;
using System.Linq;
using System.Runtime.InteropServices;
using Obvilix.Core.LoadinServiceExtensions;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Management;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AEConfigUI : CoreForm, ITaskEventSubscriber
    {
        /// <summary>
        /// Null or empty input returns an empty list; malformed XML makes XDocument.Parse throw.
        /// Every ITEM element at any depth becomes one item. Missing child elements fall back to
        /// defaults: empty strings for most fields, the localized unknown text for product and
        /// version, and the current time for the date. TRUSTED counts only when its text is exactly
        /// "1". Every item gets IsAllowed from bAllow.
        /// </summary>
        private List<ConfigECLItem> GetECLItemsFromXML(string strEcl, bool bAllow)
        {
            List<ConfigECLItem> lstItems = new List<ConfigECLItem>();
            if (string.IsNullOrEmpty(strEcl)) return lstItems;

            XDocument doc = XDocument.Parse(strEcl);
            // The query is lazy; it runs when Count() and AddRange enumerate it.
            IEnumerable<ConfigECLItem> items = from item in doc.Descendants(XName.Get("ITEM"))
                                         select new ConfigECLItem
                                         {
                                             // Example: PATHNAME C:\Apps\tool.dll gives FileName
                                             // tool.dll and IsDLL true. The extension test is
                                             // case-sensitive, so tool.DLL gives false.
                                             Trusted = (item.Element(XName.Get("TRUSTED")) != null ?
                                             ((item.Element(XName.Get("TRUSTED")).Value.ToString().Equals("1")) ? 1 : 0) : 0),

                                             Signature = (item.Element(XName.Get("SIGNATURE")) != null) ? item.Element(XName.Get("SIGNATURE")).Value.ToString() : "",

                                             PathName = (item.Element(XName.Get("PATHNAME")) != null) ? item.Element(XName.Get("PATHNAME")).Value.ToString() : "",

                                             DateAdded = (item.Element(XName.Get("DATE")) != null) ? item.Element(XName.Get("DATE")).Value.ToString() : DateTime.Now.ToString(),

                                             Comment = (item.Element(XName.Get("COMMENT")) != null) ? item.Element(XName.Get("COMMENT")).Value.ToString() : "",

                                             Type = (item.Element(XName.Get("TYPE")) != null) ? item.Element(XName.Get("TYPE")).Value.ToString() : "",

                                             Publisher = (item.Element(XName.Get("PUBLISHER")) != null) ? item.Element(XName.Get("PUBLISHER")).Value.ToString() : "",

                                             SerialNumber = (item.Element(XName.Get("SERIALNO")) != null) ? item.Element(XName.Get("SERIALNO")).Value.ToString() : "",

                                             ProductName = (item.Element(XName.Get("PRODUCTNAME")) != null) ? item.Element(XName.Get("PRODUCTNAME")).Value.ToString() : AEResourceManager.GetString("tag_column_UnknownProduct"),

                                             FileName = (item.Element(XName.Get("PATHNAME")) != null) ? Path.GetFileName(item.Element(XName.Get("PATHNAME")).Value.ToString()) : "",

                                             FileVersion = (item.Element(XName.Get("FILEVERSION")) != null) ? item.Element(XName.Get("FILEVERSION")).Value.ToString() : AEResourceManager.GetString("tag_column_UnknownVersion"),

                                             IsDLL = (item.Element(XName.Get("PATHNAME")) != null) && Path.GetExtension(item.Element(XName.Get("PATHNAME")).Value.ToString()).Equals(".dll"),
                                             IsAllowed = bAllow
                                         };

            if (items != null && items.Count() > 0)
            {
                lstItems.AddRange(items);
            }

            return lstItems;
        }

        /// <summary>
        /// Returns the text after the last backslash: "C:\Tools\App" gives "App", and a path ending
        /// in a backslash gives "". A path with no backslash is returned whole, and forward slashes
        /// are not split.
        /// </summary>
        private string GetFolderNameFromPath(string filePath)
        {
            string folderName = "";
            if (!String.IsNullOrEmpty(filePath))
            {
                string[] folders = filePath.Split('\\');
                folderName = folders[folders.Length - 1];
            }
            return folderName;
        }

        /// <summary>
        /// The native call hands back the selection as a BSTR, which is copied into o_Selection and
        /// then freed here. With a null pointer, o_Selection keeps its old value. The other ref
        /// flags come back as the native dialog set them, and the native result is returned.
        /// </summary>
        private bool ShowBrowseFileFolderDlg(ref string o_Selection, ref bool o_subFolders, ref bool o_includeDlls, ref bool o_bAllow, ref bool bFile)
        {
            IntPtr selection = IntPtr.Zero;
            bool bRes = AELoadinConstants.BrowseFilesFolders(ref selection, ref o_subFolders, ref o_includeDlls, ref o_bAllow, ref bFile);
            if (selection != IntPtr.Zero)
            {
                o_Selection = Marshal.PtrToStringBSTR(selection);
                AELoadinConstants.SysFreeString(selection);
            }
            return bRes;
        }

        /// <summary>
        /// Only rows whose source is local are removed, from both _LocalList and the grid; other
        /// rows are skipped. One confirmation covers the whole batch and is asked at the first
        /// local row. Any answer but Yes stops the loop, so no row is removed.
        /// </summary>
        private void RemoveFileRow()
        {
            if ((dgvFiles.SelectedRows != null) && (dgvFiles.SelectedRows.Count >= 1))
            {		
                bool confirmed = false;
                ConfigECLItem selItem;
                bool isLocalItem = false;

                foreach (DataGridViewRow dr in dgvFiles.SelectedRows)
                {
                    selItem = dr.Cells["Item"].Value as ConfigECLItem;
                    isLocalItem = dr.Cells["Source"].Value.Equals(AEResourceManager.GetString("tag_Local"));
                    if (selItem != null)
                    {
                        if (isLocalItem)
                        {
                            if (!confirmed)
                            {
                                if (System.Windows.Forms.DialogResult.Yes !=
                                    m_console.ShowMessageBox(AEResourceManager.GetString("tag_DeleteConfirmation_Message"), AEResourceManager.GetString("tag_ae_ProductMotto"), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                                {
                                    break;
                                }
                                else
                                {
                                    confirmed = true;
                                }
                            }

                            if (confirmed)
                            {
                                _LocalList.Remove(selItem);
                                this.dgvFiles.Rows.Remove(dr);
                                SetModified();
                            }
                        }
                    }
                }
                // The label is refreshed after the loop; the identify button update below runs
                // even when nothing was selected.
                SetEntriesLabel();
            }
            UpdateIdentifileButton();
        }

        /// <summary>
        /// Updates only while the files view is shown. An empty grid uses the zero-entries text;
        /// otherwise the text shows the total and selected row counts.
        /// </summary>
        private void SetEntriesLabel()
        {
            if (rdbShowFiles.Checked)
            {
                if (dgvFiles.RowCount == 0)
                    this.lblEntries.Text = string.Format(AEResourceManager.GetString("tag_aeconfig_lblEntriesText"), this.dgvFiles.RowCount);
                else
                    this.lblEntries.Text = string.Format(AEResourceManager.GetString("tag_pd_groupBoxItemEntriesText"), this.dgvFiles.RowCount, (this.dgvFiles.SelectedRows != null) ? this.dgvFiles.SelectedRows.Count : 0);
            }
        }

        /// <summary>
        /// True when every selected row is local, or every one is not; false on an empty selection.
        /// nSingleSource holds the first row's kind (1 local, 0 other), and the loop stops at the
        /// first row that differs.
        /// </summary>
        private bool OnlySingleSource()
        {
            bool bSingleSource = false;
            int nSingleSource = -1;
            foreach (DataGridViewRow dr in dgvFiles.SelectedRows)
            {
                bSingleSource = true;
                bool isLocal = dr.Cells["Source"].Value.Equals(AEResourceManager.GetString("tag_Local"));
                int nThisSource = (isLocal == true) ? 1 : 0;
                if (nSingleSource == -1)
                {
                    nSingleSource = nThisSource;
                }
                else
                {
                    if (nSingleSource != nThisSource)
                    {
                        bSingleSource = false;
                        break;
                    }
                }
            }
            return bSingleSource;
        }

        /// <summary>
        /// Same check as OnlySingleSource, but on the action cell: rows showing the Allow text
        /// count as 1 and any other text as 0.
        /// </summary>
        private bool OnlySingleAction()
        {
            bool bSingleAction = false;
            int nSingleAction = -1;
            foreach (DataGridViewRow dr in dgvFiles.SelectedRows)
            {
                bSingleAction = true;
                bool isAllow = dr.Cells["AEAction"].Value.Equals(AEResourceManager.GetString("tag_common_Allow"));
                int nThisAction = (isAllow == true) ? 1 : 0;
                if (nSingleAction == -1)
                {
                    nSingleAction = nThisAction;
                }
                else
                {
                    if (nSingleAction != nThisAction)
                    {
                        bSingleAction = false;
                        break;
                    }
                }
            }
            return bSingleAction;
        }
    }
}
