/*
 * Runs loadins on the server and also serves them to consoles through ILoadinManagerContract. As
 * CreateLoadins builds each loadin, this class obtains an action handler for it, either the loadin
 * object itself or one created from its action handler DLL. The handler is stored by product ID
 * for GetActionHandler. The contract methods describe the installed loadins and list every file
 * under each loadin's DLL folder and its action handler folder. They also open a file for download
 * once its path is confirmed to stay inside one of those folders.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.IO;
using SDK = Obvilix.Console.SDK;

namespace Obvilix.Common.Loadins
{
    /// <summary>
    /// A single shared instance serves calls concurrently without a synchronization context, so the
    /// contract methods can read LoadinInfo from several threads at once.
    /// </summary>
    [ServiceBehavior (UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LoadinManagerServer : LoadinManagerBase, ILoadinManagerContract
    {
        protected Dictionary<ProductId, IActionHandler> ActionHandlerMap {
            get;
            set;
        }

        public List<IActionHandler>  ActionHandlers {
            get;
            set;
        }

        public IActionHandler CoreActionHandler {
            get;
            set;
        }

        public LoadinManagerServer (ICoreServer console) : base (console)
        {
            ActionHandlers = new List<IActionHandler> ();
            ActionHandlerMap = new Dictionary<ProductId, IActionHandler> ();
        }

        /// <summary>
        /// Throws ConsoleException rather than returning null when the product has no handler.
        /// </summary>
        public IActionHandler GetActionHandler (SDK.Loadin loadin)
        {
            IActionHandler actionHandler;
            if (!ActionHandlerMap.TryGetValue (loadin.ProductInfo.ProductId, out actionHandler)) {
                throw new ConsoleException ("Cannot find action handler for loadin: " + loadin.ProductInfo.DisplayName);
            }
            return actionHandler;
        }

        #region ILoadinManagerContract Members

        public List<Obvilix.Common.Services.LoadinDescription> GetInstalledLoadins ()
        {
            List<Obvilix.Common.Services.LoadinDescription> loadins = new List<Obvilix.Common.Services.LoadinDescription> ();
            foreach (LoadinInfo info in this.LoadinInfo) {
                // Returns new LoadinInfo instances built from each record's description part, not
                // the stored records themselves.
                loadins.Add (new LoadinInfo ((Obvilix.Common.Services.LoadinDescription)info));
            }
            return loadins;
        }

        public List<Obvilix.Common.Services.LoadinFileInfo> GetLoadinFiles (Obvilix.Common.Services.LoadinDescription loadin, string twoLetterLanguage)
        {
            List<Obvilix.Common.Services.LoadinFileInfo> files = new List<Obvilix.Common.Services.LoadinFileInfo> ();

            try {
                LoadinInfo resultInfo = FindLoadinInfo (loadin.ProductId);

                // We need to walk each directory to get all the files
                DirectoryInfo directoryInfo = new DirectoryInfo (Path.GetDirectoryName (resultInfo.LoadinDllPath));
                // Every file under the DLL folder is listed with its path relative to that folder,
                // starting at a single separator. The last argument marks these files as not
                // belonging to the action handler folder.
                AddAllFiles (resultInfo, directoryInfo, Path.DirectorySeparatorChar.ToString (), files, false);


                // Special case: this happens if the loadin and the action handler are in different dll's and within different directories
                if (resultInfo.LoadinDllPath != resultInfo.ActionHandlerDllPath) {
                    directoryInfo = new DirectoryInfo (Path.GetDirectoryName (resultInfo.ActionHandlerDllPath));
                    AddAllFiles (resultInfo, directoryInfo, Path.DirectorySeparatorChar.ToString (), files, true);
                }

            } catch (ConsoleException exception) {
                Tracer.Error ("Error while retrieving list of files for loadin: " + loadin.DisplayName, exception);
                // A null list tells the console that the file list could not be retrieved, and the
                // console then logs and skips that loadin.
                files = null;
            }

            return files;
        }

        /// <summary>
        /// Returns null when the file is missing or lies outside the loadin's folders. The caller
        /// disposes the opened stream, as DownloadFile does.
        /// </summary>
        public Stream DownloadLoadinFile (Obvilix.Common.Services.LoadinFileInfo fileInfo)
        {
            Stream result = null;
            FileInfo file = GetFileInfo (fileInfo);

            if (file == null) {
                Tracer.Error ("Cannot find file: " + fileInfo.FullName + " for loadin: " + fileInfo.Loadin.DisplayName);
            } else {
                result = file.OpenRead ();
            }

            return result;
        }

        #endregion

        protected override SDK.Loadin CreateAndAddLoadin (LoadinInfo loadin, System.Globalization.CultureInfo culture, bool allowUI)
        {
            // The base call comes first, so the loadin and CoreLoadin are set before the handler
            // is obtained. A later loadin with the same product ID replaces the map entry, but
            // both handlers stay in ActionHandlers.
            SDK.Loadin newLoadin = base.CreateAndAddLoadin (loadin, culture, allowUI);

            Tracer.Trace (string.Format ("Creating instance of IActionHandler from: {0}", loadin.ActionHandlerDllPath));
            IActionHandler actionHandler = GetActionHandler (loadin, newLoadin);

            if (loadin.IsCoreLoadin) {
                CoreActionHandler = actionHandler;
            }

            ActionHandlers.Add (actionHandler);
            ActionHandlerMap [newLoadin.ProductInfo.ProductId] = actionHandler;

            return newLoadin;
        }

        /// <summary>
        /// Initializes in the current order of Loadins, which after CreateLoadins has the core
        /// loadin first.
        /// </summary>
        public void InitializeLoadins (ICoreServer coreServer)
        {
            foreach (SDK.Loadin loadin in this.Loadins) {
                Tracer.Trace (string.Format ("Initializing Loadin: {0}", loadin.ProductInfo.DisplayName));
                loadin.Initialize (coreServer);
            }
        }

        /// <summary>
        /// Searches the loadin DLL folder first and then the action handler folder, so if a
        /// relative name exists in both, the first folder wins.
        /// </summary>
        private FileInfo GetFileInfo (Obvilix.Common.Services.LoadinFileInfo fileInfo)
        {
            LoadinInfo loadinInfo = FindLoadinInfo (fileInfo.Loadin.ProductId);
            FileInfo info = GetFileInDirectory (Path.GetDirectoryName (loadinInfo.LoadinDllPath), fileInfo.FullName);

            if (info == null || !info.Exists) {
                info = GetFileInDirectory (Path.GetDirectoryName (loadinInfo.ActionHandlerDllPath), fileInfo.FullName);

                if (info == null || !info.Exists) {
                    Tracer.Trace ("Cannot find file: " + fileInfo.FullName + " for loadin: " + loadinInfo.DisplayName);
                    info = null;
                }
            }

            return info;
        }

        /// <summary>
        /// Returns null when the combined path resolves outside directory. For example, C:\L with
        /// \..\x.dll resolves to C:\x.dll and fails the prefix check against C:\L\. The trailing
        /// separator keeps C:\Lib from passing as inside C:\L.
        /// </summary>
        private static FileInfo GetFileInDirectory (string directory, string relativeName)
        {
            string basePath = Path.GetFullPath (directory);
            if (!basePath.EndsWith (Path.DirectorySeparatorChar.ToString ())) {
                basePath += Path.DirectorySeparatorChar;
            }

            FileInfo info = new FileInfo (directory + relativeName);
            if (!info.FullName.StartsWith (basePath, StringComparison.OrdinalIgnoreCase)) {
                return null;
            }

            return info;
        }

        private void AddAllFiles (LoadinInfo loadin, DirectoryInfo directoryInfo, string path, List<Obvilix.Common.Services.LoadinFileInfo> result, bool actionHandlerFile)
        {
            foreach (FileInfo fileInfo in directoryInfo.GetFiles()) {
                // Exact, case-sensitive comparison of full paths marks the loadin and action
                // handler DLLs as key files, and the console registers a LoadinInfo for each key
                // file.
                bool isKeyFile = ((fileInfo.FullName == loadin.ActionHandlerDllPath) || (fileInfo.FullName == loadin.LoadinDllPath));
                result.Add (new Obvilix.Common.Services.LoadinFileInfo (loadin, isKeyFile, actionHandlerFile, path, fileInfo));
            }

            foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories()) {
                AddAllFiles (loadin, subDirectory, path + Path.DirectorySeparatorChar + subDirectory.Name + Path.DirectorySeparatorChar, result, actionHandlerFile);
            }
        }

        /// <summary>
        /// Reuses the loadin object when its record says it also implements IActionHandler. The
        /// cast throws InvalidCastException if it does not.
        /// </summary>
        private IActionHandler GetActionHandler (LoadinInfo loadin, SDK.Loadin newLoadin)
        {
            if (loadin.LoadinAlsoImplementsIActionHandler) {
                return (IActionHandler)newLoadin;
            }
            return loadin.CreateActionHandlerObject ();
        }
    }
}
