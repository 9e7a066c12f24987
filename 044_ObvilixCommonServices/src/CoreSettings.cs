/*
 * Defines data types for installs and database access: an abstract per-file installer
 * transformation, a bag of SQL connection settings, and AuthenticationInfo. AuthenticationInfo's
 * UserName getter chooses between a SQL and a Windows identity and stores its answer back into the
 * same field.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Xml.Serialization;

namespace Obvilix.Common.Services
{
    [DataContract]
    public abstract class InstallerTransformation
    {
        public abstract void Transform(FileInfo file);
    }

    [Serializable]
    public class SqlConfiguration
    {
        public bool Configured { get; set; }
        public string HostName { get; set; }
        public string InstanceName { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public bool UseSqlAuthentication { get; set; }
        public string ServerName { get; set; }
    }

    [Serializable]
    public class AuthenticationInfo : ICloneable
    {
        private bool m_useSqlAuth;
        private string m_userId = String.Empty;
        private string m_password = String.Empty;
        private string m_UserName = String.Empty;

        public bool UseSqlAuth
        {
            get { return m_useSqlAuth; }
            set { m_useSqlAuth = value; }
        }

        public string UserId
        {
            get { return m_userId; }
            set { m_userId = value; }
        }

        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        public string UserName
        {
            get
            {
                // With Windows authentication and an empty stored name, the LocalSystem SID is
                // translated to its account name and cached; a null name is left unchanged. With
                // SQL authentication the getter overwrites the stored name with UserId, so a later
                // switch back to Windows authentication returns that UserId rather than the
                // LocalSystem name.
                if (m_UserName != null && !UseSqlAuth && m_UserName == String.Empty)
                {
                    SecurityIdentifier localSystem = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
                    NTAccount account = (NTAccount)localSystem.Translate(typeof(NTAccount));
                    m_UserName = account.Value;
                }
                if (UseSqlAuth)
                {
                    m_UserName = UserId;
                }
                return m_UserName;
            }
            set
            {
                m_UserName = value;
            }
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public AuthenticationInfo Clone()
        {
            // MemberwiseClone copies the four fields; they are a bool and strings, so the clone
            // shares nothing that can change under it.
            return (AuthenticationInfo)MemberwiseClone();
        }
    }
}
