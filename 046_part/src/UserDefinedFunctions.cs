/*
 * Two SQL Server CLR scalar functions: one looks up a product id by its GUID over the caller's
 * context connection, the other reports whether any address in a comma-separated list falls inside
 * an inclusive IPv4 range. The range check turns each address into a big-endian 32-bit unsigned
 * integer so that ordering is numeric. Results are 1 for a match and 0 otherwise.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Net;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;

public class UserDefinedFunctions
{
    [Microsoft.SqlServer.Server.SqlFunction(DataAccess = DataAccessKind.Read)]
    public static SqlInt32 GetProductIdFromProductGuid(SqlString productGuid)
    {
        using (SqlConnection connection = new SqlConnection("context connection=true"))
        {
            SqlCommand command = new SqlCommand();
            command.CommandTimeout = 60;
            command.Connection = connection;

            command.CommandText = "SELECT productId FROM tbl_Products WHERE ProductGuid=@productGuid";
            command.Parameters.AddWithValue("@productGuid", productGuid.ToString());

            connection.Open();
            object result = command.ExecuteScalar();
            // When no row matches, ExecuteScalar returns null and Convert.ToInt32 turns that into
            // 0.
            SqlInt32 returnResult = (SqlInt32)Convert.ToInt32(result);
            connection.Close();
            return returnResult;
        }
    }
    [Microsoft.SqlServer.Server.SqlFunction(DataAccess = DataAccessKind.None)]
    public static SqlInt32 IsInRange(SqlString ipAddresses, SqlString ipFrom, SqlString ipTo)
    {
        using (SqlConnection conn = new SqlConnection("context connection=true"))
        {
            // The bounds use Parse, so a malformed bound throws, while malformed list entries are
            // skipped below.
            byte[] ipFromByteArray = System.Net.IPAddress.Parse(ipFrom.ToString()).GetAddressBytes();
            byte[] ipToByteArray = System.Net.IPAddress.Parse(ipTo.ToString()).GetAddressBytes();

            uint tmpIpFrom = ((uint)ipFromByteArray[0]) << 24;
            tmpIpFrom += ((uint)ipFromByteArray[1]) << 16;
            tmpIpFrom += ((uint)ipFromByteArray[2]) << 8;
            tmpIpFrom += ipFromByteArray[3];

            uint tmpIpTo = ((uint)ipToByteArray[0]) << 24;
            tmpIpTo += ((uint)ipToByteArray[1]) << 16;
            tmpIpTo += ((uint)ipToByteArray[2]) << 8;
            tmpIpTo += ipToByteArray[3];

            // Entries are trimmed before parsing, and an entry that does not parse is skipped.
            List<string> ipsToCheck = new List<string>(ipAddresses.ToString().Split(','));

            foreach (string ip in ipsToCheck)
	        {
                System.Net.IPAddress parsedIp;
                if (!System.Net.IPAddress.TryParse(ip.Trim(), out parsedIp))
                {
                    continue;
                }
                byte[] tmpByteArray = parsedIp.GetAddressBytes();

		        uint tmpIp = ((uint)tmpByteArray[0]) << 24;
                tmpIp += ((uint)tmpByteArray[1]) << 16;
                tmpIp += ((uint)tmpByteArray[2]) << 8;
                tmpIp += tmpByteArray[3];

                // Both bounds are inclusive, and the loop returns at the first match; if ipFrom
                // exceeds ipTo, nothing can match.
                if (tmpIp >= tmpIpFrom && tmpIp <= tmpIpTo)
                {
                    return (SqlInt32)SqlBoolean.True.ByteValue;
                }
	        }
        }
        // Reached for an empty list, a list where no entry parses, or no entry in range.
        return (SqlInt32)SqlBoolean.False.ByteValue;
    }
}
