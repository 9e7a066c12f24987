using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Threading;
using System.Net.Mail;
using System.Net.Sockets;
using System.ComponentModel;
using System.Drawing;
using Obvilix.Console.Common;
// Level 3 : DESCRIBED  (These are classes and structures which are available within the SDK.)
namespace Obvilix.Console.SDK
{
	/// <summary>
	/// Simple struct to hold a label and an icon.
	/// </summary>
	public struct IconInfo{
		/// <summary>
		/// The icon to be shown in the Default View.
		/// </summary>
		public Icon icon;
		/// <summary>
		/// The label for the icon.
		/// </summary>
		public string tag;

	}

    /// <summary>
    /// Common enum used in all alert forms.
    /// </summary>
    [Flags]
    public enum MonthsOfTheYear : short
    {
        /// <summary>
        /// Each month occupies one bit, so several months can be combined with | into one value.
        /// Changing a value would alter the meaning of any month masks already stored.
        /// </summary>
        January = 0x0001,
        February = 0x0002,
        March = 0x0004,
        April = 0x0008,
        May = 0x0010,
        June = 0x0020,
        July = 0x0040,
        August = 0x0080,
        September = 0x0100,
        October = 0x0200,
        November = 0x0400,
        December = 0x0800,
        /// <summary>
        /// The 0x0FFF value is the union of the twelve month bits, so a test such as (value &amp;
        /// AllMonths) == AllMonths means every month is selected. For example, January | March is
        /// 0x0005, and only the low 12 bits of the short are ever used.
        /// </summary>
        AllMonths = 0x0FFF
    }

    /// <summary>
    /// Common enum used in all alert forms.
    /// </summary>
    public enum WhichWeek : short
    {
        /// <summary>
        /// The values are single bits like a mask, but the enum lacks [Flags]. Combined values
        /// therefore still work with | and &amp;, but ToString prints a number instead of the
        /// member names.
        /// </summary>
        First = 0x0001,
        Second = 0x0002,
        Third = 0x0004,
        Fourth = 0x0008,
        Fifth = 0x0010,
        Last = 0x0020,
        /// <summary>
        /// The 0x003F value covers First through Fifth plus Last, so Last counts as its own
        /// selectable bit rather than an alias for any numbered week.
        /// </summary>
        AllWeeks = 0x003F
    }

    public enum OperatingSystem : int
    {
        /// <summary>
        /// At -1 this value lies outside both the Windows and Mac ranges. The default value 0 is
        /// not a member at all.
        /// </summary>
        InvalidOS = -1,
        /// <summary>
        /// Windows values sit in the 0x01xx range and Mac values in the 0x02xx range. The low byte
        /// is not in release order, since Windows2003 (0x0105) follows Windows2008 (0x0104).
        /// Compare members for equality only, never with &lt; or &gt;.
        /// </summary>
        Windows2000 = 0x0100,
        WindowsXP = 0x0101,
        WindowsVista = 0x0102,
        Windows7 = 0x0103,
        Windows2008 = 0x0104,
        Windows2003 = 0x0105,
        WindowsXP64 = 0x0106,
        Windows8 = 0x0107,
        Windows2012 = 0x0108,
        Windows8_1 = 0x0109,
        Windows2012R2 = 0x010A,
        Windows10 = 0x010B,
        Windows2016 = 0x010C,
        MacOS = 0x0200,
        MacOSX = 0x0201
    }

    [Flags]
    public enum ReportAttributes : int
    {
        None = 0,
        /// <summary>
        /// This is a single-bit flag. Test it with &amp; so that other attribute bits combined with
        /// it are kept.
        /// </summary>
        DoNotAllowMultiServerReport = 0x0010
    }

    /// <summary>
    /// Being serializable, this enum can be persisted by its numeric value. Renumbering a member
    /// would change how stored locations are read back.
    /// </summary>
    [Serializable]
    public enum RepositoryLocation : int
    {
        /// <summary>
        /// This is the default value of the enum, so an uninitialised location reads as Invalid.
        /// </summary>
        Invalid = 0,
        ApplicationData = 26,
        // The names the report manager and its callers use for the repository above.
        REPORTMANAGER = ApplicationData,
        Reports = ApplicationData,
        BackEnd = ApplicationData
    }

    /// <summary>
    /// The explicit numbers let the value be stored or passed as an int. Changing them would alter
    /// the meaning of saved settings.
    /// </summary>
    public enum SendMethod : int
    {
        UseDefaultMailClient = 0,
        UseDefaultMailClientSilently = 1,
        UseSmtpServer = 2
    }

    /// <summary>
    /// The values are single bits used as a mask, although the enum lacks [Flags]. Options are
    /// combined with | and tested with &amp;.
    /// </summary>
    public enum StatusItemOptions : int
    {
        None = 0,
        Visible = 0x0001,
        RequiresDisplayStringLookup = 0x0002,
        LogEventsMostRecent_ActionEventId = 0x0004,
        LogEventsMostRecent_LogTime = 0x0008,
        /// <summary>
        /// The bit stays defined so that 0x0010 is never reused for a different option, which would
        /// change the meaning of stored option values.
        /// </summary>
        [Obsolete("This flag is not used.", false)]
        LogEventsMostRecent_ExtraDataGuid = 0x0010,
        HiddenByDefault = 0x0020,
        Computed = 0x0040,

        // The names the loadins and the server use for the options above.
        ShowInListColumn = Visible,
        NotPersisted = Computed,
        ShowInIconView = 0x0080,
        ShowInSearchResults = 0x0100,
        Storable = 0x0200
    }

    public enum StatusItemType : int
    {
        /// <summary>
        /// This is 0, the default value of the enum, so an uninitialised type reads as invalid. The
        /// numbers may be stored alongside status items, so keep them stable.
        /// </summary>
        invalid = 0,
        _Bool = 1,
        _Int16 = 2,
        _Int32 = 3,
        _Int64 = 4,
        _Float = 5,
        _Double = 6,
        _String = 7,
        _DateTime = 8,
        _LongString = 9,
        _Guid = 10,
        _Char = 11,

        // The names the loadins, the groups and the server use for the types above.
        Boolean = _Bool,
        Int = _Int32,
        Integer = _Int32,
        Enum = _Int32,
        Int64 = _Int64,
        Double = _Double,
        String = _String,
        Text = _String,
        AutoWrap = _LongString,
        DateTime = _DateTime,
        UInt32 = 12,
        Decimal = 13
    }

    public delegate void OnActionInfoPropertyChangeDelegate(ActionInfo sender);

    public delegate void ReportCancelledHandler(object sender, ReportCancelledEventArgs e);

    /// <summary>
    /// Lock returns the key that Unlock and any locked update must be given. That key should be
    /// kept until the caller releases the lock.
    /// </summary>
    public interface ILockable<T>
    {
        Obvilix.Console.Common.LockId Lock(T t);
        bool IsAnyPartLocked(T t);
        bool Unlock(Obvilix.Console.Common.LockId key, T t);
    }

	#region AlertEvent

    /// <summary>
    /// ILockable is implemented twice here, once per id list type. The overload that is chosen
    /// depends on whether a List&lt;AlertModelId&gt; or a List&lt;AlertId&gt; is passed, so the two
    /// locks are separate.
    /// </summary>
    public interface IAlertsManager : ILockable<List<AlertModelId>>, ILockable<List<AlertId>>
    {
        // Alerts
        Alert AddAlert(AlertInfo alertInfo);
        /// <summary>
        /// The key must come from Lock on the same list of alert ids.
        /// </summary>
        bool DeleteAlert(Obvilix.Console.Common.LockId key, List<AlertId> ids);
        bool UpdateAlertStatus(Obvilix.Console.Common.LockId key, List<AlertId> ids, Alert.EStatus newStatus);
        Alert GetAlertById(AlertId id);
        List<AlertId> GetAlerts();

        // AlertModels
        void AddAlertModel(AlertModel alertModel);
        /// <summary>
        /// The key must come from Lock on a list that contains this model id.
        /// </summary>
        bool DeleteAlertModel(Obvilix.Console.Common.LockId key, AlertModelId id);
        bool UpdateAlertModel(Obvilix.Console.Common.LockId key, AlertModel alertModels);
        bool UpdateAlertModelDestinations(Obvilix.Console.Common.LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription);
        AlertModel GetAlertModelById(AlertModelId modelId);
        List<AlertModel> GetAlertModels();
        string GetAlertModelProductDisplayName(AlertModelId id);

        // Subscribe to a single specific alert
        void SubscribeToAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback);
        void UnsubscribeFromAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback);

        /// <summary>
        /// Subscribe to a specific alert modelevent.
        /// </summary>
        /// <param name="id">The AlertModel.</param>
        /// <param name="eventType">The type of event to subscribe to.</param>
        /// <param name="callback">The handler to handle the callback.</param>
        void SubscribeToAlertModelEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback);
        /// <summary>
        /// The arguments must match those given to SubscribeToAlertModelEvents for the subscription
        /// to be removed.
        /// </summary>
        void UnsubscribeFromAlertModelEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback);
    }
    #endregion

    public interface IEmailManager
    {
        void ConfigureSmtpServerInfo(SmtpClient smtpClient);
        EEmailClientStatus GetEmailClientStatus();
        EmailMessage CreateEmailMessage();
        EmailRecipient CreateEmailRecipient();
        EmailAttachment CreateEmailAttachment();
        void SendEmailMessage(EmailMessage message, SendMethod sendMethod);
        void SendEmailMessageAsync(EmailMessage message, SendMethod sendMethod);
    }

    public interface IFileManager
    {
        Stream DownloadFile(FileId file);
        FileId UploadFile(string fileName, EFileManagerLocation location, Stream fileContents);
        long GetFileSize(FileId file);
        string GetFileName(FileId file);
        string GetFilePath(FileId file);
        bool FileExists(FileId file);
        bool RemoveFile(FileId file);
    }

    public interface INetworkCommunication
    {
        CommunicationResult InvokeRemoteMethod(Obvilix.Console.Common.WorkstationId targetWorkstation, Obvilix.Console.Common.ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams);
        /// <summary>
        /// The value is looked up by parameter name in the output array that InvokeRemoteMethod
        /// returned.
        /// </summary>
        object RetrieveParamValue(object[] outParams, string sParamName);
        CommunicationResult SendFile(Obvilix.Console.Common.WorkstationId targetWorkstation, Obvilix.Console.Common.ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile);
        CommunicationResult DeleteSentFile(Obvilix.Console.Common.WorkstationId targetWorkstation, Obvilix.Console.Common.ConnectionInfo cInfo, string fileNameOfFileToDelete);
        CommunicationResult CreateAndExecuteRemoteProcess(Obvilix.Console.Common.WorkstationId targetWorkstation, Obvilix.Console.Common.ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions);
    }

    public interface IReportManager
    {
        /// <summary>
        /// The ReportInfo is passed by ref, so the caller's value may be replaced with the one the
        /// manager fills in.
        /// </summary>
        void CreateReport(ref ReportInfo initialReportInfo, string tempDir);
        void CreateReport(ref ReportInfo initialReportInfo);
        void CheckinReport(ref ReportInfo reportInfo, bool deleteTempDir);
        ReportInfo GetReportInfo(ReportId reportId);
        void UpdateReportInfo(ReportInfo reportInfo);
        void DeleteReport(ReportId reportId);
        ReportInfo ExtractReport(ReportId reportId, string tempDir);
        ReportInfo ExtractReport(ReportId reportId);
        void MoveReportWithinRepository(ReportId reportId, RepositoryLocation newLocation);
        Dictionary<ReportId, ReportInfo> Reports { get; }
        IEnumerable<string> GetReportFiles(ReportId reportId);
        void AddFile(ReportId reportId, string sourceFilePath, string destPathInReport);
        void AddFileContents(ReportId reportId, string fileContents, string destFilepathInReport);
        void DeleteFile(ReportId reportId, string filePathInReport);
        void ExtractFile(ReportId reportId, string filePathInReport, string targetDirectory);
        bool UpgradeOldReport(string oldReportZipPath, ref ReportInfo initialReportInfo);
        string GetReportPathForAttachment(ReportId reportId);
    }

    public interface ITaskEventSubscriber
    {
        void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType);
    }

    public interface ITaskProcessor
    {
        TaskFactory Factory { get; }
        void EnqueueTask(Task task);
        void CancelTask(TaskId tid);
        void SubscribeToTaskEvents(TaskId taskId, ETaskEventType eventType, ITaskEventSubscriber subscriber);
        void UnsubscribeFromTaskEvents(TaskId taskId, ITaskEventSubscriber subscriber);
        TaskStatus GetTaskStatus(TaskId taskId);
        TaskWorkstations GetTaskWorkstationsStatus(TaskId taskId);
        IEnumerable<TaskActionLogEntry> GetTaskActivityLog(TaskId task, Obvilix.Console.Common.WorkstationId workstation);
        void DeleteTask(TaskId tid);
        bool RenameTask(TaskId tid, string newName);
        IEnumerable<TaskStatus> GetTaskStatus();
        IEnumerable<TaskStatus> GetTaskStatus(Obvilix.Console.Common.WorkstationId workstation);
        IEnumerable<TaskStatus> GetTaskStatus(ActionId action);
    }

    public interface IWorkstationChannel
    {
        /// <summary>
        /// The service is reached only inside the callback, and the channel controls how long that
        /// service stays valid around the call.
        /// </summary>
        void Using<TService>(Action<TService> action);
        IAsyncResult BeginWatch(Obvilix.Console.Common.UniqueId id, WatchParameters parameters, AsyncCallback callback, object state);
        object EndWatch(IAsyncResult async);
        object Watch(Obvilix.Console.Common.UniqueId id);
        object Watch(Obvilix.Console.Common.UniqueId id, WatchParameters parameters);
        WatchParameters CreateWatchParameters();
    }

    public interface IWorkstationStatusProvider
    {
        event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;
        Dictionary<Obvilix.Console.Common.WorkstationId, WorkstationStatus> GetStatus(IEnumerable<Obvilix.Console.Common.WorkstationId> workstations);
        Dictionary<Obvilix.Console.Common.WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items);
        Dictionary<Obvilix.Console.Common.WorkstationId, WorkstationStatus> GetStatus(IEnumerable<Obvilix.Console.Common.WorkstationId> workstations, IEnumerable<StatusItemId> items);
        Dictionary<Obvilix.Console.Common.WorkstationId, WorkstationStatus> GetStatus(Obvilix.Console.Common.ProductId productId, IEnumerable<Obvilix.Console.Common.WorkstationId> workstations);
    }

    public interface IWorkstationStatusUpdater
    {
        void Update(IEnumerable<WorkstationStatus> workstationStatus);
    }

	#region IConsoleAPI_ConsoleBase
	public interface IConsoleScopeNode
	{
		string DisplayName { get;}
		ScopeNodeId ScopeNodeId { get;}
        List<IConsoleScopeNode> ScopeNodeChildren { get;}
		IConsoleScopeNode ScopeNodeParent{ get;}

        /// <summary>
        /// Check this before reading GroupInfo, since a node without a group still returns a
        /// default-constructed GroupInfo instead of null.
        /// </summary>
        bool HasGroupInfo { get;}


        /// <summary>
        /// If this ScopeNode has a group attached to it, this method will return its GroupInfo object.
        /// Otherwise this method will return a default-constructed GroupInfo.
        /// </summary>
        Groups.GroupInfo GroupInfo { get;}


		object Tag { get;}
	}


    /// <summary>
    /// Root-level interface for the CoreConsole and CoreServer providing
    /// fundamental capabilities.
    /// </summary>
    public interface ICoreBase
    {
        VersionNumber ObvilixCoreVersion { get; }
        Capability[] ObvilixCoreCapabilities { get; }

        Groups.IWorkstationGroupsManager GroupsManager { get; }
        IEmailManager EmailManager { get; }
        IAlertsManager AlertsManager { get; }
        ITaskProcessor TaskProcessor { get; }
        IFileManager FileManager { get; }
        IWorkstationStatusProvider WorkstationStatus { get; }
        IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus { get; }

        Datastore.DataStoreAccessHelper CreateDataStoreAccessHelper();
        Datastore.DataStoreAccessHelper CreateDataStoreAccessHelper(Boolean withNotification);


        //  CoreBase-derived classes shall provide accessors to obtain existing loadin configuration information, but not write to loadin configuration.
        //
        //  In a nutshell:
        //
        //  Console-type classes provide read access
        //  CoreBase now provides basic configuration write.
        //

        string GetLoadinConfigDir(Obvilix.Console.Common.ProductId id);
        /// <summary>
        /// The temporary work area for a product.
        /// </summary>
        string GetLoadinTempDir(Obvilix.Console.Common.ProductId id);

        bool HasLoadin(Obvilix.Console.Common.ProductId id);


        //  Stores a writable configuration in the appropriate location.  Location is determined by subclass.
        //  Operations sees which subclass is in use.  This allows us to store the information in the correct
        //  location for the configuration.
        //
        //  Returns true if successful.
        //
        [Obsolete("Please use SaveConfiguration(LockId, LoadinConfiguration) instead", false)]
        bool SaveConfiguration(LoadinConfiguration configuration);

        /// <summary>
        /// Obtain the key from Lock(configuration) first, then release it with Unlock using that
        /// same key once the save has finished.
        /// </summary>
        bool SaveConfiguration(Obvilix.Console.Common.LockId key, LoadinConfiguration configuration);

        Obvilix.Console.Common.LockId Lock(LoadinConfiguration configuration);
        bool IsLocked(LoadinConfiguration configuration);
        bool Unlock(Obvilix.Console.Common.LockId key, LoadinConfiguration configuration);
    }


	/// <summary>
	/// Because this interface includes ISynchronizeInvoke, work that touches console UI from
	/// another thread can be marshalled through Invoke or BeginInvoke on this object.
	/// </summary>
	public interface ICoreConsole : ICoreBase, ISynchronizeInvoke
	{
		bool ConnectedToServer{ get;}
		string CoreServerNodeName{ get;}
        Obvilix.Console.Common.ServerId ServerId { get; }

		// Shared loadins
        ServerLoadinConfiguration GetServerLoadinConfiguration(Obvilix.Console.Common.ProductId product);
        ConsoleLoadinConfiguration GetConsoleLoadinConfiguration(Obvilix.Console.Common.ProductId product);

        /// <summary>
        /// Service provider for reports.
        /// </summary>
        IReportManager ReportManager { get; }

        /// <summary>
        /// Creates a report record in the repository, and a "progress report" for
        /// that report in memory. The report record is not valid until
        /// FinalizeReport() is called, but the in-progress report record can be
        /// used with UpdateReportStatus() and ReportCancelledSubscribe().
        /// </summary>
        ReportId BeginNewReport(String reportName, ReportInfo reportInfo, String initialViewTitle, String initialViewMessage);

        /// <summary>
        /// This is valid only between BeginNewReport and FinalizeReport, while the in-progress
        /// record still exists in memory.
        /// </summary>
        void UpdateReportStatus(ReportId id, int percentDone);

        /// <summary>
        /// Finalizes the progress report and removes it from memory.
        /// </summary>
        void FinalizeReport(ReportId id);

        /// <summary>
        /// The subscription applies only while the report is still in progress. Unsubscribe with
        /// the same handler instance that was subscribed.
        /// </summary>
        void ReportCancelledSubscribe(ReportId reportId, ReportCancelledHandler handler);
        void ReportCancelledUnsubscribe(ReportId reportId, ReportCancelledHandler handler);


        /// <summary>
        /// References the list of reports in memory.
        /// </summary>
        IEnumerable<ReportInfo> CurrentReports { get; }

        /// <summary>
        /// The message box should be shown using this function, rather than
        /// calling the .Net MessageBox.Show functions.
        /// </summary>
        DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon);

        DialogResult ShowMessageBox(string dlgMessage, string dlgTitle, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

        /// <summary>
        /// Shows a .Net `CommonDialog`.
        /// </summary>
        DialogResult ShowCommonDialog(CommonDialog commonDlg);

        /// <summary>Use this instead of form.ShowDialog() </summary>
        DialogResult ShowDialog(CoreForm dlgForm);

        void ShowHelp(string chmUri);

        /// <summary>
        /// Core-backed implementation of IConsoleScopeNode.
        /// </summary>
        IConsoleScopeNode GetConsoleScopeNode(ConsoleNode nodeType);
        void SelectScopeNode(ScopeNodeId nodeId);
        void SelectScopeNode(IConsoleScopeNode scopeNode);
    }


	public interface ICoreConsoleMultiServer : ICoreConsole
	{
		/// <summary>
		/// Each entry is a separate ICoreConsole for one connected server. This matters for reports
		/// marked DoNotAllowMultiServerReport.
		/// </summary>
		List<ICoreConsole> CurrentServerConnections{ get;}

		#region Event OnConfigurationChanged
		event ConfigurationChangedHandler OnConfigurationChanged;
		#endregion
	}
	#endregion
	#region IConsoleAPI_CoreServer
	public interface ICoreServer : ICoreBase
	{
		string RDBConnectionString{ get;}

		IEventFilterSubscriptionManager EventNotificationManager{ get;}
        IEventFilterFactory EventFilterManager { get; }
	}

    public interface IEventFilterFactory
    {
        EventFilter CreateFilter(Dictionary<ProductEventId, List<Obvilix.Console.Common.WorkstationId>> ProductEventIdDict);
        EventFilter CreateFilter(List<ProductEventId> ProductEventIdList);
    }

    public interface IEventFilterSubscriptionManager
    {
        void Subscribe(EventFilter filter, EventFilterMatchHandler callback, TimeSpan withinInterval);
        void Unsubscribe(EventFilter filter, EventFilterMatchHandler callback);
    }
	#endregion
	#region Datastore
	namespace Datastore
	{
		// Level 4: DETAIL   (These are enumerations and helper classes used to communicate with enterprise data.
		//                    It is more detailed than CoreBase or Console, because they are Core-specific.)


		public enum EnterpiseNotification
		{
			/// <summary>
			/// LKSInsertUpdate is 0 and therefore the default value of the enum. No explicit
			/// numbers are set, so reordering the members changes their values.
			/// </summary>
			LKSInsertUpdate,
			LKSDelete,
			LogEventsInsert,
			LogEventsDelete,
			WorkstationIdChanged,
			CoreVersionChanged,
			StatusChangeSyncEvent,
			InvalidStatusData,
			StatusTableChanged,

			// The names the stores and their subscribers use for the five changes above.
			StatusInsertUpdate = LKSInsertUpdate,
			STATUS_INSERT_UPDATE = LKSInsertUpdate,
			StatusChanged = LKSInsertUpdate,
			StatusDataTableChange = LKSInsertUpdate,
			RegisterWorkStationAndInsertDetail = LKSInsertUpdate,
			UpdateWorkStatus = LKSInsertUpdate,
			UpdateComputedWorkstationStatus = LKSInsertUpdate,
			UpdateActiveTable = LKSInsertUpdate,
			StatusDelete = LKSDelete,
			STATUS_DELETE = LKSDelete,
			Delete = LKSDelete,
			DeleteWorkstations = LKSDelete,
			DeleteWkTableChange = LKSDelete,
			LKSTableDeleted = LKSDelete,
			WorkstationStructureChanged = LKSDelete,
			LOG_COLLECTION_INSERT = LogEventsInsert,
			LOG_COLLECTION_DELETE = LogEventsDelete,
			CHANGED_WORKSTATION_ID = WorkstationIdChanged,
			WkSwitchIdChangedTableChange = WorkstationIdChanged,
			Table = WorkstationIdChanged,
			ComputedStatusReset = WorkstationIdChanged
		}
	}
	#endregion
	#region Groups
	namespace Groups
	{
        public interface IWorkstationGroupsManager
        {
            GroupManagerFactory Factory { get; }

            // Group Crud
            bool AddGroup(GroupInfo group);
            /// <summary>
            /// The key must come from Lock(GroupId) on this same group.
            /// </summary>
            bool RemoveGroup(LockId key, GroupId group);
            List<GroupId> GetAllGroups();
            List<GroupId> GetAllGroups(Obvilix.Console.Common.WorkstationId workstation);
            List<GroupId> GetAllGroups(List<Obvilix.Console.Common.WorkstationId> workstations);
            List<GroupId> GetGroupChildren(GroupId parent);
            GroupInfo GetGroupInfo(GroupId group);
            bool SetGroupInfo(LockId key, GroupId group, GroupInfo filter);
            GroupContents GetGroupContents(GroupId group);

            LockId Lock(GroupId group);
            Boolean IsLocked(GroupId group);
            Boolean Unlock(LockId key, GroupId group);

            // PublicRule Crud
            Boolean AddPublicRule(PublicRule rule);
            /// <summary>
            /// The key must come from Lock(RuleId) on this same rule.
            /// </summary>
            Boolean RemovePublicRule(LockId key, RuleId rule);
            PublicRule GetPublicRule(RuleId rule);
            List<RuleId> GetAllPublicRules();
            Boolean UpdatePublicRule(LockId key, PublicRule rule);

            // PublicRule Locking
            LockId Lock(RuleId rule);
            Boolean IsLocked(RuleId rule);
            Boolean Unlock(LockId key, RuleId rule);

            // Events
            void SubscribeGroupEvents(EWorkstationGroupsEvents eventMask, GroupEventHandler handler);
            /// <summary>
            /// Unlike subscribing, this call takes no event mask, only the handler.
            /// </summary>
            void UnsubscribeGroupEvents(GroupEventHandler handler);
            void SubscribeRuleEvents(EWorkstationGroupsEvents eventMask, RuleEventHandler handler);
            void UnsubscribeRuleEvents(RuleEventHandler handler);
        }



		// GroupEvents
		[Flags]
		public enum EWorkstationGroupsEvents
		{
            /// <summary>
            /// A mask of Invalid (0) has no bits set, so a subscription made with it matches no
            /// event type.
            /// </summary>
            Invalid = 0,
			Added       = 0x001,
			Deleted     = 0x002,
            Changed     = 0x004,
            Renamed     = 0x008,
            Locked      = 0x010,
            Unlocked    = 0x020,
            VisibilityChanged = 0x040,
            MembershipChanged = 0x080,
            GroupRefresh = 0x100,
            AdhocGroupChanged = 0x200,
            // The names the groups manager and its subscribers use for the events above.
            None = Invalid,
            GroupAdded = Added,
            GroupCreated = Added,
            RuleAdded = Added,
            GroupRemoved = Deleted,
            GroupDeleted = Deleted,
            RuleRemoved = Deleted,
            GroupFilterChanged = Changed,
            RuleChanged = Changed,
            RulesChanged = Changed,
            GroupNameChanged = Renamed,
            GroupVisibilityChanged = VisibilityChanged,
            GroupMembershipChanged = MembershipChanged,
            // The group contents manager re-applies the group's filter on this event.
            EMembershipChanged = Changed,
            ContentsChanged = MembershipChanged,
			/// <summary>
			/// The 0xFFFF value sets every bit up to 0x8000, including bits no member uses. A mask
			/// of All therefore also accepts any event bits added later within the low 16 bits.
			/// </summary>
			All         = 0xFFFF
		}
		public delegate void GroupEventHandler(object sender, GroupEventArgs args);

		// RuleEvents
        public delegate void RuleEventHandler(object sender, RuleEventArgs args);


		/// <summary>
		/// An enumeration of equality and inequality operations that can be used in a rule clause.
		/// </summary>
        [Flags]
		public enum EClauseOperations : int
		{
			/// <summary>
			/// The operations are built from three base bits, Equals = 1, LessThan = 2 and
			/// GreaterThan = 4. GreaterThanEqualTo (5) is GreaterThan | Equals, LessThanEqualTo (3)
			/// is LessThan | Equals, and NotEquals (6) is LessThan | GreaterThan. A test such as
			/// (op &amp; Equals) != 0 is therefore true for 1, 3 and 5.
			/// </summary>
			Invalid              =   0,
			Equals               =   1, // workstation_id=1
			LessThan             =   2, // workstation_id<2
			GreaterThan          =   4, // workstation_id>3
			/// <summary>
			/// This value is deliberately listed out of numeric order. It equals 4 | 1, so
			/// renumbering it would break the composition of the base bits.
			/// </summary>
			GreaterThanEqualTo   =   5, // workstation_id>=4
			LessThanEqualTo      =   3, // workstation_id<=5
			NotEquals            =   6, // workstation_id!=6
			// The names the clauses' callers use for the operations above.
			None                 =   Invalid,
			Evaluate             =   Invalid,
			Equal                =   Equals,
			EqualTo              =   Equals,
			Contains             =   Equals,
			Greater              =   GreaterThan,
			Less                 =   LessThan,
			LesserThan           =   LessThan,
			GreaterOrEquals      =   GreaterThanEqualTo,
			GreaterThanOrEqualTo =   GreaterThanEqualTo,
			NotOlderThan         =   GreaterThanEqualTo,
			LessOrEquals         =   LessThanEqualTo,
			LesserThanOrEqualTo  =   LessThanEqualTo,
			NotEqualTo           =   NotEquals,
			NotContains          =   NotEquals,
			UserDefinedRegExp    =   NotEquals,
		}

		/// <summary>
		/// An enumeration of comparison options that can be used in a rule clause.
		/// </summary>
        [Flags]
		public enum EStringCompareOptions
		{
			/// <summary>
			/// These are bit options, so MatchCase | MatchWholeWord (3) requests both checks at
			/// once. LookupString (4) can be added to either.
			/// </summary>
			None                 =   0, // hostname                     hostname
			MatchCase            =   1, // hostname matchcase           hostname MATCHCASE
			MatchWholeWord       =   2, // hostname matchwholeword      hostname MATCHWHOLEWORD
			LookupString         =   4, // deepfreeze^status^centralState             DeepFreeze:Status:Central State
			Trim                 =   8,
			// The names the clauses' callers use for the options above.
			IgnoreCase           =   None,
			CaseSensitive        =   MatchCase,
			WholeWord            =   MatchWholeWord,
			DoLookup             =   LookupString,
			DisplayedValue       =   LookupString,
		}

        /// <summary>
        /// A bitfield of which status values qualify a workstation to join a group on the basis of those status values.
        /// </summary>
        [Flags]
        public enum FilterMatchReason : short
        {
            /// <summary>
            /// Zero means no match, so a reason value tests as "matches" only when at least one bit
            /// is set.
            /// </summary>
            DoesNotMatch = 0x0000,
            MatchesStatically = 0x0001,
            MatchesDynamically = 0x0002,
            /// <summary>
            /// This value equals 0x0003, so (reason &amp; MatchesStatically) != 0 is true for both
            /// MatchesStatically and this combined value.
            /// </summary>
            MatchesStaticallyAndDynamically = (MatchesStatically | MatchesDynamically),
            None = DoesNotMatch
        }
    }
	#endregion
}
