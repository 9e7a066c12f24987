using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Common.Services;

namespace Obvilix.Console.SDK.LdapGroups
{
    public delegate void LdapGroupEventHandler(object sender, LdapGroupEventArgs args);

    [Flags]
    public enum ELdapGroupsEvents
    {
        Invalid = 0,
        Added = 1,
        Deleted = 2,
        Updated = 4,
        Refreshed = 8,
        Locked = 16,
        Unlocked = 32,
        All = ushort.MaxValue
    }
}

namespace Obvilix.Common.Services
{
    [ServiceContract(Name = "Contract", Namespace = "Obvilix.Services.LoadinManager")]
    public interface ILoadinManagerContract
    {
        /// <summary>
        /// Gets a collection of loadins that are installed on the Console.
        /// </summary>
        /// <returns>A collection of <see cref="LoadinDescription"/>s, one per installed Loadin.</returns>
        [OperationContract(Name = "GetInstalledLoadins")]
        [NetDataContractFormat()]
        List<LoadinDescription> GetInstalledLoadins();

        /// <summary>
        /// Gets metadata about a particular Loadin's files.
        /// </summary>
        /// <param name="loadin">The Loadin we are querying.</param>
        /// <param name="twoLetterLanguage">The two-letter ISO language code</param>
        /// <returns>The list of <see cref="LoadinFileInfo"/> data, one per file.</returns>
        [OperationContract(Name = "GetLoadinFiles")]
        [NetDataContractFormat()]
        List<LoadinFileInfo> GetLoadinFiles(LoadinDescription loadin, string twoLetterLanguage);

        /// <summary>
        /// Retrieve a particular Loadin file contents.
        /// </summary>
        /// <param name="file">The <see cref="LoadinFileInfo"/>.</param>
        /// <returns>The file stream.</returns>
        [OperationContract(Name = "DownloadLoadinFile")]
        [NetDataContractFormat()]
        Stream DownloadLoadinFile(LoadinFileInfo file);
    }

    [Flags]
    public enum ServerActionsFlags
    {
        None = 0x00,

        DisplayWarning = 0x01,

        AllowReboot = 0x02,
        AllowInstall = 0x04,
        AllowUninstall = 0x08,

        AllowAll = AllowUninstall | AllowInstall | AllowReboot,

        AllowBasicServerActions = 0x10,
        AllowAdvanceServerActions = 0x20,
        AllowSilentServerActions = 0x40,
        IncludeSelfForServerActions = 0x80
    }

    [ServiceContract(Namespace = "Obvilix.Services.UpdateManager", Name = "Contract")]
    public interface IUpdateManagerContract
    {
        [OperationContract]
        List<UpdateManagerProduct> GetProducts();

        [OperationContract]
        [FaultContract(typeof(ArgumentException))]
        [FaultContract(typeof(InvalidOperationException))]
        void InstallProduct(UpdateManagerProduct product);

        [OperationContract]
        [FaultContract(typeof(ArgumentException))]
        InstallationStatus GetInstallStatus(UpdateManagerProduct product);
    }

    public enum InstallationStatus
    {
        NowInstalling,
        Failed,
        Pending,
        Installed,
        Unknown
    }

    //--------------------------------------------------------------------------

    /// <summary>
    /// Provides all the DB creation functionalty needed during server initial installation.
    /// </summary>
    [ServiceContract(Name = "Contract", Namespace = "Obvilix.Services.DatabaseManager", 
        SessionMode = SessionMode.Required)]
    public interface IDatabaseManagerContract
    {
        /// <summary>
        /// Initialises a database with SQL Server
        /// </summary>
        /// <param name="hostName">The machine name where the SQL Server instance is running. Cannot be null or empty.</param>
        /// <param name="instanceName">The name of an instance of SQL Server. Cannot be null.</param>
        /// <param name="authInfo">The user account to use to access the SQL Server instance.</param>
        /// <param name="dbAdminAuthInfo">The user account to create the database and its tables, stored procedures, jobs if not already created. Can be Null.</param>
        /// <returns>An InitializeDatabaseResult, with InitializeDatabaseResult.Ok if everything went according to plan,
        /// or an error value if something went wrong.</returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginInitializeDatabase(string hostName, string instanceName, AuthenticationInfo authInfo,
                                        AuthenticationInfo dbAdminAuthInfo, AsyncCallback callback, object state);

        InitializeDatabaseResult EndInitializeDatabase(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginInitializeSecurityDatabase(List<string> privGroups, string topLevelAdminGroupName,
            string coreAdminName, string coreAdminPassword, string coreAdminEmail, AuthenticationInfo adminAuthInfo,
            AsyncCallback callback, object state);

        InitializeDatabaseResult EndInitializeSecurityDatabase(IAsyncResult asyncResult);

        /// <summary>
        /// Initialises the reporting database.
        /// </summary>
        /// <param name="authInfo">The user account to use to access the SQL Server instance.</param>
        /// <returns>An InitializeDatabaseResult, with InitializeDatabaseResult.Ok if everything went according to plan,
        /// or an error value if something went wrong.</returns>
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginInitializeReportingDatabase(AuthenticationInfo authInfo, AsyncCallback callback, object state); 
        InitializeDatabaseResult EndInitializeReportingDatabase(IAsyncResult asyncResult);

        /// <summary>
        /// Test the connection to an instance of SQL server.
        /// </summary>
        /// <returns>A TestConnectionResult which is TestConnectionResult.Ok on success, and other things on failure.</returns>
        [OperationContract(Name="TestConnection")]
        TestConnectionResult TestConnection(string hostName, string instanceName, AuthenticationInfo authInfo);

        /// <summary>
        /// Does some minimal checking to see if he has sysadmin privileges.
        /// </summary>
        [OperationContract(Name="IsUserSysAdmin")]
        bool IsUserSysAdmin(string hostName, string instanceName, AuthenticationInfo authInfo);

        #region IDiscovery Members
        [OperationContract(AsyncPattern = true)]
        IAsyncResult BeginDiscoverServerNames(AsyncCallback callback, Object state);
        List<string> EndDiscoverServerNames(IAsyncResult asyncResult);
        #endregion

        #region Status information
        /// <summary>
        /// This method checks whether the given database is installed.
        /// </summary>
        [OperationContract(Name="IsDatabaseInstalled")]
        bool IsDatabaseInstalled(string databaseName);

        [OperationContract(Name="GetDatabaseStatus")]
        EDatabaseStatus GetDatabaseStatus(string databaseName, string hostName, string instanceName, AuthenticationInfo authInfo);
        #endregion

        [OperationContract(Name = "GetNtAuthorityUserName")]
        string GetNtAuthorityUserName(string hostName);
    }

    public enum TestConnectionResult
    {
        Ok,
        UnrecognizedError,
        NotReachableError,
        WindowsPrincipalError,
        LoginFailedError,
        PasswordChangeRequiredError,
        AccountDisabledError,
        WindowsAuthOnlyError
    }

    public enum InitializeDatabaseResult
    {
        Ok,
        ConnectionFailed,
        DbAdminRequired,
        DbCreation_RestartRequired,
        DbCreation_Failed,
        AccessCreation_UnrecognizedError,
        AccessCreation_ServerPrincipalExistsError,
        AccessCreation_WindowsPrincipalNotFoundError,
        AccessCreation_PasswordPolicyError,
        AccessCreation_WindowsAuthOnlyError,
        AccessCreation_UserExistsButCouldNotAddRoleError,
        SpUpgrade_DowngradeNotSupported,
        SpUpgrade_Failed,
        NotRunnig,
        InProgress,
        DbCreation_Timeout
    }

    [ServiceContract(Namespace = "Obvilix.Services.CoreConfiguration", Name = "Contract")]
    public interface ICoreConfigContract : ILockableContract<ProductId>
    {
        [OperationContract(Name = "GetConfiguration")]
        [NetDataContractFormat()]
        ServerLoadinConfiguration GetConfiguration(ProductId product);

        [OperationContract(Name = "SetConfiguration")]
        [NetDataContractFormat()]
        bool SetConfiguration(LockId key, ServerLoadinConfiguration configuration);

        [OperationContract(Name = "BackupServerConfig")]
        bool BackupServerConfig();

        [OperationContract(Name = "GetIISPackagesRequiredForWebConsole")]
        List<string> GetIISPackagesRequiredForWebConsole();

        [OperationContract(Name = "InitializeWolWebConsole")]
        void InitializeWolWebConsole(WebConsoleConfiguration configuration);

        [OperationContract(Name = "InitializeWakeupService")]
        void InitializeWakeupService(WebConsoleConfiguration configuration);

        [OperationContract(Name = "ConfigureIIS")]
        void ConfigureIIS();

        [OperationContract(Name = "IsPortAvailable")]
        bool IsPortAvailable(int portNumber);

        [OperationContract(Name = "KeepAlive")]
        bool KeepAlive();

        /// <summary>
        /// Creates the workstation installer with certain transformations.
        /// </summary>
        /// <param name="transformation">The transformations which will be applied to the installer.</param>
        /// <returns>The generated workstation installer's FileId.</returns>
        [OperationContract(Name = "CreateWorkstationInstaller")]
        [NetDataContractFormat]
        FileId CreateWorkstationInstaller(InstallerTransformation transformation);

        /// <summary>
        /// Checks to see if IIS is installed on the sevrer.
        /// </summary>
        /// <returns>True if IIS is installed, false otherwise.</returns>
        [OperationContract(Name = "IsIISInstalled")]
        bool IsIISInstalled();

        /// <summary>
        /// Generates a self signed server certificate.
        /// </summary>
        /// <param name="password">The password which will be used to secure the certificate.
        /// The password can be empty, if the user doesn't wish to protect the exported certificate file.</param>
        /// <returns>A <see cref="FileId"/> which holds the (temporary) certificate.</returns>
        [OperationContract(Name = "CreateServerCertificate")]
        FileId CreateServerCertificate(string password);
        
        /// <summary>
        /// Removes the Server Certificate and all its references currently installed on the Server.
        /// </summary>
        /// <param name="exportCertificateFile">The certificate file currently used.</param>
        /// <returns>True if successful, false otherwise</returns>
        [OperationContract(Name="RemoveServerCertificate")]
        bool RemoveServerCertificate(FileId exportCertificateFile);

        /// <summary>
        /// Registers a logged-in user.
        /// </summary>
        [OperationContract()]
        void Login();

        /// <summary>
        /// Gets the lists of logged-in users on the Console.
        /// </summary>
        /// <returns>A list of <c>string</c>s, each of which represents the user's name.</returns>
        [OperationContract()]
        List<string> GetLoggedInUsers();

        /// <summary>
        /// Signals that the user is no longer logged-in.
        /// </summary>
        [OperationContract()]
        void Logout();
    }

    [ServiceContract(Namespace="Obvilix.Services.CoreStatus", Name="Contract")]
    public interface ICoreStatusContract
    {
        /// <summary>
        /// This method allows access to a "status web service" using plain HTTP.
        /// </summary>
        /// <returns>The status document, as a stream.</returns>
        [OperationContract]
        [WebGet]
        Stream WebStatus();
        #region universalServerStatus

        /// <summary>
        /// Retrieves the status of the Core server.
        /// </summary>
        /// <returns>The status of the Core server, in the form of a CoreStatus data structure.</returns>
        [OperationContract(Name="Retrieve")]
        [NetDataContractFormat()]
        CoreStatus Retrieve();

        #endregion
    }

    [ServiceContract(Namespace="Obvilix.Services.FileManager", Name="Contract")]
    public interface IFileManagerContract
    {
        [OperationContract(Name="DownloadFile")]
        [NetDataContractFormat()]
        Stream DownloadFile(FileId file);

        [OperationContract(Name="UploadFile")]
        [NetDataContractFormat()]
        FileId UploadFile(Stream fileContents);

        [OperationContract(Name="RenameFile")]
        bool Rename(FileId file, string newName);

        [OperationContract(Name="MoveFile")]
        bool Move(FileId file, EFileManagerLocation location);

        [OperationContract(Name="GetFileSize")]
        long GetFileSize(FileId file);
        
        [OperationContract(Name="GetFileName")]
        string GetFileName(FileId file);

        [OperationContract(Name="GetFilePath")]
        string GetFilePath(FileId file);

        [OperationContract(Name="GetFiles")]
        List<FileId> GetFiles();

        [OperationContract(Name="FileExists")]
        bool FileExists(FileId file);

        [OperationContract(Name="RemoveFile")]
        bool RemoveFile(FileId file, bool actuallyDeleteFile);
    }

    [ServiceContract(Namespace = "Obvilix.Services.Lockable")]
    public interface ILockableContract<T> : IRemoteLock
    {
        [OperationContract]
        LockId Lock(T t);

        [OperationContract]
        bool IsLocked(T t);

        [OperationContract]
        bool Unlock(LockId key, T t);
    }

    [ServiceContract(Namespace="Obvilix.Services.GroupsManager", Name="Contract")]
    public interface IGroupsManagerContract : IRemoteLock
    {
        #region IGroupsManager
        [OperationContract(Name="AddGroup")]
        [NetDataContractFormat()]
        bool AddGroup(GroupInfo groupInfo);

        [OperationContract(Name="RemoveGroup")]
        bool RemoveGroup(LockId key, GroupId group);

        [OperationContract(Name="GetAllGroups")]
        List<GroupId> GetAllGroups();

        [OperationContract(Name="GetAllGroupsForWorkstation")]
        List<GroupId> GetAllGroups(WorkstationId workstation);

        [OperationContract(Name="GetAllGroupsForWorkstations")]
        List<GroupId> GetAllGroups(List<WorkstationId> workstations);

        [OperationContract(Name="GetGroupChildren")]
        List<GroupId> GetGroupChildren(GroupId parent);

        [OperationContract(Name="GetGroupInfo")]
        [NetDataContractFormat()]
        GroupInfo GetGroupInfo(GroupId group);

        [OperationContract(Name="SetGroupFilter")]
        [NetDataContractFormat()]
        bool SetGroupInfo(LockId key, GroupId group, GroupInfo groupInfo);

        [OperationContract(Name="GetWcfGroupContents")]
        WcfGroupContents GetWcfGroupContents(GroupId group);

        [OperationContract(Name="LockGroup")]
        LockId Lock(GroupId group);

        [OperationContract(Name="IsGroupLocked")]
        bool IsLocked(GroupId group);

        [OperationContract(Name="UnlockGroup")]
        bool Unlock(LockId key, GroupId group);
        #endregion

        #region rules
        [OperationContract(Name="GetAllPublicRules")]
        List<RuleId> GetAllPublicRules();

        [OperationContract(Name="RemovePublicRule")]
        bool RemovePublicRule(LockId key, RuleId rule);

        [OperationContract(Name="AddPublicRule")]
        [NetDataContractFormat()]
        bool AddPublicRule(PublicRule rule);

        [OperationContract(Name="UpdatePublicRule")]
        [NetDataContractFormat()]
        bool UpdatePublicRule(LockId key, PublicRule rule);

        [OperationContract(Name="GetPublicRule")]
        [NetDataContractFormat()]
        PublicRule GetPublicRule(RuleId rule);

        [OperationContract(Name="LockRule")]
        LockId Lock(RuleId rule);

        [OperationContract(Name="IsRuleLocked")]
        bool IsLocked(RuleId rule);

        [OperationContract(Name="UnlockRule")]
        bool Unlock(LockId key, RuleId rule);
        #endregion
    }

    /// <summary>
    /// ServiceContract for the LDAP Groups Manager.
    /// </summary>
    [ServiceContract(Name = "Contract", Namespace = "Obvilix.Services.DiscoveryGroupsManager", 
        SessionMode = SessionMode.Required)]
    public interface ILdapGroupsManagerContract : ILockableContract<LdapGroupId>
    {
        [OperationContract]
        List<LdapGroupId> GetConnectionRoots();

        [OperationContract]
        LdapGroupData GetGroupData(LdapGroupId group);

        [OperationContract]
        [FaultContract(typeof (LdapConnectionResult))]
        void AddConnectionRoot(LdapGroupData group);

        [OperationContract]
        [FaultContract(typeof (LdapConnectionResult))]
        void UpdateConnectionRoot(LockId key, LdapGroupData group);

        [OperationContract]
        void DeleteConnectionRoot(LockId key, LdapGroupData group);

        [OperationContract]
        LdapConnectionResult TestConnection(LdapGroupData group);

        [OperationContract]
        void ClearCachedData(LdapGroupId group);

        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(LdapConnectionResult))]
        IAsyncResult BeginGetChildren(LdapGroupData group, AsyncCallback callback, object state);
        List<LdapGroupData> EndGetChildren(IAsyncResult asyncResult);

        [OperationContract(AsyncPattern = true)]
        [FaultContract(typeof(LdapConnectionResult))]
        IAsyncResult BeginGetContents(LdapGroupData group, AsyncCallback callback, object state);
        List<SerializedWorkstationData> EndGetContents(IAsyncResult asyncResult);
    }

    //--------------------------------------------------------------------------

    /// <summary>
    /// A common interface for all lockable items.
    /// </summary>
    [ServiceContract]
    public interface IRemoteLock
    {
        [OperationContract]
        bool RefreshLock(LockId key);
    }

    //--------------------------------------------------------------------------

    [ServiceContract(Name="Contract", Namespace="Obvilix.Services.TaskProcessor", SessionMode=SessionMode.Required)]
    public interface ITaskProcessorServiceContract : ILockableContract<TaskId>
    {
        [OperationContract(Name="Enqueue", IsOneWay=false)]
        [NetDataContractFormat()]
        bool Enqueue(Task task);

        [OperationContract(Name="GetTaskStatus", IsOneWay=false)]
        [NetDataContractFormat()]
        TaskStatus GetTaskStatus(TaskId tid);

        [OperationContract(Name="GetTaskWorkstationsStatus")]
        [NetDataContractFormat()]
        TaskWorkstations GetTaskWorkstationsStatus(TaskId tid);

        [OperationContract]
        List<TaskActionLogEntry> GetTaskActionLog(TaskId tid, WorkstationId workstation);

        [OperationContract(Name="UpdateTask")]
        [NetDataContractFormat()]
        bool UpdateTask(LockId key, Task task);

        [OperationContract(Name="CancelTask", IsOneWay=true)]
        void CancelTask(TaskId tid);

        [OperationContract(Name="DeleteTask", IsOneWay=true)]
        void DeleteTask(TaskId tid);

        [OperationContract(Name="RenameTask", IsOneWay=false)]
        bool RenameTask(TaskId tid, string newName);

        [OperationContract(Name="GetUniqueTaskName", IsOneWay=false)]
        string GetUniqueTaskName(string suggestedName);

        [OperationContract(Name="GetTaskStatusListAll")]
        List<TaskId> GetTaskStatusList();

        [OperationContract(Name="GetTaskStatusListByWorkstation")]
        List<TaskId> GetTaskStatusListByWorkstation(WorkstationId workstation);

        [OperationContract(Name="GetTaskStatusListByActionId")]
        List<TaskId> GetTaskStatusListByActionId(ActionId action);

        [OperationContract(Name="GetCurrentTasks", IsOneWay=false)]
        List<TaskId> GetCurrentTasks();

        [OperationContract(Name="GetTask", IsOneWay=false)]
        [NetDataContractFormat()]
        Task GetTask(TaskId taskId);

        [OperationContract(Name="GetTasksAssociatedWithGroup", IsOneWay=false)]
        [NetDataContractFormat()]
        List<TaskStatus> GetTasksAssociatedWithGroup(GroupId groupId);

        [OperationContract(Name="AddWorkstationsToTask", IsOneWay=true)]
        void AddWorkstationsToTask(TaskId taskId, List<WorkstationInfo> newWksInfoList);

        [OperationContract(Name="RemoveWorkstationsFromTask", IsOneWay=true)]
        void RemoveWorkstationsFromTask(TaskId taskId, List<WorkstationInfo> removeWksInfoList);

        [OperationContract(Name="GetProductActionBehaviours", IsOneWay=false)]
        WcfActionBehaviourCollection GetProductActionBehaviours();

        [OperationContract(Name="SetProductActionBehaviours", IsOneWay=false)]
        bool SetProductActionBehaviours(WcfActionBehaviourCollection pab);

        [OperationContract(Name="SetActionBehaviour")]
        bool SetActionBehaviour(ActionId action, ActionBehaviour behaviour);
    }

    //--------------------------------------------------------------------------

    [ServiceContract(Name="AlertsManagerContract", Namespace="Obvilix.Services.AlertsManager", SessionMode=SessionMode.Required)]
    public interface IAlertsManagerContract : IRemoteLock
    {
        //alerts
        [OperationContract(Name="AddAlert", IsOneWay=false)]
        Alert AddAlert(AlertInfo alertInfo);

        [OperationContract(Name="DeleteAlert", IsOneWay=false)]
        bool DeleteAlert(LockId key, List<AlertId> ids);

        [OperationContract(Name="UpdateAlertStatus", IsOneWay=false)]
        bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus);

        [OperationContract(Name="GetAlertById", IsOneWay=false)]
        Alert GetAlertById(AlertId id);

        [OperationContract(Name="GetAlerts", IsOneWay=false)]
        List<AlertId> GetAlerts();

        //alert models
        [OperationContract(Name="AddAlertModel", IsOneWay=true)]
        void AddAlertModel(AlertModel alertModel);

        [OperationContract(Name="DeleteAlertModel", IsOneWay=false)]
        bool DeleteAlertModel(LockId key, AlertModelId id);

        [OperationContract(Name="UpdateAlertModel", IsOneWay=false)]
        bool UpdateAlertModel(LockId key, AlertModel alertModel);
        
        [OperationContract (Name = "UpdateAlertModelDestinations", IsOneWay = false)]
        bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription);

        [OperationContract(Name="GetAlertModelById", IsOneWay=false)]
        AlertModel GetAlertModelById(AlertModelId modelId);

        [OperationContract(Name="GetAlertModels", IsOneWay=false)]
        List<AlertModel> GetAlertModels();

        [OperationContract(Name="GetAlertModelProductDisplayName", IsOneWay=false)]
        string GetAlertModelProductDisplayName(AlertModelId modelId);

        //AlertModelId locking
        [OperationContract(Name="LockAlertModelList", IsOneWay=false)]
        LockId Lock(List<AlertModelId> ids);

        [OperationContract(Name="IsAlertModelListLocked", IsOneWay=false)]
        bool IsLocked(List<AlertModelId> ids);

        [OperationContract(Name="UnlockAlertModelList", IsOneWay=false)]
        bool Unlock(LockId key, List<AlertModelId> ids);

        //AlertId locking
        [OperationContract(Name="LockAlertList", IsOneWay=false)]
        LockId Lock(List<AlertId> ids);

        [OperationContract(Name="IsAlertListLocked", IsOneWay=false)]
        bool IsLocked(List<AlertId> ids);

        [OperationContract(Name="UnlockAlertList", IsOneWay=false)]
        bool Unlock(LockId key, List<AlertId> ids);
    }

    [ServiceContract(Name = "Contract", Namespace = "Obvilix.Services.DiscoveryGroupsManager", SessionMode = SessionMode.Required)]
    public interface INetNeighbourhoodManager
    {
        /// <summary>
        /// Gets the root Network Resource for the Console.  (in Windows, an NR is basically just a group).
        /// </summary>
        [OperationContract(Name = "GetRootNetResource")]
        [TransactionFlow(TransactionFlowOption.Allowed)]
        NetResource GetRootNetResource();

        [OperationContract(AsyncPattern = true)]
        [ServiceKnownType(typeof(NetNeighbourhoodGroupData))]
        [ServiceKnownType(typeof(NetNeighbourhoodWorkstationData))]
        IAsyncResult BeginGroupRefresh(GroupId group, NetResource parentContainer, AsyncCallback callback, object state);
        NetworkGroupRefreshResult EndGroupRefresh(IAsyncResult asyncResult);
    }
}
