/*
 * Where the tests find the two stand-ins that run-tests.sh starts: the SQL Server stand-in and the
 * remote staging API stand-in, at the ports and credentials of their settings.
 */
using System;
using Prinerio.Storefront.Connector.Common.Migration;
using Prinerio.Storefront.Connector.Common.Settings;

namespace Prinerio.Storefront.Connector.Common.Tests
{
    public static class StandIns
    {
        public const string SqlServer = "SQL Server stand-in";

        public static readonly SqlConnectionFactory Factory = new SqlConnectionFactory();

        public static string ApiUsername => Setting("STAGING_API_STANDIN_USERNAME", "staging");

        public static string ApiPassword => Setting("STAGING_API_STANDIN_PASSWORD", "staging");

        public static DatabaseStagingSettings Database(int readingChunkSize = 100) => new DatabaseStagingSettings
        {
            ConnectionString = $"Server=127.0.0.1,{Setting("SQLSERVER_STANDIN_PORT", "14330")};Database=Staging;User Id=sa;Password=stand-in",
            ReadingChunkSize = readingChunkSize,
            CommandTimeout = 30
        };

        public static Uri Api(string path) => new Uri($"http://127.0.0.1:{Setting("STAGING_API_STANDIN_PORT", "14380")}/api/{path}");

        /// <summary>The program's migrations, in the order that it hands them to the engine.</summary>
        public static MigrationEngine Migrations()
        {
            var settings = Database();
            return new MigrationEngine(
                new IMigration[] { new InitMigration(Factory, settings), new DatabaseMigration(Factory, settings) },
                new MigrationRepository(Factory, settings));
        }

        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N");

        private static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;
    }
}
