/*
 * Wraps an LDAP connection result in an exception and turns its failure code into readable text.
 */
using System;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
	public class CoreLdapException : Exception
	{
		public LdapConnectionResult Details { get; private set; }

		public CoreLdapException(LdapConnectionResult details)
		{
			this.Details = details;
		}

		public string GetResultString()
		{
			string detailMessage = Details.Result.GetDescription();
			// Only an Exception result with a nonzero error code has that code formatted into its
			// description.
			if (Details.ErrorCode != 0 && Details.Result == ELdapFailureCode.Exception)
			{
				detailMessage = String.Format(detailMessage, Details.ErrorCode);
			}
			return detailMessage;
		}
	}
}
