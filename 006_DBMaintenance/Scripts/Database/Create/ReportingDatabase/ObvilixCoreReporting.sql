-- The reporting database ObvilixCoreReporting, which DBCreate.HandleCreateReportingDatabase runs
-- on a connection with no database chosen. The columns are those that 025's procedures
-- (FCC_ReportingSP) and 001's Anti-Executable event SQL read and write; the procedures are the
-- SQL CLR assembly the setup deploys.
IF DB_ID(N'ObvilixCoreReporting') IS NULL
    CREATE DATABASE [ObvilixCoreReporting];
GO
USE [ObvilixCoreReporting];
GO

CREATE TABLE [tbl_Products] (
    [ProductId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ProductGuid] nvarchar(38) NOT NULL,
    [ProductCode] nvarchar(256) NULL,
    [ProductName] nvarchar(256) NULL,
    [LoadinVersion] nvarchar(50) NULL,
    [SchemaVersion] nvarchar(50) NULL,
    [SchemaDeploymentDate] datetime NULL
);

CREATE TABLE [tbl_CoreServers] (
    [ServerId] uniqueidentifier NOT NULL PRIMARY KEY,
    [ServerName] nvarchar(256) NULL
);

CREATE TABLE [tbl_Workstations] (
    [WorkstationId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [WorkstationGuid] uniqueidentifier NOT NULL,
    [WorkstationName] nvarchar(256) NULL,
    [ServerId] uniqueidentifier NULL,
    [OsInfo] nvarchar(256) NULL,
    [OsName] nvarchar(256) NULL,
    [DomainDns] nvarchar(256) NULL
);

CREATE TABLE [tbl_MacAddresses] (
    [MacAddressId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [WorkstationId] int NOT NULL,
    [MacAddress] nvarchar(64) NULL
);

-- FCC_AddOrUpdateWorkstationData replaces a workstation's adapters by deleting its MAC rows.
CREATE TABLE [tbl_IpAdapters] (
    [MacAddressId] int NOT NULL REFERENCES [tbl_MacAddresses] ([MacAddressId]) ON DELETE CASCADE,
    [IpAddress] nvarchar(64) NULL,
    [SubnetMask] nvarchar(64) NULL
);
GO

-- Alerts and alert models
CREATE TABLE [tbl_fcc_AlertDefinitions] (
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

CREATE TABLE [tbl_fcc_AlertDefinitionsHistory] (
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

CREATE TABLE [tbl_fcc_AlertDefinitionsActionsDestination] (
    [ActionDestinationId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ActionDestinationDescription] nvarchar(max) NULL
);

CREATE TABLE [tbl_fcc_AlertDefinitionsActions] (
    [ProductId] int NOT NULL,
    [ProductAlertId] int NOT NULL,
    [AlertActionTypeId] int NOT NULL,
    [ActionDestinationId] int NULL
);

CREATE TABLE [tbl_fcc_Alerts] (
    [AlertId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [AlertDefinitionId] int NULL,
    [AlertStatusId] int NULL,
    [LogTime] datetime NULL,
    [AlertDescription] nvarchar(max) NULL
);

CREATE TABLE [tbl_fcc_AlertMachines] (
    [AlertId] int NOT NULL,
    [WorkstationId] int NOT NULL
);
GO

-- Anti-Executable events (ReportingDatabaseHandler.InsertEventData, AESQLQueryConstant)
CREATE TABLE [tbl_AEE_User] (
    [UserId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] nvarchar(256) NULL,
    [ComputerName] nvarchar(256) NULL
);

CREATE TABLE [tbl_AEE_Event] (
    [EventId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [EventType] int NULL,
    [UserId] int NULL,
    [WorkstationId] nvarchar(38) NULL,
    [TimeStamp] datetime NULL
);

CREATE TABLE [tbl_AEE_EventData] (
    [EventId] int NOT NULL,
    [FilePath] nvarchar(1024) NULL,
    [FileHash] nvarchar(128) NULL,
    [AEAction] int NULL,
    [FileId] int NULL
);
GO
