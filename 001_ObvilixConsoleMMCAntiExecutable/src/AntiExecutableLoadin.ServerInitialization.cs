/*
 * Builds the anti-executable add-in's server-side state from the reporting database, and turns
 * that state into console groups and tasks. On first run or after an upgrade, the reporting
 * database schema is created or upgraded, publishers are seeded, and a default policy is created.
 * Each policy then gets a visible group and a hidden group, and a group is added for workstations
 * that are not yet initialized. Event descriptions are sorted into type codes, and a migration
 * procedure copies logged events into the database in batches, using a saved time watermark. The
 * policy group filters are what later reassignment tasks use to choose target workstations.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Server.ConsoleCommunication;
using Obvilix.Console.Common;
using System.Xml.Linq;
using System.IO;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.Server;
using Obvilix.Console.SDK.Common;
using Obvilix.Console.Common.AntiExecutable;
using System.Data;
using Obvilix.Console.SDK.JobManager;
using System.Diagnostics.Eventing.Reader;
using System.Net.NetworkInformation;
using Obvilix.Console.Common.RDBHelpers;
using Obvilix.Core.LoadinServiceExtensions;
using Rule = Obvilix.Console.SDK.Groups.Rule;

namespace Obvilix.Console.MMC.AntiExecutable
{
	/// <summary>
	/// Anti Executable Loadin.  Class that defines the anti executable loadin.
	/// </summary>
	public partial class AntiExecutableLoadin : Loadin, IActionHandler
	{
        #region private functions

        /// <summary>
        /// Returns the event type from event description.
        /// </summary>
        private int GetEventType(string strDescription, string strEventName, out string o_strFilePath)
        {
            // Sorts an event into a numeric code by searching its description for fixed phrases,
            // each phrase listed in several languages. The checks are independent ifs, not
            // else-ifs. If a description holds phrases from more than one category, the last
            // matching block wins.
            int iReturnValue = 0; //process event
            o_strFilePath = string.Empty;
            if (!string.IsNullOrEmpty(strDescription))
            {
                // Each block sets its code whenever any of its variants appears anywhere in the
                // description. Contains is an ordinal, case-sensitive match, so casing or
                // punctuation must match the listed text exactly.
                if (strDescription.Contains("Configuration changed")
                    || strDescription.Contains("構成が変更されました")
                    || strDescription.Contains("配置已更改。")
                    || strDescription.Contains("Konfiguration geändert")
                    || strDescription.Contains("La configuration a été modifiée")
                    || strDescription.Contains("Configuración modificada")
                    || strDescription.Contains("Configuração alterada"))
                {
                    iReturnValue = 1;
                }
                if (strDescription.Contains("Protection enabled")
                    || strDescription.Contains("保護が有効です。")
                    || strDescription.Contains("保护已启用。")
                    || strDescription.Contains("Schutz aktiviert.")
                    || strDescription.Contains("Protección habilitada.")
                    || strDescription.Contains("Protection activée.")
                    || strDescription.Contains("Proteção habilitada."))
                {
                    iReturnValue = 2;
                }
                if (strDescription.Contains("Protection disabled")
                    || strDescription.Contains("保護が無効です。")
                    || strDescription.Contains("保护已禁用。")
                    || strDescription.Contains("Schutz deaktiviert.")
                    || strDescription.Contains("Protection désactivée.")
                    || strDescription.Contains("Protección deshabilitada.")
                    || strDescription.Contains("Proteção desabilitada."))
                {
                    iReturnValue = 3;
                }
                if (strDescription.Contains("Temporary Execution Mode enabled")
                    || strDescription.Contains("一時実行モードは有効になっています")
                    || strDescription.Contains("临时执行模式已启用")
                    || strDescription.Contains("Vorläufiger Ausführungsmodus aktiviert")
                    || strDescription.Contains("Mode d'exécution temporaire activé")
                    || strDescription.Contains("Modo de ejecución temporaria habilitado")
                    || strDescription.Contains("Modo de execução temporária habilitado"))
                {
                    iReturnValue = 4;
                }
                if (strDescription.Contains("Maintenance mode enabled")
                    || strDescription.Contains("有効化されたメンテナンスモード")
                    || strDescription.Contains("维护模式已启用。")
                    || strDescription.Contains("Wartungsmodus aktiviert")
                    || strDescription.Contains("Mode Maintenance activé.")
                    || strDescription.Contains("Modo mantenimiento activado.")
                    || strDescription.Contains("Maintenance mode habilitado."))
                {
                    iReturnValue = 5;
                }
                if (strDescription.Contains("Keyboard and mouse enabled")
                    || strDescription.Contains("キーボードとマウスが有効です。")
                    || strDescription.Contains("键盘和鼠标已启用。")
                    || strDescription.Contains("Tastatur und Maus aktiviert.")
                    || strDescription.Contains("Clavier et souris activés.")
                    || strDescription.Contains("Teclado y mouse habilitados.")
                    || strDescription.Contains("Teclado e mouse habilitados."))
                {
                    iReturnValue = 6;
                }
                if (strDescription.Contains("Keyboard and mouse disabled")
                    || strDescription.Contains("キーボードとマウスが無効です。")
                    || strDescription.Contains("键盘和鼠标已禁用。")
                    || strDescription.Contains("Tastatur und Maus deaktiviert.")
                    || strDescription.Contains("Clavier et souris désactivés.")
                    || strDescription.Contains("Teclado y mouse deshabilitados.")
                    || strDescription.Contains("Teclado e mouse desabilitados."))
                {
                    iReturnValue = 7;
                }
                // This category can also match on the event name alone, through "AddToWhiteList",
                // even when the description holds none of the listed phrases.
                if (strDescription.Contains("Added to control list as Allow.") || strEventName.Contains("AddToWhiteList")
                    || strDescription.Contains("実行管理リストに許可として追加されました。")
                    || strDescription.Contains("作为允许项目添加到执行控制列表中。")
                    || strDescription.Contains("Als \"Zulassen\" zur Ausführungskontrollliste hinzugefügt.")
                    || strDescription.Contains("Ajouté à la liste de contrôle d'exécution comme Autoriser.")
                    || strDescription.Contains("Agregado a la Lista de control de ejecución como Permitir.")
                    || strDescription.Contains("Adicionado à lista de controle como Permitir."))
                {
                    iReturnValue = (int)EventLogType.CCLWhiteListed;
                }
                if (strDescription.Contains("Added to control list as Block.")
                    || strDescription.Contains("実行管理リストにブロックとして追加されました。")
                    || strDescription.Contains("作为阻止项目添加到执行控制列表中。")
                    || strDescription.Contains("Als \"Blockieren\" zur Ausführungskontrollliste hinzugefügt.")
                    || strDescription.Contains("Ajouté à la liste de contrôle d'exécution comme Bloquer.")
                    || strDescription.Contains("Agregado a la Lista de control de ejecución como Bloquear.")
                    || strDescription.Contains("Adicionado à lista de controle como Bloquear."))
                {
                    iReturnValue = (int)EventLogType.CCLBlacklisted;
                }
                if (strDescription.Contains("Backup Config Taken")
                    || strDescription.Contains("取得されたバックアップ構成")
                    || strDescription.Contains("已使用的备份配置")
                    || strDescription.Contains("Sicherungskonfiguration erfasst")
                    || strDescription.Contains("Configuration de sauvegarde réalisée")
                    || strDescription.Contains("Copia de seguridad de config")
                    || strDescription.Contains("Config. de backup feita"))
                {
                    iReturnValue = 10;
                }
                // Only an English phrase is listed for this code, so a localized description of
                // the same event falls through to a different result.
                if (strDescription.Contains("Restored Default Config"))
                {
                    iReturnValue = 15;
                }

				// Only the two central-list codes assigned above carry a file path. The path is taken
				// from the first '(' to the end, and the bracket is kept.
				if (iReturnValue == (int)EventLogType.CCLWhiteListed || iReturnValue == (int)EventLogType.CCLBlacklisted)
				{
					int startIndex = strDescription.IndexOf('(');
					if (startIndex >= 0)
					{
						o_strFilePath = strDescription.Substring(startIndex);
					}
				}

                // The violation fallback applies only when no description phrase matched. In that
                // case the whole description is returned as the path, with no bracket parsing.
                if (iReturnValue == 0 && strEventName.Contains("Violation"))
                {
                    o_strFilePath = strDescription;
                    iReturnValue = 11;
                }
                
                // For example, "Added to control list as Allow. (C:\x.exe)" returns the
                // whitelisted code with "(C:\x.exe)" as the path.
                return iReturnValue;

            }

            // A null or empty description always gives code 0 and an empty path, and the event
            // name is not examined.
            return 0;
        }

        /// <summary>
        /// Applies a maintenance-mode file report to the reporting database. The report's files are
        /// inserted first. Then each policy listed in the report has its settings reloaded, and its
        /// hidden policy group filter is rebuilt from those settings.
        /// </summary>
        private void AddFilesToCentralListFoundInMaintenanceMode(XmlDocument xmlDocument)
        {
            if (null == xmlDocument)
            {
                return;
            }

            // A new handler is built from the owner server's connection string on each call. No
            // handler is cached between calls.
            var rdbHandler = new ReportingDatabaseHandler(this.OwnerServer.RDBConnectionString);
            // The report is parsed from the document's serialized XML. The result is null when the
            // report is empty or its ADDTOCCL flag is 0, and in that case nothing is written.
            var newlyAddedFilesInfo = GetNewlyAddedFilesInfoFromXML(xmlDocument.InnerXml);

            //1. add files into the list
            if (newlyAddedFilesInfo != null)
            {
                // The update-policy information is passed along with the files and may be null
                // when the report named no policies.
                if (newlyAddedFilesInfo.NewlyAddedFiles.Count > 0)
                {
                    rdbHandler.InsertFiles(new List<FileInformation>(newlyAddedFilesInfo.NewlyAddedFiles.Values), newlyAddedFilesInfo.UpdatePolicyInfo);
                }

                //2. Update group filter of hidden policy group
                if (newlyAddedFilesInfo.UpdatePolicyInfo != null)
                {
                    // Settings are re-read per policy id after the insert, so the hidden group
                    // filter uses the policy's stored state, including its timestamp.
                    PolicySettings ps = null;
                    foreach (var id in newlyAddedFilesInfo.UpdatePolicyInfo.PolicyIds)
                    {
                        ps = rdbHandler.GetPolicySettings(id);
                        this.UpdateHiddenPolicyGroupFilter(this.OwnerServer.GroupsManager, ps);
                    }
                }
            }
        }

        /// <summary>
        /// Parses a maintenance-mode report into the files to add and, optionally, the policies to
        /// update. The user and machine names come from the root and are stamped onto every file
        /// item.
        /// </summary>
        private NewlyAddedFilesInfo GetNewlyAddedFilesInfoFromXML(string strEcl)
        {
            // Null or empty input yields null, which callers treat as "nothing to add".
            if (string.IsNullOrEmpty(strEcl))
            {
                return null;
            }

            // XDocument.Parse throws on malformed XML. This method does not catch the exception,
            // so it reaches the caller.
            XDocument xdoc = XDocument.Parse(strEcl);
            // A zero ADDTOCCL value means the report should not feed the central list. The whole
            // report is then ignored, including its policy list.
            int iAddToCCL = xdoc.Root.ElementValue<int>("ADDTOCCL");
            if (0 == iAddToCCL)
            {
                return null;
            }

            NewlyAddedFilesInfo info = new NewlyAddedFilesInfo();
            string strUserName = xdoc.Root.ElementValue<string>("USERNAME");
            string strMachineName = xdoc.Root.ElementValue<string>("MACHINENAME");

            // Policy information is created only when POLICYLIST is non-empty. Otherwise
            // UpdatePolicyInfo stays unset and no policy groups are refreshed.
            string strPolicyIds = xdoc.Root.ElementValue<string>("POLICYLIST");
            if (!string.IsNullOrEmpty(strPolicyIds))
            {
                info.UpdatePolicyInfo = new UpdatePolicyInfo();
                
                string strPolicyAction = xdoc.Root.ElementValue<string>("POLICYSTATUS");
                
                // e.g. policyids = 1|3|4, split ids by '|'
                string[] ids = strPolicyIds.Split('|');
                // TryParse silently drops parts that are not integers. For example, "1|x|4" yields
                // the ids 1 and 4, and "" between two bars is skipped the same way.
                int id = 0;
                foreach (string strId in ids)
                {
                    id = 0;
                    if (int.TryParse(strId, out id))
                    {
                        info.UpdatePolicyInfo.PolicyIds.Add(id);
                    }
                }

                // Only a POLICYSTATUS of "Block", in any casing, clears AddAsAllowed. Any other
                // value, or a missing one, leaves the default from UpdatePolicyInfo's constructor.
                if (!string.IsNullOrEmpty(strPolicyAction) && strPolicyAction.Equals("Block", StringComparison.InvariantCultureIgnoreCase))
                {
                    info.UpdatePolicyInfo.AddAsAllowed = false;
                }
            }

            // The query is lazy: the ITEM elements are read only when the loop below enumerates
            // it. FileName is derived from PATHNAME, so "C:\a\b.exe" gives "b.exe".
            var newlyAddedFilesRecords = from item in xdoc.Descendants("ITEM")
                                         select new FileInformation()
                                         {
                                             Trusted = item.ElementValue<bool>("TRUSTED"),
                                             Signature = item.ElementValue<string>("SIGNATURE"),
                                             PathName = item.ElementValue<string>("PATHNAME"),
                                             EntryAddedTime = item.ElementValue<DateTime>("DATE"),
                                             Comment = item.ElementValue<string>("COMMENT"),
                                             Type = item.ElementValue<string>("TYPE"),
                                             PublisherInfo = new PublisherInformation()
                                             {
                                                 Name = item.ElementValue<string>("PUBLISHER"),
                                                 SerialNumber = item.ElementValue<string>("SERIALNO")
                                             },
                                             ProductName = item.ElementValue<string>("PRODUCTNAME"),
                                             FileName = Path.GetFileName(item.ElementValue<string>("PATHNAME")),
                                             Version = item.ElementValue<string>("FILEVERSION"),
                                             UserName = strUserName,
                                             ComputerName = strMachineName
                                         };
            // The dictionary is created even when there are no ITEM elements, so callers can check
            // its Count without a null check.
            info.NewlyAddedFiles = new Dictionary<string, FileInformation>();
            foreach (FileInformation file in newlyAddedFilesRecords)
            {
                // The dictionary is keyed by signature. For two items with the same signature the
                // later one is kept, and an item without a SIGNATURE element is skipped.
                if (file.Signature != null)
                {
                    info.NewlyAddedFiles[file.Signature] = file;
                }
            }
            
            return info;
        }

        /// <summary>
        /// Initialize Reporting Database.
        /// </summary>
        private void InitReportingDatabase(ICoreServer ownerServer)
        {
            // Brings the reporting database to the current schema and makes sure a default policy
            // exists. Paths traced: if the schema is current and the default policy exists, the
            // method returns early. With no schema, it runs the create script, the
            // stored-procedure script, the version row, the publishers and the default policy with
            // publisher rules. At version "1", it runs the upgrade script and then the same steps,
            // running upgrade scripts instead if the policy already exists. Any other version
            // skips the stored-procedure script but otherwise follows the same path.
            var rdbHandler = new ReportingDatabaseHandler(ownerServer.RDBConnectionString);

            string dataBaseSchemaVersion = string.Empty;
            string dllVersion = string.Empty;
            bool bNeedCreateOrUpgradeSchema = false;
            bool bAssembyVersionUpdated = false;
            // Returns whether a schema row exists, and outputs both the stored schema version and
            // the assembly version that last wrote it.
            bool schemaExisted = rdbHandler.GetDataBaseSchemaVersion(out dataBaseSchemaVersion, out dllVersion);
            if (schemaExisted && dataBaseSchemaVersion.Equals(AELoadinConstants.antiExecutableRDBSchemaVersion))
            {
                // When only the assembly changed, the version row is rewritten and the publisher
                // list refreshed, while the schema itself is kept.
                if (!dllVersion.Equals(AELoadinConstants.AssemblyVersion))
                {
                    rdbHandler.InsertOrUpdateDatabaseSchemaVersion(AELoadinConstants.antiExecutableRDBSchemaVersion);
                    m_tracer.Trace("***### In AELoadin::InitReportingDatabase, calling UpdatePublishers");
                    rdbHandler.UpdatePublishers(GetPrePopulatedPublishers(), Environment.UserName, Environment.MachineName);
                }

                //dataBase schema version is current, but default policy not created yet
                PolicySettings ps = rdbHandler.GetPolicySettings(AELoadinConstants.defaultPolicyName);
                // The early return is the normal steady-state path. The remaining steps run only
                // when the schema is missing, older than current, or the default policy is absent.
                if (null != ps)
                {
                    return;
                }
                else
                {
                    // Marking the assembly as updated here makes the code below skip the
                    // stored-procedure script and go straight to version, publishers and policy
                    // creation.
                    bNeedCreateOrUpgradeSchema = true;
                    bAssembyVersionUpdated = true;
                }
            }

            //else try to upgrade or create database schema...
            if (!schemaExisted)
            {
                // If the create script fails, both flags stay false. Nothing further is written,
                // and the next start tries again.
                string sqlQuery = GetQueryStringFromSqlFile(AELoadinConstants.SQLCreateFilePath);
                if (rdbHandler.CreateProductTables(sqlQuery))
                {
                    bNeedCreateOrUpgradeSchema = schemaExisted = true;
                }
            }
            else if (dataBaseSchemaVersion.Equals("1")) //schema exist but version is order then current version, upgrade to new schema
            {
                // The upgrade result alone decides whether the later steps run. schemaExisted is
                // already true on this path.
                string sqlQuery = GetQueryStringFromSqlFile(AELoadinConstants.SQLUpgradeFilePath);
                bNeedCreateOrUpgradeSchema = rdbHandler.CreateProductTables(sqlQuery);
            }
            else
            {
                //Windows upgrade: FC2X has version 3, V4 has version 4, when upgrading FC2X to V4, which will force db to be recreated
                bNeedCreateOrUpgradeSchema = bAssembyVersionUpdated = true;
            }

            // The stored-procedure script runs after a fresh create or a version-1 upgrade, but
            // not on the paths that set bAssembyVersionUpdated.
            if (bNeedCreateOrUpgradeSchema && !bAssembyVersionUpdated)
            {
                string sqlQuery = GetQueryStringFromSqlFile(AELoadinConstants.SQLStoredProcFilePath);
                rdbHandler.CreateProductTables(sqlQuery);
            }

            // The version row is written before policy work, so a failure while creating the
            // policy does not cause the schema scripts to run again on the next start.
            if (bNeedCreateOrUpgradeSchema)
            {
                //Create RDB Table signature and insert value
                rdbHandler.InsertOrUpdateDatabaseSchemaVersion(AELoadinConstants.antiExecutableRDBSchemaVersion);

                // schemaExisted is true here on every path that reaches this point, including a
                // successful fresh create, which sets it above.
                if (schemaExisted)
                {
                    rdbHandler.UpdatePublishers(GetPrePopulatedPublishers(), Environment.UserName, Environment.MachineName);
                    //create default policy
                    PolicySettings ps = rdbHandler.GetPolicySettings(AELoadinConstants.defaultPolicyName);

                    // A missing default policy means this is a fresh database or a database
                    // without one. An existing policy means an upgrade, which runs the numbered
                    // upgrade scripts instead.
                    if (null == ps)
                    {
                        rdbHandler.CreateDefaultPolicy(GetDefaultPolicySettings());
                        ps = rdbHandler.GetPolicySettings(AELoadinConstants.defaultPolicyName);

                        if (null != ps)
                        {
                            //all pre-populated publishers have no files associated
                            List<int> ids = rdbHandler.GetPublisherIdsWithoutAnyFile();
                            // Only publishers that have no files yet are selected, which after a
                            // fresh create are the pre-populated ones.
                            Dictionary<int, PublisherInformation> dic = rdbHandler.GetPublisherInfo(ids);

                            // One timestamp is shared by all generated rules, so they carry
                            // identical added dates.
                            DateTime now = DateTime.Now;
                            List<PolicyRule> allowPublisherRules = new List<PolicyRule>();
                            PolicyRule rule = null;
                            // Each publisher becomes an allow rule on the default policy. The
                            // rule's item id is the publisher id, and Trusted is false.
                            foreach (var id in dic.Keys)
                            {
                                rule = new PolicyRule();
                                rule.AddedDate = now;
                                rule.Allowed = true;
                                rule.ECLItemId = id;
                                rule.Trusted = false;
                                rule.RulePattern = (int)RuleTypes.Publisher;
                                rule.PublisherInformation = dic[id];
                                allowPublisherRules.Add(rule);
                            }

                            // The rules are written directly to the database rather than sent to
                            // workstations, as the comment below explains.
                            if (null != allowPublisherRules && allowPublisherRules.Any())
                            {
                                //this is a temp fix for customer who reported it takes to long to update after db upgrade.
                                //because the allow rule records will be sent between db, producer, consumer, mediator.
                                //we don't have to transmit this message, it has been handled upon db upgrade.
                                rdbHandler.UpdatePolicyRules(ps.Id, allowPublisherRules);
                            }
                            // This return ends the method after a fresh default policy, so the
                            // upgrade scripts in the else branch never run on that path.
                            return;
                        }
                    }
                    else
                    {
                        //it's an upgrade, if policy already created, then execute upgrade scripts
                        rdbHandler.ExecuteUpgradeScripts(GetUpgradeSqlFileNames(dataBaseSchemaVersion));
                    }
                }
            }
        }


        /// <summary>
        /// Builds one script name per version step from the stored version up to, but not
        /// including, the current one. For example, if the stored version is "2" and the current
        /// one is "4", the names are "Upgrade2" and "Upgrade3". int.Parse throws if either version
        /// is not an integer.
        /// </summary>
        private List<string> GetUpgradeSqlFileNames(string dataBaseSchemaVersion)
        {
            List<string> fileNames = new List<string>();
            int current = int.Parse(AELoadinConstants.antiExecutableRDBSchemaVersion);
            int old = int.Parse(dataBaseSchemaVersion);
            // When the stored version is equal to or newer than the current one, the loop does not
            // run and the list is empty.
            for (int i = old; i < current; i++)
            {
                string str = "Upgrade" + i;
                fileNames.Add(str);
            }
            return fileNames;
        }

        /// <summary>
        /// Load the Sql Create file into a string variable
        /// </summary>
        private string GetQueryStringFromSqlFile(string strSqlFilePath)
        {
            // Reads a SQL script, preferring a file on disk and otherwise using the embedded
            // resource.
            TextReader tr = null;
            string strSqlQuery = string.Empty;
            try
            {
                if (File.Exists(strSqlFilePath))
                {
                    tr = File.OpenText(strSqlFilePath);
                    strSqlQuery = tr.ReadToEnd();
                    tr.Close();
                }
                else
                {
                    // The resource name is the file name without folder or extension. For example,
                    // "scripts\Create.sql" looks up "Create".
                    strSqlQuery = (string)AEResourceManager.GetObject(Path.GetFileNameWithoutExtension(strSqlFilePath));
                }
            }
            catch (Exception ex)
            {
                // Errors are traced, not rethrown, so callers receive an empty string when the
                // failure happened before the text was read.
                m_tracer.Trace("Exception in GetQueryStringFromSqlFile: " + ex.Message);

                if (null != tr)
                {
                    tr.Close();
                }
            }
            return strSqlQuery;
        }

        /// <summary>
        /// Splits workstation ids into batches of at most 250, keeping their order. For example,
        /// 600 ids give batches of 250, 250 and 100, and an empty list gives no batches. Each batch
        /// is one log-history query in the migration procedure.
        /// </summary>
        private List<List<WorkstationId>> Split(List<WorkstationId> source)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / 250)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }

        /// <summary>
        /// Thread procedure that copies product events from the data store into the reporting
        /// database. The argument must be the reporting database connection string. Each pass reads
        /// events from the saved watermark up to now for all workstations, inserts them, and
        /// advances the watermark. The loop stops when a pass finds no events or the insert fails.
        /// </summary>
        private void MigrateEventDataThreadProc(object obj)
        {
            // A null argument only clears the in-progress flag, and no ETL state is saved.
            if (null == obj)
            {
                this._MigrationInProgress = false;
                return;
            }

            // The flag stays true until the end of the method, including when an exception is
            // caught.
            this._MigrationInProgress = true;

            // This local holds the newest event time seen so far. It starts at the saved watermark
            // and only moves forward.
            DateTime etlStartTime = this.m_aeServerConfiguration.LastSucceedETLEventTime;
            // ETL state is saved as started before any reading, and saved again as finished at the
            // end with the final watermark.
            this.SaveETLDone(this.OwnerServer, etlStartTime, true);
            try
            {
                string rdbConnectionString = (string)obj;
                ReportingDatabaseHandler rdbHandler = new ReportingDatabaseHandler(rdbConnectionString);                
                // The workstation list is read once, so workstations added during the migration
                // are not included in this run.
                var wksIds = this.OwnerServer.CreateDataStoreAccessHelper().GetAllWorkstations();
                var sourceList = this.Split(wksIds);
                var eventBucket = new System.Collections.Generic.Dictionary<WorkstationId, List<LogRecord>>();

                do
                {
                    eventBucket.Clear();
                    // Each pass starts from the watermark of the last successful insert, so a pass
                    // picks up events logged while the previous pass was running.
                    var etlStart = this.m_aeServerConfiguration.LastSucceedETLEventTime;                    
                    var etlEnd = DateTime.Now;

                    foreach (var groupList in sourceList)
                    {                        
                        var aeEvents = this.OwnerServer.CreateDataStoreAccessHelper().GetLogHistory(groupList, AELoadinConstants.lstProductEventId, etlStart, etlEnd);
                        foreach (WorkstationId wksId in groupList)
                        {
                            var aeEvent = new List<LogRecord>();
                            // Workstations with no events in the window are left out of the
                            // bucket, so an all-empty pass leaves the bucket empty and ends the
                            // loop.
                            var list = aeEvents.DataMap[wksId];
                            if (null != list && list.Count > 0)
                            {
                                this.GetEventLogRecord(rdbHandler, wksId, list, true, ref aeEvent);
                                eventBucket.Add(wksId, aeEvent);   

                                // The next start is 2 ms after the newest record. For example, a
                                // last record at 10:00:00.000 moves the start to 10:00:00.002, so
                                // that record is not read again.
                                if (etlStartTime <= list[list.Count - 1].LogTime)
                                {
                                    etlStartTime = list[list.Count - 1].LogTime.AddMilliseconds(2);
                                }
                            }
                        }   
                    }

                    // The else branch covers both an empty bucket and a failed insert, and either
                    // one stops the migration.
                    if (eventBucket.Count > 0 && rdbHandler.InsertEventData(eventBucket))
                    {
                        // The watermark advances only when the insert succeeds. If the insert
                        // fails, the loop stops and the same window is read on the next run.
                        this.m_aeServerConfiguration.LastSucceedETLEventTime = etlStartTime;
                    }
                    else
                    {
                        break;
                    }

                } while (eventBucket.Count > 0);
            }
            catch (Exception ex)
            {
                // An exception ends the migration. The watermark saved below is the last one that
                // was committed successfully.
                m_tracer.Trace("Exception in MigrateEventDataThreadProc(): " + ex.Message);
            }

            // The flag is cleared only after the final save, so a new migration cannot start while
            // state is still being written.
            this.SaveETLDone(this.OwnerServer, this.m_aeServerConfiguration.LastSucceedETLEventTime, false);
            this._MigrationInProgress = false;
        }

        /// <summary>
        /// Looks up a user id by user name and workstation name. The result is false when either
        /// name is empty or the lookup returns 0, and true otherwise. The id is written through the
        /// ref parameter only when the lookup runs.
        /// </summary>
        private bool GetUserIdInsertItIfNotFound(ReportingDatabaseHandler rdbHandler, string userName, string strWksName, ref int iUserId)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(strWksName))
            {
                return false;
            }

            rdbHandler.GetUserId(userName, strWksName, out iUserId);
            if (iUserId == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the embedded publisher list and groups serial numbers by publisher name. For
        /// example, two Publisher elements named "A" with serials "1" and "2" give A → ["1", "2"].
        /// </summary>
        private Dictionary<string, List<string>> GetPrePopulatedPublishers()
        {
            var dict = new Dictionary<string, List<string>>();
            try
            {
                string publishersXml = (string)AEResourceManager.GetObject("PrePopulatedPublishers");
                // Parse or lookup errors are traced, and the dictionary built up to that point is
                // returned, which is empty if parsing failed.
                var xdoc = XDocument.Parse(publishersXml);
                foreach (var publisher in xdoc.Root.Descendants("Publisher"))
                {
                    string strName = publisher.AttributeValue<string>("name");
                    string strSn = publisher.AttributeValue<string>("serialNumber");
                    if (!dict.ContainsKey(strName))
                    {
                        dict.Add(strName, new List<string>() { strSn });
                    }
                    else
                    {
                        dict[strName].Add(strSn);
                    }
                }
            }
            catch (Exception ex)
            {
                m_tracer.Trace("AELoadin::GetPrePopulatedPublishers - failed to load pre-polulated publisher list.", ex);
            }
            return dict;
        }

        /// <summary>
        /// Builds the default policy's settings with fixed logging and rollover values. The nested
        /// initializers assign into the sub-objects created by PolicySettings, not into new ones,
        /// so those sub-objects must be non-null after construction.
        /// </summary>
        private PolicySettings GetDefaultPolicySettings()
        {
            // TimeStamp is the current tick count as text. The hidden policy group compares
            // workstations against this value, so a new value makes every assigned workstation
            // differ from it.
            return new PolicySettings()
            {
                Name = AELoadinConstants.defaultPolicyName,
                TimeStamp = DateTime.Now.Ticks.ToString(),
                AlertsSettings =
                {
                    ECLAllowedMessage = AEResourceManager.GetString("tag_aeui_NotiPage_DefaultMsg"),
                    ECLBlockedMessage = AEResourceManager.GetString("tag_aeui_NotiPage_DefaultMsg"),
                    Image = null
                },
                GeneralSettings =
                {
                    LoggingSettings =
                    {
                        RollingFileNumber = 4,
                        RollingFileSize = 10
                    }
                },
                TEMSettings =
                {
                    UserType = 2,
                    RollingFileNumber = 4,
                    RollingFileSize = 10
                }
            };
        }

        /// <summary>
        /// Makes sure each policy stored in the database has its console groups, and then makes
        /// sure the group for uninitialized workstations exists. Groups that already exist are left
        /// unchanged.
        /// </summary>
        private void InitializeCustomGroups()
        {
            var rdbHandler = new ReportingDatabaseHandler(this.OwnerServer.RDBConnectionString);      
            Dictionary<string, PolicySettings> settingsDict = rdbHandler.GetAllPolicySettings();

            foreach (PolicySettings policyGroup in settingsDict.Values)
            {
                CreatePolicyGroupIfRequired(this.OwnerServer.GroupsManager, policyGroup);
            }

            // This runs after the policy groups, but it does not depend on them. It filters on a
            // status flag, not on a policy id.
            this.CreateUnInitializedWorkstationsGroupIfRequired(this.OwnerServer.GroupsManager);
        }

        /// <summary>
        /// Creates the hidden group of workstations whose status flags have the MigratedAE bit set.
        /// The group is found by its name, so calling this again does nothing.
        /// </summary>
        public void CreateUnInitializedWorkstationsGroupIfRequired(IWorkstationGroupsManager groupManager)
        {
            GroupId id;

            // When the group already exists, the method returns before assigning
            // _UnInitializedWorkstationsGroupId. That field is set only on the creation path
            // below.
            if (IsGroupExist(groupManager, "UnInitializedWorkstations", out id))
            {
                return;
            }

            WorkstationFilter filter = groupManager.Factory.CreateFilter();
            Rule rule = groupManager.Factory.CreateRule();
            rule.Add(new BitClause(this.m_sidAeStatusFlags, EBitClauseOperations.Set, (int)AEWksFlags.MigratedAE));
            filter.AddRule(rule);
            
            GroupInfo groupInfo = null;

            // The name passed here is also the one IsGroupExist searches for. If one changes, the
            // other must change with it, or duplicate groups are created.
            groupInfo = groupManager.Factory.CreateProductGroup(AELoadinConstants.AEProductId, "UnInitializedWorkstations", filter);
            groupInfo.GroupIconTag = "UnInitializedWorkstations";
            groupInfo.FilterMatchIcons = this.m_filterMatchIcons;
            groupInfo.Visible = false;

            // The id is read before AddGroup, so it comes from the GroupInfo returned by the
            // factory.
            this._UnInitializedWorkstationsGroupId = groupInfo.Id;

            groupManager.AddGroup(groupInfo);
        }

        /// <summary>
        /// Creates the visible group for a policy. Its members are workstations with the policy's
        /// id and the Initialized flag set, and the group is found by the policy's name.
        /// </summary>
        public void CreatePolicyGroupIfRequired(IWorkstationGroupsManager groupManager, PolicySettings policySettings)
        {
            GroupId id;
            // If the visible group already exists, the hidden group is not checked here. A policy
            // that has a visible group but no hidden group is therefore not repaired by this call.
            if (IsGroupExist(groupManager, policySettings.Name, out id))
            {
                return;
            }

            WorkstationFilter filter = groupManager.Factory.CreateFilter();
            Rule rule = groupManager.Factory.CreateRule();
            rule.Add(groupManager.Factory.CreateIntClause(AELoadinConstants.m_sidAEPolicyId,
                EClauseOperations.EqualTo, (long)policySettings.Id));
            // Without the Initialized bit, workstations that carry the policy id but are not yet
            // initialized would also appear in this group.
            rule.Add(new BitClause(this.m_sidAeStatusFlags, EBitClauseOperations.Set, (int)AEWksFlags.Initialized));
            filter.AddRule(rule);
            
            GroupInfo groupInfo = null;

            groupInfo = groupManager.Factory.CreateProductGroup(AELoadinConstants.AEProductId, policySettings.Name, filter);
            groupInfo.GroupIconTag = "Policy";  //Tag name is not the same as group name
            groupInfo.FilterMatchIcons = this.m_filterMatchIcons;
            
            groupManager.AddGroup(groupInfo);

            // The hidden group is created after the visible group, so both exist for any policy
            // created through this path.
            this.CreateHiddenPolicyGroupIfRequired(groupManager, policySettings);
        }

        /// <summary>
        /// Creates the hidden group of workstations that have the policy's id and the Initialized
        /// flag, but whose policy timestamp differs from the current one. SyncWksPolicySettings
        /// uses this group to choose which workstations need the policy again.
        /// </summary>
        private void CreateHiddenPolicyGroupIfRequired(IWorkstationGroupsManager groupManager, PolicySettings policySettings)
        {
            GroupId id;
            // The group name is a fixed prefix plus the numeric policy id, so it does not change
            // when the policy is renamed.
            if (IsGroupExist(groupManager, "faehpc-" + policySettings.Id.ToString(), out id))
            {
                return;
            }

            WorkstationFilter filter = groupManager.Factory.CreateFilter();
            Rule rule = groupManager.Factory.CreateRule();
            rule.Add(groupManager.Factory.CreateIntClause(AELoadinConstants.m_sidAEPolicyId,
                EClauseOperations.EqualTo, (long)policySettings.Id));
            // The timestamp is captured when the group is created. After the policy's timestamp
            // changes, UpdateHiddenPolicyGroupFilter must rebuild this filter, or the group keeps
            // comparing against the old value.
            rule.Add(groupManager.Factory.CreateStringClause(AELoadinConstants.m_sidAEPolicyTimeStamp, EClauseOperations.NotEqualTo, policySettings.TimeStamp, EStringCompareOptions.CaseSensitive));
            rule.Add(new BitClause(this.m_sidAeStatusFlags, EBitClauseOperations.Set, (int)AEWksFlags.Initialized));
            filter.AddRule(rule);
            
            GroupInfo groupInfo = null;

            groupInfo = groupManager.Factory.CreateProductGroup(AELoadinConstants.AEProductId, "faehpc-" + policySettings.Id.ToString(), filter);
            groupInfo.Name = "faehpc-" + policySettings.Id.ToString();
            groupInfo.Visible = false;

            groupManager.AddGroup(groupInfo);
        }

        /// <summary>
        /// Queues a reassign-policy task on a group's workstations. For a deleted policy, the
        /// target is its visible group by name, and the members are moved to the default policy.
        /// Otherwise the target is the hidden group of out-of-date members, and the policy is sent
        /// to them again. No task is queued when the group does not exist.
        /// </summary>
        private void SyncWksPolicySettings(PolicySettings policySettings, bool bPolicyDeleted)
        {
            GroupId groupId;

            // The task timeout comes from the server configuration and is passed on in
            // milliseconds.
            double dblTimeoutValue = this.m_aeServerConfiguration.ConfigureAEOrUninstallTimeOut.TotalMilliseconds;
            ReassignPolicyActionParams taskParams = new ReassignPolicyActionParams(AELoadinConstants.SyncWksPolicy, dblTimeoutValue, policySettings.AlertsSettings.IsAlertImageModified);
            taskParams.TaskName = AEResourceManager.GetString("tag_task_ReassignPolicyDisplayName");
            //if we are requested to reassign a deleted policy, then first check if specific group id of that policy exists or not, if it doesn't exist then there is no need of sending any task.
            //that's because we might have never assigned workstations with this policy group; because we remove groups from console when there are 0 machines in it.
            if (bPolicyDeleted)
            {
                if (!IsGroupExist(this.OwnerConsole.GroupsManager, policySettings.Name, out groupId))
                {
                    return;
                }
                // A deleted policy's workstations are sent the default policy name, not the
                // deleted one.
                taskParams.PolicyName = AELoadinConstants.defaultPolicyName;
                taskParams.PolicyTaskGuid = System.Guid.NewGuid().ToString();
            }
            else
            {
                // Only workstations whose timestamp differs from the policy's are targeted, so
                // members that are already up to date receive no task.
                if (!IsGroupExist(this.OwnerConsole.GroupsManager, "faehpc-" + policySettings.Id.ToString(), out groupId))
                {
                    return;
                }
                taskParams.PolicyName = policySettings.Name;
                taskParams.PolicyTaskGuid = System.Guid.NewGuid().ToString();
            }

            // A display option of 0 leaves the task's DisplayOptions at the factory default,
            // because AddTaskOnAllWksInGroup sets the option only when it is non-zero.
            EDisplayOptions displayOpts = 0; // Task will be displayed in the task list grid
            this.AddTaskOnAllWksInGroup(this.OwnerConsole, groupId, taskParams, displayOpts, true );
        }

        /// <summary>
        /// Creates one future task covering all workstations currently in a group, and enqueues it.
        /// An empty or missing group creates no task.
        /// </summary>
        private void AddTaskOnAllWksInGroup(ICoreBase owner, GroupId groupId, TaskActionParams param, EDisplayOptions eDisplayOptions, bool isReassignPolicyAction)
        {
            GroupContents childWks = owner.GroupsManager.GetGroupContents(groupId);
            if (childWks == null || childWks.Workstations.Count == 0)
            {
                //if group has no WKS as the child then we don't need to have a task for it, so we safely close the dialog and return
                return;
            }

            Task task = null;
            TaskWorkstations taskWksList = owner.TaskProcessor.Factory.CreateTaskWorkstations(childWks.Workstations);

            //if the ActionId is of type ReassignPolicy then , then we will also have to pass na actionBehaviour property for the task so that it uses correct no. of max parallel WKS threads
            if (isReassignPolicyAction)
            {
                ActionBehaviour actionBehaviour = null;
                // Get the Reassign Policy action behaviour.
                ActionInfo reassignPolActionInfo = this.Actions.SingleOrDefault(a => AELoadinConstants.SyncWksPolicy.Equals(a.ActionId));
                // SingleOrDefault returns null when no action matches and throws when more than
                // one matches, so SyncWksPolicy must appear at most once in Actions.
                if (null != reassignPolActionInfo)
                {
                    actionBehaviour = reassignPolActionInfo.DefaultBehaviour;
                }
                // When the action is missing or has no default behaviour, a fresh behaviour with
                // custom behaviour disabled is used.
                if (null == actionBehaviour)
                {
                    // Not found in actions, use default.
                    actionBehaviour = new ActionBehaviour();
                    actionBehaviour.EnableCustomActionBehaviour = false;
                }
                // If the server config has a valid configuration override remote machine settings.
                if (null != m_aeServerConfiguration && m_aeServerConfiguration.ReassignPolicyMaxParallelThreads > 0)
                {
                    // A positive server setting overrides the parallel-workstation count, and zero
                    // or a negative value keeps the action's own value.
                    actionBehaviour.RecommendedParallelWorkstations = m_aeServerConfiguration.ReassignPolicyMaxParallelThreads;
                }

                // The task is created in the future tense, so it is queued to run rather than
                // recorded as already done.
                task = owner.TaskProcessor.Factory.CreateTask(param, taskWksList, ETaskTense.Future, actionBehaviour);
            }
            else
            {
                //Task Priority Needs to be set Now, until we get the UI changes
                task = owner.TaskProcessor.Factory.CreateTask(param, taskWksList, ETaskTense.Future);
            }

            if ( eDisplayOptions != 0 )
                task.DisplayOptions = eDisplayOptions;
            if (task != null)
            {
                owner.TaskProcessor.EnqueueTask(task);
            }
        }

        /// <summary>
        /// Creates and enqueues one future task for an explicit list of workstations, without a
        /// custom action behaviour. An empty list creates no task.
        /// </summary>
        private void AddInitialzeTask(ICoreBase owner, List<WorkstationId> wksIds, TaskActionParams param, EDisplayOptions eDisplayOptions)
        {
            if (wksIds.Count == 0)
            {
                return;
            }

			// The task covers exactly the ids passed in, in contrast to AddTaskOnAllWksInGroup,
			// which reads the group's members at call time.
			TaskWorkstations taskWksList = owner.TaskProcessor.Factory.CreateTaskWorkstations(wksIds);
            Task task = owner.TaskProcessor.Factory.CreateTask(param, taskWksList, ETaskTense.Future);
            if (eDisplayOptions != 0)
                task.DisplayOptions = eDisplayOptions;
            if (task != null)
            {
                owner.TaskProcessor.EnqueueTask(task);
            }
        }

        /// <summary>
        /// Runs once for each change in the add-in version. It records the current assembly version
        /// and clears any stored license key that IsOldLicenseKeyValid rejects. Nothing happens
        /// when the server or its configuration is not set.
        /// </summary>
        private void RemoveExpiredLicKey()
        {
            if (null != this.OwnerServer && null != this.m_aeServerConfiguration)
            {
                // The comparison ignores case. An empty stored version counts as a change, so the
                // first run after an install also checks the keys.
                if(string.IsNullOrEmpty(m_aeServerConfiguration.AELoadinVersion)
                    || !AELoadinConstants.AssemblyVersion.Equals( m_aeServerConfiguration.AELoadinVersion
                                                                    , StringComparison.CurrentCultureIgnoreCase ))
                {
                    // The new version is recorded before the keys are checked, so the check does
                    // not run again on the next start even if saving the keys later fails.
                    m_aeServerConfiguration.AELoadinVersion = AELoadinConstants.AssemblyVersion;
                    
                    /*if existing license keys are not valid new license keys then clear those keys
                     * so that during upgrade we don't provide false feature Enterprise to the users*/
                    if (!IsOldLicenseKeyValid(m_aeServerConfiguration.AEEnterpriseLicenseKey))
                    {
                        m_aeServerConfiguration.AEEnterpriseLicenseKey = "";
                    }
                    
                    if (!IsOldLicenseKeyValid(m_aeServerConfiguration.AEServerLicenseKey))
                    {
                        m_aeServerConfiguration.AEServerLicenseKey = "";
                    }
                    // The configuration is saved only when the version changed, and one save
                    // covers both the new version and any cleared keys.
                    this.SaveConfiguration(this.OwnerServer);
                }
            }
        }
        #endregion
    }
}
