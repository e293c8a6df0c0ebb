/*
 * Administers the four staging tables of the storefront schema directly with Dapper. Each
 * operation opens a connection from the staging settings and applies the configured command
 * timeout to every statement. Operations either remove rows (all staged data, or only the records
 * of which documents and sets each process handled) or check that the tables exist and count their
 * rows. Counting does not run unless the existence check passes.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
	using System;
	using Prinerio.Storefront.Connector.Common.Settings;
	using Dapper;

	public class StagingMigrationService : IStagingMigrationService
	{
		private readonly IConnectionFactory _connectionFactory;
		private readonly IDatabaseStagingSettings _databaseStagingSettings;

		public StagingMigrationService(IConnectionFactory connectionFactory, IDatabaseStagingSettings databaseStagingSettings)
		{
			_connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
			_databaseStagingSettings = databaseStagingSettings ?? throw new ArgumentNullException(nameof(databaseStagingSettings));
		}

		public string EmptyTables()
		{
			using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
			{
				// The process tables are emptied before their parent tables because their rows
				// reference StagingDocuments and ModuleSet by foreign key.
				connection.Execute(
					@"TRUNCATE TABLE [storefront].[StagingDocumentProcesses]",
					commandTimeout: _databaseStagingSettings.CommandTimeout);

				// DELETE is used instead of TRUNCATE because SQL Server refuses to truncate a
				// table referenced by a foreign key. RESEED 0 makes the next inserted row get Id 1
				// again.
				connection.Execute(
					@"DELETE FROM [storefront].[StagingDocuments]
                    DBCC CHECKIDENT ('[storefront].[StagingDocuments]', RESEED, 0)",
					commandTimeout: _databaseStagingSettings.CommandTimeout);

				connection.Execute(
					@"TRUNCATE TABLE [storefront].[ModuleSetProcesses]",
					commandTimeout: _databaseStagingSettings.CommandTimeout);

				connection.Execute(
					@"DELETE FROM [storefront].[ModuleSet]
                    DBCC CHECKIDENT ('[storefront].[ModuleSet]', RESEED, 0)",
					commandTimeout: _databaseStagingSettings.CommandTimeout);
			}

			// Always returns null; SQL failures surface as exceptions from Execute.
			return null;
		}

		public bool TablesExistCheck()
		{
			// All four names must be found under the storefront schema. A missing table makes the
			// count fall short, so the method returns false.
			var tableNames = new[] { "StagingDocuments", "StagingDocumentProcesses", "ModuleSet", "ModuleSetProcesses" };
			using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
			{
				// Dapper expands the array into a parameter list, so IN @names becomes one
				// parameter per table name.
				var tableCount = connection.QuerySingle<int>(
					@"
SELECT
    COUNT(*)
FROM
    INFORMATION_SCHEMA.TABLES
WHERE
    [TABLE_NAME] IN @names
    AND [TABLE_SCHEMA] = 'storefront'",
					new
					{
						names = tableNames
					},
					commandTimeout: _databaseStagingSettings.CommandTimeout);

				return tableCount == tableNames.Length;
			}
		}

		public StagingMigrationTableCount GetCountFromTables()
		{
			// Returns null instead of querying when any table is missing, so callers must handle a
			// null result.
			if (!TablesExistCheck()) return null;

			int totalDocuments;
			int totalDocumentsProcessed;
			using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
			{
				totalDocuments = connection.QuerySingle<int>(
					"SELECT COUNT(*) FROM [storefront].[StagingDocuments]",
					commandTimeout: _databaseStagingSettings.CommandTimeout);

				totalDocumentsProcessed = connection.QuerySingle<int>(
					"SELECT COUNT(*) FROM [storefront].[StagingDocumentProcesses]",
					commandTimeout: _databaseStagingSettings.CommandTimeout);
			}

			int totalModuleSets;
			int totalModuleSetsProcessed;
			// The document counts and the set counts are read on two separate connections without
			// a transaction.
			using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
			{
				totalModuleSets = connection.QuerySingle<int>(
					"SELECT COUNT(*) FROM [storefront].[ModuleSet]",
					commandTimeout: _databaseStagingSettings.CommandTimeout);

				totalModuleSetsProcessed = connection.QuerySingle<int>(
					"SELECT COUNT(*) FROM [storefront].[ModuleSetProcesses]",
					commandTimeout: _databaseStagingSettings.CommandTimeout);
			}

			return new StagingMigrationTableCount
			{
				TotalDocuments = totalDocuments,
				TotalDocumentsProcessed = totalDocumentsProcessed,
				TotalModuleSets = totalModuleSets,
				TotalModuleSetsProcessed = totalModuleSetsProcessed
			};
		}

		/// <summary>
		/// Keeps staged documents and sets but drops every record of which processes and modules
		/// handled them.
		/// </summary>
		public string ClearProcessedTables()
		{
			using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
			{
				connection.Execute(
					@"TRUNCATE TABLE [storefront].[StagingDocumentProcesses]",
					commandTimeout: _databaseStagingSettings.CommandTimeout);

				connection.Execute(
					@"TRUNCATE TABLE [storefront].[ModuleSetProcesses]",
					commandTimeout: _databaseStagingSettings.CommandTimeout);
			}

			return null;
		}
	}

	/// <summary>
	/// Row counts of the four staging tables, filled by GetCountFromTables.
	/// </summary>
	public class StagingMigrationTableCount
	{
		public int TotalDocumentsProcessed { get; set; }
		public int TotalDocuments { get; set; }
		public int TotalModuleSets { get; set; }
		public int TotalModuleSetsProcessed { get; set; }
	}
}
