/*
 * Stores migration records in the [storefront].[Migrations] table through Dapper. Each method
 * opens its own connection from the factory with the configured connection string and command
 * timeout, and disposes it before returning. The constructor checks those settings, so a bad
 * configuration fails when the repository is built, not at the first query. Only the read-all and
 * delete queries check that the table exists.
 */
using Prinerio.Storefront.Connector.Common.Settings;
using Prinerio.Storefront.Connector.Common.Staging;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Common.Migration
{
    public class MigrationRepository : IMigrationRepository
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IDatabaseStagingSettings _databaseStagingSettings;

        public MigrationRepository(IConnectionFactory connectionFactory, IDatabaseStagingSettings databaseStagingSettings)
        {
            _connectionFactory = connectionFactory;
            _databaseStagingSettings = databaseStagingSettings;
            VerifySettings();
        }

        public IEnumerable<MigrationDto> GetAllMigrations()
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                // Dapper buffers results by default, so all rows are read before the connection is
                // disposed; the SELECT runs only when the table exists.
                return connection.Query<MigrationDto>(@"
IF OBJECT_ID(N'[storefront].[Migrations]', N'U') IS NOT NULL
BEGIN
    SELECT
        [Id],
        [Order],
        [DisplayName],
        [DateUtc],
        [Migrated]
    FROM
        [storefront].[Migrations]
END", commandTimeout: _databaseStagingSettings.CommandTimeout);
            }
        }

        /// <summary>
        /// FirstOrDefault returns null when no row has the id.
        /// </summary>
        public MigrationDto GetMigration(Guid id)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {

                return connection.Query<MigrationDto>(new CommandDefinition(@"
SELECT TOP 1
    [Id],
    [Order],
    [DisplayName],
    [DateUtc],
    [Migrated]
FROM [storefront].[Migrations]
    WHERE
    [Id] = @Id", new
                {
                    Id = id
                }, commandTimeout: _databaseStagingSettings.CommandTimeout)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Updates the row with the same Id and inserts it when the update touched no rows. Execute
        /// returns the affected row count, so true means one row was updated or inserted.
        /// MissingFromCode is not written.
        /// </summary>
        public bool Upsert(MigrationDto migrationDto)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                var query = @"
UPDATE [storefront].[Migrations]
    SET [Id] = @Id,
    [Order] = @Order,
    [DisplayName] = @DisplayName,
    [DateUtc] = @DateUtc,
    [Migrated] = @Migrated
WHERE [Id] = @Id
if @@ROWCOUNT = 0
    INSERT INTO [storefront].[Migrations] (
        [Id],
        [Order],
        [DisplayName],
        [DateUtc],
        [Migrated]
    )
    VALUES (
        @Id,
        @Order,
        @DisplayName,
        @DateUtc,
        @Migrated
    )";
                var result = connection.Execute(query, new { migrationDto.Id, migrationDto.Order, migrationDto.DisplayName, migrationDto.DateUtc, migrationDto.Migrated }, null, _databaseStagingSettings.CommandTimeout);
                return result != 0;
            }
        }

        /// <summary>
        /// When the table exists, an unknown id affects no rows and gives false.
        /// </summary>
        public bool Delete(Guid id)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                var result = connection.Execute(@"
IF OBJECT_ID(N'[storefront].[Migrations]', N'U') IS NOT NULL
BEGIN
    DELETE FROM [storefront].[Migrations] WHERE [Id] = @Id
END", new
                {
                    Id = id
                }, commandTimeout: _databaseStagingSettings.CommandTimeout);

                return result != 0;
            }
        }

        /// <summary>
        /// Throws InvalidConfigurationException for a null or empty connection string or a negative
        /// timeout. A null timeout passes and keeps the command's default; 0 passes (ADO.NET treats
        /// it as no limit), while -1 throws.
        /// </summary>
        private void VerifySettings()
        {
            if (string.IsNullOrEmpty(_databaseStagingSettings.ConnectionString))
            {
                throw new InvalidConfigurationException("Invalid configuration for databaseStagingSettings.ConnectionString");
            }
            if (_databaseStagingSettings.CommandTimeout.HasValue)
            {
                if (_databaseStagingSettings.CommandTimeout < 0)
                {
                    throw new InvalidConfigurationException("Invalid configuration for databaseStagingSettings.CommandTimeout. Value must be 0 or greater");
                }
            }
        }
    }
}
