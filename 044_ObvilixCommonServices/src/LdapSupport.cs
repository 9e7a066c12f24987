/*
 * Carries LDAP directory data between services. LdapGroupData describes one group under a
 * connection, with its path, parent and child flag. LdapConnectionResult reports the outcome of
 * connecting for one group and starts as a failure until a caller changes it.
 */
using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;
using System.Xml.Serialization;

namespace Obvilix.Common.Services
{
    [DataContract]
	public class LdapGroupData
	{
		[DataMember]
		public LdapGroupId Id { get; private set; }

		[DataMember]
		public String DisplayName { get; private set; }

		[DataMember]
		public String Path { get; private set; }

		[DataMember]
		public LdapGroupId Parent { get; private set; }

		[DataMember]
		public LdapConnectionInfo Connection { get; private set; }

		[DataMember]
		public bool HasChildren { get; set; }

		/// <summary>
		/// Dereferences connection, so it must not be null; the group takes the connection's
		/// distinguished name as its path and gets no parent.
		/// </summary>
		public LdapGroupData(LdapConnectionInfo connection, LdapGroupId id, String name)
			: this(connection, id, name, connection.m_sDistinguishedName, null)
		{
		}

		public LdapGroupData(LdapConnectionInfo connection, LdapGroupId id, String name, String path, LdapGroupId parent)
		{
			this.Connection = connection;
			this.Id = id;
			this.DisplayName = name;
			this.Path = path;
			this.Parent = parent;
			// HasChildren starts false and is the only property here with a public setter.
			this.HasChildren = false;
		}
	}

	public class LdapConnectionResult
    {
        public LdapGroupId GroupId { get; set; }
        public ELdapFailureCode Result { get; set; }
        public Int32 ErrorCode { get; set; }

        public LdapConnectionResult(LdapGroupId groupId)
		{
            this.GroupId = groupId;
			this.ErrorCode = 0;
			this.Result = ELdapFailureCode.Failed;
		}

        /// <summary>
        /// Uses the empty Guid in braced form as the group id when no group is given.
        /// </summary>
        public LdapConnectionResult()
        {
            Guid id = Guid.Empty;
            this.GroupId = new Obvilix.Console.Common.LdapGroupId(id.ToString("B"));
            this.ErrorCode = 0;
            this.Result = ELdapFailureCode.Failed;
        }
    }
}
