/*
 * Implements SQL CLR stored procedures for a reporting database. Each public static method marked
 * SqlProcedure runs inside SQL Server on the caller's context connection and sends its result sets
 * and messages straight back through SqlContext.Pipe. The procedures cover products, core servers,
 * workstations with their MAC and IP adapter rows, alert models with their actions, destinations
 * and history rows, and logged alerts with the machines they concern. Writes either update first
 * and insert when no row matched, or build one multi-statement batch, and several of those batches
 * run in a serializable transaction. Procedures that take a table name read ids from a session
 * temp table that the caller fills beforehand, and they drop that table in the same batch.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using System.Text;
using System.Collections.Generic;
using System.Xml.Xsl;
using System.Xml.XPath;

/// <summary>
/// Class which contains Reporting SP's.
/// </summary>
public class FCC_ReportingSP
{
   /// <summary>
   /// Timeout in seconds for the commands that set CommandTimeout. Commands in this class that
   /// don't set it keep SqlCommand's default of 30 seconds.
   /// </summary>
   public static readonly int CommandTimeoutSeconds = 60;

   /// <summary>
   /// Add the Product,ProductCode and ProductName which is specified
   /// in the paramaters.
   /// </summary>
   /// <param name="ProductGuid">GUID of the Product</param>
   /// <param name="ProductCode">Product Code for the Product</param>
   /// <param name="ProductName">Name of the Product</param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void AddOrUpdateProductData(
       SqlString ProductGuid,
       SqlString ProductCode,
       SqlString ProductName,
       SqlString LoadinVersion,
       SqlString SchemaVersion)
   {
      string strStatement = string.Empty;
      string strUpdateProductStatement = string.Empty;

      // Chooses which version columns the update writes. When exactly one version is given, only
      // that column is written; otherwise both are. With both null, the else branch writes NULL
      // into both columns of an existing row. Example: LoadinVersion '3' with SchemaVersion null
      // updates LoadinVersion alone.
      if (LoadinVersion.IsNull == false && SchemaVersion.IsNull == true)
         strUpdateProductStatement = "UPDATE tbl_Products SET LoadinVersion=@LoadinVersion WHERE ProductGuid=@ProductGuid";
      else if (LoadinVersion.IsNull == true && SchemaVersion.IsNull == false)
         strUpdateProductStatement = "UPDATE tbl_Products SET SchemaVersion=@SchemaVersion WHERE ProductGuid=@ProductGuid";
      else
         strUpdateProductStatement = "UPDATE tbl_Products SET LoadinVersion=@LoadinVersion, SchemaVersion=@SchemaVersion WHERE ProductGuid=@ProductGuid";

      
      // The context connection runs on the calling session inside SQL Server. These statements
      // therefore take part in any transaction the caller has open and can see the caller's
      // temporary tables.
      using (SqlConnection sqlCon = new SqlConnection("context connection=true"))
      {
         int iRecordsAffected = 0;
         SqlCommand cmd = null;

         try
         {
            sqlCon.Open();

            // Update existing Product
            if (!string.IsNullOrEmpty(strUpdateProductStatement))
            {
               using (cmd = new SqlCommand(strUpdateProductStatement, sqlCon))
               {
                  cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
                  // The parameters must mirror the statement chosen above, branch for branch.
                  // Changing one condition without the other would leave a parameter that the
                  // statement uses undeclared.
                  if (LoadinVersion.IsNull == false && SchemaVersion.IsNull == true)
                     cmd.Parameters.AddWithValue("@LoadinVersion", LoadinVersion);
                  else if (LoadinVersion.IsNull == true && SchemaVersion.IsNull == false)
                     cmd.Parameters.AddWithValue("@SchemaVersion", SchemaVersion);
                  else
                  {
                     cmd.Parameters.AddWithValue("@LoadinVersion", LoadinVersion);
                     cmd.Parameters.AddWithValue("@SchemaVersion", SchemaVersion);
                  }
                  // The row count decides between update and insert. ProductCode and ProductName
                  // are written only on the insert path, so an existing product keeps its code and
                  // name.
                  iRecordsAffected = cmd.ExecuteNonQuery();
               }
            }

            //if no rows were affected, we know that we need to insert. 
            if (iRecordsAffected == 0)
            {
               // SchemaDeploymentDate comes from the server's CURRENT_TIMESTAMP and is set only
               // when the product is first inserted. Later updates leave it unchanged.
               string Statement = "Declare @SchemaDeploymentDate DATETIME Set @SchemaDeploymentDate=CURRENT_TIMESTAMP";
               strStatement = Statement + " INSERT INTO tbl_Products (ProductGuid,ProductCode,ProductName,LoadinVersion,SchemaVersion,SchemaDeploymentDate) VALUES(@ProductGuid,@ProductCode,@ProductName,@LoadinVersion,@SchemaVersion,@SchemaDeploymentDate)";

               cmd = new SqlCommand(strStatement, sqlCon);
               cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
               cmd.Parameters.AddWithValue("@ProductCode", ProductCode);
               cmd.Parameters.AddWithValue("@ProductName", ProductName);
               cmd.Parameters.AddWithValue("@LoadinVersion", LoadinVersion);
               cmd.Parameters.AddWithValue("@SchemaVersion", SchemaVersion);
               cmd.CommandTimeout = CommandTimeoutSeconds;
               // ExecuteAndSend runs the insert and sends its rows-affected message to the caller.
               // The update above used ExecuteNonQuery, so it reported nothing through the pipe.
               SqlContext.Pipe.ExecuteAndSend(cmd);
            }
         }
         finally
         {
            // The connection is closed only if Open succeeded. The using block disposes it
            // afterwards in either case.
            if (sqlCon != null && sqlCon.State == ConnectionState.Open)
            {
               sqlCon.Close();
            }
         }
      }
   }

   /// <summary>
   /// this stored procedure will be called from data API. it will insert
   /// guid,code,name and time stamp into Tbl_products if not exists.
   /// </summary>
   /// <param name="ProductGuid">Guid of the product which should be inserted</param>
   /// <param name="ProductCode">Product Code</param>
   /// <param name="ProductName">Product Name</param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void InsertProductData(
       SqlString ProductGuid,
       SqlString ProductCode,
       SqlString ProductName
       )
   {
      #region constants
      // Template for one product. {0}, {1} and {2} become parameter names, not values. {0} appears
      // twice, so the same GUID parameter feeds both the existence check and the insert. A GUID
      // that already exists is skipped and never updated.
      string strSqlInsertStatement = "if not exists ( select  [ProductGuid] from    [dbo].[tbl_Products] where   [ProductGuid] = {0} ) insert   into [dbo].[tbl_Products] ( " +
                                     "[ProductGuid] ,[ProductCode] ,[ProductName] ,[SchemaDeploymentDate] ) values  ( {0} ,{1} ,{2} ,CURRENT_TIMESTAMP );";
      #endregion
      #region variables
      SqlCommand SqlComm = null;
      SqlConnection SqlConnectionObject = null;
      #endregion
      #region SE logic
      try
      {
         //These lines split the strings with ","
         //So ,now the values are owned by an array
         String[] LB_ProductGuid = ProductGuid.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
         // The three lists are matched by position. The code and name lists need at least as many
         // entries as the GUID list, or the indexing in the loop throws IndexOutOfRangeException.
         // Extra code or name entries are ignored.
         String[] LB_ProductCode = ProductCode.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
         String[] LB_ProductName = ProductName.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

         string LS_Statement = string.Empty;
         List<SqlParameter> listParams = new List<SqlParameter>();
         // Builds one batch with a numbered parameter triple per product. Example: ProductGuid
         // 'g1,g2', ProductCode 'c1,c2' and ProductName 'n1,n2' give @ProductGuid0, @ProductCode0,
         // @ProductName0 and @ProductGuid1, @ProductCode1, @ProductName1, with two if-not-exists
         // inserts concatenated in LS_Statement.
         for (int LI_Counter = 0; LI_Counter <= LB_ProductGuid.GetUpperBound(0); LI_Counter++)
         {
            string guidParamName = "@ProductGuid" + LI_Counter;
            string codeParamName = "@ProductCode" + LI_Counter;
            string nameParamName = "@ProductName" + LI_Counter;
            listParams.Add(new SqlParameter(guidParamName, LB_ProductGuid[LI_Counter]));
            listParams.Add(new SqlParameter(codeParamName, LB_ProductCode[LI_Counter]));
            listParams.Add(new SqlParameter(nameParamName, LB_ProductName[LI_Counter]));
            // Only the generated parameter names enter the SQL text, never the values. Because the
            // input is split on commas, a comma is the one character a value cannot carry.
            LS_Statement = LS_Statement + string.Format(strSqlInsertStatement, guidParamName,
                                                     codeParamName, nameParamName) + ";";
         }

         SqlConnectionObject = new SqlConnection("context connection=true");

         SqlComm = new SqlCommand(LS_Statement, SqlConnectionObject);
         SqlComm.CommandText = LS_Statement;
         SqlComm.Parameters.AddRange(listParams.ToArray());
         SqlComm.CommandTimeout = CommandTimeoutSeconds;

         SqlConnectionObject.Open();
         // All products go to the server in one command. No transaction is begun here, so the
         // inserts run under whatever transaction the caller already has.
         SqlContext.Pipe.ExecuteAndSend(SqlComm);

      }
      catch (Exception)//this exception should not be catch
      {
         // The Rethrown Exception should be catch by the exception manager
         throw;
      }
      finally
      {
         // Cleanup runs whether or not the batch failed. The catch above only rethrows, so any
         // error still reaches the caller after the connection and command are released.
         if (SqlConnectionObject != null)
         {
            SqlConnectionObject.Close();
            SqlConnectionObject.Dispose();
            SqlConnectionObject = null;
         }

         if (SqlComm != null)
         {
            SqlComm.Dispose();
            SqlComm = null;
         }
      }
      #endregion
   }

   /// <summary>
   /// this stored procedure will be called from data API. it will good the TableName
   /// whether it exist in the RDB or not.
   /// </summary>
   /// <param name="TableName">pass the tablename as parameter to chech its existance</param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void DoesRDBTableExist(SqlString TableName)
   {
      #region constants
      const string S_RDBName = "ObvilixCoreReporting";
      #endregion
      #region variable
      // USE switches the database for the rest of this batch only, so the lookup reads sys.tables
      // of the database named by S_RDBName whatever database the caller is in. The caller gets one
      // row per table with that name and an empty result set when none exists. The match ignores
      // schema.
      string SQLStatement = "USE [" + S_RDBName + "];" +
                         "SELECT name FROM sys.tables WHERE name = @TableName";
      #endregion

      #region SE region
      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement, con);
         cmd.CommandTimeout = CommandTimeoutSeconds;
         // The table name is bound as a parameter rather than spliced into the text, so it is
         // compared only as a plain value.
         cmd.Parameters.AddWithValue("@TableName", TableName);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

      #endregion
   }

   /// <summary>
   /// Add/Update the Server specified in the paramaters.
   /// </summary>
   /// <param name="ServerId"></param>
   /// <param name="ServerName"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void FCC_AddOrUpdateCoreServer(
       SqlString ServerId,
       SqlString ServerName)
   {
      using (SqlConnection sqlCon = new SqlConnection("context connection=true"))
      {
         int iRecordsAffected = 0;
         SqlCommand cmd = null;
         // Upserts by ServerId. The update is tried first, and a new row is inserted only when the
         // update touches nothing. The two steps are separate commands with no transaction of
         // their own here.
         string UpdateStatement = "UPDATE tbl_CoreServers SET ServerName=@ServerName WHERE ServerId=@ServerId";

         try
         {
            sqlCon.Open();
            using (cmd = new SqlCommand(UpdateStatement, sqlCon))
            {
               cmd.Parameters.AddWithValue("@ServerId", ServerId);
               cmd.Parameters.AddWithValue("@ServerName", ServerName);
               cmd.CommandTimeout = CommandTimeoutSeconds;
               iRecordsAffected = cmd.ExecuteNonQuery();
            }
            //if no rows were affected, we know that we need to insert. 
            if (iRecordsAffected == 0)
            {
               string Statement = "INSERT INTO tbl_CoreServers (ServerId,ServerName) VALUES(@ServerId,@ServerName)";

               // A new SqlCommand is needed because the using block above disposed the first one.
               // Only the cmd variable is reused.
               using (cmd = new SqlCommand(Statement, sqlCon))
               {
                  cmd.CommandText = Statement;
                  cmd.Parameters.AddWithValue("@ServerId", ServerId);
                  cmd.Parameters.AddWithValue("@ServerName", ServerName);
                  cmd.CommandTimeout = CommandTimeoutSeconds;
                  SqlContext.Pipe.ExecuteAndSend(cmd);
               }
            }
         }
         finally
         {
            if (sqlCon != null && sqlCon.State == ConnectionState.Open)
            {
               sqlCon.Close();
            }
         }
      }

   }

   /// <summary>
   /// Add or update a workstation in Reporting
   /// </summary>
   /// <param name="WorkstationGuid"></param>
   /// <param name="WorkstationName"></param>
   /// <param name="ServerId"></param>
   /// <param name="OsInfo"></param>
   /// <param name="OsName"></param>
   /// <param name="DomainDns"></param>
   /// <param name="IpAdapter">
   /// MacAddress/IpAddress/SubnetMask splitted by comma. 
   /// "01-23-45-67-89-ab/111.222.333.444/255.255.200.000, 01-23-45-67-89-ac/111.222.333.444/255.255.200.111"
   /// </param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void FCC_AddOrUpdateWorkstationData(SqlString WorkstationGuid,
                                                          SqlString WorkstationName,
                                                          SqlString ServerId,
                                                          SqlString OsInfo,
                                                          SqlString OsName,
                                                          SqlString DomainDns,
                                                          SqlString IpAdapter)
   {
      using (SqlConnection sqlCon = new SqlConnection("context connection=true"))
      {
         int iRecordsAffected = 0;
         SqlCommand cmd = null;
         // Stays null until the final batch begins. A failure before that point therefore skips
         // the rollback in the catch.
         SqlTransaction sqlTran = null;
               

         try
         {
            sqlCon.Open();
            StringBuilder UpdateStatement = new StringBuilder();
            // Each CASE keeps the stored column when its parameter is NULL, so callers can send
            // only the fields they know. Example: OsName 'X' with every other field NULL changes
            // OsName alone. The row count also tells whether the workstation exists, and a
            // positive count selects the existing-workstation path below.
            UpdateStatement.AppendLine("UPDATE tbl_Workstations SET");
            UpdateStatement.AppendLine("WorkstationName = (CASE WHEN @WorkstationName IS NULL THEN WorkstationName ELSE @WorkstationName END),");
            UpdateStatement.AppendLine("ServerId = (CASE WHEN @ServerId IS NULL THEN ServerId ELSE @ServerId END),");
            UpdateStatement.AppendLine("OsInfo = (CASE WHEN @OsInfo IS NULL THEN OsInfo ELSE @OsInfo END),");
            UpdateStatement.AppendLine("OsName = (CASE WHEN @OsName IS NULL THEN OsName ELSE @OsName END),");
            UpdateStatement.AppendLine("DomainDns = (CASE WHEN @DomainDns IS NULL THEN DomainDns ELSE @DomainDns END)");
            UpdateStatement.Append("WHERE WorkstationGuid=@WorkstationGuid");

            using (cmd = new SqlCommand(UpdateStatement.ToString(), sqlCon))
            {
               cmd.Parameters.AddWithValue("@WorkstationName", WorkstationName);
               cmd.Parameters.AddWithValue("@ServerId", ServerId);
               cmd.Parameters.AddWithValue("@OsInfo", OsInfo);
               cmd.Parameters.AddWithValue("@OsName", OsName);
               cmd.Parameters.AddWithValue("@DomainDns", DomainDns);
               cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);
               iRecordsAffected = cmd.ExecuteNonQuery();
            }

            List<string> ipAdapterList = new List<string>();
            // Splits the adapter list on commas and keeps each entry exactly as written. A NULL or
            // empty IpAdapter leaves the list empty.
            if (IpAdapter.IsNull == false)
            {
               string ipAdapter = IpAdapter.Value;
               if (string.IsNullOrEmpty(ipAdapter) == false)
               {
                  string[] arrIpAdapter = ipAdapter.Split(new char[] { ',' });
                  ipAdapterList.AddRange(arrIpAdapter);
               }
            }
            // insertMacAddress collects the final batch. Its first statements depend on whether
            // the update above found the workstation.
            StringBuilder insertMacAddress = new StringBuilder();
            bool toUpdateMacAddress = false;
            if (iRecordsAffected>0)
            {
               // An existing workstation sent with no adapters keeps its stored adapters. The
               // procedure ends here, after the field update.
               if (ipAdapterList.Count <= 0)
                  return;
               // Reads the stored adapters back in the same 'mac/ip/mask' form as the input, so
               // both sides can be compared as plain strings.
               StringBuilder selectMacAddressAndIp = new StringBuilder();
               selectMacAddressAndIp.AppendLine("DECLARE @WorkstationId INT");
               selectMacAddressAndIp.AppendLine("SELECT @WorkstationId = WorkstationId FROM tbl_Workstations WHERE WorkstationGuid=@WorkstationGuid");
               selectMacAddressAndIp.Append("SELECT tbl_MacAddresses.MacAddress + '/' + tbl_IpAdapters.IpAddress + '/' + tbl_IpAdapters.SubnetMask ");
               selectMacAddressAndIp.Append("FROM tbl_MacAddresses INNER JOIN tbl_IpAdapters ");
               selectMacAddressAndIp.Append("ON tbl_MacAddresses.MacAddressId = tbl_IpAdapters.MacAddressId ");
               selectMacAddressAndIp.Append("WHERE tbl_MacAddresses.WorkstationId = @WorkstationId");
               DataTable dtData = new DataTable("RDBWksIpadapter");
               using (cmd = new SqlCommand(selectMacAddressAndIp.ToString(), sqlCon))
               {
                  cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);
                  cmd.CommandTimeout = CommandTimeoutSeconds;
                  cmd.CommandType = CommandType.Text;

                  // Fill leaves an already open connection open, so sqlCon stays usable for the
                  // batch that follows.
                  SqlDataAdapter adapter = new SqlDataAdapter();
                  adapter.SelectCommand = cmd;
                  adapter.Fill(dtData);
               }
               // With no stored adapters, the comparison is skipped and the new adapters are
               // written. A different count counts as a change. With equal counts, any stored
               // string missing from the input counts as a change. Example: stored 'a/1/2' against
               // input 'a/1/3' rewrites all adapters, while identical sets return without writing.
               if (dtData != null && dtData.Rows.Count > 0)
               {
                  if (dtData.Rows.Count != ipAdapterList.Count)
                     toUpdateMacAddress = true;
                  else
                  {
                     foreach (DataRow row in dtData.Rows)
                     {
                        // In T-SQL, concatenating a NULL column yields NULL, which arrives here as
                        // DBNull. 'as string' turns that into null, so such a row is never counted
                        // as a difference.
                        string drIpAdapter = row[0] as string;
                        if (drIpAdapter != null && ipAdapterList.Contains(drIpAdapter) == false)
                        {
                           toUpdateMacAddress = true;
                           break;
                        }
                     }
                     if (toUpdateMacAddress == false)
                     {
                        //if mac address hasn't changed, return. 
                        return;
                     }
                  }
               }
               // Replaces the adapters wholesale. The batch looks up the workstation id and
               // deletes its MAC rows, then the loop below inserts the new set.
               insertMacAddress.AppendLine("DECLARE @WorkstationId INT");
               insertMacAddress.AppendLine("SELECT @WorkstationId = WorkstationId FROM tbl_Workstations WHERE WorkstationGuid=@WorkstationGuid");
               insertMacAddress.AppendLine("DELETE FROM tbl_MacAddresses WHERE WorkstationId=@WorkstationId");
            }
            else//MacAddress
            {
               // New workstation: the batch inserts it with every given field and takes its id
               // from SCOPE_IDENTITY, which refers to this INSERT in the same batch. Unlike the
               // CASE update, fields passed as NULL are stored as NULL here.
               insertMacAddress.AppendLine("INSERT INTO tbl_Workstations (WorkstationGuid,WorkstationName,ServerId,OsInfo,OsName,DomainDns) VALUES(@WorkstationGuid,@WorkstationName,@ServerId,@OsInfo,@OsName,@DomainDns)");
               insertMacAddress.AppendLine("DECLARE @WorkstationId INT");
               insertMacAddress.AppendLine("SELECT @WorkstationId = SCOPE_IDENTITY()");
            }

            List<SqlParameter> listParams = new List<SqlParameter>();
            if (ipAdapterList.Count > 0)
            {
               insertMacAddress.AppendLine("DECLARE @MacAddressId INT");
               int iIpCount = 0;
               foreach (string ipAdapter in ipAdapterList)
               {
                  string[] data = ipAdapter.Split(new char[] { '/' });
                  // Every entry must split into exactly three parts. One malformed entry throws
                  // before the batch runs, so no adapter is deleted or written. The field update
                  // above has already run and stays.
                  if (data.Length == 3)
                  {
                     string macAddressName = "@MacAddress" + iIpCount;
                     string IpAddressName = "@IpAddress" + iIpCount;
                     string subnetMaskName = "@SubnetMask" + iIpCount;
                     listParams.Add(new SqlParameter(macAddressName, data[0]));
                     listParams.Add(new SqlParameter(IpAddressName, data[1]));
                     listParams.Add(new SqlParameter(subnetMaskName, data[2]));

                     // INSERT INTO tbl_MacAddresses (WorkstationId,MacAddress) VALUES(@WorkstationId, @MacAddress0)
                     insertMacAddress.AppendFormat("\n INSERT INTO tbl_MacAddresses (WorkstationId,MacAddress) VALUES(@WorkstationId, {0})", macAddressName);
                     // Each INSERT text starts with a newline, and this SELECT follows directly
                     // after the INSERT's closing parenthesis, which T-SQL reads as a separate
                     // statement. SCOPE_IDENTITY then holds the id of the MAC row just inserted,
                     // for the IP row that follows.
                     insertMacAddress.AppendLine("SELECT @MacAddressId = SCOPE_IDENTITY()");

                     // INSERT INTO tbl_IpAdapters (MacAddressId,IpAddress,SubnetMask) VALUES(@MacAddressId, @IpAddress0, @SubnetMask0)
                     insertMacAddress.AppendFormat("\n INSERT INTO tbl_IpAdapters (MacAddressId,IpAddress,SubnetMask) VALUES(@MacAddressId, {0}, {1})",
                        IpAddressName, subnetMaskName);
                  }
                  else
                  {
                     throw new Exception("Invalid IpAdapter for Workstation having WorkstationGuid = " + WorkstationGuid.Value + 
                        " And IpAdapter = " + IpAdapter.Value); 
                  }

                  // The counter only advances after a valid entry, because an invalid one throws.
                  // Each entry's parameter names therefore stay unique.
                  iIpCount++;
               }
            }
            // The parameters must match the statements chosen above. The existing path uses only
            // @WorkstationGuid, while the new path also needs every field value. Both paths add
            // the numbered adapter parameters.
            cmd = new SqlCommand(insertMacAddress.ToString(), sqlCon);
            if (iRecordsAffected > 0)
            {
               cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);
            }
            else//MacAddress
            {
               cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);
               cmd.Parameters.AddWithValue("@WorkstationName", WorkstationName);
               cmd.Parameters.AddWithValue("@ServerId", ServerId);
               cmd.Parameters.AddWithValue("@OsInfo", OsInfo);
               cmd.Parameters.AddWithValue("@OsName", OsName);
               cmd.Parameters.AddWithValue("@DomainDns", DomainDns);
            }

            if (listParams.Count > 0)
            {
               cmd.Parameters.AddRange(listParams.ToArray());
            }
            cmd.CommandTimeout = CommandTimeoutSeconds;

            // The deletion, the inserts and the identity lookups run in one serializable
            // transaction, so a failing statement rolls them all back together.
            sqlTran = sqlCon.BeginTransaction(IsolationLevel.Serializable);
            cmd.Transaction = sqlTran;
            SqlContext.Pipe.ExecuteAndSend(cmd);

            sqlTran.Commit();
         }
         catch (Exception ex)
         {
            if (sqlTran != null)
               sqlTran.Rollback();

            SqlException sqlEx = ex as SqlException;
            // Error 2601 is SQL Server's duplicate key in a unique index. After the rollback it is
            // swallowed, so the call returns normally. Any other error is rethrown.
            if (sqlEx != null && sqlEx.Number == 2601) //Violation of unique constraint
            { }
            else
               throw ex;
         }
         finally
         {
            if (sqlCon != null && sqlCon.State == ConnectionState.Open)
            {
               sqlCon.Close();
            }
         }
      }
   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech the the ProductId from tbl_Products
   /// </summary>
   /// <param name="ProductGuid">product guid should be passed as a filter</param>
   /// <returns>ProductId</returns>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetProductId(SqlString ProductGuid)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Returns one ProductId row per matching product and an empty set for an unknown GUID. The
      // query matches GetProductIdFromProductGuid, but this command does not set
      // CommandTimeoutSeconds.
      SQLStatement.AppendLine("SELECT ProductId FROM tbl_Products WHERE ProductGuid = @ProductGuid");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech the actions and their destinations of an alert model
   /// </summary>
   /// <param name="ProductId"></param>
   /// <param name="ProductAlertId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertModelBehaviour(SqlInt32 ProductId, SqlInt32 ProductAlertId)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Returns every action column of the model plus its destination text. Because this is an
      // inner join, actions with no matching destination row are left out. AddAlertModel stores
      // such actions when an entry has no ':destination' part.
      SQLStatement.Append("SELECT tbl_fcc_AlertDefinitionsActions.*, tbl_fcc_AlertDefinitionsActionsDestination.ActionDestinationDescription ");
      SQLStatement.Append("FROM tbl_fcc_AlertDefinitionsActions INNER JOIN tbl_fcc_AlertDefinitionsActionsDestination ON ");
      SQLStatement.Append("tbl_fcc_AlertDefinitionsActionsDestination.ActionDestinationId = tbl_fcc_AlertDefinitionsActions.ActionDestinationId ");
      SQLStatement.Append("where ProductId = @ProductId and ProductAlertId=@ProductAlertId ");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@ProductId", ProductId);
         cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }
   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech the alert models
   /// </summary>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertModels()
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Lists every alert definition together with its product's columns. SELECT * over both
      // tables returns the ProductId column twice.
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_AlertDefinitions as a inner join tbl_Products as b on a.ProductId = b.ProductId");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech alert models by alert definition id
   /// </summary>
   /// <param name="ProductId"></param>
   /// <param name="ProductAlertId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertModelById(SqlInt32 ProductId, SqlInt32 ProductAlertId)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Same shape as GetAlertModels, narrowed to one model by its product id and the product's
      // own alert id.
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_AlertDefinitions as a inner join tbl_Products as b on a.ProductId = b.ProductId where a.ProductId = @ProductId and a.ProductAlertId=@ProductAlertId");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@ProductId", ProductId);
         cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will return row with AlertModelDefinitionId  if exist.
   /// </summary>
   /// <param name="ProductId"></param>
   /// <param name="ProductAlertId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void CheckAlertModelExist(SqlInt32 ProductId, SqlInt32 ProductAlertId)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Existence is signalled by the result set alone: one or more rows when the model exists,
      // and an empty set otherwise.
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_AlertDefinitions WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@ProductId", ProductId);
         cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }
   }

   /// <summary>
   /// It will fetech the workstations attached to an alert
   /// </summary>
   /// <param name="AlertId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetMachinesByAlertId(SqlInt32 AlertId)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Follows the alert to its machine links and on to the workstation rows. An unknown alert,
      // or one with no attached machines, returns an empty set.
      SQLStatement.AppendLine("SELECT c.WorkstationGuid, c.WorkstationName FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertMachines as b on a.AlertId = b.AlertId inner join tbl_Workstations as c on b.WorkstationId = c.WorkstationId Where a.AlertId = @AlertId");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@AlertId", AlertId);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will return local reporting databse AlertDefinitionId which has the specified ProductId and ProductAlertId
   /// </summary>
   /// <param name="ProductId"></param>
   /// <param name="ProductAlertId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertDefinitionId(SqlInt32 ProductId, SqlInt32 ProductAlertId)
   {
      using (SqlConnection sqlCon = new SqlConnection("context connection=true"))
      {
         SqlCommand sqlComm = new SqlCommand();
         try
         {
            // Reads the history table, not tbl_fcc_AlertDefinitions. AddAlertModel and
            // UpdateAlertModel each add a history row, so one model can return several rows here.
            // The alert queries below join tbl_fcc_Alerts on these history ids.
            sqlComm.CommandText = "SELECT AlertDefinitionId FROM tbl_fcc_AlertDefinitionsHistory where ProductId = @ProductId and ProductAlertId=@ProductAlertId";
            sqlComm.Parameters.AddWithValue("@ProductId", ProductId);
            sqlComm.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
            sqlComm.Connection = sqlCon;
            sqlCon.Open();
            SqlContext.Pipe.ExecuteAndSend(sqlComm);
         }
         finally
         {
            // Closing in finally releases the connection even if the send fails. The using block
            // then disposes it.
            sqlCon.Close();
         }
      }
   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech allalerts
   /// </summary>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAllAlerts()
   {
      StringBuilder strSQLStatement = new StringBuilder();
      // Each alert is joined to the history row it references and to that row's product. The
      // definition fields returned are those of that history row, not necessarily the model's
      // current values. DeleteAlertModel removes history rows, so alerts of a deleted model drop
      // out of this and the similar queries below.
      strSQLStatement.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(strSQLStatement.ToString(), con);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech alerts by AlertId
   /// </summary>
   /// <param name="AlertId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertsById(SqlInt32 AlertId)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Same join as GetAllAlerts, limited to one alert. No row comes back for an unknown id or
      // for an alert whose history row is gone.
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.AlertId = @AlertId");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@AlertId", AlertId);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech the alerts by date range
   /// </summary>
   /// <param name="dtStartDate"></param>
   /// <param name="dtEndDate"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertsByDateRange(SqlDateTime dtStartDate, SqlDateTime dtEndDate)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // BETWEEN includes both ends, so an alert logged exactly at dtStartDate or dtEndDate is
      // returned. A NULL bound matches nothing.
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime BETWEEN @dtStartDate AND @dtEndDate");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@dtStartDate", dtStartDate);
         cmd.Parameters.AddWithValue("@dtEndDate", dtEndDate);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech the alerts whose log time is after the specified date
   /// </summary>
   /// <param name="dtDate"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertsByNewerThanDate(SqlDateTime dtDate)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // The comparison is strictly greater than dtDate, so it returns alerts newer than the date.
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime > @dtDate");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@dtDate", dtDate);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech the alerts by the statusid
   /// </summary>
   /// <param name="AlertStatus"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertsByStatus(SqlInt32 AlertStatus)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Filters on the alert's own status column. The severity and owner queries below filter on
      // the history row instead.
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.AlertStatusId = @AlertStatus");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@AlertStatus", AlertStatus);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech the alerts by the product
   /// </summary>
   /// <param name="ProductId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertsByProduct(SqlInt32 ProductId)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Filters on the history row's ProductId, the same product the join brings in.
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as b on a.AlertDefinitionId = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.ProductId = @ProductId");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@ProductId", ProductId);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech the alerts by severity
   /// </summary>
   /// <param name="AlertSeverityId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertsBySeverity(SqlInt32 AlertSeverityId)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Severity comes from the history row the alert references. An alert keeps that severity
      // even after UpdateAlertModel adds a newer history row for the model.
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as b on a.AlertDefinitionId  = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.AlertSeverityId = @AlertSeverityId");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech the alerts by owner
   /// </summary>
   /// <param name="OwnerName"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertsByOwner(SqlString OwnerName)
   {
      StringBuilder SQLStatement = new StringBuilder();
      // Matches the UserName stored on the referenced history row exactly. Case sensitivity
      // follows the column's collation.
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as b on a.AlertDefinitionId = b.AlertDefinitionId inner join tbl_Products as c on b.ProductId = c.ProductId WHERE b.UserName = @OwnerName");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@OwnerName", OwnerName);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech the alerts of the workstations listed in the temporary table
   /// </summary>
   /// <param name="tempTableName"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertsByWorkstations(SqlString tempTableName)
   {
      // Wraps the name as a local temp table identifier and doubles each ']' so the text stays
      // inside the brackets. Example: 'ids' becomes [#ids] and 'a]b' becomes [#a]]b].
      tempTableName = "[#" + tempTableName.ToString().Replace("]", "]]") + "]";

      StringBuilder SQLStatement = new StringBuilder(255);
      SQLStatement.AppendFormat("SELECT DISTINCT a.AlertId FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertMachines as b on a.AlertId = b.AlertId WHERE EXISTS" +
         " (SELECT c.WorkstationGuid from tbl_Workstations as c inner join {0} as d on c.WorkstationGuid = d.MachineId where b.WorkstationId = c.WorkstationId); DROP TABLE {0}", tempTableName.ToString());

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech alerts by alert model
   /// </summary>
   /// <param name="ProductId"></param>
   /// <param name="ProductAlertId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertsByModel(SqlInt32 ProductId, SqlInt32 ProductAlertId)
   {
      StringBuilder SQLStatement = new StringBuilder();
      SQLStatement.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId where c.ProductId = @ProductId and c.ProductAlertId= @ProductAlertId");

      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         cmd.Parameters.AddWithValue("@ProductId", ProductId);
         cmd.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }

   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will fetech alert history.
   /// </summary>
   /// <param name="dtStartDate"></param>
   /// <param name="dtEndDate"></param>
   /// <param name="Status"></param>
   /// <param name="Severities"></param>
   /// <param name="ProductID"></param>
   /// <param name="AlertTypeID"></param>
   /// <param name="tempTableName"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAlertsHistory(SqlDateTime dtStartDate,
                                          SqlDateTime dtEndDate,
                                          SqlString Status,
                                          SqlString Severities,
                                          SqlInt32 ProductID,
                                          SqlInt32 AlertTypeID,
                                          SqlString tempTableName)
   {
      StringBuilder SQLStatement = new StringBuilder(512);

      // A SqlString compared with a string yields a SqlBoolean. A SqlString.Null name gives a null
      // result, which an if treats as false, so a null name takes the same branch as an empty one.
      // The table path returns distinct AlertIds and brings in tbl_fcc_AlertMachines as alias b
      // for the EXISTS filter below.
      if (tempTableName != string.Empty)
      {
         SQLStatement.AppendLine("SELECT DISTINCT a.AlertId FROM tbl_fcc_Alerts as a inner join tbl_fcc_AlertMachines as b on a.AlertId = b.AlertId inner join " +
            " tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime BETWEEN @dtStartDate AND @dtEndDate");
      }
      else
      {
         // Without a table, the full joined rows are returned. Alias b does not exist on this
         // path, so the EXISTS clause below must stay tied to the same tempTableName test.
         SQLStatement.AppendLine("SELECT * FROM tbl_fcc_Alerts as a inner join " +
         " tbl_fcc_AlertDefinitionsHistory as c on a.AlertDefinitionId = c.AlertDefinitionId inner join tbl_Products as d on c.ProductId = d.ProductId WHERE a.LogTime BETWEEN @dtStartDate AND @dtEndDate");
      }

      #region constants
      if (Status.ToString() != string.Empty)
      {
         // Status is a comma-separated list of integers, and empty entries are dropped. A list
         // that is empty or holds only commas adds no filter.
         string[] arrStatus = Status.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

         if (arrStatus.Length > 0)
         {
            SQLStatement.AppendLine(" and a.AlertStatusId in (");
            for (int i = 0; i < arrStatus.Length; i++)
            {
               if (i == arrStatus.Length - 1)
               {
                  // Each value passes through Convert.ToInt32 before entering the text, so a
                  // non-numeric entry throws FormatException. Example: '1,3' appends ' and
                  // a.AlertStatusId in (', a line break, then '1 ,3 )'.
                  SQLStatement.AppendFormat("{0} )", Convert.ToInt32(arrStatus[i]));
               }
               else
               {
                  SQLStatement.AppendFormat("{0} ,", Convert.ToInt32(arrStatus[i]));
               }
            }
         }
      }

      if (Severities.ToString() != string.Empty)
      {
         string[] arrSeverities = Severities.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
         if (arrSeverities.Length > 0)
         {
            // Same list handling as Status, applied to the severity on the history row.
            SQLStatement.AppendLine(" and c.AlertSeverityId in (");

            for (int i = 0; i < arrSeverities.Length; i++)
            {
               if (i == arrSeverities.Length - 1)
               {
                  SQLStatement.AppendFormat("{0} )", Convert.ToInt32(arrSeverities[i]));
               }
               else
               {
                  SQLStatement.AppendFormat("{0} ,", Convert.ToInt32(arrSeverities[i]));
               }
            }
         }
      }

      // The model filter applies only when both ids are positive. A null SqlInt32 compares as
      // null, which counts as false here, so a missing id disables the filter.
      if (ProductID > 0 && AlertTypeID > 0)
      {
         SQLStatement.AppendLine(" and c.ProductId = @ProductID and c.ProductAlertId = @AlertTypeID");
      }
      #endregion

      if (tempTableName != string.Empty)
      {
         // Escapes the name into [#...] the same way as GetAlertsByWorkstations.
         tempTableName = "[#" + tempTableName.ToString().Replace("]", "]]") + "]";

         // The EXISTS clause goes last, after all the other filters, and the batch ends by
         // dropping the caller's temp table.
         SQLStatement.AppendFormat(" and EXISTS (SELECT e.WorkstationGuid from tbl_Workstations as e inner join {0} as f on e.WorkstationGuid = f.MachineId where b.WorkstationId = e.WorkstationId);" +
            " DROP TABLE {0}", tempTableName.ToString());
      }

      #region SE logic
      using (SqlConnection con = new SqlConnection("context connection=true"))
      {
         SqlCommand cmd = new SqlCommand(SQLStatement.ToString(), con);
         // All four parameters are added every time. When a filter is absent, its parameter is
         // simply not referenced by the query.
         cmd.Parameters.AddWithValue("@dtStartDate", dtStartDate);
         cmd.Parameters.AddWithValue("@dtEndDate", dtEndDate);
         cmd.Parameters.AddWithValue("@ProductID", ProductID);
         cmd.Parameters.AddWithValue("@AlertTypeID", AlertTypeID);
         con.Open();
         SqlContext.Pipe.ExecuteAndSend(cmd);
         con.Close();
      }
      #endregion
   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// This SP will add the new alert Models
   /// </summary> 
   /// <param name="ProductId"></param>
   /// <param name="ProductAlertId"> an integer field(unique) for the product</param>
   /// <param name="OwnerTypeId"></param>
   /// <param name="ServerId"></param>
   /// <param name="UserName"></param>
   /// <param name="AlertSeverityId"></param>
   /// <param name="AlertDefinitionShortName"></param>
   /// <param name="AlertDefinitionDescription"></param>
   /// <param name="AlertActionTypeId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void AddAlertModel(
                                      SqlInt32 ProductId,
                                      SqlInt32 ProductAlertId,
                                      SqlInt32 OwnerTypeId,
                                      SqlGuid ServerId,
                                      SqlString UserName,
                                      SqlInt32 AlertSeverityId,
                                      SqlString AlertDefinitionShortName,
                                      SqlString AlertDefinitionDescription,
                                      SqlString AlertActionTypeId
                                      )
   {

      SqlConnection sqlConn = null;
      SqlTransaction tran = null;

      using (sqlConn = new SqlConnection("context connection=true"))
      {
         SqlCommand sqlComm = new SqlCommand();
         try
         {
            //Inserting into tbl_fcc_AlertDefinitions
            string StrAlertDefinitionInsert = @" INSERT INTO tbl_fcc_AlertDefinitions (ProductId,ProductAlertId,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";

            //Inserting into tbl_fcc_AlertDefinitionsActions
            string[] Acts = AlertActionTypeId.ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // AlertActionTypeId holds ';'-separated actions, each a numeric type or
            // 'type:destination'. Example: '2;5:queue1' adds action 2 without a destination and
            // action 5 with destination 'queue1' bound as @ActionDestination1. The suffix is the
            // entry's position, so names stay unique even when entries are skipped.
            string StrAlertActionInsert = " DECLARE @actionDestinationId INT ";
            if (Acts.Length > 0)
            {
               for (int i = 0; i < Acts.Length; i++)
               {
                  string Act = Acts[i];

                  // Split at the first ':' only, so a destination keeps any ':' it holds. Empty
                  // parts are dropped: "5:" does not give two parts, so that action is skipped.
                  if (Acts[i].Contains(":"))
                  {
                     string[] result = Act.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
                     if (result != null && result.Length == 2)
                     {
                        Act = result[0];
                        string Destination = result[1];
                        string destinationParamName = "@ActionDestination" + i;
                        sqlComm.Parameters.AddWithValue(destinationParamName, Destination);
                        // The destination row is inserted first so that SCOPE_IDENTITY can hand
                        // its id to the action row that follows. @actionDestinationId is declared
                        // once and reused for every destination.
                        StrAlertActionInsert = StrAlertActionInsert + " INSERT INTO tbl_fcc_AlertDefinitionsActionsDestination (ActionDestinationDescription) VALUES(" + destinationParamName + ")";

                        StrAlertActionInsert += " BEGIN SET @actionDestinationId = SCOPE_IDENTITY();END ";
                        // The type passes through Convert.ToInt32 before entering the text, so a
                        // non-numeric type throws FormatException before anything executes.
                        StrAlertActionInsert = StrAlertActionInsert + " INSERT INTO tbl_fcc_AlertDefinitionsActions (ProductId, ProductAlertId, AlertActionTypeId, ActionDestinationId) VALUES(@ProductId,@ProductAlertId," + Convert.ToInt32(Act) + ", @actionDestinationId)";

                     }
                  }
                  else
                  {
                     // Actions without a destination leave ActionDestinationId unset, so
                     // GetAlertModelBehaviour's inner join does not return them.
                     StrAlertActionInsert = StrAlertActionInsert + " INSERT INTO tbl_fcc_AlertDefinitionsActions (ProductId, ProductAlertId, AlertActionTypeId) VALUES(@ProductId,@ProductAlertId," + Convert.ToInt32(Acts[i]) + ")";
                  }

               }

            }

            //Inserting into tbl_fcc_AlertDefinitionsHistory
            string StrAlertHistoryInsert = @" INSERT INTO tbl_fcc_AlertDefinitionsHistory (ProductId,ProductAlertId,DateModified,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@DateModified,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";

            // Batch order: the definition row, then the actions, then a history snapshot of the
            // same values.
            sqlComm.CommandText = StrAlertDefinitionInsert + StrAlertActionInsert + StrAlertHistoryInsert;

            sqlComm.Parameters.AddWithValue("@ProductId", ProductId);
            sqlComm.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
            // DateModified is the local time of the CLR host, taken from DateTime.Now rather than
            // a database timestamp.
            sqlComm.Parameters.AddWithValue("@DateModified", DateTime.Now);
            sqlComm.Parameters.AddWithValue("@OwnerTypeId", OwnerTypeId);
            sqlComm.Parameters.AddWithValue("@ServerId", ServerId);
            sqlComm.Parameters.AddWithValue("@UserName", UserName);
            sqlComm.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
            sqlComm.Parameters.AddWithValue("@AlertDefinitionShortName", AlertDefinitionShortName);
            sqlComm.Parameters.AddWithValue("@AlertDefinitionDescription", AlertDefinitionDescription);
            sqlComm.Parameters.AddWithValue("@AlertActionTypeId", AlertActionTypeId);

            sqlComm.Connection = sqlConn;
            sqlConn.Open();
            // Every statement of the batch commits or rolls back together under the serializable
            // transaction.
            tran = sqlConn.BeginTransaction(IsolationLevel.Serializable);
            sqlComm.Transaction = tran;
            SqlContext.Pipe.ExecuteAndSend(sqlComm);

            tran.Commit();
            sqlConn.Close();
            // Setting sqlConn to null stops the finally block from closing it again. The using
            // statement still disposes the connection, because it keeps its own reference to the
            // object it was given.
            sqlConn = null;
         }
         catch (Exception ex)
         {
            // Rolls back only if the transaction was started, then rethrows so the caller sees the
            // failure.
            if (tran != null)
               tran.Rollback();

            throw ex;
         }
         finally
         {
            if (sqlConn != null && sqlConn.State == ConnectionState.Open)
            {
               sqlConn.Close();
               sqlConn = null;
            }
         }
      }
   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// deletes an alert model
   /// </summary>
   /// <param name="ProductId"></param>
   /// <param name="ProductAlertId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void DeleteAlertModel(SqlInt32 ProductId, SqlInt32 ProductAlertId)
   {
      SqlConnection sqlConn = null;
      SqlTransaction tran = null;

      using (sqlConn = new SqlConnection("context connection=true"))
      {
         SqlCommand sqlComm = new SqlCommand();
         try
         {
            string Statement = "DELETE FROM tbl_fcc_AlertDefinitions where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";
            string Statement2 = "DELETE FROM tbl_fcc_AlertDefinitionsHistory where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";
            // Destinations are found through the action rows, so this statement must run before
            // statement4 deletes those actions.
            string statement3 = "DELETE FROM tbl_fcc_AlertDefinitionsActionsDestination WHERE ActionDestinationId In (SELECT ActionDestinationId FROM tbl_fcc_AlertDefinitionsActions WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId);";
            string statement4 = "DELETE FROM tbl_fcc_AlertDefinitionsActions where ProductId = @ProductId and ProductAlertId = @ProductAlertId;";

            // Execution order: history, destinations, actions, then the definition. Once the
            // history rows are gone, alerts of this model no longer appear in the alert queries
            // that join on history.
            sqlComm.CommandText = Statement2 + statement3 + statement4 + Statement;

            sqlComm.Parameters.AddWithValue("@ProductId", ProductId);
            sqlComm.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);

            sqlComm.Connection = sqlConn;
            sqlConn.Open();
            // The four deletes commit or roll back as one unit.
            tran = sqlConn.BeginTransaction(IsolationLevel.Serializable);
            sqlComm.Transaction = tran;
            SqlContext.Pipe.ExecuteAndSend(sqlComm);
            tran.Commit();
            sqlConn.Close();
            sqlConn = null;
         }
         catch (Exception ex)
         {
            if (tran != null)
               tran.Rollback();

            throw ex;
         }
         finally
         {
            if (sqlConn != null && sqlConn.State == ConnectionState.Open)
            {
               sqlConn.Close();
               sqlConn = null;
            }
         }
      }
   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will update a alert model
   /// </summary>
   /// <param name="ProductId"></param>
   /// <param name="ProductAlertId"></param>
   /// <param name="OwnerTypeId"></param>
   /// <param name="ServerId"></param>
   /// <param name="UserName"></param>
   /// <param name="AlertSeverityId"></param>
   /// <param name="AlertDefinitionShortName"></param>
   /// <param name="AlertDefinitionDescription"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void UpdateAlertModel(
                                      SqlInt32 ProductId,
                                      SqlInt32 ProductAlertId,
                                      SqlInt32 OwnerTypeId,
                                      SqlGuid ServerId,
                                      SqlString UserName,
                                      SqlInt32 AlertSeverityId,
                                      SqlString AlertDefinitionShortName,
                                      SqlString AlertDefinitionDescription)
   {
      SqlConnection sqlConn = null;
      SqlTransaction tran = null;

      using (sqlConn = new SqlConnection("context connection=true"))
      {
         SqlCommand sqlComm = new SqlCommand();
         try
         {
            //Ineserting into tbl_fcc_AlertDefinitionsHistory
            string StrAlertHistoryInsert = @"INSERT INTO tbl_fcc_AlertDefinitionsHistory (ProductId,ProductAlertId,DateModified,OwnerTypeId, ServerId, UserName, AlertSeverityId, AlertDefinitionShortName, AlertDefinitionDescription) VALUES(@ProductId,@ProductAlertId,@DateModified,@OwnerTypeId, @ServerId, @UserName, @AlertSeverityId, @AlertDefinitionShortName, @AlertDefinitionDescription)";

            //Updating into tbl_fcc_AlertDefinitions
            string StrAlertDefinitionUpdate = @"UPDATE tbl_fcc_AlertDefinitions set OwnerTypeId = @OwnerTypeId, ServerId=@ServerId, UserName=@UserName, AlertSeverityId=@AlertSeverityId, AlertDefinitionShortName=@AlertDefinitionShortName, AlertDefinitionDescription=@AlertDefinitionDescription WHERE ProductId = @ProductId and ProductAlertId = @ProductAlertId;";

            // The update runs first, then a history row records the new values with DateModified,
            // so history gains one row per saved version. The history row is added even when no
            // definition matches.
            sqlComm.CommandText = StrAlertDefinitionUpdate + StrAlertHistoryInsert;

            sqlComm.Parameters.AddWithValue("@ProductId", ProductId);
            sqlComm.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
            sqlComm.Parameters.AddWithValue("@DateModified", System.DateTime.Now);
            sqlComm.Parameters.AddWithValue("@OwnerTypeId", OwnerTypeId);
            sqlComm.Parameters.AddWithValue("@ServerId", ServerId);
            sqlComm.Parameters.AddWithValue("@UserName", UserName);
            sqlComm.Parameters.AddWithValue("@AlertSeverityId", AlertSeverityId);
            sqlComm.Parameters.AddWithValue("@AlertDefinitionShortName", AlertDefinitionShortName);
            sqlComm.Parameters.AddWithValue("@AlertDefinitionDescription", AlertDefinitionDescription);

            sqlComm.Connection = sqlConn;
            sqlConn.Open();
            tran = sqlConn.BeginTransaction(IsolationLevel.Serializable);
            sqlComm.Transaction = tran;
            SqlContext.Pipe.ExecuteAndSend(sqlComm);
            tran.Commit();
            sqlConn.Close();
            sqlConn = null;
         }
         catch (Exception ex)
         {
            if (tran != null)
               tran.Rollback();

            throw ex;
         }
         finally
         {
            if (sqlConn != null && sqlConn.State == ConnectionState.Open)
            {
               sqlConn.Close();
               sqlConn = null;
            }
         }
      }
   }


   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will update the action destination of an alert model
   /// </summary>
   /// <param name="ProductId"></param>
   /// <param name="ProductAlertId"></param>
   /// <param name="AlertActionTypeId"></param>
   /// <param name="ActionDestinationDescription"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void UpdateAlertModelDestinations(
                                       SqlInt32 ProductId,
                                       SqlInt32 ProductAlertId,
                                       SqlInt32 AlertActionTypeId,
                                       SqlString ActionDestinationDescription)
   {

      SqlConnection sqlConn = null;
      SqlTransaction tran = null;

      using (sqlConn = new SqlConnection("context connection=true"))
      {
         SqlCommand sqlComm = new SqlCommand();
         try
         {
            // The subquery must yield at most one ActionDestinationId. More than one action of
            // this type on the model raises an error and rolls back. If no action matches, or the
            // action has no destination, nothing is updated.
            string StrAlertActionUpdate = "UPDATE tbl_fcc_AlertDefinitionsActionsDestination SET ActionDestinationDescription = @ActionDestinationDescription WHERE ActionDestinationId = (SELECT ActionDestinationId FROM tbl_fcc_AlertDefinitionsActions WHERE ProductId=@ProductId AND ProductAlertId=@ProductAlertId AND AlertActionTypeId=@AlertActionTypeId)";

            sqlComm.CommandText = StrAlertActionUpdate;

            sqlComm.Parameters.AddWithValue("@ProductId", ProductId);
            sqlComm.Parameters.AddWithValue("@ProductAlertId", ProductAlertId);
            sqlComm.Parameters.AddWithValue("@AlertActionTypeId", AlertActionTypeId);
            sqlComm.Parameters.AddWithValue("@ActionDestinationDescription", ActionDestinationDescription);

            sqlComm.Connection = sqlConn;
            sqlConn.Open();
            tran = sqlConn.BeginTransaction(IsolationLevel.Serializable);
            sqlComm.Transaction = tran;
            SqlContext.Pipe.ExecuteAndSend(sqlComm);
            tran.Commit();
            sqlConn.Close();
            sqlConn = null;
         }
         catch (Exception ex)
         {
            if (tran != null)
               tran.Rollback();

            throw ex;
         }
         finally
         {
            if (sqlConn != null && sqlConn.State == ConnectionState.Open)
            {
               sqlConn.Close();
               sqlConn = null;
            }
         }
      }
   }

   /// <summary>
   /// this stored procedure will be called from data API
   /// It will add a new alert and return its id.
   /// </summary>
   /// <param name="AlertDefinitionId">AlertDefinitionId for the product</param>
   /// <param name="AlertStatusId"></param>
   /// <param name="LogTime">time the alert was logged</param>
   /// <param name="AlertDescription">description of the alert</param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void AddAlert(
                                          SqlInt32 AlertDefinitionId,
                                          SqlInt32 AlertStatusId,
                                          SqlDateTime LogTime,
                                          SqlString AlertDescription
                                      )
   {
      using (SqlConnection sqlConn = new SqlConnection("context connection=true"))
      {
         SqlCommand sqlComm = new SqlCommand();
         try
         {
            // Inserting into tbl_fcc_Alerts
            string StrAlertsInsert = " INSERT INTO tbl_fcc_Alerts (AlertDefinitionId,AlertStatusId,LogTime,AlertDescription) " +
                                             "VALUES(@AlertDefinitionId,@AlertStatusId,@LogTime,@AlertDescription);";
            // SCOPE_IDENTITY returns the identity from the INSERT just above in this batch, and the
            // id is sent back to the caller as a result set.
            StrAlertsInsert = StrAlertsInsert + " SELECT SCOPE_IDENTITY()";

            sqlComm.CommandText = StrAlertsInsert;

            sqlComm.Parameters.AddWithValue("@AlertDefinitionId", AlertDefinitionId);
            sqlComm.Parameters.AddWithValue("@AlertStatusId", AlertStatusId);
            // LogTime comes from the caller. The date-range, newer-than and age-based queries all
            // compare against this value.
            sqlComm.Parameters.AddWithValue("@LogTime", LogTime);
            sqlComm.Parameters.AddWithValue("@AlertDescription", AlertDescription);

            sqlComm.Connection = sqlConn;
            sqlConn.Open();
            SqlContext.Pipe.ExecuteAndSend(sqlComm);
         }
         finally
         {
            sqlConn.Close();
         }
      }
   }

   /// <summary>
   /// Attaches a workstation to an alert, adding the workstation first if it is unknown.
   /// </summary>
   /// <param name="AlertId"></param>
   /// <param name="WorkstationGuid"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void AddAlertMachines(SqlInt32 AlertId, SqlGuid WorkstationGuid)
   {
      using (SqlConnection sqlConn = new SqlConnection("context connection=true"))
      {
         SqlCommand sqlComm = new SqlCommand();
         try
         {
            StringBuilder SQLStatement = new StringBuilder();
            SQLStatement.AppendLine("DECLARE @WorkstationId INT");
            // Looks up the workstation. If it is unknown, the batch creates it through the
            // FCC_AddOrUpdateWorkstationData procedure with only the GUID set, then reads the new
            // id. For such input, FCC_AddOrUpdateWorkstationData above updates no row, so it
            // inserts a bare workstation with no adapters.
            SQLStatement.AppendLine("SELECT @WorkstationId = WorkstationId FROM tbl_Workstations WHERE WorkstationGuid = @WorkstationGuid;");
            SQLStatement.AppendLine("IF @WorkstationId IS NULL");
            SQLStatement.AppendLine("BEGIN");
            SQLStatement.AppendLine("EXEC [dbo].[FCC_AddOrUpdateWorkstationData] @WorkstationGuid = @WorkstationGuid,");
            SQLStatement.AppendLine("@WorkstationName = NULL, @ServerId = NULL,");
            SQLStatement.AppendLine("@OsInfo = NULL, @OsName = NULL,");
            SQLStatement.AppendLine("@DomainDns = NULL, @IpAdapter = NULL;");
            SQLStatement.AppendLine("SELECT @WorkstationId = WorkstationId FROM tbl_Workstations WHERE WorkstationGuid = @WorkstationGuid;");
            SQLStatement.AppendLine("END");
            // Links the alert to the workstation. No check for an existing link is made here, so
            // each call issues a new insert.
            SQLStatement.AppendLine("INSERT INTO tbl_fcc_AlertMachines (AlertId, WorkstationId) VALUES(@AlertId, @WorkstationId)");

            sqlComm.CommandText = SQLStatement.ToString();

            sqlComm.Parameters.AddWithValue("@AlertId", AlertId);
            sqlComm.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);

            sqlComm.Connection = sqlConn;
            sqlConn.Open();
            SqlContext.Pipe.ExecuteAndSend(sqlComm);
         }
         finally
         {
            sqlConn.Close();
         }
      }
   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will delete the alerts listed in the temporary table.
   /// </summary>
   /// <param name="alertIdTableName">name of the temporary table holding the AlertIds to delete</param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void DeleteAlerts(SqlString alertIdTableName)
   {
      using (SqlConnection sqlConn = new SqlConnection("context connection=true"))
      {
         SqlCommand sqlComm = new SqlCommand();
         // OUTPUT deleted.AlertId sends back only the ids actually removed. Ids in the temp table
         // with no matching alert are not reported. The temp table needs an AlertId column, ']' is
         // doubled as in GetAlertsByWorkstations, and the table is dropped at the end.
         sqlComm.CommandText = string.Format(@"DELETE FROM tbl_fcc_Alerts
                  OUTPUT deleted.AlertId
                  WHERE AlertId IN
                     (SELECT AlertId FROM [#{0}]); DROP TABLE [#{0}]", alertIdTableName.ToString().Replace("]", "]]"));

         sqlComm.Connection = sqlConn;
         sqlConn.Open();
         SqlContext.Pipe.ExecuteAndSend(sqlComm);
      }
   }

   /// <summary>
   /// this stored procedure will be called from data API.
   /// It will delete alerts older than the specified date in the parameter.
   /// </summary>
   /// <param name="LogTime">pass LogTime/date to delete the row</param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void DeleteAlertsOlderThanDate(SqlDateTime LogTime)
   {
      using (SqlConnection sqlConn = new SqlConnection("context connection=true"))
      {
         SqlCommand sqlComm = new SqlCommand();
         try
         {
            // Uses a strict comparison, so an alert logged exactly at LogTime stays.
            sqlComm.CommandText = @"DELETE FROM tbl_fcc_Alerts WHERE LogTime < @LogTime";
            sqlComm.Parameters.AddWithValue("@LogTime", LogTime);
            sqlComm.Connection = sqlConn;
            sqlConn.Open();
            SqlContext.Pipe.ExecuteAndSend(sqlComm);
         }
         finally
         {
            sqlConn.Close();
         }
      }
   }

   /// <summary>
   /// Sets the status of the alerts listed in the temporary table.
   /// </summary>
   /// <param name="alertIdTableName"></param>
   /// <param name="alertStatusId"></param>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void UpdateAlertStatus(SqlString alertIdTableName, SqlInt32 alertStatusId)
   {
      using (SqlConnection sqlConn = new SqlConnection("context connection=true"))
      {
         SqlCommand sqlComm = new SqlCommand();
         try
         {

            // OUTPUT inserted.AlertId returns the ids that received the new status. Temp table
            // handling matches DeleteAlerts.
            string statement = string.Format(@"UPDATE tbl_fcc_Alerts 
                  SET AlertStatusId = @alertStatusId 
                  OUTPUT inserted.AlertId 
                  WHERE AlertId IN 
                     (SELECT AlertId from [#{0}]); DROP TABLE [#{0}]", alertIdTableName.ToString().Replace("]", "]]"));

            sqlComm.CommandText = statement;
            sqlComm.Parameters.AddWithValue("@alertStatusId", alertStatusId);
            sqlComm.Connection = sqlConn;

            sqlConn.Open();

            SqlContext.Pipe.ExecuteAndSend(sqlComm);
         }
         finally
         {
            sqlConn.Close();
         }
      }
   }

   /// <summary>
   /// this stored procedure will return all GUIDs
   /// from tbl_Workstations.We will use this to populate
   /// the update event queue in SDH
   /// </summary>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetAllRDBWorkstationsGuid()
   {
      #region constants

      // Returns every workstation GUID with no filter, so the result grows with the table.
      string SqlStatement = "SELECT WorkstationGuid FROM tbl_Workstations";
      #endregion
      #region variables
      using (SqlConnection SqlConObj = new SqlConnection("context connection=true"))
      {
         SqlCommand Cmd = new SqlCommand(SqlStatement, SqlConObj);
         Cmd.CommandTimeout = CommandTimeoutSeconds;
         SqlConObj.Open();
         SqlContext.Pipe.ExecuteAndSend(Cmd);
         SqlConObj.Close();
      }
      #endregion
   }

   /// <summary>
   /// this stored procedure will return the ProductId
   /// of the given ProductGuid from tbl_Products.
   /// </summary>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetProductIdFromProductGuid(SqlString ProductGuid)
   {
      #region constants

      // One row per matching product and an empty set for an unknown GUID. Same query as
      // GetProductId, but with CommandTimeoutSeconds set.
      string SqlStatement = "SELECT ProductId FROM tbl_Products WHERE ProductGuid = @ProductGuid";

      #endregion
      #region variables
      using (SqlConnection SqlConObj = new SqlConnection("context connection=true"))
      {
         SqlCommand Cmd = new SqlCommand(SqlStatement, SqlConObj);
         Cmd.CommandTimeout = CommandTimeoutSeconds;
         Cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
         SqlConObj.Open();
         SqlContext.Pipe.ExecuteAndSend(Cmd);
         SqlConObj.Close();
      }
      #endregion
   }

   /// <summary>
   /// this stored procedure will return the SchemaVersion
   /// of the given ProductGuid from tbl_Products.
   /// </summary>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetProductSchemaVersion(SqlString ProductGuid)
   {
      #region constants

      // Returns the SchemaVersion written by AddOrUpdateProductData. InsertProductData does not
      // set this column.
      string SqlStatement = "SELECT SchemaVersion FROM tbl_Products WHERE ProductGuid = @ProductGuid";

      #endregion
      #region variables
      using (SqlConnection SqlConObj = new SqlConnection("context connection=true"))
      {
         SqlCommand Cmd = new SqlCommand(SqlStatement, SqlConObj);
         Cmd.CommandTimeout = CommandTimeoutSeconds;
         Cmd.Parameters.AddWithValue("@ProductGuid", ProductGuid);
         SqlConObj.Open();
         SqlContext.Pipe.ExecuteAndSend(Cmd);
         SqlConObj.Close();
      }
      #endregion
   }

   /// <summary>
   /// this stored procedure will return the WorkstationId
   /// of the given WorkstationGuid from tbl_Workstations.
   /// </summary>
   [Microsoft.SqlServer.Server.SqlProcedure]
   public static void GetWorkstationIdFromWksGuid(SqlString WorkstationGuid)
   {
      #region constants

      // Returns the id that the MAC rows and alert links store for the workstation, and an empty
      // set for an unknown GUID.
      string SqlStatement = "SELECT WorkstationId FROM tbl_Workstations WHERE WorkstationGuid = @WorkstationGuid";

      #endregion
      #region variables
      using (SqlConnection SqlConObj = new SqlConnection("context connection=true"))
      {
         SqlCommand Cmd = new SqlCommand(SqlStatement, SqlConObj);
         Cmd.CommandTimeout = CommandTimeoutSeconds;
         Cmd.Parameters.AddWithValue("@WorkstationGuid", WorkstationGuid);
         SqlConObj.Open();
         SqlContext.Pipe.ExecuteAndSend(Cmd);
         SqlConObj.Close();
      }
      #endregion
   }
};
