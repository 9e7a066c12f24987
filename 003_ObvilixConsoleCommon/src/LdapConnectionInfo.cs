/*
 * Holds the settings for one LDAP server connection. It validates them into a message tag, builds
 * a dotted node name, and compares instances by server, distinguished name and Windows flag,
 * ignoring case. The parameterless constructor leaves every string null, but CheckParameters,
 * GetNodeName, Equals and DiffUpdateConnInfo call members on those strings, so they must be set
 * before those methods run.
 */
using System;

namespace Obvilix.Console.Common
{
    #region Class definition
    [ Serializable() ]
    public class LdapConnectionInfo
    {
        #region Enumerated types
        public enum AuthenticationMode 
        {   Invalid=0,
            Anonymous,
            UserAuthentication
        }
        #endregion
        #region Constructors/Destructors
        public LdapConnectionInfo()
        {
        }
        public LdapConnectionInfo(string servername, string username, string password, string domain, string targetOu, 
                                  bool bOnlyWithComputers, bool bWindows, AuthenticationMode authentication, 
                                  string sDistName, string sLdapDom)
        {
            m_sServerName = servername;
            m_sTargetOU = targetOu;
            m_sDistinguishedName = sDistName;
            m_sLdapDomain = sLdapDom;
            m_userAuthentication = authentication;
            m_sUsername = username;
            m_sPassword = password;
            m_sDomain = domain;
            m_bOnlyGroupsWithComputers = bOnlyWithComputers;
            m_bWindows = bWindows;          
        }     
        #endregion
        #region Member functions
        /// <summary>
        /// Returns "" when the settings are complete, otherwise a message tag. The checks overwrite
        /// each other, so the last failing one wins. For example, user authentication with an empty
        /// username and an empty server name returns "tag_ci_ServerNameNeeded".
        /// </summary>
        public string CheckParameters()
        {
            string sResult="";
            if(((m_userAuthentication==AuthenticationMode.UserAuthentication) && (m_sUsername.Length<=0)))
            {
                sResult = "tag_ci_UsernameNeeded";       
            }       
             // Windows servers need a distinguished name. Other servers need an LDAP domain only
             // when user authentication is used.
             if((m_bWindows && m_sDistinguishedName.Length <= 0) || 
                (!m_bWindows && m_userAuthentication == AuthenticationMode.UserAuthentication && m_sLdapDomain.Length == 0)) 
             {
                 sResult = m_bWindows ? "tag_ci_TargetOUNeeded" : "Please fill in the context.";
             }
            if(m_sServerName.Length<=0)
            {
                sResult = "tag_ci_ServerNameNeeded";
            }
            return sResult;
        }
       
        /// <summary>
        /// Appends the LDAP domain and target OU with dots and skips any that are empty. For
        /// example, "srv", "corp" and "" give "srv.corp".
        /// </summary>
        public string GetNodeName()
        {            
            string nodeName=m_sServerName;
            if(m_sLdapDomain.Length>0)
            {
                nodeName += "." + m_sLdapDomain;
            }
            if(m_sTargetOU.Length>0)
            {
                nodeName += "." + m_sTargetOU;
            }
            return nodeName;
        }
       
        /// <summary>
        /// Matches Equals but leaves out the domain, so two instances that differ only in domain
        /// compare as true. The argument is cast directly, so a non-LdapConnectionInfo argument
        /// throws InvalidCastException.
        /// </summary>
        public bool DiffUpdateConnInfo(Object other)
        {
            LdapConnectionInfo otherLCS = (LdapConnectionInfo)other;            
            return m_sDistinguishedName.ToLower().Equals(otherLCS.m_sDistinguishedName.ToLower()) &&
                   this.m_bWindows == otherLCS.m_bWindows &&
                   this.m_sServerName.ToLower() == otherLCS.m_sServerName.ToLower();
        }

        public override bool Equals( Object other )
        {
            if (other == null || !(other is LdapConnectionInfo))
                return false;

            LdapConnectionInfo otherLCI = (LdapConnectionInfo)other;
            
            return m_sDistinguishedName.ToLower().Equals(otherLCI.m_sDistinguishedName.ToLower()) &&
                   this.m_bWindows == otherLCI.m_bWindows && this.m_sDomain.ToLower()== otherLCI.m_sDomain.ToLower()
                   && this.m_sServerName.ToLower() == otherLCI.m_sServerName.ToLower();
        }

        /// <summary>
        /// Uses the same fields as Equals, ignoring case.
        /// </summary>
        public override int GetHashCode()
        {
            // XORs lowercased hashes of exactly the fields Equals compares, so instances that are
            // equal ignoring case hash the same.
            return LowerHash(m_sDistinguishedName) ^ m_bWindows.GetHashCode() ^
                   LowerHash(m_sDomain) ^ LowerHash(m_sServerName);
        }

        private static int LowerHash(string s)
        {
            return s == null ? 0 : s.ToLower().GetHashCode();
        }
        #endregion
        #region Member variables
        public String           m_sServerName;
        public String           m_sLdapDomain;
        public String           m_sTargetOU;      
        public String           m_sDistinguishedName;      
        public AuthenticationMode  m_userAuthentication;
        public String           m_sUsername;
        public String           m_sPassword;
        public String           m_sDomain;       
        public bool             m_bOnlyGroupsWithComputers;
        public bool             m_bWindows;
        #endregion
    }
    #endregion
}
