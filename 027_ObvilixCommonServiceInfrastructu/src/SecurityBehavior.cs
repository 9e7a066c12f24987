/*
 * A WCF service behavior that sets up user-name security for a service host. When it is
 * constructed with a host that is not yet open, it rewrites the executable's configuration file:
 * it stores the security database connection string from ServerConfig, registers its own
 * membership and role providers on the host and as the defaults in the system.web sections, and
 * then encrypts the connectionStrings section. When WCF validates the service, Validate installs
 * the service certificate found by its configured thumbprint and chooses the principal permission
 * mode. It also points user-name validation at the membership provider and sets one fixed
 * application name on both providers. SecurityBehaviorAttribute lets a service class carry the
 * behavior as an attribute. It builds the SecurityBehavior from the host on the first WCF callback
 * and forwards AddBindingParameters and Validate to it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Configuration;
using Obvilix.Server.Common;
using Obvilix.Console.Common;
using System.Web.Security;
using System.ServiceModel.Channels;
using System.Collections.ObjectModel;
using System.ServiceModel.Security;
using System.Web.Configuration;
using CommonTypes.Helpers;


namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Tells the WCF framework to call this class and
    /// make sure all required service behaviors are present
    /// </summary>
    public class SecurityBehavior : IServiceBehavior
    {
        Tracing tracer = new Tracing("ServiceInfrastructure", "SecurityBehavior");
        /// <summary>
        /// When false, Validate uses PrincipalPermissionMode.None instead of UseAspNetRoles; the
        /// single-argument constructor keeps true.
        /// </summary>
        bool m_authenticate = true;

        /// <summary>
        /// Private so every instance is built from a host and goes through Init.
        /// </summary>
        private SecurityBehavior()
        {
        }

        public SecurityBehavior(ServiceHost host)
        {
            Init(host);
        }

        public SecurityBehavior(ServiceHost host, bool authenticate)
        {
            this.m_authenticate = authenticate;
            Init(host);
        }

        /// <summary>
        /// Runs from each public constructor, so the configuration edits and provider registration
        /// happen as soon as the behavior is created, before WCF calls any IServiceBehavior member.
        /// </summary>
        private void Init(ServiceHost host)
        {
            // Only the Opened state is rejected; a host that is Created or still Opening can take
            // the credential and authorization changes made below.
            if (host.State == CommunicationState.Opened)
            {
                tracer.Error("Host is already opened.");
                throw new InvalidOperationException("Host is already opened.");
            }

            RegisterProviders(host);
        }

        #region IServiceBehavior Members

        /// <summary>
        /// No dispatch or binding changes are made; all work happens in the constructor and in
        /// Validate.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase serviceHostBase)
        { }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        { }

        /// <summary>
        /// Depends on RegisterProviders having already set the host's membership and role
        /// providers, because the ApplicationName assignments below dereference both of them.
        /// </summary>
        public void Validate(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
            if (null == serviceHostBase) 
            {
                throw new InvalidOperationException("ServiceHostBase has not been defined.");
            }

            SetCertificate(serviceHostBase);

            // ServicePermissionMode can be:
            // None : user not checked 
            // UseWindowsGroup : Windows user checked for admin rights
            // UseAspNetRoles : User name and password checked (ASP.NET 2.0)
            PrincipalPermissionMode ServicePermissionMode = (this.m_authenticate ? PrincipalPermissionMode.UseAspNetRoles : PrincipalPermissionMode.None);
            // Example: with m_authenticate false, the mode is None and callers are not checked
            // against roles.
            serviceHostBase.Authorization.PrincipalPermissionMode = ServicePermissionMode;
            // Set regardless of m_authenticate, so user-name credentials are passed to the
            // membership provider in both modes.
            serviceHostBase.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.MembershipProvider;

            // Application with the same name need to be used to validate roles and credentials:
            serviceHostBase.Credentials.UserNameAuthentication.MembershipProvider.ApplicationName = "FCC";
            // Both providers get the same name so that credential checks and role checks use the
            // same user data.
            serviceHostBase.Authorization.RoleProvider.ApplicationName = "FCC";
        }

        #endregion

        private void SetCertificate(ServiceHostBase serviceHostBase)
        {
            if (null == serviceHostBase)
            {
                throw new InvalidOperationException("ServiceHostBase has not been defined.");
            }

            // Store location, store name and find type are fixed constants, so only the thumbprint
            // from the server configuration changes which certificate is used.
            CertificateConfig certificateConfig = ServerConfig.Instance.DefaultCertificate;
            serviceHostBase.Credentials.ServiceCertificate.SetCertificate(ConsoleConstants.Certificate.StoreLocation, ConsoleConstants.Certificate.StoreName, ConsoleConstants.Certificate.X509FindType, certificateConfig.CertificateThumbprint);
        }

        private void RegisterProviders(ServiceHost m_Host)
        {
                // Config file must be modified programatically to get the right data store connection string
                // Selecting the proper connection string is done here

            try
            {               
                // Edits three sections in turn (connection strings, membership, role manager),
                // saving and refreshing after each one, and then encrypts the connection strings.
                Configuration cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                ConnectionStringsSection csc = cfg.ConnectionStrings;
                ConnectionStringSettings css=new ConnectionStringSettings("SecuritySqlServer",ServerConfig.Instance.DataStore.SecurityDbConnString,"System.Data.SqlClient");
                // Removing before adding replaces an existing "SecuritySqlServer" entry, so
                // repeated starts do not add a second entry with the same name.
                csc.ConnectionStrings.Remove(css.Name);
                csc.ConnectionStrings.Add(css);
                // Modified mode writes only the changed settings; RefreshSection drops the cached
                // section, so later ConfigurationManager reads in this process see the new string
                // before the providers are created.
                cfg.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("connectionStrings");

                // The provider instances are assigned to the host directly. Their names must match
                // the names used in the config sections below, including the lower-case p in
                // "MySqlRoleprovider".
                MySqlMembershipProvider m_membershipProvider = new MySqlMembershipProvider();
                m_membershipProvider.Init("MySqlMembershipProvider");
                m_Host.Credentials.UserNameAuthentication.MembershipProvider = m_membershipProvider;

                MySqlRoleProvider m_roleProvider = new MySqlRoleProvider();
                m_roleProvider.Init("MySqlRoleprovider");
                m_Host.Authorization.RoleProvider = m_roleProvider;

                // Reopened after the previous save, so this edit starts from the file as just
                // written.
                Configuration wfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                MembershipSection ms = (MembershipSection)wfg.GetSection("system.web/membership");
                ms.DefaultProvider = "MySqlMembershipProvider";
                // Both the stock entry and any earlier entry with this provider's own name are
                // removed, so the Add below does not collide with an existing name and a restart
                // replaces the entry.
                if (ms.Providers["AspNetSqlMembershipProvider"] != null)
                {
                    ms.Providers.Remove("AspNetSqlMembershipProvider");
                }
                if (ms.Providers["MySqlMembershipProvider"] != null)
                {
                    ms.Providers.Remove("MySqlMembershipProvider");
                }
                // The provider entry is built from the provider instance, so the file describes
                // the same provider the host uses.
                System.Configuration.ProviderSettings ps = m_membershipProvider.GetSettings("MySqlMembershipProvider");
                ms.Providers.Add(ps);
                wfg.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("system.web/membership");
                
                Configuration rcfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                RoleManagerSection rms = (RoleManagerSection)rcfg.GetSection("system.web/roleManager");
                // The role manager is switched on here as well, because a registered role provider
                // has no effect while the section is disabled.
                rms.Enabled = true;
                rms.DefaultProvider = "MySqlRoleprovider";
                if (rms.Providers["AspNetSqlRoleProvider"] != null)
                {
                    rms.Providers.Remove("AspNetSqlRoleProvider");
                }
                if (rms.Providers["MySqlRoleprovider"] != null)
                {
                    rms.Providers.Remove("MySqlRoleprovider");
                }
                System.Configuration.ProviderSettings rps = m_roleProvider.GetSettings("MySqlRoleprovider");
                rms.Providers.Add(rps);
                rcfg.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection("system.web/roleManager");
               
                // Runs last so the connection strings section is protected after every write
                // above.
                EncryptConfig("RSAProtectedConfigurationProvider");

            }
            catch (Exception e)
            {
                // Logged and rethrown, so the constructor fails and no half-configured behavior is
                // returned.
                tracer.Error(e);
                throw;
            }
        }

        private void EncryptConfig(string protectionProvider)
        {
            try
            {
                // Saving happens only when this call applied protection; on later starts the
                // section is already protected and the file is not rewritten here.
                bool sectionProtected = false;
                Configuration cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                ConnectionStringsSection csc = cfg.ConnectionStrings;
                if (!csc.SectionInformation.IsProtected)
                {
                    csc.SectionInformation.ProtectSection(protectionProvider);
                    sectionProtected = true;
                }
                if (sectionProtected)
                {
                    cfg.Save();
                    ConfigurationManager.RefreshSection(csc.SectionInformation.SectionName);
                }
            }
            catch (Exception e)
            {
                tracer.Error("Cannot encrytp config file.", e);
                throw;
            }
        }
    }

    /// <summary>
    /// WCF service behavior declartion
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SecurityBehaviorAttribute : Attribute, IServiceBehavior
    {
        /// <summary>
        /// Created on the first WCF callback and then reused, so the configuration edits run once
        /// per attribute instance rather than once per callback.
        /// </summary>
        private SecurityBehavior m_SecurityBehavior;
        private string m_ApplicationName = string.Empty;

        public SecurityBehaviorAttribute()
        {
            // The security behavior is created once WCF hands the host to this behavior
            // while the host opens.
        }

        private SecurityBehavior GetSecurityBehavior(ServiceHostBase serviceHostBase)
        {
            if (m_SecurityBehavior == null)
            {
                // The host must be a ServiceHost, or this cast throws InvalidCastException; during
                // these callbacks the host is opening, so the Opened check in Init passes.
                m_SecurityBehavior = new SecurityBehavior((ServiceHost)serviceHostBase);
            }
            return m_SecurityBehavior;
        }

        void IServiceBehavior.AddBindingParameters(ServiceDescription description, ServiceHostBase serviceHostbase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
            GetSecurityBehavior(serviceHostbase).AddBindingParameters(description, serviceHostbase, endpoints, parameters);
        }

        void IServiceBehavior.Validate(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
            GetSecurityBehavior(serviceHostBase).Validate(description, serviceHostBase);
        }

        /// <summary>
        /// Not forwarded; SecurityBehavior.ApplyDispatchBehavior is empty as well.
        /// </summary>
        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        { }

    }
}
