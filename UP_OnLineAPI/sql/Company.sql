-- A Mago company database: the tables and columns the UP OnLine API and the K2 Server API's locks use.
CREATE TABLE [dbo].[TB_DBMark] (
    [Application] varchar(64) NOT NULL,
    [AddOnModule] varchar(64) NOT NULL,
    [DBRelease] smallint NOT NULL DEFAULT (0),
    [Status] char(1) NOT NULL DEFAULT ('0'),
    CONSTRAINT [PK_TB_DBMark] PRIMARY KEY ([Application], [AddOnModule])
)
GO
CREATE TABLE [dbo].[TB_MigrationsHistoryRows] (
    [Application] varchar(64) NOT NULL,
    [AddOnModule] varchar(64) NOT NULL,
    [DBRelease] smallint NOT NULL DEFAULT (0)
)
GO
CREATE TABLE [dbo].[RM_Workers] (
    [WorkerID] int NOT NULL,
    [Branch] varchar(16) NOT NULL DEFAULT (''),
    [CompanyLogin] varchar(64) NOT NULL DEFAULT (''),
    [Disabled] char(1) NOT NULL DEFAULT ('0'),
    CONSTRAINT [PK_RM_Workers] PRIMARY KEY ([WorkerID])
)
GO
CREATE TABLE [dbo].[K2_Parameters_UP_OnLine] (
    [ParametersBranch] varchar(16) NOT NULL DEFAULT ('*'),
    [ParametersWorker] int NOT NULL DEFAULT (0),
    [NotifyFailure] char(1) NOT NULL DEFAULT ('0'),
    [NotifySuccess] char(1) NOT NULL DEFAULT ('0'),
    [ImportOnService] char(1) NOT NULL DEFAULT ('0'),
    [ExportOnService] char(1) NOT NULL DEFAULT ('0'),
    [ObjectOnService] char(1) NOT NULL DEFAULT ('0'),
    [ShellOnService] char(1) NOT NULL DEFAULT ('0'),
    [SQLOnService] char(1) NOT NULL DEFAULT ('0'),
    CONSTRAINT [PK_K2_Parameters_UP_OnLine] PRIMARY KEY ([ParametersBranch], [ParametersWorker])
)
GO
CREATE TABLE [dbo].[UP_OnLine_Requests] (
    [RequestDate] datetime NOT NULL,
    [RequestGUID] varchar(64) NOT NULL,
    [Login] varchar(64) NOT NULL DEFAULT (''),
    [Description] varchar(256) NOT NULL DEFAULT (''),
    [Job] varchar(32) NOT NULL DEFAULT (''),
    [RunAtDate] datetime NULL DEFAULT ('17991231'),
    [RunOnIdleTime] char(1) NOT NULL DEFAULT ('0'),
    [JobFailTask] varchar(32) NOT NULL DEFAULT (''),
    [JobFailTaskStep] int NOT NULL DEFAULT (0),
    [JobSuccessTask] varchar(32) NOT NULL DEFAULT (''),
    [JobSuccessTaskStep] int NOT NULL DEFAULT (0),
    [Flt_UseDefault] char(1) NOT NULL DEFAULT ('1'),
    [Flt_ViewNameLike] varchar(128) NOT NULL DEFAULT (''),
    [Flt_Category] char(1) NOT NULL DEFAULT ('0'),
    [Flt_FromCategory] varchar(64) NOT NULL DEFAULT (''),
    [Flt_ToCategory] varchar(64) NOT NULL DEFAULT (''),
    [Flt_UniqueID] char(1) NOT NULL DEFAULT ('0'),
    [Flt_FromUniqueID] varchar(64) NOT NULL DEFAULT (''),
    [Flt_ToUniqueID] varchar(64) NOT NULL DEFAULT (''),
    [Flt_ReferenceLike] varchar(128) NOT NULL DEFAULT (''),
    [Set_UseDefault] char(1) NOT NULL DEFAULT ('1'),
    [Set_HideExistingDocuments] char(1) NOT NULL DEFAULT ('0'),
    [Set_SkipExistingDocuments] char(1) NOT NULL DEFAULT ('0'),
    [Set_UpdateExistingDocuments] char(1) NOT NULL DEFAULT ('0'),
    [Set_ShowHiddenDocuments] char(1) NOT NULL DEFAULT ('0'),
    [Set_MaxRecords] int NOT NULL DEFAULT (0),
    [Set_ContinuousRun] char(1) NOT NULL DEFAULT ('0'),
    [Set_OverwriteSlaves] varchar(256) NOT NULL DEFAULT (''),
    [Parameters] nvarchar(max) NOT NULL DEFAULT (''),
    [ResponseDone] char(1) NOT NULL DEFAULT ('0'),
    [ResponseDate] datetime NULL DEFAULT ('17991231'),
    [ResponseEndDate] datetime NULL DEFAULT ('17991231'),
    [ResponseRecordCount] int NOT NULL DEFAULT (0),
    [ResponseDoneRecord] int NOT NULL DEFAULT (0),
    [ResponseBadRecord] int NOT NULL DEFAULT (0),
    [ResponseLogErrors] int NOT NULL DEFAULT (0),
    [ResponseLogWarnings] int NOT NULL DEFAULT (0),
    [ResponseLogMessages] int NOT NULL DEFAULT (0),
    [ResponseMessage] nvarchar(max) NOT NULL DEFAULT (''),
    [ResponseLogFile] varchar(260) NOT NULL DEFAULT (''),
    [TBCreated] datetime NULL,
    [TBModified] datetime NULL,
    [TBCreatedID] int NOT NULL DEFAULT (-1),
    [TBModifiedID] int NOT NULL DEFAULT (-1),
    CONSTRAINT [PK_UP_OnLine_Requests] PRIMARY KEY ([RequestDate], [RequestGUID])
)
GO
CREATE TABLE [dbo].[UP_Jobs] (
    [Code] varchar(32) NOT NULL,
    [Description] varchar(256) NOT NULL DEFAULT (''),
    [Parameters] nvarchar(max) NOT NULL DEFAULT (''),
    CONSTRAINT [PK_UP_Jobs] PRIMARY KEY ([Code])
)
GO
CREATE TABLE [dbo].[UP_Tasks] (
    [Code] varchar(32) NOT NULL,
    [TaskUser] varchar(64) NOT NULL DEFAULT (''),
    [NextRun] datetime NULL DEFAULT ('17991231'),
    [PrevRun] datetime NULL DEFAULT ('17991231'),
    CONSTRAINT [PK_UP_Tasks] PRIMARY KEY ([Code])
)
GO
CREATE TABLE [dbo].[UP_TasksSteps] (
    [Code] varchar(32) NOT NULL,
    [Step] int NOT NULL,
    [Job] varchar(32) NOT NULL DEFAULT (''),
    [OnFail] int NOT NULL DEFAULT (0),
    [OnSuccess] int NOT NULL DEFAULT (0),
    CONSTRAINT [PK_UP_TasksSteps] PRIMARY KEY ([Code], [Step])
)
GO
CREATE TABLE [dbo].[TB_Locks] (
    [user] varchar(64) NOT NULL DEFAULT (''),
    [process] varchar(64) NOT NULL DEFAULT (''),
    [table] varchar(128) NOT NULL DEFAULT (''),
    [tbtoken] varchar(64) NOT NULL DEFAULT (''),
    [address] varchar(64) NOT NULL DEFAULT (''),
    [date] datetime NULL,
    [key] varchar(256) NOT NULL
)
GO
-- The next run of a task after a run: tasks run daily.
CREATE FUNCTION [dbo].[UP_NextRunDate] (@Code varchar(32), @From datetime)
RETURNS datetime
AS
BEGIN
    RETURN DATEADD(day, 1, @From)
END
GO
