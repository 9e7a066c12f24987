/*
 * Puts one ResourceMgr behind static methods, so console code can fetch localized strings, icons
 * and objects, and read the current culture, without holding an instance. Initialize must run once
 * before any member other than InitializeDone. It builds the manager from the given resx root name
 * and assembly, logs the chosen culture, and only then sets the done flag. Every other member
 * checks that flag through the shared tracer and then forwards the call. The two file-maintenance
 * calls also pass the console's MMC snap-in GUID.
 */
using System;
using System.Text;
using System.Drawing;
using Resx = System.Resources;

namespace Obvilix.Console.Common
{
    public static class ConsoleResourceMgr
    {
        private static Tracing m_tracer = new Tracing("CoreConsole", "ConsoleCommon");
        private static ResourceMgr m_resourceMgr = null;
        /// <summary>
        /// Set only at the end of Initialize, so the flag stays false if the ResourceMgr
        /// constructor throws. A call made before initialization finds m_resourceMgr null and
        /// throws NullReferenceException, unless the assertion stops it first.
        /// </summary>
        private static bool m_bInitDone = false;

        public static System.Globalization.CultureInfo CurrCulture
        {
            get
            {
                m_tracer.Assert(m_bInitDone, "CurrCulture, m_bInitDone");
                return m_resourceMgr.CurrCulture;
            }
        }

        public static string CultureName
        {
            get
            {
                m_tracer.Assert(m_bInitDone, "CultureName, m_bInitDone");
                return m_resourceMgr.CultureName;
            }
        }

        public static string TwoLetterLanguageName
        {
            get
            {
                m_tracer.Assert(m_bInitDone, "TwoLetterLanguageName, m_bInitDone");
                return m_resourceMgr.TwoLetterLanguageName;
            }
        }

        public static bool InitializeDone
        {
            get
            {
                return m_bInitDone;
            }
        }

        public static void Initialize(string resxRootName, System.Reflection.Assembly assembly)
        {
            m_tracer.Assert(!m_bInitDone, "Initialize(), !m_bInitDone");

            m_resourceMgr = new ResourceMgr(resxRootName, assembly, m_tracer);

            m_tracer.Trace(string.Format("Initialized ConsoleResourceMgr with culture: {0}, info: {1}, language: {2}", m_resourceMgr.CultureName, m_resourceMgr.CurrCulture, m_resourceMgr.TwoLetterLanguageName));

            m_bInitDone = true;
        }

        public static string GetString(string key)
        {
            m_tracer.Assert(m_bInitDone, "GetString(), m_bInitDone");

            return m_resourceMgr.GetString(key);
        }

        public static Icon GetIcon(string key)
        {
            m_tracer.Assert(m_bInitDone, "GetIcon(), m_bInitDone");

            return m_resourceMgr.GetIcon(key);
        }

        public static object GetObject(string key)
        {
            m_tracer.Assert(m_bInitDone, "GetObject(), m_bInitDone");

            return m_resourceMgr.GetObject(key);
        }

        public static void PrepareLanguageDependentFiles()
        {
            m_tracer.Assert(m_bInitDone, "PrepareLanguageDependentFiles(), m_bInitDone");

            m_resourceMgr.PrepareLanguageDependentFiles(ConsoleConstants.mmcSnapinGuidForConsole);
        }

        public static void DeleteMuiCacheEntries()
        {
            m_tracer.Assert(m_bInitDone, "in DeleteMuiCacheEntries() m_bInitDone");

            m_resourceMgr.DeleteMuiCacheEntries(ConsoleConstants.mmcSnapinGuidForConsole);
        }
    }
}
