-- The K2 configuration database (settings "configsql"): the EB_* tables of the licence server and the Mago customers table,
-- with the columns the K2 Server API uses.
CREATE TABLE [dbo].[EB_Configurations] (
    [ConfigurationGUID] varchar(36) NOT NULL,
    [NFS] char(1) NOT NULL DEFAULT ('0'),
    [MaxHosts] smallint NOT NULL DEFAULT (0),
    [MaxCompanies] smallint NOT NULL DEFAULT (0),
    [ConfigurationValidityMinH] smallint NOT NULL DEFAULT (0),
    [ConfigurationValidityMaxH] smallint NOT NULL DEFAULT (0),
    [IsDisabled] char(1) NOT NULL DEFAULT ('0'),
    [DisableReason] varchar(256) NOT NULL DEFAULT (''),
    [WebInstance] varchar(64) NOT NULL DEFAULT (''),
    [WebSubscription] varchar(64) NOT NULL DEFAULT (''),
    [WebCustomer] varchar(64) NOT NULL DEFAULT (''),
    [WebDealer] varchar(64) NOT NULL DEFAULT (''),
    [WebVersion] varchar(32) NOT NULL DEFAULT (''),
    [WebMaxRelease] datetime NULL DEFAULT ('17991231'),
    [DeskConfiguration] varchar(64) NOT NULL DEFAULT (''),
    [DeskCustomer] varchar(64) NOT NULL DEFAULT (''),
    [DeskDealer] varchar(64) NOT NULL DEFAULT (''),
    [DeskServerSerial] varchar(64) NOT NULL DEFAULT (''),
    [DeskVersion] varchar(32) NOT NULL DEFAULT (''),
    [DeskMaxRelease] datetime NULL DEFAULT ('17991231'),
    [PingService] varchar(64) NOT NULL DEFAULT (''),
    [Annotations] varchar(1024) NOT NULL DEFAULT (''),
    [TBCreated] datetime NULL,
    [TBModified] datetime NULL,
    [TBCreatedID] int NOT NULL DEFAULT (-1),
    [TBModifiedID] int NOT NULL DEFAULT (-1),
    CONSTRAINT [PK_EB_Configurations] PRIMARY KEY ([ConfigurationGUID])
)
GO
CREATE TABLE [dbo].[EB_ConfigurationsInformations] (
    [ConfigurationGUID] varchar(36) NOT NULL,
    [Name] varchar(64) NOT NULL,
    [Value] varchar(256) NOT NULL DEFAULT (''),
    [EnableDate] datetime NULL DEFAULT ('17991231'),
    [DisableDate] datetime NULL DEFAULT ('17991231'),
    [PingDate] datetime NULL DEFAULT ('17991231'),
    [TBCreated] datetime NULL,
    [TBModified] datetime NULL,
    [TBCreatedID] int NOT NULL DEFAULT (-1),
    [TBModifiedID] int NOT NULL DEFAULT (-1)
)
GO
CREATE TABLE [dbo].[EB_ConfigurationsDeskModules] (
    [ConfigurationGUID] varchar(36) NOT NULL,
    [DeskModule] varchar(64) NOT NULL,
    [MaxUsers] smallint NOT NULL DEFAULT (0),
    [DefaultAllow] char(1) NOT NULL DEFAULT ('0'),
    [DefaultDeny] char(1) NOT NULL DEFAULT ('0'),
    [DisableDate] datetime NULL DEFAULT ('17991231'),
    [PingDate] datetime NULL DEFAULT ('17991231'),
    [TBModified] datetime NULL,
    [TBModifiedID] int NOT NULL DEFAULT (-1),
    CONSTRAINT [PK_EB_ConfigurationsDeskModules] PRIMARY KEY ([ConfigurationGUID], [DeskModule])
)
GO
CREATE TABLE [dbo].[EB_ConfigurationsWebFragments] (
    [ConfigurationGUID] varchar(36) NOT NULL,
    [WebFragment] varchar(64) NOT NULL,
    [MaxUsers] smallint NOT NULL DEFAULT (0),
    [DefaultAllow] char(1) NOT NULL DEFAULT ('0'),
    [DefaultDeny] char(1) NOT NULL DEFAULT ('0'),
    [DisableDate] datetime NULL DEFAULT ('17991231'),
    [PingDate] datetime NULL DEFAULT ('17991231'),
    [TBModified] datetime NULL,
    [TBModifiedID] int NOT NULL DEFAULT (-1),
    CONSTRAINT [PK_EB_ConfigurationsWebFragments] PRIMARY KEY ([ConfigurationGUID], [WebFragment])
)
GO
CREATE TABLE [dbo].[EB_ConfigurationsUsers] (
    [ConfigurationGUID] varchar(36) NOT NULL,
    [Product] varchar(64) NOT NULL,
    [Login] varchar(64) NOT NULL,
    [IsAllow] char(1) NOT NULL DEFAULT ('0'),
    [IsDeny] char(1) NOT NULL DEFAULT ('0'),
    [TBCreated] datetime NULL,
    [TBModified] datetime NULL,
    [TBCreatedID] int NOT NULL DEFAULT (-1),
    [TBModifiedID] int NOT NULL DEFAULT (-1)
)
GO
CREATE TABLE [dbo].[EB_ConfigurationsHosts] (
    [ConfigurationGUID] varchar(36) NOT NULL,
    [HostGUID] varchar(38) NOT NULL DEFAULT (''),
    [HostName] varchar(128) NOT NULL DEFAULT (''),
    [MACAddress] varchar(64) NOT NULL DEFAULT (''),
    [M4GOHost] varchar(128) NOT NULL DEFAULT (''),
    [M4GOInstance] varchar(128) NOT NULL DEFAULT (''),
    [IPAddress] varchar(64) NOT NULL DEFAULT (''),
    [DNSSuffix] varchar(128) NOT NULL DEFAULT (''),
    [EnableDate] datetime NULL DEFAULT ('17991231'),
    [DisableDate] datetime NULL DEFAULT ('17991231'),
    [PingDate] datetime NULL DEFAULT ('17991231'),
    [TBCreated] datetime NULL,
    [TBModified] datetime NULL,
    [TBCreatedID] int NOT NULL DEFAULT (-1),
    [TBModifiedID] int NOT NULL DEFAULT (-1)
)
GO
CREATE TABLE [dbo].[EB_ConfigurationsCompanies] (
    [ConfigurationGUID] varchar(36) NOT NULL,
    [CompanyGUID] varchar(38) NOT NULL DEFAULT (''),
    [DBServer] varchar(128) NOT NULL DEFAULT (''),
    [Name] varchar(128) NOT NULL DEFAULT (''),
    [DBName] varchar(128) NOT NULL DEFAULT (''),
    [CompanyName] varchar(128) NOT NULL DEFAULT (''),
    [TaxIdNumber] varchar(32) NOT NULL DEFAULT (''),
    [FiscalCode] varchar(32) NOT NULL DEFAULT (''),
    [EnableDate] datetime NULL DEFAULT ('17991231'),
    [DisableDate] datetime NULL DEFAULT ('17991231'),
    [PingDate] datetime NULL DEFAULT ('17991231'),
    [TBCreated] datetime NULL,
    [TBModified] datetime NULL,
    [TBCreatedID] int NOT NULL DEFAULT (-1),
    [TBModifiedID] int NOT NULL DEFAULT (-1)
)
GO
CREATE TABLE [dbo].[EB_Producers] (
    [Code] varchar(16) NOT NULL,
    [Description] varchar(128) NOT NULL DEFAULT (''),
    [MAProducer] varchar(64) NOT NULL DEFAULT (''),
    CONSTRAINT [PK_EB_Producers] PRIMARY KEY ([Code])
)
GO
CREATE TABLE [dbo].[EB_Products] (
    [Code] varchar(16) NOT NULL,
    [Description] varchar(128) NOT NULL DEFAULT (''),
    [Producer] varchar(16) NOT NULL DEFAULT (''),
    [MAProduct] varchar(64) NOT NULL DEFAULT (''),
    [MAShortProduct] varchar(64) NOT NULL DEFAULT (''),
    CONSTRAINT [PK_EB_Products] PRIMARY KEY ([Code])
)
GO
CREATE TABLE [dbo].[EB_ProductsModules] (
    [Code] varchar(16) NOT NULL,
    [Module] varchar(64) NOT NULL,
    [MAModule] varchar(64) NOT NULL DEFAULT (''),
    [Description] varchar(128) NOT NULL DEFAULT (''),
    [IsServer] char(1) NOT NULL DEFAULT ('0'),
    [IsNFS] char(1) NOT NULL DEFAULT ('0'),
    CONSTRAINT [PK_EB_ProductsModules] PRIMARY KEY ([Code], [Module])
)
GO
CREATE TABLE [dbo].[EB_ProductsVersions] (
    [Code] varchar(16) NOT NULL,
    [Version] varchar(32) NOT NULL,
    [ReleaseDate] datetime NULL DEFAULT ('17991231'),
    CONSTRAINT [PK_EB_ProductsVersions] PRIMARY KEY ([Code], [Version])
)
GO
CREATE TABLE [dbo].[EB_ProductsOrders] (
    [Code] varchar(16) NOT NULL,
    [Module] varchar(64) NOT NULL,
    [Quantity] int NOT NULL DEFAULT (0),
    [CALs] int NOT NULL DEFAULT (0),
    [MAEdition] varchar(32) NOT NULL DEFAULT (''),
    [MADatabase] varchar(32) NOT NULL DEFAULT (''),
    [MAOpSystem] varchar(32) NOT NULL DEFAULT (''),
    [MACountry] varchar(32) NOT NULL DEFAULT (''),
    [OrderDate] datetime NULL,
    [Distributor] varchar(64) NOT NULL DEFAULT (''),
    [Reseller] varchar(64) NOT NULL DEFAULT (''),
    [Customer] varchar(64) NOT NULL DEFAULT ('')
)
GO
CREATE TABLE [dbo].[EB_Serials] (
    [Product] varchar(16) NOT NULL,
    [Module] varchar(64) NOT NULL,
    [Serial] varchar(64) NOT NULL,
    [CALs] varchar(8) NOT NULL DEFAULT ('0'),
    [ConfigurationGUID] varchar(36) NOT NULL DEFAULT (''),
    [MAEdition] varchar(32) NOT NULL DEFAULT (''),
    [MADatabase] varchar(32) NOT NULL DEFAULT (''),
    [MAOpSystem] varchar(32) NOT NULL DEFAULT (''),
    [MACountry] varchar(32) NOT NULL DEFAULT (''),
    [OrderDate] datetime NULL,
    [FulfillmentDate] datetime NULL,
    [IsDistributed] char(1) NOT NULL DEFAULT ('0'),
    [Distributor] varchar(64) NOT NULL DEFAULT (''),
    [Reseller] varchar(64) NOT NULL DEFAULT (''),
    [Customer] varchar(64) NOT NULL DEFAULT (''),
    [Activated] char(1) NOT NULL DEFAULT ('0'),
    [ActivationGUID] varchar(38) NOT NULL DEFAULT (''),
    [Confirmed] char(1) NOT NULL DEFAULT ('0'),
    [ConfirmationGUID] varchar(38) NOT NULL DEFAULT (''),
    [Notes] varchar(1024) NOT NULL DEFAULT (''),
    [DBMS] varchar(64) NOT NULL DEFAULT (''),
    [ServerIP] varchar(64) NOT NULL DEFAULT (''),
    [AnyIP] char(1) NOT NULL DEFAULT ('0'),
    [ActivationSession] varchar(64) NOT NULL DEFAULT (''),
    [ServerSN] varchar(64) NOT NULL DEFAULT (''),
    [AnySN] char(1) NOT NULL DEFAULT ('0'),
    [Version] varchar(32) NOT NULL DEFAULT (''),
    [MaxRelease] datetime NULL DEFAULT ('17991231'),
    [PingDate] datetime NULL DEFAULT ('17991231'),
    [TBModified] datetime NULL,
    [TBModifiedID] int NOT NULL DEFAULT (-1),
    CONSTRAINT [PK_EB_Serials] PRIMARY KEY ([Product], [Module], [Serial])
)
GO
CREATE TABLE [dbo].[EB_Requests] (
    [RequestGUID] varchar(38) NOT NULL,
    [RequestDate] datetime NULL,
    [Activation] char(1) NOT NULL DEFAULT ('0'),
    [Confirmation] char(1) NOT NULL DEFAULT ('0'),
    [RequestXML] varchar(4000) NOT NULL DEFAULT (''),
    CONSTRAINT [PK_EB_Requests] PRIMARY KEY ([RequestGUID])
)
GO
CREATE TABLE [dbo].[EB_RequestsProducts] (
    [RequestGUID] varchar(38) NOT NULL,
    [Product] varchar(16) NOT NULL,
    [MAProduct] varchar(64) NOT NULL DEFAULT (''),
    [NewActivation] char(1) NOT NULL DEFAULT ('0'),
    [DBMS] varchar(64) NOT NULL DEFAULT (''),
    [ServerIP] varchar(64) NOT NULL DEFAULT (''),
    [ActivationSession] varchar(64) NOT NULL DEFAULT (''),
    [ServerSN] varchar(64) NOT NULL DEFAULT (''),
    [Version] varchar(32) NOT NULL DEFAULT (''),
    [Producer] varchar(16) NOT NULL DEFAULT (''),
    [MAProducer] varchar(64) NOT NULL DEFAULT ('')
)
GO
CREATE TABLE [dbo].[EB_RequestsModules] (
    [RequestGUID] varchar(38) NOT NULL,
    [Product] varchar(16) NOT NULL,
    [Module] varchar(64) NOT NULL,
    [Serial] varchar(64) NOT NULL DEFAULT (''),
    [MAModule] varchar(64) NOT NULL DEFAULT ('')
)
GO
CREATE TABLE [dbo].[EB_Logs] (
    [LogGUID] varchar(38) NOT NULL,
    [LogDate] datetime NULL,
    [RequestGUID] varchar(38) NOT NULL DEFAULT (''),
    [LogMessage] nvarchar(max) NOT NULL DEFAULT (''),
    CONSTRAINT [PK_EB_Logs] PRIMARY KEY ([LogGUID])
)
GO
CREATE TABLE [dbo].[MA_CustSupp] (
    [CustSuppType] int NOT NULL,
    [CustSupp] varchar(12) NOT NULL,
    [CompanyName] varchar(128) NOT NULL DEFAULT (''),
    [ContactPerson] varchar(64) NOT NULL DEFAULT (''),
    [EMail] varchar(128) NOT NULL DEFAULT (''),
    CONSTRAINT [PK_MA_CustSupp] PRIMARY KEY ([CustSuppType], [CustSupp])
)
GO
