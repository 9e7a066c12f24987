/*
 * Holds one overall report's name, type, time window, creation time and list of ReportData
 * entries. The list is read and replaced through Reports, and the other fields are set directly.
 */
using Obvilix.Console.SDK;
using Microsoft.ManagementConsole;
using System;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    internal class OverallReportInfo
    {
        public string commentToGoInXml;

        internal System.DateTime creationDateTime = DateTime.MinValue;
        static readonly internal DateTime timeWindowEnd_Default = DateTime.MaxValue;
        static readonly internal DateTime timeWindowStart_Default = DateTime.MinValue;

        public System.Collections.Generic.List<ReportData> Reports
        {
            get
            {
                // Returns the held list itself, not a copy.
                return m_allReports;
            }
            set
            {
                // Locks on the list held before the swap, then replaces the reference with value.
                lock (m_allReports)
                    m_allReports = value;
            }
        }

        internal Obvilix.Console.SDK.ActionId m_reportType;
        internal string m_strIdentiFileWebsite = "";
        System.Collections.Generic.List<ReportData> m_allReports =
            new System.Collections.Generic.List<ReportData>();
        internal string reportName = "";
        /// <summary>
        /// The window defaults cover the whole DateTime range, starting at MinValue and ending at
        /// MaxValue until set.
        /// </summary>
        internal System.DateTime timeWindowEnd = timeWindowEnd_Default;
        internal System.DateTime timeWindowStart = timeWindowStart_Default;
        internal bool m_bLocalControlListReport = false; 
    }
}
