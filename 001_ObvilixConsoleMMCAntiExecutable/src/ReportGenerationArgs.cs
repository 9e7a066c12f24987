/*
 * Holds the parameters for one report run: the date range, report id, name and info, workstation
 * list and count, XSLT path, report type and IdentiFile website. The class is marked Serializable
 * so it can be serialized as a whole. The date, id, name and info values are public fields that
 * are also wrapped by properties, so either way reaches the same storage. The workstation count
 * starts at 0 and the website at an empty string. The other fields start unset until a caller
 * assigns them.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable()]
    class ReportGenerationArgs
    {
        public DateTime                             m_dtFrom;
        public DateTime                             m_dtTo;
        public ReportId                             m_reportId;
        public string                               m_reportName;
        public ReportInfo                           m_reportInfo;
        /// <summary>
        /// This list has no property wrapper and starts null until it is assigned.
        /// </summary>
        public List<WorkstationInfo>                workstations;

        private ActionId                            m_reportType;
        private int                                 m_iNoOfWks          = 0;
        private string                              m_strXsltFilePath;
        private string                              m_strIdentiFileWebsite = "";
        public string XsltFilePath
        {
            get
            {
                return m_strXsltFilePath;
            }
            set
            {
                m_strXsltFilePath = value;
            }
        }
        public int NumOfWks
        {
            get
            {
                return m_iNoOfWks;
            }
            set
            {
                m_iNoOfWks = value;
            }
        }
        
        public DateTime DateFrom
        {
            get 
            {
                return m_dtFrom;
            }
            set 
            {
                m_dtFrom = value;
            }
        }
        
        public DateTime DateTo
        {
            get 
            {
                return m_dtTo;
            }
            set 
            {
                m_dtTo = value;
            }
        }
        public ReportId ReportId
        {
            get
            {
                return m_reportId;
            }
            set
            {
                m_reportId = value;
            }
        }
        public string ReportName
        {
            get
            {
                return m_reportName;
            }
            set
            {
                m_reportName = value;
            }
        }
        public ReportInfo ReportInfo
        {
            get
            {
                return m_reportInfo;
            }
            set
            {
                m_reportInfo = value;
            }
        }
        public ActionId ReportsType
        {
            get
            {
                return m_reportType;
            }
            set
            {
                m_reportType = value;
            }
        }
        public string IdentiFileWebsite
        {
            get
            {
                return m_strIdentiFileWebsite;
            }
            set
            {
                m_strIdentiFileWebsite = value;
            }
        }
    }
}
