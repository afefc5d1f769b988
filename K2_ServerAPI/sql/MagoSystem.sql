-- The Mago system database (settings "syssql"): the tables and columns the K2 Server API reads.
CREATE TABLE [dbo].[MSD_Providers] (
    [ProviderId] int NOT NULL,
    [Provider] varchar(64) NOT NULL DEFAULT (''),
    CONSTRAINT [PK_MSD_Providers] PRIMARY KEY ([ProviderId])
)
GO
CREATE TABLE [dbo].[MSD_Logins] (
    [LoginId] int NOT NULL,
    [Login] varchar(64) NOT NULL DEFAULT (''),
    [Disabled] bit NOT NULL DEFAULT (0),
    [WindowsAuthentication] bit NOT NULL DEFAULT (0),
    [Locked] bit NOT NULL DEFAULT (0),
    CONSTRAINT [PK_MSD_Logins] PRIMARY KEY ([LoginId])
)
GO
CREATE TABLE [dbo].[MSD_Companies] (
    [CompanyId] int NOT NULL,
    [Company] varchar(64) NOT NULL DEFAULT (''),
    [ProviderId] int NOT NULL DEFAULT (0),
    [CompanyDBServer] varchar(128) NOT NULL DEFAULT (''),
    [CompanyDBName] varchar(128) NOT NULL DEFAULT (''),
    [CompanyDBOwner] int NOT NULL DEFAULT (0),
    [Disabled] bit NOT NULL DEFAULT (0),
    [Updating] bit NOT NULL DEFAULT (0),
    [IsValid] bit NOT NULL DEFAULT (1),
    CONSTRAINT [PK_MSD_Companies] PRIMARY KEY ([CompanyId])
)
GO
