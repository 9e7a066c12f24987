using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using System.Threading;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// The data store over the operational database: workstation status in one table per product
    /// ("tbl{product guid}_Status", one column per status item), the product event log, and the
    /// change bookkeeping kept by the database's stored procedures. Table and column names come
    /// from the ODB cache. Any database failure is thrown as a DataStoreException.
    /// Change notifications: a store made with notification on watches the change stamps of the
    /// database and raises StatusInsertUpdate, LogEventsInsert and WorkstationIdChanged when they
    /// move; removing workstations raises StatusDelete with their ids.
    /// </summary>
    public class ConsoleDataStoreAccess : DataStoreAccessBase
    {
        /// <summary>
        /// Guards the subscriber lists of every store.
        /// </summary>
        protected static readonly object g_eventsLock = new object();

        /// <summary>
        /// How often a notifying store looks at the database's change stamps.
        /// </summary>
        private const int ChangePollPeriodMS = 1000;

        private const string LogEventsColumns = "MachineId uniqueidentifier PRIMARY KEY";
        private const string StatusMachineIdColumn = "MachineId nvarchar(38) PRIMARY KEY";

        private byte[] m_StatusTimeStamp;
        private byte[] m_SwitchesTimeStamp;
        private ODBCacheProvider m_CacheProvider;
        private readonly Dictionary<EnterpiseNotification, DBChanged> m_Subscribers;
        private DBChanged m_StatusInsertUpdate;
        private DBChanged m_LogEventsInsert;
        // A removal is made through whichever store the caller holds (a per-call store of the
        // service, the console's), so its subscribers are kept for every store.
        private static DBChanged g_StatusDelete;
        private Timer m_ChangeTimer;
        private readonly object m_CheckLock = new object();
        private byte[] m_LastStatusStamp;
        private byte[] m_LastEventsStamp;
        private byte[] m_LastSwitchesStamp;

        protected ConsoleDataStoreAccess(bool notify)
        {
            m_Subscribers = new Dictionary<EnterpiseNotification, DBChanged>();
            if (notify)
            {
                m_ChangeTimer = new Timer(OnChangeTimer, null, ChangePollPeriodMS, ChangePollPeriodMS);
            }
        }

        /// <summary>
        /// The ODB cache loads from the database on first use, not when the store is made: the
        /// server builds its stores before it has checked that the database is reachable.
        /// </summary>
        private ODBCacheProvider CacheProvider
        {
            get { return m_CacheProvider ?? (m_CacheProvider = new ODBCacheProvider(ServerConfig.Instance.DataStore.ConnectionString)); }
        }

        /// <summary>
        /// The store the server's components use: it stamps the status it writes with this
        /// server's id and reads only this server's rows; notifications, when asked for, come at
        /// most once per ConsoleConfig.MinimumTimeBetweenDatabaseNotificationsMS.
        /// </summary>
        public static DataStoreAccessBase CreateServerDataStoreAccess(bool enableNotification)
        {
            return new DataStoreAccessServerFilter(new ConsoleDataStoreAccessEx_Delay(enableNotification));
        }

        /// <summary>
        /// A store without notifications, for one-off maintenance work (product tables, the map,
        /// old transitions, moving old log history).
        /// </summary>
        public static ConsoleDataStoreAccess CreateSpecialDataStore()
        {
            return new ConsoleDataStoreAccess(false);
        }

        protected internal override byte[] StatusTimeStamp
        {
            get { return m_StatusTimeStamp; }
            set { m_StatusTimeStamp = value; }
        }

        protected internal override byte[] SwitchesTimeStamp
        {
            get { return m_SwitchesTimeStamp; }
            set { m_SwitchesTimeStamp = value; }
        }

        private static string ServerIdString
        {
            get { return ServerConfig.Instance.ServerId.ToString(); }
        }

        private string CoreTableName
        {
            get { return CacheProvider.GetTableName(ObvilixCoreConstants.CoreLoadinProductId); }
        }

        protected override void Dispose(bool isDisposing)
        {
            base.Dispose(isDisposing);
            if (isDisposing && m_ChangeTimer != null)
            {
                m_ChangeTimer.Dispose();
                m_ChangeTimer = null;
            }
        }

        #region Notifications

        public virtual event DBChanged StatusInsertUpdate
        {
            add { lock (g_eventsLock) { m_StatusInsertUpdate = (DBChanged)Delegate.Combine(Delegate.Remove(m_StatusInsertUpdate, value), value); } }
            remove { lock (g_eventsLock) { m_StatusInsertUpdate = (DBChanged)Delegate.Remove(m_StatusInsertUpdate, value); } }
        }

        public virtual event DBChanged LogEventsInsert
        {
            add { lock (g_eventsLock) { m_LogEventsInsert = (DBChanged)Delegate.Combine(Delegate.Remove(m_LogEventsInsert, value), value); } }
            remove { lock (g_eventsLock) { m_LogEventsInsert = (DBChanged)Delegate.Remove(m_LogEventsInsert, value); } }
        }

        /// <summary>
        /// Status and log-event inserts go through the two events, so a derived store can stand
        /// between them and the subscriber; every other type is kept here by type.
        /// </summary>
        public override void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType)
        {
            if (notifType == EnterpiseNotification.StatusInsertUpdate)
            {
                StatusInsertUpdate += delegateChanged;
            }
            else if (notifType == EnterpiseNotification.LogEventsInsert)
            {
                LogEventsInsert += delegateChanged;
            }
            else if (notifType == EnterpiseNotification.StatusDelete)
            {
                lock (g_eventsLock) { g_StatusDelete = (DBChanged)Delegate.Combine(Delegate.Remove(g_StatusDelete, delegateChanged), delegateChanged); }
            }
            else
            {
                lock (g_eventsLock)
                {
                    DBChanged current;
                    m_Subscribers.TryGetValue(notifType, out current);
                    m_Subscribers[notifType] = (DBChanged)Delegate.Combine(Delegate.Remove(current, delegateChanged), delegateChanged);
                }
            }
        }

        /// <summary>
        /// The period is not used here; ConsoleDataStoreAccessEx_Delay throttles.
        /// </summary>
        public override void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType, int minPeriodBetweenNotificationsMS)
        {
            SubscribeToLksNotifications(delegateChanged, notifType);
        }

        public override void UnsubscribeFromNotifications(DBChanged delegateChanged)
        {
            StatusInsertUpdate -= delegateChanged;
            LogEventsInsert -= delegateChanged;
            lock (g_eventsLock)
            {
                g_StatusDelete = (DBChanged)Delegate.Remove(g_StatusDelete, delegateChanged);
                foreach (EnterpiseNotification type in m_Subscribers.Keys.ToList())
                {
                    m_Subscribers[type] = (DBChanged)Delegate.Remove(m_Subscribers[type], delegateChanged);
                }
            }
        }

        /// <summary>
        /// Raises a change to the subscribers of its type. Decorators and the combined store
        /// route their changes here too.
        /// </summary>
        protected internal override void NotifySubscribers(object sender, ChangeEventArgs args)
        {
            DBChanged handler;
            lock (g_eventsLock)
            {
                if (args.EventType == EnterpiseNotification.StatusInsertUpdate)
                    handler = m_StatusInsertUpdate;
                else if (args.EventType == EnterpiseNotification.LogEventsInsert)
                    handler = m_LogEventsInsert;
                else if (args.EventType == EnterpiseNotification.StatusDelete)
                    handler = g_StatusDelete;
                else
                    m_Subscribers.TryGetValue(args.EventType, out handler);
            }
            if (handler != null)
            {
                handler(sender, args);
            }
        }

        /// <summary>
        /// The first look only records the stamps; later ones raise a change for each stamp that
        /// moved. A stamp that cannot be read is tried again on the next look.
        /// </summary>
        private void OnChangeTimer(object state)
        {
            // A look still running when the next one is due makes that one skip.
            if (!Monitor.TryEnter(m_CheckLock))
                return;
            try
            {
                CheckStamp("SELECT MAX(TmpStmp) FROM tbl_LKSWatchStatusItems WHERE ServerId=@serverId", true, ref m_LastStatusStamp, EnterpiseNotification.StatusInsertUpdate);
                CheckStamp("SELECT MAX(TmpStmp) FROM tbl_LKSWatchEventItems WHERE ServerId=@serverId", true, ref m_LastEventsStamp, EnterpiseNotification.LogEventsInsert);
                CheckStamp("SELECT MAX(TmpStmp) FROM tbl_WksTransitionLog", false, ref m_LastSwitchesStamp, EnterpiseNotification.WorkstationIdChanged);
            }
            finally
            {
                Monitor.Exit(m_CheckLock);
            }
        }

        private void CheckStamp(string query, bool byServer, ref byte[] last, EnterpiseNotification notifType)
        {
            try
            {
                byte[] stamp = ReadStamp(query, byServer) ?? new byte[0];
                byte[] previous = last;
                last = stamp;
                if (previous != null && !SameStamp(stamp, previous))
                {
                    NotifySubscribers(this, new ChangeEventArgs(notifType));
                }
            }
            catch (Exception ex)
            {
                m_tracer.Trace("In ConsoleDataStoreAccess: failed to check the database for " + notifType + " changes.", ex);
            }
        }

        private static bool SameStamp(byte[] a, byte[] b)
        {
            return a.SequenceEqual(b);
        }

        private byte[] ReadStamp(string query, bool byServer)
        {
            return Run(conn =>
            {
                SqlCommand cmd = SqlClientFactory.CreateCommand(query, conn);
                if (byServer)
                    cmd.Parameters.AddWithValue("@serverId", ServerIdString);
                return cmd.ExecuteScalar() as byte[];
            });
        }

        #endregion

        #region Database helpers

        /// <summary>
        /// Runs work on an open connection; database failures come out as DataStoreException.
        /// </summary>
        protected T Run<T>(Func<SqlConnection, T> work)
        {
            try
            {
                using (SqlConnection conn = SqlClientFactory.CreateConnection())
                {
                    conn.Open();
                    return work(conn);
                }
            }
            catch (DataStoreException)
            {
                throw;
            }
            catch (SqlException ex)
            {
                throw CreateDataStoreException(ex);
            }
            catch (InvalidOperationException ex)
            {
                throw CreateDataStoreException(ex);
            }
        }

        private static SqlCommand Procedure(string name, SqlConnection conn)
        {
            SqlCommand cmd = SqlClientFactory.CreateCommand(name, conn);
            cmd.CommandType = CommandType.StoredProcedure;
            return cmd;
        }

        private static DataTable Fill(SqlCommand cmd, string tableName)
        {
            DataTable table = new DataTable(tableName);
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                adapter.Fill(table);
            }
            return table;
        }

        /// <summary>
        /// Creates #name on the connection holding the given ids, several hundred rows per insert
        /// so that long lists stay within the parameter limit of one command.
        /// </summary>
        private static string CreateIdTable(SqlConnection conn, string prefix, string column, IEnumerable<object> ids)
        {
            string name = prefix + Guid.NewGuid().ToString("N");
            SqlClientFactory.CreateCommand(string.Format("CREATE TABLE #{0} ({1})", name, column), conn).ExecuteNonQuery();
            List<object> all = ids.Distinct().ToList();
            for (int start = 0; start < all.Count; start += 500)
            {
                List<object> batch = all.Skip(start).Take(500).ToList();
                SqlCommand insert = SqlClientFactory.CreateCommand(string.Format("INSERT INTO #{0} VALUES {1}", name,
                    string.Join(",", batch.Select((id, n) => "(@id" + n + ")").ToArray())), conn);
                for (int n = 0; n < batch.Count; n++)
                    insert.Parameters.AddWithValue("@id" + n, batch[n]);
                insert.ExecuteNonQuery();
            }
            return name;
        }

        /// <summary>
        /// The workstations as the log tables key them; the log and delete procedures read the
        /// table and drop it.
        /// </summary>
        private static string CreateWorkstationTable(SqlConnection conn, IEnumerable<WorkstationId> workstations)
        {
            return CreateIdTable(conn, "Wks_", LogEventsColumns, workstations.Select(w => (object)w.guid));
        }

        private static string CreateProductEventsTable(SqlConnection conn, IEnumerable<ProductEventId> events)
        {
            string name = "Evt_" + Guid.NewGuid().ToString("N");
            SqlClientFactory.CreateCommand(string.Format("CREATE TABLE #{0} (ProductId nvarchar(38), ActionEventId int)", name), conn).ExecuteNonQuery();
            foreach (ProductEventId id in events)
            {
                SqlCommand insert = SqlClientFactory.CreateCommand(string.Format("INSERT INTO #{0} (ProductId, ActionEventId) VALUES (@productId, @actionEventId)", name), conn);
                insert.Parameters.AddWithValue("@productId", id.ProductId.Guid.ToString("B"));
                insert.Parameters.AddWithValue("@actionEventId", (int)id.EventId);
                insert.ExecuteNonQuery();
            }
            return name;
        }

        private static string Bracket(string identifier)
        {
            return "[" + identifier.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Name of the status table of a product, as the clients' caches name it.
        /// </summary>
        private static string ProductTableName(ProductId product)
        {
            string guid = product.ToString().Trim(new char[] { '{', '}' }).Replace('-', '_');
            if (product == ObvilixCoreConstants.CoreLoadinProductId)
                guid = guid.ToUpper();
            return "tbl" + guid + "_Status";
        }

        private static string ColumnName(StatusItemId item)
        {
            return ProductTableName(item.ProductId) + "_" + item.Id;
        }

        #endregion

        #region Status

        public override int UpdateStatus(WorkstationStatus workstationStatus)
        {
            return Run(conn =>
            {
                int rows = 0;
                List<string> changedColumns = new List<string>();
                foreach (KeyValuePair<ProductId, List<StatusItem>> product in workstationStatus.GetStatusItemsByProduct())
                {
                    string table = CacheProvider.GetTableName(product.Key);
                    List<string> columns = product.Value.Select(item => table + "_" + item.StatusItemId.Id).ToList();
                    SqlCommand cmd = SqlClientFactory.CreateCommand();
                    cmd.Connection = conn;
                    cmd.Parameters.AddWithValue("@machineId", workstationStatus.WorkstationId.ToString());
                    for (int n = 0; n < columns.Count; n++)
                    {
                        cmd.Parameters.AddWithValue("@p" + n, product.Value[n].Value ?? (object)DBNull.Value);
                    }
                    string sets = string.Join(", ", columns.Select((c, n) => Bracket(c) + "=@p" + n).ToArray());
                    string names = string.Join(", ", columns.Select(c => Bracket(c)).ToArray());
                    string values = string.Join(", ", columns.Select((c, n) => "@p" + n).ToArray());
                    cmd.CommandText = string.Format(
                        "IF EXISTS (SELECT 1 FROM {0} WHERE MachineId=@machineId) UPDATE {0} SET {1} WHERE MachineId=@machineId " +
                        "ELSE INSERT INTO {0} (MachineId, {2}) VALUES (@machineId, {3});",
                        Bracket(table), sets, names, values);
                    rows += cmd.ExecuteNonQuery();
                    changedColumns.AddRange(columns);
                }

                if (changedColumns.Count > 0)
                {
                    SqlCommand lks = Procedure("UpsertLKSWatchStatusItems", conn);
                    lks.Parameters.AddWithValue("@items", string.Join(",", changedColumns.ToArray()));
                    lks.Parameters.AddWithValue("@statusChangeTime", DateTime.Now);
                    lks.Parameters.AddWithValue("@serverId", ServerIdString);
                    lks.ExecuteNonQuery();
                }
                return rows;
            });
        }

        public override void UpdateStatusForWorkstationList(IEnumerable<StatusItem> statusItems, IEnumerable<WorkstationId> workstationIds)
        {
            foreach (WorkstationId workstation in workstationIds)
            {
                UpdateStatus(new WorkstationStatus(workstation, statusItems.ToList()));
            }
        }

        public override List<WorkstationId> GetAllWorkstations()
        {
            return Run(conn =>
            {
                SqlCommand cmd = Procedure("GetAllWorkstations", conn);
                cmd.Parameters.AddWithValue("@coreTableName", CoreTableName);
                return Fill(cmd, "Workstations").AsEnumerable().Select(row => new WorkstationId(row[0].ToString())).ToList();
            });
        }

        public override Dictionary<WorkstationId, string> GetAllWksNames()
        {
            return Run(conn =>
            {
                SqlCommand cmd = Procedure("GetAllWksNames", conn);
                cmd.Parameters.AddWithValue("@coreTableName", CoreTableName);
                var names = new Dictionary<WorkstationId, string>();
                foreach (DataRow row in Fill(cmd, "Names").Rows)
                {
                    names[new WorkstationId(row[0].ToString())] = row[1] as string;
                }
                return names;
            });
        }

        /// <summary>
        /// The id's text when the workstation has no name.
        /// </summary>
        public override string GetWorkstationName(WorkstationId wksId)
        {
            string name;
            GetAllWksNames().TryGetValue(wksId, out name);
            return string.IsNullOrEmpty(name) ? wksId.ToString() : name;
        }

        /// <summary>
        /// MachineId, then the columns of the core table and of each product table given, one row
        /// per workstation of the core table (all of them when workstations is null; with
        /// statusFlags, only those whose core status flags hold all of them).
        /// </summary>
        private DataTable QueryStatus(SqlConnection conn, IEnumerable<string> tables, IEnumerable<WorkstationId> workstations, int? statusFlags)
        {
            string core = CoreTableName;
            Dictionary<string, string> allColumns = CacheProvider.GetAllProductTableColumns();
            List<string> tableList = new List<string> { core };
            tableList.AddRange(tables.Where(t => t != core));

            StringBuilder query = new StringBuilder("SELECT " + Bracket(core) + ".MachineId");
            foreach (string table in tableList)
            {
                string columns;
                if (allColumns.TryGetValue(table, out columns) && !string.IsNullOrEmpty(columns))
                {
                    foreach (string column in columns.Split(','))
                        query.Append(", " + Bracket(table) + "." + Bracket(column));
                }
            }
            query.Append(" FROM " + Bracket(core));
            foreach (string table in tableList.Skip(1))
            {
                query.AppendFormat(" LEFT OUTER JOIN {0} ON {0}.MachineId={1}.MachineId", Bracket(table), Bracket(core));
            }

            SqlCommand cmd = SqlClientFactory.CreateCommand();
            cmd.Connection = conn;
            List<string> conditions = new List<string>();
            if (workstations != null)
            {
                string wksTable = CreateIdTable(conn, "Sel_", StatusMachineIdColumn, workstations.Select(w => (object)w.ToString()));
                conditions.Add(string.Format("EXISTS (SELECT 1 FROM #{0} WHERE #{0}.MachineId={1}.MachineId)", wksTable, Bracket(core)));
            }
            if (statusFlags.HasValue)
            {
                conditions.Add(string.Format("(({0}.{1}&@flag)=@flag)", Bracket(core), Bracket(core + "_StatusFlags")));
                cmd.Parameters.AddWithValue("@flag", statusFlags.Value);
            }
            if (conditions.Count > 0)
                query.Append(" WHERE " + string.Join(" AND ", conditions.ToArray()));

            cmd.CommandText = query.ToString();
            return Fill(cmd, "Status");
        }

        public override StatusDataResult GetStatusData(ProductId prodId, List<WorkstationId> workstationGuids)
        {
            return Run(conn => new DSAHStatusDataResult(QueryStatus(conn, new[] { CacheProvider.GetTableName(prodId) }, workstationGuids, null)));
        }

        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            return Run(conn => new DSAHStatusDataResult(QueryStatus(conn, CacheProvider.GetAllProductTableNames(), workstationGuids, null)));
        }

        /// <summary>
        /// Every workstation, with the tables of the products the items belong to.
        /// </summary>
        public override StatusDataResult GetStatusData(List<StatusItemId> statusItemsIds)
        {
            return Run(conn => new DSAHStatusDataResult(QueryStatus(conn,
                statusItemsIds.Select(i => i.ProductId).Distinct().Select(p => CacheProvider.GetTableName(p)), null, null)));
        }

        public override StatusDataResult GetStatusDataAll()
        {
            return Run(conn =>
            {
                StatusTimeStamp = ReadStampOn(conn);
                return new DSAHStatusDataResult(QueryStatus(conn, CacheProvider.GetAllProductTableNames(), null, null));
            });
        }

        private static byte[] ReadStampOn(SqlConnection conn)
        {
            SqlCommand cmd = Procedure("GetLKSTimestamp", conn);
            cmd.Parameters.AddWithValue("@serverId", ServerIdString);
            cmd.Parameters.Add("@maxTmpStmp", SqlDbType.Binary, 8).Direction = ParameterDirection.Output;
            cmd.ExecuteNonQuery();
            return cmd.Parameters["@maxTmpStmp"].Value as byte[];
        }

        /// <summary>
        /// The workstations changed since StatusTimeStamp, which moves on to the latest change.
        /// A deadlock comes out as a DataStoreException whose text names it.
        /// </summary>
        public override StatusDataResult GetStatusDataRecent()
        {
            return Run(conn =>
            {
                SqlCommand cmd = Procedure("GetStatusDataRecentAll", conn);
                cmd.Parameters.AddWithValue("@coreTableName", CoreTableName);
                cmd.Parameters.AddWithValue("@serverId", ServerIdString);
                SqlParameter stamp = cmd.Parameters.Add("@tmpStmp", SqlDbType.Binary, 8);
                stamp.Direction = ParameterDirection.InputOutput;
                stamp.Value = (object)StatusTimeStamp ?? new byte[8];
                SqlParameter result = cmd.Parameters.Add("@result", SqlDbType.Int);
                result.Direction = ParameterDirection.ReturnValue;
                DataTable table = Fill(cmd, "Status");
                if (result.Value is int && (int)result.Value == 1205)
                {
                    throw new DataStoreException("GetStatusDataRecent failed.") { ORIGINALDESCRIPTION = "Transaction was deadlocked (deadlock victim)." };
                }
                StatusTimeStamp = stamp.Value as byte[];
                return new DSAHStatusDataResult(table);
            });
        }

        /// <summary>
        /// The workstations changed since StatusTimeStamp, with the tables of the products the
        /// items belong to; with no items, as GetStatusDataRecent.
        /// </summary>
        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            StatusDataResult recent = GetStatusDataRecent();
            if (prm == null || prm.Length == 0)
                return recent;
            List<WorkstationId> changed = recent.Data.Keys.ToList();
            return Run(conn => new DSAHStatusDataResult(QueryStatus(conn,
                prm.Select(i => i.ProductId).Distinct().Select(p => CacheProvider.GetTableName(p)), changed, null)));
        }

        public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
        {
            return Run(conn =>
            {
                DataTable table = QueryStatus(conn, CacheProvider.GetAllProductTableNames(), null, flags);
                return new DSAHStatusDataResult(table);
            });
        }

        public override RecentSwitchesIdResult GetRecentSwitchesId()
        {
            return Run(conn =>
            {
                SqlCommand cmd = Procedure("GetRecentSwitchesId", conn);
                SqlParameter bumper = cmd.Parameters.Add("@bumper", SqlDbType.Binary, 8);
                bumper.Direction = ParameterDirection.InputOutput;
                bumper.Value = (object)SwitchesTimeStamp ?? new byte[8];
                DataTable table = Fill(cmd, "Switches");
                SwitchesTimeStamp = bumper.Value as byte[];
                return new DSAHRecentSwitchesResult(table);
            });
        }

        public override int RemoveWorkstation(List<WorkstationId> workstationGuids)
        {
            int rows = Run(conn =>
            {
                string name = CreateIdTable(conn, "Rm_", StatusMachineIdColumn, workstationGuids.Select(w => (object)w.ToString()));
                SqlCommand cmd = Procedure("RemoveWks", conn);
                cmd.Parameters.AddWithValue("@tmpTblName", name);
                cmd.Parameters.AddWithValue("@coreTableName", CoreTableName);
                cmd.Parameters.Add("@nRows", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.ExecuteNonQuery();
                return (int)cmd.Parameters["@nRows"].Value;
            });
            NotifySubscribers(this, new ChangeEventArgs(EnterpiseNotification.StatusDelete, workstationGuids));
            return rows;
        }

        #endregion

        #region Event log

        public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            Guid product = productEvent.ProductEventId.ProductId.Guid;
            string mappedColumns = CacheProvider.GetMappedItems(product);
            Dictionary<string, string> mapped = CacheProvider.GetOriginalAndMappedItems(product);
            string mappedLogTime, mappedActionEventId;
            mapped.TryGetValue("LogTime", out mappedLogTime);
            mapped.TryGetValue("ActionEventId", out mappedActionEventId);
            int productNumberId = CacheProvider.GetProductId(product);

            return Run(conn =>
            {
                SqlCommand cmd = Procedure("LogProductEvent", conn);
                cmd.Parameters.AddWithValue("@machineId", workstationId.guid);
                cmd.Parameters.AddWithValue("@actionEventId", productEvent.ProductEventId.EventId.ToString());
                cmd.Parameters.AddWithValue("@productId", product.ToString("B"));
                cmd.Parameters.AddWithValue("@coreAgentLogTime", productEvent.LogTime);
                cmd.Parameters.AddWithValue("@productSequenceNumber", productEvent.ProductSequenceNumber.ToString());
                cmd.Parameters.AddWithValue("@extraDataXML", string.IsNullOrEmpty(productEvent.XmlData) ? SqlXml.Null : new SqlXml(new System.Xml.XmlTextReader(new System.IO.StringReader(productEvent.XmlData))));
                cmd.Parameters.AddWithValue("@mappedLogTime", mappedLogTime ?? string.Empty);
                cmd.Parameters.AddWithValue("@mappedActionEventId", mappedActionEventId ?? string.Empty);
                cmd.Parameters.AddWithValue("@mappedColumns", string.IsNullOrEmpty(mappedColumns) ? StatusColumnName.WksAgentLastEvent : mappedColumns);
                cmd.Parameters.AddWithValue("@productNumberId", productNumberId);
                cmd.Parameters.AddWithValue("@serverId", ServerIdString);
                SqlParameter result = cmd.Parameters.Add("@result", SqlDbType.Int);
                result.Direction = ParameterDirection.ReturnValue;
                cmd.ExecuteNonQuery();
                if (result.Value is int && (int)result.Value == 1205)
                {
                    throw new DataStoreException("LogProductEvent failed.") { ORIGINALDESCRIPTION = "Transaction was deadlocked (deadlock victim)." };
                }
                // Any other error the procedure reports (a duplicate, a bad column) logged nothing.
                return (result.Value is int && (int)result.Value != 0) ? 0 : 1;
            });
        }

        private LogHistoryResult LogHistory(List<WorkstationId> workstations, Func<SqlConnection, string, SqlCommand> procedure)
        {
            return Run(conn =>
            {
                string wksTable = CreateWorkstationTable(conn, workstations);
                return new DSAHLogHistoryResult(workstations, Fill(procedure(conn, wksTable), "LogHistory"));
            });
        }

        private LogHistoryResult LogHistory(List<WorkstationId> workstations, string name, params KeyValuePair<string, object>[] parameters)
        {
            return LogHistory(workstations, (conn, wksTable) =>
            {
                SqlCommand cmd = Procedure(name, conn);
                cmd.Parameters.AddWithValue("@tmpTableName", wksTable);
                foreach (KeyValuePair<string, object> parameter in parameters)
                    cmd.Parameters.AddWithValue(parameter.Key, parameter.Value);
                return cmd;
            });
        }

        private static KeyValuePair<string, object> P(string name, object value)
        {
            return new KeyValuePair<string, object>(name, value);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids)
        {
            return LogHistory(workstationGuids, "GetLogHistory");
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId)
        {
            return LogHistory(workstationGuids, "GetLogHistoryByProductId", P("@productId", productId.Guid));
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId)
        {
            return GetLogHistory(new List<WorkstationId> { workstationGuid }, productId);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, ProductId productId, int actionEventId)
        {
            return LogHistory(workstationGuids, "GetLogHistoryByProductIdAndEventId", P("@productId", productId.Guid.ToString("B")), P("@actionEventId", actionEventId));
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, ProductId productId, int actionEventId)
        {
            return GetLogHistory(new List<WorkstationId> { workstationGuid }, productId, actionEventId);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return LogHistory(workstationGuids, "GetLogHistoryRange", P("@dtFromIncl", dtFromIncl), P("@dtToIncl", dtToIncl));
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return GetLogHistory(new List<WorkstationId> { workstationGuid }, dtFromIncl, dtToIncl);
        }

        /// <summary>
        /// The latest maxItems events before dtEndExcl, oldest first.
        /// </summary>
        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, int maxItems, DateTime dtEndExcl)
        {
            return Run(conn =>
            {
                SqlCommand cmd = Procedure("GetOlderLogHistory", conn);
                cmd.Parameters.AddWithValue("@machineId", workstationGuid.guid);
                cmd.Parameters.AddWithValue("@dtEndExcl", dtEndExcl);
                cmd.Parameters.AddWithValue("@maxItems", maxItems);
                DataTable table = Fill(cmd, "LogHistory");
                DataTable ordered = table.Clone();
                foreach (DataRow row in table.Rows.Cast<DataRow>().Reverse())
                    ordered.ImportRow(row);
                return new DSAHLogHistoryResult(workstationGuid, ordered);
            });
        }

        public override LogHistoryResult GetLogHistory(WorkstationId workstationGuid, List<ProductEventId> events)
        {
            return GetLogHistory(new List<WorkstationId> { workstationGuid }, events);
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events)
        {
            return LogHistory(workstationGuids, (conn, wksTable) =>
            {
                SqlCommand cmd = Procedure("GetLogHistoryByProductEventId", conn);
                cmd.Parameters.AddWithValue("@tmpWksTableName", wksTable);
                cmd.Parameters.AddWithValue("@tmpProductEventsTableName", CreateProductEventsTable(conn, events));
                return cmd;
            });
        }

        public override LogHistoryResult GetLogHistory(List<WorkstationId> workstationGuids, List<ProductEventId> events, DateTime dtFromIncl, DateTime dtToIncl)
        {
            return LogHistory(workstationGuids, (conn, wksTable) =>
            {
                SqlCommand cmd = Procedure("GetLogHistoryRangeByProductEventId", conn);
                cmd.Parameters.AddWithValue("@tmpWksTableName", wksTable);
                cmd.Parameters.AddWithValue("@tmpProductEventsTableName", CreateProductEventsTable(conn, events));
                cmd.Parameters.AddWithValue("@dtFromIncl", dtFromIncl);
                cmd.Parameters.AddWithValue("@dtToIncl", dtToIncl);
                return cmd;
            });
        }

        /// <summary>
        /// The product of the last logged event, read when log events arrive.
        /// </summary>
        protected string GetLogEventsLastProductId()
        {
            return Run(conn => Procedure("GetLogEventsLastProductId", conn).ExecuteScalar() as string);
        }

        public override int DeleteOldHistory(DateTime deleteToIncl)
        {
            return Run(conn =>
            {
                SqlCommand cmd = Procedure("DeleteOldHistory", conn);
                cmd.Parameters.AddWithValue("@deleteToIncl", deleteToIncl);
                return cmd.ExecuteNonQuery();
            });
        }

        public override int DeleteWorkstationHistory(List<WorkstationId> workstationGuids, DateTime deleteFromIncl, DateTime deleteToIncl)
        {
            return Run(conn =>
            {
                SqlCommand cmd = Procedure("DeleteWorkstationHistory", conn);
                cmd.Parameters.AddWithValue("@tmpTableName", CreateWorkstationTable(conn, workstationGuids));
                cmd.Parameters.AddWithValue("@dtFromIncl", deleteFromIncl);
                cmd.Parameters.AddWithValue("@dtToIncl", deleteToIncl);
                return cmd.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Hands the events' log ids to the database, which deletes them with their extra data.
        /// </summary>
        public override bool MarkEventsTobeDeleted(List<WorkstationProductEvent> workstationEvents)
        {
            return Run(conn =>
            {
                string name = "Del_" + Guid.NewGuid().ToString("N");
                SqlClientFactory.CreateCommand(string.Format("CREATE TABLE #{0} (LogEventId bigint, TransferDate datetime)", name), conn).ExecuteNonQuery();
                foreach (WorkstationProductEvent wpe in workstationEvents)
                {
                    SqlCommand insert = SqlClientFactory.CreateCommand(string.Format("INSERT INTO #{0} (LogEventId, TransferDate) VALUES (@logEventId, @transferDate)", name), conn);
                    insert.Parameters.AddWithValue("@logEventId", wpe.LogEventId);
                    insert.Parameters.AddWithValue("@transferDate", DateTime.Now);
                    insert.ExecuteNonQuery();
                }
                SqlCommand cmd = Procedure("MarkEventsTobeDeleted", conn);
                cmd.Parameters.AddWithValue("@tableName", name);
                cmd.ExecuteNonQuery();
                return true;
            });
        }

        /// <summary>
        /// Clears the workstation id switches logged up to cutoff.
        /// </summary>
        public void DeleteOldWorkstationTransitions(DateTime cutoff)
        {
            Run(conn =>
            {
                SqlCommand cmd = Procedure("DeleteOldWorkstationTransitions", conn);
                cmd.Parameters.AddWithValue("@cutoff", cutoff);
                return cmd.ExecuteNonQuery();
            });
        }

        /// <summary>
        /// Copies the log events of a version 2.4 database into this one; with bManaged, only
        /// those of workstations this database manages.
        /// </summary>
        public void Move24LogHistory(bool bManaged, string userId, string password, string databaseServerPath)
        {
            DataTable events;
            try
            {
                using (SqlConnection old = SqlClientFactory.CreateConnectionForFcc24DB(userId, password, databaseServerPath, !string.IsNullOrEmpty(userId)))
                {
                    old.Open();
                    events = Fill(SqlClientFactory.CreateCommand(
                        "SELECT e.MachineId, e.ActionEventId, p.ProductGuid, e.LogTime, e.ProductSequenceNumber, x.XMLData FROM tbl_LogEvents e " +
                        "INNER JOIN tbl_Products p ON p.ProductId=e.ProductNumberId LEFT OUTER JOIN tbl_LogExtraData x ON x.LogEventId=e.LogEventId", old), "Events24");
                }
            }
            catch (SqlException ex)
            {
                throw CreateDataStoreException(ex);
            }

            HashSet<WorkstationId> managed = bManaged ? new HashSet<WorkstationId>(GetAllWorkstations()) : null;
            foreach (DataRow row in events.Rows)
            {
                WorkstationId workstation = new WorkstationId((Guid)row["MachineId"]);
                if (managed != null && !managed.Contains(workstation))
                    continue;
                ProductEventId id = new ProductEventId(new ProductId(row["ProductGuid"].ToString()), (int)row["ActionEventId"]);
                int psn = Convert.ToInt32(row["ProductSequenceNumber"]);
                ProductEvent productEvent = row["XMLData"] is DBNull
                    ? new ProductEvent(id, (DateTime)row["LogTime"], psn)
                    : new ProductEvent(id, (DateTime)row["LogTime"], psn, row["XMLData"].ToString());
                LogProductEvent(workstation, productEvent);
            }
        }

        #endregion

        #region Product tables

        /// <summary>
        /// Creates the product's status table and registers it. A column's SQL type follows its
        /// status item's .NET type.
        /// </summary>
        public override bool CreateProductStatusTable(ProductInfo productInfo, IEnumerable<StatusItemInfo> columns)
        {
            string table = ProductTableName(productInfo.ProductId);
            StringBuilder create = new StringBuilder(string.Format("CREATE TABLE {0} (MachineId nvarchar(38) NOT NULL PRIMARY KEY, TmpStmp timestamp NOT NULL", Bracket(table)));
            foreach (StatusItemInfo column in columns)
            {
                create.AppendFormat(", {0} {1} NULL", Bracket(ColumnName(column.StatusItemId)), SqlType(column));
            }
            create.Append(");");

            Run(conn =>
            {
                SqlCommand cmd = Procedure("CreateProductTable", conn);
                cmd.Parameters.AddWithValue("@sqlCreate", create.ToString());
                cmd.Parameters.AddWithValue("@productId", productInfo.ProductId.ToString());
                cmd.Parameters.AddWithValue("@productVersion", productInfo.Version.ToString());
                cmd.Parameters.AddWithValue("@tableName", table);
                return cmd.ExecuteNonQuery();
            });
            CacheProvider.ResetCache();
            return true;
        }

        private static string SqlType(StatusItemInfo column)
        {
            Type type = column.Type;
            if (type == typeof(int) || type == typeof(uint)) return "int";
            if (type == typeof(long) || type == typeof(ulong)) return "bigint";
            if (type == typeof(short) || type == typeof(ushort)) return "smallint";
            if (type == typeof(byte)) return "tinyint";
            if (type == typeof(bool)) return "bit";
            if (type == typeof(DateTime)) return "datetime";
            if (type == typeof(Guid)) return "uniqueidentifier";
            if (type == typeof(double) || type == typeof(float)) return "float";
            if (type == typeof(decimal)) return string.Format("decimal({0},{1})", column.DecimalTypePrecision, column.DecimalTypeScale);
            if (type == typeof(byte[])) return "varbinary(max)";
            return column.MaxStringLength > 0 && column.MaxStringLength <= 4000 ? string.Format("nvarchar({0})", column.MaxStringLength) : "nvarchar(max)";
        }

        /// <summary>
        /// Brings the product's existing table to the loadin's columns: columns the loadin no
        /// longer has are dropped, new ones added, and the product's version is set. False when
        /// the database refused a change.
        /// </summary>
        public override bool CheckProductLoadin(ProductInfo prodInf, IEnumerable<StatusItemInfo> columns)
        {
            string table = CacheProvider.GetTableName(prodInf.ProductId);
            string existingNames = CacheProvider.GetColumnNames(prodInf.ProductId) ?? string.Empty;
            HashSet<string> existing = new HashSet<string>(existingNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
            Dictionary<string, StatusItemInfo> wanted = columns.ToDictionary(c => ColumnName(c.StatusItemId), StringComparer.OrdinalIgnoreCase);

            List<KeyValuePair<string, string>> changes = new List<KeyValuePair<string, string>>();
            changes.AddRange(existing.Where(c => !wanted.ContainsKey(c)).Select(c => new KeyValuePair<string, string>(Bracket(c), string.Empty)));
            changes.AddRange(wanted.Where(c => !existing.Contains(c.Key)).Select(c => new KeyValuePair<string, string>(string.Empty, Bracket(c.Key) + " " + SqlType(c.Value) + " NULL")));
            if (changes.Count == 0)
            {
                return true;
            }

            bool success = Run(conn =>
            {
                bool allDone = true;
                foreach (KeyValuePair<string, string> change in changes)
                {
                    SqlCommand cmd = Procedure("UpdateTableDefinition", conn);
                    cmd.Parameters.AddWithValue("@tableName", table);
                    cmd.Parameters.AddWithValue("@colToDelete", change.Key);
                    cmd.Parameters.AddWithValue("@colToAdd", change.Value);
                    cmd.Parameters.AddWithValue("@prodId", prodInf.ProductId.ToString());
                    cmd.Parameters.AddWithValue("@newVersion", prodInf.Version.ToString());
                    cmd.Parameters.Add("@isSuccess", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();
                    allDone &= (int)cmd.Parameters["@isSuccess"].Value == 1;
                }
                return allDone;
            });
            CacheProvider.ResetCache();
            return success;
        }

        public override bool DeleteProductStatusTable(ProductId productId)
        {
            string table = CacheProvider.GetTableName(productId);
            Run(conn =>
            {
                SqlCommand cmd = Procedure("DeleteProductTable", conn);
                cmd.Parameters.AddWithValue("@tableName", table);
                return cmd.ExecuteNonQuery();
            });
            CacheProvider.ResetCache();
            return true;
        }

        public override bool IsProductTableCreated(ProductId productId)
        {
            return Run(conn =>
            {
                SqlCommand cmd = Procedure("IsProductRegistered", conn);
                cmd.Parameters.AddWithValue("@productId", productId.ToString());
                return cmd.ExecuteScalar() != null;
            });
        }

        /// <summary>
        /// Product tables of products no longer loaded are left out of every later query.
        /// </summary>
        public void SetLoadedProducts(List<string> loadedProducts)
        {
            CacheProvider.EnsureAllValidProductTables(loadedProducts);
        }

        /// <summary>
        /// Rebuilds the map of each loaded product: the log event's time goes to the product's
        /// LastCoreEvent status item when it has one, so logging an event also stamps that column.
        /// </summary>
        public void InitializeMap(IEnumerable<Loadin> loadins)
        {
            Run(conn =>
            {
                foreach (Loadin loadin in loadins)
                {
                    ProductId product = loadin.ProductInfo.ProductId;
                    SqlCommand delete = SqlClientFactory.CreateCommand("DELETE FROM tbl_Map WHERE ProductId=@productId", conn);
                    delete.Parameters.AddWithValue("@productId", product.Guid.ToString("B"));
                    delete.ExecuteNonQuery();

                    StatusItemInfo lastEvent = loadin.StatusInfo.FirstOrDefault(info => info.StatusItemId.Id == "LastCoreEvent");
                    if (lastEvent != null)
                    {
                        SqlCommand insert = SqlClientFactory.CreateCommand("INSERT INTO tbl_Map (ProductId, LogEventsColumnName, ProductAlias) VALUES (@productId, @column, @alias)", conn);
                        insert.Parameters.AddWithValue("@productId", product.Guid.ToString("B"));
                        insert.Parameters.AddWithValue("@column", "LogTime");
                        insert.Parameters.AddWithValue("@alias", ColumnName(lastEvent.StatusItemId));
                        insert.ExecuteNonQuery();
                    }
                }
                return 0;
            });
            CacheProvider.ResetCache();
        }

        #endregion
    }
}
