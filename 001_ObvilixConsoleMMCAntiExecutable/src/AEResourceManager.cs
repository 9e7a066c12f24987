/*
 * Wraps one shared ResourceMgr behind static members, so any code can fetch icons, objects,
 * strings and culture data by key. Initialize builds the ResourceMgr from a resx root name and an
 * assembly and sets the init flag. Every other member passes that flag to the tracer's Assert and
 * then forwards to the ResourceMgr, so Initialize must be called first.
 */
using System;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Globalization;
using Obvilix.Console.Common ;


namespace Obvilix.Console.MMC.AntiExecutable
{
    public static class AEResourceManager
    {
        #region Members

        /// <summary>
        /// Stays false until Initialize runs; every accessor reports through the tracer when it is
        /// still false.
        /// </summary>
        static bool m_bInitDone = false;
        static ResourceMgr m_resourceMgr = null;
        static Tracing m_tracer = new Tracing("AntiExecutableLoadin", "AEResourceManager");

        static public Icon GetIcon(string key)
        {
            m_tracer.Assert(m_bInitDone);

            return m_resourceMgr.GetIcon(key);
        }

        static public object GetObject(string key)
        {
            m_tracer.Assert(m_bInitDone);

            return m_resourceMgr.GetObject(key);
        }

        static public string GetString(string key)
        {
            m_tracer.Assert(m_bInitDone);

            return m_resourceMgr.GetString(key);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calling it again replaces the shared ResourceMgr, so later lookups use the new root name
        /// and assembly.
        /// </summary>
        static public void Initialize(string resxRootName, Assembly assembly)
        {
            m_resourceMgr = new ResourceMgr(resxRootName, assembly, m_tracer);
            m_bInitDone = true;
        }

        static public void PrepareLanguageDependentFiles()
        {
            m_tracer.Assert(m_bInitDone);

            // Forwards a fixed identifier string unchanged to the ResourceMgr.
            m_resourceMgr.PrepareLanguageDependentFiles("{9293BB98-19AE-4f5a-81CE-80D3D000B20C}");
        }

        #endregion

        #region Properties

        static public string CultureName
        {
            get
            {
                m_tracer.Assert(m_bInitDone);

                return m_resourceMgr.CultureName;
            }
        }

        static public CultureInfo CurrCulture
        {
            get
            {
                m_tracer.Assert(m_bInitDone);

                return m_resourceMgr.CurrCulture;
            }
        }

        static public string TwoLetterLanguageName
        {
            get 
            {
                m_tracer.Assert(m_bInitDone);

                return m_resourceMgr.TwoLetterLanguageName;
            }
        }

        #endregion
    }
}
