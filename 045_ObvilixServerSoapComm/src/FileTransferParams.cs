/*
 * Holds the settings for sending one file to a workstation: target, connection, path, whether the
 * file name must match, where the data goes and whether it is encrypted.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
namespace Obvilix.Server.SoapComm
{
	internal class FileTransferParams
	{
		public WorkstationId TargetWks { get; set; }
		public ConnectionInfo ConnInfo { get; set; }
		public string FilePath { get; set; }
		public bool RequireFilenameToMatch { get; set; }
		public EObvilixDataLocation DataLocation { get; set; }
		public bool EncryptData { get; set; }
		/// <summary>
		/// Defaults require the file name to match, target the temporary data location and
		/// encrypt data.
		/// </summary>
		public FileTransferParams(WorkstationId targetWks, ConnectionInfo cInfo, string filePathToSend)
		{
			this.TargetWks = targetWks;
			this.ConnInfo = cInfo;
			this.FilePath = filePathToSend;
			this.RequireFilenameToMatch = true;
			this.DataLocation = EObvilixDataLocation.ObvilixTemporary;
			this.EncryptData = true;
		}
		/// <summary>
		/// Copies all six properties from other; setting a property on the new object afterwards
		/// leaves other unchanged.
		/// </summary>
		public FileTransferParams(FileTransferParams other)
		{
			this.TargetWks = other.TargetWks;
			this.ConnInfo = other.ConnInfo;
			this.FilePath = other.FilePath;
			this.RequireFilenameToMatch = other.RequireFilenameToMatch;
			this.DataLocation = other.DataLocation;
			this.EncryptData = other.EncryptData;
		}
	}
}
