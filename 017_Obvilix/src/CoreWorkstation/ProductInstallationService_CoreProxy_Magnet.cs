/*
 * Product installation contract offering synchronous and asynchronous install and uninstall by
 * file path with options, and uninstall by product name. Every operation returns an int, alongside
 * an enum naming one success and two failure codes.
 */
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    public enum EProductInstallationServiceResult
    {
        /// <summary>
        /// With explicit values, an int result of 0, -7400110 or -7400330 maps to a named member;
        /// any other value casts to an unnamed one.
        /// </summary>
        InstallerSyncCallFailed = -7400110,
        InstallerAsyncCallFailed = -7400330,
        InstallerSyncCallSucceeded = 0
    }

    [ServiceContract(Namespace = "", Name = "ProductInstallationService")]
    public interface IProductInstallationService : IObvilixWorkstationService
    {
        [OperationContract]
        int InstallSync(string filePath, string commandLineOptions);

        [OperationContract]
        int InstallAsync(string filePath, string commandLineOptions);

        [OperationContract]
        int UninstallSync(string filePath, string commandLineOptions);

        [OperationContract]
        int UninstallAsync(string filePath, string commandLineOptions);

        [OperationContract]
        int UninstallByNameSync(string productName);

        [OperationContract]
        int UninstallByNameAsync(string productName);
    }
}
