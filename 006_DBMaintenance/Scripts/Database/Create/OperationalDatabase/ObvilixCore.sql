-- Tables of the operational database ObvilixCore, which DBCreate.HandleCreate runs in one
-- transaction after the database itself is made. The columns are those that the code's SQL reads
-- and writes (046 StoredProcedures, 047 DatabaseStorage, 026, 034, 020). The stored procedures
-- are the SQL CLR assembly the setup deploys; per-product status tables come from
-- CreateProductTable at run time.
USE [ObvilixCore];
GO

-- Schema version that DBUpgradeBase compares with the major.minor version of its assembly.
CREATE TABLE [tbl_DBVersion] (
    [ObvilixCoreDBVersion] nvarchar(50) NOT NULL
);
INSERT INTO [tbl_DBVersion] ([ObvilixCoreDBVersion]) VALUES (N'3.0');
GO

-- Products and their status tables
CREATE TABLE [tbl_Products] (
    [ProductId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductGuid] nvarchar(38) NOT NULL
);

CREATE TABLE [tbl_Owners] (
    [ProductId] nvarchar(38) NOT NULL PRIMARY KEY,
    [ProductVersion] nvarchar(50) NULL,
    [ProductTableName] nvarchar(128) NULL
);

CREATE TABLE [tbl_Map] (
    [ProductId] nvarchar(38) NOT NULL,
    [LogEventsColumnName] nvarchar(128) NULL,
    [ProductAlias] nvarchar(128) NULL
);

CREATE TABLE [tbl_Workstations] (
    [WorkstationId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MachineId] uniqueidentifier NOT NULL,
    [Name] nvarchar(256) NULL
);
GO

-- Log events
CREATE TABLE [tbl_LogEvents] (
    [LogEventId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MachineId] uniqueidentifier NOT NULL,
    [ActionEventId] int NULL,
    [ProductNumberId] int NULL,
    [LogTime] datetime NULL,
    [ProductSequenceNumber] int NULL,
    [ServerLogTime] datetime NULL,
    [TmpStmp] timestamp NOT NULL
);
CREATE INDEX [IX_tbl_LogEvents_MachineId] ON [tbl_LogEvents] ([MachineId]);

CREATE TABLE [tbl_LogExtraData] (
    [LogEventId] bigint NOT NULL PRIMARY KEY,
    [XMLData] xml NULL
);

CREATE TABLE [tbl_EventsToBeDeleted] (
    [LogEventId] bigint NOT NULL PRIMARY KEY,
    [TransferDate] datetime NULL
);

CREATE TABLE [tbl_LKSWatchEventItems] (
    [StatusItemId] nvarchar(256) NOT NULL,
    [ServerId] uniqueidentifier NOT NULL,
    [LogEventsChangeTime] datetime NULL,
    [TmpStmp] timestamp NOT NULL
);

CREATE TABLE [tbl_LKSWatchStatusItems] (
    [StatusItemId] nvarchar(256) NOT NULL,
    [ServerId] uniqueidentifier NOT NULL,
    [StatusChangeTime] datetime NULL,
    [TmpStmp] timestamp NOT NULL
);

-- As StoredProcedures.CreateLogTransitionTable makes it when it is missing.
CREATE TABLE [tbl_WksTransitionLog] (
    [TmpStmp] timestamp NOT NULL,
    [ActivityType] nvarchar(1) NOT NULL,
    [OldId] nvarchar(38) NULL,
    [NewId] nvarchar(128) NOT NULL,
    [LogTime] datetime NOT NULL,
    CONSTRAINT [PKTransLog_TmpStmp] PRIMARY KEY CLUSTERED ([TmpStmp] ASC)
);
CREATE INDEX [IX_tbl_WksTransitionLog_NewId] ON [tbl_WksTransitionLog] ([NewId]);
GO

-- Event filters
CREATE TABLE [tbl_Filters] (
    [FilterId] int IDENTITY(1,1) NOT NULL PRIMARY KEY
);

CREATE TABLE [tbl_FilterClauses] (
    [FilterClauseId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FilterId] int NOT NULL,
    [ClauseId] int NULL,
    [ActionEventId] int NULL,
    [ProductNumberId] int NULL
);

CREATE TABLE [tbl_FilterClauseWorkstations] (
    [FilterClauseId] int NOT NULL,
    [MachineId] uniqueidentifier NOT NULL
);

CREATE TABLE [tbl_MatchedEvents] (
    [FilterId] int NOT NULL,
    [LogEventId] bigint NOT NULL,
    [MatchedDateTime] datetime NULL
);
GO

-- Alerts and alert models
CREATE TABLE [tbl_AlertDefinitions] (
    [AlertDefinitionId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NOT NULL,
    [ProductAlertId] int NOT NULL,
    [OwnerTypeId] int NULL,
    [ServerId] uniqueidentifier NULL,
    [UserName] nvarchar(256) NULL,
    [AlertSeverityId] int NULL,
    [AlertDefinitionShortName] nvarchar(256) NULL,
    [AlertDefinitionDescription] nvarchar(max) NULL
);

CREATE TABLE [tbl_AlertDefinitionsHistory] (
    [AlertDefinitionId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductId] int NOT NULL,
    [ProductAlertId] int NOT NULL,
    [DateModified] datetime NULL,
    [OwnerTypeId] int NULL,
    [ServerId] uniqueidentifier NULL,
    [UserName] nvarchar(256) NULL,
    [AlertSeverityId] int NULL,
    [AlertDefinitionShortName] nvarchar(256) NULL,
    [AlertDefinitionDescription] nvarchar(max) NULL
);

CREATE TABLE [tbl_AlertDefinitionsActionsDestination] (
    [ActionDestinationId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ActionDestinationDescription] nvarchar(max) NULL
);

CREATE TABLE [tbl_AlertDefinitionsActions] (
    [ProductId] int NOT NULL,
    [ProductAlertId] int NOT NULL,
    [AlertActionTypeId] int NOT NULL,
    [ActionDestinationId] int NULL
);

CREATE TABLE [tbl_Alerts] (
    [AlertId] bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AlertDefinitionId] int NULL,
    [AlertStatusId] int NULL,
    [LogTime] datetime NULL,
    [AlertDescription] nvarchar(max) NULL
);

CREATE TABLE [tbl_AlertMachines] (
    [AlertId] bigint NOT NULL,
    [MachineId] uniqueidentifier NOT NULL
);
GO

-- Tasks
CREATE TABLE [tbl_TaskActionInfo] (
    [TaskActionInfoId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ActionId] nvarchar(256) NULL,
    [ProductId] int NULL,
    [ServerId] uniqueidentifier NULL,
    [RetryTime] int NULL,
    [TimeLimit] int NULL,
    [RecommendedParallelWorkstations] int NULL,
    [Attributes] int NULL,
    [EditableAttributes] int NULL,
    [VisibleAttributes] int NULL
);

CREATE TABLE [tbl_Tasks] (
    [TaskId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskGuid] uniqueidentifier NOT NULL,
    [TaskActionInfoId] int NULL,
    [CreatedTime] datetime NULL,
    [Name] nvarchar(256) NULL,
    [IsScheduled] bit NULL,
    [Owner] nvarchar(256) NULL,
    [DisplayOptions] int NULL,
    [GroupName] nvarchar(256) NULL,
    [ActionData] xml NULL,
    [BehaviourRetryTime] int NULL,
    [BehaviourTimeLimit] int NULL,
    [BehaviourParallelWorkstations] int NULL,
    [BehaviourAttributes] int NULL,
    [ProcessingAttributes] int NULL,
    [Tense] int NULL
);

CREATE TABLE [tbl_TaskScheduledWorkstations] (
    [TaskId] int NOT NULL,
    [WorkstationId] bigint NOT NULL
);

CREATE TABLE [tbl_TaskQueue] (
    [TaskId] int NOT NULL,
    [WorkstationId] bigint NOT NULL
);

CREATE TABLE [tbl_TaskBackoff] (
    [TaskId] int NOT NULL,
    [WorkstationId] bigint NOT NULL
);

CREATE TABLE [tbl_TaskActionLog] (
    [TaskId] int NOT NULL,
    [WorkstationId] bigint NOT NULL,
    [ActionTime] datetime NULL,
    [ActionType] int NULL,
    [ResultCode] int NULL,
    [ActionData] xml NULL
);

CREATE TABLE [tbl_TaskActionResult] (
    [TaskId] int NOT NULL,
    [WorkstationId] bigint NOT NULL,
    [StartTime] datetime NULL,
    [FinishTime] datetime NULL,
    [ActionType] int NULL,
    [ResultCode] int NULL,
    [ActionData] xml NULL
);
GO
