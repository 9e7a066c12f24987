/*
 * Builds the list of LoadinInfo entries the console starts from: a built-in entry for the core
 * loadin first, then one entry per XML descriptor in the loadin XML directory naming the loadin
 * and action handler DLLs. PrepareLoadins then loads each listed DLL to find the loadin and action
 * handler types and the assembly version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Common.Loadins
{
    internal class LoadinInfoManager
    {
        /// <summary>
        /// The core loadin needs no descriptor: both DLL paths point at CoreLoadin.dll in the
        /// snap-in execution directory, and its version comes from the console assembly version.
        /// </summary>
        internal static LoadinInfo GenerateCoreLoadinInfo()
        {
            LoadinInfo info = new LoadinInfo();

            string sDllExecutionPath = ConsoleConstants.SnapinDllExecutionDir();
            string sDllPath = sDllExecutionPath + "CoreLoadin.dll";
            info.LoadinDllPath = sDllPath;
            info.ActionHandlerDllPath = sDllPath;
            info.SetProductId(ObvilixCoreConstants.CoreLoadinProductId);
            info.SetVersion(new Version(ConsoleConstants.AssemblyVersion));
            return info;
        }

        internal static List<LoadinInfo> ParseLoadinXmlFiles(ICoreConsole consoleForShowingDialogs)
        {
            Console.Common.Tracing s_Trace = new Console.Common.Tracing("CoreCommon", "LoadinInfo");
            CultureInfo cultureInfo = CultureInfo.InvariantCulture;

            List<LoadinInfo> resultList = new List<LoadinInfo>();
            // The core entry is always first in the list.
            resultList.Add(GenerateCoreLoadinInfo());
            // get array of files with .xml extension
            string[] files = null;
            try
            {
                files = Directory.GetFiles(ConsoleConstants.LoadinXmlDir, "*.xml");
            }
            catch (Exception e)
            {
                s_Trace.Warning("Got exception trying to list xml files in ParseLoadinXmlFiles(): " + e.Message);
                // If listing fails, an empty array is used, so only the core entry is returned.
                files = new string[0];
            }
            foreach (String file in files)
            {
                LoadinInfo li = new LoadinInfo();
                XmlTextReader reader = new XmlTextReader(file);
                reader.WhitespaceHandling = WhitespaceHandling.None;
                // With no resolver, external resources referenced by the descriptor are not
                // fetched.
                reader.XmlResolver = null;

                try
                {
                    // Every node is scanned and matched by element name; end elements are skipped
                    // because they share their start element's name.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement)
                            continue;

                        switch (reader.Name)
                        {
                            case "ObvilixCoreConsoleLoadin":
                                {
                                    reader.MoveToAttribute("filever");
                                    // The version is parsed with the invariant culture; e.g. "1.0"
                                    // passes, while "1.1" throws, is wrapped by the general catch
                                    // below and stops parsing all remaining files.
                                    float filever = Convert.ToSingle(reader.Value, cultureInfo);
                                    if (filever > 1f)
                                    {
                                        throw new Console.Common.ConsoleException("This console cannot handle load file versions greater than " + 1f.ToString());
                                    }

                                    break;
                                }
                            case "LoadinDll":
                                // The value attribute is taken as the DLL path exactly as written.
                                reader.MoveToAttribute("value");
                                string loadinDllPath = reader.Value;
                                li.LoadinDllPath = loadinDllPath;
                                break;
                            case "ActionHandlerDll":
                                reader.MoveToAttribute("value");
                                string actionDllPath = reader.Value;
                                li.ActionHandlerDllPath = actionDllPath;
                                break;
                        }
                    }
                    // only add LoadinInfo objects that were created without error
                    resultList.Add(li);
                }
                catch (FileNotFoundException fnfe)
                {
                    // A missing file is reported in a message box when a console was given,
                    // otherwise traced, and only this descriptor is skipped.
                    string msg = String.Format(ConsoleResourceMgr.GetString("tag_cs_loadin_dll_not_found"), fnfe.FileName);
                    string err = ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle");
                    if (consoleForShowingDialogs != null)
                        consoleForShowingDialogs.ShowMessageBox(msg, err, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    else
                        s_Trace.Error(msg, fnfe);
                }
                catch (TypeLoadException tle)
                {
                    string msg = String.Format("The following file contains the path to an invalid Loadin object: {0}. \r\n\r\nThe exceptions's message is: {1}", file, tle.Message);
                    s_Trace.Error(msg, tle);
                }
                catch (Exception e)
                {
                    // Any other failure is wrapped and rethrown, ending the parse for every
                    // remaining file.
                    throw new Obvilix.Console.Common.ConsoleException("See inner exception", e);
                }
            }

            return resultList;
        }

        internal static List<LoadinInfo> PrepareLoadins(ICoreConsole console, bool bCopyDllsLocally)
        {
            // The core entry goes through the same extraction, reading CoreLoadin.dll for both
            // types.
            List<LoadinInfo> loadinInfoList = ParseLoadinXmlFiles(console);

            foreach (LoadinInfo loadinInfo in loadinInfoList)
            {
                // Exceptions from loading either DLL propagate to the caller, stopping preparation
                // of the rest.
                loadinInfo.ExtractLoadinInfoFromDll();
                loadinInfo.ExtractActionInfoFromDll();
            }
            return loadinInfoList;
        }
    }
}
