/*
 * Handles the policy node actions in the console: opening the policy editor, renaming, deleting,
 * copying, exporting and importing policies, and exporting reports. Actions that change a policy
 * bracket their work with the shared in-use table in m_aeServerConfiguration.
 * LockAndSaveInUsePolicyIfNotLocked records the selected name and saves the configuration, and
 * UnlockAndSaveInUsePolicy removes the entry afterward. _PolicyNameToSettings maps names to
 * settings and is kept in step with the policy manager and the workstation groups. Configuration
 * saves retry the server lock up to five times, five seconds apart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Microsoft.Win32;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using System.Threading;
using System.IO;
using System.Xml.Xsl;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AntiExecutableLoadin : Loadin, IActionHandler
    {
        #region === Handle actions ======

        /// <summary>
        /// m_currSelectedPolicyName is set before anything else because the lock and unlock helpers
        /// read this field instead of taking a name parameter. Each branch chooses its work by
        /// comparing actionId with the loadin constants or the registered export and import
        /// actions.
        /// </summary>
        public void HandleAEPolicyNodeAction(ActionId actionId, GroupInfo selectedPolicyNodeGroupInfo)
        {
            m_currSelectedPolicyName = selectedPolicyNodeGroupInfo.Name;

            if (actionId.Equals(AELoadinConstants.PolicyControlCenter) ||
                actionId.Equals(AELoadinConstants.ViewPolicyControlCenter))
            {
                // A false return means the name is already in the in-use table. The helper has
                // already shown the message, so the action simply ends.
                if (!LockAndSaveInUsePolicyIfNotLocked())
                    return;

                if (!_PolicyNameToSettings.ContainsKey(m_currSelectedPolicyName))
                    return;

                // The wait dialog covers loading the policy and building the form, and it is
                // closed before the modal editor opens.
                PleaseWaitHandler.ShowPleaseWaitDialog();
                PolicySettings settings = _PolicyNameToSettings[m_currSelectedPolicyName];
                Policy policy = _PolicyManager.GetPolicy(settings);
                AntiExecutablePolicy antiExecutablePolicy = new AntiExecutablePolicy(policy, base.OwnerConsole, ProductInfo, this);
                antiExecutablePolicy.StartPosition = FormStartPosition.CenterScreen;
                PleaseWaitHandler.ClosePleaseWaitDialog();
                base.OwnerConsole.ShowDialog(antiExecutablePolicy);

                // Passing true saves the configuration, so the cleared in-use entry is written
                // back once the editor closes.
                UnlockAndSaveInUsePolicy(true);
            }
            else if (actionId.Equals(AELoadinConstants.RenamePolicy))
            {
                if (!LockAndSaveInUsePolicyIfNotLocked())
                    return;

                // The dialog receives every existing policy name along with the current one.
                List<string> policyNames = new List<string>(_PolicyNameToSettings.Keys);
                RenamePolicyDlg rnDlg = new RenamePolicyDlg(m_currSelectedPolicyName,policyNames);
                rnDlg.StartPosition = FormStartPosition.CenterScreen;
                DialogResult result = base.OwnerConsole.ShowDialog(rnDlg);
                if (result == DialogResult.OK)
                {
                    if (_PolicyNameToSettings.ContainsKey(m_currSelectedPolicyName))
                    {
                        // The group under the old name is removed before the rename.
                        // CreatePolicyGroupIfRequired below then builds a group under the new
                        // name.
                        RemovePolicyGroup(base.OwnerConsole.GroupsManager, _PolicyNameToSettings[m_currSelectedPolicyName]);
                        _PolicyManager.RenamePolicy(m_currSelectedPolicyName, rnDlg.PolicyName);
                        PolicySettings policySettings_RenamedPolicy = _PolicyNameToSettings[m_currSelectedPolicyName];
                        policySettings_RenamedPolicy.Name = rnDlg.PolicyName;
                        // A dictionary key cannot change in place, so the same settings object is
                        // removed under the old key and added again under the new name.
                        _PolicyNameToSettings.Remove(m_currSelectedPolicyName);
                        _PolicyNameToSettings.Add(policySettings_RenamedPolicy.Name, policySettings_RenamedPolicy);
                        CreatePolicyGroupIfRequired(base.OwnerConsole.GroupsManager, policySettings_RenamedPolicy); // If a group not existed for the renamed policy, create this group

                        // With false, only the in-memory entry is cleared. The configuration is
                        // not saved at this point.
                        UnlockAndSaveInUsePolicy(false);
                    }
                }
                else
                {
                    // On cancel, the in-use entry is removed and the configuration is saved.
                    UnlockAndSaveInUsePolicy(true);
                }
            }
            else if (actionId.Equals(AELoadinConstants.DeletePolicy))
            {
                if (!LockAndSaveInUsePolicyIfNotLocked())
                    return;

                DeletePolicyDlg dlg = new DeletePolicyDlg(m_currSelectedPolicyName);
                dlg.StartPosition = FormStartPosition.CenterScreen;
                DialogResult result = base.OwnerConsole.ShowDialog(dlg);
                if (result == DialogResult.Yes)
                {
                    if (_PolicyNameToSettings.ContainsKey(m_currSelectedPolicyName))
                    {
                        PolicySettings policyToBeDeleted = _PolicyNameToSettings[m_currSelectedPolicyName];
                        //Remove in use on the agents 
                        SyncWksPolicySettings(policyToBeDeleted, /*bRemoveInUseOnly=*/true);
                        // The order is workstation sync, then group removal, then deleting the
                        // policy by Id, then dropping the map entry.
                        RemovePolicyGroup(base.OwnerConsole.GroupsManager, policyToBeDeleted);
                        _PolicyManager.DeletePolicy(policyToBeDeleted.Id);
                        _PolicyNameToSettings.Remove(m_currSelectedPolicyName);
                        UnlockAndSaveInUsePolicy(false);
                    }
                }
                else
                {
                    UnlockAndSaveInUsePolicy(true);
                }
            }
            else if (actionId.Equals(AELoadinConstants.CopyPolicy))
            {
                if (!LockAndSaveInUsePolicyIfNotLocked())
                    return;

                // Do not display InUsePolicyNames in copy-to policy dialog
                List<String> policyNames = new List<String>(_PolicyNameToSettings.Keys);
                // Matching is done on the uppercase form of each in-use name. For example, an
                // in-use "Sales" removes a "SALES" key from the list but leaves a key spelled
                // "Sales".
                foreach (String inUsePolicyName in m_aeServerConfiguration.InUsePolicyNames.Keys)
                {
                    if (policyNames.Contains(inUsePolicyName.ToUpper()))
                    {
                        policyNames.Remove(inUsePolicyName.ToUpper());
                    }
                }
                CopyPolicyDlg dlg = new CopyPolicyDlg(policyNames, m_currSelectedPolicyName);
                dlg.StartPosition = FormStartPosition.CenterScreen;
                DialogResult result = base.OwnerConsole.ShowDialog(dlg);
                if (result == DialogResult.OK)
                {
                    // CopyPolicy returns the settings of the destination policy. If its name is
                    // already a key, the copy replaced an existing policy; otherwise a new policy
                    // was created.
                    PolicySettings tmpPolicySettings = _PolicyManager.CopyPolicy(m_currSelectedPolicyName, dlg.DestPolicy);
                    // When an existing policy is replaced, its map entry is swapped, its hidden
                    // group is rebuilt, and the workstations are synced. A new policy only gets a
                    // map entry and its group.
                    if (_PolicyNameToSettings.ContainsKey(tmpPolicySettings.Name))
                    {
                        _PolicyNameToSettings[tmpPolicySettings.Name] = tmpPolicySettings;

                        UpdateHiddenPolicyGroupFilter(base.OwnerConsole.GroupsManager, tmpPolicySettings); // remove these action belongs to old version
                        // This blocks the calling thread for two seconds between rebuilding the
                        // hidden group and syncing the workstations.
                        Thread.Sleep(2000);

                        SyncWksPolicySettings(tmpPolicySettings, /*bRemoveInUseOnly=*/false); //Cancel "In use" flag belongs to old version
                    }
                    else
                    {
                        _PolicyNameToSettings.Add(tmpPolicySettings.Name, tmpPolicySettings);
                        CreatePolicyGroupIfRequired(base.OwnerConsole.GroupsManager, tmpPolicySettings);
                    }
                    UnlockAndSaveInUsePolicy(false);
                }
                else
                {
                    UnlockAndSaveInUsePolicy(true);
                }
            }
            else if (actionId.Equals(m_ExportPolicyAction.ActionId))
            {
                // Export takes no in-use lock. It only reads the policy and writes it to a file.
                if (!_PolicyNameToSettings.ContainsKey(m_currSelectedPolicyName))
                    return;

                PleaseWaitHandler.ShowPleaseWaitDialog();
                PolicySettings settings = _PolicyNameToSettings[m_currSelectedPolicyName];
                Policy policy = _PolicyManager.GetPolicy(settings);
                PleaseWaitHandler.ClosePleaseWaitDialog();
                if (policy != null)
                {
                    // Export All Allow/Deny lists, for both new and existing policies;
                    // Even existing policies might need to update the file extensions lists, if there are any predefined new types to be added.
                    policy.IsExportPolicy = true;
                    // All is passed so every list is written, as the comment above describes.
                    policy.ToXmlFile(base.OwnerConsole, PolicySaveLoadOptions.All);
                }
            }
            else if (actionId.Equals(m_ImportPolicyAction.ActionId))
            {
                // Import changes the policy in place, so it takes the in-use lock first.
                if (!LockAndSaveInUsePolicyIfNotLocked())
                    return;

                // Button2 makes No the default answer, so pressing Enter does not start an import.
                DialogResult result = base.OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_wlv_ImportPolicyMessage"),
                                                 AEResourceManager.GetString("tag_ae_ProductMotto"),
                                                 MessageBoxButtons.YesNo,
                                                 MessageBoxIcon.Exclamation,
                                                 MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    if (!_PolicyNameToSettings.ContainsKey(m_currSelectedPolicyName))
                        return;

                    PleaseWaitHandler.ShowPleaseWaitDialog();
                    PolicySettings settings = _PolicyNameToSettings[m_currSelectedPolicyName];
                    Policy policy = _PolicyManager.GetPolicy(settings);
                    PleaseWaitHandler.ClosePleaseWaitDialog();
                    if (policy != null)
                    {
                        // Import All Allow/Deny lists, for both new and existing policies.
                        // If the former rules are missing, a full import is performed.
                        policy.IsImportPolicy = true;
                        // If imported xml file is exceed max file id / subfile id, the import failed and return false
                        if (policy.FromXmlFile(base.OwnerConsole, ProductInfo, PolicySaveLoadOptions.All))
                        {
                            // Reassign HiddenGroup to the policy, only if the import has been done successfully.
                            // Reset the HiddenGroup field to the targetted policy to ensure the def policy group filtering.
                            ReassignPolicy(policy);
                        }
                    }
                }
                // This runs whether or not the user confirmed, and whether or not FromXmlFile
                // succeeded. Passing true saves the cleared entry.
                UnlockAndSaveInUsePolicy(true);
            }
        }
        #endregion === handle actions =========


        /// <summary>
        /// Rebuilds the hidden group by removing it and then creating it, so its filter matches the
        /// current settings.
        /// </summary>
        public void UpdateHiddenPolicyGroupFilter(IWorkstationGroupsManager groupManager, PolicySettings policySettings)
        {
            RemoveHiddenPolicyGroup(groupManager, policySettings);
            CreateHiddenPolicyGroupIfRequired(groupManager, policySettings);
        }

        /// <summary>
        /// Looks up the visible group by policy name. If there is no such group, it returns before
        /// the hidden group is touched. Otherwise it locks, removes and unlocks the group, then
        /// removes the hidden group.
        /// </summary>
        public void RemovePolicyGroup(IWorkstationGroupsManager groupManager, PolicySettings policySettings)
        {
            GroupId groupId;
            if (!IsGroupExist(groupManager, policySettings.Name, out groupId))
                return;

            LockId lockId = groupManager.Lock(groupId);
            groupManager.RemoveGroup(lockId, groupId);
            groupManager.Unlock(lockId, groupId);

            RemoveHiddenPolicyGroup(groupManager, policySettings);
        }

        // Restore the hidden group after an import has been done.
        public void RemoveHiddenPolicyGroup(IWorkstationGroupsManager groupManager, PolicySettings policySettings)
        {
            GroupId groupId;
            if (!IsGroupExist(groupManager, "faehpc-" + policySettings.Id.ToString(), out groupId))
                return;

            LockId lockId = groupManager.Lock(groupId);
            groupManager.RemoveGroup(lockId, groupId);
            groupManager.Unlock(lockId, groupId);
        }

        // Return true if the consoler/controller can access the policy; Others, return false
        public bool LockAndSaveInUsePolicyIfNotLocked()
        {
            Dictionary<String, String> inUsePolicyNames = m_aeServerConfiguration.InUsePolicyNames;
            if (inUsePolicyNames.ContainsKey(m_currSelectedPolicyName))
            {
                base.OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_Message_PolicyInUse"),
                                                 AEResourceManager.GetString("tag_ae_ProductMotto"),
                                                 MessageBoxButtons.OK,
                                                 MessageBoxIcon.Hand);
                return false;
            }

            inUsePolicyNames.Add(m_currSelectedPolicyName, GetLocalhostIpAddress());
            SaveConfiguration(base.OwnerConsole);
            return true;
        }

        /// <summary>
        /// When bToBeSaved is false, only the in-memory table changes and the next save writes it
        /// out. Nothing happens if the name is not present.
        /// </summary>
        public void UnlockAndSaveInUsePolicy(Boolean bToBeSaved)
        {
            Dictionary<String, String> inUsePolicyNames = m_aeServerConfiguration.InUsePolicyNames;
            if (inUsePolicyNames.ContainsKey(m_currSelectedPolicyName))
            {
                inUsePolicyNames.Remove(m_currSelectedPolicyName);
                // The same dictionary instance is assigned back to the property.
                m_aeServerConfiguration.InUsePolicyNames = inUsePolicyNames;
                if (bToBeSaved)
                {
                    SaveConfiguration(base.OwnerConsole);
                }
            }
        }

        /// <summary>
        /// When the console launches, clear InUse Policies, if there are
        /// Inuse Policies holding the policies before the crash of Console.
        /// They are cleared by SaveConfiguration rather than Lock.
        /// </summary>
        public void UnlockAllPolicies()
        {
            Dictionary<String, String> inUsePolicyNames = m_aeServerConfiguration.InUsePolicyNames;
            // For the console UI performance, skip SaveConfiguration if there is no InUsePolicy
            if (inUsePolicyNames != null && inUsePolicyNames.Count > 0)
            {
                // This clears every entry, including entries written by other consoles.
                inUsePolicyNames.Clear();
                SaveConfiguration(base.OwnerServer);
            }
        }

        /// <summary>
        /// Each attempt tries to lock the configuration. On success, a new AEServerConfiguration is
        /// built from the current one, saved under the lock, and then unlocked. Each failed lock is
        /// followed by a five-second sleep, so five failures take about 25 seconds and return
        /// false.
        /// </summary>
        private Boolean SaveConfiguration(ICoreConsole coreConsole)
        {
            int iRetryTimes = 5;
            int iSleepTime = 5000;  // 5 seconds

            int i = 0;
            Boolean bSaved = false;

            while (i < iRetryTimes)
            {
                LockId lockId = coreConsole.Lock(m_aeServerConfiguration);
                if (lockId != null)
                {
                    AEServerConfiguration newconfiguration = new AEServerConfiguration(m_aeServerConfiguration);
                    coreConsole.SaveConfiguration(lockId, newconfiguration);
                    coreConsole.Unlock(lockId, newconfiguration);
                    bSaved = true;
                    break;
                }
                i++;
                Thread.Sleep(iSleepTime);
            }

            return bSaved;
        }

        // If there are 'In Use' flags on all policies by crash, reset them.
        private Boolean SaveConfiguration(ICoreServer coreServer)
        {
            int iRetryTimes = 5;
            int iSleepTime = 5000;  // 5 seconds

            int i = 0;
            Boolean bSaved = false;

            while (i < iRetryTimes)
            {
                LockId lockId = coreServer.Lock(m_aeServerConfiguration);
                if (lockId != null)
                {
                    AEServerConfiguration newconfiguration = new AEServerConfiguration(m_aeServerConfiguration);
                    coreServer.SaveConfiguration(lockId, newconfiguration);
                    coreServer.Unlock(lockId, newconfiguration);
                    bSaved = true;
                    break;
                }
                i++;
                Thread.Sleep(iSleepTime);
            }

            return bSaved;
        }

        /// <summary>
        /// Saves a copy of the configuration with ETLInProgress and LastSucceedETLEventTime
        /// overridden. m_aeServerConfiguration itself is not changed. There is no return value, so
        /// a failure after five attempts goes unreported.
        /// </summary>
        private void SaveETLDone(ICoreServer coreServer, DateTime lastloggedEventTime, Boolean bETLInProgress)
        {
            int iRetryTimes = 5;
            int iSleepTime = 5000;  // 5 seconds

            int i = 0;

            while (i < iRetryTimes)
            {
                LockId lockId = coreServer.Lock(m_aeServerConfiguration);
                if (lockId != null)
                {
                        AEServerConfiguration newconfiguration = new AEServerConfiguration(m_aeServerConfiguration);
                        newconfiguration.ETLInProgress = bETLInProgress;
                        newconfiguration.LastSucceedETLEventTime = lastloggedEventTime;
                        coreServer.SaveConfiguration(lockId, newconfiguration);
                        coreServer.Unlock(lockId, newconfiguration);
                        break;
                }
                i++;
                Thread.Sleep(iSleepTime);
            }
        }

        #region ==== Report related for Net Agent Console ========
        /// <summary>
        /// Only the export action is handled. Other action ids do nothing.
        /// </summary>
        public override void HandleReportAction(ActionId actionId, ReportInfo reportInfo)
        {
            if (actionId.Equals(m_exportAEReportAction.ActionId))
            {
                if (null == OwnerConsole)
                {
                    m_tracer.Error("OwnerConsole is null");
                    return;
                }
                HandleReportExport(reportInfo);
            }
        }

        /// <summary>
        /// foundInReportInfo stays true until the first format is added, so "|" is placed only
        /// between entries. With html and csv enabled, the filter becomes "html files
        /// (*.html)|*.htm;html|csv files (*.csv)|*.csv". With no attributes set to "true", it stays
        /// empty.
        /// </summary>
        private void HandleReportExport(ReportInfo reportInfo)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                bool foundInReportInfo = true;
                String filter = "";
                int filterCount = 0;
                String fileExtension = "All files (";
                String fileExtensionGetter = "";

                string value;
                // Each flag counts only when its attribute is present and its value is exactly the
                // lowercase string "true".
                if (reportInfo.Attributes.TryGetValue("canExportToHtml", out value) && value == "true")
                {
                    filterCount++;
                    filter += foundInReportInfo ? "" : "|";
                    filter += "html files (*.html)|*.htm;html";
                    fileExtension += "*.html;";
                    fileExtensionGetter += "*.htm;*.html;";
                    foundInReportInfo = false;
                }

                if (reportInfo.Attributes.TryGetValue("canExportToXml", out value) && value == "true")
                {
                    filterCount++;
                    filter += foundInReportInfo ? "" : "|";
                    filter += "xml files (*.xml)|*.xml";
                    fileExtension += "*.xml;";
                    fileExtensionGetter += "*.xml;";
                    foundInReportInfo = false;
                }



                if (reportInfo.Attributes.TryGetValue("canExportToText", out value) && value == "true")
                {
                    filterCount++;
                    filter += foundInReportInfo ? "" : "|";
                    filter += "text files (*.txt)|*.txt";
                    fileExtension += "*.txt;";
                    fileExtensionGetter += "*.txt;";
                    foundInReportInfo = false;
                }

                if (reportInfo.Attributes.TryGetValue("canExportToCsv", out value) && value == "true")
                {
                    filterCount++;
                    filter += foundInReportInfo ? "" : "|";
                    filter += "csv files (*.csv)|*.csv";
                    fileExtension += "*.csv;";
                    fileExtensionGetter += "*.csv;";
                    foundInReportInfo = false;
                }


                // The dialog starts with the report's display name in the user's documents folder.
                // The first filter entry is selected.
                saveFileDialog.FileName = reportInfo.DisplayName;

                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveFileDialog.Filter = filter;
                saveFileDialog.FilterIndex = 1;
                saveFileDialog.RestoreDirectory = true;

                // When both consoles are missing there is no host for the dialog. The method logs
                // an error and returns before showing anything.
                if (null == OwnerConsole && null == MultiServerOwnerConsole)
                {
                    m_tracer.Error("OwnerConsole and MultiServerOwnerConsole both are null");
                    return;
                }
                ICoreConsole tempConsole;
                if (null == OwnerConsole && null != MultiServerOwnerConsole)
                {
                    // With no single-server console, the first connection of the multi-server
                    // console is used. This assumes at least one connection exists.
                    tempConsole = MultiServerOwnerConsole.CurrentServerConnections[0];
                }
                else
                {
                    tempConsole = OwnerConsole;
                }

                if (DialogResult.OK == tempConsole.ShowCommonDialog(saveFileDialog))
                {
                    // GetExtension includes the dot. For example, a chosen "report.csv" gives
                    // ".csv", and the report files are matched on that text.
                    string extension = System.IO.Path.GetExtension(saveFileDialog.FileName);
                    IEnumerable<String> reportFiles = tempConsole.ReportManager.GetReportFiles(reportInfo.ReportId);

                    // Report files are scanned in the order GetReportFiles returns them. For most
                    // formats, the first name containing the extension is extracted and copied
                    // over the chosen file, and the loop stops. For ".htm" the loop continues so
                    // image entries can also be copied.
                    foreach (String reportFile in reportFiles)
                    {
                        if (reportFile.Contains(extension))
                        {
                            // Files are extracted into the internet cache folder, then copied to
                            // the chosen path with overwrite, and the temporary copy is deleted.
                            string tempMergedReportFilePath = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                            tempConsole.ReportManager.ExtractFile(
                                        reportInfo.ReportId,
                                        reportFile,
                                        tempMergedReportFilePath);

                            string fileCreated = tempMergedReportFilePath + "\\" + reportFile;
                            if (System.IO.File.Exists(fileCreated))
                            {
                                System.IO.File.Copy(fileCreated, saveFileDialog.FileName, true);
                                System.IO.File.Delete(fileCreated);
                            }
                            // Only the ".htm" extension continues the loop. Any other match ends
                            // the scan after the first file.
                            if (extension.Equals(".htm"))
                                continue;
                            else
                                break;
                        }
                        else if(extension.Equals(".htm") 
                                && reportFile.Contains("Images/"))
                        {
                            string tempMergedReportFilePath = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                            tempConsole.ReportManager.ExtractFile(
                                        reportInfo.ReportId,
                                        reportFile,
                                        tempMergedReportFilePath);

                            string tempReportFile = reportFile;
                            // The "Images/" part is removed because the extracted file is looked
                            // for directly in the cache folder. For example, "Images/chart.png" is
                            // read as chart.png there and copied into an Images folder beside the
                            // chosen file.
                            tempReportFile = tempReportFile.Replace("Images/", "");
                            string fileCreated = tempMergedReportFilePath + "\\" + tempReportFile;
                            if (System.IO.File.Exists(fileCreated))
                            {
                                String destpath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                                destpath += "\\Images\\";
                                // CreateDirectory does nothing if the folder already exists, so
                                // running it for each image is harmless.
                                System.IO.Directory.CreateDirectory(destpath);
                                destpath += tempReportFile;
                                System.IO.File.Copy(fileCreated, destpath, true);
                                System.IO.File.Delete(fileCreated);
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, from building the dialog to copying files, ends up here. It is only
                // traced with its message, and nothing is shown to the user.
                m_tracer.Trace("Exception occurred in HandleReportExport. Exception : " + e.Message);
            }
        }
        #endregion

    } // End of class
} // End of namespace
