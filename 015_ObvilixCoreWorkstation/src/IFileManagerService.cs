/*
 * Declares the FileManager WCF contract, in which files are referred to by FileId. AddFile takes a
 * Stream and returns a FileId, which the other operations use to resolve a full path, rename, move
 * to an EFileManagerLocation or delete.
 */
using System;
using System.ServiceModel;
using System.IO;
using Obvilix.Console.SDK;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Name = "FileManager", Namespace = "http://www.vendor.example")]
    public interface IFileManagerService : IObvilixWorkstationService
    {
        [OperationContract]
        string GetFullPath(FileId file);

        [OperationContract]
        FileId AddFile(Stream fileContents);

        /// <summary>
        /// Rename, move and delete declare IOException and UnauthorizedAccessException as faults;
        /// GetFullPath and AddFile declare none.
        /// </summary>
        [FaultContract(typeof(IOException)), FaultContract(typeof(UnauthorizedAccessException))]
        [OperationContract]
        void RenameFile(FileId file, string name);

        [FaultContract(typeof(UnauthorizedAccessException)), FaultContract(typeof(IOException))]
        [OperationContract]
        void MoveFile(FileId file, EFileManagerLocation location);

        [FaultContract(typeof(IOException)), FaultContract(typeof(UnauthorizedAccessException))]
        [OperationContract]
        void DeleteFile(FileId fileId);
    }
}
