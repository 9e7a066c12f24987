/*
 * Names the outcomes of an LDAP operation, each tied by a Description attribute to a tag string.
 * Values run implicitly from 0 (ServerUnavailable) to 10 (GroupLocked), and Invalid is set apart
 * at -1. The members after Invalid are aliases that reuse both the number and the tag of the entry
 * they point at.
 */
using System.ComponentModel;

namespace Obvilix.Common.Services
{
    public enum ELdapFailureCode
	{
		[Description("tag_ldap_ServerUnavailable")]
		ServerUnavailable,

		[Description("tag_ldap_WrongCredentials")]
		InvalidCredentials,

		[Description("tag_ldap_FailedRetrieveFormatErrorCode")]
		FailedRetrieveFormatErrorCode,

		[Description("tag_ldap_AuthenticationNotSupp")]
		AuthenticationNotSupported,

		[Description("tag_ldap_WrongDistinguishedName")]
		InvalidDistinguishedName,

		[Description("tag_ldap_LdapSearchError")]
		LdapSearchError,

		[Description("tag_ldap_FailedRetrieve")]
		FailedRetrieve,

		/// <summary>
		/// Success is 7 and not 0, so a default(ELdapFailureCode) reads ServerUnavailable, and a
		/// success check must compare against Success.
		/// </summary>
		[Description("tag_ldap_Success")]
		Success,

		[Description("tag_ldap_Failed")]
		Failed,

		[Description("tag_ldap_ServerAlreadyExists")]
		ServerAlreadyExists,

		[Description("tag_ldap_GroupLocked")]
        GroupLocked,

		/// <summary>
		/// This explicit -1 lies outside the 0 to 10 range used by the entries above.
		/// </summary>
		[Description("tag_ldap_Invalid")]
		Invalid = -1,

		/// <summary>
		/// The names the LDAP discovery and the console use for the entries above, each with its
		/// entry's tag.
		/// </summary>
		[Description("tag_ldap_ServerUnavailable")]
		ServiceNotAvailable = ServerUnavailable,

		/// <summary>
		/// ServerUnavailable, ServiceNotAvailable and TimedOut all share 0, so a stored value
		/// cannot tell a timeout from an unreachable server.
		/// </summary>
		[Description("tag_ldap_ServerUnavailable")]
		TimedOut = ServerUnavailable,

		[Description("tag_ldap_WrongCredentials")]
		AuthenticationFailed = InvalidCredentials,

		[Description("tag_ldap_FailedRetrieveFormatErrorCode")]
		Exception = FailedRetrieveFormatErrorCode,

		[Description("tag_ldap_FailedRetrieveFormatErrorCode")]
		InternalError = FailedRetrieveFormatErrorCode,

		[Description("tag_ldap_LdapSearchError")]
		NoAccess = LdapSearchError,

		[Description("tag_ldap_FailedRetrieve")]
		NoResponse = FailedRetrieve,

		[Description("tag_ldap_Failed")]
		OtherError = Failed
	}
}
