using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.MMC.AntiExecutable;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The Anti-Executable loadin's jobs through its own classes: the policy export and import,
    /// the workstation calls its action processors make, a report built from the workstations'
    /// records, and the rules they rest on.
    /// </summary>
    public class AntiExecutableLoadinTests
    {
        private static readonly Assembly AE = typeof(AntiExecutableLoadin).Assembly;
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        [Fact]
        public void PolicyExport_ImportsBackItsSettingsAndFolderRules()
        {
            Policy policy = new Policy();
            policy.Settings.Name = "Lab";
            policy.Settings.GeneralSettings.MonitorDllExecution = true;
            policy.Settings.GeneralSettings.StealthModeSettings.HideSysTrayIcon = true;
            policy.Settings.GeneralSettings.LoggingSettings.Enabled = true;
            policy.Settings.GeneralSettings.LoggingSettings.RollingFileNumber = 6;
            policy.Settings.TEMSettings.RollingFileSize = 12;
            policy.Settings.AlertsSettings.ECLBlockedMessage = "Blocked here";
            policy.AddRule(new PolicyRule { RulePattern = 5, FolderPath = @"C:\Tools", Allowed = true });
            policy.AddRule(new PolicyRule { RulePattern = 5, FolderPath = @"C:\Temp", Allowed = false });

            string xml = policy.ToXmlString(PolicySaveLoadOptions.All);
            Policy imported = new Policy();

            Assert.Equal(ImportActionResult.Success, imported.FromXmlString(null, null, xml, PolicySaveLoadOptions.Settings));
            Assert.Equal(ImportActionResult.Success, imported.FromXmlString(null, null, xml, PolicySaveLoadOptions.Folders));
            Assert.True(imported.Settings.GeneralSettings.MonitorDllExecution);
            Assert.True(imported.Settings.GeneralSettings.StealthModeSettings.HideSysTrayIcon);
            Assert.False(imported.Settings.GeneralSettings.StealthModeSettings.HideNotification);
            Assert.True(imported.Settings.GeneralSettings.LoggingSettings.Enabled);
            Assert.Equal(6, imported.Settings.GeneralSettings.LoggingSettings.RollingFileNumber);
            Assert.Equal(12, imported.Settings.TEMSettings.RollingFileSize);
            Assert.Equal("Blocked here", imported.Settings.AlertsSettings.ECLBlockedMessage);
            Assert.Equal(new[] { @"C:\Tools|True", @"C:\Temp|False" }, imported.FolderRules.Select(r => r.FolderPath + "|" + r.Allowed));
            // A file that holds only the folders cannot stand in for a settings import.
            Assert.Equal(ImportActionResult.PolicyItemNotFound,
                new Policy().FromXmlString(null, null, policy.ToXmlString(PolicySaveLoadOptions.Folders), PolicySaveLoadOptions.Settings));
        }

        /// <summary>The loadin's own (internal) task parameters, made as its handlers make them.</summary>
        private static TaskActionParams Parameters(string type, object[] arguments, params object[] properties)
        {
            object parameters = Activator.CreateInstance(AE.GetType("Obvilix.Console.MMC.AntiExecutable." + type), arguments);
            for (int i = 0; i < properties.Length; i += 2)
                parameters.GetType().GetProperty((string)properties[i]).SetValue(parameters, properties[i + 1]);
            return (TaskActionParams)parameters;
        }

        public static IEnumerable<object[]> WorkstationCalls()
        {
            yield return new object[] { Parameters("EnableProtectionActionParams", new object[] { AELoadinConstants.EnableProtectionActionId, 1000.0 }), new[] { "GetProductCode", "ChangeMode" }, new object[] { "Mode", "int", 1003, "State", "int", 2001 } };
            yield return new object[] { Parameters("EnableKeyboardMouseActionParams", new object[] { AELoadinConstants.DisableKeyboardMouseActionId, 1000.0 }), new[] { "GetProductCode", "ChangeMode" }, new object[] { "Mode", "int", 1001, "State", "int", 2000 } };
            yield return new object[] { Parameters("SetMaintenanceActionParams", new object[] { 1000.0 }, "DurationInMin", 30, "KbdMouseLock", 1, "AddToCEcl", 1, "IncludeDLL", 0, "PolicyAEAction", 2, "PolicyIds", "1|3", "Comment", "patch day"),
                new[] { "GetProductCode", "SetMaintenanceMode" }, new object[] { "DurationInMin", "int", 30, "KbdMouseLock", "int", 1, "AddToCEcl", "int", 1, "IncludeDLL", "int", 0, "PolicyStatus", "int", 2, "PolicyList", "string", "1|3", "Comment", "string", "patch day" } };
            yield return new object[] { Parameters("TEMActionParams", new object[] { 15, AELoadinConstants.EnableTEM15ActionId, 1000.0 }), new[] { "GetProductCode", "SetTEMMode" }, new object[] { "Enable", "int", 1, "DurationInMin", "int", 15 } };
            yield return new object[] { Parameters("LocaScanActionParams", new object[] { AELoadinConstants.InitiateLCLScan, 2, 1, 1000.0, 0 }), new[] { "GetProductCode", "ReScan" }, new object[] { "ScanPriority", "int", 2, "ScanDLLs", "int", 1, "FaveScanLimit", "int", 0 } };
            TaskActionParams apply = Parameters("SetAEConfigActionParams", new object[] { 1000.0 });
            string configuration = ((AEConfiguration)apply.GetType().GetField("m_AEConfiguration").GetValue(apply)).ToXml();
            yield return new object[] { apply, new[] { "GetProductCode", "SetConfig" }, new object[] { "ConfigXml", "string", configuration } };
            yield return new object[] { Parameters("SetLicenseActionParams", new object[] { AELoadinConstants.SetLicenseActionId, "ENT-KEY", "SRV-KEY", 1000.0 }), new[] { "SetLicense" }, new object[] { "License", "string", "ENT-KEY" } };
        }

        // The server's task processor asks the loadin, as its action handler, for the processor of
        // a task's action and runs it against each workstation: the licence is read first, then
        // the action's own call carries the task's parameters.
        [Theory]
        [MemberData(nameof(WorkstationCalls))]
        public void ActionProcessor_SendsTheTaskParametersToTheWorkstation(TaskActionParams parameters, string[] methods, object[] expectedInput)
        {
            RecordingCommunication agent = new RecordingCommunication();
            AntiExecutableLoadin loadin = new AntiExecutableLoadin(CultureInfo.InvariantCulture, false);
            WorkstationStore store = new WorkstationStore();
            typeof(Loadin).GetField("m_ownerServer", Any).SetValue(loadin, new Server(store).GetTransparentProxy());
            ((IActionHandler)loadin).Initialize(CultureInfo.InvariantCulture, agent);
            ActionProcessor processor = loadin.GetActionProcessor(parameters.ActionId);
            Workstation info = new Workstation(store, parameters);

            processor.ProcessActionThreadProc(info);

            Assert.Equal(methods, agent.Calls.Select(c => c.Item1));
            Assert.Equal(expectedInput, agent.Calls.Last().Item2);
            Assert.NotNull(info.Result);
        }

        /// <summary>Runs the processor of the task's action against the store's workstation.</summary>
        private static Workstation Run(TaskActionParams parameters, WorkstationStore store)
        {
            AntiExecutableLoadin loadin = new AntiExecutableLoadin(CultureInfo.InvariantCulture, false);
            typeof(Loadin).GetField("m_ownerServer", Any).SetValue(loadin, new Server(store).GetTransparentProxy());
            ((IActionHandler)loadin).Initialize(CultureInfo.InvariantCulture, new RecordingCommunication());
            Workstation info = new Workstation(store, parameters);
            loadin.GetActionProcessor(parameters.ActionId).ProcessActionThreadProc(info);
            return info;
        }

        // The temporary execution mode action completes a workstation's run once.
        [Fact]
        public void TemporaryExecutionMode_CompletesTheWorkstationsRunOnce()
        {
            Workstation info = Run(Parameters("TEMActionParams", new object[] { 15, AELoadinConstants.EnableTEM15ActionId, 1000.0 }), new WorkstationStore());

            Assert.Equal(1, info.Completions);
        }

        // A workstation the data store does not list yet counts as one with no version recorded.
        [Fact]
        public void ActionProcessor_TakesAnUnlistedWorkstationAsOneWithNoVersion()
        {
            Workstation info = Run(Parameters("SetLicenseActionParams", new object[] { AELoadinConstants.SetLicenseActionId, "ENT-KEY", "SRV-KEY", 1000.0 }), new WorkstationStore { Listed = false });

            Assert.Equal(1, info.Completions);
        }

        // A report gathers what each workstation's report task returned, as the report
        // processor writes it from the reporting database, into one document.
        [Fact]
        public void Report_IsBuiltFromEachWorkstationsRecords()
        {
            AEResourceManager.Initialize("Obvilix.Console.MMC.AntiExecutable.AEResources", AE);
            Type reportType = AE.GetType("Obvilix.Console.MMC.AntiExecutable.ServerBasedAEReport");
            object report = Activator.CreateInstance(reportType, true);
            object info = Activator.CreateInstance(AE.GetType("Obvilix.Console.MMC.AntiExecutable.OverallReportInfo"), true);
            ReportData first = new ReportData();
            first.reportItemList.Add("<ReportItem><WORKSTATIONID>{A}</WORKSTATIONID><LOGDETAILS><LOGRECORD><EVENTTYPE>11</EVENTTYPE><USERNAME>ann</USERNAME><FILEPATH>C:\\x\\game.exe</FILEPATH></LOGRECORD></LOGDETAILS></ReportItem>");
            ReportData second = new ReportData();
            second.reportItemList.Add("<ReportItem><WORKSTATIONID>{B}</WORKSTATIONID><LOGDETAILS><LOGRECORD><EVENTTYPE>12</EVENTTYPE><USERNAME>bob</USERNAME><FILEPATH>C:\\y\\tool.exe</FILEPATH></LOGRECORD></LOGDETAILS></ReportItem>");
            info.GetType().GetProperty("Reports", Any).SetValue(info, new List<ReportData> { first, second });
            info.GetType().GetField("m_reportType", Any).SetValue(info, AELoadinConstants.AEReportActionId);
            info.GetType().GetField("commentToGoInXml", Any).SetValue(info, "AE");

            MemoryStream xml = (MemoryStream)reportType.GetMethod("CreateReportXml", Any).Invoke(report, new[] { info });

            XDocument document = XDocument.Parse(System.Text.Encoding.UTF8.GetString(xml.ToArray()).TrimStart('\uFEFF'));
            Assert.Equal(new[] { "C:\\x\\game.exe", "C:\\y\\tool.exe" }, document.Descendants("FILEPATH").Select(e => e.Value));
            Assert.Equal(new[] { "ann", "bob" }, document.Descendants("USERNAME").Select(e => e.Value));
        }

        // The configuration dialog's execution control list is read from the agent's ECL.
        [Fact]
        public void ExecutionControlList_TrustsOnlyOne_AndTellsDllsByExtension()
        {
            object dialog = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(AEConfigUI));
            MethodInfo parse = typeof(AEConfigUI).GetMethod("GetECLItemsFromXML", Any);
            string ecl = "<ECL><ITEM><TRUSTED>1</TRUSTED><PATHNAME>C:\\a\\run.exe</PATHNAME><PRODUCTNAME>Run</PRODUCTNAME></ITEM>"
                       + "<ITEM><TRUSTED>true</TRUSTED><PATHNAME>C:\\a\\lib.dll</PATHNAME></ITEM>"
                       + "<ITEM><PATHNAME>C:\\a\\LIB.DLL</PATHNAME></ITEM></ECL>";

            var items = (List<ConfigECLItem>)parse.Invoke(dialog, new object[] { ecl, false });

            Assert.Equal(new[] { 1, 0, 0 }, items.Select(i => i.Trusted));
            Assert.Equal(new[] { false, true, false }, items.Select(i => i.IsDLL));
            Assert.Equal(new[] { "run.exe", "lib.dll", "LIB.DLL" }, items.Select(i => i.FileName));
            Assert.All(items, i => Assert.False(i.IsAllowed));
            Assert.Equal("Run", items[0].ProductName);
            Assert.Empty((List<ConfigECLItem>)parse.Invoke(dialog, new object[] { null, true }));
        }

        // The configuration dialog's apply builds the XML from every page; with protection on and
        // the log-count box emptied it cannot be built, so the apply is refused and nothing is sent.
        [Fact]
        public void ConfigurationApply_WithTheLogCountBoxEmptied_IsRefused()
        {
            AEResourceManager.Initialize("Obvilix.Console.MMC.AntiExecutable.AEResources", AE);
            using (AEConfigUI dialog = new AEConfigUI(null, null, new Dictionary<string, PolicySettings>(), "user"))
            {
                dialog.SelectedWorkstations = new TaskWorkstations(new[] { new WorkstationInfo(new WorkstationId(Guid.NewGuid()), "wks") });
                typeof(AEConfigUI).GetField("m_PreserveOrgSelectedWorkstations", Any).SetValue(dialog, new TaskWorkstations(dialog.SelectedWorkstations));
                typeof(AEConfigUI).GetMethod("UpdateUI", Any).Invoke(dialog, new object[] { AEResourceManager.GetString("AEConfig"), "", false });
                ((RadioButton)typeof(AEConfigUI).GetField("radbtn_On", Any).GetValue(dialog)).Checked = true;
                ((TextBox)typeof(AEConfigUI).GetField("txtbx_logFiles", Any).GetValue(dialog)).Text = "";

                Assert.False((bool)typeof(AEConfigUI).GetMethod("OnApply", Any).Invoke(dialog, new object[] { "" }));
            }
        }

        // The hidden groups (uninitialised clients, policy existence) match on bits of the AE
        // status flags.
        [Fact]
        public void BitClause_MatchesOnTheNamedBitOfTheStatusValue()
        {
            Type clause = AE.GetType("Obvilix.Console.MMC.BitClause");
            Type operations = AE.GetType("Obvilix.Console.MMC.EBitClauseOperations");
            StatusItemId flags = new StatusItemId(AELoadinConstants.AEProductId, "StatusFlags");
            Func<string, int, int?, bool> evaluate = (operation, bit, value) =>
            {
                object instance = Activator.CreateInstance(clause, Any, null, new object[] { flags, Enum.Parse(operations, operation), bit }, null);
                List<StatusItem> items = new List<StatusItem>();
                if (value.HasValue)
                    items.Add(new StatusItem(flags, StatusItemType.Enum, value.Value));
                WorkstationStatus status = new WorkstationStatus(new WorkstationId(Guid.NewGuid()), items);
                return (bool)clause.GetMethod("Evaluate", new[] { typeof(WorkstationStatus) }).Invoke(instance, new object[] { status });
            };

            Assert.True(evaluate("Set", 6, 64 | 1));
            Assert.False(evaluate("Set", 6, 63));
            Assert.True(evaluate("Unset", 2, 3));
            Assert.False(evaluate("Unset", 0, 3));
            Assert.False(evaluate("Set", 6, null));
        }

        // The central list and configuration columns sort by name, or checked items together.
        [Fact]
        public void ListSorting_ByNameOrByChecked_AndDescendingReverses()
        {
            Type comparer = AE.GetType("Obvilix.Console.MMC.AntiExecutable.ListViewItemComparer");
            Func<int, bool, IComparer> make = (column, ascending) => (IComparer)Activator.CreateInstance(comparer, new object[] { column, ascending });
            ListViewItem a = new ListViewItem(new[] { "", "alpha" }) { Checked = false };
            ListViewItem b = new ListViewItem(new[] { "", "beta" }) { Checked = true };

            Assert.True(make(1, true).Compare(a, b) < 0);
            Assert.True(make(1, false).Compare(a, b) > 0);
            Assert.True(make(0, true).Compare(b, a) > 0);
            Assert.True(make(0, false).Compare(b, a) < 0);
            Assert.Equal(0, ((IComparer)Activator.CreateInstance(comparer)).Compare(a, b));
        }

        // The workstation's OS info string picks the installer by its bitness, the field after
        // the version fields, which a v2 string starts one field later than a v1 string.
        [Fact]
        public void WorkstationOsInfo_ReadsTheBitnessOfV1AndV2Strings()
        {
            MethodInfo parse = typeof(AEDBHandler).GetMethod("GetOsInfoFromString", Any);
            AEDBHandler handler = new AEDBHandler(null);
            Func<string, WksOsInfo> read = text => (WksOsInfo)parse.Invoke(handler, new object[] { text });

            Assert.Equal(OsBits.Bit64, read("v1-T-6-1-7601-2-1-0-256-1-64").OsBits);
            WksOsInfo v2 = read("v2-T-Win-6-1-7601-2-1-0-256-1-64");
            Assert.Equal(OsType.Win7, v2.OsType);
            Assert.Equal(OsBits.Bit64, v2.OsBits);
            Assert.Equal(OsBits.Bit32, read("v2-T-Win-6-1-7601-2-1-0-256-1-32").OsBits);
        }

        // Files found in maintenance mode are imported keyed by signature: the same file found in
        // two folders is one entry, and the files after it are still imported.
        [Fact]
        public void MaintenanceModeFiles_AreImportedOncePerSignature()
        {
            AntiExecutableLoadin loadin = new AntiExecutableLoadin(CultureInfo.InvariantCulture, false);
            string xml = "<MMINFO><ADDTOCCL>1</ADDTOCCL>"
                + "<ITEM><SIGNATURE>A1</SIGNATURE><PATHNAME>C:\\One\\tool.exe</PATHNAME></ITEM>"
                + "<ITEM><SIGNATURE>A1</SIGNATURE><PATHNAME>C:\\Two\\tool.exe</PATHNAME></ITEM>"
                + "<ITEM><SIGNATURE>B2</SIGNATURE><PATHNAME>C:\\One\\setup.exe</PATHNAME></ITEM></MMINFO>";

            NewlyAddedFilesInfo info = (NewlyAddedFilesInfo)typeof(AntiExecutableLoadin).GetMethod("GetNewlyAddedFilesInfoFromXML", Any).Invoke(loadin, new object[] { xml });

            Assert.Equal(new[] { "A1", "B2" }, info.NewlyAddedFiles.Keys.OrderBy(k => k));
        }

        // The migration reads back the loadin's saved tasks; a file holding a type that no task
        // holds (here a Version among a task's details) is refused and deleted as corrupt.
        [Fact]
        public void MigrationTaskFile_RestoresItsTasks_AndRefusesOtherTypes()
        {
            var helper = new Obvilix.Console.MMC.MigrationHelper(new AntiExecutableLoadin(CultureInfo.InvariantCulture, false).ProductInfo);
            string file = Path.GetTempFileName();
            Func<TaskActionParams, int> restore = parameters =>
            {
                Task task = new Task(parameters, new TaskWorkstations(new[] { new WorkstationInfo(new WorkstationId(Guid.NewGuid()), "wks") }), ETaskTense.future) { Owner = new User("admin") };
                using (Stream stream = File.Create(file))
                    new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new Dictionary<TaskId, Task> { { task.Id, task } });
                return ((Dictionary<TaskId, Task>)helper.GetType().GetMethod("RestoreSerializedTasksFromDisk", Any).Invoke(helper, new object[] { file })).Count;
            };
            TaskActionData data = new TaskActionData(new ActionId(AELoadinConstants.AEProductId, "scan"));
            data.Set("depth", 2);
            data.Details["since"] = "1.2";
            try
            {
                Assert.Equal(1, restore(Parameters("EnableProtectionActionParams", new object[] { AELoadinConstants.EnableProtectionActionId, 1000.0 })));
                Assert.Equal(1, restore(data));
                data.Details["since"] = new Version(1, 2);
                Assert.Equal(0, restore(data));
                Assert.False(File.Exists(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        // The licence check stays with the native licence library: a key it cannot vouch for
        // (here none can be, the library is not on this machine) is refused and changes nothing.
        [Fact]
        public void LicenseValidator_RefusesAKeyItCannotVouchFor()
        {
            LicenseValidator validator = new LicenseValidator();

            Assert.False(validator.IsLicenseKeyValid("AEE-0000-1111-2222-3333"));
            Assert.False(validator.IsLicenseKeyValid(""));
            Assert.Null(validator.LicenseTypeDisplayName);
            Assert.Equal(new DateTime(), validator.ExpiryDate);
            Lic_LicenseKeyType type = Lic_LicenseKeyType.Lic_LT_First;
            string expiry = "";
            bool expired = false;
            Assert.False(LicenseValidator.IsLicenseKeyValid("AEE-0000-1111-2222-3333", "AEE", ref type, ref expiry, ref expired));
        }

        // The configuration dialog's local list and the maintenance mode's central-list info are
        // XML the agent parses: text holding markup characters reads back as it was typed.
        [Fact]
        public void ConfigurationXml_ReadsBackTextWithAmpersandsAndAngleBrackets()
        {
            AEResourceManager.Initialize("Obvilix.Console.MMC.AntiExecutable.AEResources", AE);
            using (AEConfigUI dialog = new AEConfigUI(null, null, new Dictionary<string, PolicySettings>(), "user"))
            {
                List<ConfigECLItem> local = (List<ConfigECLItem>)typeof(AEConfigUI).GetField("_LocalList", Any).GetValue(dialog);
                local.Add(new ConfigECLItem { IsAllowed = true, PathName = @"C:\R&D\tool.exe", Comment = "<new>", ProductName = "Tool" });
                local.Add(new ConfigECLItem { IsAllowed = false, PathName = @"C:\x\game.exe", Comment = "Tom & Jerry", ProductName = "A&B" });

                XDocument ecl = XDocument.Parse((string)typeof(AEConfigUI).GetMethod("PrepareLocalECLItemsNode", Any).Invoke(dialog, null));
                Assert.Equal(new[] { @"C:\R&D\tool.exe|<new>|Tool", @"C:\x\game.exe|Tom & Jerry|A&B" },
                    ecl.Descendants("ITEM").Select(i => i.Element("PATHNAME").Value + "|" + i.Element("COMMENT").Value + "|" + i.Element("PRODUCTNAME").Value));
            }
            using (AEMaintenanceModeDlg dialog = new AEMaintenanceModeDlg(false, new Dictionary<string, PolicySettings>(), false))
            {
                ((CheckBox)typeof(AEMaintenanceModeDlg).GetField("chkAddfilesToCentralList", Any).GetValue(dialog)).Checked = true;
                ((CheckBox)typeof(AEMaintenanceModeDlg).GetField("chkPopulateComment", Any).GetValue(dialog)).Checked = true;
                ((TextBox)typeof(AEMaintenanceModeDlg).GetField("txtPopulateComment", Any).GetValue(dialog)).Text = "R&D <lab>";

                Assert.Equal("R&D <lab>", XDocument.Parse(dialog.GetMMinfo()).Root.Element("COMMENT").Value);
            }
        }

        // The lookup link the server's settings get by default reaches each report as one plain
        // URL, whether the report is written by the loadin or by the server's report processor.
        [Fact]
        public void LookupUrl_ByDefault_ReadsBackPlainInTheReports()
        {
            AEResourceManager.Initialize("Obvilix.Console.MMC.AntiExecutable.AEResources", AE);
            AntiExecutableLoadin loadin = new AntiExecutableLoadin(CultureInfo.InvariantCulture, false);
            AEServerConfiguration configuration = (AEServerConfiguration)loadin.ServerConfiguration;
            typeof(Loadin).GetField("m_ownerServer", Any).SetValue(loadin, new SavingServer().GetTransparentProxy());
            typeof(AntiExecutableLoadin).GetMethod("SaveRequiredConfigData", Any).Invoke(loadin, new object[] { false });
            string url = configuration.IdentiFileWebServerURL;

            MemoryStream fileReport = loadin.CreateFileReportXml(new Dictionary<ServerId, List<FileInformation>> { { new ServerId(), new List<FileInformation>() } }, new Dictionary<ServerId, string>(), url);
            Type reportType = AE.GetType("Obvilix.Console.MMC.AntiExecutable.ServerBasedAEReport");
            object info = Activator.CreateInstance(AE.GetType("Obvilix.Console.MMC.AntiExecutable.OverallReportInfo"), true);
            info.GetType().GetProperty("Reports", Any).SetValue(info, new List<ReportData>());
            info.GetType().GetField("m_reportType", Any).SetValue(info, AELoadinConstants.TEMReportActionId);
            info.GetType().GetField("m_strIdentiFileWebsite", Any).SetValue(info, url);
            MemoryStream temReport = (MemoryStream)reportType.GetMethod("CreateReportXml", Any).Invoke(Activator.CreateInstance(reportType, true), new[] { info });

            foreach (MemoryStream report in new[] { fileReport, temReport })
                Assert.Equal("http://updates.example/req/Redirector.aspx?id=500&q=",
                    XDocument.Parse(System.Text.Encoding.UTF8.GetString(report.ToArray()).TrimStart('\uFEFF')).Descendants("URL").Single().Value);
        }

        // A policy save the service cannot take is told to its caller.
        [Fact]
        public void PolicySave_ThatTheServiceRefuses_ReportsFailure()
        {
            // The service's port takes the connection and closes it unanswered.
            TcpListener service = new TcpListener(IPAddress.Loopback, 0);
            service.Start();
            service.BeginAcceptTcpClient(r => { try { service.EndAcceptTcpClient(r).Close(); } catch (ObjectDisposedException) { } }, null);
            try
            {
                ConsoleServiceClient console = new ConsoleServiceClient(null, "localhost:" + ((IPEndPoint)service.LocalEndpoint).Port);
                console.SetCredentials("user", "", "localhost");
                object manager = Activator.CreateInstance(AE.GetType("Obvilix.Console.MMC.AntiExecutable.PolicyManager"), Any, null, new object[] { console, new AntiExecutableLoadin(CultureInfo.InvariantCulture, false).ProductInfo }, null);

                Assert.Equal(false, manager.GetType().GetMethod("UpdatePolicy", Any).Invoke(manager, new object[] { new Policy() }));
            }
            finally
            {
                service.Stop();
            }
        }

        /// <summary>The workstation's agent: each call is kept; the licence read answers a valid
        /// Anti-Executable Enterprise product, every other call a refusal.</summary>
        private class RecordingCommunication : INetworkCommunication
        {
            public readonly List<Tuple<string, object[]>> Calls = new List<Tuple<string, object[]>>();

            public CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
            {
                Calls.Add(Tuple.Create(methodName, inputParams == null ? null : (object[])inputParams.Clone()));
                outputParams = methodName == "GetProductCode"
                    ? new object[] { "ReturnValue", 1, "ResultCode", 0, "ProductCode", "AEE" }
                    : new object[] { "ReturnValue", 0, "ResultCode", 0 };
                return new Answer(0);
            }

            public object RetrieveParamValue(object[] outParams, string sParamName)
            {
                for (int i = 0; i + 1 < outParams.Length; i += 2)
                    if ((string)outParams[i] == sParamName)
                        return outParams[i + 1];
                return null;
            }

            public CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile) { throw new NotSupportedException(); }
            public CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fileNameOfFileToDelete) { throw new NotSupportedException(); }
            public CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions) { throw new NotSupportedException(); }
        }

        [Serializable]
        private class Answer : CommunicationResult
        {
            public Answer(int code) : base(code) { }
            public override CommunicationResult Clone() { return new Answer(ResultCode); }
            public override bool Succeeded { get { return ResultCode == 0; } }
            public override bool Failed { get { return !Succeeded; } }
            public override string FailureMessage { get { return Failed ? "failed " + ResultCode : ""; } }
        }

        /// <summary>The server the processors read the data store through.</summary>
        private class Server : RealProxy
        {
            private readonly WorkstationStore m_Store;
            public Server(WorkstationStore store) : base(typeof(ICoreServer)) { m_Store = store; }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                if (call.MethodName == "CreateDataStoreAccessHelper")
                    return new ReturnMessage(m_Store, null, 0, call.LogicalCallContext, call);
                throw new NotSupportedException(call.MethodName);
            }
        }

        /// <summary>The server the loadin saves its settings through: every lock is granted.</summary>
        private class SavingServer : RealProxy
        {
            public SavingServer() : base(typeof(ICoreServer)) { }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object answer = call.MethodName == "Lock" ? (object)new LockId() : true;
                return new ReturnMessage(answer, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>The data store holding one workstation with no AE status yet.</summary>
        private class WorkstationStore : DataStoreAccessHelper
        {
            public readonly WorkstationId Id = new WorkstationId(Guid.NewGuid());
            public bool Listed = true;

            public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
            {
                return new Statuses(workstationGuids.Where(w => Listed).ToDictionary(w => w, w => new WorkstationStatus(w)));
            }

            public override void Dispose() { }
            public override void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType) { throw new NotSupportedException(); }
            public override void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS) { throw new NotSupportedException(); }
            public override void UnsubscribeFromNotifications(DBChanged delegateChanged) { throw new NotSupportedException(); }
            public override int UpdateStatus(WorkstationStatus workstationStatus) { throw new NotSupportedException(); }
            public override void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds) { throw new NotSupportedException(); }
            public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent) { throw new NotSupportedException(); }
            public override List<WorkstationId> GetAllWorkstations() { throw new NotSupportedException(); }
            public override Dictionary<WorkstationId, string> GetAllWksNames() { throw new NotSupportedException(); }
            public override string GetWorkstationName(WorkstationId wksId) { throw new NotSupportedException(); }
            public override StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids) { throw new NotSupportedException(); }
            public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds) { throw new NotSupportedException(); }
            public override StatusDataResult GetStatusDataAll() { throw new NotSupportedException(); }
            public override StatusDataResult GetStatusDataRecent() { throw new NotSupportedException(); }
            public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm) { throw new NotSupportedException(); }
            public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags) { throw new NotSupportedException(); }
            public override RecentSwitchesIdResult GetRecentSwitchesId() { throw new NotSupportedException(); }
            public override int DeleteOldHistory(DateTime deleteToIncl) { throw new NotSupportedException(); }
            public override int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl) { throw new NotSupportedException(); }
            public override int RemoveWorkstation(List<WorkstationId> workstationGuids) { throw new NotSupportedException(); }
            public override bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events) { throw new NotSupportedException(); }
            public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl) { throw new NotSupportedException(); }
            public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns) { throw new NotSupportedException(); }
            public override bool DeleteProductStatusTable(ProductId productId) { throw new NotSupportedException(); }
            public override bool IsProductTableCreated(ProductId productId) { throw new NotSupportedException(); }
        }

        private class Statuses : StatusDataResult
        {
            private readonly Dictionary<WorkstationId, WorkstationStatus> m_Data;
            public Statuses(Dictionary<WorkstationId, WorkstationStatus> data) { m_Data = data; }
            public override DataTable DataTable { get { throw new NotSupportedException(); } }
            public override Dictionary<WorkstationId, WorkstationStatus> Data { get { return m_Data; } }
            protected override void TableToDictionary(DataTable table) { throw new NotSupportedException(); }
        }

        /// <summary>One workstation's run of a task action, as the task processor hands it over.</summary>
        private class Workstation : ActionThreadProcInfo
        {
            private readonly WorkstationStore m_Store;
            public TaskActionResult Result;
            public int Completions;

            public Workstation(WorkstationStore store, TaskActionParams parameters)
            {
                m_Store = store;
                WorkstationId = store.Id;
                TaskActionParams = parameters;
            }

            public override void ReportProgress(TaskActionLogEntry entry) { }
            public override void Done(TaskActionResult result) { Completions++; if (Result == null) Result = result; }
            public override WorkstationId WorkstationId { get; set; }
            public override TaskActionParams TaskActionParams { get; set; }
            public override ConnectionInfo ConnectionInfo { get; set; }
            public override IWorkstationChannel SecureChannel { get; set; }
            public override IWorkstationChannel UnsecureChannel { get; set; }
            public override bool abortFlag { get; set; }
            public override TaskActionResult ThreadProcResult { get; set; }
            public override AutoResetEvent ThreadDoneEvent { get { return null; } }
            public override DataStoreAccessHelper DataStoreAccessHelper { get { return m_Store; } }
            public override bool IsManagedWks { get; set; }
        }
    }
}
