-- The portal's "LocalDB" (a Mago company database): the tables and columns ValidatationServices uses.
CREATE TABLE [dbo].[RM_Workers] (
    [WorkerID] int NOT NULL,
    [Email] varchar(128) NOT NULL DEFAULT (''),
    [PIN] varchar(64) NOT NULL DEFAULT (''),
    [PasswordMustBeChanged] char(1) NOT NULL DEFAULT ('0'),
    [PasswordNeverExpire] char(1) NOT NULL DEFAULT ('0'),
    [PasswordExpirationDate] datetime NULL DEFAULT ('17991231'),
    [CompanyLogin] varchar(64) NOT NULL DEFAULT (''),
    CONSTRAINT [PK_RM_Workers] PRIMARY KEY ([WorkerID])
)
GO
CREATE TABLE [dbo].[QR_Validations] (
    [CRId] int NOT NULL,
    [RequestGUID] varchar(64) NOT NULL,
    [RequestDateTime] datetime NOT NULL,
    [RequestID] int NOT NULL DEFAULT (0),
    [RenewedID] int NOT NULL DEFAULT (0),
    [RenewedDateTime] datetime NULL DEFAULT ('17991231'),
    [ExpiredID] int NOT NULL DEFAULT (0),
    [ExpiredDateTime] datetime NULL DEFAULT ('17991231'),
    [ValidationID] int NOT NULL DEFAULT (0),
    [ValidationDateTime] datetime NULL DEFAULT ('17991231'),
    [DocumentValidation] varchar(64) NOT NULL DEFAULT (''),
    [DocumentNS] varchar(256) NOT NULL DEFAULT (''),
    [Description] varchar(256) NOT NULL DEFAULT (''),
    [EMailAddress] varchar(512) NOT NULL DEFAULT (''),
    [EMailObject] varchar(256) NOT NULL DEFAULT (''),
    [EMailBody] text NULL,
    [NoURL] char(1) NOT NULL DEFAULT ('0'),
    [Unattended] char(1) NOT NULL DEFAULT ('0'),
    [Modified] char(1) NOT NULL DEFAULT ('0'),
    [DefaultReport] char(1) NOT NULL DEFAULT ('0'),
    [OtherReport] varchar(256) NOT NULL DEFAULT (''),
    CONSTRAINT [PK_QR_Validations] PRIMARY KEY ([RequestGUID], [RequestDateTime], [DocumentValidation])
)
GO
CREATE TABLE [dbo].[MA_CrossReferences] (
    [OriginDocType] int NOT NULL,
    [OriginDocId] int NOT NULL,
    [DerivedDocType] int NOT NULL,
    [DerivedDocId] int NOT NULL
)
GO
