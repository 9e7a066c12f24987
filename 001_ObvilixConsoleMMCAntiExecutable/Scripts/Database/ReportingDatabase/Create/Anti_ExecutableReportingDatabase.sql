-- The Anti-Executable tables of the reporting database, which InitReportingDatabase runs through
-- ReportingDatabaseHandler.CreateProductTables on the server's reporting connection when
-- tbl_AE_SchemaVersion is missing. The columns are those the loadin's SQL reads and writes
-- (ReportingDatabaseHandler, AESQLQueryConstant); the event tables also stand in the core
-- reporting script, so they are made here only where that script has not run.
CREATE TABLE [tbl_AE_SchemaVersion] (
    [SchemaVersion] nvarchar(50) NULL,
    [DllVersion] nvarchar(50) NULL
);

CREATE TABLE [tbl_AE_Publisher] (
    [PublisherId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(512) NULL,
    [SerialNumber] nvarchar(256) NULL,
    [DateDiscovered] datetime NULL,
    [UserName] nvarchar(256) NULL,
    [ComputerName] nvarchar(256) NULL
);

CREATE TABLE [tbl_AE_File] (
    [FileId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Signature] nvarchar(128) NULL,
    [FileName] nvarchar(260) NULL,
    [PublisherId] int NULL,
    [ProductName] nvarchar(256) NULL,
    [Version] nvarchar(64) NULL,
    [EntryAddedTime] datetime NULL,
    [Trusted] bit NULL,
    [PathName] nvarchar(1024) NULL,
    [Type] nvarchar(64) NULL,
    [Comment] nvarchar(1024) NULL,
    [UserName] nvarchar(256) NULL,
    [ComputerName] nvarchar(256) NULL
);

CREATE TABLE [tbl_AE_Policy] (
    [PolicyId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(256) NULL,
    [TimeStamp] nvarchar(50) NULL,
    [Settings] nvarchar(max) NULL
);

CREATE TABLE [tbl_AE_PolicyRule] (
    [RuleId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [PolicyId] int NULL,
    [ECLItemId] int NULL,
    [RulePattern] int NULL,
    [FolderPath] nvarchar(1024) NULL,
    [Allowed] bit NULL,
    [Trusted] bit NULL,
    [AddedDate] datetime NULL,
    [Comment] nvarchar(1024) NULL
);

IF OBJECT_ID(N'tbl_AEE_User') IS NULL
    CREATE TABLE [tbl_AEE_User] (
        [UserId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [UserName] nvarchar(256) NULL,
        [ComputerName] nvarchar(256) NULL
    );

IF OBJECT_ID(N'tbl_AEE_Event') IS NULL
    CREATE TABLE [tbl_AEE_Event] (
        [EventId] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        [EventType] int NULL,
        [UserId] int NULL,
        [WorkstationId] nvarchar(38) NULL,
        [TimeStamp] datetime NULL
    );

IF OBJECT_ID(N'tbl_AEE_EventData') IS NULL
    CREATE TABLE [tbl_AEE_EventData] (
        [EventId] int NOT NULL,
        [FilePath] nvarchar(1024) NULL,
        [FileHash] nvarchar(128) NULL,
        [AEAction] int NULL,
        [FileId] int NULL
    );
GO
