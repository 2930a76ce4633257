-- The vault database of Seagull.Librarian.Core (SQL Server), in its plainest working form.
-- The tables are those of the [VaultTable] entities in src/DataAccess: one column per mapped
-- property, the [VaultPrimaryKey] property an IDENTITY key (VaultConnection.Save reads the new
-- key from SCOPE_IDENTITY()). No FOREIGN KEY constraints: the code marks unset int keys with
-- -2147483648 (int.MinValue; e.g. ParentID of a top-level node, BlobID of a revision without
-- content) and removes orphans itself (EntityJanitor).
-- Two stored procedures: SpGetLibVersion (schema version, DbSchemaVersion.TestVersion; its
-- presence is the librarian schema check) and SPGetLibTransactions (VaultWatcher).

CREATE TABLE [dbo].[LibFileNodes] (
    [NodeID]      INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [IsDeleted]   BIT NOT NULL,
    [IsDirectory] BIT NOT NULL,
    [IsVisible]   BIT NOT NULL,
    [LockUserID]  INT NULL,
    [Name]        NVARCHAR(260) NULL,
    [ParentID]    INT NOT NULL,
    [Permissions] NVARCHAR(MAX) NULL
);

CREATE TABLE [dbo].[LibItems] (
    [ItemID]            INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CreatedDateTime]   BIGINT NOT NULL,
    [HeadRevisionID]    INT NULL,
    [LastTransactionID] INT NULL,
    [NodeID]            INT NOT NULL,
    [StateID]           INT NOT NULL
);

CREATE TABLE [dbo].[LibItemRevisions] (
    [RevisionID]        INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ItemID]            INT NOT NULL,
    [ParentRevisionID]  INT NULL,
    [RevisionNumber]    INT NOT NULL,
    [BlobID]            INT NOT NULL,
    [Size]              INT NOT NULL,
    [PreviewID]         INT NOT NULL,
    [StateID]           INT NOT NULL,
    [TransactionID]     INT NULL,
    [LastWriteDateTime] BIGINT NOT NULL
);

CREATE TABLE [dbo].[LibItemBlobs] (
    [BlobID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Data]   VARBINARY(MAX) NULL
);

CREATE TABLE [dbo].[LibItemPreviews] (
    [PreviewID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Data]      VARBINARY(MAX) NULL
);

CREATE TABLE [dbo].[LibItemTransactions] (
    [TransactionID]        INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ActionID]             INT NOT NULL,
    [ClientID]             INT NOT NULL,
    [Comment]              NVARCHAR(MAX) NULL,
    [ItemID]               INT NOT NULL,
    [NodeID]               INT NOT NULL,
    [ParentTransactionID]  INT NULL,
    [RevisionID]           INT NOT NULL,
    [StateID]              INT NOT NULL,
    [TransactionDateTime]  BIGINT NOT NULL,
    [TransactionNumber]    INT NOT NULL,
    [TransactionTimeLocal] BIGINT NOT NULL,
    [UserID]               INT NOT NULL
);

CREATE TABLE [dbo].[LibActions] (
    [ActionID]    INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Code]        NVARCHAR(4) NULL,
    [ResourceID]  NVARCHAR(100) NULL,
    [Description] NVARCHAR(255) NULL
);

CREATE TABLE [dbo].[LibFileStates] (
    [FileStateID]           INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name]                  NVARCHAR(100) NULL,
    [Enumeration]           INT NOT NULL,
    [SortIndex]             INT NOT NULL,
    [Published]             BIT NOT NULL,
    [AllowOnAddOrCheckIn]   BIT NOT NULL,
    [DefaultOnAddOrCheckIn] BIT NOT NULL,
    [AllowedPreviousStates] BIGINT NOT NULL
);

CREATE TABLE [dbo].[LibUsers] (
    [UserID]            INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [DomainUserName]    NVARCHAR(256) NULL,
    [UserName]          NVARCHAR(256) NULL,
    [DisplayName]       NVARCHAR(256) NULL,
    [UserPrincipalName] NVARCHAR(256) NULL
);

CREATE TABLE [dbo].[LibClients] (
    [ClientID]  INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Domain]    NVARCHAR(256) NULL,
    [IPAddress] NVARCHAR(64) NULL,
    [Name]      NVARCHAR(256) NULL,
    [Workgroup] NVARCHAR(256) NULL
);

CREATE TABLE [dbo].[SystemData] (
    [DataID]       INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name]         NVARCHAR(100) NULL,
    [Value]        VARBINARY(MAX) NULL,
    [ModifiedTime] BIGINT NOT NULL
);
GO

-- The schema version (Seagull.BtSystem.Support.DbSchemaVersion.ExpectedVersion).
CREATE PROCEDURE [dbo].[SpGetLibVersion]
AS
    SELECT 1 AS [Version];
GO

-- The change records after @BeginningTransactionID, or those whose local (or UTC) time in ticks
-- lies between @StartTime and @EndTime, oldest first, each with the path of its node in the
-- form lib://folder/file (VaultTransaction.CreateVaultTransactionFromDataRow).
CREATE PROCEDURE [dbo].[SPGetLibTransactions]
    @BeginningTransactionID BIGINT = NULL,
    @UseLocalDateTimeFilter BIT = 0,
    @UseUTCDateTimeFilter   BIT = 0,
    @StartTime              BIGINT = NULL,
    @EndTime                BIGINT = NULL
AS
    WITH [NodePaths] ([NodeID], [Path]) AS (
        SELECT [NodeID], CAST(N'lib://' + [Name] AS NVARCHAR(MAX))
        FROM [dbo].[LibFileNodes]
        WHERE [ParentID] = -2147483648
        UNION ALL
        SELECT n.[NodeID], p.[Path] + N'/' + n.[Name]
        FROM [dbo].[LibFileNodes] n
        JOIN [NodePaths] p ON n.[ParentID] = p.[NodeID]
    )
    SELECT t.[TransactionID],
           t.[TransactionTimeLocal],
           t.[TransactionDateTime],
           a.[Code] AS [ActionCode],
           t.[Comment],
           c.[Name] AS [ComputerName],
           p.[Path],
           u.[UserName],
           s.[Name] AS [WorkflowStateName]
    FROM [dbo].[LibItemTransactions] t
    LEFT JOIN [dbo].[LibActions] a ON a.[ActionID] = t.[ActionID]
    LEFT JOIN [dbo].[LibClients] c ON c.[ClientID] = t.[ClientID]
    LEFT JOIN [dbo].[LibUsers] u ON u.[UserID] = t.[UserID]
    LEFT JOIN [dbo].[LibFileStates] s ON s.[FileStateID] = t.[StateID]
    LEFT JOIN [NodePaths] p ON p.[NodeID] = t.[NodeID]
    WHERE (@BeginningTransactionID IS NULL OR t.[TransactionID] > @BeginningTransactionID)
      AND (@UseLocalDateTimeFilter = 0 OR t.[TransactionTimeLocal] BETWEEN @StartTime AND @EndTime)
      AND (@UseUTCDateTimeFilter = 0 OR t.[TransactionDateTime] BETWEEN @StartTime AND @EndTime)
    ORDER BY t.[TransactionID]
    OPTION (MAXRECURSION 0);
GO
