/*
 * Migration with order 0 that creates the storefront schema and the Migrations table. Each step is
 * skipped when its object already exists, so Up can be run again.
 */
namespace Prinerio.Storefront.Connector.Common.Migration
{
	using System;
	using Settings;

	public class InitMigration : DbMigration
	{
		public InitMigration(IConnectionFactory connectionFactory, IDatabaseStagingSettings databaseStagingSettings)
			: base(connectionFactory, databaseStagingSettings)
		{
		}

		public override Guid Id => new Guid("2F93A739-6678-4D85-8530-01C504BF8A7B");

		public override int Order => 0;

		public override string DisplayName => "Initial migration";

		public override string SqlStatementUp()
		{
			return
				$@"
{CreateSchema()}
{CreateMigrationTable()}";
		}

		/// <summary>
		/// CREATE SCHEMA must be the only statement in its batch, so it runs through EXEC to fit
		/// inside the IF block.
		/// </summary>
		private static string CreateSchema()
		{
			return
				@"
IF SCHEMA_ID(N'storefront') IS NULL
BEGIN
    EXEC ('CREATE SCHEMA [storefront] AUTHORIZATION [dbo]')
END";
		}

		/// <summary>
		/// Holds one row per migration, keyed by GUID, with its order, display name, applied flag
		/// and an optional UTC date.
		/// </summary>
		private static string CreateMigrationTable()
		{
			return
				@"
IF OBJECT_ID(N'[storefront].[Migrations]', N'U') IS NULL
BEGIN
    CREATE TABLE [storefront].[Migrations] (
        [Id] UNIQUEIDENTIFIER NOT NULL,
        [Order] int NOT NULL,
        [DisplayName] NVARCHAR(255) NOT NULL,
        [Migrated] BIT NOT NULL,
        [DateUtc] DATETIME2 NULL,

        CONSTRAINT [PK_Storefront_Migrations] PRIMARY KEY CLUSTERED ([Id])
    )
END
";
		}

		/// <summary>
		/// Drops the table before the schema, because SQL Server will not drop a schema that still
		/// contains objects.
		/// </summary>
		public override string SqlStatementDown()
		{
			return
				@"
IF OBJECT_ID(N'[storefront].[Migrations]', N'U') IS NOT NULL
BEGIN
    DROP TABLE [storefront].[Migrations];
END

IF SCHEMA_ID(N'storefront') IS NOT NULL
BEGIN
    DROP SCHEMA [storefront]
END";
		}
	}
}
