/*
 * Empties or clears staging tables, reports their row counts and checks that they exist.
 */
namespace Prinerio.Storefront.Connector.Common.Staging
{
    public interface IStagingMigrationService
    {
        string EmptyTables();
        StagingMigrationTableCount GetCountFromTables();
        string ClearProcessedTables();
        bool TablesExistCheck();
    }
}
