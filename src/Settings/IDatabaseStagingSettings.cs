/*
 * Database settings for staging: connection string, chunk sizes and an optional command timeout.
 */
namespace Prinerio.Storefront.Connector.Common.Settings
{
    public interface IDatabaseStagingSettings
    {
        string ConnectionString { get; }

        int ReadingChunkSize { get; }

        /// <summary>
        /// MigrationRepository rejects negative values; null keeps the command's default.
        /// </summary>
        int? CommandTimeout { get; }

        int StagingWritingChunkSize { get; }
    }
}
