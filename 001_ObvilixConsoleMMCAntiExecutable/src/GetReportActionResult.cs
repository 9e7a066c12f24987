/*
 * Load-in result that carries a list of report entries alongside the result code.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable()]
    public class GetReportActionResult : AELoadinActionResult
    {
        private List<ReportData> m_ReportItemList;

        public GetReportActionResult(GetReportActionResult src)
            : base(src)
        {
            // Only the list reference is copied, so a clone and its source share one list, and
            // edits through either show in both.
            m_ReportItemList = src.m_ReportItemList;
        }

        public GetReportActionResult(EAELoadinActionFailureCode resultCode)
            : base(resultCode)
        {
            // Starts with an empty list, so the property is not null unless the setter assigns
            // null.
            m_ReportItemList = new List<ReportData>();
        }

        public override Obvilix.Console.SDK.TaskActionResult Clone()
        { return new GetReportActionResult( this ); }
        
        public List<ReportData> ReportItemList
        {
            get
            {
                return m_ReportItemList;
            }
            set
            {
                m_ReportItemList = value;
            }
        }

    }
}
