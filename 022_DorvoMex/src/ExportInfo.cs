/*
 * Serializable record of an export's version string and the zip entry names it held, written into
 * migration archives and checked on import.
 */
using System;
using System.Collections.ObjectModel;

namespace DorvoMex
{
    [Serializable]
    class ExportInfoBase
    {
        public String Version
        {
            get;
            set;
        }

        public ReadOnlyCollection<string> FilesList
        {
            get;
            set;
        }
    }

    [Serializable]
    class ExportInfo3 : ExportInfoBase
    {
    }
}
