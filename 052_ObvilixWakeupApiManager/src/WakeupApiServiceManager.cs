/*
 * Registers, removes and adjusts an IIS site that hosts the wakeup API, using
 * Microsoft.Web.Administration. ConfigureWebService calls CreateNewWebService, which finds or
 * creates the configured site, an application pool named ObvilixWakeupApiService, a root
 * application and a /WakeupApi application with their virtual directories, and then commits once.
 * UnconfigureWebService takes the /WakeupApi application back out. Other instance methods change
 * the site's port binding or switch the application's protocols on and off. Static helpers copy
 * the service files and check whether a site exists, whether a port is taken, and whether the IIS
 * administration assembly loads. Methods that change IIS open their own ServerManager and save
 * only through its CommitChanges; the protected helpers edit objects passed in and commit nothing.
 */
using Obvilix.Common.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using Microsoft.Web.Administration;

namespace Obvilix.WakeupApiManager
{
    /// <summary>
    /// class to configure Plug-in for IIS 
    /// </summary>
    public class WakeupApiServiceManager
    {
        /// <summary>
        /// Port for the site binding, set once in the constructor. It is used only when
        /// CreateNewWebService has to create the site; an existing site keeps its bindings.
        /// </summary>
        readonly int m_PortNumber;

        /// <summary>
        /// Trace sink shared by the instance methods; the static methods build their own local
        /// tracer instead.
        /// </summary>
        private Obvilix.Console.Common.Tracing m_Tracer;

        public WakeupApiServiceManager(int portNumber)
        {
            m_PortNumber = portNumber;
            m_Tracer = new Obvilix.Console.Common.Tracing("ConsoleSnapin", "WOLWebServiceManager");
        }

        /// <summary>
        /// Unconfigures WOL web service.
        /// </summary>
        public MgrResultCodes UnconfigureWebService()
        {
            // The result starts as success, so a missing site or a missing wakeup application
            // returns success with nothing changed. Only an exception turns it into an error.
            MgrResultCodes res = new MgrResultCodes();
            res.ExeErrCode = 0;
            res.MgrErrCode = EPackageManagerErrorCodes.EPMEC_NO_ERROR;

            try
            {
                ServerManager sm = new Microsoft.Web.Administration.ServerManager();

                m_Tracer.Trace("Unconfiguring WebService");

                Microsoft.Web.Administration.Site myWebSite = null;                

                // Finds the site by exact, case-sensitive name match against the configured web
                // console site name. The first match wins.
                foreach (Microsoft.Web.Administration.Site mySite in sm.Sites)
                {
                    if (mySite.Name.Equals(Obvilix.Server.Common.ServerConfig.Instance.WebConsole.SiteName))
                    {
                        myWebSite = mySite;
                        break;
                    }
                }

                if (myWebSite != null)
                {

                    Application myFarWebApp = null;

                    string appPoolName = string.Empty;

                    // The root application ("/") only supplies its pool name for the comparison
                    // below. Among the other applications, the last one whose pool is
                    // ObvilixWakeupApiService becomes the one to remove.
                    foreach (Application myApp in myWebSite.Applications)
                    {
                        if (myApp.Path.Equals("/"))
                        {
                            appPoolName = myApp.ApplicationPoolName;                            
                            continue;
                        }
                        if (myApp.ApplicationPoolName.Equals("ObvilixWakeupApiService"))
                        {
                            myFarWebApp = myApp;                            
                        }
                    }

                    // Nothing in this site runs in the wakeup pool, so the method returns early
                    // without committing.
                    if (myFarWebApp == null)
                        return res;

                    // remove virtual directory.
                    myFarWebApp.VirtualDirectories.Clear();
                    // Removing the application only changes the in-memory configuration; it takes
                    // effect at CommitChanges below.
                    myWebSite.Applications.Remove(myFarWebApp);

                    // remove application pool.
                    if (!appPoolName.Equals(myFarWebApp.ApplicationPoolName))
                    {
                        m_Tracer.Trace("Stopping webservice application pool");
                        // stop application pool.
                        sm.ApplicationPools["ObvilixWakeupApiService"].Stop();
                        // The pool is stopped first and then removed from the collection. The
                        // removal, like the others, is saved only by the commit that follows.
                        sm.ApplicationPools.Remove(sm.ApplicationPools["ObvilixWakeupApiService"]);
                    }
                    m_Tracer.Trace("Commiting changes");

                    // Saves the removals and the pool change in a single write. An exception
                    // before this point means none of them is saved.
                    sm.CommitChanges();
                }

            }
            catch (Exception e)
            {
                // Any failure, including one from CommitChanges, is traced and reported as
                // ExeErrCode -1 with EPMEC_PM_CONFIG_ERROR instead of being thrown.
                m_Tracer.Error("in UnconfigureWebSite()", e);
                res.ExeErrCode = -1;
                res.MgrErrCode = EPackageManagerErrorCodes.EPMEC_PM_CONFIG_ERROR;
            }
            return res;
        }

        /// <summary>
        /// Configures the wakeup API web service.
        /// </summary>
        public MgrResultCodes ConfigureWebService()
        {
            // Unlike UnconfigureWebService, the result starts as an error and turns into success
            // only after CreateNewWebService returns normally.
            MgrResultCodes res = new MgrResultCodes();
            res.ExeErrCode = -1;
            res.MgrErrCode = EPackageManagerErrorCodes.EPMEC_PM_CONFIG_ERROR;
            try
            {
                CreateNewWebService();
                res.ExeErrCode = 0;
                res.MgrErrCode = EPackageManagerErrorCodes.EPMEC_NO_ERROR;
            }
            catch (ApplicationException ae)
            {
                res.ExeErrCode = -1;
                res.MgrErrCode = EPackageManagerErrorCodes.EPMEC_PM_CONFIG_ERROR;
                // CreateNewWebService wraps its own failures in ApplicationException, so this
                // branch usually runs. Both branches give the same result and only the traced
                // exception differs.
                m_Tracer.Error("In ConfigureWebService()", ae);
            }
            catch (Exception ex)
            {
                res.ExeErrCode = -1;
                res.MgrErrCode = EPackageManagerErrorCodes.EPMEC_PM_CONFIG_ERROR;
                m_Tracer.Error("In ConfigureWebService()", ex);
            }
            return res;
        }

        /// <summary>
        /// Replaces the site's first binding with an HTTP binding on all addresses for the given
        /// port ("*:port:"). Any other bindings stay as they are. Returns false after tracing any
        /// exception, for example when the site or its first binding cannot be read.
        /// </summary>
        public bool SetPortNumber(int portNumber)
        {
            try
            {
                ServerManager sm = new Microsoft.Web.Administration.ServerManager();

                Microsoft.Web.Administration.Site mySite = sm.Sites[Obvilix.Server.Common.ServerConfig.Instance.WebConsole.SiteName];


                // get the existing bindings
                var myBinding = mySite.Bindings[0];


                // stop web site.
                if (mySite.State != ObjectState.Stopped)
                    mySite.Stop();


                // remove existing bindings
                mySite.Bindings.Remove(myBinding);

                // add new bindings
                CreateBinding(mySite, "http", "*", portNumber.ToString(), "");

                // The site is stopped before the binding swap and started again only after the
                // commit, so it starts on the saved port.
                sm.CommitChanges();
                // start web site
                if (mySite.State != ObjectState.Started)
                    mySite.Start();

                return true;
            }
            catch (Exception ex)
            {
                m_Tracer.Error("in SetPortNumber", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the first application whose first virtual directory points at the main web site
        /// physical path, or null when none does. CreateNewWebService uses this to decide whether a
        /// root application must be added.
        /// </summary>
        private Application GetApplication(Site site)
        {
            foreach (Application app in site.Applications)
            {
                if (app.VirtualDirectories[0].PhysicalPath.Equals(Obvilix.Server.Common.ServerConstants.WebSitePhysicalPath))
                {
                    return app;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the new web service.
        /// </summary>
        [PermissionSet(SecurityAction.LinkDemand, Name = "FullTrust")]
        protected void CreateNewWebService()
        {
            //create (or find) new web site

            try
            {
                // One ServerManager collects every change below, so the site, pool, applications
                // and binding are saved together by the single CommitChanges at the end.
                ServerManager sm = new Microsoft.Web.Administration.ServerManager();

                Microsoft.Web.Administration.Site mySite = null;
                bool webSiteExists = true;

                // This check opens its own ServerManager, so it sees only saved configuration, not
                // pending edits in sm.
                if (!IsWolWebSiteCreated(Obvilix.Server.Common.ServerConfig.Instance.WebConsole.SiteName))
                {
                    mySite = sm.Sites.CreateElement();
                    // GetFreeWebSiteID also reads saved configuration through a separate
                    // ServerManager. It picks the lowest unused ID starting at 100.
                    mySite.Id = GetFreeWebSiteID();
                    mySite.SetAttributeValue("name", Obvilix.Server.Common.ServerConfig.Instance.WebConsole.SiteName);
                    // ServerAutoStart makes IIS start the site by itself after the configuration
                    // is saved.
                    mySite.ServerAutoStart = true;
                    sm.Sites.Add(mySite);

                    webSiteExists = false;
                }
                else
                {
                    mySite = sm.Sites[Obvilix.Server.Common.ServerConfig.Instance.WebConsole.SiteName];
                }

                //create new Application pool
                bool isAppPoolAvailable = false;
                // Adds the pool only when no pool has that exact name. This allows repeated runs
                // without duplicate-name errors.
                foreach (Microsoft.Web.Administration.ApplicationPool currAppPool in sm.ApplicationPools)
                {
                    if (currAppPool.Name.Equals("ObvilixWakeupApiService"))
                    {
                        isAppPoolAvailable = true;
                        break;
                    }
                }
                if (!isAppPoolAvailable)
                {
                    sm.ApplicationPools.Add("ObvilixWakeupApiService");
                }


                Microsoft.Web.Administration.ApplicationPool myPool = sm.ApplicationPools["ObvilixWakeupApiService"];
                // These pool settings are applied on every run, so an existing pool is brought
                // back to integrated pipeline, 32-bit mode and the LocalSystem identity.
                myPool.ManagedPipelineMode = Microsoft.Web.Administration.ManagedPipelineMode.Integrated;
                myPool.Enable32BitAppOnWin64 = true;
                myPool.ProcessModel.IdentityType = Microsoft.Web.Administration.ProcessModelIdentityType.LocalSystem;


                Microsoft.Web.Administration.Application farWebApp = GetApplication(mySite);
                // The root application is created only when no application already maps to the
                // main web site path. It is bound to the wakeup pool and gets a "/" virtual
                // directory for that path.
                if (farWebApp == null)
                {
                    farWebApp = mySite.Applications.CreateElement();
                    farWebApp.SetAttributeValue("path", "/");
                    farWebApp.SetAttributeValue("applicationPool", "ObvilixWakeupApiService");
                    mySite.Applications.Add(farWebApp);

                    //create new virtual directory.
                    CreateVirtDir(farWebApp, "", Obvilix.Server.Common.ServerConstants.WebSitePhysicalPath);
                }

                //create new WOL application.
                Microsoft.Web.Administration.Application farWolApp = CreateApp(mySite, "WakeupApi", "ObvilixWakeupApiService");
                //create virtual directory.
                CreateVirtDir(farWolApp, "", Obvilix.Server.Common.ServerConstants.FarWebWOLServiceDirectoryPhysicalPath);


                // A binding is added only to a site created in this call; an existing site keeps
                // its current bindings and port.
                if (webSiteExists == false)
                {
                    CreateBinding(mySite, "http", "*", m_PortNumber.ToString(), "");
                }

                sm.CommitChanges();


            }
            catch (Exception e)
            {
                m_Tracer.Error(e);
                // Every failure, whether from IIS access, ID allocation or the commit, reaches
                // callers as an ApplicationException carrying the original message after a fixed
                // prefix.
                throw new ApplicationException("The new Web Site can't be created. " + e.Message);
            }
        }

        /// <summary>
        /// Creates an application and returns it.
        /// If the application already exists in the application pool it returns the existing application.
        /// </summary>
        /// <param name="mySite">The site.</param>
        /// <param name="appAlias">The application alias.</param>
        /// <param name="appPool">The application pool name.</param>
        protected Microsoft.Web.Administration.Application CreateApp(Microsoft.Web.Administration.Site mySite, string appAlias, string appPool)
        {
            // Looks up the application by its exact path "/" + appAlias. For example, "WakeupApi"
            // gives "/WakeupApi". If one exists it is returned unchanged, even when it uses a
            // different pool than appPool.
            Microsoft.Web.Administration.Application myApp = null;
            bool appExists = false;
            foreach (Microsoft.Web.Administration.Application currApp in mySite.Applications)
            {
                if (currApp.Path.Equals("/" + appAlias))
                {
                    appExists = true;
                    myApp = currApp;
                    break;
                }
            }
            if (!appExists)
            {
                // The new element is added to the site's collection but is saved only when the
                // caller commits.
                myApp = mySite.Applications.CreateElement();
                myApp.SetAttributeValue("path", "/" + appAlias);
                myApp.SetAttributeValue("applicationPool", appPool);
                mySite.Applications.Add(myApp);

            }
            
            return myApp;
        }

        /// <summary>
        /// Creates the virt dir.
        /// </summary>
        /// <param name="app">The application.</param>
        /// <param name="directoryAlias">The directory alias.</param>
        /// <param name="directoryPhysicalPath">The directory physical path.</param>
        protected Microsoft.Web.Administration.VirtualDirectory CreateVirtDir(Microsoft.Web.Administration.Application app, string directoryAlias, string directoryPhysicalPath)
        {
            // A directory counts as existing when its physical path matches exactly, whatever its
            // alias. Matching is case-sensitive string equality, so paths that differ only in case
            // or a trailing backslash are added again.
            Microsoft.Web.Administration.VirtualDirectory myDir = null ;
            bool dirExists = false;
            foreach(Microsoft.Web.Administration.VirtualDirectory currDir in app.VirtualDirectories)
            {
                if (currDir.PhysicalPath.Equals(directoryPhysicalPath))
                {
                    dirExists = true;
                    myDir = currDir;
                    break;
                }
            }
            

            if (!dirExists)
            {
                myDir = app.VirtualDirectories.CreateElement();
                // The virtual path is "/" + alias, so an empty alias gives "/", the application's
                // root directory.
                myDir.SetAttributeValue("path", "/" + directoryAlias);
                myDir.SetAttributeValue("physicalPath", directoryPhysicalPath);
                app.VirtualDirectories.Add(myDir);
            }
            return myDir;
        }

        /// <summary>
        /// Creates the binding.
        /// </summary>
        /// <param name="mySite">My site.</param>
        /// <param name="bindingProtocol">The binding protocol.</param>
        /// <param name="bindingIPAddr">The binding ip addr.</param>
        /// <param name="bindingPortNumber">The binding port number.</param>
        /// <param name="hostName">Name of the host.</param>
        protected Microsoft.Web.Administration.Binding CreateBinding(Microsoft.Web.Administration.Site mySite, string bindingProtocol, string bindingIPAddr, string bindingPortNumber, string hostName)
        {
            // Builds IIS bindingInformation as "address:port:host"; for example "*", "8080" and ""
            // give "*:8080:". No check is made for an existing binding with the same value.
            string endString = bindingIPAddr + ":" + bindingPortNumber + ":" + hostName;
            Microsoft.Web.Administration.Binding myBinding = mySite.Bindings.CreateElement();
            myBinding.SetAttributeValue("protocol", bindingProtocol);
            myBinding.SetAttributeValue("bindingInformation", endString);
            mySite.Bindings.Add(myBinding);
            return myBinding;
        }

        /// <summary>
        /// Gets the default web site name protocol port.
        /// </summary>
        /// <param name="defaultWebSite">The default web site.</param>
        /// <param name="defaultProtocol">The default protocol.</param>
        /// <param name="defaultPortNumber">The default port number.</param>
        protected void GetDefaultWebSiteNameProtocolPort(out string defaultWebSite, out string defaultProtocol, out string defaultPortNumber)
        {
            // All three outputs stay null unless a site named exactly "Default Web Site" is found.
            // Protocol and port also stay null if that site has no HTTP binding.
            defaultWebSite = null;
            defaultPortNumber = null;
            defaultProtocol = null;

            ServerManager sm = new Microsoft.Web.Administration.ServerManager();
            // Reads the raw applicationHost sites section rather than sm.Sites, walking
            // configuration elements by attribute name.
            Configuration config = sm.GetApplicationHostConfiguration();

            ConfigurationSection sitesSection = config.GetSection("system.applicationHost/sites");
            ConfigurationElementCollection sitesCollection = sitesSection.GetCollection();
            foreach (ConfigurationElement siteElement in sitesCollection)
            {
                string name = siteElement.GetAttributeValue("name").ToString();
                {
                    if (name == "Default Web Site")
                    {
                        defaultWebSite = name;
                        // Get bindings
                        ConfigurationElementCollection bindingCollection = siteElement.GetCollection("bindings");
                        foreach (ConfigurationElement bindingElement in bindingCollection)
                        {
                            string protocol = bindingElement.GetAttributeValue("protocol").ToString();
                            // Protocol matching ignores case, and the first HTTP binding found
                            // wins.
                            if (protocol.Equals("http", StringComparison.CurrentCultureIgnoreCase))
                            {
                                defaultProtocol = protocol;
                                // The value stored here is the whole bindingInformation string,
                                // for example "*:80:", not only the number.
                                defaultPortNumber = bindingElement.GetAttributeValue("bindingInformation").ToString();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first free ID in Web Sites.
        /// </summary>
        protected long GetFreeWebSiteID()
        {
            // Searches IDs 100 to 10000 inclusive and returns the first one not used by a saved
            // site. For example, with used IDs 1, 100 and 101 it returns 102. If all 9901
            // candidates are taken, it traces and throws ApplicationException.
            long minSiteID = 100;

            List<long> usedIds = new List<long>();

            ServerManager sm = new Microsoft.Web.Administration.ServerManager();
            SiteCollection mySites = sm.Sites;

            foreach (Site mySite in mySites)
            {
                usedIds.Add(mySite.Id);
            }

            for (long id = minSiteID; id <= 10000; id++)
            {
                // Exists scans the whole list for each candidate, so the cost grows with the
                // number of sites times the number of taken IDs.
                if (!usedIds.Exists(i => id == i))
                {
                    return id;
                }
            }

            m_Tracer.Error("No web site ID is available.");
            throw new ApplicationException("No web site ID is available.");
        }

        /// <summary>
        /// Checks whether the WOL web site is created or not.
        /// </summary>
        /// <param name="webSiteName">Name of the web site.</param>
        public static bool IsWolWebSiteCreated(string webSiteName)
        {
            try
            {            
                ServerManager sm = new Microsoft.Web.Administration.ServerManager();                
                var myWebSite = sm.Sites[webSiteName];
                // A missing site name makes the indexer yield null, which is reported as false
                // rather than thrown.
                return (myWebSite == null ? false : true);
            }
            catch (FileNotFoundException fnfe)
            {
                Obvilix.Console.Common.Tracing m_Tracer = new Obvilix.Console.Common.Tracing("ConsoleSnapin", "WolSiteManager");
                m_Tracer.Error("In IsWolWebSiteCreated()", fnfe);
                // A FileNotFoundException, such as when the IIS configuration cannot be found, is
                // rethrown as a new FileNotFoundException with the same message. Any other
                // exception becomes an ApplicationException.
                throw new FileNotFoundException(fnfe.Message);
            }
            catch (Exception ex)
            {
                Obvilix.Console.Common.Tracing m_Tracer = new Obvilix.Console.Common.Tracing("ConsoleSnapin", "WolSiteManager");
                m_Tracer.Error("In IsWolWebSiteCreated()", ex);
                throw new ApplicationException(ex.Message);                
            }
        }

        /// <summary>
        /// Copies the service files from source to target path.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="destinationPath">The destination path.</param>
        /// <returns>resut</returns>
        public static bool CopyWebService(string sourcePath, string destinationPath)
        {
            try
            {
                if (!Directory.Exists(sourcePath))
                {
                    // A missing source folder is thrown here and caught by the handler below, so
                    // the caller gets false.
                    throw new ArgumentException();
                }

                //we need to create same folders structure, but under another parent folder
                int sourceStartIndex = sourcePath.IndexOf("\\WakeupApi");

                // An explicit stack walks the tree depth first without recursion. The capacity of
                // 20 is only the starting size.
                Stack<string> folders = new Stack<string>(20);

                folders.Push(sourcePath);
                //each iteration is catching files and sub directories in the top folder of the stack
                while (folders.Count > 0)
                {
                    var folderPath = folders.Pop();
                    var createPath = destinationPath + folderPath.Remove(0, sourceStartIndex);

                    // CreateDirectory also creates missing parents and does nothing if the folder
                    // already exists.
                    Directory.CreateDirectory(createPath);

                    //copy all files in current folder
                    string[] files = Directory.GetFiles(folderPath);
                    foreach (var filePath in files)
                    {
                        FileInfo myFileInfo = new FileInfo(filePath);
                        // File.Copy is called without overwrite, so a file already at the target
                        // throws. The walk then stops with the folders handled so far already
                        // copied, and the method returns false.
                        File.Copy(myFileInfo.FullName, createPath + "\\" + myFileInfo.Name);
                    }

                    //add all sub directories in current folder
                    string[] myFolders = Directory.GetDirectories(folderPath);
                    foreach (var fPath in myFolders)
                    {
                        folders.Push(fPath);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is traced and turned into false, and files copied before it are left
                // in place.
                Obvilix.Console.Common.Tracing m_Tracer = new Obvilix.Console.Common.Tracing("ConsoleSnapin", "OpenWolServiceManager");
                m_Tracer.Error("In CopyWebService()", ex);
                return false;
            }

        }

        /// <summary>
        /// Determines whether the specified port is available.
        /// </summary>
        /// <param name="portNumber">The port number.</param>
        /// <returns>The port availability status</returns>
        public static bool IsPortAvailable(int portNumber)
        {
            var usedPorts = GetUsedPorts();

            // Compares the port text, with case ignored, against every collected entry. The list
            // comes from IIS bindings plus active TCP and UDP listeners.
            bool isUsed = usedPorts.Exists(port => 0 == string.Compare(port, portNumber.ToString(), true));
            if (!isUsed)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Checks the assembly is installed. If not return false
        /// </summary>
        public static bool IISAssemblyIsLoaded()
        {
            if (!IsAssemblyInstalled("Microsoft.Web.Administration, Version=7.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether assembly is installed in GAC or not.
        /// </summary>
        /// <param name="assemblyString">The assembly string.</param>
        private static bool IsAssemblyInstalled(string assemblyString)
        {
            AppDomain testDomain = null;
            try
            {
                // The load is tried in a separate AppDomain, and the finally block unloads that
                // domain whether the load succeeds or fails.
                testDomain = AppDomain.CreateDomain("TestDomain");
                testDomain.Load(assemblyString);
                return true;
            }
            catch (Exception)
            {
                // Any load failure, not only a missing assembly, is reported as false.
                return false;
            }
            finally
            {
                if (testDomain != null)
                    AppDomain.Unload(testDomain);
            }
        }

        /// <summary>
        /// Gets the used ports.
        /// </summary>
        /// <returns>The used ports.</returns>
        private static List<string> GetUsedPorts()
        {
            List<string> usedPorts = new List<string>();

            try
            {
                ServerManager sm = new Microsoft.Web.Administration.ServerManager();
                SiteCollection mySites = sm.Sites;
                foreach (Site mySite in mySites)
                {
                    BindingCollection myBindings = mySite.Bindings;
                    foreach (Binding myBinding in myBindings)
                    {
                        string bindingStr = myBinding.BindingInformation;
                        // Picks the port out of "address:port:host" values with exactly two
                        // colons; for example "*:80:" yields "80". Bindings with more colons, such
                        // as IPv6 addresses, do not match and add nothing.
                        Regex regex = new Regex(@"^[^:]*:(\d+):[^:]*$");
                        MatchCollection matches = regex.Matches(bindingStr);

                        foreach (Match match in matches)
                        {
                            string portNumber = match.Groups[1].Value;
                            usedPorts.Add(portNumber);
                        }
                    }
                }

                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                // Adds ports that have active listeners on this machine, so a port in use by a
                // process outside IIS also counts as taken. Duplicates are kept, which does not
                // affect the Exists check in IsPortAvailable.
                System.Net.IPEndPoint[] listeners = properties.GetActiveTcpListeners();
                foreach (System.Net.IPEndPoint listener in listeners)
                {
                    usedPorts.Add(listener.Port.ToString());
                }

                System.Net.IPEndPoint[] listenerUdps = properties.GetActiveUdpListeners();
                foreach (System.Net.IPEndPoint listenerUdp in listenerUdps)
                {
                    usedPorts.Add(listenerUdp.Port.ToString());
                }

                return usedPorts;
            }
            catch (Exception ex)
            {
                Obvilix.Console.Common.Tracing m_Tracer = new Obvilix.Console.Common.Tracing("ConsoleSnapin", "WolSiteManager");
                m_Tracer.Error("In GetUsedPorts()", ex);
                // On failure the ports collected so far are returned, so a port may look free only
                // because collection stopped early.
                return usedPorts;
            }
        }

        /// <summary>
        /// Turns the /WakeupApi application off by clearing its enabled protocols, or on by setting
        /// them to "http". Returns true only after a successful commit. A missing site or
        /// application, or any exception, gives false.
        /// </summary>
        public bool EnableWakeupApiService(bool enable)
        {
            try
            {
                ServerManager sm = new Microsoft.Web.Administration.ServerManager();                
                var iisSite = sm.Sites[Obvilix.Server.Common.ServerConfig.Instance.WebConsole.SiteName];

                if (iisSite != null)
                {
                    Microsoft.Web.Administration.Application myApp = null;

                    myApp = iisSite.Applications["/WakeupApi"];

                    if (myApp != null)
                    {
                        if (!enable)
                        {
                            m_Tracer.Trace("Disabling http protocol for WakeupApiService");
                            // An empty EnabledProtocols leaves the application in place but stops
                            // IIS from serving it over any protocol.
                            myApp.EnabledProtocols = "";
                        }                           
                        else
                        {
                            m_Tracer.Trace("Enabling http protocol for WakeupApiService");                            
                            myApp.EnabledProtocols = "http";
                        }

                        m_Tracer.Trace("Going to commit changes");
                        sm.CommitChanges();
                        return true;
                    }
                    else
                    {
                        m_Tracer.Trace("Failed to get application 'WakeupApiService'");
                    }
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Exception in EnableWakeupApiService. Details: " + ex.Message);
                return false;
            }
            return false;
        }
    }
}
