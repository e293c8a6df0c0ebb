/*
 * Migration with order 10 that creates the staging tables in the storefront schema that
 * InitMigration creates. StagingDocuments gets a process table recording which process names
 * handled each document, and ModuleSet gets a table recording which modules handled each set.
 * Every CREATE is guarded by an OBJECT_ID check, so running Up again leaves existing tables and
 * data unchanged. Down drops only the tables that are present.
 */
namespace Prinerio.Storefront.Connector.Common.Migration
{
	using System;
	using Settings;

	public class DatabaseMigration : DbMigration
	{
		public DatabaseMigration(IConnectionFactory connectionFactory, IDatabaseStagingSettings databaseStagingSettings)
			: base(connectionFactory, databaseStagingSettings)
		{
		}

		/// <summary>
		/// Constant identifier; the Migrations table created by InitMigration keys its rows by a
		/// GUID Id.
		/// </summary>
		public override Guid Id { get; } = new Guid("14B9082F-50B7-47B9-9E11-FBE9CD0706BE");

		public override int Order { get; } = 10;

		public override string DisplayName { get; } = "Prinerio Storefront tables";

		/// <summary>
		/// Both scripts are joined into one batch, so the document tables are created before the
		/// module-set tables in a single Execute call.
		/// </summary>
		public override string SqlStatementUp()
		{
			return
				$@"
{CreateStagingDocumentTables()}
{CreateModuleSetTables()}
";
		}

		/// <summary>
		/// StagingDocuments is created first because the StagingId foreign key of
		/// StagingDocumentProcesses references it. The composite primary key allows each document
		/// and process name pair only once. Type and StoreId are indexed together.
		/// </summary>
		private static string CreateStagingDocumentTables()
		{
			return
				@"
IF OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NULL
BEGIN
    CREATE TABLE [storefront].[StagingDocuments] (
        [Id] int IDENTITY(1,1) NOT NULL,
        [Key] nvarchar(255) NOT NULL,
        [Data] nvarchar(max) NOT NULL,
        [Type] int NOT NULL,
        [StoreId] nvarchar(255) NOT NULL,
        [Group] nvarchar(255) NULL,
        [Set] int NOT NULL,
        [CreatedUtc] datetime2 NOT NULL,
        CONSTRAINT PK_Storefront_StagingDocuments_Id PRIMARY KEY ([Id])
    )

    CREATE INDEX IDX_Storefront_StagingDocuments_Type_StoreId
    ON [storefront].[StagingDocuments] (
        [Type],
        [StoreId]
    )
END

IF OBJECT_ID(N'[storefront].[StagingDocumentProcesses]', N'U') IS NULL
BEGIN
    CREATE TABLE [storefront].[StagingDocumentProcesses] (
        [StagingId] int NOT NULL CONSTRAINT FK_Storefront_StagingDocumentProcesses_StagingId__StagingDocuments_Id REFERENCES [storefront].[StagingDocuments]([Id]),
        [ProcessName] nvarchar(255) NOT NULL,
        CONSTRAINT PK_Storefront_StagingDocumentProcesses_StagingId_ProcessName PRIMARY KEY ([StagingId], [ProcessName])
    )
END";
		}

		/// <summary>
		/// ModuleSet rows hold a group name and a Ready flag. ModuleSetProcesses references
		/// ModuleSet by foreign key, so it is created second, and its composite key allows each set
		/// and module pair only once.
		/// </summary>
		private static string CreateModuleSetTables()
		{
			return
				@"
IF OBJECT_ID(N'[storefront].[ModuleSet]', N'U') IS NULL
BEGIN
    CREATE TABLE [storefront].[ModuleSet] (
        [Id] int IDENTITY(1,1) NOT NULL,
        [Group] nvarchar(255) NOT NULL,
        [Ready] [bit] NOT NULL,
        CONSTRAINT PK_Storefront_ModuleSet_Id PRIMARY KEY ([Id])
    )
END

IF OBJECT_ID(N'[storefront].[ModuleSetProcesses]', N'U') IS NULL
BEGIN
    CREATE TABLE [storefront].[ModuleSetProcesses] (
        [ModuleSetId] int NOT NULL CONSTRAINT FK_Storefront_ModuleSetProcesses_ModuleSetId__ModuleSet_Id REFERENCES [storefront].[ModuleSet]([Id]),
        [Module] nvarchar(255) NOT NULL,
        CONSTRAINT PK_Storefront_ModuleSetProcesses_ModuleSetId_Module PRIMARY KEY ([ModuleSetId], [Module])
    )
END";
		}

		/// <summary>
		/// Drops the process tables before the tables they reference, because SQL Server will not
		/// drop a table that is still the target of a foreign key.
		/// </summary>
		public override string SqlStatementDown()
		{
			return
				@"
IF OBJECT_ID(N'[storefront].[ModuleSetProcesses]', N'U') IS NOT NULL
BEGIN
    DROP TABLE [storefront].[ModuleSetProcesses]
END

IF OBJECT_ID(N'[storefront].[ModuleSet]', N'U') IS NOT NULL
BEGIN
    DROP TABLE [storefront].[ModuleSet]
END

IF OBJECT_ID(N'[storefront].[StagingDocumentProcesses]', N'U') IS NOT NULL
BEGIN
    DROP TABLE [storefront].[StagingDocumentProcesses]
END

IF OBJECT_ID(N'[storefront].[StagingDocuments]', N'U') IS NOT NULL
BEGIN
    DROP TABLE [storefront].[StagingDocuments]
END";
		}
	}
}
