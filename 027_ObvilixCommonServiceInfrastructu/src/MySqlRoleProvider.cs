/*
 * Sets up a SqlRoleProvider from parameters built in code, following the same Init, Initialize and
 * GetSettings sequence as the membership provider. Init builds the parameters with GetSettings and
 * passes them to Initialize, which rejects a null collection or an empty name before calling the
 * base provider.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Security;
using System.ServiceModel.Configuration;
using System.Configuration;


namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>  
    /// CustomSqlRoleProvider - custom Role provider for FCC 
    /// </summary>
    internal class MySqlRoleProvider : SqlRoleProvider
    {
        #region intializing the Provider at runtime!!

        public void Init(string name)
        {
            var settings = GetSettings(name);
            NameValueCollection config = settings.Parameters;
            Initialize(name, config);
        }

        public override void Initialize(string name, NameValueCollection roleColl)
        {
            if (roleColl == null)
            {
                var diagnosticString = "The 'NameValueCollection' for configuration file for Role Provider has not been defined.";
                throw new InvalidOperationException(diagnosticString);
            }
            if (string.IsNullOrEmpty(name))
            {
                var diagnosticString = "The 'Name' for Role Provider has not been defined.";
                throw new InvalidOperationException(diagnosticString);
            }
            base.Initialize(name, roleColl);
        }
        #endregion

        #region get settings

        /// <summary>
        /// Uses the same connection string name and application name as the membership settings, so
        /// roles are stored against the same application as the users they refer to. Remove before
        /// Add keeps the key from holding two values.
        /// </summary>
        public ProviderSettings GetSettings(string provName)
        {
            ProviderSettings mProvidersSettings = new ProviderSettings(provName, "System.Web.Security.SqlRoleProvider, System.Web, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
            mProvidersSettings.Parameters.Remove("connectionStringName");
            mProvidersSettings.Parameters.Add("connectionStringName", "SecuritySqlServer");
            mProvidersSettings.Parameters.Add("applicationName", "FCC");
            return mProvidersSettings;
        }
        
        #endregion
    }
}
