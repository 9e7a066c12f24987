/*
 * Declares the Platform WCF contract: read-only platform details and current users as properties,
 * plus operations to install, list, uninstall and run applications. Installers and executables are
 * passed as FileId values, the type IFileManagerService.AddFile returns. The install, uninstall
 * and execute operations take an AsyncToken, the same type IAsyncService uses to track operations.
 */
using System;
using System.ServiceModel;
using System.Collections.Generic;
using Obvilix.Console.SDK;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// These three ObvilixEvent names are the ones ServiceEvent.Create&lt;IPlatformService&gt; can
    /// build.
    /// </summary>
    [ServiceContract(Name="Platform", Namespace="http://www.vendor.example")]
    [ObvilixEvent("PlatformShutdownEvent")]
    [ObvilixEvent("UserLogonEvent")]
    [ObvilixEvent("UserLogoffEvent")]
    public interface IPlatformService :IObvilixWorkstationService
    {
        [ObvilixProperty]
        string Name
        {
            [OperationContract]
            get;
        }

        [ObvilixProperty]
        string Description
        {
            [OperationContract]
            get;
        }

        [ObvilixProperty]
        string Version
        {
            [OperationContract]
            get;
        }

        [ObvilixProperty]
        DateTime InstallDate
        {
            [OperationContract]
            get;
        }

        [ObvilixProperty]
        List<PlatformUser> CurrentUsers
        {
            [OperationContract]
            get;
        }

        [OperationContract]
        void InstallApplication(AsyncToken token, FileId installer, string options);

        [OperationContract]
        List<PlatformApplication> GetInstalledApplications();

        /// <summary>
        /// WCF needs unique operation names, so the overload taking a display name is exposed as
        /// UninstallByName and the other keeps UninstallApplication.
        /// </summary>
        [OperationContract(Name="UninstallByName")]
        void UninstallApplication(AsyncToken token, string displayName);
        
        [OperationContract]
        void UninstallApplication(AsyncToken token, PlatformApplication application);

        [OperationContract]
        void ExecuteFile(AsyncToken token, FileId executable, string options);
    }
}
