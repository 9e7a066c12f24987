using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Permissions;

using System.Web.Configuration;
using Microsoft.Web.Administration;

using Obvilix.Console.Common;
using Obvilix.Common.Services;
using Obvilix.Server.Common;

namespace Obvilix.Server.WebConsole
{
    public class WolSiteManager
    {
        readonly int m_PortNumber;
   
        Tracing m_Tracer;

        #region Public Methods

        public WolSiteManager(int portNumber)
        {
            m_PortNumber = portNumber;
            m_Tracer = new Tracing("ConsoleSnapin", "WolSiteManager");
        }

        public MgrResultCodes UnconfigureWebSite()
        {
            // Success is preset, so any path that does not throw reports success.
            MgrResultCodes result = new MgrResultCodes();
            result.ExeErrCode = 0;
            result.MgrErrCode = EPackageManagerErrorCodes.MgrSuccess;

            try
            {
                ServerManager oWeb = new ServerManager();

                m_Tracer.Trace("Unconfiguring website");

                Site site = null;
                foreach (Site s in oWeb.Sites)
                {
                    if (s.Name.Equals(ServerConfig.Instance.WebConsole.SiteName))
                    {
                        site = s;
                        break;
                    }
                }

                // A missing site is not an error: the method returns success without touching the
                // application pool.
                if (site != null)
                {
                    m_Tracer.Trace("Stopping site");
                    site.Stop();

                    m_Tracer.Trace("Clearing bindings and applications");
                    site.Bindings.Clear();

                    // Each application's virtual directories are cleared before the applications
                    // themselves are cleared.
                    foreach (Application oApp in site.Applications)
                    {
                        oApp.VirtualDirectories.Clear();
                    }
                    site.Applications.Clear();

                    m_Tracer.Trace("Stopping application pool");
                    // The indexer returns null when the pool is missing, which makes Stop throw.
                    // The catch then reports failure and nothing is committed, because
                    // CommitChanges is never reached.
                    oWeb.ApplicationPools["ObvilixCoreWebConsole"].Stop();

                    // The pool is removed only after the site's applications are cleared, so
                    // nothing in the saved configuration still refers to it.
                    oWeb.ApplicationPools.Remove(oWeb.ApplicationPools["ObvilixCoreWebConsole"]);

                    oWeb.Sites.Remove(site);

                    m_Tracer.Trace("Commiting changes");
                    oWeb.CommitChanges();
                }
            }
            catch (Exception exp)
            {
                m_Tracer.Error("in UnconfigureWebSite()", exp);
                result.ExeErrCode = -1;
                result.MgrErrCode = EPackageManagerErrorCodes.MgrFailure;
            }
            return result;
        }

        /// <summary>
        /// Creates the web site in IIS, under which WOL IIS services will be created.
        /// </summary>
        /// <returns>MgrResultCodes</returns>

        public MgrResultCodes ConfigureWebSite()
        {
            MgrResultCodes result = new MgrResultCodes();

            //Default values to be used in case of exception
            result.ExeErrCode = -1;
            result.MgrErrCode = EPackageManagerErrorCodes.MgrFailure;
            try
			{				
                //Create the web site
				CreateNewWebSite();

                result.ExeErrCode = 0;
                result.MgrErrCode = EPackageManagerErrorCodes.MgrSuccess;
			}
			catch (System.ApplicationException exp)
			{
                result.ExeErrCode = -1;
                result.MgrErrCode = EPackageManagerErrorCodes.MgrFailure;
				m_Tracer.Error("In ConfigureWebSite()", exp);
			}
			catch (Exception exp)
			{
                result.ExeErrCode = -1;
                result.MgrErrCode = EPackageManagerErrorCodes.MgrFailure;
				m_Tracer.Error("In ConfigureWebSite()", exp);
			}
			return result;
        }
        
        /// <summary>
        /// Determines the first port available, starting with 81.
        /// </summary>
        /// <returns>A free port.</returns>
        public int GetFreePort()
        {
            // Get list of used ports.
            List<string> usedPorts = GetUsedPorts();

            // Seek for a free port starting with port 81.
            for (int port = 81; port <= 1023; port++)
            {
                // Compare input string and the compared string with no case considerations.
                bool exists = usedPorts.Exists(delegate(string usedPort)
                {
                    // Ports are kept as strings, so the candidate is compared as its decimal text.
                    // Ignoring case has no effect on digit strings.
                    return (0 == String.Compare(usedPort, port.ToString(), true));
                });
                // GetUsedPorts returns a partial or empty list if it fails, so a port returned
                // here may still be in use.
                if (!exists) return port;
            }
            m_Tracer.Error("No port is available.");
            throw new ApplicationException("No port is available.");        
        }

        /// <summary>
        /// Set a new port number for the web site. This is used when the current port used by the web site is not available following an upgrade.
        /// </summary>
        /// <param name="portNumber">New port number</param>
        /// <returns>True if the operation succeeded, false otherwise.</returns>
        public bool SetPortNumber(int portNumber)
        {
            try
            {
                ServerManager oWeb = new ServerManager();

                Site site = oWeb.Sites[ServerConfig.Instance.WebConsole.SiteName];
                // Only the first binding is replaced, and a site with no bindings throws here, so
                // the method returns false. Any other bindings are kept.
                Binding binding = site.Bindings[0];

                if (site.State != ObjectState.Stopped)
                    site.Stop();

                // The old binding is removed before the new one is added, so the site never holds
                // both ports at once.
                site.Bindings.Remove(binding);
                CreateBinding(site, "http", "*", (portNumber).ToString(), "");

                // The new binding exists only in memory until CommitChanges saves it.
                oWeb.CommitChanges();

                // Start runs after CommitChanges so that the site comes up on the new port.
                if (site.State != ObjectState.Started)
                    site.Start();
 
                return true;
            }
            catch (Exception exp)
            {
                m_Tracer.Error("in SetPortNumber", exp);
                return false;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// This method creates new web site and 2 sub-applications under this site. For the sub-applications, this method creates the application pool also. 
        /// If the web site with the configured name does not exist, this method creates it.
        /// If it exists and has no binding, this method adds a binding to the port number supplied by the user.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected void CreateNewWebSite()
        {
            try
            {
                ServerManager serverManager = new ServerManager();
     
                Site newWebSite;
                bool isBindingPresent;

                //If the web site is not found
                if (!IsWolWebSiteCreated(ServerConfig.Instance.WebConsole.SiteName))
                {
                    //Create new web site.
                    newWebSite = serverManager.Sites.CreateElement();
                    //Get the site ID.
                    newWebSite.Id = GetFreeWebSiteID();
                    //Set site name.
                    newWebSite.SetAttributeValue("name", ServerConfig.Instance.WebConsole.SiteName);
                    //Set auto start.
                    newWebSite.ServerAutoStart = true;
                    //Add element.
                    serverManager.Sites.Add(newWebSite);
                    //Flag binding is not present.
                    isBindingPresent = false;
                }
                else //Web site is found
                {
                    //Get site.
                    newWebSite = serverManager.Sites[ServerConfig.Instance.WebConsole.SiteName];
                }

                //Is ApplicationPool registered ?
                bool isAppPoolRegistered = false;
                // The pool is created only when no pool with this exact, case-sensitive name
                // exists. Its settings below are reapplied on every run, either way.
                foreach (ApplicationPool applPool in serverManager.ApplicationPools)
                {
                    if (applPool.Name.Equals("ObvilixCoreWebConsole"))
                    {
                        //The application pool is registered.
                        isAppPoolRegistered = true;
                        break;
                    }
                }

                //If application pool is not registered, then create it.
                if (isAppPoolRegistered == false)
                {
                    //Register the application pool.
                    serverManager.ApplicationPools.Add("ObvilixCoreWebConsole");
                }
               
                //Gets the application pool.
                ApplicationPool applicationPool = serverManager.ApplicationPools["ObvilixCoreWebConsole"];

                //Set properties.
                applicationPool.ManagedPipelineMode = ManagedPipelineMode.Integrated;

                //Pool should be able to run on 64 bit operating systems.
                applicationPool.Enable32BitAppOnWin64 = true;
                // The pool runs as LocalSystem, and it is set for the CLR v2.0 runtime and 32-bit
                // loading on 64-bit Windows.
                applicationPool.ProcessModel.IdentityType = ProcessModelIdentityType.LocalSystem;
                applicationPool.ManagedRuntimeVersion = "v2.0";

                Application oApp = GetApplication(newWebSite);

                // A root application is created only when no application's first virtual directory
                // points at WebSitePhysicalPath.
                if (oApp == null)
                {
                    //Creates a new root application under the site.
                    oApp = newWebSite.Applications.CreateElement();
                    //Set properties.
                    oApp.SetAttributeValue("path", "/");
                    oApp.SetAttributeValue("applicationPool", "ObvilixCoreWebConsole");
                    //Add application to the application collection.
                    newWebSite.Applications.Add(oApp);

                    //Creates the root virtual directory.
                    CreateVirtDir(oApp, "", ServerConstants.WebSitePhysicalPath);
                }
                //Create the Wol Services.
                Application oApp2 = CreateApp(newWebSite, "ObvilixCoreWebConsole", "ObvilixCoreWebConsole");
                CreateVirtDir(oApp2, "", ServerConstants.FarWebConsoleDirectoryPhysicalPath);

                // Both sub-applications share the same pool as the root application.
                Application oApp3 = CreateApp(newWebSite, "ObvilixCoreWebConsole/Wol", "ObvilixCoreWebConsole");
                CreateVirtDir(oApp3, "", ServerConstants.WolDirectoryPhysicalPath);

                //Set the flag
                isBindingPresent = (newWebSite.Bindings.Count == 0) ? false : true;
                // A binding is added only when the site has none. An existing binding on a
                // different port is left unchanged, and m_PortNumber is then ignored.
                if (!isBindingPresent)
                {
                    //Create a new binding.
                    CreateBinding(newWebSite, "http", "*", m_PortNumber.ToString(), "");
                }

                //Save to applicationhost.config.
                serverManager.CommitChanges();
            }
            catch (Exception exp)
            {
                m_Tracer.Error(exp);
                // All failures are rethrown as an ApplicationException carrying the inner message.
                // ConfigureWebSite turns that into a failure code.
                throw new System.ApplicationException("The new Web Site can't be created. " + exp.Message);
            }
        }

        private Application GetApplication(Site site)
        {
            foreach (Application oApp in site.Applications)
            {
                //See if the application is the root folder one.
                if (oApp.VirtualDirectories[0].PhysicalPath.Equals(ServerConstants.WebSitePhysicalPath))
                {
                    return oApp;
                }
            }
            return null;
        }

        /// <summary>
        /// This method creates an application. 
        /// Name of the application is passed as a parameter to it.
        /// This method is used for WOL and Far Web Console applications, which are sub-applications of the web site in IIS
        /// </summary>
        /// <param name="mySite">Site under which this sub-application should be created. </param>
        /// <param name="appAlias">Name of the application to be created.</param>
        /// <param name="appPool">Application pool to which this application belongs to.</param>
        protected Application CreateApp(Site mySite, string appAlias, string appPool)
        {
            //Stores application.
            Application oApp = null;

            //Application does exist?
            bool appExists = false;

            //Stores application.
            foreach (Application app in mySite.Applications)
            {
                //See if the application already exists.
                if (app.Path.Equals("/" + appAlias))
                {
                    //Sets the flag to true means application already exists.
                    appExists = true;
                    //Sets the application instance.
                    oApp = app;
                    break;
                }
            }

            //If the application does not exist?
            if (!appExists)
            {
                //Creates a new application under the site.
                oApp = mySite.Applications.CreateElement();
                //Set properties.
                oApp.SetAttributeValue("path", "/" + appAlias);
                oApp.SetAttributeValue("applicationPool", appPool);
                //Add application to the application collection.
                mySite.Applications.Add(oApp);
            }
            return oApp;
        }

        /// <summary>
        /// This method is used to create a virtual directory for the application. 
        /// Name of the application is passed as a parameter to the application creation method CreateApp.
        /// </summary>
        /// <param name="app">Application in IIS.</param>
        /// <param name="directoryAlias">Alias of application. </param>
        /// <param name="directoryPhysicalPath">Physical path of the application exe.</param>
        protected VirtualDirectory CreateVirtDir(Application app, string directoryAlias, string directoryPhysicalPath)
        {
            //Stores virtual directory.
            VirtualDirectory oVd = null;

            //Do virtual directory already exist?
            bool appExists = false;
            foreach (VirtualDirectory vd in app.VirtualDirectories)
            {
                // Virtual directories are matched by physical path alone. A directory at another
                // alias with the same path is reused.
                if (vd.PhysicalPath.Equals(directoryPhysicalPath))
                {
                    appExists = true;
                    oVd = vd;
                    break;
                }
            }

            //If the virtual directory does not exist?
            if (!appExists)
            {
                //Creates a virtual directory under the application.
                oVd = app.VirtualDirectories.CreateElement();
                //Set properties.
                oVd.SetAttributeValue("path", "/" + directoryAlias);
                oVd.SetAttributeValue("physicalPath", directoryPhysicalPath);
                //Add virtual directory to the collecition.
                app.VirtualDirectories.Add(oVd);
            }
            return oVd;
        }

        /// <summary>
        /// To create a binding for the web site. Bindings are combination of protocal ( FTP, HTTP), port number And Ip address
        /// This method is used to create binding for newly created site. 
        /// </summary>        
        /// <param name="mySite">Site on which binding need to be added.</param>
        /// <param name="bindingProtocol">For current usage binding over HTTP will be made</param>
        /// <param name="bindingIPAddr">IP address, over which binding need to be created.</param>
        /// <param name="bindingPortNumber">Port nombor over which it should be binded.</param>
        /// <param name="hostName">In current scenario will be empty. </param>
        protected Binding CreateBinding(Site mySite, string bindingProtocol, string bindingIPAddr, string bindingPortNumber, string hostName)
        {
            //Stores composite information as required by binding.
            string binginInfo = bindingIPAddr + ":" + bindingPortNumber + ":" + hostName;
            //Create a binding element.
            Binding binding = mySite.Bindings.CreateElement();
            //Set binding over protocol.
            binding.SetAttributeValue("protocol", bindingProtocol);
            //Set binding information.
            binding.SetAttributeValue("bindingInformation", binginInfo);
            mySite.Bindings.Add(binding);
            return binding;
        }

        /// <summary>
        /// To get the name, protocol and the port number of default web site created when IIS is installed on a machine.
        /// It returns null, if Default web site is not created.
        /// </summary>        
        protected void GetDefaultWebSiteNameProtocolPort(out string defaultWebSite, out string defaultProtocol, out string defaultPortNumber)
        {
            defaultWebSite = null;
            defaultPortNumber = null;
            defaultProtocol = null;
            ServerManager mgr = new ServerManager();         
            Configuration config = mgr.GetApplicationHostConfiguration();
            ConfigurationSection sitesSection = config.GetSection("system.applicationHost/sites");
            ConfigurationElementCollection sitesCollection = sitesSection.GetCollection();
            foreach (ConfigurationElement siteElement in sitesCollection)
            {
                // Site names are compared exactly, including case.
                string siteName = siteElement.GetAttributeValue("name").ToString();
                if (siteName == "Default Web Site")
                {
                    defaultWebSite = siteName;
                    ConfigurationElementCollection bindingCollection = siteElement.GetCollection("bindings");
                    foreach (ConfigurationElement bindingElement in bindingCollection)
                    {
                        string protocol = bindingElement.GetAttributeValue("protocol").ToString();
                        if (protocol.Equals("http", StringComparison.CurrentCultureIgnoreCase))
                        {
                            defaultProtocol = protocol;
                            // The value returned is the whole bindingInformation, such as "*:80:",
                            // not just the port number. Only the first http binding is taken.
                            defaultPortNumber = bindingElement.GetAttributeValue("bindingInformation").ToString();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// To remove the web site and/or application pools created for the web console and restore web services from IIS.
        /// </summary>    
        /// <param name="webSiteName">Name of the web site to be removed.</param>
        /// <param name="appPoolName">Name of the application pool to be removed.</param>  
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected void RemoveObjectFromIIS(string webSiteName, string appPoolName)
        {
            try
            {
                ServerManager serverManager = new ServerManager();
                // The constructor either returns an instance or throws, so this null check never
                // fires.
                if (serverManager == null)
                {
                    throw new Exception("Can't create instance of ServerManager.");
                }

                Site farWebSite = webSiteName == null ? null : serverManager.Sites[webSiteName];
                if (farWebSite != null)
                {
                    serverManager.Sites.Remove(farWebSite);
                }

                // A null pool name leaves the pools as they are. Both removals are committed
                // together, as a ServerManager's objects are read-only after a commit.
                ApplicationPool exitstingAppPool = appPoolName == null ? null : serverManager.ApplicationPools[appPoolName];
                if (exitstingAppPool != null)
                {
                    serverManager.ApplicationPools.Remove(exitstingAppPool);
                }
                serverManager.CommitChanges();
            }
            catch (Exception exp)
            {
                string error = string.Format("The web site {0} and/or application pool {1} can not be removed from IIS.", webSiteName, appPoolName);
                m_Tracer.Error(error, exp);
            }
        }

        /// <summary>
        /// To find the first available Web Site ID
        /// </summary>        
        protected long GetFreeWebSiteID()
        {
            //Stores minimum value.
            long minId = 100;

            //Get the sites.
            List<long> siteIds = new List<long>();
            ServerManager serverManager = new ServerManager();
            SiteCollection sites = serverManager.Sites;
            foreach (Site site in sites)
            {
                siteIds.Add(site.Id);
            }

            //Seek for a free site id.
            for (long id = minId; id <= 10000; id++)
            {
                bool exists = siteIds.Exists((delegate(long i) { return i == id; }));
                if (!exists)
                    return id;
            }

            //No site id is available.
            m_Tracer.Error("No web site ID is available.");
            throw new ApplicationException("No web site ID is available.");
        }

        /// <summary>
        /// This method is used to create copy of web site with recursion. 
        /// This is used to create copy of web site at install path. Which can be used as template for later web site creation.
        /// </summary>
        /// <param name="sourcePath">Folder path (path of folder containing web pages) to be copied</param>
        /// <param name="destinationPath">Destination where the web site needs to be copied. </param>
        /// <returns>If copying operation is successful, returns true else returns false. </returns>
        public static bool CopyWebSite(string sourcePath, string destinationPath)
        {
            try
            {
                //If source is not a valid directory.
                if (!Directory.Exists(sourcePath))
                {
                    throw new ArgumentException();
                }

                //Get index of the site folder.
                int index = sourcePath.IndexOf("\\" + ServerConfig.Instance.WebConsole.SiteName);

                //Stack.
                Stack<string> stack = new Stack<string>(20);
                //Push into stack.
                stack.Push(sourcePath);
                
                //Procress.
                while (stack.Count > 0)
                {
                    //Pop.
                    string dir = stack.Pop();
                    // Strips everything before the "\<SiteName>" segment of the source path and
                    // re-roots the rest under destinationPath. For example, with source
                    // "C:\a\Site\img" and index 4, the result is destinationPath + "\Site\img". If
                    // the site name does not appear in sourcePath, index is -1 and Remove throws,
                    // so the method returns false.
                    string destDir = destinationPath + dir.Remove(0, index);
                    //Create directory.
                    Directory.CreateDirectory(destDir);
                    //Procress files.
                    string[] files = Directory.GetFiles(dir);
                    foreach (string file in files)
                    {
                        FileInfo f = new FileInfo(file);
                        // File.Copy does not overwrite, so an existing file at the destination
                        // throws and the method returns false, with part of the copy already done.
                        File.Copy(f.FullName, destDir + "\\" + f.Name);
                    }
                    string[] directories = Directory.GetDirectories(dir);
                    foreach (string directory in directories)
                    {
                        stack.Push(directory);
                    }
                }
                return true;
            }
            catch (Exception exp)
            {
                Tracing mTracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                mTracer.Error("In CopyWebSite()", exp);
                return false;
            }
        }

        /// <summary>
        /// This method checks whether newly created site exists in IIS. This method is used to find whether site is already created from the template.
        /// </summary>
        /// <param name="webSiteName">Name of the website</param>
        /// <returns>If the site with the specified site name, returns true else returns false.If any exception occurs, 
        /// then this method throws the exceptions to caller.</returns>
        public static bool IsWolWebSiteCreated(string webSiteName)
        {
            try
            {
                ServerManager serverManager = new ServerManager();
                //Find the given website name.
                Site farWebSite = serverManager.Sites[webSiteName];

                //Return the status.
                return farWebSite == null ? false : true;
            }
            catch (FileNotFoundException exp)
            {
                Tracing mTracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                mTracer.Error("In IsWolWebSiteCreated()", exp);
                throw new FileNotFoundException(exp.Message);
            }
            catch (Exception exp)
            {
                Tracing mTracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                mTracer.Error("In IsWolWebSiteCreated()", exp);
                throw new ApplicationException(exp.Message);
            }
        }

        /// <summary>
        /// This method checks whether a given server port exists. This method finds the available ports on the machine.
        /// </summary>        
        /// <param name="portNumber">Port number to be checked for availability</param>
        /// <returns>If a given server port is available, returns true, else returns false.</returns>        
        public static bool IsPortAvailable(int portNumber)
        {
            // Get list of used ports.
            List<string> usedPorts = GetUsedPorts();

            // Compare input string and the compared string with no case considerations.
            bool exists = usedPorts.Exists(delegate(string port)
            {
                return (0 == String.Compare(port, portNumber.ToString(), true));
            });
            // If the input port is not among used ports, it is available accordingly.
            if (!exists) return true;        
            return false;
        }       

        /// <summary>
        /// This method is used to start a web site using IIS.
        /// </summary>
        public static bool StartWebSite(string webSiteName)
        {
            try
            {
                ServerManager serverManager = new ServerManager();
                //Find the given website name.
                Site farWebSite = serverManager.Sites[webSiteName];
                // A missing site also returns true. False means only that an exception occurred.
                if (farWebSite != null && farWebSite.State != ObjectState.Started)
                {
                    farWebSite.Start();
                }

                //Return the status.
                return true;
            }
            catch (Exception exp)
            {
                Tracing mTracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                mTracer.Error("In StartWebSite", exp);
                return false;
            }
        }

        /// <summary>
        /// This static method will be used to stop a web site using IIS.
        /// </summary>
        public static bool StopWebSite(string webSiteName)
        {
            try
            {
                ServerManager serverManager = new ServerManager();
                //Find the given website name.
                Site farWebSite = serverManager.Sites[webSiteName];
                // A missing site also returns true, as in StartWebSite.
                if (farWebSite != null && farWebSite.State != ObjectState.Stopped)
                {
                    farWebSite.Stop();
                }

                //Return the status.
                return true;
            }
            catch (Exception exp)
            {
                Tracing mTracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                mTracer.Error("In StopWebSite", exp);
                return false;
            }
        }

        /// <summary>
        /// This method checks whether the web site has been started in IIS
        /// </summary>        
        /// <param name="webSiteName">Name of the web site to be checked for its status</param>
        /// <returns>If the web site with the specified name is in the "started" state, this method returns true. Otherwise, false is returned.</returns>
        public static bool IsSiteStarted(string webSiteName)
        {
            bool isSiteStarted = false;
            try 
            {
                ServerManager serverManager = new ServerManager();
                Site farWebSite = serverManager.Sites[webSiteName];
                if (farWebSite != null && farWebSite.State == ObjectState.Started)
                {
                    isSiteStarted = true;
                }
                return isSiteStarted;
            }
            catch(Exception)
            {
                return false;
            }
         }

        /// <summary>
        /// To set the value of the web application specific flags
        /// </summary>       
        /// <param name="elementName">Type of the flag to be set.</param>
        /// <param name="value">Value to be set.</param>
        /// <returns>true if the operation succeeded, false otherwise.</returns>
        public static bool SetFaronicTags(EWebAppFlags elementName, string value)
        {
            try
            {                
                // Opens the web.config of the Wol application under the configured site by its
                // virtual path.
                System.Configuration.Configuration cfg = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("\\ObvilixCoreWebConsole\\Wol", ServerConfig.Instance.WebConsole.SiteName);
                                
                //appSettings is a sample name of a built-in section               
                System.Configuration.AppSettingsSection asSection = (System.Configuration.AppSettingsSection)cfg.GetSection("appSettings");
                
                //Update key’s value in AppSettings
                System.Configuration.KeyValueConfigurationCollection keyColl = asSection.Settings;
                // The key is looked up ignoring case, but the indexer on the next branch is
                // case-sensitive. A key that differs from the enum name only in case therefore
                // reaches the else branch with a null entry, which throws and makes the method
                // return false.
                if (keyColl.Count == 0 || !keyColl.AllKeys.Contains(elementName.ToString(), StringComparer.OrdinalIgnoreCase))
                    asSection.Settings.Add(elementName.ToString(), value);
                else
                    asSection.Settings[elementName.ToString()].Value = value;

                //Save Web.config
                cfg.Save();
                return true;
            }
            catch (Exception exp)
            {
                Tracing mTracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                mTracer.Error("In SetFaronicTags", exp);
                return false;
            }
        }

        public static bool IISAssemblyIsLoaded()
        {
            // The probe loads the assembly into a throwaway AppDomain, so the current domain never
            // loads it.
            if (!IsAssemblyInstalled("Microsoft.Web.Administration, Version=7.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"))
                return false;

            return true;
        }

        public bool EnableWolService(bool enable)
        {
            try
            {
                ServerManager oWeb = new ServerManager();

                Site site = oWeb.Sites[ServerConfig.Instance.WebConsole.SiteName];

                if (site != null)
                {
                    Application app = null;

                    // Looks the application up by its full path, "/ObvilixCoreWebConsole/Wol",
                    // which is created by CreateNewWebSite.
                    app = site.Applications["/ObvilixCoreWebConsole/Wol"];

                    if (app != null)
                    {
                        if (enable == false)
                        {
                            m_Tracer.Trace("Disabling http protocol for Wol Service");
                            // An empty EnabledProtocols list makes IIS serve no protocol for this
                            // application, while the application stays configured.
                            app.EnabledProtocols = "";
                        }
                        else
                        {
                            m_Tracer.Trace("Enabling http protocol for Wol Service");
                            app.EnabledProtocols = "http";
                        }

                        m_Tracer.Trace("Commiting changes");
                        oWeb.CommitChanges();
                        return true;
                    }
                    else
                        m_Tracer.Trace("Failed to get application 'Wol'");
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Exception in EnableWolService. Details: " + ex.Message);
                return false;
            }
            // Reached when the site or the Wol application is missing. Nothing is committed in
            // that case.
            return false;
        }

        /// <summary>
        /// Gets the list of used ports.
        /// This is an internal method.
        /// </summary>
        /// <returns>List of all used ports.</returns>
        private static List<string> GetUsedPorts()
        {
            // Stores list of used ports.
            List<string> usedPorts = new List<string>();

            try
            {

                // Get all web services.
                ServerManager serverManager = new ServerManager();
                SiteCollection sites = serverManager.Sites;
                foreach (Site site in sites)
                {
                    BindingCollection bindings = site.Bindings;
                    foreach (Binding binding in bindings)
                    {
                        // Bind information format "ipaddress:port:hostname".
                        string bindingInformation = binding.BindingInformation;
                        // Only the middle field of "ip:port:host" is captured, and it must be all
                        // digits. A binding whose information has extra colons does not match and
                        // adds no port.
                        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^[^:]*:(\d+):[^:]*$");
                        System.Text.RegularExpressions.MatchCollection matches = regex.Matches(bindingInformation);
                        foreach (System.Text.RegularExpressions.Match match in matches)
                        {
                            string port = match.Groups[1].Value;
                            usedPorts.Add(port);
                        }
                    }
                }

                //Get all TCP listeners.
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                System.Net.IPEndPoint[] listeners = properties.GetActiveTcpListeners();
                foreach (System.Net.IPEndPoint endPoint in listeners)
                {
                    usedPorts.Add(endPoint.Port.ToString());
                }

                //Get all UDP listeners.
                System.Net.IPEndPoint[] endPoints = properties.GetActiveUdpListeners();
                foreach (System.Net.IPEndPoint endPoint in endPoints)
                {
                    usedPorts.Add(endPoint.Port.ToString());
                }
                return usedPorts;
            }
            catch (Exception exp)
            {
                Tracing mTracer = new Tracing("ConsoleSnapin", "WolSiteManager");
                mTracer.Error("In GetUsedPorts()", exp);
                return usedPorts;
            }
        }

        /// <summary>
        /// To set web.config authentication Mode of the web site.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        private static bool SetAuthentication(AuthenticationMode mode)
        {
            try
            {
                ServerManager serverManager = new ServerManager();
                // This edits the site-level system.web authentication mode and saves it through
                // this ServerManager's CommitChanges.
                Configuration farWebConfig = serverManager.GetWebConfiguration(ServerConfig.Instance.WebConsole.SiteName);

                ConfigurationSection authenticationSection = farWebConfig.GetSection("system.web/authentication");
                ConfigurationAttribute engineAttribute = authenticationSection.GetAttribute("mode");
                engineAttribute.Value = mode;

                serverManager.CommitChanges();

                return true;
            }
            catch (Exception exp)
            {
                Tracing mTracer = new Tracing("CoreConsole", "WOL");
                mTracer.Trace("Exception in SetAuthentication: " + exp.Message);
                return false;
            }
        }

        private static bool IsAssemblyInstalled(string assemblyString)
        {

            AppDomain testdomain = null;
            try
            {
                // The domain is unloaded in finally on both success and failure, so the probe
                // leaves no loaded assembly behind.
                testdomain = AppDomain.CreateDomain("TestDomain");
                testdomain.Load(assemblyString);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                if (testdomain != null)
                    AppDomain.Unload(testdomain);
            }

        }
        #endregion
    }
}
