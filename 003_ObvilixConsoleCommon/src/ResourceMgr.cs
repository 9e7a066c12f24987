using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

using Microsoft.Win32;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Reads one resource set (resxRootName, the base name of the .resources embedded in assembly)
    /// in the user interface culture current when it was made.
    /// </summary>
    public class ResourceMgr
    {
        private const string MuiCacheKey = "Software\\Classes\\Local Settings\\MuiCache";

        private ResourceManager m_resourceManager;
        private CultureInfo m_culture;
        private Tracing m_tracer;

        public ResourceMgr(string resxRootName, Assembly assembly, Tracing tracer)
        {
            m_tracer = tracer;
            m_resourceManager = new ResourceManager(resxRootName, assembly);
            m_culture = Thread.CurrentThread.CurrentUICulture;
        }

        public CultureInfo CurrCulture
        {
            get { return m_culture; }
        }

        public string CultureName
        {
            get { return m_culture.Name; }
        }

        public string TwoLetterLanguageName
        {
            get { return m_culture.TwoLetterISOLanguageName; }
        }

        /// <summary>
        /// A key the resources do not hold gives null, and a warning in the trace.
        /// </summary>
        public string GetString(string key)
        {
            string value = m_resourceManager.GetString(key, m_culture);
            if (value == null)
            {
                m_tracer.Warning("ResourceMgr: no string resource '{0}'", key);
            }
            return value;
        }

        public object GetObject(string key)
        {
            object value = m_resourceManager.GetObject(key, m_culture);
            if (value == null)
            {
                m_tracer.Warning("ResourceMgr: no resource '{0}'", key);
            }
            return value;
        }

        /// <summary>
        /// Icons may be kept as icons or as bitmaps; a bitmap is turned into an icon.
        /// </summary>
        public Icon GetIcon(string key)
        {
            object value = GetObject(key);
            Bitmap bitmap = value as Bitmap;
            if (bitmap != null)
            {
                return Icon.FromHandle(bitmap.GetHicon());
            }
            return value as Icon;
        }

        /// <summary>
        /// The shell caches the snap-in's display strings in the language they were first read
        /// in; dropping them makes MMC read them again in the current language.
        /// </summary>
        public void PrepareLanguageDependentFiles(string snapinGuid)
        {
            m_tracer.Trace("Preparing language dependent entries of {0} for culture {1}", snapinGuid, CultureName);
            DeleteMuiCacheEntries(snapinGuid);
        }

        /// <summary>
        /// Deletes every cached MUI string whose name holds the snap-in's guid.
        /// </summary>
        public void DeleteMuiCacheEntries(string snapinGuid)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(MuiCacheKey, true))
                {
                    if (key != null)
                    {
                        DeleteMuiCacheEntries(key, snapinGuid);
                    }
                }
            }
            catch (Exception ex)
            {
                m_tracer.Error(ex, "Cannot delete MUI cache entries");
            }
        }

        private void DeleteMuiCacheEntries(RegistryKey key, string snapinGuid)
        {
            foreach (string valueName in key.GetValueNames())
            {
                if (valueName.IndexOf(snapinGuid, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    m_tracer.Trace("Deleting MUI cache entry {0}", valueName);
                    key.DeleteValue(valueName, false);
                }
            }

            foreach (string subKeyName in key.GetSubKeyNames())
            {
                using (RegistryKey subKey = key.OpenSubKey(subKeyName, true))
                {
                    if (subKey != null)
                    {
                        DeleteMuiCacheEntries(subKey, snapinGuid);
                    }
                }
            }
        }
    }
}
