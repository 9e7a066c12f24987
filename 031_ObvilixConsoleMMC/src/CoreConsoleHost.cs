using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Core.Console;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The console the snap-in starts: it reads the console settings, connects a client to each
    /// Core Server named there, keeps the console's own loadins, their console-side configuration
    /// and the reports, and builds the scope tree (one node per server and per loadin product)
    /// whose actions it hands to the loadins. Calls that need a server go to the first one
    /// connected.
    /// </summary>
    public class CoreConsoleHost : IMultiClientHost
    {
        private readonly SnapIn m_SnapIn;
        private readonly Tracing m_Tracer = new Tracing("CoreConsole", "ConsoleHost");
        private readonly List<CoreServiceClient> m_Clients = new List<CoreServiceClient>();
        private readonly LockManager<ProductId> m_ConfigurationLocks = new LockManager<ProductId>();
        private LoadinManager m_Loadins;
        private LoadinConfigurationRepository<ConsoleLoadinConfiguration> m_Configurations;
        private ReportManager m_ReportManager;
        private ConsoleScopeNode m_RootNode;
        private ConsoleScopeNode m_ReportsNode;

        public CoreConsoleHost(SnapIn snapIn)
        {
            m_SnapIn = snapIn;
        }

        public event ConfigurationChangedHandler OnConfigurationChanged;

        /// <summary>
        /// Loads the console's loadins and connects to each Core Server of the console settings;
        /// returns the root of the scope tree.
        /// </summary>
        public ScopeNode Start()
        {
            if (!ConsoleResourceMgr.InitializeDone)
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            }
            ConsoleConfig.Initialize();
            m_ReportManager = new ReportManager();
            ((IReportManagerEvents)m_ReportManager).ReportNodeUpdated += (sender, args) => ShowReports();
            ((IReportManagerEvents)m_ReportManager).RepositoryUpdated += (sender, args) => ShowReports();

            m_Loadins = new LoadinManager(this);
            m_Loadins.CreateLoadins(ConsoleResourceMgr.CurrCulture, ObvilixCoreVersion, true);
            m_Configurations = new LoadinConfigurationRepository<ConsoleLoadinConfiguration>(ConsoleConstants.LoadinConfigurationDirectory, m_Loadins);
            m_Configurations.OnConfigurationChanged += (product, configuration) =>
            {
                ConfigurationChangedHandler handler = OnConfigurationChanged;
                if (handler != null)
                    handler(this, new ConfigurationChangedEventArgs(product));
            };
            m_Loadins.InitializeLoadins(this);

            m_RootNode = new ConsoleScopeNode(this, ConsoleNode.ConsoleRootScopeNode, ConsoleResourceMgr.GetString("tag_ObvilixCoreConsole"));
            foreach (string server in ConsoleConfig.CoreServers)
            {
                m_RootNode.Children.Add(Connect(server));
            }
            m_ReportsNode = new ConsoleScopeNode(this, ConsoleNode.ReportsScopeNode, ConsoleResourceMgr.GetString("tag_rn_MainReportsNodeName"));
            m_RootNode.Children.Add(m_ReportsNode);
            ShowReports();
            return m_RootNode;
        }

        public void Shutdown()
        {
            foreach (CoreServiceClient client in m_Clients.Where(c => c.Connected))
            {
                client.Disconnect();
            }
            m_Loadins.Shutdown(ConsoleConstants.MaxLoadinShutdownDelay);
            m_Configurations.Dispose();
        }

        /// <summary>
        /// The server's node: its loadins' products when the client connects, else the console's
        /// error and what the server's status tells of it.
        /// </summary>
        private ConsoleScopeNode Connect(string server)
        {
            ConsoleServiceClient client = new ConsoleServiceClient(this, server);
            m_Clients.Add(client);
            ConsoleScopeNode node = new ConsoleScopeNode(this, ConsoleNode.CoreServerNode, server);
            try
            {
                // The server's status names the certificate its secure services answer with.
                client.SetCredentials(ConsoleConfig.UserName, ConsoleConfig.Password, client.ServerStatus.CertificateName);
                client.Connect(new CoreServiceConnectStatus());
                m_Loadins.UnionLoadinInfo(this, client.LoadinManager);
                node.Children.Add(WorkstationsNode(client));
            }
            catch (Exception ex)
            {
                m_Tracer.Error("Cannot connect to " + server, ex);
                node.DisplayName = server + ": " + ex.Message;
                CoreStatus status = client.ServerStatus;
                foreach (LoadinDescription loadin in status.Loadins ?? new List<LoadinDescription>())
                {
                    node.Children.Add(new ConsoleScopeNode(this, ConsoleNode.ProductSpecificScopeNode, loadin.DisplayName + " " + loadin.Version));
                }
            }
            return node;
        }

        /// <summary>
        /// The server's managed workstations, with the loadins' actions on them all, and under it
        /// one node per loadin product with the loadin's actions for its group.
        /// </summary>
        private ConsoleScopeNode WorkstationsNode(CoreServiceClient client)
        {
            ConsoleScopeNode node = new ConsoleScopeNode(this, ConsoleNode.ManagedWorkstationsScopeNode, ConsoleResourceMgr.GetString("tag_wn_ManagedWorkstationsNodeName"));
            StatusDataResult status = null;
            try
            {
                status = client.CreateDataStoreAccessHelper().GetStatusDataAll();
            }
            catch (Exception ex)
            {
                m_Tracer.Error("Cannot read the workstations of " + client.CoreServerNodeName, ex);
            }
            StatusItemId machineName = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, ConsoleConstants.coreStatusItemName_MachineName);
            List<WorkstationInfo> workstations = status == null ? new List<WorkstationInfo>()
                : status.Data.Select(w => new WorkstationInfo(w.Key, w.Value.SafeGetValue(machineName, string.Empty))).ToList();

            foreach (Loadin loadin in client.Loadins)
            {
                Loadin owner = loadin;
                if (status != null)
                {
                    node.AddActions(owner.GetSelectedWorkstationActions(status, true, false),
                        action => owner.HandleWorkstationAction(action, new TaskWorkstations(workstations), ETaskTense.present));
                }
                node.AddActions(owner.Actions.Where(a => a.ActionMenu == ActionMenu.Report),
                    action => owner.GenerateReport(action.ActionId, workstations));

                ConsoleScopeNode product = new ConsoleScopeNode(this, ConsoleNode.ManagedWorkstationsScopeNode, owner.ProductInfo.DisplayName);
                GroupId group = new GroupId(owner.ProductInfo.ProductId.Guid);
                product.GroupInfo = new GroupInfo(group, null, owner.ProductInfo.DisplayName, null);
                product.AddActions(owner.GetScopeNodeActions(product.Kind, null, group), action => owner.HandleProductAction(action, product));
                node.Children.Add(product);
            }
            return node;
        }

        /// <summary>
        /// One node per report, offering its creator's actions on it.
        /// </summary>
        private void ShowReports()
        {
            if (m_ReportsNode == null)
                return;
            m_ReportsNode.Children.Clear();
            foreach (ReportInfo report in m_ReportManager.Reports.Values.ToList())
            {
                ReportInfo shown = report;
                ConsoleScopeNode node = new ConsoleScopeNode(this, ConsoleNode.ProductReportScopeNode, report.DisplayName);
                Loadin creator = m_Loadins.FindLoadin(report.Creator);
                if (creator != null)
                {
                    node.AddActions(creator.GetScopeNodeActions(node.Kind, report.Actions), action => creator.HandleReportAction(action.ActionId, shown));
                }
                m_ReportsNode.Children.Add(node);
            }
        }

        internal void ShowError(string title, Exception ex)
        {
            m_Tracer.Error(title, ex);
            ShowMessageBox(ex.Message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private ICoreConsole Server
        {
            get
            {
                List<ICoreConsole> servers = CurrentServerConnections;
                if (servers.Count == 0)
                    throw new ConsoleException("The console is connected to no Core Server");
                return servers[0];
            }
        }

        #region IMultiClientHost

        public List<CoreServiceClient> GetAllCoreClients()
        {
            return new List<CoreServiceClient>(m_Clients);
        }

        public List<ICoreConsole> CurrentServerConnections
        {
            get { return m_Clients.Where(c => c.Connected).Cast<ICoreConsole>().ToList(); }
        }

        #endregion

        #region ICoreConsole

        public bool ConnectedToServer
        {
            get { return CurrentServerConnections.Count > 0; }
        }

        public string CoreServerNodeName
        {
            get { return Server.CoreServerNodeName; }
        }

        public ServerId ServerId
        {
            get { return Server.ServerId; }
        }

        public ServerLoadinConfiguration GetServerLoadinConfiguration(ProductId product)
        {
            return Server.GetServerLoadinConfiguration(product);
        }

        public ConsoleLoadinConfiguration GetConsoleLoadinConfiguration(ProductId product)
        {
            return m_Configurations.Retrieve(product);
        }

        public IReportManager ReportManager
        {
            get { return m_ReportManager; }
        }

        /// <summary>
        /// The report is in the repository already (the loadin creates it there first). This
        /// console shows no progress and offers no cancel, so the progress and cancel calls do
        /// nothing; FinalizeReport shows the report.
        /// </summary>
        public ReportId BeginNewReport(string reportName, ReportInfo reportInfo, string initialViewTitle, string initialViewMessage)
        {
            if (!m_ReportManager.Reports.ContainsKey(reportInfo.ReportId))
            {
                m_ReportManager.CreateReport(ref reportInfo);
            }
            m_Tracer.Trace("Report {0}: {1} {2}", reportName, initialViewTitle, initialViewMessage);
            return reportInfo.ReportId;
        }

        public void UpdateReportStatus(ReportId id, int percentDone)
        {
        }

        public void FinalizeReport(ReportId id)
        {
            ShowReports();
        }

        public void ReportCancelledSubscribe(ReportId reportId, ReportCancelledHandler handler)
        {
        }

        public void ReportCancelledUnsubscribe(ReportId reportId, ReportCancelledHandler handler)
        {
        }

        public IEnumerable<ReportInfo> CurrentReports
        {
            get { return m_ReportManager.Reports.Values; }
        }

        public DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(dlgMessage, dlgTitle, buttons, icon);
        }

        public DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(dlgMessage, dlgTitle, buttons, icon, defaultButton);
        }

        public DialogResult ShowCommonDialog(CommonDialog commonDlg)
        {
            return commonDlg.ShowDialog();
        }

        public DialogResult ShowDialog(CoreForm dlgForm)
        {
            return dlgForm.ShowDialog();
        }

        public void ShowHelp(string chmUri)
        {
            Help.ShowHelp(null, chmUri);
        }

        public IConsoleScopeNode GetConsoleScopeNode(ConsoleNode nodeType)
        {
            return FindNode(m_RootNode, node => node.Kind == nodeType);
        }

        /// <summary>
        /// The selection is left to MMC's window, so a loadin's request to select a node changes
        /// nothing.
        /// </summary>
        public void SelectScopeNode(ScopeNodeId nodeId)
        {
        }

        public void SelectScopeNode(IConsoleScopeNode scopeNode)
        {
        }

        private static ConsoleScopeNode FindNode(ConsoleScopeNode node, Func<ConsoleScopeNode, bool> match)
        {
            if (node == null || match(node))
                return node;
            return node.Children.OfType<ConsoleScopeNode>().Select(child => FindNode(child, match)).FirstOrDefault(found => found != null);
        }

        #endregion

        #region ICoreBase

        public VersionNumber ObvilixCoreVersion
        {
            get { return new VersionNumber(ConsoleConstants.AssemblyVersion); }
        }

        public Capability[] ObvilixCoreCapabilities
        {
            get { return ObvilixCoreConstants.g_CoreCapabilities; }
        }

        public IWorkstationGroupsManager GroupsManager
        {
            get { return Server.GroupsManager; }
        }

        public IEmailManager EmailManager
        {
            get { return Server.EmailManager; }
        }

        public IAlertsManager AlertsManager
        {
            get { return Server.AlertsManager; }
        }

        public ITaskProcessor TaskProcessor
        {
            get { return Server.TaskProcessor; }
        }

        public IFileManager FileManager
        {
            get { return Server.FileManager; }
        }

        public IWorkstationStatusProvider WorkstationStatus
        {
            get { return Server.WorkstationStatus; }
        }

        public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus
        {
            get { return Server.AdvancedWorkstationStatus; }
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper()
        {
            return Server.CreateDataStoreAccessHelper();
        }

        public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification)
        {
            return Server.CreateDataStoreAccessHelper(withNotification);
        }

        public string GetLoadinConfigDir(ProductId id)
        {
            return Server.GetLoadinConfigDir(id);
        }

        public string GetLoadinTempDir(ProductId id)
        {
            return Server.GetLoadinTempDir(id);
        }

        public bool HasLoadin(ProductId id)
        {
            return m_Loadins.HasLoadin(id);
        }

        public bool SaveConfiguration(LoadinConfiguration configuration)
        {
            LockId key = Lock(configuration);
            try
            {
                return SaveConfiguration(key, configuration);
            }
            finally
            {
                Unlock(key, configuration);
            }
        }

        /// <summary>
        /// Saves a console-side configuration under the lock its key holds.
        /// </summary>
        public bool SaveConfiguration(LockId key, LoadinConfiguration configuration)
        {
            if (!m_ConfigurationLocks.IsEveryPartLocked(key, configuration.Product))
                return false;
            return m_Configurations.Commit(configuration.Product, (ConsoleLoadinConfiguration)configuration);
        }

        /// <summary>
        /// Null when the product's configuration is locked already.
        /// </summary>
        public LockId Lock(LoadinConfiguration configuration)
        {
            return m_ConfigurationLocks.Lock(configuration.Product);
        }

        public bool IsLocked(LoadinConfiguration configuration)
        {
            return m_ConfigurationLocks.IsAnyPartLocked(configuration.Product);
        }

        public bool Unlock(LockId key, LoadinConfiguration configuration)
        {
            return m_ConfigurationLocks.Unlock(key, configuration.Product);
        }

        #endregion

        #region ISynchronizeInvoke

        public bool InvokeRequired
        {
            get { return m_SnapIn.InvokeRequired; }
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return m_SnapIn.BeginInvoke(method, args);
        }

        public object EndInvoke(IAsyncResult result)
        {
            return m_SnapIn.EndInvoke(result);
        }

        public object Invoke(Delegate method, object[] args)
        {
            return m_SnapIn.Invoke(method, args);
        }

        #endregion
    }
}
