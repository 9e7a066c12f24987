/*
 * Defines a process-launch result enum and a set of workstation service contracts, each deriving
 * from IObvilixWorkstationService. The contracts cover core configuration, core control, file
 * transfer, process launching, user notification, Windows updates, a WMI bridge and WOL relay.
 * Every contract here uses an empty namespace and a name matching its service, and the contract
 * name and namespace are what a WCF endpoint matches against. Most operations exchange primitive
 * values: ints, strings and bools.
 */
using System.ServiceModel;
using Obvilix.Console.Common;
using System.ServiceModel.Channels;

namespace Obvilix.CoreWorkstation
{
#region Expected responses of CAU Service calls
    
    /// <summary>
    /// Values are explicit, so an int cast to this enum gives named members for -1, 0 to 3 and 99.
    /// Any other int becomes an unnamed value, not an error.
    /// </summary>
    public enum ELaunchProcessResult
    {
        InvalidError = -1,
        Success = 0,
        LogonFailure = 1,
        CreateProcessError = 2,
        Insufficientprivileges = 3,
        OtherError = 99
    };


#endregion


#region CAU Services

    [ServiceContract(Namespace = "", Name = "CoreConfigurationService")]
    public interface ICoreConfigurationService : IObvilixWorkstationService
    {
        [OperationContract]
        void SetWorkstationPort(int port);

        [OperationContract]
        int GetWorkstationPort();

        /// <summary>
        /// Passwords and the password signature are plain string parameters, sent as-is in the
        /// message body.
        /// </summary>
        [OperationContract]
        void SetWorkstationPassword(string password);

        [OperationContract]
        string GetWorkstationPassword();

        [OperationContract]
        void SetWorkstationPasswordEnabled(bool passwordEnabled);

        [OperationContract]
        bool GetWorkstationPasswordEnabled();

        [OperationContract]
        void SetWorkstationPasswordSignature(string passwordSignature);

        /// <summary>
        /// The reporting and heartbeat periods are plain ints; the contract sets no unit or range
        /// on them.
        /// </summary>
        [OperationContract]
        void SetReportingPeriod(int period);

        [OperationContract]
        int GetReportingPeriod();

        [OperationContract]
        void SetHeartbeatPeriod(int period);

        [OperationContract]
        int GetHeartbeatPeriod();

        [OperationContract]
        string GetWorkstationName();

        [OperationContract]
        void SetWorkstationCertificateThumbprint(string thumbprint);

        [OperationContract]
        string GetWorkstationCertificateThumbprint();

        [OperationContract]
        string GetMachineId();

        [OperationContract]
        string GetIpAdapters();
        
        [OperationContract]
        string GetOsInfo();

        [OperationContract]
        string GetDotNetVersions();

        [OperationContract]
        string GetDomain();

        [OperationContract]
        string GetWorkgroup();

        /// <summary>
        /// The flags come back as a single int, not as a named enum.
        /// </summary>
        [OperationContract]
        int GetStatusFlags();

        /// <summary>
        /// Enabling takes a duration in seconds alongside the flag. GetAdminMode returns only the
        /// on/off state, not the time remaining.
        /// </summary>
        [OperationContract]
        void SetAdminMode(bool enable, int durationSeconds);

        [OperationContract]
        bool GetAdminMode();
    }

    [ServiceContract(Namespace = "", Name = "CoreService")]
    public interface ICoreService : IObvilixWorkstationService
    {
        [OperationContract]
        bool Restart(bool forceAction);

        [OperationContract]
        bool Shutdown(bool forceAction);

        [OperationContract]
        string CoreStatus();

        [OperationContract]
        void SendCoreStatus();

        [OperationContract]
        int AllProductsStatus();

        /// <summary>
        /// Takes a server name and port and returns an int result code.
        /// </summary>
        [OperationContract]
        int ChangeOwnership(string server, int port);

        [OperationContract]
        string Settings();

        [OperationContract]
        int ShutdownAgent();
    }

    [ServiceContract(Namespace = "", Name = "FileTransferService")]
    public interface IFileTransferService : IObvilixWorkstationService
    {
        /// <summary>
        /// BeginFileUpload returns a string. EndFileUpload, DeleteFile and SetFileAttribute each
        /// take a string named uri, with a checksum or a file name.
        /// </summary>
        [OperationContract]
        string BeginFileUpload(string filename);

        [OperationContract]
        string EndFileUpload(string uri, string checksum);

        [OperationContract]
        bool DeleteFile(string uri, string filename);

        /// <summary>
        /// The attribute is passed as a raw int.
        /// </summary>
        [OperationContract]
        bool SetFileAttribute(string uri, string filename, int attribute);
    }
    
    [ServiceContract(Namespace = "", Name = "ProcessLauncherService")]
    public interface IProcessLauncherService : IObvilixWorkstationService
    {
        /// <summary>
        /// The sync and async variants share the same parameters and both return int. The
        /// credentials travel as plain strings alongside the path and command-line options.
        /// </summary>
        [OperationContract]
        int CreateProcessAsync(string userName, string userPassword, string filePath, string commandLineOptions);

        [OperationContract]
        int CreateProcessSync(string userName, string userPassword, string filePath, string commandLineOptions);
    }

    [ServiceContract(Namespace = "", Name = "UserNotificationService")]
    public interface IUserNotificationService : IObvilixWorkstationService
    {
        [OperationContract]
        int ShowMessage(string message);
    }

    [ServiceContract(Namespace = "", Name = "WindowsUpdatesService")]
    public interface IWindowsUpdatesService : IObvilixWorkstationService
    {
        /// <summary>
        /// StartWindowsUpdates returns a string, and GetWindowsUpdatesResult takes a string token
        /// and returns the structured result.
        /// </summary>
        [OperationContract]
        string StartWindowsUpdates(WindowsUpdatesSettings windowsUpdatesParams);

        [OperationContract]
        WindowsUpdatesResult GetWindowsUpdatesResult(string token);
    }

    [ServiceContract(Namespace = "", Name = "WmiBridgeService")]
    public interface IWmiBridgeService : IObvilixWorkstationService
    {
        /// <summary>
        /// Input parameters are passed as an array of WmiParam, and the outcome returns as a
        /// WmiMethodInvokeResult.
        /// </summary>
        [OperationContract]
        WmiMethodInvokeResult InvokeWMIMethod(string wmiNamespace, string wmiClassName ,string methodName, WmiParam[] methodInputParamsAsVectorOfWmiParams);
    }

    [ServiceContract(Namespace = "", Name = "WolRelayService")]
    public interface IWolRelayService : IObvilixWorkstationService
    {
        /// <summary>
        /// Targets arrive as one XML string, not as typed data.
        /// </summary>
        [OperationContract]
        int RelayWol(string TargetMachinesInfoXml);

        /// <summary>
        /// The enabled state is reported as an int, not a bool.
        /// </summary>
        [OperationContract]
        int IsEnabled();

        [OperationContract]
        void Enable();

        [OperationContract]
        void Disable();
    }

#endregion

}
