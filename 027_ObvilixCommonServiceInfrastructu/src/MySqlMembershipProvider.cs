/*
 * Sets up a SqlMembershipProvider from parameters built in code instead of read from
 * configuration, and logs failed logins. Init builds a fixed parameter set with GetSettings and
 * passes it to Initialize, which checks the name and collection before handing both to the base
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Security;
using System.ServiceModel.Configuration;
using System.Configuration;
using Obvilix.Console.Common;


namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>  
    /// CustomSqlMembershipProvider - custom Membership provider for FCC 
    /// </summary>
    public class MySqlMembershipProvider : SqlMembershipProvider
    {
        #region private variable        
            /// <summary>
            /// Used only to record failed logins.
            /// </summary>
            private Tracing m_Tracer = new Tracing("ServiceInfrastructure", "Membership");
        
        #endregion

        #region intializing the Provider at runtime!!

        /// <summary>
        /// The given name becomes both the settings name and the provider name; a null or empty
        /// name is rejected by Initialize.
        /// </summary>
        public void Init(string name)
        {
            var settings = GetSettings(name);
            NameValueCollection config = settings.Parameters;
            Initialize(name, config);
        }



        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
            {
                var diagnosticString = "The 'NameValueCollection' for configuration file for Membership Provider has not been defined.";
                throw new InvalidOperationException(diagnosticString);
            }
            if (string.IsNullOrEmpty(name))
            {
                var diagnosticString = "The 'Name' for Membership Provider has not been defined.";
                throw new InvalidOperationException(diagnosticString);
            }
            base.Initialize(name, config);
        }
        #endregion 

        #region get settings

        /// <summary>
        /// Builds the full parameter list in code. Remove comes before Add because
        /// NameValueCollection.Add appends to an existing key, which would join two connection
        /// string names with a comma.
        /// </summary>
        public ProviderSettings GetSettings(string provName )
        {
            ProviderSettings mProvidersSettings = new ProviderSettings(provName, "System.Web.Security.SqlMembershipProvider, System.Web, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
            mProvidersSettings.Parameters.Remove("connectionStringName");
            mProvidersSettings.Parameters.Add("connectionStringName", "SecuritySqlServer");
            // Retrieval stays off because passwords are stored hashed and cannot be read back;
            // MembershipManager.UpdateUser reads this flag to decide whether to change the
            // question and answer.
            mProvidersSettings.Parameters.Add("enablePasswordRetrieval", "false");
            mProvidersSettings.Parameters.Add("enablePasswordReset", "true");
            mProvidersSettings.Parameters.Add("requiresQuestionAndAnswer", "true");
            mProvidersSettings.Parameters.Add("applicationName", "FCC");
            mProvidersSettings.Parameters.Add("requiresUniqueEmail", "false");
            mProvidersSettings.Parameters.Add("maxInvalidPasswordAttempts", "5"); // locks the account after repeated failed login attempts
            // Five failed attempts within this many minutes lock the account.
            mProvidersSettings.Parameters.Add("passwordAttemptWindow", "10");
            // Seconds allowed for each database command.
            mProvidersSettings.Parameters.Add("commandTimeout", "30");
            mProvidersSettings.Parameters.Add("passwordFormat", "Hashed");
            mProvidersSettings.Parameters.Add("name", "MySqlMembershipProvider");
            mProvidersSettings.Parameters.Add("minRequiredPasswordLength", "7");
            mProvidersSettings.Parameters.Add("minRequiredNonalphanumericCharacters", "0");
            // Requires 8 to 15 characters with no whitespace and at least one letter, which is
            // tighter on length than the minimum of 7 above.
            mProvidersSettings.Parameters.Add("passwordStrengthRegularExpression", @"^(?=.*[0-9(.*\W)])(?=.*[a-zA-Z])\S{8,15}$");
            return mProvidersSettings;
        }
        #endregion

        #region override method
        /// <summary>
        /// Returns the base result unchanged; a failed attempt is logged with the user name and
        /// local time, never the password.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            bool success = base.ValidateUser(username, password);
            if (!success)
            {
                m_Tracer.Error("Failed Login: "+username + " Date: " + DateTime.Now.ToString());
            }
          
            
            return success;

        }
        #endregion
    }
}
