/*
 * Carries the parameters of a report action, namely a report type and a from/to date range, under
 * the anti-executable report action id. Clone builds a new instance through the copy constructor,
 * which copies the base state and then these three fields, so the copy and the original can be
 * changed independently.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
	[Serializable]
	class ReportActionParams : TaskActionParams
	{
		ActionId                       m_reportType;
		
		DateTime				m_dtFrom;
		DateTime				m_dtTo;
		public ReportActionParams(ActionId i_reportType,
			DateTime i_dtFrom,
			DateTime i_dtTo)
			: base(AELoadinConstants.AEReportActionId)
		{
			m_reportType          = i_reportType;
			m_dtFrom              = i_dtFrom;
			m_dtTo                = i_dtTo;

		}
		public ReportActionParams(ReportActionParams src) : base(src)
		{
			m_reportType          = src.m_reportType;
			m_dtFrom              = src.m_dtFrom;
			m_dtTo                = src.m_dtTo;
		}

		public override TaskActionParams Clone()
		{
			return new ReportActionParams(this);
		}

		public ActionId ReportType
		{
			get { return m_reportType; }
			set { m_reportType = value; }
		}

		public DateTime DateFrom
		{
			get { return m_dtFrom; }
			set { m_dtFrom = value; }
		}

		public DateTime DateTo
		{
			get { return m_dtTo; }
			set { m_dtTo = value; }
		}
	}

}
