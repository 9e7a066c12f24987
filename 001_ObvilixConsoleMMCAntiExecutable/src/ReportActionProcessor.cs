using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security;
using System.Text;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Collects one workstation's part of an Anti-Executable report from the reporting database:
    /// the AESQLQueryConstant query of the requested report type over the period, one
    /// LOGRECORD element per row (an element per column) inside the workstation's ReportItem,
    /// which ServerBasedAEReport writes into the report XML.
    /// </summary>
    internal class ReportActionProcessor : ActionProcessor
    {
        private ActionId m_thisActionId;
        private Tracing m_tracer;
        private ICoreServer m_coreServer;

        public ReportActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer) : base(wmiHelper)
        {
            m_tracer = new Tracing("AntiExecutableLoadin", "ReportActionProcessor");
            m_thisActionId = actionId;
            m_coreServer = i_coreServer;
        }

        private static string GetQuery(ActionId reportType)
        {
            if (AELoadinConstants.TEMReportActionId.Equals(reportType))
            {
                return AESQLQueryConstant.aeWksTEMReport;
            }
            if (AELoadinConstants.LocalControlListReportActionId.Equals(reportType))
            {
                return AESQLQueryConstant.aeWksLCLReportQuery;
            }
            if (AELoadinConstants.MostViolatedProgReportActionId.Equals(reportType))
            {
                return AESQLQueryConstant.aeWksMVPQuery;
            }
            if (AELoadinConstants.MostViolatedMachineReportActionId.Equals(reportType))
            {
                return AESQLQueryConstant.aeWksMVMReportQuery;
            }
            return AESQLQueryConstant.aeWksActivityReport;
        }

        public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
        {
            ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;
            ReportActionParams param = threadProcInfo.TaskActionParams as ReportActionParams;
            if (param == null || m_coreServer == null)
            {
                threadProcInfo.Done(new AELoadinActionResult(EAELoadinActionFailureCode.failed));
                return;
            }

            GetReportActionResult result = new GetReportActionResult(EAELoadinActionFailureCode.no_failure);
            try
            {
                // The queries take their values through string.Format; the names of SQL
                // parameters go in their place.
                string sql = string.Format(GetQuery(param.ReportType ?? param.ActionId), "@wksId", "@from", "@to");
                StringBuilder item = new StringBuilder();
                item.Append("<ReportItem><WORKSTATIONID>").Append(SecurityElement.Escape(threadProcInfo.WorkstationId.ToString())).Append("</WORKSTATIONID><LOGDETAILS>");
                using (SqlConnection connection = new SqlConnection(m_coreServer.RDBConnectionString))
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.Parameters.AddWithValue("@wksId", threadProcInfo.WorkstationId.ToString());
                    command.Parameters.AddWithValue("@from", param.DateFrom);
                    command.Parameters.AddWithValue("@to", param.DateTo);
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            item.Append("<LOGRECORD>");
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                string name = reader.GetName(i).ToUpperInvariant();
                                object value = reader.GetValue(i);
                                string text = value is DBNull ? string.Empty
                                            : value is DateTime ? ((DateTime)value).ToString("o") : value.ToString();
                                item.Append('<').Append(name).Append('>').Append(SecurityElement.Escape(text)).Append("</").Append(name).Append('>');
                            }
                            item.Append("</LOGRECORD>");
                        }
                    }
                }
                item.Append("</LOGDETAILS></ReportItem>");
                ReportData data = new ReportData();
                data.reportItemList.Add(item.ToString());
                result.ReportItemList.Add(data);
                threadProcInfo.Done(result);
            }
            catch (Exception ex)
            {
                m_tracer.Trace("ReportActionProcessor failed for " + threadProcInfo.WorkstationId + ": " + ex.Message);
                threadProcInfo.Done(new AELoadinActionResult(EAELoadinActionFailureCode.failed));
            }
        }

        public override ActionId ActionId
        {
            get { return m_thisActionId; }
        }
    }
}
