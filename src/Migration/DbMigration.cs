/*
 * Base for SQL migrations. Subclasses supply an id, an order, a display name, and the up and down
 * scripts. Up or Down runs the matching script as one command on a new connection. Settings are
 * validated in the constructor, so an empty connection string or a negative command timeout fails
 * when the migration is created, before any database call.
 */
namespace Prinerio.Storefront.Connector.Common.Migration
{
	using System;
	using Dapper;
	using Staging;
	using Settings;

	public abstract class DbMigration : IMigration
	{
		private readonly IConnectionFactory _connectionFactory;
		private readonly IDatabaseStagingSettings _databaseStagingSettings;

		public abstract Guid Id { get; }

		public abstract int Order { get; }

		public abstract string DisplayName { get; }

		public abstract string SqlStatementUp();

		public abstract string SqlStatementDown();

		protected DbMigration(IConnectionFactory connectionFactory, IDatabaseStagingSettings databaseStagingSettings)
		{
			// Both fields must be assigned before VerifySettings runs, because it reads them.
			_connectionFactory = connectionFactory;
			_databaseStagingSettings = databaseStagingSettings;
			this.VerifySettings();
		}

		public bool Up()
		{
			using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
			{
				var sql = SqlStatementUp();
				var result = connection.Execute(sql, commandTimeout: _databaseStagingSettings.CommandTimeout);

				// Returns true for any nonzero count from Execute. On SQL Server this includes the
				// -1 reported when no statement affected rows.
				return result != 0;
			}
		}

		public bool Down()
		{
			using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
			{
				var sql = SqlStatementDown();
				var result = connection.Execute(sql, commandTimeout: _databaseStagingSettings.CommandTimeout);

				return result != 0;
			}
		}

		private void VerifySettings()
		{
			if (string.IsNullOrEmpty(_databaseStagingSettings.ConnectionString))
			{
				throw new InvalidConfigurationException("Invalid configuration for databaseStagingSettings.ConnectionString");
			}

			// Zero is accepted, and an unset timeout skips this check.
			if (_databaseStagingSettings.CommandTimeout.HasValue && _databaseStagingSettings.CommandTimeout < 0)
			{
				throw new InvalidConfigurationException("Invalid configuration for databaseStagingSettings.CommandTimeout. Value must be 0 or greater");
			}
		}
	}
}
