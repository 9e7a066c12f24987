/*
 * Reads and prunes this server's task history in a SQL Server store. The constructor fixes an age
 * cutoff once, and the reads and deletes all compare task creation times against it. GetDBTasks
 * loads the recent tasks and turns each row into a DBTask. For each task it runs further queries:
 * a scheduled task gets its planned workstation list, while any other task gets its result rows
 * merged with its queue entries into per-workstation states. The delete methods remove old tasks
 * of this server, but remote-launch tasks are handled separately so that their stored files are
 * removed before their rows. Query and delete failures are logged through the tracer and not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core;
using Obvilix.Server.Common;

namespace Obvilix.Core.Server
{
    /// <summary>
    /// Keeps no connection between calls: each method opens and closes its own SqlConnection, so
    /// the only state carried from one call to the next is the cutoff time.
    /// </summary>
    public class DatabaseStorage
	{
		private string OldestAllowedTaskTime
		{
			// The cutoff is passed to SQL Server as ISO 8601 text with a 24-hour clock, which the
			// server converts to a date whatever the session's date format is.
			get { return m_oldestAllowedTaskTime.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture); }
        }

		/// <summary>
		/// Every error and trace message in this class goes through this tracer.
		/// </summary>
		private Tracing m_tracer = new Tracing("TaskProcessor", "DatabaseStorage");

		/// <summary>
		/// Set once in the constructor and never changed afterwards, so an instance kept past
		/// midnight keeps the previous day's cutoff.
		/// </summary>
		private DateTime m_oldestAllowedTaskTime = DateTime.MinValue;
		
		/// <summary>
		/// Derives the history cutoff from the configured expiry, capped at ten days.
		/// </summary>
		public DatabaseStorage()
		{
			TimeSpan taskHistoryExpiry = ServerConfig.Instance.TaskProcessor.TaskHistoryExpiry;
			// The cap holds the kept history to at most ten days. For example, a configured 30
			// days becomes 10, while 2 days stays 2.
			if(taskHistoryExpiry.TotalDays > 10)
			{
				taskHistoryExpiry = new TimeSpan(10, 0, 0, 0);
			}
			// The cutoff is measured from midnight of today, not from the current time. With a
			// 2-day expiry, a call made at 15:00 sets the cutoff to 00:00 two days before today.
			m_oldestAllowedTaskTime = DateTime.Today - taskHistoryExpiry;
		}

		/// <summary>
		/// Returns the DBTask list for this server's recent tasks. On any failure it returns what
		/// was converted before the failure, or an empty list if the query itself failed.
		/// </summary>
		public List<DBTask> GetDBTasks()
		{
			List<DBTask> dbTaskList = new List<DBTask>();
			SqlConnection connection = null;
			SqlCommand dbCommand = null;
			DataTable dbTaskTable = new DataTable("DBTasks");

			try
			{
				using(connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					StringBuilder sb = new StringBuilder();
					sb.AppendLine("SELECT * FROM [tbl_Tasks]");
					sb.AppendLine("INNER JOIN [tbl_TaskActionInfo] ON [tbl_TaskActionInfo].[TaskActionInfoId] = [tbl_Tasks].[TaskActionInfoId]");
					sb.AppendLine("INNER JOIN [tbl_Products] ON [tbl_Products].[ProductId] = [tbl_TaskActionInfo].[ProductId]");
					// Only this server's tasks are read. Tasks newer than the cutoff are included,
					// and so is every task whose Tense is 3, whatever its age; the delete methods
					// skip those same Tense-3 tasks.
					sb.Append("WHERE (([tbl_Tasks].[CreatedTime] > @oldestTime OR ([tbl_Tasks].[Tense] = 3)) AND [tbl_TaskActionInfo].[ServerId] = @serverId)");
					dbCommand = new SqlCommand(sb.ToString(), connection);
					dbCommand.Parameters.AddWithValue("@oldestTime", OldestAllowedTaskTime);
					// The server Id is bound as text, and SQL Server converts it to the column's
					// type.
					dbCommand.Parameters.AddWithValue("@serverId", ServerConfig.Instance.ServerId.ToString());
					dbCommand.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					SqlDataAdapter dbAdapter = new SqlDataAdapter();
					dbAdapter.SelectCommand = dbCommand;
					connection.Open();
					dbAdapter.Fill(dbTaskTable);
					m_tracer.Trace(string.Format("In DatabaseStorage.GetDBTasks(), got {0} tasks.", dbTaskTable.Rows.Count));
				}
				
				// Conversion happens after the connection is closed. Each task row then opens its
				// own connections for its workstation queries, so one call makes one query plus
				// one or two more per task.
				this.ConvertToDBTasks(dbTaskTable, out dbTaskList);
			}
			catch(Exception ex)
			{
				// dbTaskList was passed as an out argument, so any rows converted before an
				// exception thrown out of ConvertToDBTasks are still returned.
				m_tracer.Error("Got exception in DatabaseStorage.GetDBTasks().", ex);
			}
			finally
			{
				if(dbTaskTable != null)
				{
					dbTaskTable.Dispose();
					dbTaskTable = null;
				}
				if(connection != null && connection.State == ConnectionState.Open)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
				if(dbCommand != null)
				{
					dbCommand.Dispose();
					dbCommand = null;
				}
			}

			return dbTaskList;
		}

		/// <summary>
		/// Builds one DBTask per joined row. A row that fails to convert is logged and left out,
		/// and the rows after it are still processed.
		/// </summary>
		private void ConvertToDBTasks(DataTable dbTaskTable, out List<DBTask> dbTaskList)
		{
			dbTaskList = new List<DBTask>();
			if(dbTaskTable != null && dbTaskTable.Rows.Count > 0)
			{
				foreach(DataRow dbTaskRow in dbTaskTable.Rows)
				{
					// This is read outside the try so that the error message can name the task. An
					// exception here is not caught per row; it ends the whole conversion and
					// reaches the catch in GetDBTasks.
					TaskId taskGuid = new TaskId(dbTaskRow["TaskGuid"].ToString());
					try
					{
						DBTask dbTask = new DBTask();
						dbTask.Id = Convert.ToInt32(dbTaskRow["TaskId"]);
						dbTask.TaskGuid = taskGuid;
						dbTask.TaskActionInfoId = Convert.ToInt32(dbTaskRow["TaskActionInfoId"]);
						// The direct casts require these columns to be non-null. A DBNull value
						// throws, and the task is then skipped.
						dbTask.TaskCreationTime = (DateTime)(dbTaskRow["CreatedTime"]);
						dbTask.Name = (string)dbTaskRow["Name"];
						dbTask.IsScheduled = Convert.ToBoolean(dbTaskRow["IsScheduled"]);
						dbTask.Owner = (string)(dbTaskRow["Owner"]);
						// GroupName is the one nullable text column here, and DBNull maps to null.
						dbTask.GroupName = (dbTaskRow["GroupName"] is DBNull) ? null : (string)dbTaskRow["GroupName"];
						dbTask.BehaviourRetryTime = Convert.ToInt32(dbTaskRow["BehaviourRetryTime"]);
						dbTask.BehaviourTimeLimit = Convert.ToInt32(dbTaskRow["BehaviourTimeLimit"]);
						dbTask.BehaviourParallelWorkstations = Convert.ToInt32(dbTaskRow["BehaviourParallelWorkstations"]);
						dbTask.BehaviourAttributes = Convert.ToInt32(dbTaskRow["BehaviourAttributes"]);
						dbTask.ProcessingAttributes = Convert.ToInt32(dbTaskRow["ProcessingAttributes"]);
						dbTask.Tense = (ETaskTense)Convert.ToInt32(dbTaskRow["Tense"]);
						dbTask.DisplayOptions = (EDisplayOptions)Convert.ToInt32(dbTaskRow["DisplayOptions"]);
						dbTask.TaskActionData = dbTaskRow["ActionData"].ToString();
						dbTask.ActionId = dbTaskRow["ActionId"].ToString();
						dbTask.ProductId = dbTaskRow["ProductGuid"].ToString();
						dbTask.EditableAttributes = Convert.ToInt32(dbTaskRow["EditableAttributes"]);
						dbTask.VisibleAttributes = Convert.ToInt32(dbTaskRow["VisibleAttributes"]);

						DateTime? taskfinishTime = null;
						ActionDataConverter converter = new ActionDataConverter();
						// A scheduled task takes its workstations from the scheduled list and
						// leaves taskfinishTime null. Any other task takes them from its results
						// and queue entries.
						if(dbTask.IsScheduled)
						{
							dbTask.TaskWorkstations = GetScheduledTaskWorkstations(dbTask.Id);
						}
						else
						{
							dbTask.TaskWorkstations = GetTaskWorkstations(dbTask.Id, out taskfinishTime);							
						}
						// A group Id is set only when a group name is present. Both workstation
						// getters return a non-null set, so the assignment cannot hit a null.
						if(!String.IsNullOrEmpty(dbTask.GroupName))
						{
							dbTask.TaskWorkstations.GroupId = converter.GetGroup(dbTask.GroupName);
						}
						// A scheduled task, or a task with no finished workstation, falls back to
						// its creation time as its finish time.
						dbTask.TaskProcessFinishTime = taskfinishTime.HasValue ? taskfinishTime.Value : dbTask.TaskCreationTime;
						// Malformed ActionData XML throws here, so the task is dropped even though
						// its workstations were already loaded.
						XElement actionXml = XElement.Parse(dbTask.TaskActionData);
						ProductId productId = new ProductId(dbTask.ProductId);
						ActionId actionId = new ActionId(productId, dbTask.ActionId);
						dbTask.TaskActionParams = converter.MakeActionParameters(dbTask.Name, actionId, actionXml);

						dbTaskList.Add(dbTask);
					}
					catch(Exception ex)
					{
						m_tracer.Error("Got exception in DatabaseStorage.ConverToDBTasks(). Failed to convert task having TaskId: " + taskGuid.ToString(), ex);
					}
				}
			}
		}

		/// <summary>
		/// Returns the planned workstations of a scheduled task. It never returns null: on error it
		/// gives an empty set.
		/// </summary>
		private TaskWorkstations GetScheduledTaskWorkstations(int taskId)
		{
			TaskWorkstations taskWorkstations = null;
			SqlConnection connection = null;
			SqlCommand dbCommand = null;
			DataTable dbScheduledTaskWorkstations = new DataTable("dbScheduledTaskWorkstations");

			try
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("SELECT * FROM [tbl_TaskScheduledWorkstations]");
				sb.AppendLine("INNER JOIN [tbl_Workstations] ON [tbl_Workstations].[WorkstationId] = [tbl_TaskScheduledWorkstations].[WorkstationId]");
				// taskId is an int, so the formatted text is always a plain number.
				sb.AppendFormat("WHERE [TaskId] = {0}", taskId);
				using(connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					dbCommand = new SqlCommand(sb.ToString(), connection);
					dbCommand.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					SqlDataAdapter dbAdapter = new SqlDataAdapter();
					dbAdapter.SelectCommand = dbCommand;
					connection.Open();
					dbAdapter.Fill(dbScheduledTaskWorkstations);
				}
				taskWorkstations = ConvertScheduledWksToTaskWorkstations(dbScheduledTaskWorkstations);
			}
			catch(Exception ex)
			{
				m_tracer.Error("Got excepetion in DatabaseStorage.GetScheduledTaskWorkstations()", ex);
			}
			finally
			{
				if(dbScheduledTaskWorkstations != null)
				{
					dbScheduledTaskWorkstations.Dispose();
					dbScheduledTaskWorkstations = null;
				}
				if(dbCommand != null)
				{
					dbCommand.Dispose();
					dbCommand = null;
				}
				// This guarantees the caller always gets a set, even when the query or the
				// conversion threw.
				if(taskWorkstations == null)
				{
					taskWorkstations = new TaskWorkstations(new List<WorkstationInfo>());
				}
			}

			return taskWorkstations;
		}

		/// <summary>
		/// Maps each row to a WorkstationInfo built from MachineId and Name.
		/// </summary>
		private TaskWorkstations ConvertScheduledWksToTaskWorkstations(DataTable dbWksTable)
		{
			List<WorkstationInfo> wksInfoList = new List<WorkstationInfo>();
			if(dbWksTable != null && dbWksTable.Rows.Count > 0)
			{
				// A single try surrounds the whole loop, so a bad row stops the loop. The rows
				// added before it are kept and returned.
				try
				{
					foreach(DataRow dbWksRow in dbWksTable.Rows)
					{
						WorkstationId wksId = new WorkstationId(dbWksRow["MachineId"].ToString());
						string name = (string)dbWksRow["Name"];
						WorkstationInfo wksInfo = new WorkstationInfo(wksId, name);
						wksInfoList.Add(wksInfo);
					}
				}
				catch(Exception ex)
				{
					m_tracer.Error("Got exception in DatabaseStorage.ConvertScheduledWksToTaskWorkstations().", ex);
				}
			}
			TaskWorkstations taskWorkstations = new TaskWorkstations(wksInfoList);
			return taskWorkstations;
		}

		/// <summary>
		/// Returns the workstation states of a non-scheduled task and, through taskfinishTime, the
		/// latest finish time among its result rows, or null if there is none.
		/// </summary>
		private TaskWorkstations GetTaskWorkstations(int taskId, out DateTime? taskfinishTime)
		{
			SqlConnection connection = null;
			SqlCommand dbCommand = null;
			DataTable dbWksTable = new DataTable("dbTaskWorkstations");
			TaskWorkstations taskWorkstations = null;

			taskfinishTime = null;
			List<WorkstationInfo> queuedWksInfoList = new List<WorkstationInfo>();

			try
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("SELECT * FROM [tbl_TaskActionResult]");
				sb.AppendLine("INNER JOIN [tbl_Workstations] ON [tbl_TaskActionResult].[WorkstationId] = [tbl_Workstations].[WorkstationId]");
				// In SQL Server, NULLs sort last under DESC. So the first row holds the newest
				// non-null FinishTime whenever any row has one, which ConvertToTaskWorkstations
				// relies on.
				sb.AppendFormat("WHERE [TaskId] = {0} ORDER BY [FinishTime] DESC", taskId);
				using(connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					dbCommand = new SqlCommand(sb.ToString(), connection);
					dbCommand.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					SqlDataAdapter dbAdapter = new SqlDataAdapter();
					dbAdapter.SelectCommand = dbCommand;
					connection.Open();
					dbAdapter.Fill(dbWksTable);
				}

				// The queue is read on its own connection after the result rows. Workstations
				// found there count as still being processed.
				queuedWksInfoList = GetQueuedWorkstations(taskId);
				taskWorkstations = ConvertToTaskWorkstations(dbWksTable, queuedWksInfoList, out taskfinishTime);
			}
			catch(Exception ex)
			{
				m_tracer.Error("Got excepetion in DatabaseStorage.GetTaskWorkstations()", ex);
			}
			finally
			{
				if(dbWksTable != null)
				{
					dbWksTable.Dispose();
					dbWksTable = null;
				}
				if(dbCommand != null)
				{
					dbCommand.Dispose();
					dbCommand = null;
				}
				if(taskWorkstations == null)
				{
					taskWorkstations = new TaskWorkstations(new List<WorkstationInfo>());
				}
			}
			return taskWorkstations;
		}

		/// <summary>
		/// Lists the workstations queued for the task. On error it returns the entries read so far,
		/// or an empty list.
		/// </summary>
		private List<WorkstationInfo> GetQueuedWorkstations(int taskId)
		{
			SqlConnection connection = null;
			SqlCommand dbCommand = null;
			DataTable dbQueuedTaskWorkstations = new DataTable("dbQueuedTaskWorkstations");
			List<WorkstationInfo> queuedWksInfoList = new List<WorkstationInfo>();

			try
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("SELECT [tbl_Workstations].[MachineId], [tbl_Workstations].[Name] FROM [tbl_TaskQueue]");
				sb.AppendLine("INNER JOIN [tbl_Workstations] ON [tbl_TaskQueue].[WorkstationId] = [tbl_Workstations].[WorkstationId]");
				sb.AppendFormat("WHERE [TaskId] = {0}", taskId);
				using(connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					dbCommand = new SqlCommand(sb.ToString(), connection);
					dbCommand.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					SqlDataAdapter dbAdapter = new SqlDataAdapter();
					dbAdapter.SelectCommand = dbCommand;
					connection.Open();
					dbAdapter.Fill(dbQueuedTaskWorkstations);
				}
				
				// Each MachineId becomes a WorkstationId, and these are compared later against the
				// Ids from the result rows.
				if(dbQueuedTaskWorkstations != null && dbQueuedTaskWorkstations.Rows.Count > 0)
				{
					foreach(DataRow dbWksRow in dbQueuedTaskWorkstations.Rows)
					{
						WorkstationId wksId = new WorkstationId(dbWksRow["MachineId"].ToString());
						string name = (string)dbWksRow["Name"];
						WorkstationInfo wksInfo = new WorkstationInfo(wksId, name);
						queuedWksInfoList.Add(wksInfo);
					}
				}
			}
			catch(Exception ex)
			{
				m_tracer.Error("Got excepetion in DatabaseStorage.GetQueuedWorkstations()", ex);
			}
			finally
			{
				if(dbQueuedTaskWorkstations != null)
				{
					dbQueuedTaskWorkstations.Dispose();
					dbQueuedTaskWorkstations = null;
				}
				if(dbCommand != null)
				{
					dbCommand.Dispose();
					dbCommand = null;
				}
			}

			return queuedWksInfoList;		
		}

		/// <summary>
		/// Merges result rows with queue entries into one state per workstation. The first row in
		/// the DESC order supplies taskfinishTime.
		/// </summary>
		private TaskWorkstations ConvertToTaskWorkstations(DataTable dbWksTable, List<WorkstationInfo> queuedWksInfoList, out DateTime? taskfinishTime)
		{
			List<DBTaskWorkstation> dbTaskWorkstations = new List<DBTaskWorkstation>();
			// Only tells the first row apart from the others. It is never read after the first
			// row.
			int i = 1;
			taskfinishTime = null;
			if(dbWksTable != null && dbWksTable.Rows.Count > 0)
			{
				try
				{
					foreach(DataRow dbWksRow in dbWksTable.Rows)
					{
						WorkstationId wksId = new WorkstationId(dbWksRow["MachineId"].ToString());
						string name = (string)dbWksRow["Name"];
						DateTime startTime = (DateTime)dbWksRow["StartTime"];
						// An unfinished row carries DateTime.MinValue into MakeActionResult, and
						// it cannot set taskfinishTime.
						DateTime finishTime = (dbWksRow["FinishTime"] is DBNull) ? DateTime.MinValue : (DateTime)dbWksRow["FinishTime"];
						if(i == 1) //first entry after sorting represents the latest state of the task (hence the task finish time)
						{
							if(finishTime != DateTime.MinValue)
							{
								taskfinishTime = finishTime;
							}
							i++;
						}
						ActionLogEntryType actionType = (ActionLogEntryType)Convert.ToInt32(dbWksRow["ActionType"]);
						int resultCode = Convert.ToInt32(dbWksRow["ResultCode"]);

						// The state rules work like this. A workstation that is not queued is
						// Successful when ResultCode is 0 and Failed otherwise; for example,
						// ResultCode 5 gives Failed. A queued workstation whose row was Rejected
						// or Aborted is Pending. Any other queued workstation stays In_Progress.
						EWksState taskState = EWksState.In_Progress;
						WorkstationInfo wksInfoFromQueue = queuedWksInfoList.FirstOrDefault(wks => wks.Id == wksId);
						if(wksInfoFromQueue == null)
						{
							taskState = (resultCode == 0) ? EWksState.Successful : EWksState.Failed;							
						}
						else if(actionType == ActionLogEntryType.Rejected || actionType == ActionLogEntryType.Aborted)
						{
							taskState = EWksState.Pending;
						}

						string actionXmlString = dbWksRow["ActionData"].ToString();
						// A row with unparsable ActionData throws and ends the loop through the
						// outer catch. The queued workstations below are still added.
						XElement actionXml = XElement.Parse(actionXmlString);
						WorkstationInfo wksInfo = new WorkstationInfo(wksId, name);
						WorkstationTaskStatus wksTransitionState = new WorkstationTaskStatus(wksInfo, taskState);
						ActionDataConverter converter = new ActionDataConverter();
						wksTransitionState.ActionResult = converter.MakeActionResult(resultCode, startTime, finishTime, actionXml);
						DBTaskWorkstation dbTaskWks = new DBTaskWorkstation();

						dbTaskWks.WorkstationInfo = wksInfo;
						dbTaskWks.WorkstationTaskStatus = wksTransitionState;
						dbTaskWorkstations.Add(dbTaskWks);
					}
				}
				catch(Exception ex)
				{
					m_tracer.Error("Got exception in DatabaseStorage.ConvertToTaskWorkstations().", ex);
				}
			}
			// Queued workstations that have no result row yet are added as In_Progress, with no
			// ActionResult.
			if(queuedWksInfoList.Count > 0)
			{
				EWksState taskState = EWksState.In_Progress;
				foreach(WorkstationInfo wksInfo in queuedWksInfoList.Where(wks => !dbTaskWorkstations.Any(taskWks => taskWks.WorkstationInfo.Id == wks.Id)))
				{					
					WorkstationTaskStatus wksTransitionState = new WorkstationTaskStatus(wksInfo, taskState);
					DBTaskWorkstation dbTaskWks = new DBTaskWorkstation();

					dbTaskWks.WorkstationInfo = wksInfo;
					dbTaskWks.WorkstationTaskStatus = wksTransitionState;
					dbTaskWorkstations.Add(dbTaskWks);
				}
			}

			// The TaskWorkstations set is built from the workstation list first, and the statuses
			// are then assigned per Id; a workstation with several result rows appears once per
			// row in the list, and rows are assigned oldest first so the newest row wins in the indexer.
			List<WorkstationInfo> wksInfoList = dbTaskWorkstations.Select(taskWks => taskWks.WorkstationInfo).ToList();
			TaskWorkstations taskWorkstations = new TaskWorkstations(wksInfoList);
			foreach(DBTaskWorkstation dbTaskWks in Enumerable.Reverse(dbTaskWorkstations))
			{
				taskWorkstations[dbTaskWks.WorkstationInfo.Id] = dbTaskWks.WorkstationTaskStatus;
			}

			return taskWorkstations;
		}

		/// <summary>
		/// Deletes this server's old tasks whose product is listed in installedProductsString.
		/// Tasks with Tense 3 are kept.
		/// </summary>
		public void DeleteOldDBTasks(string installedProductsString)
		{
			SqlConnection connection = null;
			SqlCommand dbCommand = null;
			try
			{
				using(connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					StringBuilder  sb = new StringBuilder();
					// The test here is <=, while GetDBTasks reads with >. So a task created
					// exactly at the cutoff is deleted and not read, and the two sets never
					// overlap.
					sb.Append("DELETE FROM [tbl_Tasks] WHERE [tbl_Tasks].[CreatedTime] <= @oldestTime AND [tbl_Tasks].[Tense] != 3 ");
					sb.AppendLine("AND [tbl_Tasks].[TaskId] NOT IN");
					sb.AppendLine("(SELECT [tbl_Tasks].[TaskId] FROM [tbl_Tasks]");
					sb.AppendLine("INNER JOIN [tbl_TaskActionInfo] ON [tbl_TaskActionInfo].[TaskActionInfoId] = [tbl_Tasks].[TaskActionInfoId]");
					sb.AppendLine("INNER JOIN [tbl_Products] ON [tbl_Products].[ProductId] = [tbl_TaskActionInfo].[ProductId]");
					// Tasks of other servers, and tasks for this server that are remote-launch tasks or belong to products not
					// in installedProductsString are excluded here, so remote-launch tasks are
					// left for DeleteRemoteLaunchTasks, which removes their files first.
					// installedProductsString is placed into the SQL text as it stands and must
					// already be a comma-separated list of quoted product Guids; an empty string
					// makes the statement invalid and the error is only logged.
					sb.AppendFormat("WHERE [tbl_TaskActionInfo].[ServerId] != @serverId OR [tbl_TaskActionInfo].[ActionId] = 'remoteLaunchActionId' OR [tbl_Products].[ProductGuid] NOT IN ({0}))", installedProductsString);
					dbCommand = new SqlCommand(sb.ToString(), connection);
					dbCommand.Parameters.AddWithValue("@oldestTime", OldestAllowedTaskTime);
					dbCommand.Parameters.AddWithValue("@serverId", ServerConfig.Instance.ServerId.ToString());
					dbCommand.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					connection.Open();
					// rowsAffected counts only the tbl_Tasks rows removed by this statement.
					int rowsAffected = dbCommand.ExecuteNonQuery();
					m_tracer.Trace(string.Format("In DatabaseStorage.DeleteOldDBTasks(), deleted {0} tasks.", rowsAffected));
				}
			}
			catch(Exception ex)
			{
				m_tracer.Error("Got exception in DatabaseStorage.DeleteOldDBTasks().", ex);
			}
			finally
			{
				if(dbCommand != null)
				{
					dbCommand.Dispose();
					dbCommand = null;
				}
				if(connection != null && connection.State != ConnectionState.Closed)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
			}
		}

		/// <summary>
		/// Finds this server's old remote-launch tasks and asks the file manager to remove any file
		/// each one refers to. It then deletes all those task rows in one statement.
		/// </summary>
		public void DeleteRemoteLaunchTasks(ICoreBase core)
		{
			SqlConnection connection = null;
			SqlCommand dbCommand = null;
			DataTable dbRemoteLaunchTasks = new DataTable("DBTasks");
			try
			{
				using(connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					StringBuilder  sb = new StringBuilder();
					sb.AppendLine("SELECT [tbl_Tasks].[TaskGuid], [tbl_Tasks].[Name], [tbl_Tasks].[ActionData], [tbl_TaskActionInfo].[ActionId], [tbl_Products].[ProductGuid] FROM [tbl_Tasks]");
					sb.AppendLine("INNER JOIN [tbl_TaskActionInfo] ON [tbl_TaskActionInfo].[TaskActionInfoId] = [tbl_Tasks].[TaskActionInfoId]");
					sb.AppendLine("INNER JOIN [tbl_Products] ON [tbl_Products].[ProductId] = [tbl_TaskActionInfo].[ProductId]");
					// These filters match those of DeleteOldDBTasks, apart from the remote-launch
					// ActionId, which DeleteOldDBTasks leaves out.
					sb.Append("WHERE [tbl_TaskActionInfo].[ServerId] = @serverId AND [tbl_Tasks].[CreatedTime] <= @oldestTime AND [tbl_Tasks].[Tense] != 3 ");
					sb.Append("AND [tbl_TaskActionInfo].[ActionId] = 'remoteLaunchActionId'");
					dbCommand = new SqlCommand(sb.ToString(), connection);
					dbCommand.Parameters.AddWithValue("@serverId", ServerConfig.Instance.ServerId.ToString());
					dbCommand.Parameters.AddWithValue("@oldestTime", OldestAllowedTaskTime);
					dbCommand.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					SqlDataAdapter dbAdapter = new SqlDataAdapter();
					dbAdapter.SelectCommand = dbCommand;
					connection.Open();
					dbAdapter.Fill(dbRemoteLaunchTasks);
					m_tracer.Trace(string.Format("In DatabaseStorage.DeleteRemoteLaunchTasks(), got {0} remote launch tasks.", dbRemoteLaunchTasks.Rows.Count));
				}

				if(dbRemoteLaunchTasks != null && dbRemoteLaunchTasks.Rows.Count > 0)
				{
					var remoteLaunchTaskGuids = new List<TaskId>();
					var converter = new ActionDataConverter();
					foreach(DataRow dbTaskRow in dbRemoteLaunchTasks.Rows)
					{
						var taskGuid = new TaskId(dbTaskRow["TaskGuid"].ToString());
						// The Guid is recorded before the try, so the task row is deleted even
						// when its action data cannot be parsed or its file cannot be removed.
						remoteLaunchTaskGuids.Add(taskGuid);
						try
						{
							var taskName = dbTaskRow["Name"].ToString();
							var actionData = dbTaskRow["ActionData"].ToString();
							var productActionId = dbTaskRow["ActionId"].ToString();
							var productGuid = dbTaskRow["ProductGuid"].ToString();
							var actionXml = XElement.Parse(actionData);
							var productId = new ProductId(productGuid);
							var actionId = new ActionId(productId, productActionId);
							var taskAction = converter.MakeActionParameters(taskName, actionId, actionXml);
							
							if(taskAction != null)
							{
								var taskActionData = taskAction as TaskActionData;
								object fileIdObject;
								var fileIdKey = "fileId";
								// Only a TaskActionData that holds a fileId entry leads to a file
								// removal. Other tasks are just deleted from the table.
								if(taskActionData != null && taskActionData.TryGetValue<object>(fileIdKey, out fileIdObject))
								{
									var fileId = new FileId();
									var fileIdString = taskActionData.Get<string>(fileIdKey);
									// A fileId value that is not a Guid string throws here. The
									// task row is still deleted.
									var fileGuid = new Guid(fileIdString);
									// The FileId is created empty, and its Guid is written into
									// the private m_Guid field declared on UniqueId. SetValue
									// throws unless FileId is UniqueId or derives from it.
									const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
									var fieldInfo = typeof(UniqueId).GetField("m_Guid", flags);
									fieldInfo.SetValue(fileId, fileGuid);

									core.FileManager.RemoveFile(fileId);
								}
							}
						}
						catch(Exception ex)
						{
							m_tracer.Error("Got error in DatabaseStorage.DeleteRemoteLaunchTasks(), while trying to delete remote launch task having taskGuid: " + taskGuid, ex);
						}
					}

					if(remoteLaunchTaskGuids.Count > 0)
					{
						// The rows are deleted only after every file removal has been tried.
						DeleteRemoteLaunchTasksFromDB(remoteLaunchTaskGuids);
					}
				}
			}
			catch(Exception ex)
			{
				m_tracer.Error("Got exception in DatabaseStorage.DeleteRemoteLaunchTasks().", ex);
			}
			finally
			{
				if(dbRemoteLaunchTasks != null)
				{
					dbRemoteLaunchTasks.Dispose();
					dbRemoteLaunchTasks = null;
				}
				if(dbCommand != null)
				{
					dbCommand.Dispose();
					dbCommand = null;
				}
				if(connection != null && connection.State != ConnectionState.Closed)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
			}
		}

		/// <summary>
		/// Deletes the given tasks by Guid, using its own connection.
		/// </summary>
		private void DeleteRemoteLaunchTasksFromDB(List<TaskId> remoteLaunchTaskList)
		{
			List<string> remoteLaunchTaskGuids = new List<string>();
			// Each Guid is quoted as a SQL string literal, so two tasks g1 and g2 become the list
			// 'g1','g2' inside IN (...).
			remoteLaunchTaskGuids = remoteLaunchTaskList.Select(task => "'" + task.ToString() + "'").ToList();
			string remoteLaunchTasksString = string.Join(",", remoteLaunchTaskGuids.ToArray());
			// An empty list joins to an empty string, and then nothing is executed.
			if(!string.IsNullOrEmpty(remoteLaunchTasksString))
			{
				SqlConnection connection = null;
				SqlCommand dbCommand = null;
				try
				{
					using(connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
					{
						string strCommand = string.Format("DELETE FROM [tbl_Tasks] WHERE [tbl_Tasks].[TaskGuid] IN ({0})", remoteLaunchTasksString);
						dbCommand = new SqlCommand(strCommand, connection);
						dbCommand.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
						connection.Open();
						int rowsAffected = dbCommand.ExecuteNonQuery();
						m_tracer.Trace(string.Format("In DatabaseStorage.DeleteRemoteLaunchTasksFromDB(), deleted {0} tasks.", rowsAffected));
					}
				}
				catch(Exception ex)
				{
					m_tracer.Error("Got exception in DatabaseStorage.DeleteRemoteLaunchTasksFromDB().", ex);
				}
				finally
				{
					if(dbCommand != null)
					{
						dbCommand.Dispose();
						dbCommand = null;
					}
					if(connection != null && connection.State != ConnectionState.Closed)
					{
						connection.Close();
						connection.Dispose();
						connection = null;
					}
				}
			}
		}

		/// <summary>
		/// Removes every task of this server, whatever its age or Tense. No files are removed,
		/// unlike DeleteRemoteLaunchTasks.
		/// </summary>
		public void DeleteAllTasksFromDB()
		{
			SqlConnection connection = null;
			SqlCommand dbCommand = null;
			try
			{
				using(connection = new SqlConnection(ServerConfig.Instance.DataStore.ConnectionString))
				{
					StringBuilder sb = new StringBuilder();
					sb.AppendLine("DELETE FROM [tbl_Tasks]");
					sb.AppendLine("WHERE [tbl_Tasks].[TaskId] IN");
					sb.AppendLine("(SELECT [tbl_Tasks].[TaskId] FROM [tbl_Tasks]");
					sb.AppendLine("INNER JOIN [tbl_TaskActionInfo] ON [tbl_TaskActionInfo].[TaskActionInfoId] = [tbl_Tasks].[TaskActionInfoId]");
					// The subquery narrows the delete to tasks whose action info names this
					// server, so other servers' tasks in the same store are left alone.
					sb.Append("WHERE [tbl_TaskActionInfo].[ServerId] = @serverId)");
					dbCommand = new SqlCommand(sb.ToString(), connection);
					dbCommand.Parameters.AddWithValue("@serverId", ServerConfig.Instance.ServerId.ToString());
					dbCommand.CommandTimeout = ServerConfig.Instance.DataStore.CommandTimeoutSeconds;
					connection.Open();
					int rowsAffected = dbCommand.ExecuteNonQuery();
					m_tracer.Trace(string.Format("In DatabaseStorage.DeleteAllTasksFromDB(), deleted {0} tasks.", rowsAffected));
				}
			}
			catch(Exception ex)
			{
				m_tracer.Error("Got exception in DatabaseStorage.DeleteAllTasksFromDB().", ex);
			}
			finally
			{
				if(dbCommand != null)
				{
					dbCommand.Dispose();
					dbCommand = null;
				}
				if(connection != null && connection.State != ConnectionState.Closed)
				{
					connection.Close();
					connection.Dispose();
					connection = null;
				}
			}
		}		
    }
}
