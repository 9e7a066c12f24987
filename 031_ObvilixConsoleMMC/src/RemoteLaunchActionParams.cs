using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The parameters of the core's remote launch task: the file uploaded to the server's file
    /// manager and the path it runs under on the workstation. Kept as named values, the form the
    /// server stores task parameters in; the server reads them back under these keys (047's
    /// DatabaseStorage removes the file by "fileId", TaskProcessorBase checks "fileToRun").
    /// </summary>
    [Serializable]
    public class RemoteLaunchActionParams : TaskActionData
    {
        public const string FileIdKey = "fileId";
        public const string FileToRunKey = "fileToRun";

        public RemoteLaunchActionParams(FileId fileId, string fileToRun)
            : base(CoreLoadinConstants.remoteLaunchActionId)
        {
            Set(FileIdKey, fileId.ToString());
            Set(FileToRunKey, fileToRun);
        }

        public RemoteLaunchActionParams(RemoteLaunchActionParams src)
            : base(src)
        {
        }

        /// <summary>
        /// The uploaded file, which the console removes when the task is not queued after all.
        /// </summary>
        public FileId FileId
        {
            get { return new FileId(Get<string>(FileIdKey)); }
        }

        public override TaskActionParams Clone()
        {
            return new RemoteLaunchActionParams(this);
        }
    }
}
