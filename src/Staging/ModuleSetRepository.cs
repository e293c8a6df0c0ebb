/*
 * Manages numbered sets within a group in SQL Server and records which modules have finished each
 * set. A set is created not ready, then filled, then marked ready. Each module then takes the
 * lowest ready set in its group that it has not finished, handles it and marks it processed, which
 * moves that module on to the next set. Every call opens its own connection.
 */
using System;
using System.Linq;

using Prinerio.Storefront.Connector.Common.Settings;

using Dapper;

namespace Prinerio.Storefront.Connector.Common.Staging
{
    public class ModuleSetRepository : IModuleSetRepository
    {
        private readonly IConnectionFactory _connectionFactory;
        private readonly IDatabaseStagingSettings _databaseStagingSettings;

        public ModuleSetRepository(IConnectionFactory connectionFactory, IDatabaseStagingSettings databaseStagingSettings)
        {
            _connectionFactory = connectionFactory ?? throw new ArgumentNullException(nameof(connectionFactory));
            _databaseStagingSettings = databaseStagingSettings ?? throw new ArgumentNullException(nameof(databaseStagingSettings));

            VerifySettings();
        }

        private void VerifySettings()
        {
            if (string.IsNullOrEmpty(_databaseStagingSettings.ConnectionString))
            {
                throw new InvalidConfigurationException("Invalid configuration for databaseStagingSettings.ConnectionString");
            }

            if (_databaseStagingSettings.CommandTimeout != null && _databaseStagingSettings.CommandTimeout < 0)
            {
                throw new InvalidConfigurationException("Invalid configuration for databaseStagingSettings.CommandTimeout. Value must be 0 or greater");
            }
        }

        /// <summary>
        /// Looks up the set by both id and group, so a set from another group is ignored. It
        /// inserts the module's process row only if none exists, so repeated calls have no further
        /// effect.
        /// </summary>
        public void MarkSetAsProcessed(string group, int set, string module)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                connection.Execute(
                    @"
DECLARE @ModuleSetId int
SELECT TOP 1 @ModuleSetId = [storefront].[ModuleSet].[Id]
FROM [storefront].[ModuleSet]
WHERE [storefront].[ModuleSet].[Group] = @Group
AND [storefront].[ModuleSet].[Id] = @Set

IF @ModuleSetId IS NOT NULL AND NOT EXISTS
(
    SELECT 1
    FROM [storefront].[ModuleSetProcesses]
    WHERE [storefront].[ModuleSetProcesses].[ModuleSetId] = @ModuleSetId
    AND [storefront].[ModuleSetProcesses].[Module] = @Module
)
BEGIN
    INSERT INTO [storefront].[ModuleSetProcesses]
    (
        [storefront].[ModuleSetProcesses].[ModuleSetId],
        [storefront].[ModuleSetProcesses].[Module]
    )
    VALUES
    (
        @ModuleSetId,
        @Module
    )
END",
                    new { Group = group, Set = set, Module = module },
                    commandTimeout: _databaseStagingSettings.CommandTimeout
                );
            }
        }

        /// <summary>
        /// Finds the lowest-id set in the group that is ready and has no process row for this
        /// module. MIN over no rows yields a single NULL, which maps to a null int? and returns
        /// false with currentSet left at -1.
        /// </summary>
        public bool TryGetCurrentSet(string group, string module, out int currentSet)
        {
            currentSet = -1;
            if (string.IsNullOrWhiteSpace(group))
            {
                throw new ArgumentException(nameof(group));
            }

            if (string.IsNullOrWhiteSpace(module))
            {
                throw new ArgumentException(nameof(module));
            }

            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                var set = connection.Query<int?>(
                    @"
SELECT
    MIN([Id])
FROM
    [storefront].[ModuleSet]
WHERE
    [Group] = @group and
    [Ready] = 1 and
    [Id] NOT IN(
        (SELECT [ModuleSetId] FROM [storefront].[ModuleSetProcesses] WHERE [Module] = @module)
    )",
                    new
                    {
                        Group = group,
                        Module = module
                    },
                    commandTimeout: _databaseStagingSettings.CommandTimeout
                ).FirstOrDefault();

                if (!set.HasValue)
                {
                    return false;
                }

                currentSet = set.Value;
                return true;
            }
        }

        /// <summary>
        /// Returns 0 instead of false when no ready, unfinished set exists.
        /// </summary>
        public int GetCurrentSet(string group, string module)
        {
            if (!TryGetCurrentSet(group, module, out var currentSet))
            {
                return 0;
            }

            return currentSet;
        }

        /// <summary>
        /// Inserts the set with Ready = 0, so TryGetCurrentSet ignores it until
        /// MarkSetAsReadyForProcessing runs. The returned identity is the set number that the other
        /// calls take.
        /// </summary>
        public int CreateSet(string group)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                return connection.QuerySingle<int>(
                    @"
INSERT INTO [storefront].[ModuleSet] ([Group],[Ready])
VALUES (@Group, 0);
SELECT CAST(SCOPE_IDENTITY() AS int)",
                    new { Group = group },
                    commandTimeout: _databaseStagingSettings.CommandTimeout
                );
            }
        }

        /// <summary>
        /// Sets Ready to 1 by id alone: the group is not checked, and marking a set twice changes
        /// nothing.
        /// </summary>
        public void MarkSetAsReadyForProcessing(int set)
        {
            using (var connection = _connectionFactory.CreateAndOpen(_databaseStagingSettings.ConnectionString))
            {
                connection.Execute(
                    "UPDATE [storefront].[ModuleSet] SET [Ready] = 1 WHERE [Id] = @Set",
                    new { Set = set },
                    commandTimeout: _databaseStagingSettings.CommandTimeout
                );
            }
        }
    }
}
