/*
 * Returns the machine names attached to one alert, read from a core table the caller names, whose
 * machine-name column is that table's name plus "_MachineName". QuoteIdentifier brackets both
 * names, and the alert id is bound as a parameter.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Text;
using Microsoft.SqlServer.Server;


public partial class StoredProcedures
{
	[SqlProcedure]
	public static void GetAlertMachineNames(SqlInt64 alertId, SqlString coreTableName)
	{
		// Example: coreTableName "Core" gives the column [Core_MachineName] on the table [Core].
		string Machine_NameColumn = coreTableName.ToString() + "_MachineName";
		StringBuilder STR_query = new StringBuilder();
		STR_query.AppendFormat("SELECT c.{0} as MachineName ", QuoteIdentifier(Machine_NameColumn));
		STR_query.AppendLine("FROM tbl_Alerts a INNER JOIN tbl_AlertMachines b ON a.AlertId = b.AlertId");
		STR_query.AppendFormat("INNER JOIN {0} c ON b.MachineId = c.MachineId ", QuoteIdentifier(coreTableName.ToString()));
		STR_query.Append("WHERE a.AlertId = @alertId");
		using (SqlConnection conn = new SqlConnection("context connection=true"))
		{
			try
			{
				SqlCommand cmd = CreateCommand(STR_query.ToString(), conn);
				cmd.Parameters.AddWithValue("@alertId", alertId);
				conn.Open();
				SqlContext.Pipe.ExecuteAndSend(cmd);
				conn.Close();
			}
			finally
			{
				if (conn.State == ConnectionState.Open)
				{
					conn.Close();
				}
			}
		}
	}
}
