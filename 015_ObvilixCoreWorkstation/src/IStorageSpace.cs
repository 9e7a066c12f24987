/*
 * Declares the StorageSpace WCF contract, where spaces are identified by name. A path is looked up
 * by name, and reserving or releasing can fail with a StorageSpaceException fault carrying an
 * EStorageSpaceResult.
 */
using System.ServiceModel;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Name = "StorageSpace", Namespace = "http://www.vendor.example")]
    public interface IStorageSpace : IObvilixWorkstationService
    {
        [OperationContract]
        string GetSpacePath(string name);

        [OperationContract]
        [FaultContract(typeof(StorageSpaceException))]
        void ReserveSpace(string name, int size);

        [OperationContract]
        [FaultContract(typeof(StorageSpaceException))]
        void ReleaseSpace(string name);
    }
}
