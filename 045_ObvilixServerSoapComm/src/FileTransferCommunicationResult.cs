/*
 * Result of a file transfer, whose integer code is read as EFileTransferCommunicationError: None
 * means success, and any other value is a failure described by the enum's description text.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
namespace Obvilix.Server.SoapComm
{
	[Serializable]
	public class FileTransferCommunicationResult : CommunicationResult
	{
		public FileTransferCommunicationResult(int wmiHResult) : base(wmiHResult)
		{
		}
		public FileTransferCommunicationResult(EFileTransferCommunicationError resultCode) : base((int)resultCode)
		{
		}
		public override CommunicationResult Clone()
		{
			// The clone gets the same code but is a separate object.
			return new FileTransferCommunicationResult((EFileTransferCommunicationError)base.ResultCode);
		}
		public override bool Succeeded
		{
			get
			{
				// None is the only success value; every other code counts as failure.
				return base.ResultCode == (int)EFileTransferCommunicationError.None;
			}
		}
		public override bool Failed
		{
			get
			{
				// Always the exact negation of Succeeded.
				return base.ResultCode != (int)EFileTransferCommunicationError.None;
			}
		}
		public override string FailureMessage
		{
			get
			{
				EFileTransferCommunicationError resultCode = (EFileTransferCommunicationError)base.ResultCode;
				// The failure text comes from the enum value's description, so a code with no
				// named enum member has no entry to draw on.
				string description = EnumExtensions.GetDescription(resultCode);
				return description;
			}
		}
	}
}
